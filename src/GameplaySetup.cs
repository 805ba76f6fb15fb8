/*
 * Pre-level setup screen with two carousels, one of power-ups and one of difficulty levels, plus a
 * best-score and star display for the chosen level. BeforeEnter builds each carousel once, centres
 * the last chosen difficulty and refreshes the display. Scroll events come back through
 * OnScrollElementChanged and change either the chosen difficulty or the buy button. Power-up picks
 * wait in a pending list until StartLevelClick buys them and starts the level, but on Hard
 * difficulty it opens a notice dialog instead. AfterLeave turns scrolling off, and the next
 * BeforeEnter turns it back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Inventory;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;
using static Sound;

public class GameplaySetup : SingleScreen
{
    /// <summary>
    /// Declaration order makes Powerups 0 and Difficulty 1, the values that OnScrollElementChanged
    /// maps scroll ids onto.
    /// </summary>
    private enum GameplaySetupScroll
    {
        Powerups,
        Difficulty
    }

    /// <summary>
    /// One inspector entry for the difficulty carousel. Entries with active false are left out of
    /// the carousel and out of all index lookups.
    /// </summary>
    [Serializable]
    public class DifficultyScrollElement
    {
        public MainManager.DifficultyLevel difficultyId;
        public bool active;
        public string title;
        public Texture icon;
    }

    [Header("Difficulty")] public ScrollSnap difficultyScrollSnap;

    // ReSharper disable once FieldCanBeMadeReadOnly.Global
    public List<DifficultyScrollElement> difficultyLevels = new List<DifficultyScrollElement>();

    /// <summary>
    /// The entries the difficulty carousel holds.
    /// </summary>
    private List<DifficultyScrollElement> ActiveDifficultyLevels => difficultyLevels.Where(level => level.active).ToList();

    public Transform difficultyPrefab;

    [Header("Powerups")] public ScrollSnap powerupsScrollSnap;

    /// <summary>
    /// Copied from the power-ups carousel's minScale before any slot is built, because
    /// PreparePowerupSlot scales slot children by it.
    /// </summary>
    private float minElementScale;
    /// <summary>
    /// Item ids in carousel order, so powerups[i] is the item shown in carousel slot i. It is
    /// filled only while the slots are built, and the slots are built just once.
    /// </summary>
    private readonly List<string> powerups = new List<string>();
    /// <summary>
    /// Item ids picked but not yet paid for. The list is emptied on purchase and whenever the
    /// power-up carousel moves.
    /// </summary>
    private readonly List<string> powerupsSelected = new List<string>();

    public Transform powerupSlotPrefab;

    public List<Texture> placeholderTextures;

    [Header("Button sprites")] public Sprite spriteHighlighted;
    public Sprite spriteTransparent;
    public Sprite spriteFilled;

    [Header("Icon sprites")] public Sprite spriteCoin;
    public Sprite spriteTick;

    [Header("Level slot")] public Transform levelSlotPrefab;

    public Transform levelSlotPosition;
    private GUIElement levelSlotGUI;

    public void Awake()
    {
        // The level slot is for display only: it is made non-interactable, and its disabled colour
        // is set to the normal colour so that it doesn't look greyed out.
        if (levelSlotPosition != null && levelSlotPrefab != null)
        {
            var levelSlot = Instantiate(levelSlotPrefab, levelSlotPosition);
            var button = levelSlot.GetComponent<Button>();
            var colors = button.colors;
            colors.disabledColor = colors.normalColor;
            button.colors = colors;
            button.transition = Selectable.Transition.None;
            button.interactable = false;
            levelSlotGUI = levelSlot.GetComponent<GUIElement>();
        }
    }

    /// <summary>
    /// InitDifficultyWing already sets the difficulty and refreshes stars and score. The calls
    /// after it refresh them again after both wings are ready.
    /// </summary>
    public override void BeforeEnter()
    {
        InitPowerupsWing();
        InitDifficultyWing();
        RefreshStars();
        RefreshScore();
        levelSlotGUI?.RefreshLevelUI();
    }

    public override void AfterEnter()
    {
        PlaySongPreview(Manager<MainManager>.Instance().GetChosenLevelName());
    }

    public override void BeforeLeave()
    {
            PlayAmbient();
    }

    public override void AfterLeave()
    {
        powerupsScrollSnap.ScrollEnabled = false;
        difficultyScrollSnap.ScrollEnabled = false;
    }

    public void StartLevelClick()
    {
        // On Hard the pending power-ups are neither bought nor cleared, and the level doesn't
        // start.
        if (Manager<MainManager>.Instance().GetCurrentDifficultyLevel() == MainManager.DifficultyLevel.Hard)
        {
            OpenComingSoonDialog();
        }
        else
        {
            BuySelectedPowerups();
            StartLevel();
        }
    }

    public override void OnScrollElementChanged(int scrollId, int index)
    {
        // An id that matches no enum member reaches no case and is ignored.
        var setupScroll = (GameplaySetupScroll) Enum.ToObject(typeof(GameplaySetupScroll), scrollId);

        switch (setupScroll)
        {
            case GameplaySetupScroll.Powerups:
                PowerupsScrollRectChanged(index);
                break;
            case GameplaySetupScroll.Difficulty:
                DifficultyScrollRectChanged(index);
                break;
        }
    }

    public void RefreshStars()
    {
        var starChanger = GetComponentInChildren<StarChanger>();

        if (starChanger == null)
        {
            return;
        }

        // The stars come from the current level's saved best, shown for whichever difficulty is
        // chosen now.
        starChanger.UpdateStars(LevelSaveManager.CurrentScore.bestStars.GetValue(),
            Manager<MainManager>.Instance().GetCurrentDifficultyLevel());
    }

    public void RefreshScore()
    {
        SetText("BestPoints", i18n.__("{{0} pts}", LevelSaveManager.CurrentScore.bestResult.ToString()));
    }

    public void OpenComingSoonDialog()
    {
        // Reports an analytics event naming the blocked feature and level, then opens a message
        // box on the current screen whose OK button only closes it.
        var event_params = new DevToDev.CustomEventParams();
        event_params.AddParam("feature", "hardDifficulty");
        event_params.AddParam("level", MainManager.chosenLevelName);
        DevToDev.Analytics.CustomEvent("userActionHalted", event_params);
        ScreenManager.Instance().GetCurrent().OpenDialog("MessageBox")
            .SetText("MessageBoxHeader", i18n.__("{DifficultyHard}")).SetText("MessageBoxBody", i18n.__("{MessageBoxBodySoon}")).SetText("MessageBoxOK", i18n.__("{MessageBoxOK}"))
            .SetNextAction(delegate()
            {
                CloseDialog();
            });
    }

    // #### PRIVATE ####

    private void DifficultyScrollRectChanged(int index)
    {
        // The carousel holds only the active entries, so index counts among those.
        Manager<MainManager>.Instance().SetDifficultyLevel(ActiveDifficultyLevels[index].difficultyId);

        // "MoreDifficulty" is shown only while the first active difficulty is centred.
        GetElemByName<Button>("MoreDifficulty").gameObject.SetActive(index <= 0);

        RefreshStars();
        RefreshScore();
    }

    /// <summary>
    /// Sets the chosen difficulty before the carousel slots exist on a first visit. That works
    /// because DifficultyScrollRectChanged reads ActiveDifficultyLevels, not the slots. At least
    /// one active entry is needed, or the lookup at index 0 throws.
    /// </summary>
    private void InitDifficultyWing()
    {
        // Falls back to index 0 when the last difficulty isn't among the active ones the carousel
        // holds.
        var activeDifficultyLevels = ActiveDifficultyLevels;
        var lastSelectedDifficultyLevel =
            activeDifficultyLevels.Where(difficulty => difficulty.difficultyId == GetLastSelectedLevelDifficulty())
                .FirstOrDefault();

        // Example: active entries [Easy, Normal] with Normal last chosen give index 1. If the last
        // choice is an inactive level, the lookup finds nothing and the index is 0.
        difficultyScrollSnap.SelectedIndex =
            lastSelectedDifficultyLevel != null ? activeDifficultyLevels.IndexOf(lastSelectedDifficultyLevel) : 0;

        difficultyScrollSnap.scalingEnabled = false;

        difficultyScrollSnap.ScrollEnabled = true;
        DifficultyScrollRectChanged(difficultyScrollSnap.SelectedIndex);

        OpenDifficultyScrollContent();
    }

    private void OpenDifficultyScrollContent()
    {
        // Unity's overloaded bool check: a missing or destroyed ScrollSnap skips the whole build.
        if (!difficultyScrollSnap)
        {
            return;
        }

        // Difficulty button carousel
        if (!difficultyScrollSnap.contents.Any())
        {
            // The contents persist between visits, so slots are created only on the first entry
            // and are reused afterwards. SetupElements still runs on every entry.
            var scrollContentsPanel = difficultyScrollSnap.contentsPanel.transform;

            ActiveDifficultyLevels.ForEach(level =>
            {
                var difficulty = Instantiate(difficultyPrefab, scrollContentsPanel);
                difficultyScrollSnap.contents.Add(difficulty.GetComponent<RectTransform>());

                var difficultyGUI = difficulty.gameObject.GetComponent<GUIElement>();

                difficultyGUI.GetElemByName<Text>("Name").text = i18n.__(level.title);
                difficultyGUI.GetElemByName<RawImage>("Icon").texture = level.icon;
            });
        }

        difficultyScrollSnap.SetupElements(1);
        GetElemByName<Button>("MoreDifficulty").gameObject
            .SetActive(difficultyScrollSnap.SelectedIndex <= 0);
    }

    private void InitPowerupsWing()
    {
        powerupsScrollSnap.ScrollEnabled = true;

        // Must be read before OpenPowerupScrollContent, which scales new slots by this value.
        minElementScale = powerupsScrollSnap.minScale;

        OpenPowerupScrollContent();

        UpdateButtonPowerupBuy(powerupsScrollSnap.SelectedIndex);
    }

    /// <summary>
    /// Moving to a different power-up drops any pending pick, so a pick always belongs to the slot
    /// that was centred when it was made.
    /// </summary>
    private void PowerupsScrollRectChanged(int index)
    {
        if (powerupsSelected.Any())
        {
            powerupsSelected.Clear();
        }

        UpdateButtonPowerupBuy(index);
    }

    public void SelectPowerUp()
    {
        var index = powerupsScrollSnap.SelectedIndex;

        // Index 0 can never be picked. This matches UpdateButtonPowerupBuy, which hides the buy
        // button while slot 0 is centred. The upper bound guards against a selection past the
        // built list.
        if (1 <= index && index < powerups.Count)
        {
            if (Manager<InventoryManager>.Instance().CanAffordPowerup(powerups[index]))
            {
                powerupsSelected.Add(powerups[index]);
                UpdateButtonPowerupBuy(index);
            }
        }
    }

    // ### Private ###

    private void BuySelectedPowerups()
    {
        // A power-up is bought for one level: the last level's ends here.
        Manager<InventoryManager>.Instance().ResetPowerups();
        // Buys every pending id in the order it was picked, then empties the list, so a second
        // call buys nothing more.
        powerupsSelected.ForEach(itemId => { Manager<InventoryManager>.Instance().BuyPowerupProduct(itemId); });
        powerupsSelected.Clear();
        RefreshPlayerStatsUI();
    }

    private void UpdateButtonPowerupBuy(int indexCentered)
    {
        // While a pick is pending, the button shows the highlighted sprite, a tick, white text and
        // the selected label, and it stops taking clicks. With nothing pending it shows the filled
        // sprite, a coin, black text and the buy label.
        bool noPowerupSelected = !powerupsSelected.Any();
        GetElemByName<Button>("BuyPU").gameObject.SetActive(indexCentered > 0);
        GetElemByName<Button>("BuyPU").interactable = noPowerupSelected;
        GetElemByName<Button>("BuyPU").GetComponent<Image>().sprite =
            noPowerupSelected ? spriteFilled : spriteHighlighted;
        GetElemByName<Button>("BuyPU").transform.GetChild(0).GetComponent<Image>().sprite =
            noPowerupSelected ? spriteCoin : spriteTick;
        GetElemByName<Text>("BuyPU").color = noPowerupSelected ? Color.black : Color.white;

        SetText("BuyPU", noPowerupSelected ? i18n.__("{PowerupBuy}") : i18n.__("{PowerupSelected}"));

        // The price is cleared when a powerup is already selected, the centred slot is index 0, or
        // the powerup has no price.
        if (!noPowerupSelected || indexCentered < 1)
        {
            SetText("BuyPUPrice", string.Empty);
        }
        else
        {
            // Example: with nothing pending and slot 2 centred, this reads the data for
            // powerups[2]. A price of 0 or missing data leaves the price label empty.
            var powerup = Manager<InventoryManager>.Instance().GetPowerupData(powerups[indexCentered]);

            if (powerup != null && powerup.price > 0)
            {
                SetText("BuyPUPrice", powerup.price.ToString());
            }
            else
            {
                SetText("BuyPUPrice", string.Empty);
            }
        }
    }

    private void OpenPowerupScrollContent()
    {
        if (!powerupsScrollSnap)
        {
            return;
        }

        // Already built: returning here stops the powerups list from being filled twice and
        // falling out of line with the slots.
        if (powerupsScrollSnap.contents.Any())
        {
            return;
        }

        var scrollContentsPanel = powerupsScrollSnap.contentsPanel.transform;

        Manager<InventoryManager>.Instance().PowerupsData.ForEach(e =>
        {
            var powerupSlot = Instantiate(powerupSlotPrefab, scrollContentsPanel);
            PreparePowerupSlot(powerupSlot, e);
            powerupsScrollSnap.contents.Add(powerupSlot.GetComponent<RectTransform>());
            powerups.Add(e.itemId);
        });

        // Each slot is added to contents and its id to powerups in the same step, so both lists
        // keep the same order as PowerupsData.
        powerupsScrollSnap.SetupElements(0);
    }

    private void PreparePowerupSlot(Transform slot, Powerup powerup)
    {
        var slotGui = slot.gameObject.GetComponent<GUIElement>();
        slotGui.GetElemByName<Text>("Name").text = i18n.__(powerup.title);
        slotGui.GetElemByName<Text>("Description").text = i18n.__(powerup.description);
        // Child 0 keeps its scale, and every later child is shrunk to the carousel's minimum
        // scale.
        for (int i = 1; i < slot.childCount; ++i)
            slot.GetChild(i).transform.localScale *= minElementScale;

        var scrollContentsPanel = powerupsScrollSnap.contentsPanel.transform;

        if (placeholderTextures.Any())
        {
            // The new slot is already a child of the panel, so childCount - 1 is its position
            // among all children, and the placeholders repeat in a cycle. Example: with 3
            // textures, the fifth child gives (5 - 1) % 3 = 1.
            slotGui.GetElemByName<RawImage>("Icon").texture =
                placeholderTextures[(scrollContentsPanel.childCount - 1) % placeholderTextures.Count];
        }
    }
}
