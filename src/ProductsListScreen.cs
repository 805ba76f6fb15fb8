/*
 * Base shop list screen. GetRequestAction wraps a backend products request. When data arrives,
 * SetRemoteData ignores the JSON and calls InitProducts, which a subclass overrides to pass a
 * product list to SetProducts, and that list goes into remoteData. BeforeEnter removes old slot
 * objects and builds one slot for each entry in remoteData at that moment. Each slot loads its own
 * thumbnail and buys its product when its action fires. AfterLeave empties remoteData, so products
 * must be set again before the next visit.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

public class ProductsListScreen : SingleScreen
{
    protected class SlotData
    {
        public ShopManager.QuantityProduct shopProduct;
        public string name;
        public string priceString;
        public string thumbnailUrl;
    }

    protected class ScrollDataSlot
    {
        public GUIElement slot;
        public SlotData slotData;
    }

    [Header("Products Scroll Rect")]
    public Transform slotPrefab;

    public Transform slotsContent;

    List<SlotData> remoteData = new List<SlotData>();
    List<ScrollDataSlot> slots = new List<ScrollDataSlot>();

    public override void BeforeEnter()
    {
        foreach (Transform child in slotsContent)
        {
            Destroy(child.gameObject);
        }

        slots.Clear();

        InitContent();
    }

    public override void AfterLeave()
    {
        foreach (Transform child in slotsContent)
        {
            Destroy(child.gameObject);
        }

        remoteData.Clear();
        slots.Clear();
    }

    /// <summary>
    /// Returns the request without starting it. Nothing reaches the backend until the caller
    /// invokes the action.
    /// </summary>
    public override Action GetRequestAction(Action<bool, string> onSuccess, Action<bool, string> onFailure)
    {
        return () =>
        {
            Manager<BackendService>.Instance().GetProducts(onSuccess, onFailure);
        };
    }

    public override void SetRemoteData(string jsonResponse)
    {
        InitProducts();
    }

    public void InitContent()
    {
        int index = 0;
        remoteData.ForEach(slotData =>
        {
            GUIElement shopSlot = Instantiate(slotPrefab, slotsContent)
                .GetComponent<GUIElement>();

            slots.Add(new ScrollDataSlot() {slot = shopSlot, slotData = slotData});

            PrepareSlot(index, shopSlot, slotData);
            index++;
        });
    }

    protected virtual void InitProducts()
    {
    }

    void PrepareSlot(int slotId, GUIElement slot, SlotData slotData)
    {
        slot.SetText("ProductName", $"{slotData.name}");
        slot.SetText("ProductPrice", slotData.priceString);

        // The coroutine key includes the slot index, so each slot's thumbnail loads separately.
        // The image turns white only once its texture has arrived.
        TryStartCoroutine("GetProductRemoteImg" + slotId, GetRemoteImg(slotData.thumbnailUrl,
            (texture) =>
            {
                slot.GetElemByName<RawImage>("ProductRemoteImg").texture = texture;
                slot.GetElemByName<RawImage>("ProductRemoteImg").color = UnityEngine.Color.white;
            }));

        slot.SetNextAction(() => { BuyProduct(slotId, slot, slotData); });
        slot.Activate(true);
    }

    void BuyProduct(int slotId, GUIElement slot, SlotData slotData)
    {
        Manager<ShopManager>.Instance().PurchaseProduct(slotData.shopProduct);
    }

    protected void SetProducts(List<ShopManager.Product> products)
    {
        foreach (var element in products)
        {
            // Every product must be a QuantityProduct, or this cast throws InvalidCastException.
            // The slot name is the product's quantity.
            var shopElement = (ShopManager.QuantityProduct) element;

            remoteData.Add(new SlotData()
            {
                name = shopElement.Quantity.ToString(),
                priceString = shopElement.PriceString,
                thumbnailUrl = shopElement.ThumbnailUrl,
                shopProduct = shopElement
            });
        }
    }
}
