using System.Collections.Generic;

namespace Assets.Scripts.Inventory
{
    /// <summary>
    /// A power-up bought before a level; its effects are applied to the player at the start.
    /// </summary>
    public class Powerup
    {
        public string itemId;
        public string title;
        public string description;
        public int price;
        public List<ItemEffect> effects = new List<ItemEffect>();

        /// <summary>
        /// A null effect leaves the effect list empty.
        /// </summary>
        public Powerup(string itemId, ItemEffect effect, string title, string description, int price)
        {
            this.itemId = itemId;
            this.title = title;
            this.description = description;
            this.price = price;
            if (effect != null)
            {
                effects.Add(effect);
            }
        }

        public void AttachToPlayer(Player.Player player)
        {
            player.InventoryAttached = true;
        }
    }
}
