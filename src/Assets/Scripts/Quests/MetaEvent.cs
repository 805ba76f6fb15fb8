/*
 * A serializable event about a whole game, such as GameWon, carrying string metadata like level,
 * stars, skin and mapName that AchievementInterpreter filters on.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Quests
{
    [System.Serializable]
    public class MetaEvent : RtbEventData
    {
        [SerializeField]
        private MetaEventType eventType;

        public MetaEvent(MetaEventType eventType, Dictionary<string, string> metaData = null)
        {
            this.eventType = eventType;
            this.metaData = (StringToStringDictionary)metaData;
        }

        public int EventType
        {
            get { return (int)eventType; }
        }
    }
}
