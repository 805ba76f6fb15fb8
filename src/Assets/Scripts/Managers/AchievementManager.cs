/*
 * Keeps the achievement list in a save system named "achievements" and, at start, replaces it with
 * the server's list while keeping local progress. Prepare creates that save system, so the other
 * members need it to have run first. Each meta event is recorded if it is a won game and then
 * counted into every unclaimed achievement by AchievementInterpreter, and the save is written.
 * AchievementsSaveToJSON and AchievementsMergeFromJSON carry the save out as JSON and merge an
 * incoming copy into it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Quests;
using Assets.Scripts.SaveSystem;
using SimpleJSON;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Achievements come from the server, with the local progress kept by id; meta events advance
    /// the unclaimed ones, and won games are kept for the achievements counting distinct maps.
    /// </summary>
    public class AchievementManager : Manager<AchievementManager>
    {
        private SaveSystem<AchievementSave> achievementSaveSystem;

        public List<AchievementSaveObject> GetAchievements
        {
            get { return achievementSaveSystem.Data().AchievementSaveObjects; }
        }

        /// <summary>
        /// An id of 0 or less blocks nothing; an unknown achievement is not done.
        /// </summary>
        public bool AchievementDone(int id)
        {
            if (id <= 0)
            {
                return true;
            }
            AchievementSaveObject achievement = GetAchievements.Find(a => a.id == id);
            return achievement != null && achievement.Done;
        }

        public void Save()
        {
            achievementSaveSystem.SaveToStorage();
        }

        /// <summary>
        /// On failure the local list stays as it is.
        /// </summary>
        protected override void Prepare()
        {
            achievementSaveSystem = new SaveSystem<AchievementSave>("achievements");
            // The stored list is loaded first, so achievements exist while the server request is
            // pending or after it fails.
            achievementSaveSystem.FromStorage();

            Manager<BackendService>.Instance().GetAchievements(
                delegate(string body)
                {
                    // The stored save is taken before the server body is read in, so its progress
                    // can be copied onto the server's entries by id; local entries the server does
                    // not send are not kept.
                    AchievementSave localSave = achievementSaveSystem.Data();
                    achievementSaveSystem.DataFromJson(body);
                    GetAchievements.ForEach(achievement =>
                    {
                        AchievementSaveObject local = localSave.AchievementSaveObjects.Find(a => a.id == achievement.id);
                        if (local != null)
                        {
                            achievement.collected = local.collected;
                            achievement.claimed = local.claimed;
                        }
                    });
                    // The local won games replace whatever the server body held, so
                    // counting-unique progress keeps its history.
                    achievementSaveSystem.Data().GameWonEvents = localSave.GameWonEvents;
                    Save();
                },
                delegate
                {
                });
        }

        void Start()
        {
            // Listening starts in Start and stops in OnDestroy, so a destroyed manager is no
            // longer called for meta events.
            EventManager.StartListening("MetaEvent", OnMetaEvent);
        }

        void OnDestroy()
        {
            EventManager.StopListening("MetaEvent", OnMetaEvent);
        }

        private void OnMetaEvent(RtbEventData eventData)
        {
            MetaEvent metaEvent = (MetaEvent)eventData;
            List<MetaEvent> gameWonEvents = achievementSaveSystem.Data().GameWonEvents;

            // EventType is an int cast to compare; every GameWon is appended, even one equal to an
            // earlier one.
            if ((MetaEventType)metaEvent.EventType == MetaEventType.GameWon)
            {
                gameWonEvents.Add(metaEvent);
            }

            // Only claimed achievements are skipped; ToList copies the filter before the loop.
            GetAchievements.Where(achievement => !achievement.claimed).ToList().ForEach(achievement =>
            {
                // Counting-unique achievements are recounted from the whole won-game list, any
                // other type from this one event.
                if (achievement.interpreterType == AchievementInterpreterType.CountingUnique)
                {
                    AchievementInterpreter.ProccessCountingUniqueAchievement(achievement, gameWonEvents);
                }
                else
                {
                    AchievementInterpreter.ProccessCountingAchievement(achievement, metaEvent);
                }
            });
            Save();
        }

        public static string AchievementsSaveToJSON()
        {
            return Manager<AchievementManager>.Instance().achievementSaveSystem.DataAsJson();
        }

        /// <summary>
        /// Known achievements keep the larger progress and stay claimed if either side claimed
        /// them; won games missing locally are added.
        /// </summary>
        public static void AchievementsMergeFromJSON(JSONNode json)
        {
            if (json == null || json.Count == 0)
            {
                return;
            }

            AchievementManager manager = Manager<AchievementManager>.Instance();
            AchievementSave remoteSave = JsonUtility.FromJson<AchievementSave>(json.ToString());

            // For example, local collected 3 and remote 5 gives 5; remote achievements with no
            // local id are dropped.
            remoteSave.AchievementSaveObjects.ForEach(remote =>
            {
                AchievementSaveObject local = manager.GetAchievements.Find(a => a.id == remote.id);
                if (local != null)
                {
                    local.collected = Mathf.Max(local.collected, remote.collected);
                    local.claimed = local.claimed || remote.claimed;
                }
            });

            List<MetaEvent> gameWonEvents = manager.achievementSaveSystem.Data().GameWonEvents;
            // Won games are compared by their JsonUtility text, so a remote event is added only if
            // no local one serializes the same; localEvents is not updated while adding, so two
            // identical remote events missing locally are both added.
            List<string> localEvents = gameWonEvents.Select(e => JsonUtility.ToJson(e)).ToList();
            remoteSave.GameWonEvents.Where(e => !localEvents.Contains(JsonUtility.ToJson(e))).ToList().ForEach(gameWonEvents.Add);

            manager.Save();
        }
    }
}
