/*
 * Keeps the player's quest rotation: a saved list of quest records, up to three active quests held
 * in numbered slots, and a list of finished or skipped records kept out of rotation. Prepare loads
 * the local save and asks the backend for quests. On either answer it rebuilds the slot lists
 * through PrepareQuests and saves. Gameplay events reach the active quests through FeedQuests. At
 * session start and on skips, RefreshActiveQuestsList retires quests that are completed and
 * elapsed, or skipped, and fills their slots with random eligible quests. Currency for skips is
 * read from MainManager and charged through InventoryManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.Quests;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Managers
{
    public class QuestManager : Manager<QuestManager>
    {
        /// <summary>
        /// Created and loaded in Prepare; every other member reads through it, so none of them
        /// works before Prepare has run.
        /// </summary>
        private SaveSystem<QuestSave> questSaveSystem;
        
        //задания, которые не являются взятыми или выполненными и не потеряли свой приоритет
        private List<QuestSaveObject> filteredQuests = new List<QuestSaveObject>();

        /// <summary>
        /// List index matches slot id once PrepareQuests has sorted a full set, and exchanges keep
        /// that by removing and reinserting at the same index; ExchangeActiveQuest and SkipQuest
        /// take list indexes as slot ids.
        /// </summary>
        private List<Quest> activeQuests = new List<Quest>(SlotCount);
        
        //задания, выполненные или пропущенные
        private List<QuestSaveObject> processedQuests = new List<QuestSaveObject>();

        /// <summary>
        /// The live list inside the loaded save data, so edits to these records are what Save
        /// writes.
        /// </summary>
        private List<QuestSaveObject> AllQuests { get { return questSaveSystem.Data().QuestSaveObjects; }}

        public static long TimeToElapseQuest { get { return 432000000000; } }
        public static int SkipQuestCostInSoftCurrency { get { return 50; } } 
        public static int SkipWaitingCostInHardCurrency { get { return 1; } } 
        /// <summary>
        /// Used as the initial capacity of activeQuests, the fill target in PrepareQuests and the
        /// cap in GetActiveQuests.
        /// </summary>
        public static int SlotCount { get { return 3; } } //3 задания одновременно
        
        public void Save()
        {
            questSaveSystem.SaveToStorage();
        }
        
        //поменялся ли список активных заданий 
        public bool ActiveQuestsHasChanged()
        {
            // Checks the whole list, including any entries past SlotCount that GetActiveQuests
            // leaves out.
            return activeQuests.Any(quest => quest.HasChanged);
        }

        public bool CanExchangeUnfinishedQuest()
        {
            // Compares the soft-currency balance in the game save with the cost: with a cost of
            // 50, a balance of 49 gives false and 50 gives true.
            return Manager<MainManager>.Instance().GameSaveSystem().Data().GameSaveObject.SoftCurrency.GetValue() >= SkipQuestCostInSoftCurrency;
        }

        public bool CanExchangeQuestOnDemand()
        {
            return Manager<MainManager>.Instance().GameSaveSystem().Data().GameSaveObject.HardCurrency.GetValue() >= SkipWaitingCostInHardCurrency;
        }

        public override void PrepareToStartSession()
        {
            PrepareQuestsForNewSession();
        }

        public void PrepareQuestsForNewSession()
        {
            // Each active quest first gets a chance to pay out and be marked completed, so the
            // refresh below can retire quests that are completed and have also elapsed.
            activeQuests.ForEach(quest => quest.TryGivePrizeAndSetAsCompleted());
            RefreshActiveQuestsList();
            // Runs after the refresh, so only the quests now in slots record their collected
            // state.
            GetActiveQuests().ForEach(quest => quest.RememberCollected());
        }

        protected override void Prepare()
        {
            // A new save system is built on every call, so ResetAllQuest, which calls Prepare
            // again, also reloads it from storage.
            questSaveSystem = new SaveSystem<QuestSave>("player");
            questSaveSystem.FromStorage();
            // Reference taken before the backend reply is loaded from JSON; in the success path
            // its records are copied by id onto the records then in Data().
            var questSave = questSaveSystem.Data();

            Manager<BackendService>.Instance().GetQuests(
                delegate(string body)
                {
                    QuestSaveFromJSON(body);
                    questSave.QuestSaveObjects.ForEach(delegate(QuestSaveObject quest)
                    {
                        questSaveSystem.Data().QuestSaveObjects.ForEach(delegate(QuestSaveObject emptyQuest)
                        {
                            // Each current record whose id matches one in questSave takes that
                            // record's data; records with no match are left as they are.
                            if (quest.id == emptyQuest.id) emptyQuest.SetData(quest);
                        });
                    });
                    PrepareQuests();
                    Save();
                },
                delegate
                {
                    // On backend failure the built-in GetQuestList is used only when the save
                    // holds no quests, so existing records are kept.
                    if (questSaveSystem.Data().QuestSaveObjects.Count == 0)
                        questSaveSystem.Data().QuestSaveObjects.AddRange(GetQuestList());

                    PrepareQuests();
                    Save();
                });
        }

        void Start()
        {
            // Every GameplayEvent is routed to the active quests until OnDestroy removes the
            // listener.
            EventManager.StartListening("GameplayEvent", FeedQuests);
        }

        void OnDestroy()
        {
            EventManager.StopListening("GameplayEvent", FeedQuests);
        }

        private void PrepareQuests()
        {
            // Quests that IsQuestDone reports get their prize paid out here on load.
            AllQuests.Where(Quest.IsQuestDone).ToList().ForEach(quest => 
                {
                    Debug.Log("added missing prize for quest+ " + quest);
                    Quest.GivePrize(quest); 
                    
                });

            //уже выполненные задания, которые нужно добавить в processed, чтобы они исчезли с экрана Quests
            processedQuests = AllQuests.Where(quest => (Quest.IsQuestCompleted(quest) && quest.HasElapsed) || Quest.IsQuestSkipped(quest) ).ToList();

            //активные задания
            activeQuests = AllQuests.Except(processedQuests).Where(quest => quest.HasSlotId).Select(quest => new Quest(quest, quest.slotId)).ToList();

            // Fills empty slots until SlotCount quests are active; if SlotCount or more saved
            // records already carry a slot id, the loop does not run and GetActiveQuests trims any
            // extra.
            while (activeQuests.Count < SlotCount)
            {
                // Starts at the current count and steps down past occupied slot ids: with quests
                // in slots 0 and 2, count 2 is taken, so slot 1 is used; with slots 1 and 2, it
                // steps down to 0.
                int slotId = activeQuests.Count;
                while (activeQuests.Any(quest => quest.QuestSaveObject.slotId == slotId)) slotId--;
                // Inserting at list index slotId can leave the list out of order, for example a
                // lone slot-2 quest gives order 2, 1, then 0, 2, 1; the sort below restores slot
                // order.
                AddQuestToActive(slotId);
            }

            // After sorting a full set of slots 0 to 2, list index equals slot id, which the
            // index-based exchange and skip methods depend on.
            activeQuests.Sort(delegate (Quest quest1, Quest quest2)
            {
                return quest1.QuestSaveObject.slotId.CompareTo(quest2.QuestSaveObject.slotId);
            });
        }

        public void FeedQuests(RtbEventData gameplayEvent)
        {
            activeQuests.ForEach(delegate (Quest quest)
            {
                // The explicit cast means only GameplayEvent data may be raised under this event
                // name; any other type throws InvalidCastException.
                quest.FeedEvent((GameplayEvent)gameplayEvent);
            });
        }

        public List<Quest> GetActiveQuests()
        {
            // GetRange returns a new list of at most SlotCount entries, so callers can't reorder
            // the slots through it.
            return activeQuests.GetRange(0, Mathf.Min(activeQuests.Count, SlotCount));
        }

        public void RefreshActiveQuestsList()
        {
            RefreshFilteredQuestsList();
            ExchangeActiveQuestsIfNeeded();
        }
        //список задний, исключая processed
        private void RefreshFilteredQuestsList()
        {
            //подсчитываем список
            var questsList = AllQuests.Except(processedQuests).ToList();
            // Keeps only quests whose blocking achievement AchievementManager reports as done.
            questsList = questsList.Where(quest => Manager<AchievementManager>.Instance().AchievementDone(quest.blockedByAchievement)).ToList();
            // Drops quests whose type is already active, so a new pick doesn't share a type with a
            // quest already in a slot.
            questsList = questsList.Where(quest => !TypeOnActiveList(quest)).ToList();

            //если список получился пустой, подсчитываем его сначала
            if (questsList.Count == 0)
            {
                // Once every eligible quest has been used, the processed records are cleared and
                // the pool starts over from all quests under the same achievement and type
                // filters.
                processedQuests.ForEach(quest => quest.Clear());
                processedQuests.Clear();
                questsList = AllQuests.Where(quest => Manager<AchievementManager>.Instance().AchievementDone(quest.blockedByAchievement) && !TypeOnActiveList(quest)).ToList();
            }
            filteredQuests = questsList;
        }

        private bool TypeOnActiveList(QuestSaveObject quest)
        {
            return activeQuests.Where(item => item.EqualsByType(quest)).Count() != 0;
        }

        private void ExchangeActiveQuestsIfNeeded()
        {
            // ToList takes a snapshot because ExchangeActiveQuest edits activeQuests; each
            // exchange removes and reinserts at the same index, so IndexOf still finds the other
            // items at their positions.
            activeQuests.Where(item => (item.IsCompleted && item.HasElapsed) || item.IsSkipped).ToList().ForEach(item => ExchangeActiveQuest(activeQuests.IndexOf(item)));
            Save();
        }

        private void ExchangeActiveQuest(int slotId)
        {
            var currentQuest = activeQuests[slotId];

            // The retired record goes to processedQuests so RefreshFilteredQuestsList keeps it out
            // of rotation until the pool runs dry.
            processedQuests.Add(currentQuest.QuestSaveObject);

            activeQuests.RemoveAt(slotId);

            // The replacement goes back in at the same index and takes that index as its slot id.
            AddQuestToActive(slotId);
        }
        
        //добавляет случайное задание из filteredQuests в активные, согласно id слота
        private void AddQuestToActive(int slotId)
        {
            RefreshFilteredQuestsList();
            // The integer Random.Range excludes its upper bound, so any index from 0 to Count - 1
            // can be picked.
            activeQuests.Insert(slotId,  new Quest(filteredQuests[UnityEngine.Random.Range(0, filteredQuests.Count)], slotId));  
        }

        public void ExchangeUnfinishedQuest(int slotId)
        {
            // Skips first, then charges; the balance is checked by CanExchangeUnfinishedQuest, not
            // here.
            SkipQuest(slotId);
            Manager<InventoryManager>.Instance().ConsumeSoftCurrency(SkipQuestCostInSoftCurrency);
        }

        public void SkipWaitingQuest(int slotId)
        {
            SkipQuest(slotId);
            // Same flow as ExchangeUnfinishedQuest, but charged in hard currency.
            Manager<InventoryManager>.Instance().ConsumeHardCurrency(SkipWaitingCostInHardCurrency);
        }

        private void SkipQuest(int slotId)
        {
            // Marking the quest skipped lets the refresh move it to processed and fill its slot
            // with a new pick.
            activeQuests[slotId].SetAsSkipped();
            RefreshActiveQuestsList();
        }

        /// <summary>
        /// The prize goes into the game save, which is then saved.
        /// </summary>
        public void GivePrize(Prize prize)
        {
            Manager<MainManager>.Instance().GivePrize(prize);
        }

        public void ResetAllQuest()
        {
            // Clears the stored quest data; Prepare then reloads from storage and requests the
            // backend quests again.
            questSaveSystem.ResetSave();
            Prepare();

        }

        public static string QuestSaveToJSON()
        {
            // Static so callers without a manager reference can use it; Instance finds and
            // prepares the manager if it hasn't been yet.
            return Manager<QuestManager>.Instance().questSaveSystem.DataAsJson();
        }

        public static void QuestSaveFromJSON(string json)
        {
            Manager<QuestManager>.Instance().questSaveSystem.DataFromJson(json);
        }

        public static void QuestsMergeFromJSON(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return;
            QuestSave loadedQuestSave = JsonUtility.FromJson<QuestSave>(json);

            Manager<QuestManager>.Instance().questSaveSystem.Data().QuestSaveObjects.ForEach(delegate (QuestSaveObject oldQuest)
            {
                // Every local slot assignment is cleared first; a slot comes back only through
                // SetData from a matching loaded record, and PrepareQuests fills the remaining
                // slots.
                if (oldQuest.slotId != -1) oldQuest.slotId = -1;
                loadedQuestSave.QuestSaveObjects.ForEach(delegate (QuestSaveObject newQuest)
                {
                    // Loaded records whose id has no local match are ignored.
                    if (newQuest.id == oldQuest.id) oldQuest.SetData(newQuest);
                });
            });
            // Rebuilds the processed and active lists from the merged data; nothing is saved here.
            Manager<QuestManager>.Instance().PrepareQuests();
        }

        //здесь будем создавать новые задания
        public List<QuestSaveObject> GetQuestList()
        {
            // Default quest set used when the backend fails and the save is empty; each entry
            // takes a target value, a Prize and an Achievements value cast to int.
            return new List<QuestSaveObject>(){
                Quest.GetStoneQuest(50, new Prize(50, 30, 0), (int)Achievements.kC_Q1),
                Quest.GetSpikeQuest(50, new Prize(50, 30, 0), (int)Achievements.kC_Q4),
                Quest.GetCoinQuest(50, new Prize(50, 30, 0), (int)Achievements.kC_Q19),
                Quest.GetMaxComboQuest(15f, new Prize(50, 30, 0), (int)Achievements.kC_Q34),
                Quest.GetRollDurationQuest(10f, new Prize(50, 30, 0), (int)Achievements.kC_Q22),
                Quest.GetInAirDurationQuest(10f, new Prize(50, 30, 0), (int)Achievements.kC_Q25)
            };
        }
    }
}
