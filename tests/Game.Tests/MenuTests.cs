/*
 * Drives the main scene's menus the way a player would. Each test starts its own game with
 * Launch.Fresh or Launch.Restart, presses buttons by name or invokes them directly, and steps or
 * waits frames through Host. It then asserts on the ScreenManager's current screen and popup, on
 * the active texts of named elements, on the save, and on the logs and one-shot sounds Host
 * records. The static helpers at the top find the ScreenManager again through FindObjectOfType on
 * every access, so a lookup made after a restart sees the scene as it is then. PlayStory and
 * WinStory chain the chooser, the setup screen and a level into one call for the level tests, and
 * every test that starts a server stops it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Quests;
using Assets.Scripts.Managers;
using Example;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Launch;

namespace Game.Tests
{
    /// <summary>
    /// The menus on the main scene as the program builds and opens it, driven as a player does.
    /// </summary>
    public class MenuTests
    {
        static ScreenManager Screens => UnityEngine.Object.FindObjectOfType<ScreenManager>();
        /// <summary>
        /// The null-conditional turns "no screen open" into a null name instead of an exception;
        /// the fade test relies on GetCurrent being null partway through a fade.
        /// </summary>
        static string Current => Screens.GetCurrent()?.name;
        /// <summary>
        /// Null whenever no popup is open, which is how the tests check that a popup has closed or
        /// never opened.
        /// </summary>
        static string Popup => Screens.GetCurrentPopup()?.name;
        /// <summary>
        /// Searches through the ScreenManager rather than the current screen, so it also reaches
        /// screens that are not current, such as MainMenu's CanvasGroup while ChooseLevels is
        /// showing.
        /// </summary>
        static T Elem<T>(string name) where T : Component => Screens.GetElemByName<T>(name);

        /// <summary>
        /// Yields the active texts under the element as "Name=text" entries, e.g.
        /// "ProgressText=Loading...", which is the form every Contains and Equal below matches
        /// against.
        /// </summary>
        static List<string> Texts(string element) => Host.ActiveTexts(Elem<Transform>(element).gameObject);

        /// <summary>A story level chosen from the chooser on screen and started on Easy (the first by default).</summary>
        static void PlayStory(int slot = 0)
        {
            // The PlayStory press is skipped when the chooser is already current, e.g. after
            // NextStage has returned to ChooseLevels, so WinStory can be called a second time in
            // one session.
            if (Current != "ChooseLevels")
                Do("press PlayStory");
            ((ChooseLevels)Screens.GetCurrent()).scrollSnap.contents[slot].GetComponent<Button>().onClick.Invoke();
            // The one-second wait leaves the level loaded with GameplayUI current and
            // TapToStartPopup open, the state the HUD test checks first.
            Do("press StartLevel", "wait 1");
        }

        /// <summary>Story levels laid out as a short run to the finish, then tapped to start and run until the win popup.</summary>
        static YouWinPopup WinStory(int slot = 0)
        {
            // Both scenes are registered with the same short layout, a coin and then a finish,
            // before a level is chosen, so whichever of the two the slot loads can be won within
            // the frame limit below.
            foreach (string level in new[] { "monday", "run-the-beat" })
                Host.RegisterScene(level, () => LevelScene.Build("song 5\nplayer 0 0\nground -10 0 60\ncoin 8 1.5\nfinish 20 0"));
            PlayStory(slot);
            Do("press TapToStart");
            // Steps up to 900 frames and stops as soon as the win popup is open. If it never
            // opens, the cast on the next line yields null and the caller's assertions fail there.
            for (int i = 0; i < 900 && Popup != "YouWinPopup"; i++)
                Host.Step();
            return (YouWinPopup)Screens.GetCurrentPopup();
        }

        [Fact]
        public void FirstRunPlaysTheIntroThenCalibratesAndLaterStartsAtTheMenu()
        {
            // A first start with no save shows MainScreen and its loading text before anything
            // else.
            Launch.Fresh(1);
            Assert.Equal("MainScreen", Current);
            Assert.Contains("ProgressText=Loading...", Texts("MainScreen"));
            // After 2.5 seconds the intro movie has been logged as played, Calibration is current
            // with its Back button hidden, and initialScreensSeen is stored in the save.
            Do("wait 2.5");
            Assert.Contains((LogType.Log, "Handheld.PlayFullScreenMovie intro.mp4"), Host.Logs);
            Assert.Equal("Calibration", Current);
            Assert.False(Elem<Button>("CalibrationBack").gameObject.activeSelf);
            Assert.True(Save().initialScreensSeen);

            // A restart with that save no longer plays the intro but still lands on Calibration;
            // only once a MusicDelay is stored in PlayerPrefs does the next restart open MainMenu.
            Launch.Restart(3.2f);
            Assert.DoesNotContain((LogType.Log, "Handheld.PlayFullScreenMovie intro.mp4"), Host.Logs);
            Assert.Equal("Calibration", Current);

            PlayerPrefs.SetFloat("MusicDelay", -0.1f);
            PlayerPrefs.Save();
            Launch.Restart(3.2f);
            Assert.Equal("MainMenu", Current);
        }

        [Fact]
        public void WithTheServerTheFirstScreensComeAfterTheLoginAndTheBundleDownloads()
        {
            var server = Launch.StartServer();
            try
            {
                // The false argument and the server address make the start go through the login
                // and the bundle downloads.
                Launch.Fresh(0, false, server.Address);
                var screens = new List<string>();
                // Host.Step runs in the loop's increment, so the first sample is taken before any
                // frame. A screen is recorded only when it differs from the last one recorded, so
                // MainScreen counts once before Downloads and again after it.
                for (int i = 0; i < 120; i++, Host.Step())
                    if (screens.LastOrDefault() != Current)
                        screens.Add(Current);
                Assert.Equal(new[] { "MainScreen", "Downloads", "MainScreen", "Calibration" }, screens);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void SongsLyricsPartsDrawsTheLinesOfItsDataFile()
        {
            Launch.Fresh();
            // The data file is read from the test output folder, and each of the two random draws
            // must be one of its lines.
            string[] lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "SongsLyrics.txt"));
            Assert.Contains(Manager<SongsLyricsParts>.Instance().GetRandomText(), lines);
            Assert.Contains(Manager<SongsLyricsParts>.Instance().GetRandomText(), lines);
        }

        [Fact]
        public void NavigationKeepsTheBackStackAndBlocksTheScreenUnderAPopup()
        {
            Launch.Fresh(3.2f, true);
            Assert.Equal("MainMenu", Current);
            // Back is checked with activeInHierarchy on MainMenu but with activeSelf on each later
            // screen, where it is looked up on the current screen itself.
            Assert.False(Elem<Button>("Back").gameObject.activeInHierarchy);

            Do("press PlayStory");
            Assert.Equal("ChooseLevels", Current);
            Assert.True(Screens.GetCurrent().GetElemByName<Button>("Back").gameObject.activeSelf);
            // The screen that was left is faded to alpha 0 rather than removed, since its
            // CanvasGroup can still be found.
            Assert.Equal(0f, Elem<CanvasGroup>("MainMenu").alpha);

            Do("press Back");
            Assert.Equal("MainMenu", Current);
            Assert.False(Screens.GetCurrent().GetElemByName<Button>("Back").gameObject.activeSelf);

            Do("press OpenOptions");
            // Opening a popup leaves Current unchanged and takes input away from the screen under
            // it, while the popup's own CanvasGroup stays interactable.
            Assert.Equal("OptionsPopup", Popup);
            Assert.False(Elem<CanvasGroup>("MainMenu").interactable);
            Assert.True(Elem<CanvasGroup>("OptionsPopup").interactable);
            Do("press CloseOptions");
            // Closing the popup clears it, deactivates its object and gives input back to
            // MainMenu.
            Assert.Null(Popup);
            Assert.False(Elem<OptionsPopup>("OptionsPopup").gameObject.activeSelf);
            Assert.True(Elem<CanvasGroup>("MainMenu").interactable);
        }

        [Fact]
        public void ChooserFillsSlotsAndRemembersTheCentredLevel()
        {
            Launch.Fresh(3.2f, true);
            Do("press PlayStory");
            var chooser = (ChooseLevels)Screens.GetCurrent();
            // Slot 0 is Monday with no best result yet: its texts, one active Skulls child and no
            // active StarChanger children.
            var slot = chooser.scrollSnap.contents[0].GetComponent<GUIElement>();
            Assert.Equal(new[] { "LevelName=Monday", "LevelDescription=Story mode, level 1.", "BestPoints=0 pts" }, Host.ActiveTexts(slot.gameObject));
            Assert.Equal(1, slot.GetElemByName<Transform>("Skulls").Cast<Transform>().Count(t => t.gameObject.activeSelf));
            Assert.Equal(0, slot.GetComponentInChildren<StarChanger>(true).transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));

            // After a swipe to index 2, AfterResolutionChanged is called and the selected index
            // must still be 2.
            Do("swipe LevelsScroll 2");
            chooser.AfterResolutionChanged();
            Assert.Equal(2, chooser.scrollSnap.SelectedIndex);

            // Choosing slot 2 stores its level name on MainManager. Going back from setup shows
            // the same chooser instance, still on slot 2.
            chooser.scrollSnap.contents[2].GetComponent<Button>().onClick.Invoke();
            Assert.Equal("GameplaySetup", Current);
            Assert.Equal("dont-you-dare", MainManager.chosenLevelName);
            Do("press Back");
            Assert.Equal("ChooseLevels", Current);
            Assert.Equal(2, chooser.scrollSnap.SelectedIndex);
        }

        [Fact]
        public void SetupBuysThePowerupAndStartsTheLevelButHardIsComingSoon()
        {
            Launch.Fresh(3.2f, true);
            // Gives 80 coins so the 50-coin powerup can be bought and the later balance traced: 80
            // before a level starts, 80 - 50 = 30 after.
            Manager<MainManager>.Instance().GivePrize(new Prize(80, 0, 0));
            Do("press PlayStory");
            ((ChooseLevels)Screens.GetCurrent()).scrollSnap.contents[0].GetComponent<Button>().onClick.Invoke();
            var setup = (GameplaySetup)Screens.GetCurrent();
            Assert.Contains("LevelName=Monday", Texts("LevelSlotPosition"));
            Assert.Contains("BestPoints=0 pts", Host.ActiveTexts(setup.gameObject));
            Assert.Equal(new[] { "Name=Easy", "Name=Normal", "Name=Hard" }, Texts("DifficultyScroll"));

            // The second entry of the powerup carousel costs 50.
            Do("wait 0.1", "swipe PowerupsScroll 1");
            Assert.Contains("BuyPUPrice=50", Host.ActiveTexts(setup.gameObject));
            // Buying only marks the powerup Selected and disables BuyPU; no coins leave yet, as
            // the balance is still 80 after the Hard attempt below.
            Do("press BuyPU");
            Assert.Contains("BuyPU=Selected", Host.ActiveTexts(setup.gameObject));
            Assert.False(Elem<Button>("BuyPU").interactable);

            // Index 2 is Hard. StartLevel then shows a single Coming soon MessageBox inside the
            // current screen and logs userActionHalted instead of loading a level.
            Do("swipe DifficultyScroll 2");
            Do("press StartLevel");
            Assert.Equal("MessageBox", Screens.GetCurrent().GetComponentsInChildren<Dialog>().Single().name);
            Assert.Contains("MessageBoxBody=Coming soon!", Texts("MessageBox"));
            Assert.Contains(Host.Logs, l => l.text.Contains("userActionHalted"));
            Do("press MessageBoxOK");
            Assert.False(Elem<Dialog>("MessageBox").IsActive());
            Assert.Equal(80, Save().SoftCurrency.GetValue());

            // Back on Easy, StartLevel charges the powerup (80 - 50 = 30) and hands pu_comboup1 to
            // the inventory. After a second, monday is loaded with TapToStartPopup naming it Combo
            // Up.
            Do("swipe DifficultyScroll 0");
            Elem<Button>("StartLevel").onClick.Invoke();
            Assert.Equal(30, Save().SoftCurrency.GetValue());
            Assert.Equal(new List<string> { "pu_comboup1" }, Manager<InventoryManager>.Instance().PowerupsSelected);
            Do("wait 1");
            Assert.Equal(("monday", "TapToStartPopup"), (Host.SceneName, Popup));
            Assert.Contains("ActivePowerupValue=Combo Up", Texts("TapToStartPopup"));
        }

        [Fact]
        public void ADifficultyLeftOutOfTheCarouselIsNeverSet()
        {
            MainManager main = Launch.Fresh(3.2f, true);
            // Easy is marked inactive on the setup screen before it opens, so the carousel holds
            // only Normal and Hard and the difficulty is Normal straight away.
            Screens.GetComponentInChildren<GameplaySetup>(true).difficultyLevels[0].active = false;
            Do("press PlayStory");
            ((ChooseLevels)Screens.GetCurrent()).scrollSnap.contents[0].GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { "Name=Normal", "Name=Hard" }, Texts("DifficultyScroll"));
            Assert.Equal(MainManager.DifficultyLevel.Normal, main.GetCurrentDifficultyLevel());
            // Index 0 now holds Normal, so swiping to 1 and back to 0 must end on Normal, never on
            // the left-out Easy.
            Do("wait 0.1", "swipe DifficultyScroll 1", "swipe DifficultyScroll 0");
            Assert.Equal(MainManager.DifficultyLevel.Normal, main.GetCurrentDifficultyLevel());
        }

        [Fact]
        public void DressingRoomTriesBuysAndSelectsSkins()
        {
            Launch.Fresh(3.2f, true);
            // 600 coins covers the 500-coin ninja and leaves 100, the Coins value checked after
            // buying.
            Manager<MainManager>.Instance().GivePrize(new Prize(600, 0, 0));
            Do("press OpenDressingRoom");
            var room = (DressingRoom)Screens.GetCurrent();
            // Child 2 of the slot list is the ninja; its ComboBonus texts are left out of the
            // comparison.
            var ninja = room.slotsContent.GetChild(2).GetComponent<GUIElement>();
            Assert.Equal(new[] { "Name=Ninja", "Description=A ninja outfit.", "PriceSC=500", "PriceHC=0", "ScoreRequired=0", "PriceLockedSC=Buy with coins" },
                Host.ActiveTexts(ninja.gameObject).Where(t => !t.StartsWith("ComboBonus")));

            // Tapping the slot only shows the skin on the preview's SkeletonGraphic. The purchase
            // goes through PriceLockedSC and then shows Obtained.
            ninja.GetComponent<Button>().onClick.Invoke();
            Assert.Equal("ninja", room.skinPreview.GetComponent<Spine.Unity.SkeletonGraphic>().Skeleton.Skin.Name);
            ninja.GetElemByName<Button>("PriceLockedSC").onClick.Invoke();
            Assert.Contains("Coins=100", Host.ActiveTexts(room.gameObject));
            Assert.True(ninja.GetElemByName<Button>("Obtained").gameObject.activeSelf);
            // Pressing Obtained selects skin_ninja. The slot turns to Selected while slot 0 shows
            // Obtained again.
            ninja.GetElemByName<Button>("Obtained").onClick.Invoke();
            Assert.Equal("skin_ninja", Manager<InventoryManager>.Instance().SkinSelected.skinId);
            Assert.True(ninja.GetElemByName<Button>("Selected").gameObject.activeSelf);
            Assert.True(room.slotsContent.GetChild(0).GetComponent<GUIElement>().GetElemByName<Button>("Obtained").gameObject.activeSelf);
            // The expected label is built the same way as the total, 1 plus the inventory's summed
            // skin combo bonus.
            Assert.Contains("TotalSkinsComboValue=x" + (1 + Manager<InventoryManager>.Instance().SkinsTotalComboBonus), Host.ActiveTexts(room.gameObject));
        }

        [Fact]
        public void OptionsGiveCoinsUnlockAllLevelsAndResetSaves()
        {
            Launch.Fresh(3.2f, true);
            // Taken before any option is used, so ResetSaves can be checked against it.
            int unlockedAtStart = LevelSaveManager.PrepareLocalUnlockedLevels().Count;
            // GiveCoins sets the balance to 9999999 and UnlockAllLevels leaves 14 unlocked levels,
            // a count a restart keeps.
            Do("press OpenOptions", "press GiveCoins", "press UnlockAllLevels", "press CloseOptions");
            Assert.Contains("Coins=9999999", Host.ActiveTexts(Screens.GetCurrent().gameObject));
            Assert.Equal(14, LevelSaveManager.PrepareLocalUnlockedLevels().Count);

            Launch.Restart(3.2f, true);
            Assert.Equal(14, LevelSaveManager.PrepareLocalUnlockedLevels().Count);
            // ResetSaves brings coins back to 0 and the unlocked count back to its starting value.
            Do("press OpenOptions", "press ResetSaves", "press CloseOptions");
            Assert.Contains("Coins=0", Host.ActiveTexts(Screens.GetCurrent().gameObject));
            Assert.Equal(unlockedAtStart, LevelSaveManager.PrepareLocalUnlockedLevels().Count);
        }

        [Fact]
        public void OptionsAppliedInAPausedLevelSetTheLivesAndTheAutoPlayer()
        {
            Launch.Fresh(3.2f, true);
            PlayStory();
            // The 3.5-second wait outlasts the ready countdown, which the HUD test shows starting
            // at 3.
            Do("press TapToStart", "wait 3.5", "press Pause", "press OpenOptions");
            var options = (OptionsPopup)Screens.GetCurrentPopup();
            // The slider and toggle are set directly. ApplyOptions pushes them into the running
            // level, and after Resume the HUD shows 5 lives, the AutoPlayer component is enabled
            // and time runs at scale 1.
            options.PlayerHealthSlider.value = 5;
            options.AutoPlayerToggle.isOn = true;
            Do("press ApplyOptions", "press CloseOptions", "press Resume", "wait 0.1");
            Assert.Contains("LivesCount=5", Texts("GameplayUI"));
            Assert.True(GameObject.Find("AutoPlayer").GetComponent<Player.AutoPlayer>().enabled);
            Assert.Equal(1f, Time.timeScale);

            // Set back to the defaults, the options are pushed again.
            Do("press Pause", "press OpenOptions", "call PlayerHealthSlider 3", "call AutoPlayerToggle false");
            // The same path with 3 and false must reverse both settings, so applying is not
            // one-way.
            Do("press ApplyOptions", "press CloseOptions", "press Resume", "wait 0.1");
            Assert.Contains("LivesCount=3", Texts("GameplayUI"));
            Assert.False(GameObject.Find("AutoPlayer").GetComponent<Player.AutoPlayer>().enabled);
        }

        [Fact]
        public void CalibrationMeasuresTapsAgainstTheClicksAndStoresTheDelay()
        {
            Launch.Fresh(3.2f);
            Do("press StartCalibration");
            // Clears earlier sounds so that only the sounds made during calibration are counted.
            Host.OneShots.Clear();
            // The first tap comes 1.7 seconds in, then one every 1.48 seconds; after ten taps
            // exactly ten CalibrationClick one-shots have played.
            Do("wait 1.7");
            for (int i = 0; i < 10; i++)
                Do("press ClickableBackground", "wait 1.48");
            Assert.Equal(Enumerable.Repeat("CalibrationClick", 10), Host.OneShots);

            Assert.Contains("Messages=Calibration complete!", Texts("Calibration"));
            // The measured delay is stored on MainManager between -0.17 and -0.14, the options
            // popup shows it, and Next goes on to MainMenu.
            Assert.InRange(Manager<MainManager>.Instance().MusicDelay, -0.17f, -0.14f);
            Assert.Contains(Texts("OptionsPopup"), t => t.StartsWith("MusicDelay=Music delay: -0.1"));
            Do("press Next");
            Assert.Equal("MainMenu", Current);
        }

        [Fact]
        public void HudCountsDownAndShowsTheRunAndTheButtonsOfTheDifficulty()
        {
            Launch.Fresh(3.2f, true);
            PlayStory();
            // Before the tap, the HUD shows 3 lives, a 0.00 timer and one checkpoint mark. On the
            // default difficulty only Jump and Attack are shown, not Transparency or Roll.
            Assert.Equal(("GameplayUI", "TapToStartPopup"), (Current, Popup));
            var hud = Texts("GameplayUI");
            Assert.Contains("LivesCount=3", hud);
            Assert.Contains("Timer=0.00", hud);
            Assert.Equal(1, Elem<Transform>("CheckpointMarks").childCount);
            Assert.True(Elem<Button>("Jump").gameObject.activeSelf && Elem<Button>("Attack").gameObject.activeSelf);
            Assert.False(Elem<Button>("Transparency").gameObject.activeSelf || Elem<Button>("Roll").gameObject.activeSelf);

            // TapToStart closes the popup and starts a ready countdown at 3, one second later 2,
            // and five seconds in it is empty, three coins are counted and the timer has moved.
            Do("press TapToStart");
            Assert.Null(Popup);
            Assert.Contains("ReadyTimer=3", Texts("GameplayUI"));
            Do("wait 1");
            Assert.Contains("ReadyTimer=2", Texts("GameplayUI"));
            Do("wait 4");
            hud = Texts("GameplayUI");
            Assert.Contains("ReadyTimer=", hud);
            Assert.Contains("CoinsCount=3", hud);
            Assert.DoesNotContain("Timer=0.00", hud);
        }

        [Fact]
        public void TapToStartShowsTheQuestsExchangesAnUnfinishedOneAndSkipsTheWaitOfACompletedOne()
        {
            Launch.Fresh(3.2f, true);
            // 60 coins pays for one exchange. Slot 0 is left unfinished while slot 1 is marked
            // completed just now, so slot 1 shows a waiting timer instead of an exchange button.
            Manager<MainManager>.Instance().GivePrize(new Prize(60, 0, 0));
            var exchanged = Manager<QuestManager>.Instance().GetActiveQuests()[0].QuestSaveObject;
            var completed = Manager<QuestManager>.Instance().GetActiveQuests()[1].QuestSaveObject;
            completed.status = (int)QuestStatus.Completed;
            completed.questTimestamp = DateTime.Now.Ticks;
            PlayStory();
            var popup = Texts("TapToStartPopup");
            Assert.Contains("Header.0=Quest 1", popup);
            string quest = popup.Single(t => t.StartsWith("Description.0="));
            Assert.True(Elem<Button>("ExchangeUnfinishedQuest.0").gameObject.activeSelf);
            Assert.False(Elem<Button>("SkipWaitingQuest.0").gameObject.activeSelf);
            Assert.False(Elem<Button>("ExchangeUnfinishedQuest.1").gameObject.activeSelf);
            // The waiting time reads as two-digit hours, minutes and seconds.
            Assert.Matches(@"^TimeToNewQuestTimer\.1=\d\d:\d\d:\d\d$", popup.Single(t => t.StartsWith("TimeToNewQuestTimer.1=")));

            // Exchanging slot 0 replaces its description, takes SkipQuestCostInSoftCurrency from
            // the 60 coins, marks the old save object Skipped and disables the button.
            Do("press ExchangeUnfinishedQuest.0");
            Assert.DoesNotContain(quest, Texts("TapToStartPopup"));
            Assert.Equal(60 - QuestManager.SkipQuestCostInSoftCurrency, Save().SoftCurrency.GetValue());
            Assert.Equal((int)QuestStatus.Skipped, exchanged.status);
            Assert.False(Elem<Button>("ExchangeUnfinishedQuest.0").interactable);

            // Skipping the wait takes SkipWaitingCostInHardCurrency from the 10 hard currency held
            // before, hides the timer and offers an exchange in slot 1.
            Do("press SkipWaitingQuest.1");
            Assert.Equal(10 - QuestManager.SkipWaitingCostInHardCurrency, Save().HardCurrency.GetValue());
            Assert.True(Elem<Button>("ExchangeUnfinishedQuest.1").gameObject.activeSelf);
            Assert.False(Elem<Transform>("TimeToNewQuest.1").gameObject.activeSelf);
        }

        [Fact]
        public void QuestsSummaryPaysTheCompletedQuestWithItsAnimationsThenMovesOn()
        {
            // The server's quest data is edited before it is served: the third saved quest is
            // removed and the second needs a count of 1.
            var server = Launch.StartServer(data =>
            {
                var quests = data["quests"]["questSaveObjects"].AsArray();
                quests.RemoveAt(2);
                quests[1]["desiredCount"] = 1;
            });
            try
            {
                Launch.Fresh(3.2f, true, server.Address);
                WinStory();
                // Continue on the win popup leads to the QuestsSummary popup.
                Do("press Continue", "wait 0.1");
                Assert.Equal("QuestsSummary", Popup);
                Text coins = Screens.GetCurrent().GetElemByName<Text>("Coins");
                // The coin label is read before the summary's payout animation runs.
                int coinsBefore = int.Parse(coins.text);
                Do("wait 2");
                var summary = Texts("QuestsSummary");
                // The slot suffix comes from the key of the one-coin quest, e.g.
                // "Description.1=Collect 1 coins" gives ".1", and that slot's status, label and
                // experience prize are then checked.
                string slot = summary.Single(t => t.EndsWith("=Collect 1 coins")).Split('=')[0].Substring("Description".Length);
                Assert.Contains("CompletionStatus" + slot + "=1 / 1", summary);
                Assert.Contains("QuestIsCompletedLabel" + slot + "=Completed!", summary);
                Assert.Contains("QuestExpPrize" + slot + "=+ 30 exp", summary);
                // The 50-coin prize shows on the label and is in the save.
                Assert.Equal(coinsBefore + 50, int.Parse(coins.text));
                Assert.Equal(Save().SoftCurrency.GetValue(), coinsBefore + 50);
                // The summary is still open 3 seconds later and has given way to MainMenu after 5
                // more.
                Do("wait 3");
                Assert.Equal("QuestsSummary", Popup);
                Do("wait 5");
                Assert.Equal("MainMenu", Current);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void WinPopupAnimatesInOrderAndNextStageGoesToTheNextStageOrEndsTheStory()
        {
            Launch.Fresh(3.2f, true);
            var win = WinStory();
            var canvas = Screens.GetCurrent();
            // Each check becomes true once an animated value on the win popup or the canvas shows
            // its final number.
            var finals = new Func<bool>[] {
                () => win.GetElemByName<Text>("LevelPoints").text == LevelSaveManager.CurrentScore.bestResult.GetValue().ToString(),
                () => win.GetComponentInChildren<StarChanger>().transform.Cast<Transform>().Count(t => t.gameObject.activeSelf) == win.GetComponent<StarsGUIAPI>().Value,
                () => win.GetElemByName<Text>("LevelCoins").text == win.GetComponent<SoftCurrencyGUIAPI>().Value.ToString(),
                () => canvas.GetElemByName<Text>("Coins").text == Save().SoftCurrency.GetValue().ToString(),
                () => canvas.GetElemByName<Slider>("UserExp").value == Save().Experience.GetValue() };
            // Zero means "not reached yet", which is why frames are counted from 1.
            var doneAt = new int[finals.Length];
            // Over up to 600 frames, each check's first true frame is recorded; the loop ends
            // early once none is zero.
            for (int frame = 1; frame < 600 && doneAt.Contains(0); frame++, Host.Step())
                for (int i = 0; i < finals.Length; i++)
                    if (doneAt[i] == 0 && finals[i]()) doneAt[i] = frame;
            Assert.DoesNotContain(0, doneAt);
            // The frames must not decrease in list order, so points finish no later than stars and
            // so on, and the experience bar must finish strictly after the points.
            Assert.Equal(doneAt.OrderBy(f => f), doneAt);
            Assert.True(doneAt[4] > doneAt[0]);

            // NextStage after slot 0 returns to the chooser centred on slot 1.
            Do("press NextStage");
            Assert.Equal("ChooseLevels", Current);
            Assert.Equal(1, ((ChooseLevels)Screens.GetCurrent()).scrollSnap.SelectedIndex);

            // After a win on slot 11, NextStage opens ChooseTopHits instead, and Back from it goes
            // to MainMenu.
            WinStory(11);
            Do("press NextStage");
            Assert.Equal("ChooseTopHits", Current);
            Assert.Contains("LevelName=7 Nation Army", Texts("ChooseTopHits"));
            Do("press Back");
            Assert.Equal("MainMenu", Current);
        }

        [Fact]
        public void LevelStartShowsTheLoadingScreenUntilTheLevelSceneReplacesIt()
        {
            Launch.Fresh(3.2f, true);
            Do("press PlayStory");
            ((ChooseLevels)Screens.GetCurrent()).scrollSnap.contents[0].GetComponent<Button>().onClick.Invoke();
            // StartLevel shows LoadingLevel with its loading text and an empty bar; a single step
            // later the monday scene has replaced it.
            Elem<Button>("StartLevel").onClick.Invoke();
            Assert.Equal("LoadingLevel", Current);
            Assert.Contains("ProgressText=Loading...", Texts("LoadingLevel"));
            Assert.Equal(0f, Elem<LoadingLevelScreen>("LoadingLevel").progressBar.value);
            Host.Step();
            Assert.Equal("monday", Host.SceneName);
        }

        [Fact]
        public void MenusPlayTheAmbientTheSetupPreviewsTheSongButtonsClickAndTheHudIsQuiet()
        {
            Launch.Fresh(3.2f, true);
            var sound = Manager<GUISoundManager>.Instance();
            // The menus play menuAmbient on the ambient source.
            AudioSource music = sound.ambientMusicAudioSource;
            Assert.True(music.isPlaying);
            Assert.Same(sound.menuAmbient, music.clip);
            Host.OneShots.Clear();
            // One press plays exactly one AnyButtonClick.
            Do("press PlayStory");
            Assert.Equal(new[] { "AnyButtonClick" }, Host.OneShots);
            ((ChooseLevels)Screens.GetCurrent()).scrollSnap.contents[0].GetComponent<Button>().onClick.Invoke();
            // Opening setup swaps the clip to the level's song preview, and Back brings the
            // ambient back.
            Assert.Same(LevelSaveManager.Instance.GetLevelMetaInf("monday").songPreview, music.clip);
            Assert.NotNull(music.clip);
            Do("press Back");
            Assert.Same(sound.menuAmbient, music.clip);

            ((ChooseLevels)Screens.GetCurrent()).scrollSnap.contents[0].GetComponent<Button>().onClick.Invoke();
            // Once the level is running with GameplayUI current, the ambient source has stopped.
            Do("press StartLevel", "wait 1");
            Assert.Equal("GameplayUI", Current);
            Assert.False(music.isPlaying);
        }

        // ---- the rules the menus rest on ----

        [Fact]
        public void BackStackHoldsOnlyStackableScreensAndFadeInSwapsScreensAfterTheFade()
        {
            Launch.Fresh(3.2f, true);
            Do("press PlayStory");
            // Calibration is opened over ChooseLevels through its Open method. Back from it
            // returns to ChooseLevels, and a second Back returns to MainMenu.
            Host.CallMethod("Calibration", "Open");
            Do("press CalibrationBack");
            Assert.Equal("ChooseLevels", Current);
            Do("press Back");
            Assert.Equal("MainMenu", Current);
            Screens.Back(); // an empty stack: the last opened screen
            Assert.Equal("ChooseLevels", Current);

            // FadeIn runs as a coroutine. 0.45 seconds in, no screen is current, the old one is at
            // alpha 0 and the new one is still partly transparent; a second later DressingRoom is
            // current and opaque.
            var fade = Screens.FadeIn("DressingRoom");
            Screens.StartCoroutine(fade);
            Host.Run(0.45f);
            Assert.Null(Screens.GetCurrent());
            Assert.Equal(0f, Elem<CanvasGroup>("ChooseLevels").alpha);
            Assert.InRange(Elem<CanvasGroup>("DressingRoom").alpha, 0f, 0.99f);
            Host.Run(1);
            Assert.Equal("DressingRoom", Current);
            Assert.Equal(1f, Elem<CanvasGroup>("DressingRoom").alpha);
            // Back after the fade returns to ChooseLevels, the screen shown before it.
            Do("press Back");
            Assert.Equal("ChooseLevels", Current);
        }

        [Fact]
        public void ServerScreensOpenOnlyWithTheirDataAndAFailureOffersARetryWithAPrompt()
        {
            // No server address is given, so the ranking screen cannot get its data.
            Launch.Fresh(3.2f, true);
            Host.OneShots.Clear();
            Do("press OpenRanking");
            Assert.Null(Popup);
            // Sorted because only which two sounds play is checked, not their order.
            Assert.Equal(new[] { "AnyButtonClick", "OpenPromptClick" }, Host.OneShots.OrderBy(n => n));
            // No popup opens. A message box offers Retry and Close and blocks MainMenu; Retry
            // leaves the box up with still no popup, and Close hides it and restores input.
            var box = Texts("MessageBox");
            Assert.Equal(new[] { "MessageBoxHeader=Connection problem", "MessageBoxBody=Could not reach the server.", "MessageBoxOK=Retry", "MessageBoxClose=Close" }, box);
            Assert.False(Elem<CanvasGroup>("MainMenu").interactable);
            Do("press MessageBoxOK");
            Assert.True(Elem<Dialog>("MessageBox").IsActive());
            Assert.Null(Popup);
            Do("press MessageBoxClose");
            Assert.False(Elem<Dialog>("MessageBox").IsActive());
            Assert.True(Elem<CanvasGroup>("MainMenu").interactable);
        }
    }
}
