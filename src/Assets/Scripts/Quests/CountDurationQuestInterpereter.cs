/*
 * Measures how long a state lasts. A desired event records the start time, and a breaking event
 * adds the elapsed time to collected in hundredths of a second.
 */
namespace Assets.Scripts.Quests
{
    internal class CountDurationQuestInterpereter : QuestInterpreter
    {
        private float startTimestamp;

        public CountDurationQuestInterpereter(QuestSaveObject quest)
        {
            Quest = quest;
        }

        public override float ProcessCollected(int collected) {
            return collected / 100f;
        }

        /// <summary>
        /// Integer division drops the fraction, so a stored 350 becomes 3.
        /// </summary>
        public override int ProcessDesired(int desired) {
            return desired / 100;
        }

        public override void ProcessEvent(GameplayEvent ev)
        {
            // A repeated desired event restarts the timer and drops the earlier start.
            if (Quest.desiredEventTypes.IndexOf(ev.EventType) != -1)
            {
                startTimestamp = ev.Timestamp;
            } else if (Quest.breakingEventTypes.IndexOf(ev.EventType) != -1)
            {
                // Zero marks no running timer, so a break without a start adds nothing. A start at
                // 12.30 and a break at 13.05 adds 75.
                if (startTimestamp != 0f)
                {
                    var duration = ev.Timestamp - startTimestamp;
                    if (duration > 0f)
                    {
                        Quest.collected += (int)(duration * 100);
                    }
                    startTimestamp = 0;
                }
                return;
            }
        }

        /// <summary>
        /// Clears the running timer without touching collected.
        /// </summary>
        public override void Reset()
        {
            startTimestamp = 0;
        }
    }
}
