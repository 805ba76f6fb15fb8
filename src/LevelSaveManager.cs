/*
 * Keeps the player's level progress: per-level, per-difficulty best scores and stars, which levels
 * count as completed or unlocked, story-mode ordering and level display metadata. A lazily created
 * singleton owns a LevelsSave store, and most static members reach it through Instance. LoadSaves
 * must run first: it builds the story order and metadata from MainManager content data, loads
 * storage, fills missing score entries, then derives completed and unlocked lists. Completion
 * comes from any best score above zero. Unlocks come from a fixed rule table applied to the
 * completed list. Progress can be exported to and merged from JSON in a shape that round-trips
 * between the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Managers.Classes;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;


public class LevelSaveManager
{
    #region Members

    private static LevelSaveManager instance;
    private LevelsSave levelSaveSystem;
    /// <summary>
    /// Null until PrepareLevelsMetaInf runs inside LoadSaves, so GetLevelMetaInf called before
    /// LoadSaves fails on this field.
    /// </summary>
    public Dictionary<string, LevelMetaInf> levelMetaInfDict;
    /// <summary>
    /// One-shot hand-off: set through CompletedStoryModeStage and cleared by
    /// GetChooseLevelsEntryLevelName.
    /// </summary>
    private string completedPreviousStage;
    private List<string> levelsCompleted;
    private List<string> levelsUnlocked;
    private List<LevelUnlockRule> levelUnlockRules;


    #region Nested classes
    public class LevelMetaInf
    {
        public string sceneName;
        public string title;
        public string description;
        public int skulls;
        public Sprite levelPreview;
        public AudioClip songPreview;

        /// <summary>
        /// Copies the title and description ids from the record rather than resolved text.
        /// </summary>
        public LevelMetaInf(LevelDataRecord source)
        {
            this.sceneName = source.sceneName;
            this.title = source.titleId;
            this.description = source.descriptionId;
            this.levelPreview = source.levelImage;
            this.skulls = source.skulls;
             
            this.songPreview = source.songPreview;
        }

        /// <summary>
        /// Fallback for unknown scenes: skulls stay 0 and both previews stay null.
        /// </summary>
        public LevelMetaInf(string sceneName, string title, string description)
        {
            this.sceneName = sceneName;
            this.title = title;
            this.description = description;
        }
    }

    /// <summary>
    /// A rule fires only when every name in conditions is in the completed list. Null conditions
    /// mean the rule always fires.
    /// </summary>
    private struct LevelUnlockRule
    {
        public List<string> conditions;
        public List<string> unlocks;

        public LevelUnlockRule(List<string> conditions, List<string> unlocks)
        {
            this.conditions = conditions;
            this.unlocks = unlocks;
        }
    }
    #endregion

    #endregion


    #region Constructor

    public LevelSaveManager()
    {
        levelSaveSystem = new LevelsSave("levelsave");

        // prepare completed to levels unlocking
        completedPreviousStage = String.Empty;
        levelsCompleted = new List<string>();
        levelsUnlocked = new List<string>();

        // Rules form a chain: finishing all three levels of one group unlocks the next group. For
        // example, completing monday, when-it-comes and dont-you-dare unlocks the-lion-king,
        // what-would-you-do and sad-on-the-dancefloor. run-the-beat has two rules, so it unlocks
        // through either mandatory-titles or the keep-climbing-up group.
        levelUnlockRules = new List<LevelUnlockRule>()
        {
            // first level is not locked
            new LevelUnlockRule(null, new List<string>() {"monday", "when-it-comes", "dont-you-dare"}),
            new LevelUnlockRule(
                new List<string>() {"monday", "when-it-comes", "dont-you-dare"},
                new List<string>() {"the-lion-king", "what-would-you-do", "sad-on-the-dancefloor"}),
            new LevelUnlockRule(
                new List<string>() {"the-lion-king", "what-would-you-do", "sad-on-the-dancefloor"},
                new List<string>() {"keep-climbing-up", "enter-my-room", "colourless"}),
            new LevelUnlockRule(
                new List<string>() {"keep-climbing-up", "enter-my-room", "colourless"},
                new List<string>() {"if-i-ever-pray"}),
            new LevelUnlockRule(new List<string>() {"if-i-ever-pray"}, new List<string>() {"mandatory-titles"}),
            new LevelUnlockRule(new List<string>() {"mandatory-titles"}, new List<string>() {"run-the-beat"}),
            new LevelUnlockRule(new List<string>() {"keep-climbing-up", "enter-my-room", "colourless"}, new List<string>() {"run-the-beat"}),
        };
    }
    #endregion

    #region Static


    /// <summary>
    /// Created on first access. The constructor only sets up empty state and does not load
    /// anything.
    /// </summary>
    public static LevelSaveManager Instance
    {
        get
        {
            if (LevelSaveManager.instance == null)
            {
                LevelSaveManager.instance = new LevelSaveManager();
            }
            return LevelSaveManager.instance;
        }        
    }
    
    public LevelsSave LevelSaveSystem
    {
        get { return this.levelSaveSystem; }
    }

    private void PrepareLevelsMetaInf()
    {
        // Story-mode and top-hits records share one dictionary. A scene name appearing twice
        // across both lists makes Dictionary.Add throw.
        this.levelMetaInfDict = new Dictionary<string, LevelMetaInf>();

        MainManager.Instance().ContentData.storyMode.ForEach(delegate(LevelDataRecord e)
        {
            this.levelMetaInfDict.Add(e.sceneName, new LevelMetaInf(e));
        });

        MainManager.Instance().ContentData.topHits.ForEach(delegate(LevelDataRecord e)
        {
            this.levelMetaInfDict.Add(e.sceneName, new LevelMetaInf(e));
        });

    }

    public LevelMetaInf GetLevelMetaInf(string sceneName)
    {
        // Unknown scene names get a placeholder with empty title and description instead of null.
        LevelMetaInf levelMetaInf = new LevelMetaInf(sceneName, String.Empty, String.Empty);
        if (this.levelMetaInfDict.ContainsKey(sceneName))
        {
            this.levelMetaInfDict.TryGetValue(sceneName, out levelMetaInf);
        }

        return levelMetaInf;
    }

    public static LevelSaveObject Current
    {
        // Null when the chosen level has no save entry yet. GetLevelSave or LoadSaves creates such
        // entries.
        get { return LevelSaveObjects.ContainsKey(CurrentLevelName) ? LevelSaveObjects[CurrentLevelName] : null; }
    }

    public static LevelSaveScoreObject CurrentScore
    {
        get
        {
            // Null-conditional covers only a missing level. The dictionary indexer still needs an
            // entry for the current difficulty name.
            return Current?.highscores[CurrentDifficultyName];
        }
    }

    private static string CurrentLevelName
    {
        get { return MainManager.Instance().GetChosenLevelName(); }
    }

    private static string CurrentDifficultyName
    {
        get { return MainManager.Instance().GetCurrentDifficultyLevel().ToString(); }
    }

    private static Dictionary<string, LevelSaveObject> LevelSaveObjects
    {
        get {return Instance.LevelSaveSystem.levelSaveObjects;  }
    }
    #endregion

    /// <summary>
    /// With Any, every named difficulty is checked and the maximum is kept. For example, best
    /// scores of 500 on Easy and 800 on Hard give 800. Lookups go through GetLevelSave, which
    /// creates empty entries for missing level and difficulty pairs.
    /// </summary>
    public int GetBestLevelScore(string levelName, MainManager.DifficultyLevel difficulty = MainManager.DifficultyLevel.Any)
    {
        int topLevelScore = 0;

        if (difficulty == MainManager.DifficultyLevel.Any)
        {
            MainManager.Instance().GetDifficultyLevelsNames().ForEach(delegate(string difficultyName)
            {
                LevelSaveScoreObject levelSave = GetLevelSave(levelName, difficultyName);

                if (null != levelSave)
                {
                    topLevelScore = Mathf.Max(topLevelScore, levelSave.bestResult.GetValue());
                }
            });
        }
        else
        {
            LevelSaveScoreObject levelSave = GetLevelSave(levelName, difficulty.ToString());

            if (null != levelSave)
            {
                topLevelScore = levelSave.bestResult.GetValue();
            }
        }

        return topLevelScore;
    }

    /// <summary>
    /// Keeps the last nonzero score in the order of GetDifficultyLevelsNames, not the largest
    /// score. "Hardest" therefore relies on that list running from easiest to hardest.
    /// </summary>
    public int GetHardestDifficultyPlayedLevelScore(string levelName)
    {
        int topPlayedDifficultyLevelScore = 0;

        MainManager.Instance().GetDifficultyLevelsNames().ForEach(delegate(string difficultyName)
        {
            LevelSaveScoreObject levelSave = GetLevelSave(levelName, difficultyName);

            if (null != levelSave && levelSave.bestResult.GetValue() > 0)
            {
                topPlayedDifficultyLevelScore = levelSave.bestResult.GetValue();
            }
        });

        return topPlayedDifficultyLevelScore;
    }

    /// <summary>
    /// Walks every value of the DifficultyLevel enum in declaration order and keeps the last one
    /// with stars above zero. With no stars anywhere, it returns 0 and leaves difficulty at Easy.
    /// </summary>
    public int GetBestLevelStars(string levelName, out MainManager.DifficultyLevel difficulty)
    {
        int topLevelStars = 0;
        difficulty = MainManager.DifficultyLevel.Easy;
        foreach (MainManager.DifficultyLevel currentDifficulty in MainManager.DifficultyLevel.GetValues(typeof(MainManager.DifficultyLevel)))
        {
            var currentDifficultyId = MainManager.DifficultyLevel.GetName(typeof(MainManager.DifficultyLevel), currentDifficulty);
            LevelSaveScoreObject levelSave = LevelSaveManager.Instance.GetLevelSave(levelName, currentDifficultyId);

            if (null != levelSave && levelSave.bestStars.GetValue() > 0)
            {
                topLevelStars = levelSave.bestStars.GetValue();
                difficulty = currentDifficulty;
            }
        }

        return topLevelStars;
    }


    #region Story Mode progress tracking

    /// <summary>
    /// Returns the stored completed stage unchanged. The next stage is only computed in
    /// GetChooseLevelsEntryLevelName.
    /// </summary>
    public String NextStoryModeStage
    {
        get { return this.completedPreviousStage; }
    }

    public String CompletedStoryModeStage
    {
        set { this.completedPreviousStage = value; }
    }

    /// <summary>
    /// Picks the level the chooser opens on. With order [a, b, c] and completed stage "b", it
    /// returns "c". When nothing was recorded or the stage is not in story order, it returns the
    /// last selected level for the current mode, possibly an empty string. The stored stage is
    /// cleared, so a second call falls back to the saved selection.
    /// </summary>
    public String GetChooseLevelsEntryLevelName()
    {
        string entrySceneName = GetNextStoryModeStage(this.completedPreviousStage, storyModeOrder);
        this.completedPreviousStage = String.Empty;

        if (entrySceneName.Equals(String.Empty))
        {
            entrySceneName = GetLastSelectedLevelName();
        }

        return entrySceneName;
    }
    #endregion

    #region Last selected level (in chooser) saving

    /// <summary>
    /// Static and shared by all instances. It is refilled from content data on each LoadSaves.
    /// </summary>
    private static List<string> storyModeOrder = new List<string>();

    /// <summary>
    /// Stores MainManager.chosenLevelName under a mode-specific key and flushes PlayerPrefs right
    /// away.
    /// </summary>
    public void SetLastSelectedLevelName()
    {
        PlayerPrefs.SetString(this.GetLastSelectedLevelPrefKey(), MainManager.chosenLevelName);
        PlayerPrefs.Save();
    }


    public string GetLastSelectedLevelName()
    {
        string key = GetLastSelectedLevelPrefKey();
        return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : String.Empty;
    }

    public String GetNextStoryModeStage(string previousLevel, List<string> orderList)
    {
        if (orderList.Contains(previousLevel))
        {
            // The clamp keeps the index in range at the end of the list. A completed final stage
            // ("c" in [a, b, c]) returns "c" again rather than wrapping or returning empty.
            int nextIndex = Mathf.Clamp(orderList.IndexOf(previousLevel) + 1, 0, orderList.Count - 1);
            
            return orderList[nextIndex];
        }

        return String.Empty;
    }


    /// <summary>
    /// Prepare story mode levels order from content data.
    /// </summary>
    private void PrepareStoryModeLevelsOrder()
    {
        storyModeOrder.Clear();

        MainManager.Instance().ContentData.storyMode.ForEach(delegate(LevelDataRecord e)
        {
            storyModeOrder.Add(e.sceneName);
        });
    }

    private string GetLastSelectedLevelPrefKey()
    {
        // Story mode and top hits keep separate last selections, e.g. "LastSelectedLevel_story".
        return "LastSelectedLevel_" + (MainManager.StoryMode ? "story" : "tophits");
    }

    #endregion

    /// <summary>
    /// A lookup that also creates: a missing level or difficulty gets a fresh LevelSaveScoreObject,
    /// inserted into the store before returning. Callers can therefore use the result without null
    /// checks, and reads grow the store.
    /// </summary>
    public LevelSaveScoreObject GetLevelSave(string sceneName, string difficultyLevel)
    {
        LevelSaveScoreObject levelSave;
        LevelSaveObject levelSaveObject;
        if (!(LevelSaveSystem.levelSaveObjects.TryGetValue(sceneName, out levelSaveObject)))
        {
            // A new level object is registered below only after its difficulty entry exists, so
            // stored levels always hold at least the requested difficulty.
            levelSaveObject = new LevelSaveObject();
        }

        if (!(levelSaveObject.highscores.TryGetValue(difficultyLevel, out levelSave)))
        {
            levelSave = new LevelSaveScoreObject();
            levelSaveObject.highscores.Add(difficultyLevel, levelSave);
        }

        if (!(this.levelSaveSystem.levelSaveObjects.ContainsKey(sceneName)))
        {
            this.levelSaveSystem.levelSaveObjects.Add(sceneName, levelSaveObject);
        }
        
        return levelSave;
    }

    /// <summary>
    /// Touches every difficulty of one level so that each has a score entry, empty if nothing was
    /// stored.
    /// </summary>
    public void LoadSaves(string levelName)
    {
        MainManager.Instance().GetDifficultyLevelsNames().ForEach(delegate (string difficultyName)
        {
            this.GetLevelSave(levelName, difficultyName);
        });
    }
	    
    /// <summary>
    /// Order matters. Story order and metadata come from content data, and stored saves must load
    /// before default unlocks and the per-level entry fill. Completed and unlocked levels are
    /// derived last from the loaded scores.
    /// </summary>
    public void LoadSaves()
    {
        PrepareStoryModeLevelsOrder();
        PrepareLevelsMetaInf();            
        LevelSaveSystem.FromStorage();
        UnlockDefaultCoverLevels();

        MainManager.Instance().GetAllLevelsNames().ForEach(delegate(string levelName)
        {
            this.LoadSaves(levelName);            
        });

        UpdateCompleted();//set info about completed and locked/unlocked levels
        UpdateUnlocked();
    }

    /// <summary>
    /// Clears the in-memory progress and writes the empty store before reloading. LoadSaves then
    /// reapplies the default cover unlocks and the unconditional first unlock rule.
    /// </summary>
    public void ResetSaves()
    {
        levelSaveSystem.levelSaveObjects.Clear();
        levelsCompleted.Clear();
        levelsUnlocked.Clear();
        levelSaveSystem.SaveToStorage();
        LoadSaves();
    }
    #region  Full progress report (JSON-compatible) ################
    /// <summary>
    /// Prepare JSON node with unlocked levels names
    /// </summary>
    /// <returns>JSONNode - json array with unlocked level names</returns>
    public static JSONNode PrepareLocalUnlockedLevels()
    {
        // Produces a flat array of level names that MergeUnlockedLevelsFromJSON reads back.
        JSONNode unlockedLevelsNode = new JSONArray();

        Instance.levelsUnlocked.ForEach(delegate(String levelName)
        {
            unlockedLevelsNode.Add(levelName);
        });

        return unlockedLevelsNode;
    }

    /// <summary>
    /// Prepare JSON node with player progress
    /// </summary>
    public static JSONNode PrepareLocalLevelsSave()
    {
        // Output shape is {scene: {"highscores": {difficulty: {"bestScore", "bestStars"}}}}.
        // Difficulties with a zero best score are skipped, and levels left with no difficulties
        // are omitted entirely.
        JSONNode levelsNode = new JSONObject();
        //for every level
        foreach (var levelListData in Instance.levelSaveSystem.levelSaveObjects)
        {
            JSONNode levelDifficultiesNode = new JSONObject();
            //for every difficutly level
            foreach (var levelListItem in levelListData.Value.highscores)
            {
                if (levelListItem.Value.bestResult.GetValue() > 0)
                {
                    JSONNode levelResultNode = new JSONObject();
                    levelResultNode["bestScore"].AsInt = levelListItem.Value.bestResult.GetValue();
                    levelResultNode["bestStars"].AsInt = levelListItem.Value.bestStars.GetValue();
                    levelDifficultiesNode.Add(levelListItem.Key, levelResultNode);
                }
            }
            if (levelDifficultiesNode.Count > 0)
            {
                JSONNode dataLevelNode = new JSONObject();
                dataLevelNode["highscores"] = levelDifficultiesNode;
                levelsNode.Add(levelListData.Key, dataLevelNode);
            }
        }

        return levelsNode;
    }

    /// <summary>
    /// Update save system with new results data (if any)
    /// </summary>
    /// <param name="json"></param>
    public static void MergeLevelsFromJSON(string json)
    {
        MergeLevelsFromJSON(JSONNode.Parse(json));
    }

    /// <summary>
    /// Update save system with new results data (if any)
    /// </summary>
    /// <param name="levelsNode">JSON node with levels progress</param>
    public static void MergeLevelsFromJSON(JSONNode levelsNode)
    {
        // A null node leaves progress untouched and skips the completed and unlocked
        // recalculation.
        if (null == levelsNode)
        {
            return;
        }

        // Only names known to MainManager are read, so entries for unknown levels in the JSON are
        // ignored.
        MainManager.Instance().GetAllLevelsNames().ForEach(delegate(String levelName)
        {
            JSONNode levelNode = levelsNode[levelName];
            JSONNode savedHighscoresNode = levelNode["highscores"];

            if (savedHighscoresNode.Count > 0)
            {
                //for every difficulty level
                MainManager.Instance().GetDifficultyLevelsNames().ForEach(delegate(String difficultyName)
                {
                    JSONNode saveItemNode = savedHighscoresNode[difficultyName];
                    // Entries with a best score of 0 or below are skipped, matching what
                    // PrepareLocalLevelsSave writes.
                    if (saveItemNode["bestScore"].AsInt > 0)
                    {
                        LevelSaveScoreObject saveObject = Instance.GetLevelSave(levelName, difficultyName);
                        // Score and stars are each maxed on their own, so a merge never lowers
                        // local progress. For example, local 1200/2 stars and remote 900/3 stars
                        // become 1200/3.
                        saveObject.bestResult.SetValue(Mathf.Max(saveObject.bestResult.GetValue(), saveItemNode["bestScore"].AsInt));
                        saveObject.bestStars.SetValue(Mathf.Max(saveObject.bestStars.GetValue(), saveItemNode["bestStars"].AsInt));
                    }
                });
            }
        });

        // Recalculates after merging so that newly scored levels become completed and trigger
        // their unlock rules.
        UpdateCompleted();
        UpdateUnlocked();
    }

    /// <summary>
    /// Unlock levels from a JSON string
    /// </summary>
    public static void MergeUnlockedLevelsFromJSON(string json)
    {
        MergeUnlockedLevelsFromJSON(JSONNode.Parse(json));
    }

    /// <summary>
    /// Unlock levels from a JSON node
    /// </summary>
    public static void MergeUnlockedLevelsFromJSON(JSONNode node)
    {
        if (null == node)
        {
            return;
        }

        // Each child's string value is treated as a level name and unlocked without checking that
        // the level exists. Unlock rules are not re-run here.
        node.Children.ToList().ForEach(delegate(JSONNode levelName)
        {
            Instance.UnlockLevel(levelName.Value);
        });
    }

    #endregion

    #region Completed/unlocked levels handling

    /// <summary>
    /// The list stays free of duplicates; repeated calls have no effect.
    /// </summary>
    public void UnlockLevel(string levelName)
    {
        if (!levelsUnlocked.Contains(levelName))
        {
            levelsUnlocked.Add(levelName);
        }
    }

    public void MarkLevelCompleted(string levelName)
    {
        if (!levelsCompleted.Contains(levelName))
        {
            levelsCompleted.Add(levelName);
        }
    }

    public bool IsUnlocked(string levelName)
    {
        //all levels must be accesible at all times
        return true;
    }

    /// <summary>
    /// Only levels recorded by MarkLevelCompleted count, usually through UpdateCompleted.
    /// </summary>
    public bool IsCompleted(string levelName)
    {
        return levelsCompleted.Contains(levelName);
    }

    #endregion

    #region Game mode unlocked levels recalculation

    public static void UpdateCompleted()
    {
        UpdateCompleted(Instance.levelsCompleted);
    }

    /// <summary>
    /// Completion only grows here. Levels already in the list are skipped, and the rest become
    /// completed when any difficulty has a best score above zero. Checking scores through
    /// GetBestLevelScore also creates empty save entries for unplayed levels.
    /// </summary>
    public static void UpdateCompleted(List<string> completed)
    {
        List<string> remainingLevelNames = MainManager.Instance().GetAllLevelsNames();

        // remove completed levels
        completed.ForEach(delegate(String levelName)
        {
            if (remainingLevelNames.Contains(levelName))
            {
                remainingLevelNames.Remove(levelName);
            }
        });

        // add newly completed ones
        remainingLevelNames.ForEach(delegate(String levelName)
        {
            if (Instance.GetBestLevelScore(levelName) > 0)
            {
                Instance.MarkLevelCompleted(levelName);
            }
        });

        // Unlocking runs on the instance lists, not on the list passed in.
        UpdateUnlocked();
    }

    public static void UpdateUnlocked()
    {
        UpdateUnlocked(Instance.levelsCompleted, Instance.levelsUnlocked);
    }

    public static void UpdateUnlocked(List<string> completed, List<string> unlocked)
    {
        // Rules are applied in a single pass in table order, and unlocks only read completed
        // levels. A rule's outcome therefore does not depend on unlocks made earlier in the same
        // pass.
        Instance.levelUnlockRules.ForEach(delegate (LevelUnlockRule rule)
        {
            bool conditionsMet = true;
            if (null != rule.conditions)
            {
                rule.conditions.ForEach(delegate(String condition)
                {
                    // Every condition must appear in completed. One missing name makes the whole
                    // rule fail.
                    conditionsMet = conditionsMet && completed.Contains(condition);
                });
            }
            if (conditionsMet)
            {
                rule.unlocks.ForEach(delegate(String unlock)
                {
                    if (!unlocked.Contains(unlock))
                    {
                        Instance.UnlockLevel(unlock);
                    }
                });
            }
        });
    }

    /// <summary>
    /// Clears only the unlocked list. Completed levels remain, and nothing unlocks again until
    /// UpdateUnlocked or LoadSaves runs.
    /// </summary>
    public static void LevelsUnlockedReset()
    {
	    Instance.levelsUnlocked.Clear();
    }

    #endregion

    #region Default locked Story Mode levels movement

    /// <summary>
    /// These two levels are unlocked on every load, outside the rule table.
    /// </summary>
    private void UnlockDefaultCoverLevels()
    {
        UnlockLevel("7-nation-army");
        UnlockLevel("shake-it-off");
    }
    #endregion
}
