/*
 * In-run HUD. It keeps a progress slider in step with the player's time in the song, places
 * checkpoint markers along it, shows or hides the four action buttons, and writes the points,
 * coins, combo, lives, timer and countdown texts. BeforeEnter sets the slider range before the
 * markers are placed, because marker positions depend on that range. The button dictionaries are
 * filled by InitButtons, once per visit, and every button change is ignored until that has run.
 * Button clicks are passed on to the game manager, and nothing happens if there is none.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class GameplayUI : SingleScreen
{
    public enum UserButton
    {
        Jump,
        Transparency,
        Attack,
        Roll
    }

    [Header("Progress Slider")] public Slider gameplayProgressSlider;


    public Transform checkpointProgressContainer;
    public Transform checkpointProgressIndicator;

    /// <summary>
    /// Set to false by AfterLeave, so the next visit looks the buttons up again.
    /// </summary>
    private bool buttonsInited;

    private Dictionary<UserButton, Button> buttons = new Dictionary<UserButton, Button>();
    /// <summary>
    /// The last shown or hidden state of each button. ChangeButtonState uses it to tell when a
    /// button reappears.
    /// </summary>
    private Dictionary<UserButton, bool> buttonStates = new Dictionary<UserButton, bool>();

    private void Update()
    {
        if (IsActive() && GameObjects.GetPlayer() != null)
        {
            // The slider runs from 0 to the song length, so its value is the player's position
            // given as time.
            gameplayProgressSlider.value = GameObjects.GetPlayer().GetTimeByCurrentPosition();
        }
    }

    public override void BeforeEnter()
    {
        gameplayProgressSlider.interactable = false;
        gameplayProgressSlider.minValue = 0;
        gameplayProgressSlider.maxValue = GameManager().SongLength;
        RefreshValues();
        InitButtons();
        PrepareCheckpointsProgressIndicators();
    }

    public override void AfterEnter()
    {
        foreach (var button in buttons.Values)
        {
            // Takes the shared click sound off each in-run button. The buttons were collected
            // during BeforeEnter.
            button.onClick.RemoveListener(Manager<GUISoundManager>.Instance().AnyButtonClickSound);
        }
    }

    public void ShowButtonsForCurrentDifficultyLevel()
    {
        ToggleButtons(true);

        // Compares the enums as integers, so any level at or above Normal shows Transparency and
        // Roll. Below Normal, only Jump and Attack remain visible.
        bool level2PlusUnlocked = (int) Manager<MainManager>.Instance().GetCurrentDifficultyLevel() >= (int) MainManager.DifficultyLevel.Normal;

        ChangeButtonState(UserButton.Transparency, level2PlusUnlocked);
        ChangeButtonState(UserButton.Roll, level2PlusUnlocked);
    }

    public override void AfterLeave()
    {
        buttonsInited = false;
    }

    private void InitButtons()
    {
        if (!buttonsInited)
        {
            buttonsInited = true;

            foreach (UserButton userButton in System.Enum.GetValues(typeof(UserButton)))
            {
                // Each button is found by the enum member's name, for example "Roll". A state of
                // true is set here only once per visit.
                buttons[userButton] = GetElemByName<Button>(userButton.ToString());
                buttonStates[userButton] = true; //All buttons are active by default
            }
        }
    }

    public void HideButtons()
    {
        ToggleButtons(false);
    }

    private void ToggleButtons(bool enabled)
    {
        foreach (UserButton userButton in System.Enum.GetValues(typeof(UserButton)))
        {
            ChangeButtonState(userButton, enabled);
        }
    }

    public void ChangeButtonState(UserButton button, bool state = true)
    {
        if (!buttonsInited)
            return;

        buttons[button].gameObject.SetActive(state);

        // The scale animation plays only when a button goes from hidden to shown, not when an
        // already visible button is shown again.
        if (state && !buttonStates[button])
            buttons[button].GetComponent<CounterDisplay>().StartScaleAnimation();

        buttonStates[button] = state;
    }

    private void PrepareCheckpointsProgressIndicators()
    {
        float progressRectWidth = gameplayProgressSlider.GetComponent<RectTransform>().rect.width;
        // runDistance is speed multiplied by song length, which is the full run distance. If there is no
        // player, the nullable cast throws.
        float runDistance = (float) GameObjects.GetPlayer()?.GetSpeed() * gameplayProgressSlider.maxValue;

        // Destroy takes effect later in the frame, so DetachChildren removes the old markers at
        // once, and only the new ones stay under the container.
        foreach (Transform child in checkpointProgressContainer)
        {
            Destroy(child.gameObject);
        }

        checkpointProgressContainer.DetachChildren();

        foreach (Checkpoint checkpoint in GameObjects.GetGameManager().CheckpointList)
        {
            Transform indicator = Instantiate(checkpointProgressIndicator, checkpointProgressContainer);

            // Maps the spawn x, which runs from 0 to runDistance, onto -width/2 to +width/2.
            // Example: with width 400, runDistance 1000 and spawn x 250, the result is 250 / 1000
            // * 400 - 200 = -100.
            indicator.localPosition = new Vector3(
                checkpoint.GetSpawnPoint().x / runDistance * progressRectWidth - progressRectWidth / 2,
                indicator.localPosition.y,
                indicator.localPosition.z
            );
        }
    }

    private void RefreshValues()
    {
        gameplayProgressSlider.value = 0;
        GameObjects.GetPlayer()?.UpdateUI();
    }

    public void UpdateToSaveObjects()
    {
        UpdateCoins(GameSaveSystem().Data().GameSaveObject.SoftCurrency.GetValue());
        UpdatePoints(LevelSaveSystem().points);
    }

    public void UpdateGameplayTime()
    {
        SetText("Timer", GetSoundtrackTime().ToString("n2"));
    }

    public void UpdatePoints(int points)
    {
        SetText("PointsCount", points.ToString());
    }

    public void UpdateCoins(int coins)
    {
        SetText("CoinsCount", coins.ToString());
    }

    public void UpdateCombo(int pointsMultiplier)
    {
        SetText("Combo", "x" + pointsMultiplier);
    }

    public void UpdateLives(int livesCount)
    {
        SetText("LivesCount", livesCount.ToString());
    }

    public void UpdateReadyTimer(int readyTime)
    {
        Text counter = GetElemByName<Text>("ReadyTimer");
        // The font grows as the count drops: 3 gives 120, 2 gives 160 and 1 gives 200. The tilt is
        // a random angle between -22.5 and +22.5 degrees.
        counter.fontSize = 120 + (40 * (3 - readyTime));
        counter.text = readyTime.ToString();
        counter.transform.eulerAngles = new Vector3(0, 0, 45 * (0.5f - Random.value));
    }

    public void HideReadyTimer()
    {
        SetText("ReadyTimer", string.Empty);
    }

    // Buttons
    public void JumpClick()
    {
        GameObjects.GetGameManager()?.JumpClick();
    }

    public void AttackClick()
    {
        GameObjects.GetGameManager()?.AttackClick();
    }

    public void TransparencyClick()
    {
        GameObjects.GetGameManager()?.TransparencyClick();
    }

    public void StartRollClick()
    {
        GameObjects.GetGameManager()?.StartRollClick();
    }

    public void StopRollClick()
    {
        GameObjects.GetGameManager()?.StopRollClick();
    }

    public void HandleButtonsStates(bool jumpActive, bool attackActive, bool rollActive, bool transparencyActive)
    {
        // Fills the dictionaries first, so this works even when it is called before BeforeEnter.
        InitButtons();
        EnableButton(buttons[UserButton.Jump], jumpActive);
        EnableButton(buttons[UserButton.Attack], attackActive);
        EnableButton(buttons[UserButton.Roll], rollActive);
        EnableButton(buttons[UserButton.Transparency], transparencyActive);
    }
}
