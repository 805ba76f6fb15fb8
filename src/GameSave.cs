/*
 * Wraps a `GameSaveObject` and moves its data in three ways. It builds a local JSON snapshot that
 * also pulls in level, achievement, quest and inventory data from their managers. It merges a
 * remote JSON save back into local state. It converts between the object's secure counters and
 * plain ints around storage writes and reads. The merge keeps the higher of each local and remote
 * counter, hands each subsection to its manager, and then persists levels, quests and the game
 * state.
 */
using UnityEngine;
using SimpleJSON;

using Assets.Scripts.Managers;
using Assets.Scripts.Utils;

[System.Serializable]
public class GameSave : Save
{
    [SerializeField]
    GameSaveObject gameSaveObject = new GameSaveObject();

    public GameSave() : base()
    {
    }

    #region GameSaveNeutral

    public GameSaveObject GameSaveObject
    {
        get
        {
            return gameSaveObject;
        }
        set
        {
            gameSaveObject = value;
        }
    }

    #endregion

    #region GameSaveLocal

    /// <summary>
    /// Achievement, quest and inventory data come from their managers as JSON strings, so they are
    /// parsed back into nodes before being nested under their keys.
    /// </summary>
    public JSONNode PrepareLocalSave()
    {
        JSONObject json = new JSONObject();
        json ["checkpointStarts"].AsInt = gameSaveObject.CheckpointStarts.GetValue ();
        json["softCurrency"].AsInt = gameSaveObject.SoftCurrency.GetValue ();
        json["hardCurrency"].AsInt = gameSaveObject.HardCurrency.GetValue ();
        json["experience"].AsInt = gameSaveObject.Experience.GetValue ();
        json["levelsUnlocked"] = LevelSaveManager.PrepareLocalUnlockedLevels();
        json["levels"] = LevelSaveManager.PrepareLocalLevelsSave();

        json["achievements"] = JSON.Parse (AchievementManager.AchievementsSaveToJSON());
        json["quests"] = JSON.Parse(QuestManager.QuestSaveToJSON());
        json["inventory"] = JSON.Parse(Manager<InventoryManager>.Instance().InventorySaveToJSON());

        return json;
    }

    #endregion

    #region GameSaveRemote

    /// <summary>
    /// Parses the text and delegates to the node overload, so both entry points merge the same way.
    /// </summary>
    public void MergeRemoteSave(string json)
    {
        JSONNode data = JSONNode.Parse(json);
        MergeRemoteSave(data);
    }

    /// <summary>
    /// Counters never go down in a merge. For example, local soft currency 50 and remote 80 gives
    /// 80, while remote 30 leaves 50.
    /// </summary>
    public void MergeRemoteSave(JSONNode root)
    {
        // merge all numbers
        gameSaveObject.SoftCurrency.SetValue(Mathf.Max(gameSaveObject.SoftCurrency.GetValue(), root["softCurrency"].AsInt));
        gameSaveObject.HardCurrency.SetValue(Mathf.Max(gameSaveObject.HardCurrency.GetValue(), root["hardCurrency"].AsInt));
        gameSaveObject.Experience.SetValue(Mathf.Max(gameSaveObject.Experience.GetValue(), root["experience"].AsInt));
        gameSaveObject.CheckpointStarts.SetValue(Mathf.Max(gameSaveObject.CheckpointStarts.GetValue(), root["checkpointStarts"].AsInt));
        // save sync time
        gameSaveObject.syncTimestamp = WebUtils.StringToTimestamp(root["updatedAt"]);
        // merge achievements
        AchievementManager.AchievementsMergeFromJSON(root["achievements"]);
        // merge quest save
        QuestManager.QuestsMergeFromJSON(root["quests"].ToString());
        // merge inventory save
        Manager<InventoryManager>.Instance().InventoryMergeFromJSON(root["inventory"]["inventorySaveObject"]);
        // merge levels save
        LevelSaveManager.MergeLevelsFromJSON(root["levels"]);
        // Unlocked levels are merged after per-level data, and only then are levels written to
        // storage and quests saved, so the stored files reflect the merged state.
        LevelSaveManager.MergeUnlockedLevelsFromJSON(root["levelsUnlocked"]);
        LevelSaveManager.Instance.LevelSaveSystem.SaveToStorage();
        Manager<QuestManager>.Instance().Save();


        // Do some calculalations
        Manager<MainManager>.Instance().UpdateLevelPointsTotal();
        // The points total is recomputed from the merged levels before the game state is saved, so
        // the saved total matches them.
        Manager<MainManager>.Instance().SaveGameState();
    }


    #endregion

    /// <summary>
    /// The secure counters are copied into their plain serialized ints before the base save runs;
    /// otherwise stale values would be written.
    /// </summary>
    public override void BeforeSaveToStorage()
    {
        // Prepare save object
        gameSaveObject.PrepareSave();
        base.BeforeSaveToStorage ();
    }

    /// <summary>
    /// The secure counters are refilled from the just-loaded plain ints before the base hook runs,
    /// so later reads see the stored values.
    /// </summary>
    public override void AfterFromStorage()
    {
        // Load secure integers back to game save
        gameSaveObject.LoadSecureStats();
        base.AfterFromStorage ();
    }
}
