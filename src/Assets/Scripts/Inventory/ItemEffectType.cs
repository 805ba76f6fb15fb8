/*
 * Item effect kinds; ItemEffect.Use switches on each to change the player.
 */
namespace Assets.Scripts.Inventory
{
    public enum ItemEffectType
    {
        ComboUp = 0,
        LifeUp = 1,
        ComboLessActions = 2
    }
}
