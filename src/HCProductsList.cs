/*
 * Product list screen filled with the shop manager's HC products.
 */
using Assets.Scripts.Managers;

public class HCProductsList : ProductsListScreen
{
    protected override void InitProducts()
    {
        SetProducts(Manager<ShopManager>.Instance().HCProducts);
    }
}
