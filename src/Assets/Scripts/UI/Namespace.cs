// Named by a using directive (ShopManager.cs); no type of the game lives here.
namespace Assets.Scripts.UI
{
}
