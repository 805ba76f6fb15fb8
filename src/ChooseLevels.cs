/*
 * Builds a snap-scrolling carousel of level slots and keeps each slot's buttons and info in step
 * with the level's unlock state. BeforeEnter clears the chosen level, sets story mode from topHits
 * and fills the scroll snap from MainManager's level names; AfterEnter then refreshes every slot.
 * selectedLevelIndex keeps the carousel position until AfterLeave resets it to -1, after which the
 * saved entry level is used. In topHits mode a locked level shows a buy button that purchases
 * through MainManager and refreshes the slots by callback; otherwise it just shows a lock.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Language;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChooseLevels : SingleScreen
{
    [Header("Levels Scroll Rect")]
    public ScrollSnap scrollSnap;
    public Transform slotPrefab;
    public bool topHits;

    float minElementScale;
    List<string> levels;
    static Action als;

    /// <summary>
    /// -1 means no position is remembered, so OpenLevelScrollSnap falls back to the saved entry
    /// level.
    /// </summary>
    int selectedLevelIndex = -1;

    List<LevelSlot> slots = new List<LevelSlot>();
    /// <summary>
    /// Pairs a level name with its instantiated slot so UpdateLevelSlots can refresh every slot by
    /// name.
    /// </summary>
    class LevelSlot
    {
        public string levelName;
        public Transform slot;
    }

    public override void BeforeEnter()
    {
        MainManager.chosenLevelName = string.Empty;
        // The same class serves both listings, and the inspector flag topHits decides which one
        // runs outside story mode.
        MainManager.StoryMode = !topHits;
        InitLevelScrollSnap();
    }

    public override void AfterEnter()
    {
        // does not work in BeforeEnter() and InitLevelScrollSnap()
        // don't know why
        UpdateLevelSlots();
    }

    public override void AfterLeave()
    {
        // Scrolling stays off until the next InitLevelScrollSnap, and the reset index makes the
        // next entry start from the saved entry level.
        scrollSnap.ScrollEnabled = false;
        selectedLevelIndex = -1;
    }

    public void SelectLevel(string sceneName)
    {
        OpenGamePlaySetup(sceneName);
    }

    public override void OnScrollElementChanged(int scrollId, int index)
    {
        OnChangeLevelSrollSnap(index);
    }

    public override void AfterResolutionChanged()
    {
        // recreate level scroll snap elements for new resolution
        scrollSnap.ScrollEnabled = false;
        // Slots are built only while scrollSnap.contents is empty. This re-run therefore reapplies
        // the selection and SetupElements layout and refreshes the existing slots.
        BeforeEnter();
        AfterEnter();
    }

    void InitLevelScrollSnap()
    {
        scrollSnap.ScrollEnabled = true;
        minElementScale = scrollSnap.minScale;
        OpenLevelScrollSnap();
        // Syncs selectedLevelIndex with the index the scroll snap reports after setup.
        OnChangeLevelSrollSnap(scrollSnap.SelectedIndex);
    }

    void OpenLevelScrollSnap()
    {
        // Unity's bool conversion makes a missing or destroyed ScrollSnap return early.
        if (!scrollSnap)
            return;

        // Slots are instantiated only on the first fill. Later calls reuse the levels and slots
        // lists as they are.
        if (!scrollSnap.contents.Any())
        {
            Transform scrollContentsPanel = scrollSnap.contentsPanel.transform;

            levels = Manager<MainManager>.Instance().GetLevelsNames();

            levels.ForEach((levelName) =>
            {

            Transform slot = Instantiate(slotPrefab, scrollContentsPanel);
            scrollSnap.contents.Add(slot.GetComponent<RectTransform>());
            slots.Add(new LevelSlot() { levelName = levelName, slot = slot });
            });
        }

        // A remembered index such as 3 is kept. Otherwise the saved entry level's index is looked
        // up; if the name is not found, IndexOf gives -1 and Max turns it into 0, the first slot.
        selectedLevelIndex = selectedLevelIndex >= 0
            ? selectedLevelIndex
            : Mathf.Max(0, levels.IndexOf(LevelSaveManager.Instance.GetChooseLevelsEntryLevelName()));

        scrollSnap.SelectedIndex = selectedLevelIndex;
        scrollSnap.SetupElements(0);

    }

    public bool BuyLevel(string levelName)
    {
        // When the player cannot afford the level, a message box opens on the current screen and
        // the method returns false without buying.
        if (!Manager<MainManager>.Instance().CanBuyLevel())
        {
            ///no hard currency for ya
            ///lets redirect to the gems panel so you can ... buy more hard currency
            ///(no !)

            ScreenManager.Instance().GetCurrent().OpenDialog("MessageBox", null, null)
                .SetText("MessageBoxBody", i18n.__("{NotEnoughHC}"))
                .SetText("MessageBoxHeader", i18n.__("{MessageBoxInfo}"))
                .SetText("MessageBoxOK", i18n.__("{MessageBoxOK}"))
                .SetNextAction(() => ScreenManager.Instance().CloseDialog());
            return false;
        }

        // UpdateLevelSlots is passed as a callback, so the slots refresh once MainManager finishes
        // the purchase.
        Manager<MainManager>.Instance().BuyLevel(levelName, UpdateLevelSlots);
        return true;
    }

    void UpdateLevelSlots()
    {
        slots.ForEach((e) =>
        {
        Transform s = e.slot;
        string lvlName = e.levelName;

        /// level select button
        Button select = s.GetComponent<Button>();
        // LevelSaveManager decides lock state per level name.
        bool locked = !LevelSaveManager.Instance.IsUnlocked(lvlName);

        // Clearing listeners before adding keeps repeated refreshes from stacking handlers. A
        // locked slot ends up with no select handler.
        select.onClick.RemoveAllListeners();
        if (!locked)
            select.onClick.AddListener(() => SelectLevel(lvlName));

        // lock button 
        /// doing it in top X mode - no distinction between locked and non-locked,
        /// just two optoins: either showing "buyLevel for {}", gray one
        /// or showing the click-able one
        if (topHits)
        {
            // In topHits mode the buy button shows only for locked levels, and the lock icon is
            // always hidden.
            Button levelBuy = s.gameObject.GetComponent<GUIElement>().GetElemByName<Button>("LevelBuy");
            levelBuy.gameObject.SetActive(locked);

            levelBuy.onClick.RemoveAllListeners();
            if (locked)
            {
                Debug.Log(levelBuy.name);
                levelBuy.onClick.AddListener(() => BuyLevel(lvlName));
            }

            /// silly button.. always disabled ...
            Button levelLocked = s.gameObject.GetComponent<GUIElement>().GetElemByName<Button>("LevelLocked");
            levelLocked.gameObject.SetActive(false);
        }
        /// in the regular mode - distinction between those two
        else {

            // In story mode the lock icon mirrors the lock state and the buy button is hidden, so
            // levels cannot be bought from this listing.
            Button levelLocked = s.gameObject.GetComponent<GUIElement>().GetElemByName<Button>("LevelLocked");
            levelLocked.gameObject.SetActive(locked);

            Button levelBuy = s.gameObject.GetComponent<GUIElement>().GetElemByName<Button>("LevelBuy");
            levelBuy.gameObject.SetActive(false);

        }


        // setup info
        LevelSaveManager.LevelMetaInf metaLevelInf = LevelSaveManager.Instance.GetLevelMetaInf(e.levelName);
        GUIElement slotGUIElement = s.gameObject.GetComponent<GUIElement>();
        if (slotGUIElement)
        {
            if (metaLevelInf != null)
            {
                // An empty title or description leaves the slot's existing text in place.
                if (!metaLevelInf.title.Equals(string.Empty))
                    slotGUIElement.SetText("LevelName", i18n.__(metaLevelInf.title));

                if (!metaLevelInf.description.Equals(string.Empty))
                    slotGUIElement.SetText("LevelDescription", i18n.__(metaLevelInf.description));

                slotGUIElement.GetElemByName<Image>("LevelImage").sprite = metaLevelInf.levelPreview;
                slotGUIElement.GetElemByName<Text>("BestPoints").text = i18n.__("{{0} pts}", Manager<MainManager>.Instance().GetHardestDifficultyPlayedLevelScore(e.levelName).ToString());
                // Easy is just the initial value for the out parameter that GetBestLevelStars
                // fills.
                MainManager.DifficultyLevel diff = MainManager.DifficultyLevel.Easy;
                int stars = Manager<MainManager>.Instance().GetBestLevelStars(e.levelName, out diff);

                // The stars update is skipped when the slot has no StarChanger child.
                slotGUIElement.GetComponentInChildren<StarChanger>()?.UpdateStars(stars, diff);

                slotGUIElement.RefreshLevelSkullsUI(metaLevelInf.skulls);
            }
            else
            {
                // Without meta info the raw level name is shown and the rest of the slot is left
                // untouched.
                slotGUIElement.SetText("LevelName", e.levelName);
            }
        }
        });
    }

    void OnChangeLevelSrollSnap(int index)
    {
        // Remembers the carousel position so a later entry restores it.
        selectedLevelIndex = index;
    }
}
