// The main scene, built in code as Unity would load it from the scene file: the UI root (ScreenManager with its
// screens, popups, the "MessageBox" dialog and the slot prefabs), the managers with their inspector values, the
// debug objects BackendService looks up, the auto player and the camera. Level scenes carry the same UI root and
// managers (BuildCommon).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Managers.Classes;
using Player;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
	/// <summary>
	/// Every scene's shared objects, built in code. Order matters throughout: later steps find
	/// earlier objects by name (the HUD's buttons, the "AutoPlayer" object), and the click sound is
	/// added only to buttons that exist when the managers are built.
	/// </summary>
	public static class MainScene
	{
		public const string Name = "Main";

		/// <summary>The main scene under its name, the level scenes through LevelScene.</summary>
		public static void Register()
		{
			// Build is passed as a delegate and does not run here; LevelScene.Register reads
			// ContentData.json as it registers, so a missing or unreadable file fails at
			// registration, not at load.
			Host.RegisterScene(Name, Build);
			LevelScene.Register();
		}

		/// <summary>
		/// The main scene is only the common part plus a bare camera: unlike a level, it has no
		/// player, no EnvironmentManager and no GameManager object.
		/// </summary>
		public static void Build()
		{
			BuildCommon();
			// The "MainCamera" tag is what Unity's Camera.main looks up.
			new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
		}

		/// <summary>What every scene carries: the UI root, the debug objects, the managers and the auto player.</summary>
		public static void BuildCommon()
		{
			// The project's time setting: one fixed step a frame.
			Time.fixedDeltaTime = 1 / 60f;
			// Inactive holder: its children are inactive in the hierarchy, so their components
			// don't wake, yet they can still be cloned as slot and mark prefabs.
			var prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			// The UI comes first: BuildManagers gives the click sound to the buttons under the UI
			// root and the prefab holder, so any button made after it would get none.
			var ui = BuildUI(prefabs.transform);
			BuildManagers(ui, prefabs.transform);
		}

		// ---- the UI root ----

		static ScreenManager BuildUI(Transform prefabs)
		{
			var sm = Ui("UI", null, typeof(ScreenManager)).GetComponent<ScreenManager>();
			var root = sm.transform;
			// Hidden until a screen shows it.
			sm.fixedBackground = Ui("FixedBackground", root, typeof(Image)).transform;
			sm.fixedBackground.gameObject.SetActive(false);
			// One level slot prefab, shared by both level choosers and the setup screen.
			var levelSlot = LevelSlot(prefabs);

			// A progress screen is neither stackable nor given a Back button.
			sm.mainScreen = ProgressScreen<SingleProgressBarScreen>("MainScreen", root);

			// Not stackable, but it keeps the default Back button.
			var intro = Screen<FullScreenVideo>("IntroMovie", root, false);
			intro.introMovieUrl = "intro.mp4";
			Ui("FullScreenVideoPlayer", intro.transform, typeof(RawImage), typeof(VideoPlayer));

			// Neither stackable nor given the generic Back; its own CalibrationBack button calls
			// OnBackButtonClick instead.
			var calibration = Screen<Calibration>("Calibration", root, false, false);
			calibration.nextScreenName = "MainMenu";
			var background = Btn("ClickableBackground", calibration.transform, calibration.LagTapClick, "Tap here");
			Label("Messages", calibration.transform);
			var noty = Ui("NotyImages", calibration.transform).transform;
			Add<Image>("Note", noty);
			Btn("StartCalibration", Ui("Start", calibration.transform).transform, calibration.StartCalibration, "Start calibration");
			Btn("Next", calibration.transform, calibration.Next, "Next");
			Btn("CalibrationBack", calibration.transform, calibration.OnBackButtonClick, "Back");
			// Hidden only after its siblings are made; BuildManagers searches inactive buttons
			// too, so it still gets the click sound.
			background.gameObject.SetActive(false);

			// Its buttons are added near the end of BuildUI, once every screen and popup they open
			// exists.
			var menu = Screen<SingleScreen>("MainMenu", root);
			Currencies(menu.transform);

			var story = Screen<ChooseLevels>("ChooseLevels", root);
			var hits = Screen<ChooseLevels>("ChooseTopHits", root);
			hits.topHits = true;
			// Both choosers are wired alike and differ only in the topHits flag set above.
			foreach (var chooser in new[] { story, hits })
			{
				Currencies(chooser.transform);
				chooser.scrollSnap = Carousel("LevelsScroll", chooser);
				chooser.slotPrefab = levelSlot;
			}

			var setup = Screen<GameplaySetup>("GameplaySetup", root);
			Currencies(setup.transform);
			Label("BestPoints", setup.transform);
			Stars(setup.transform);
			setup.powerupsScrollSnap = Carousel("PowerupsScroll", setup);
			setup.powerupSlotPrefab = Slot("PowerupSlot", prefabs, "Name", "Description").transform;
			Add<RawImage>("Icon", setup.powerupSlotPrefab);
			setup.placeholderTextures = new List<Texture>();
			// Built from Ui rather than Btn, so its caption label and icon are added by hand and
			// it shows no caption text of its own.
			var buyPU = Ui("BuyPU", setup.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
			buyPU.onClick.AddListener(setup.SelectPowerUp);
			Add<Image>("BuyPUIcon", buyPU.transform);
			Label("BuyPU", buyPU.transform);
			Label("BuyPUPrice", setup.transform);
			setup.difficultyScrollSnap = Carousel("DifficultyScroll", setup);
			setup.difficultyPrefab = Slot("DifficultySlot", prefabs, "Name").transform;
			Add<RawImage>("Icon", setup.difficultyPrefab);
			// Every difficulty starts active; the title is a text key in braces, so Easy gives
			// "{DifficultyEasy}".
			foreach (var d in new[] { MainManager.DifficultyLevel.Easy, MainManager.DifficultyLevel.Normal, MainManager.DifficultyLevel.Hard })
				setup.difficultyLevels.Add(new GameplaySetup.DifficultyScrollElement { difficultyId = d, active = true, title = "{Difficulty" + d + "}" });
			// No listener: it only gets the shared click sound later.
			Btn("MoreDifficulty", setup.transform, null, "More difficulties");
			setup.levelSlotPrefab = levelSlot;
			setup.levelSlotPosition = Ui("LevelSlotPosition", setup.transform).transform;
			Btn("StartLevel", setup.transform, setup.StartLevelClick, "Start");

			var dressing = Screen<DressingRoom>("DressingRoom", root);
			Currencies(dressing.transform);
			Label("TotalSkinsComboValue", dressing.transform);
			dressing.skinPreview = Ui("SkinPreview", dressing.transform, typeof(Spine.Unity.SkeletonGraphic)).transform;
			dressing.slotsContent = Ui("SkinsContent", dressing.transform).transform;
			var skinSlot = Slot("SkinSlot", prefabs, "Name", "Description", "PriceSC", "PriceHC", "ScoreRequired");
			skinSlot.gameObject.AddComponent<Button>();
			Add<Image>("Label.SkinPreview", skinSlot.transform);
			// An empty caption still makes a child label; the button starts hidden.
			Btn("ComboBonus", skinSlot.transform, null, "").gameObject.SetActive(false);
			// A button for each state, named after it; the slot shows the one of the skin's state.
			var stateCaptions = new[] { "Selected", "Wear", "Buy with coins", "Buy with gems", "Score needed", "Unavailable" };
			// The state's integer value indexes the captions, so the states must run from 0 to 5:
			// the state worth 2 reads "Buy with coins", and a seventh state would throw
			// IndexOutOfRangeException.
			foreach (SkinData.State state in Enum.GetValues(typeof(SkinData.State)))
				Btn(state.ToString(), skinSlot.transform, null, stateCaptions[(int)state]);
			dressing.slotPrefab = skinSlot.transform;
			// Under the inactive holder, like the prefabs.
			dressing.slotDummy = Ui("SkinSlotDummy", prefabs).transform;

			var shop = Screen<ShopChooseProducts>("Shop", root);
			Currencies(shop.transform);
			Label("BundleHeaderText", shop.transform);
			Add<RawImage>("BundleRemoteImg", shop.transform);
			Label("SCPriceStartsAt", shop.transform);
			Label("HCPriceStartsAt", shop.transform);
			Label("BundlePrice", shop.transform);
			Btn("BuyMoreSC", shop.transform, shop.BuyMoreSCClick, "More coins");
			Btn("BuyMoreHC", shop.transform, shop.BuyMoreHCClick, "More gems");
			Btn("BuyBundle", shop.transform, shop.BuyBundleClick, "Buy the bundle");
			var productSlot = Slot("ProductSlot", prefabs, "ProductName", "ProductPrice");
			Add<RawImage>("ProductRemoteImg", productSlot.transform);
			productSlot.gameObject.AddComponent<Button>().onClick.AddListener(productSlot.Next);
			// Both product lists share one slot prefab but each gets its own content holder.
			foreach (var list in new ProductsListScreen[] { Screen<SCProductsList>("ShopSCProducts", root), Screen<HCProductsList>("ShopHCProducts", root) })
			{
				Currencies(list.transform);
				list.slotPrefab = productSlot.transform;
				list.slotsContent = Ui("ProductsContent", list.transform).transform;
			}

			var downloads = ProgressScreen<DownloadingScreen>("Downloads", root);
			downloads.progressValueText = Label("ProgressValue", downloads.transform);
			// A text key with a {0} slot for the progress value.
			downloads.progressValueTextString = "{Downloading{0}}";
			ProgressScreen<LoadingLevelScreen>("LoadingLevel", root);

			// The HUD is not stackable, but it keeps a Back button.
			var hud = Screen<GameplayUI>("GameplayUI", root, false);
			hud.ambientAllowed = false;
			hud.gameplayProgressSlider = Add<Slider>("ProgressBar", hud.transform);
			((RectTransform)hud.gameplayProgressSlider.transform).sizeDelta = new Vector2(600, 20);
			hud.checkpointProgressContainer = Ui("CheckpointMarks", hud.gameplayProgressSlider.transform).transform;
			// The mark prefab stays under the inactive holder; clones go into the container on the
			// progress slider.
			hud.checkpointProgressIndicator = Ui("CheckpointMark", prefabs, typeof(Image)).transform;
			foreach (var name in new[] { "Timer", "PointsCount", "CoinsCount", "Combo", "LivesCount", "ReadyTimer" })
				Label(name, hud.transform);
			var hudButtons = new Dictionary<string, UnityAction> { { "Jump", hud.JumpClick }, { "Transparency", hud.TransparencyClick },
				{ "Attack", hud.AttackClick }, { "Roll", hud.StartRollClick } };
			// Each button and its caption take the key's name; the AutoPlayer finds "Jump",
			// "Attack", "Transparency" and "Roll" by these names below, so renaming a key breaks
			// that lookup.
			foreach (var pair in hudButtons)
				Btn(pair.Key, hud.transform, pair.Value, pair.Key).gameObject.AddComponent<CounterDisplay>();
			// The GameManager is looked up at each click, not now: its object is made in
			// LevelScene.Build after BuildCommon has run.
			Btn("Pause", hud.transform, () => GameObjects.GetGameManager().Pause(), "Pause");
			Btn("Resume", hud.transform, () => GameObjects.GetGameManager().Resume(), "Resume");
			Btn("OpenOptions", hud.transform, () => hud.OpenPopup("OptionsPopup"), "Options");

			// Built as a screen rather than a popup: it is not stackable and keeps a Back button.
			var canvas = Screen<GameplayPopupCanvas>("GameplayPopupCanvas", root, false);
			Label("LevelName", canvas.transform);
			Currencies(canvas.transform);
			var levelAndExp = Ui("UserLevelAndExp", canvas.transform).transform;
			Label("UserLevel", levelAndExp);
			Add<Slider>("UserExp", levelAndExp);
			levelAndExp.gameObject.SetActive(false);

			var tapToStart = Popup<TapToStartPopup>("TapToStartPopup", root);
			var multiplier = Ui("SkinsMultiplier", tapToStart.transform).transform;
			Label("SkinsMultiplierValue", multiplier);
			QuestSlots(Ui("QuestsPanel", tapToStart.transform).transform, tapToStart.GetComponent<QuestsGUIAPI>());
			var powerup = Ui("ActivePowerup", tapToStart.transform).transform;
			Label("ActivePowerupValue", powerup);
			Add<Image>("ActivePowerupIcon", powerup);
			// Four empty sprite entries, so the list holds four items.
			tapToStart.sprites = new List<Sprite> { null, null, null, null };
			Btn("TapToStart", tapToStart.transform, () => GameObjects.GetGameManager().TapToStart(), "Tap to start");

			var win = Popup<YouWinPopup>("YouWinPopup", root);
			// Winning and failing both lead to the quests summary, and that leads back to the main
			// menu.
			win.nextPopupName = "QuestsSummary";
			Label("LevelPoints", win.transform);
			Stars(win.transform);
			Label("LevelCoins", win.transform);
			Btn("NextStage", win.transform, win.NextStage, "");
			Btn("Continue", win.transform, win.Next, "Continue");

			var fail = Popup<YouFailedPopup>("YouFailedPopup", root);
			fail.nextPopupName = "QuestsSummary";
			Btn("WatchAd", fail.transform, fail.ShowRewardedVideo, "Watch an ad");
			Label("CheckpointStarts", fail.transform);
			Btn("RepeatFromCheckpoint", fail.transform, () => GameObjects.GetGameManager().RepeatFromCheckpoint(), "Repeat from checkpoint");
			Btn("Repeat", fail.transform, () => GameObjects.GetGameManager().Repeat(), "Repeat");
			Btn("Continue", fail.transform, fail.Next, "Continue");

			var summary = Popup<QuestsSummary>("QuestsSummary", root);
			summary.nextScreenName = "MainMenu";
			QuestSlots(summary.transform, summary.GetComponent<QuestsGUIAPI>());

			var options = Popup<OptionsPopup>("OptionsPopup", root);
			options.PlayerHealthText = Label("PlayerHealth", options.transform, "Lives: ");
			options.PlayerHealthSlider = Add<Slider>("PlayerHealthSlider", options.transform);
			options.PlayerHealthSlider.minValue = 1;
			options.PlayerHealthSlider.maxValue = 10;
			options.PlayerHealthSlider.wholeNumbers = true;
			// The starting value is set before the listeners below are added, so building the
			// options does not call SliderHealthChanged.
			options.PlayerHealthSlider.value = 3;
			options.MusicDelayText = Label("MusicDelay", options.transform, "Music delay: ");
			options.MusicDelaySlider = Add<Slider>("MusicDelaySlider", options.transform);
			options.MusicDelaySlider.minValue = -0.5f;
			options.MusicDelaySlider.maxValue = 0.5f;
			options.PlayerHealthSlider.onValueChanged.AddListener(_ => options.SliderHealthChanged());
			options.MusicDelaySlider.onValueChanged.AddListener(_ => options.SliderMusicDelayChanged());
			options.AutoPlayerToggle = Add<Toggle>("AutoPlayerToggle", options.transform);
			options.IndicatorsToggle = Add<Toggle>("IndicatorsToggle", options.transform);
			// Indicators start on; LevelScene's pointer sprites are shown or hidden by this
			// toggle.
			options.IndicatorsToggle.isOn = true;
			Btn("ApplyOptions", options.transform, options.ApplyOptions, "Apply");
			Btn("GiveCoins", options.transform, options.GiveCoins, "Give coins");
			Btn("UnlockAllLevels", options.transform, options.UnlockAllLevels, "Unlock all levels");
			Btn("ResetSaves", options.transform, options.ResetSaves, "Reset saves");
			Btn("CloseOptions", options.transform, sm.ClosePopup, "Close");
			// The debug panel hangs from the UI root, not from the options popup.
			DebugObjects(root);

			var achievements = Popup<AchievementsBoard>("AchievementsBoard", root);
			achievements.slotsContent = Ui("AchievementsContent", achievements.transform).transform;
			var achievSlot = Slot("AchievementSlot", prefabs, "AchievTitle", "AchievDescription", "SCValue", "HCValue", "ExpValue");
			Add<Image>("AchievQuality", achievSlot.transform);
			var progress = Ui("AchievProgress", achievSlot.transform, typeof(Image), typeof(Slider));
			Label("AchievProgress", progress.transform);
			Btn("AchievClaim", achievSlot.transform, null, "Claim");
			// Three icon images, named after the reward kinds.
			foreach (var name in new[] { "SoftCurrency", "HardCurrency", "Experience" })
				Add<Image>(name, achievSlot.transform);
			achievements.slotPrefab = achievSlot.transform;
			Btn("CloseAchievements", achievements.transform, sm.ClosePopup, "Close");

			var ranking = Popup<Ranking>("Ranking", root);
			var viewport = Ui("RankingViewport", ranking.transform).transform;
			ranking.slotsContent = Ui("RankingContent", viewport).transform;
			var rankingSlot = Slot("RankingSlot", prefabs, "RankingPlace", "UserNick", "UserScore");
			ranking.slotPrefab = rankingSlot.transform;
			var special = Ui("CurrentUserSpecialSlotContainer", ranking.transform).transform;
			Slot("CurrentUserSpecialSlot", special, "RankingPlace", "UserNick", "UserScore");
			// The current user's own slot starts hidden; only its container is deactivated.
			special.gameObject.SetActive(false);
			Btn("CloseRanking", ranking.transform, sm.ClosePopup, "Close");

			var box = Popup<Dialog>("MessageBox", root);
			Label("MessageBoxHeader", box.transform);
			Label("MessageBoxBody", box.transform);
			// OK moves the dialog on, while Close goes through the ScreenManager's CloseDialog.
			Btn("MessageBoxOK", box.transform, box.Next, "OK");
			Btn("MessageBoxClose", box.transform, sm.CloseDialog, "Close");

			Btn("PlayStory", menu.transform, story.Open, "Story mode");
			Btn("PlayTopHits", menu.transform, hits.Open, "Top hits");
			Btn("OpenDressingRoom", menu.transform, dressing.Open, "Dressing room");
			// The shop opens by screen name, and the popups by the names given to them above; a
			// name that no longer matches opens nothing here.
			Btn("OpenShop", menu.transform, () => sm.OpenRemoteScreen("Shop"), "Shop");
			Btn("OpenAchievements", menu.transform, () => menu.OpenRemotePopup("AchievementsBoard"), "Achievements");
			Btn("OpenRanking", menu.transform, () => menu.OpenRemotePopup("Ranking"), "Ranking");
			Btn("OpenOptions", menu.transform, () => menu.OpenRemotePopup("OptionsPopup"), "Options");
			Btn("OpenCalibration", menu.transform, calibration.Open, "Calibration");

			// It starts disabled; LevelScene.Build finds it by the name "AutoPlayer" and turns it
			// on only for AutoPlay builds.
			var autoPlayer = new GameObject("AutoPlayer").AddComponent<AutoPlayer>();
			autoPlayer.enabled = false;
			// Transform.Find with a plain name searches direct children only, so it returns the
			// button rather than its same-named caption label, and the Image is the one Btn adds
			// to the button.
			autoPlayer.jumpImage = hud.transform.Find("Jump").GetComponent<Image>();
			autoPlayer.attackImage = hud.transform.Find("Attack").GetComponent<Image>();
			autoPlayer.transparencyImage = hud.transform.Find("Transparency").GetComponent<Image>();
			autoPlayer.rollImage = hud.transform.Find("Roll").GetComponent<Image>();
			return sm;
		}

		/// <summary>The texts, buttons and debug console BackendService finds by name at its start, wired to its methods.</summary>
		static void DebugObjects(Transform parent)
		{
			var panel = Ui("Debug", parent).transform;
			// A null caption makes no label, so the sign-in text is added by hand inside the
			// button; BackendService is resolved at click time.
			Label("debug.btn.sign", Btn("Button.SignIn", panel, () => Manager<BackendService>.Instance().SignIn(), null).transform);
			var actions = new Dictionary<string, UnityAction> {
				{ "Button.GPSAchievs", () => Manager<BackendService>.Instance().ShowAchievements() },
				{ "Button.GPSLadders", () => Manager<BackendService>.Instance().ShowLadders("global") },
				{ "Button.BackendSave", () => Manager<BackendService>.Instance().UserSaveSend() },
				{ "Button.BackendLoad", () => Manager<BackendService>.Instance().UserSaveLoad() } };
			// The caption drops the 7-character "Button." prefix: "Button.GPSAchievs" shows
			// "GPSAchievs".
			foreach (var pair in actions)
				Btn(pair.Key, panel, pair.Value, pair.Key.Substring(7));
			Label("debug.btn.auth", panel);
		}

		static void QuestSlots(Transform parent, QuestsGUIAPI api)
		{
			for (int i = 0; i < QuestManager.SlotCount; i++)
			{
				// A copy for each pass: a for loop's variable is shared by all passes, so without
				// it every lambda would see SlotCount.
				int slotId = i;
				var slot = Ui("Quest." + i, parent).transform;
				// Every name carries the slot index, so slot 0 holds "Header.0", "Description.0"
				// and so on.
				foreach (var name in new[] { "Header", "Description", "CompletionStatus", "NeededCoins", "NeededHC", "QuestCoinsPrize", "QuestExpPrize" })
					Label(name + "." + i, slot);
				Add<Slider>("QuestProgress." + i, slot);
				Label("TimeToNewQuestTimer." + i, Ui("TimeToNewQuest." + i, slot).transform);
				Add<Image>("CompletedQuestMask." + i, slot);
				Ui("QuestCompletionInfo." + i, slot);
				Label("QuestIsCompletedLabel." + i, slot, "Completed!");
				Btn("SkipWaitingQuest." + i, slot, () => api.SkipWaitingQuest(slotId), "Skip waiting");
				Btn("ExchangeUnfinishedQuest." + i, slot, () => api.ExchangeUnfinishedQuest(slotId), "Exchange");
			}
		}

		/// <summary>The slot of a level: in the level choosers and on the setup screen.</summary>
		static Transform LevelSlot(Transform prefabs)
		{
			var slot = Slot("LevelSlot", prefabs, "LevelName", "LevelDescription", "BestPoints");
			slot.gameObject.AddComponent<Button>();
			Add<Image>("LevelImage", slot.transform);
			Stars(slot.transform);
			var skulls = Ui("Skulls", slot.transform).transform;
			// Three skulls, all with the same name.
			for (int i = 0; i < 3; i++)
				Add<Image>("Skull", skulls);
			Btn("LevelBuy", slot.transform, null, "Buy");
			Btn("LevelLocked", slot.transform, null, "Locked");
			return slot.transform;
		}

		static StarChanger Stars(Transform parent)
		{
			var stars = Add<StarChanger>("Stars", parent);
			// Three star images under the StarChanger, all with the same name.
			for (int i = 0; i < 3; i++)
				Add<Image>("Star", stars.transform);
			return stars;
		}

		static void Currencies(Transform parent)
		{
			// Every screen with currencies gets the same two labels, "Coins" and "Gems".
			Label("Coins", parent);
			Label("Gems", parent);
		}

		static ScrollSnap Carousel(string name, SingleScreen screen)
		{
			var panel = Ui(name, screen.transform, typeof(ScrollRect));
			((RectTransform)panel.transform).sizeDelta = new Vector2(900, 300);
			var snap = panel.AddComponent<ScrollSnap>();
			snap.listener = screen;
			snap.rectPanel = panel.GetComponent<ScrollRect>();
			snap.contentsPanel = (RectTransform)Ui("Contents", panel.transform, typeof(HorizontalLayoutGroup)).transform;
			snap.rectCenter = (RectTransform)Ui("Center", panel.transform).transform;
			snap.forcedContentWidth = 300;
			// The slots (100 wide) a content width apart, the first on the panel's centre, where a rect's position is
			// counted from: so the snap's anchor offset is 0. A drag tells the snap through the ScrollRect.
			snap.contentsPanel.GetComponent<HorizontalLayoutGroup>().spacing = snap.forcedContentWidth - 100;
			snap.horizontalOffset = 0;
			// The ScrollRect's value change is the snap's only news of a drag.
			snap.rectPanel.onValueChanged.AddListener(_ => snap.ScrollRectMoved());
			return snap;
		}

		/// <summary>A prefab: a GUIElement with the named texts, kept under the inactive holder.</summary>
		static GUIElement Slot(string name, Transform parent, params string[] texts)
		{
			var slot = Ui(name, parent, typeof(GUIElement)).GetComponent<GUIElement>();
			foreach (var text in texts)
				Label(text, slot.transform);
			return slot;
		}

		/// <summary>A screen, hidden until it is opened; stackable screens go on the back stack.</summary>
		static T Screen<T>(string name, Transform root, bool stackable = true, bool back = true) where T : SingleScreen
		{
			// Hidden by its CanvasGroup, not deactivated, so the screen's scripts still wake and
			// run.
			var screen = Ui(name, root, typeof(CanvasGroup), typeof(T)).GetComponent<T>();
			Hide(screen.GetComponent<CanvasGroup>());
			screen.stackable = stackable;
			if (back)
				Btn("Back", screen.transform, screen.Back, "Back");
			return screen;
		}

		/// <summary>A loading screen: the game itself leaves it, so it has no Back.</summary>
		static T ProgressScreen<T>(string name, Transform root) where T : SingleProgressBarScreen
		{
			var screen = Screen<T>(name, root, false, false);
			screen.progressBar = Add<Slider>("ProgressBar", screen.transform);
			screen.progressText = Label("ProgressText", screen.transform);
			screen.loadingText = "{Loading}";
			screen.loadedText = "{Loaded}";
			return screen;
		}

		/// <summary>Popups and dialogs are active for their first frame, as the scene has them, and hidden.</summary>
		static T Popup<T>(string name, Transform root) where T : GUIElement
		{
			var popup = Ui(name, root, typeof(CanvasGroup), typeof(T)).GetComponent<T>();
			var group = popup.GetComponent<CanvasGroup>();
			// The popup ignores any parent group's alpha and input settings, so its own group
			// alone decides whether it shows.
			group.ignoreParentGroups = true;
			Hide(group);
			return popup;
		}

		static void Hide(CanvasGroup group)
		{
			// Invisible, and it takes no input: not even raycasts stop on it.
			group.alpha = 0;
			group.interactable = false;
			group.blocksRaycasts = false;
		}

		// ---- the managers ----

		/// <summary>
		/// A Prepare that reaches a manager not yet awake prepares it first (Manager.Instance), so the order is
		/// that of unloading: a scene's objects go in creation order, and the quest and achievement managers stop
		/// listening to the EventManager when they go.
		/// </summary>
		static void BuildManagers(ScreenManager ui, Transform prefabs)
		{
			// The content is read again here, so MainManager gets its own copy, not the one
			// LevelScene.Register read.
			var content = ReadContentData();
			// Each level's song preview: a blank placeholder, as the missing sound assets are.
			foreach (var level in content.storyMode.Concat(content.topHits))
				level.songPreview = AudioClip.Create(level.sceneName + "-preview", 44100 * 10, 1, 44100, false);
			// The skeleton's skins: the content's and the tutorial's (Player.Reset).
			Spine.SkeletonData.SkinNames.AddRange(content.skins.Select(s => s.spineName).Append("classic_headphones").Except(Spine.SkeletonData.SkinNames).ToList());
			foreach (var (id, price) in new[] { ("coins_small", 0.99m), ("coins_large", 4.99m), ("gems_small", 1.99m), ("gems_large", 9.99m), ("starter_bundle", 2.99m) })
				StandInStore.SetPrice(id, price, "$" + price.ToString(System.Globalization.CultureInfo.InvariantCulture));

			// MainManager is given the content before any later manager is made.
			Make<MainManager>("MainManager").ContentData = content;
			Make<BackendService>("BackendService");
			Make<InventoryManager>("InventoryManager");
			Make<AchievementManager>("AchievementManager");
			Make<QuestManager>("QuestManager");
			Make<EventManager>("EventManager");
			Make<AssetBundlesManager>("AssetBundlesManager");
			Make<ShopManager>("ShopManager");
			var sound = Make<GUISoundManager>("GUISoundManager");
			sound.ambientMusicAudioSource = Audio("AmbientMusic", sound.transform);
			sound.guiElemsCTAAudioSource = Audio("GUIElemsCTA", sound.transform);
			sound.effectsAudioSource = Audio("Effects", sound.transform);
			// 120 s of menu ambient; each click clip below is 4410 samples, 0.1 s.
			sound.menuAmbient = AudioClip.Create("MenuAmbient", 44100 * 120, 1, 44100, false);
			sound.calibrationClick = AudioClip.Create("CalibrationClick", 4410, 1, 44100, false);
			sound.anyButtonClick = AudioClip.Create("AnyButtonClick", 4410, 1, 44100, false);
			sound.openPromptClick = AudioClip.Create("OpenPromptClick", 4410, 1, 44100, false);
			// Every button of the scene carries the click sound of the sound manager in use (a level's copy destroys itself).
			var clicks = Manager<GUISoundManager>.Prepared() ? Manager<GUISoundManager>.Instance() : sound;
			// The true argument includes inactive buttons: the hidden ones and those in the prefab
			// holder.
			foreach (var button in ui.GetComponentsInChildren<Button>(true).Concat(prefabs.GetComponentsInChildren<Button>(true)))
				button.onClick.AddListener(clicks.AnyButtonClickSound);
			// One lyrics text per line of the file.
			Make<SongsLyricsParts>("SongsLyricsParts").texts = File.ReadAllLines(ResourcePath("SongsLyrics.txt"));
			Make<AdsManager>("AdsManager");
			Make<TestManager>("TestManager");
		}

		/// <summary>The content asset MainManager is given, read from the game's Resources as Unity loads an asset.</summary>
		public static ContentData ReadContentData() => JsonUtility.FromJson<ContentData>(File.ReadAllText(ResourcePath("ContentData.json")));

		/// <summary>A data file of the game's Resources, beside the program.</summary>
		static string ResourcePath(string name) => Path.Combine(AppContext.BaseDirectory, "Resources", name);

		static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

		static AudioSource Audio(string name, Transform parent)
		{
			var source = new GameObject(name).AddComponent<AudioSource>();
			// The false argument keeps its local transform values at their defaults instead of
			// keeping its world position.
			source.transform.SetParent(parent, false);
			return source;
		}

		// ---- objects ----

		static GameObject Ui(string name, Transform parent, params Type[] components)
		{
			// The RectTransform is listed first so that every UI object's transform is a
			// RectTransform, which the casts elsewhere rely on.
			var g = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
			if (parent != null)
				g.transform.SetParent(parent, false);
			return g;
		}

		static T Add<T>(string name, Transform parent) where T : Component => Ui(name, parent, typeof(T)).GetComponent<T>();

		static Text Label(string name, Transform parent, string text = "")
		{
			var label = Add<Text>(name, parent);
			// An empty string by default, so a label always has text that is not null.
			label.text = text;
			return label;
		}

		/// <summary>A button with its caption (if any) in a child text of the same name; the action is its persistent listener.</summary>
		static Button Btn(string name, Transform parent, UnityAction onClick, string caption)
		{
			var button = Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
			// A null action adds no listener; such a button only gets the shared click sound
			// later.
			if (onClick != null)
				button.onClick.AddListener(onClick);
			if (caption != null)
				Label(name, button.transform, caption);
			return button;
		}
	}
}
