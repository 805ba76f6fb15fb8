/*
 * Decides whether a MetaEvent meets an AchievementSaveObject's filters and then updates the
 * achievement's collected counter. Both entry points run the same chain of checks: event type,
 * minimum level, minimum stars, exact difficulty, allowed skins and allowed map names. A zero
 * number or an empty list turns that filter off. ProccessCountingAchievement adds to collected one
 * event at a time. ProccessCountingUniqueAchievement recomputes collected from a whole list of
 * events and counts each map name once. All metadata is read as strings through GetMetaData, and
 * the numeric filters parse it with int.Parse.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.SaveSystem;
using UnityEngine;

namespace Assets.Scripts.Quests
{
    public static class AchievementInterpreter
    {
        public static void ProccessCountingAchievement(AchievementSaveObject achievement, MetaEvent metaEvent)
        {
            // None accepts every event type; any other value must equal the event's int type cast
            // back to the enum.
            if (achievement.desiredEventType != MetaEventType.None && achievement.desiredEventType != (MetaEventType) metaEvent.EventType)
            {
                return;
            }
            // Each check returns early, so collected is touched only when every filter passes.
            if (!IntMetaDataValid("level", achievement.minLevel, metaEvent))
            {
                return;
            }
            if (!IntMetaDataValid("stars", achievement.stars, metaEvent))
            {
                return;
            }
            if (!IntMetaDataEquals("difficulty", (int)achievement.difficulty, metaEvent))
            {
                return;
            }
            if (!MetaDataInList("skin", achievement.skins, metaEvent))
            {
                return;
            }
            if (!MetaDataInList("mapName", achievement.mapNames, metaEvent))
            {
                return;
            }
            // An empty toCount or the literal "event" counts occurrences. Otherwise toCount names
            // a metadata key whose integer value is added: toCount "coins" with metadata "12" adds
            // 12, and an empty value adds 0.
            if (string.IsNullOrEmpty(achievement?.toCount) || achievement.toCount == "event")
            {
                achievement.collected++;
            }
            else
            {
                var data = metaEvent.GetMetaData(achievement.toCount);
                achievement.collected += data == string.Empty ? 0 : int.Parse(data);
            }
        }
        

        public static void ProccessCountingUniqueAchievement(AchievementSaveObject achievement, List<MetaEvent> metaEvents)
        {
            // Only GameWon achievements are handled here; any other type leaves collected
            // unchanged.
            if (achievement.desiredEventType != MetaEventType.GameWon)
            {
                return;
            }

            // Matching events are deduplicated by map name, so matches on maps A, A and B give 2.
            // The count replaces collected rather than adding to it.
            List<MetaEvent> metaEventList = (from metaEvent in metaEvents where IntMetaDataValid("level", achievement.minLevel, metaEvent) where IntMetaDataValid("stars", achievement.stars, metaEvent) where IntMetaDataEquals("difficulty", (int)achievement.difficulty, metaEvent) where MetaDataInList("skin", achievement.skins, metaEvent) where MetaDataInList("mapName", achievement.mapNames, metaEvent) select metaEvent).Distinct(new MetaEventLevelNameComparer()).ToList();
            achievement.collected = metaEventList.Count;
        }

        private static bool MetaDataInList(string name, List<string> list, MetaEvent metaEvent)
        {
            if (list.Count == 0)
            {
                return true;
            }
            var data = metaEvent.GetMetaData(name);
            if (string.IsNullOrEmpty(data) || !list.Contains(data))
            {
                return false;
            }
            return true;
        }

        private static bool MetaDataEquals(string name, string value, MetaEvent metaEvent)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            var data = metaEvent.GetMetaData(name);
            if (string.IsNullOrEmpty(data) || value != data)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A minimum check that passes when the event's value is at least number: minLevel 3
        /// accepts level "5" and rejects "2". An empty value fails.
        /// </summary>
        private static bool IntMetaDataValid(string name, int number, MetaEvent metaEvent)
        {
            if (number == 0)
            {
                return true;
            }
            var data = metaEvent.GetMetaData(name);
            if (data == string.Empty || number > int.Parse(data))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike IntMetaDataValid this needs an exact match, so difficulty 2 rejects "3".
        /// </summary>
        private static bool IntMetaDataEquals(string name, int number, MetaEvent metaEvent)
        {
            if (number == 0)
            {
                return true;
            }
            var data = metaEvent.GetMetaData(name);
            if (data == string.Empty || number != int.Parse(data))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two events are equal when their mapName strings are equal, and the hash comes from the
        /// same string, so Distinct groups them consistently.
        /// </summary>
        private class MetaEventLevelNameComparer : IEqualityComparer<MetaEvent> {
            public bool Equals(MetaEvent x, MetaEvent y)
            {
                return (x.GetMetaData("mapName") == y.GetMetaData("mapName"));
            }

            public int GetHashCode(MetaEvent obj)
            {
                return obj.GetMetaData("mapName").GetHashCode();
            }
        }
    }
}
