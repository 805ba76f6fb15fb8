/*
 * Rewards staying unbroken for a set time. A desired event starts a coroutine on the player that
 * waits Quest.duration seconds of the player's position-based time and then increments collected.
 * A breaking event, a Death event or the Reset event that Quest subscribes stops the coroutine, so
 * the wait starts over on the next desired event.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Quests
{
    internal class DontBreakForQuestInterpereter : QuestInterpreter
    {
        private IEnumerator durationCoroutine;

        public DontBreakForQuestInterpereter(QuestSaveObject quest)
        {
            Quest = quest;
            // One finished wait completes the quest, since Quest.FeedEvent compares collected
            // against this desiredCount.
            quest.desiredCount = 1;
        }
            
        public override float ProcessCollected(int collected) {
            return collected;
        }

        public override int ProcessDesired(int desired) {
            return desired;
        }

        public override void ProcessEvent(GameplayEvent ev)
        {
            if (Quest.desiredEventTypes.IndexOf(ev.EventType) != -1)
            {
                // The field is not cleared when the wait finishes, so no new wait starts until
                // Reset runs.
                if (durationCoroutine != null)
                {
                    return;
                }
                else
                {
                    durationCoroutine = WaitForGameplaySecounds(Quest.duration);
                    GameObjects.GetPlayer().StartCoroutine(durationCoroutine);
                }
            }
            else if (Quest.breakingEventTypes.IndexOf(ev.EventType) != -1)
            {
                Reset();
            } else if (ev.Equals(GameplayEventType.Death))
            {
                Reset();
            }
        }

        /// <summary>
        /// Unlike Reset, this also wipes progress.
        /// </summary>
        public void Clear() {
            Quest.collected = 0;
            Reset();
        }

        public override void Reset()
        {
            if (durationCoroutine == null)
            {
                return;
            }
            GameObjects.GetPlayer().StopCoroutine(durationCoroutine);
            durationCoroutine = null;
            return;
        }

        private IEnumerator WaitForGameplaySecounds(float duration)
        {
            // Uses GetTimeAccordingToPosition, the same clock that GameplayEvent timestamps use.
            float endTime = GameObjects.GetPlayer().GetTimeAccordingToPosition() + duration;
            yield return new WaitUntil(() => endTime < GameObjects.GetPlayer().GetTimeAccordingToPosition());
            Quest.collected++;
        }

    }
}
