namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Stored in QuestSaveObject.status; 0 is a running quest.
    /// </summary>
    public enum QuestStatus
    {
        Active = 0,
        Done = 1,
        Completed = 2,
        Skipped = 3
    }
}
