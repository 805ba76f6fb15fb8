using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One quest's definition and progress, as stored locally and sent by the server.
/// questType: 0 count, 1 summed duration, 2 unbroken span.
/// </summary>
[Serializable]
public class QuestSaveObject
{
    public int id;
    public string name;
    public int status;
    public int collected;
    public int desiredCount;
    public float duration;
    public int questType;
    public List<int> desiredEventTypes = new List<int>();
    public List<int> breakingEventTypes = new List<int>();
    public Prize prize;
    public int slotId = -1;
    public long questTimestamp;
    public int blockedByAchievement;

    /// <summary>
    /// The waiting time after completion, counted in DateTime ticks, has run out.
    /// </summary>
    public bool HasElapsed
    {
        get { return DateTime.Now.Ticks - questTimestamp >= Assets.Scripts.Managers.QuestManager.TimeToElapseQuest; }
    }

    public bool HasSlotId
    {
        get { return slotId >= 0; }
    }

    /// <summary>
    /// Copies the progress only; the definition of this quest stays.
    /// </summary>
    public void SetData(QuestSaveObject source)
    {
        status = source.status;
        collected = source.collected;
        questTimestamp = source.questTimestamp;
        slotId = source.slotId;
    }

    public void Clear()
    {
        status = 0;
        collected = 0;
        questTimestamp = 0;
        slotId = -1;
    }

    public bool EqualsByType(QuestSaveObject other)
    {
        return other.questType == questType && other.desiredEventTypes.SequenceEqual(desiredEventTypes);
    }

    public override string ToString()
    {
        return "id: " + id + ", name: " + name + ", status: " + status + ", collected: " + collected + "/" + desiredCount + ", slot: " + slotId;
    }
}
