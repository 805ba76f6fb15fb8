/*
 * Counts desired events toward the total and sets the total back to zero on any breaking event, so
 * the target must be reached in an unbroken run.
 */
namespace Assets.Scripts.Quests
{
    internal class CountingQuestInterpereter : QuestInterpreter
    {
        public CountingQuestInterpereter(QuestSaveObject quest)
        {
            Quest = quest;
        }

        public override float ProcessCollected(int collected) {
            return collected;
        }

        public override int ProcessDesired(int desired) {
            return desired;
        }

        public override void ProcessEvent(GameplayEvent ev)
        {
            // Desired types are checked first, so a type found in both lists only counts up.
            if (Quest.desiredEventTypes.IndexOf(ev.EventType) != -1)
            {

                Quest.collected++;
            }
            else if (Quest.breakingEventTypes.IndexOf(ev.EventType) != -1)
            {
                Quest.collected = 0;
                return;
            }
        }
    }
}
