/*
 * Lists the skins from InventoryManager as slots, previews a skin on a Spine skeleton, and lets
 * the player wear or buy skins. Each slot holds buttons named after SkinData.State values.
 * UpdateSkinButtons shows only the button matching each skin's current state, and clicking it
 * selects or buys the skin according to that state. Clicking the slot itself previews an unowned
 * skin or wears an owned one. Slots are appended in SkinsData order, so a slot index is also the
 * skin's index in SkinsData.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

public class DressingRoom : SingleScreen
{
    [Header("Skins Scroll Rect")]
    public Transform slotPrefab;
    public Transform slotDummy;
    public Transform slotsContent;
    public Transform skinPreview;

    static Action<ScrollDataSlot> ama;

    List<ScrollDataSlot> slots = new List<ScrollDataSlot>();
    /// <summary>
    /// Links a skin id to its instantiated slot.
    /// </summary>
    class ScrollDataSlot
    {
        public string skinId;
        public GUIElement slot;
        public SkinData.State state;
    }

    public override void BeforeEnter()
    {
        InitSkinsScrollRect();

        UpdateSkinButtons();
        UpdateSkinPreview();
    }

    void SelectSkin(int index)
    {
        Manager<InventoryManager>.Instance().SetSkinSelected(slots[index].skinId);
        UpdateSkinPreview();
    }

    public void TrySkinOn(int index)
    {
        // An unowned skin is only previewed by its skin name, and the selection stays unchanged.
        if (Manager<InventoryManager>.Instance().GetSkinState(slots[index].skinId) != SkinData.State.Obtained)
        {
            UpdateSkinPreview(Manager<InventoryManager>.Instance().GetSkinData(slots[index].skinId).skinName);
            return;
        }

        SelectSkin(index);
        UpdateSkinButtons();
    }

    void TryBuySkin(int index)
    {
        // Currency panels are refreshed only when the purchase reports success.
        if (Manager<InventoryManager>.Instance().BuySkinProduct(slots[index].skinId))
        {
            RefreshCoinsPanelUI();
            RefreshGemsPanelUI();
        }
    }

    /// <summary>
    /// An empty name means the currently selected skin is shown. An unknown name logs a warning and
    /// leaves the skeleton as it was.
    /// </summary>
    void UpdateSkinPreview(string skinName = "")
    {
        if (skinName.Equals(string.Empty))
            skinName = Manager<InventoryManager>.Instance().SelectedSpineSkin;

        if (skinPreview)
        {
            SkeletonGraphic skeleton = skinPreview.GetComponent<SkeletonGraphic>();
            if (skeleton.Skeleton.Data.FindSkin(skinName) != null)
            {
                skeleton.Skeleton.SetSkin(skinName);
            }
            else
            {
                Debug.LogWarning("Skin=" + skinName + " is missing!");
            }
        }
    }

    public void InitSkinsScrollRect()
    {
        // More than one child means the slots are already there, so they are not built twice.
        if (slotsContent.childCount > 1)
            return;

        Manager<InventoryManager>.Instance().SkinsData.ForEach((skin) =>
        {
            // Save link to the instatiated object
            GUIElement slot = Instantiate(slotPrefab, slotsContent).GetComponent<GUIElement>();
            // Keeping the slot in this list lets UpdateSkinButtons reach its buttons later.
            slots.Add(new ScrollDataSlot() { skinId = skin.skinId, slot = slot, state = SkinData.State.Invalid });
            PrepareSkinSlot(slot, skin);
        });

        // Need this Transform to make more flexible scrolling
        Instantiate(slotDummy, slotsContent);
    }

    void PrepareSkinSlot(GUIElement slot, SkinData skin)
    {
        // The index is captured per slot so the click closures act on this skin. IndexOf returns
        // the first matching entry.
        int index = Manager<InventoryManager>.Instance().SkinsData.IndexOf(skin);
        slot.GetElemByName<Text>("Name").text = i18n.__(skin.title);
        slot.GetElemByName<Text>("Description").text = i18n.__(skin.description);

        slot.GetElemByName<Text>("PriceSC").text = skin.priceSC.ToString();
        slot.GetElemByName<Text>("PriceHC").text = skin.priceHC.ToString();
        slot.GetElemByName<Text>("ScoreRequired").text = skin.scoreRequired.ToString();

        slot.transform.Find("Label.SkinPreview").GetComponent<Image>().sprite = skin.previewImage;

        // The combo badge appears only above 1; for example, 1.5 shows "+1.5".
        if (skin.comboBonus > 1f)
        {
            slot.GetElemByName<Text>("ComboBonus").text = "+" + skin.comboBonus.ToString();
            slot.GetElemByName<Button>("ComboBonus").gameObject.SetActive(true);
        }

        slot.GetComponent<Button>().onClick.AddListener(() => TrySkinOn(index));

        // Every state that has a button named after it gets a handler. States without such a
        // button are skipped.
        foreach (SkinData.State state in Enum.GetValues(typeof(SkinData.State)))
        {
            Button b = slot.GetElemByName<Button>(state.ToString());
            if (b != null) b.onClick.AddListener(() => ClickSkinButton(state, index));
        }
    }

    public void ClickSkinButton(SkinData.State state, int index)
    {
        // Out-of-range indexes are ignored.
        if (index >= slots.Count || index < 0)
            return;

        // Other states only refresh the buttons.
        switch (state)
        {
            case SkinData.State.Obtained:
                SelectSkin(index);
                break;
            case SkinData.State.PriceLockedSC:
            case SkinData.State.PriceLockedHC:
                TryBuySkin(index);
                break;
        }
        UpdateSkinButtons();
    }

    void UpdateSkinButtons()
    {
        slots.ForEach((data) =>
        {
            SkinData.State state = Manager<InventoryManager>.Instance().GetSkinState(data.skinId);
            foreach (SkinData.State st in Enum.GetValues(typeof(SkinData.State)))
            {
                Button b = data.slot.GetElemByName<Button>(st.ToString());
                if (b != null) b.gameObject.SetActive(st == state);
            }
        });

        // A total bonus of 0.5 is shown as "x1.5".
        SetText("TotalSkinsComboValue", "x" + (1 + Manager<InventoryManager>.Instance().SkinsTotalComboBonus).ToString());
    }
}
