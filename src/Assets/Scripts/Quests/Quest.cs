/*
 * Wraps a QuestSaveObject for play. It picks a QuestInterpreter by questType, forwards gameplay
 * events to it, and moves the saved status to Done, Completed or Skipped. The interpreter writes
 * quest.collected directly, and FeedEvent marks the quest Done once collected reaches
 * desiredCount. TryGivePrizeAndSetAsCompleted then pays the prize, saves through QuestManager and
 * unsubscribes from the Reset event. Display values pass through the interpreter, which scales
 * duration quests from hundredths of a second, and static factories build the save objects for
 * each kind of quest.
 */
using Assets.Scripts.Managers;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Quests
{
    public class Quest
    {
        /// <summary>
        /// The Collected() value captured by RememberCollected, which HasChanged uses to tell
        /// whether progress has moved since then.
        /// </summary>
        private float rememberedCollected;
        private QuestSaveObject quest;
        private QuestInterpreter questInterpreter;
        private static Language.I18n i18n = Language.I18n.Instance;

        public Quest(QuestSaveObject quest, int slotId)
        {
            this.quest = quest;
            // slotId is written into the save object itself, so it is stored with the quest.
            quest.slotId = slotId;
            // For questType 2 this call also sets desiredCount to 1 on the save object.
            questInterpreter = QuestInterpreters.GetQuestInterpreter(quest);
            
            // Listens for Reset until the prize is given or the quest is skipped.
            EventManager.StartListening("Reset", questInterpreter.Reset);
            rememberedCollected = 0f;
        }

        public static bool IsQuestDone(QuestSaveObject quest)
        {
            return quest.status == (int)QuestStatus.Done;
        }

        public static bool IsQuestSkipped(QuestSaveObject quest)
        {
            return quest.status == (int)QuestStatus.Skipped;
        }

        public static bool IsQuestCompleted(QuestSaveObject quest)
        {
            return quest.status == (int)QuestStatus.Completed;
        }

        /// <summary>
        /// Splits a semicolon-separated list; an empty string gives a list holding one empty entry.
        /// </summary>
        protected static List<string> GetMapNames(string mapNames)
        {
            return mapNames
                .Split(';')
                .ToList();
        }

        public Prize Prize
        {
            get => quest.prize;
        }

        public string Name
        {
            // Counting quests (type 0) fill the translated name with desiredCount; all other types
            // use duration.
            get { return i18n.__(quest.name, quest.questType == 0 ? quest.desiredCount : quest.duration); }
        }

        public float RememberedCollected
        {
            get { return rememberedCollected; }
        }

        /// <summary>
        /// Converted by the interpreter, so a duration quest with collected 250 reports 2.5.
        /// </summary>
        public float Collected()
        {
            return questInterpreter.ProcessCollected(quest.collected);
        }

        public int DesiredCount() {
            return questInterpreter.ProcessDesired(quest.desiredCount);
        }

        public QuestSaveObject QuestSaveObject
        {
            get
            {
                return quest;
            }
        }

        public bool IsDone
        {
            get
            {
                return IsQuestDone(quest);
            }
        }

        public bool IsCompleted
        {
            get
            {
                return IsQuestCompleted(quest);
            }
        }

        public bool HasElapsed
        {
            get
            {
                return quest.HasElapsed;
            }
        }

        /// <summary>
        /// Ticks are 100-nanosecond DateTime units. The result goes negative once questTimestamp
        /// plus QuestManager.TimeToElapseQuest is in the past.
        /// </summary>
        public long TicksLeftToElapse
        {
            get
            {
                return quest.questTimestamp + QuestManager.TimeToElapseQuest - System.DateTime.Now.Ticks;
            }
        }

        public bool IsSkipped
        {
            get
            {
                return IsQuestSkipped(quest);
            }
        }

        public void RememberCollected()
        {
            rememberedCollected = Collected();
        }

        /// <summary>
        /// True when progress has passed the remembered value or the quest is Done, for example
        /// remembered 2 and now 3.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                return Collected() > rememberedCollected || IsDone;
            }
        }

        public override string ToString()
        {
            return "Quest completed";
        }

        public void FeedEvent(GameplayEvent ev)
        {
            // Events are ignored once a quest leaves progress, so its counter freezes after Done.
            if (IsSkipped || IsDone || IsCompleted)
            {
                return;
            }

            questInterpreter.ProcessEvent(ev);
            // The comparison uses raw stored values, so duration quests compare hundredths against
            // duration times 100. A DontBreakFor quest becomes Done on the first event fed after
            // its wait has finished.
            if (quest.collected >= quest.desiredCount)
            {
                ScreenManager.Instance().GetCurrent().ShowDebug(ToString());
                SetAsDone();
            }

        }

        /// <summary>
        /// Does nothing unless the quest is Done. Because GivePrize moves the quest to Completed,
        /// repeated calls pay only once.
        /// </summary>
        public void TryGivePrizeAndSetAsCompleted() {
            if (IsDone)
            {
                GivePrize(quest);
                // Stores the raw collected value, which SetAsCompleted has just set to
                // desiredCount.
                rememberedCollected = quest.collected;
                EventManager.StopListening("Reset", questInterpreter.Reset);
            }
        }

        /// <summary>
        /// Static so a save object can be paid without a Quest wrapper; it also marks the quest
        /// Completed and saves.
        /// </summary>
        public static void GivePrize(QuestSaveObject quest)
        {
            Manager<QuestManager>.Instance().GivePrize(quest.prize);
            SetAsCompleted(quest);
        }

        private void SetAsDone()
        {
            quest.status = (int)QuestStatus.Done;
        }

        public void SetAsSkipped()
        {
            quest.status = (int)QuestStatus.Skipped;
            EventManager.StopListening("Reset", questInterpreter.Reset);
        }

        private static void SetAsCompleted(QuestSaveObject quest)
        {
            quest.status = (int)QuestStatus.Completed;
            // Progress is pinned to the target, and the completion time is stamped in ticks for
            // TicksLeftToElapse to count from.
            quest.collected = quest.desiredCount;
            quest.questTimestamp = System.DateTime.Now.Ticks;
            Manager<QuestManager>.Instance().Save();
        }

        public bool EqualsByType(QuestSaveObject questSave)
        {
            return questSave.EqualsByType(quest);
        }

        /// <summary>
        /// A counting quest (type 0) where each StoneDestroyed event adds one until count is
        /// reached.
        /// </summary>
        public static QuestSaveObject GetStoneQuest(int count, Prize prize, int id)
        {
            string name = "{QuestNameDestroyDone{0}}";
            var desiredGameplayEvents = new List<int> {
                (int)GameplayEventType.StoneDestroyed
            };
            return new QuestSaveObject
            {
                prize = prize,
                desiredCount = count,
                id = id,
                name = name,
                desiredEventTypes = desiredGameplayEvents,
                questType = 0
            };
        }

        public static QuestSaveObject GetSpikeQuest(int count, Prize prize, int id)
        {
            string name = "{QuestNameJumpDone{0}}";
            var desiredGameplayEvents = new List<int> {
                (int)GameplayEventType.JumpedSpike
            };
            return new QuestSaveObject
            {
                prize = prize,
                desiredCount = count,
                id = id,
                name = name,
                desiredEventTypes = desiredGameplayEvents,
                questType = 0
            };
        }

        public static QuestSaveObject GetCoinQuest(int count, Prize prize, int id)
        {
            string name = "{QuestNameGetCoin{0}}";
            var desiredGameplayEvents = new List<int> {
                (int)GameplayEventType.CoinPicked
            };
            return new QuestSaveObject
            {
                prize = prize,
                desiredCount = count,
                id = id,
                name = name,
                desiredEventTypes = desiredGameplayEvents,
                questType = 0
            };
        }

        /// <summary>
        /// A type 2 quest where MaxComboReached starts the wait and LostCombo stops it.
        /// desiredCount is left for the interpreter to set to 1.
        /// </summary>
        public static QuestSaveObject GetMaxComboQuest(float duration, Prize prize, int id)
        {
            string name = "{QuestNameComboMaxHold{0}}";
            var desiredGameplayEvents = new List<int> {
                (int)GameplayEventType.MaxComboReached
            };

            var breakGameplayEvents = new List<int> {
                (int)GameplayEventType.LostCombo
            };
            return new QuestSaveObject
            {
                prize = prize,
                duration = duration,
                id = id,
                name = name,
                desiredEventTypes = desiredGameplayEvents,
                breakingEventTypes = breakGameplayEvents,
                questType = 2
            };
        }

        /// <summary>
        /// A type 1 quest stored in hundredths, so duration 2.5 gives desiredCount 250. Timing
        /// starts on any roll start and ends on any roll stop.
        /// </summary>
        public static QuestSaveObject GetRollDurationQuest(float duration, Prize prize, int id)
        {
            string name = "{QuestNameRollTime{0}}";
            var desiredGameplayEvents = new List<int> {
                (int)GameplayEventType.SuccessfulRollStart,
                (int)GameplayEventType.FailedRollStart
            };

            var breakGameplayEvents = new List<int> {
                (int)GameplayEventType.FailedRollStop,
                (int)GameplayEventType.SuccessfullRollStop
            };
            return new QuestSaveObject
            {
                prize = prize,
                duration = duration,
                desiredCount = (int)(duration * 100f),
                id = id,
                name = name,
                desiredEventTypes = desiredGameplayEvents,
                breakingEventTypes = breakGameplayEvents,
                questType = 1
            };
        }

        /// <summary>
        /// Timing starts on any jump or flight extension and stops on landing or death, and a
        /// repeated takeoff restarts the timer.
        /// </summary>
        public static QuestSaveObject GetInAirDurationQuest(float duration, Prize prize, int id)
        {
            string name = "{QuestNameFlyTime{0}}";
            var desiredGameplayEvents = new List<int> {
                (int)GameplayEventType.FailedJump,
                (int)GameplayEventType.SuccessfulJump,
                (int)GameplayEventType.ExtendFlightDurationTriggered
            };

            var breakGameplayEvents = new List<int> {
                (int)GameplayEventType.LandOnGround,
                (int)GameplayEventType.Death
            };
            return new QuestSaveObject
            {
                prize = prize,
                duration = duration,
                desiredCount = (int)(duration * 100f),
                id = id,
                name = name,
                desiredEventTypes = desiredGameplayEvents,
                breakingEventTypes = breakGameplayEvents,
                questType = 1
            };
        }

    }
}
