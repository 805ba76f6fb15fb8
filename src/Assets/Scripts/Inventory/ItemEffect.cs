using UnityEngine;

namespace Assets.Scripts.Inventory
{
    /// <summary>
    /// One effect of an item, of a given intensity.
    /// </summary>
    public class ItemEffect
    {
        public ItemEffectType type;
        public Color color;
        public int intensity;

        public ItemEffect(ItemEffectType type, Color color, int intensity)
        {
            this.type = type;
            this.color = color;
            this.intensity = intensity;
        }

        /// <summary>
        /// LifeUp adds lives, ComboUp raises the highest points multiplier and ComboLessActions
        /// lowers the number of actions that raise the multiplier (never below one).
        /// </summary>
        public static void Use(Player.Player player, ItemEffectType type, int intensity)
        {
            switch (type)
            {
                case ItemEffectType.LifeUp:
                    player.SetMaxLivesCount(player.maxLivesCount + intensity);
                    break;
                case ItemEffectType.ComboUp:
                    player.SetCombo(player.inputEventPoints, player.perfectInputEventPoints,
                        player.comboMultiplierUpEventsNum, player.maxPointsMultiplier + intensity);
                    break;
                case ItemEffectType.ComboLessActions:
                    player.SetCombo(player.inputEventPoints, player.perfectInputEventPoints,
                        Mathf.Max(1, player.comboMultiplierUpEventsNum - intensity), player.maxPointsMultiplier);
                    break;
            }
        }
    }
}
