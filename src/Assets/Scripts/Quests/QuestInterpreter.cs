/*
 * Defines the strategy that turns gameplay events into quest progress, and the factory that picks
 * one by questType.
 */
namespace Assets.Scripts.Quests
{
    public abstract class QuestInterpreter
    {
        /// <summary>
        /// The shared save object; interpreters change its collected value directly.
        /// </summary>
        public QuestSaveObject Quest { get; set; }

        protected QuestInterpreter() { }
        public abstract float ProcessCollected(int collected);
        public abstract int ProcessDesired(int desired);

        public abstract void ProcessEvent(GameplayEvent ev);

        /// <summary>
        /// Called on the global Reset event; the default has no state to clear.
        /// </summary>
        public virtual void Reset() { }
    }

    public static class QuestInterpreters
    {
        /// <summary>
        /// Types 0, 1 and 2 map to the counting, duration and unbroken-time interpreters, and any
        /// other value falls back to counting.
        /// </summary>
        public static QuestInterpreter GetQuestInterpreter(QuestSaveObject quest)
        {
            switch (quest.questType)
            {
                case 0:
                    return new CountingQuestInterpereter(quest);
                case 1:
                    return new CountDurationQuestInterpereter(quest);
                case 2:
                    return new DontBreakForQuestInterpereter(quest);
                default:
                    return new CountingQuestInterpereter(quest);
            }
        }
    }
}
