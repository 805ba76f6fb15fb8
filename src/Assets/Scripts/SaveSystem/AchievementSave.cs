/*
 * Serializable save data holding every achievement's progress and the list of won-game MetaEvents.
 * Unity serializes the private fields through SerializeField, and the properties give code access
 * to them.
 */
using Assets.Scripts.Quests;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.SaveSystem
{
    [System.Serializable]
    public class AchievementSave : Save
    {
        [SerializeField]
        private List<AchievementSaveObject> achievementSaveObjects = new List<AchievementSaveObject>();
        [SerializeField]
        private List<MetaEvent> gameWonEvents = new List<MetaEvent>();

        public List<AchievementSaveObject> AchievementSaveObjects { get => achievementSaveObjects; set => achievementSaveObjects = value; }
        public List<MetaEvent> GameWonEvents { get => gameWonEvents; set => gameWonEvents = value; }
    }
}
