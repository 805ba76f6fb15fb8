namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Events about a whole session, fed to achievements; None on an achievement accepts any type.
    /// </summary>
    public enum MetaEventType
    {
        None = 0,
        GameWon = 1
    }
}
