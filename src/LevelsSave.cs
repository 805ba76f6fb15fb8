/*
 * Persists level data to a JSON file and tracks the current run's points, coins and stars. Saving
 * first raises the current level's best score, then writes level and unlock data built by
 * `LevelSaveManager`. Loading merges that data back through the same manager. A separate removal
 * system buffers instance IDs and commits them in batches.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using Assets.Scripts.Managers;

public class LevelsSave
{
	private string fileName;
	private FileSerializer fileSerializer;

	public int points;
	public int coins;
	public int stars;

    // Level saves for each level
    public Dictionary<string, LevelSaveObject> levelSaveObjects = new Dictionary<string, LevelSaveObject>();

    // Handle removals
    private List<string> removedList = new List<string>();
    private Dictionary<string, bool> removedDictionary = new Dictionary<string, bool>();


    public LevelsSave(string fileName) : base()
    {
        // For example, a name of "levels" becomes the file "levels.json".
        this.fileName = fileName + ".json";
    }

    public void FromStorage()
    {
        fileSerializer = new FileSerializer(fileName);
        string content = fileSerializer.Read();

        // A missing or empty file leaves current level data untouched.
        if (content.Equals(string.Empty)) return;

        JSONNode root = JSONNode.Parse(content);
        LevelSaveManager.MergeLevelsFromJSON(root["levels"]);
        LevelSaveManager.MergeUnlockedLevelsFromJSON(root["levelsUnlocked"]);
    }

    public void SaveToStorage()
    {
        // Best scores are updated first, so the file written below includes this run's result.
        BeforeSaveToStorage();

        // Create a file serializer
        fileSerializer = new FileSerializer(fileName);
        // Write savefile with json data
        JSONObject root = new JSONObject();
        root.Add("levels", LevelSaveManager.PrepareLocalLevelsSave());
        root.Add("levelsUnlocked", LevelSaveManager.PrepareLocalUnlockedLevels());
        // Newlines are stripped so the whole save is written as a single line.
        fileSerializer.Write(root.ToString().Replace("\n", string.Empty));
    }

    public void BeforeSaveToStorage()
    {
        // With no current level or score there is nothing to compare, so no best is changed.
        if (LevelSaveManager.Current == null || LevelSaveManager.CurrentScore == null) return;

        // Keep the best result and stars of the current level
        LevelSaveScoreObject score = LevelSaveManager.CurrentScore;
        // Only improvements are stored: a best of 120 with 100 points stays 120.
        if (points > score.bestResult.GetValue())
        {
            score.bestResult.SetValue(points);
        }
        if (stars > score.bestStars.GetValue())
        {
            score.bestStars.SetValue(stars);
        }
    }

    public void AfterFromStorage()
    {
        Manager<MainManager>.Instance().UpdateLevelPointsTotal();
    }

    #region RemovalSystem

    /// <summary>
    /// Queued IDs are not visible to `IsRemoved` until `Push` moves them.
    /// </summary>
    public void EnqueueRemoved(string instanceID)
    {
        removedList.Add(instanceID);
    }

    public void Push()
    {
        foreach (string instanceID in removedList)
        {
            removedDictionary[instanceID] = true;
        }
        removedList.Clear();
    }

    /// <summary>
    /// Clears both pending and committed removals and resets `points`; `coins` and `stars` are left
    /// as they are.
    /// </summary>
    public void Cleanup()
    {
        removedList.Clear();
        removedDictionary.Clear();

        points = 0;
    }

    public bool IsRemoved(string instanceID)
    {
        return removedDictionary.ContainsKey(instanceID);
    }

    #endregion
}
