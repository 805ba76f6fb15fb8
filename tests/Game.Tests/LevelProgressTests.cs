using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Managers.Classes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelProgressTests
    {
        static readonly List<string> FirstTier = new List<string> { "monday", "when-it-comes", "dont-you-dare" };
        static readonly List<string> SecondTier = new List<string> { "the-lion-king", "what-would-you-do", "sad-on-the-dancefloor" };
        static readonly List<string> ThirdTier = new List<string> { "keep-climbing-up", "enter-my-room", "colourless" };

        static LevelProgressTests()
        {
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid()));
        }

        static List<string> UnlockedAfter(List<string> completed)
        {
            LevelSaveManager.LevelsUnlockedReset();
            LevelSaveManager.UpdateUnlocked(completed, new List<string>());
            return LevelSaveManager.PrepareLocalUnlockedLevels().Children.Select(n => n.Value).ToList();
        }

        /// <summary>
        /// The main manager as the start creates it: content assigned before it wakes.
        /// </summary>
        static MainManager MainManagerWithContent()
        {
            MainManager existing = UnityEngine.Object.FindObjectOfType<MainManager>();
            if (existing)
            {
                return existing;
            }
            var go = new GameObject("MainManager");
            go.SetActive(false);
            MainManager mainManager = go.AddComponent<MainManager>();
            mainManager.ContentData = JsonUtility.FromJson<ContentData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "ContentData.json")));
            go.SetActive(true);
            return mainManager;
        }

        [Fact]
        public void NothingCompletedUnlocksOnlyTheFirstTier()
        {
            Assert.Equal(FirstTier, UnlockedAfter(new List<string>()));
            Assert.Equal(FirstTier, UnlockedAfter(new List<string> { "monday", "when-it-comes" }));
        }

        [Fact]
        public void CompletingAWholeTierUnlocksTheNext()
        {
            List<string> unlocked = UnlockedAfter(FirstTier);

            Assert.Equal(FirstTier.Concat(SecondTier), unlocked);
        }

        [Fact]
        public void RunTheBeatUnlocksByEitherPath()
        {
            List<string> afterThirdTier = UnlockedAfter(ThirdTier);
            Assert.Contains("if-i-ever-pray", afterThirdTier);
            Assert.Contains("run-the-beat", afterThirdTier);
            Assert.DoesNotContain("mandatory-titles", afterThirdTier);

            List<string> afterMandatoryTitles = UnlockedAfter(new List<string> { "if-i-ever-pray", "mandatory-titles" });
            Assert.Contains("mandatory-titles", afterMandatoryTitles);
            Assert.Contains("run-the-beat", afterMandatoryTitles);
            Assert.DoesNotContain("keep-climbing-up", afterMandatoryTitles);
        }

        [Fact]
        public void BestScoresCompleteLevelsUnlockTheNextTierAndAddUpToThePointsTotal()
        {
            MainManager mainManager = MainManagerWithContent();
            mainManager.UpdateLevelPointsTotal();
            int totalBefore = mainManager.GameSaveSystem().Data().GameSaveObject.pointsTotal;
            int mondayBefore = LevelSaveManager.Instance.GetBestLevelScore("monday");

            LevelSaveManager.Instance.GetLevelSave("monday", "Easy").bestResult.SetValue(mondayBefore + 500);
            LevelSaveManager.Instance.GetLevelSave("when-it-comes", "Normal").bestResult.SetValue(100);
            LevelSaveManager.Instance.GetLevelSave("dont-you-dare", "Hard").bestResult.SetValue(100);
            LevelSaveManager.UpdateCompleted();
            mainManager.UpdateLevelPointsTotal();

            Assert.All(FirstTier, level => Assert.True(LevelSaveManager.Instance.IsCompleted(level)));
            List<string> unlocked = LevelSaveManager.PrepareLocalUnlockedLevels().Children.Select(n => n.Value).ToList();
            Assert.Contains("the-lion-king", unlocked);
            Assert.True(mainManager.GameSaveSystem().Data().GameSaveObject.pointsTotal >= totalBefore + 500);
        }
    }
}
