/*
 * Product list screen filled with the shop manager's SC products.
 */
using Assets.Scripts.Managers;

public class SCProductsList : ProductsListScreen
{
    protected override void InitProducts()
    {
        SetProducts(Manager<ShopManager>.Instance().SCProducts);
    }
}
