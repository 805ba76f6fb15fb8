namespace Assets.Scripts.Enums
{
    /// <summary>
    /// Achievement ids; the built-in quests use them as their ids too, so each value is unique.
    /// </summary>
    public enum Achievements
    {
        kC_Q1 = 1,
        kC_Q4 = 4,
        kC_Q19 = 19,
        kC_Q22 = 22,
        kC_Q25 = 25,
        kC_Q34 = 34
    }
}
