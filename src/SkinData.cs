/*
 * Holds one skin's catalog entry, copied field by field from a SkinDataRecord. InventoryManager
 * reads its prices, score requirement and combo bonus to decide the skin's state, whether it is
 * granted free and its share of the total bonus.
 */
using Assets.Scripts.Managers;
using UnityEngine;

[System.Serializable]
public class SkinData
{
    public string skinId = string.Empty;
    public string skinName = "classic";
    public string title = string.Empty;
    public string description = string.Empty;

    public int priceSC = 0;
    public int priceHC = 0;
    public int scoreRequired = 0;
    /// <summary>
    /// InventoryManager adds comboBonus minus 1 to its total, so a value of 1 adds nothing.
    /// </summary>
    public float comboBonus = 0;

    public Sprite previewImage;

    public enum State {Selected, Obtained, PriceLockedSC, PriceLockedHC,
        ScoreLocked, Invalid};

    public SkinData(SkinDataRecord source)
    {
        skinId = source.skinId;
        skinName = source.spineName;
        title = source.titleId;
        description = source.descriptionId;

        priceSC = source.priceSC;
        priceHC = source.priceHC;
        scoreRequired = source.scoreRequired;
        comboBonus = source.comboBonus;

        previewImage = source.skinPreview;
    }
}
