namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Selects the AchievementInterpreter method that counts an achievement.
    /// </summary>
    public enum AchievementInterpreterType
    {
        Counting = 0,
        CountingUnique = 1
    }
}
