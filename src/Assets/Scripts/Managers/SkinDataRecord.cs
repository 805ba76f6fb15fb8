using System;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// One skin of the content data; SkinData copies it for the inventory.
    /// </summary>
    [Serializable]
    public class SkinDataRecord
    {
        public string skinId;
        public string spineName;
        public string titleId;
        public string descriptionId;
        public int priceSC;
        public int priceHC;
        public int scoreRequired;
        public float comboBonus = 1;
        public Sprite skinPreview;
    }
}
