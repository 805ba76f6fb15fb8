/*
 * Keeps the player's skin ownership and selected skin in a persisted "inventory" save, and keeps
 * the chosen powerups in memory for the session only. Prepare builds the powerup catalog and the
 * skin list from content data, then restores the save. It must build them first, because the
 * restore looks skins up in that list. Purchases check a skin's state and the player's balance,
 * then deduct currency from the game save and record the skin. Every change to obtained skins is
 * followed by recomputing the cached combo bonus. EnablePowerup keeps at most one powerup
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Inventory;
using Assets.Scripts.Managers;
using SimpleJSON;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class InventoryManager : Manager<InventoryManager>
    {
        private SaveSystem<InventorySave> inventorySaveSystem;

        private List<Powerup> powerupsData;
        /// <summary>
        /// Never written to any save, so the selection is lost between sessions.
        /// </summary>
        private List<string> powerupsSelected = new List<string>();

        private List<SkinData> skinsData;
        private SkinData skinSelected;
        /// <summary>
        /// Cached sum kept current by UpdateSkinsTotalComboBonus, which runs after every change to
        /// the obtained list.
        /// </summary>
        private float skinsTotalComboBonus = 0;

        public SaveSystem<InventorySave> InventorySaveSystem
        {
            get { return inventorySaveSystem; }
        }

        public InventorySaveObject InventorySaveObject
        {
            // Reads through Data() on each access, so it follows the save object that FromStorage
            // or ResetSave leaves in place.
            get { return inventorySaveSystem.Data().InventorySaveObject; }
        }

        private List<string> SkinsObtained
        {
            get { return InventorySaveObject.skinsObtained; }
        }

        public List<Powerup> PowerupsData { get { return powerupsData; } }

        public List<string> PowerupsSelected { get { return powerupsSelected; } }

        public List<SkinData> SkinsData { get { return skinsData; } }

        public SkinData SkinSelected { get { return skinSelected; } }

        public float SkinsTotalComboBonus { get { return skinsTotalComboBonus; } }

        public string SelectedSpineSkin { get { return this.skinSelected.skinName; } }

        public static string DefaultSkin { get { return "skin_classic"; } }

        protected override void Prepare()
        {
            inventorySaveSystem = new SaveSystem<InventorySave>("inventory");

            PrepareProductsData();

            RestoreSavedInventoryState();
        }

        /// <summary>
        /// Runs after the save is loaded and in this order: grant free skins first, then restore
        /// the selection, then total the bonus over the final obtained list.
        /// </summary>
        private void RestoreSavedInventoryState()
        {
            inventorySaveSystem.FromStorage();

            // check for skins obtained by meeting total score requirement
            UpdateObtainedSkinsList();

            // load skin selected
            SetSkinSelected(InventorySaveObject.skinSelected);

            // calculate skins total combobonus
            UpdateSkinsTotalComboBonus();
        }

        /// <summary>
        /// Does not check the balance; callers such as BuySkinProduct and BuyPowerupProduct check
        /// affordability first.
        /// </summary>
        public void ConsumeSoftCurrency(int value)
        {
            GameSaveSystem().Data().GameSaveObject.SoftCurrency.AddValue(-value);
            GameSaveSystem().SaveToStorage();
        }

        public void ConsumeHardCurrency(int value)
        {
            GameSaveSystem().Data().GameSaveObject.HardCurrency.AddValue(-value);
            GameSaveSystem().SaveToStorage();
        }

        public bool CanAffordSoftCurrency(int price)
        {
            return GameSaveSystem().Data().GameSaveObject.SoftCurrency.GetValue() >= price;
        }

        public bool CanAffordHardCurrency(int price)
        {
            return GameSaveSystem().Data().GameSaveObject.HardCurrency.GetValue() >= price;
        }

        public bool IsProductExperienceLevelEligible(int experience)
        {
            return GameSaveSystem().Data().GameSaveObject.Experience.GetValue() >= experience;
        }

        public bool IsProductTotalScoreEligible(int scoreRequired)
        {
            return GameSaveSystem().Data().GameSaveObject.pointsTotal >= scoreRequired;
        }

        /// <summary>
        /// Scans twice (Any, then First); duplicate ids resolve to the first entry, and an unknown
        /// id gives null.
        /// </summary>
        public SkinData GetSkinData(string skinId)
        {
            return this.skinsData.Any( e => e.skinId.Equals( skinId ) ) ? 
                this.skinsData.First( e => e.skinId.Equals( skinId ) ) : null;
        }

        /// <summary>
        /// Selected outranks Obtained, and a score lock is reported before any price. A skin that
        /// is not owned, has no price and has no score lock stays Invalid, as does an unknown id.
        /// </summary>
        public SkinData.State GetSkinState(string skinId)
        {
            SkinData.State res = SkinData.State.Invalid;

            SkinData skinData = GetSkinData( skinId );
            if ( skinData != null )
            {
                if ( InventorySaveObject.skinSelected.Equals( skinId ) )
                {
                    res = SkinData.State.Selected;
                }
                else if ( SkinsObtained.Contains( skinId ) )
                {
                    res = SkinData.State.Obtained;
                }
                else
                {
                    if ( skinData.scoreRequired > 0 && !this.IsProductTotalScoreEligible( skinData.scoreRequired ) )
                    {
                        res = SkinData.State.ScoreLocked;
                    }
                    else if ( skinData.priceSC > 0 )
                    {
                        res = SkinData.State.PriceLockedSC;
                    }
                    else if ( skinData.priceHC > 0 )
                    {
                        res = SkinData.State.PriceLockedHC;
                    }
                }
            }

            return res;
        }

        public void ResetSkin()
        {
            SetSkinSelected( DefaultSkin );
        }

        /// <summary>
        /// An unknown id falls back to DefaultSkin, and the id actually used is the one written to
        /// the save.
        /// </summary>
        public void SetSkinSelected(string skinId)
        {
            if ( GetSkinData( skinId ) == null )
            {
                skinId = DefaultSkin;
            }
            skinSelected = GetSkinData( skinId );
            InventorySaveObject.skinSelected = skinId;
            inventorySaveSystem.SaveToStorage();
        }

        /// <summary>
        /// Only price-locked skins can be bought. A skin with both prices reports PriceLockedSC, so
        /// only its soft price is charged. Example: priceSC 100 with a balance of 80 returns false
        /// and deducts nothing. An unknown id gives Invalid, so the null skinData is never read.
        /// </summary>
        public bool BuySkinProduct(string skinId)
        {
            SkinData skinData = GetSkinData( skinId );
            SkinData.State state = GetSkinState( skinId );

            if ( state == SkinData.State.PriceLockedSC && CanAffordSoftCurrency( skinData.priceSC ) )
            {
                ConsumeSoftCurrency( skinData.priceSC );
            }
            else if ( state == SkinData.State.PriceLockedHC && CanAffordHardCurrency( skinData.priceHC ) )
            {
                ConsumeHardCurrency( skinData.priceHC );
            }
            else
            {
                return false;
            }

            BuySkinProductFromBundle( skinId );
            return true;
        }

        /// <summary>
        /// Grants the skin without charging, then refreshes the bonus.
        /// </summary>
        public void BuySkinProductFromBundle(string skinId)
        {
            ObtainSkin( skinId );

            UpdateSkinsTotalComboBonus();
        }

        /// <summary>
        /// Writes the save only when the id is new, so repeated calls cost no storage writes.
        /// </summary>
        private void ObtainSkin( string skinId )
        {
            if ( !SkinsObtained.Contains( skinId ) )
            {
                SkinsObtained.Add( skinId );
                inventorySaveSystem.SaveToStorage();
            }
        }

        /// <summary>
        /// Grants only free skins (both prices 0) whose score requirement is met. A skin with
        /// scoreRequired 0 qualifies whenever pointsTotal is at least 0. The count comparison means
        /// storage is written only if something was added.
        /// </summary>
        private void UpdateObtainedSkinsList()
        {
            int count = SkinsObtained.Count;

            // check for any new skins obtained by meeting total score requirement
            SkinsData.ForEach(( skin ) =>
            {
                if ( !SkinsObtained.Contains( skin.skinId ) &&
                     skin.priceSC == 0 && 
                     skin.priceHC == 0 && 
                     IsProductTotalScoreEligible( skin.scoreRequired ) )
                {
                    SkinsObtained.Add( skin.skinId );
                }
            } );

            if ( SkinsObtained.Count != count )
            {
                inventorySaveSystem.SaveToStorage();
            }
        }

        private void UpdateSkinsTotalComboBonus()
        {
            // Reset first so a recompute does not add onto the old total.
            skinsTotalComboBonus = 0;
            SkinsObtained.ForEach( (skinId) => 
            {
                SkinData skinData = GetSkinData( skinId );
                if ( skinData != null )
                {
                    // Each skin contributes its bonus above 1. Example: obtained skins with 1.2
                    // and 1.5 give 0.2 + 0.5 = 0.7. Ids missing from skinsData are skipped.
                    skinsTotalComboBonus += skinData.comboBonus - 1;
                }
            });
        }

        public void ResetInventory()
        {
            inventorySaveSystem.ResetSave();
            // Prepare creates a fresh save system and reloads from storage, rebuilding catalogs
            // and derived values; powerupsSelected is left as it was.
            Prepare();
        }

        public string InventorySaveToJSON()
        {
            return inventorySaveSystem.DataAsJson();
        }

        public bool CanAffordPowerup(string itemId)
        {
            Powerup powerupData = GetPowerupData( itemId );
            // An unknown id returns false. The "null" entry costs 0, so it passes whenever the
            // soft balance is not negative.
            return powerupData != null && CanAffordSoftCurrency( powerupData.price );
        }

        public bool BuyPowerupProduct(string itemId)
        {
            if ( !CanAffordPowerup( itemId ) )
            {
                return false;
            }

            ConsumeSoftCurrency( GetPowerupData( itemId ).price );
            EnablePowerup( itemId );
            return true;
        }

        public Powerup GetPowerupData(string itemId)
        {
            return this.powerupsData.Any( e => e.itemId.Equals( itemId ) ) ?
                this.powerupsData.First( e => e.itemId.Equals( itemId ) ) : null;
        }

        public void EnablePowerup(string itemId)
        {
            // Choosing a new powerup clears the previous one, and re-enabling the current one
            // changes nothing. The id is not checked against the catalog.
            if ( !powerupsSelected.Contains( itemId ) )
            {
                ResetPowerups();
                powerupsSelected.Add( itemId );
            }
        }

        public bool IsPowerupEnabled(string itemId)
        {
            return powerupsSelected.Contains( itemId );
        }

        public void ResetPowerups()
        {
            powerupsSelected.Clear();
        }

        public void AttachActivePowerup(Player.Player player)
        {
            if (player == null)
            {
                return;
            }

            // Ids with no catalog entry are skipped. For the rest, every effect is applied to the
            // player before the powerup itself is attached.
            powerupsSelected.ForEach( itemId =>
            {
                Powerup powerupData = this.GetPowerupData( itemId );
                if ( powerupData != null )
                {
                    powerupData.effects.ForEach( effect =>
                     {
                         ItemEffect.Use( player, effect.type, effect.intensity );
                     });
                    powerupData.AttachToPlayer( player );
                }
            });
        }

        /// <summary>
        /// Additive merge: incoming skins are added to those already owned, each new one saved as
        /// it is added. The selected skin goes through SetSkinSelected, so a missing or unknown
        /// value becomes DefaultSkin. The bonus is recomputed last so unknown ids are ignored.
        /// </summary>
        public void InventoryMergeFromJSON(JSONNode json)
        {
            json["skinsObtained"].Children.ToList().ForEach( skin =>
            {
                this.ObtainSkin(skin);
            });

            this.SetSkinSelected( json["skinSelected"] );

            this.UpdateSkinsTotalComboBonus();
        }

        public void PrepareProductsData()
        {
            // The powerup catalog is fixed here: three paid items at 50 soft currency and a free
            // "null" entry with no effect.
            powerupsData = new List<Powerup>()
            {
                new Powerup("null", null, "{PowupNameNull}", "{PowupDescNull}", 0),
                new Powerup("pu_comboup1", new ItemEffect(ItemEffectType.ComboUp, Color.white, 1), 
                    "{PowupNameComboUp}", "{PowupDescComboUp}", 50),
                new Powerup("pu_lifeup1", new ItemEffect(ItemEffectType.LifeUp, Color.white, 1), 
                    "{PowupNameLifeUp}", "{PowupDescLifeUp}", 50),
                new Powerup("pu_comboless1", 
                    new ItemEffect(ItemEffectType.ComboLessActions, Color.white, 1), 
                    "{PowupNameComboLess}", "{PowupDescComboLess}", 50)
            };

            skinsData = new List<SkinData>();
            // Skins come from MainManager content data, one SkinData per record, in content order.
            MainManager.Instance().ContentData.skins.ForEach( e =>
            {
                skinsData.Add( new SkinData( e ) );
            } );
        }
    }
}
