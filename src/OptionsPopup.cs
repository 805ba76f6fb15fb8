/*
 * Options popup that edits player health, music delay, the AutoPlayer switch and input indicators,
 * and offers actions that grant a large prize, unlock every level and reset all saves. Start
 * records the scene's control values as defaults, remembers the label prefixes, then
 * ResetToDefault loads music delay from MainManager. ApplyOptions pushes the slider and toggle
 * values to the player, AutoPlayer, input pointers and game manager; tutorial mode then forces one
 * life.
 */
using System.Linq;
using Assets.Scripts.Managers;
using Player;
using UnityEngine;
using UnityEngine.UI;

public class OptionsPopup : Popup
{
    /// <summary>
    /// Set in Start, so Instance is null until this popup has started.
    /// </summary>
    private static OptionsPopup instance;
    public Text PlayerHealthText;
    public Slider PlayerHealthSlider;
    public Toggle AutoPlayerToggle;
    public Toggle IndicatorsToggle;
    public Text MusicDelayText;
    public Slider MusicDelaySlider;

    /// <summary>
    /// Label prefixes read once in Start; the slider handlers append the current value to them.
    /// </summary>
    protected string playerHealthText;
    protected string musicDelayText;

    /// <summary>
    /// Defaults are the control states set in the scene when Start runs.
    /// </summary>
    protected bool autoPlayerDefault;
    protected bool indicatorsDefault;
    protected int healthDefault;
    protected bool optionsApplied;

    public static OptionsPopup Instance
    {
        get { return instance; }
    }


    void Start()
    {
        instance = this;
        autoPlayerDefault = AutoPlayerToggle.isOn;
        indicatorsDefault = IndicatorsToggle.isOn;
        healthDefault = (int)PlayerHealthSlider.value;
        playerHealthText = PlayerHealthText.text;
        musicDelayText = MusicDelayText.text;

        MusicDelayText.text = musicDelayText + MusicDelaySlider.value;
        PlayerHealthText.text = playerHealthText + PlayerHealthSlider.value;
        // Music delay comes from MainManager rather than from a captured default, so the slider
        // shows the manager's current value.
        ResetToDefault();
    }

    public void SliderHealthChanged()
    {
        // Format "0" rounds to a whole number, so a value of 2.6 shows as 3.
        PlayerHealthText.text = playerHealthText + PlayerHealthSlider.value.ToString("0");
    }

    public void SliderMusicDelayChanged()
    {
        MusicDelayText.text = musicDelayText + MusicDelaySlider.value.ToString();
    }

    public void AutoPlayerToggled()
    {
        
    }

    public void IndicatorsToggled()
    {

    }

    protected bool OptionsHasChanged()
    {
        if (PlayerHealthSlider.value != healthDefault) return true;
        // Music delay is compared with MainManager's value, not with a stored default.
        if (MusicDelaySlider.value != Manager<MainManager>.Instance().MusicDelay) return true;
        if (AutoPlayerToggle.isOn != autoPlayerDefault) return true;
        if (IndicatorsToggle.isOn != indicatorsDefault) return true;
        return false;
    }

    public void ResetToDefault()
    {
        PlayerHealthSlider.value = healthDefault;
        MusicDelaySlider.value = Manager<MainManager>.Instance().MusicDelay;
        AutoPlayerToggle.isOn = autoPlayerDefault;
        IndicatorsToggle.isOn = indicatorsDefault;
    }

    public void GiveCoins()
    {
        // Goes through QuestManager.GivePrize, which hands the prize to MainManager.
        Manager<QuestManager>.Instance().GivePrize(new Prize(9999999, 99999, 9999999));
    }

    public void UnlockAllLevels()
    {
        Manager<MainManager>.Instance().GetAllLevelsNames().ForEach(e => LevelSaveManager.Instance.UnlockLevel(e));
        // The unlocks are written to storage once, after the loop.
        LevelSaveSystem().SaveToStorage();
    }

    public void ResetSaves()
    {
        // Game, level, quest and inventory data are each reset through the object that owns them.
        GameSaveSystem().ResetSave();
        LevelSaveManager.Instance.ResetSaves();
        Manager<QuestManager>.Instance().ResetAllQuest();
        Manager<InventoryManager>.Instance().ResetInventory();
    }

    /// <summary>
    /// Options are pushed to live objects only when something differs from the defaults or options
    /// were pushed before, so that setting them back to the defaults is pushed too; the player and
    /// AutoPlayer may be absent, hence the null checks.
    /// </summary>
    public void ApplyOptions()
    {
        if (OptionsHasChanged() || optionsApplied)
        {
            optionsApplied = true;
            var player = GameObjects.GetPlayer();
            player?.SetMaxLivesCount((int)PlayerHealthSlider.value);

            var autoPlayer = GameObject.Find("AutoPlayer");
            autoPlayer?.GetComponent<AutoPlayer>().Enable(AutoPlayerToggle.isOn);

            InputEventsPointers.GetPointers().ToList().ForEach(delegate(InputEventPointer pointer)
            {
                if (IndicatorsToggle.isOn) pointer.EnableRendering();
                else pointer.DisableRendering();
            });

            GameObjects.GetGameManager().MusicDelay = MusicDelaySlider.value;

            // InventoryAttached is set to false whenever options are pushed and a player exists.
            if (GameObjects.GetPlayer() != null) GameObjects.GetPlayer().InventoryAttached = false;

        }

        // Runs on every call, even when nothing was pushed, so tutorial mode always leaves the
        // player with one life.
        if (MainManager.TutorialMode)
        {
            var player = GameObjects.GetPlayer();
            player?.SetMaxLivesCount(1);
        }
    }
}
