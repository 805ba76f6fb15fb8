/*
 * Three achievement tiers, from bronze at 0 up to gold at 2.
 */
namespace Assets.Scripts.SaveSystem
{
    public enum AchievementQuality
    {
        bronze = 0,
        silver = 1,
        gold = 2
    }
}
