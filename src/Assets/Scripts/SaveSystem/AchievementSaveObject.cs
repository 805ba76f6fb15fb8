/*
 * Holds the persisted state of one achievement: its definition fields, plus the progress counter
 * `collected` and the `claimed` flag. Progress is read through three derived properties.
 * `TargetValue` picks the goal. `Done` compares `collected` against that goal.
 * `CompletionPercentage` turns the same numbers into a fraction from 0 to 1 for display.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.Managers;
using Assets.Scripts.Quests;

namespace Assets.Scripts.SaveSystem
{
    [Serializable]
    public class AchievementSaveObject
    {
        // ID
        public int id;

        // Interpreter
        public AchievementInterpreterType interpreterType;

        // Name
        public string name;

        // Description
        public string description;

        // Quality
        public AchievementQuality quality;

        // Hidden
        public bool hidden;

        // MapNames
        public List<string> mapNames = new List<string>();

        // Desired Count
        public int desiredCount = 1;

        // Desired EventType
        public MetaEventType desiredEventType;

        // Collected
        public int collected = 0;

        // Prize
        public Prize prize;

        // Skins
        public List<string> skins = new List<string>();

        // DifficultyLevel
        public MainManager.DifficultyLevel difficulty;

        // toCount
        public string toCount = "event";

        // minLevel
        public int minLevel;

        // stars
        public int stars;

        public bool claimed;

        /// <summary>
        /// Progress always starts at zero here, whatever the definition says. `claimed` is not set,
        /// so it stays false. The `mapNames` and `skins` lists are stored as the caller's
        /// references, not copied.
        /// </summary>
        public AchievementSaveObject(int 							id,
		                             AchievementInterpreterType 	interpreterType,
		                             string 						name,
		                             string 						description,
		                             AchievementQuality 			quality,
		                             bool 							hidden,
		                             List<string> 					mapNames,
		                             int 							desiredCount,
		                             MetaEventType 					desiredEventType,
		                             Prize 							prize,
		                             List<string> 					skins,
		                            MainManager.DifficultyLevel difficulty,
		                             string 						toCount,
		                             int 							minLevel,
		                             int 							stars)
        {
            this.id = id;
            this.interpreterType = interpreterType;
            this.name = name;
            this.description = description;
            this.quality = quality;
            this.hidden = hidden;
            this.mapNames = mapNames;
            this.desiredCount = desiredCount;
            this.desiredEventType = desiredEventType;
            this.collected = 0;
            this.prize = prize;
            this.skins = skins;
            this.difficulty = difficulty;
            this.toCount = toCount;
            this.minLevel = minLevel;
            this.stars = stars;
        }

        /// <summary>
        /// Identity is the id alone, so two objects with different progress still count as equal.
        /// </summary>
        public bool Equals(AchievementSaveObject achievementSave)
        {
            return achievementSave.id == this.id;
        }

        /// <summary>
        /// A `desiredCount` of 0 means "one per listed map": with three entries in `mapNames`, the
        /// target becomes 3.
        /// </summary>
        public int TargetValue { get { return (desiredCount == 0) ? mapNames.Count : desiredCount; } }

        /// <summary>
        /// For example, collected 2 of target 5 gives 0.4. Once `Done` holds, the result is pinned
        /// to 1, even if `collected` overshoots. `Mathf.Max` keeps the divisor at least 1.
        /// </summary>
        public float CompletionPercentage { get { return (Done) ? 1 : (float)collected / Mathf.Max(1, TargetValue); } }

        /// <summary>
        /// A `collected` value above the target still counts as done.
        /// </summary>
        public bool Done { get { return collected >= TargetValue; } }

        static int count = 0;
    }
}
