using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Managers.Classes;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds the content data and the level and difficulty choice, gives prizes into the game save and
/// loads level scenes. Preparing it reads the game save and the level progress.
/// </summary>
public class MainManager : Manager<MainManager>
{
    /// <summary>
    /// Any (0) means "any difficulty"; the other names are the highscore keys of the level save.
    /// </summary>
    public enum DifficultyLevel
    {
        Any = 0,
        Easy = 1,
        Normal = 2,
        Hard = 3
    }

    public static string chosenLevelName = string.Empty;
    public static bool TutorialMode;
    public static bool StoryMode = true;

    public ContentData ContentData;

    private static int LevelPriceHC { get { return 5; } }
    private const string MusicDelayPrefKey = "MusicDelay";

    private DifficultyLevel difficultyLevel = DifficultyLevel.Easy;
    private string difficultyLevelName;

    public QuestManager QuestManager
    {
        get { return Manager<QuestManager>.Instance(); }
    }

    public InventoryManager InventoryManager
    {
        get { return Manager<InventoryManager>.Instance(); }
    }

    /// <summary>
    /// Kept in PlayerPrefs; a calibration stores it negated and in seconds.
    /// </summary>
    public float MusicDelay
    {
        get { return PlayerPrefs.GetFloat(MusicDelayPrefKey, 0f); }
        set
        {
            PlayerPrefs.SetFloat(MusicDelayPrefKey, value);
            PlayerPrefs.Save();
        }
    }

    public bool FirstCalibrationDone
    {
        get { return PlayerPrefs.HasKey(MusicDelayPrefKey); }
    }

    /// <summary>
    /// The game save is read again, then the level progress, which the point total is summed from.
    /// </summary>
    protected override void Prepare()
    {
        LoadGameSave();
        LevelSaveManager.Instance.LoadSaves();
        UpdateLevelPointsTotal();
        StartCoroutine(FetchGiftsAfterLogin());
    }

    /// <summary>
    /// The server's gifts are fetched once the login has given an access token.
    /// </summary>
    private System.Collections.IEnumerator FetchGiftsAfterLogin()
    {
        yield return new WaitUntil(() => Manager<BackendService>.Instance().Authenticated);
        Manager<BackendService>.Instance().FetchGifts();
    }

    /// <summary>
    /// The main scene's first screens (a level scene opens its own): the main screen while the
    /// managers load, the intro movie on the first run, the calibration until one is done, then
    /// the main menu.
    /// </summary>
    protected override System.Collections.IEnumerator Init()
    {
        if (GameManager() != null)
        {
            yield break;
        }

        ScreenManager screens = ScreenManager.Instance();
        screens.MainScreen.Reset();
        screens.Open(screens.MainScreen);
        // Loading ends when the asset-bundle list has come and its downloads, which wait for the
        // login, are done, or when the server has not answered in time.
        AssetBundlesManager bundles = Manager<AssetBundlesManager>.Instance();
        float giveUpTime = Time.realtimeSinceStartup + 3f;
        yield return new WaitUntil(() => bundles.IsInitialized && Manager<BackendService>.Instance().Authenticated || Time.realtimeSinceStartup > giveUpTime);
        yield return null;
        yield return new WaitUntil(() => !bundles.IsDownloading());
        screens.MainScreen.SetProgress(1);

        GameSaveObject save = GameSaveSystem().Data().GameSaveObject;
        if (save.initialScreensSeen)
        {
            OpenCalibrationOrMenu();
            yield break;
        }

        FullScreenVideo intro = screens.GetComponentInChildren<FullScreenVideo>(true);
        screens.Open(intro);
        intro.SetNextAction(() =>
        {
            save.initialScreensSeen = true;
            SaveGameState();
            OpenCalibrationOrMenu();
        });
        intro.OpenIntroMovie();
    }

    private void OpenCalibrationOrMenu()
    {
        ScreenManager.Instance().Open(FirstCalibrationDone ? "MainMenu" : "Calibration");
    }

    #region Levels and difficulty

    public static Prize CalculateLevelPrize(DifficultyLevel difficulty, int stars, int levelNumber)
    {
        int difficultyFactor = Mathf.Max(1, (int)difficulty);
        return new Prize(10 * stars * difficultyFactor + 5 * levelNumber, 20 * stars * difficultyFactor, 0);
    }

    public string GetChosenLevelName()
    {
        return chosenLevelName;
    }

    /// <summary>
    /// The difficulty is remembered for each level.
    /// </summary>
    public DifficultyLevel GetCurrentDifficultyLevel()
    {
        if (difficultyLevelName != chosenLevelName)
        {
            difficultyLevelName = chosenLevelName;
            difficultyLevel = (DifficultyLevel)PlayerPrefs.GetInt(DifficultyPrefKey(), (int)DifficultyLevel.Easy);
        }
        return difficultyLevel;
    }

    public void SetDifficultyLevel(DifficultyLevel difficulty)
    {
        difficultyLevelName = chosenLevelName;
        difficultyLevel = difficulty;
        PlayerPrefs.SetInt(DifficultyPrefKey(), (int)difficulty);
        PlayerPrefs.Save();
    }

    private string DifficultyPrefKey()
    {
        return "LastSelectedDifficulty_" + chosenLevelName;
    }

    public List<string> GetDifficultyLevelsNames()
    {
        return new List<string>() { DifficultyLevel.Easy.ToString(), DifficultyLevel.Normal.ToString(), DifficultyLevel.Hard.ToString() };
    }

    /// <summary>
    /// Story-mode levels, then top hits; a new list each call.
    /// </summary>
    public List<string> GetAllLevelsNames()
    {
        return ContentData.storyMode.Concat(ContentData.topHits).Select(level => level.sceneName).ToList();
    }

    public List<string> GetLevelsNames()
    {
        return (StoryMode ? ContentData.storyMode : ContentData.topHits).Select(level => level.sceneName).ToList();
    }

    /// <summary>
    /// 1-based, in story order, with the top hits numbered after the story levels; 0 when unknown.
    /// </summary>
    public int GetLevelNumber(string levelName)
    {
        return GetAllLevelsNames().IndexOf(levelName) + 1;
    }

    public bool IsLastStoryModeLevel(string levelName)
    {
        return ContentData.storyMode.Count > 0 && ContentData.storyMode.Last().sceneName == levelName;
    }

    public int GetHardestDifficultyPlayedLevelScore(string levelName)
    {
        return LevelSaveManager.Instance.GetHardestDifficultyPlayedLevelScore(levelName);
    }

    public int GetBestLevelStars(string levelName, out DifficultyLevel difficulty)
    {
        return LevelSaveManager.Instance.GetBestLevelStars(levelName, out difficulty);
    }

    public bool CanBuyLevel()
    {
        return InventoryManager.CanAffordHardCurrency(LevelPriceHC);
    }

    public void BuyLevel(string levelName, Action done)
    {
        GameSaveSystem().Data().GameSaveObject.HardCurrency.AddValue(-LevelPriceHC);
        LevelSaveManager.Instance.UnlockLevel(levelName);
        LevelSaveSystem().SaveToStorage();
        SaveGameState();
        done();
    }

    /// <summary>
    /// A level in an asset bundle is loaded through the bundle, any other by its scene name.
    /// </summary>
    public void LoadLevelScene(string levelName, DifficultyLevel difficulty)
    {
        chosenLevelName = levelName;
        SetDifficultyLevel(difficulty);
        TutorialMode = !GameSaveSystem().Data().GameSaveObject.tutorialDone;
        LevelSaveSystem().Cleanup();
        // A level started without the setup screen (TestManager's) gets its records here.
        LevelSaveManager.Instance.LoadSaves(levelName);
        LevelSaveManager.Instance.SetLastSelectedLevelName();
        QuestManager.PrepareToStartSession();

        AssetBundlesManager assetBundlesManager = Manager<AssetBundlesManager>.Instance();
        if (assetBundlesManager != null && assetBundlesManager.SceneIsInBundle(levelName))
        {
            assetBundlesManager.LoadAssetBundle(levelName, sceneName =>
            {
                if (sceneName != null)
                {
                    StartCoroutine(LoadSceneWithProgress(sceneName));
                }
            });
        }
        else
        {
            StartCoroutine(LoadSceneWithProgress(levelName));
        }
    }

    /// <summary>
    /// The loading screen shows the load's progress until the level scene replaces it.
    /// </summary>
    private System.Collections.IEnumerator LoadSceneWithProgress(string sceneName)
    {
        LoadingLevelScreen loading = ScreenManager.Instance().GetComponentInChildren<LoadingLevelScreen>(true);
        loading.Reset();
        ScreenManager.Instance().Open(loading);
        AsyncOperation load = SceneManager.LoadSceneAsync(sceneName);
        while (!load.isDone)
        {
            loading.SetProgress(load.progress);
            yield return null;
        }
    }

    #endregion

    #region Game save

    public void GivePrize(Prize prize)
    {
        GameSaveObject save = GameSaveSystem().Data().GameSaveObject;
        save.SoftCurrency.AddValue(prize.softCurrency);
        save.HardCurrency.AddValue(prize.hardCurrency);
        save.Experience.AddValue(prize.experience);
        SaveGameState();
    }

    /// <summary>
    /// The total score is the sum of each level's best score over all difficulties.
    /// </summary>
    public void UpdateLevelPointsTotal()
    {
        GameSaveSystem().Data().GameSaveObject.pointsTotal = GetAllLevelsNames().Sum(levelName => LevelSaveManager.Instance.GetBestLevelScore(levelName));
    }

    /// <summary>
    /// Saves locally, then sends the save to the server when signed in.
    /// </summary>
    public void SaveGameState()
    {
        GameSaveSystem().SaveToStorage();

        BackendService backendService = Manager<BackendService>.Instance();
        if (backendService != null)
        {
            backendService.UserSaveSend();
        }
    }

    #endregion
}
