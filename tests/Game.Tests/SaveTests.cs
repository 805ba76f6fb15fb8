using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Quests;
using Assets.Scripts.SaveSystem;
using Assets.Scripts.Utils;
using Xunit;

namespace Game.Tests
{
    public class SaveTests
    {
        static SaveTests()
        {
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid()));
        }

        [Fact]
        public void QuestSaveComesBackInANewSaveSystem()
        {
            var saveSystem = new SaveSystem<QuestSave>("quests-roundtrip");
            QuestSaveObject quest = Quest.GetCoinQuest(50, new Prize(50, 30, 0), 19);
            quest.collected = 7;
            quest.slotId = 2;
            saveSystem.Data().QuestSaveObjects.Add(quest);
            saveSystem.SaveToStorage();

            var loaded = new SaveSystem<QuestSave>("quests-roundtrip");
            loaded.FromStorage();

            QuestSaveObject read = Assert.Single(loaded.Data().QuestSaveObjects);
            Assert.Equal(19, read.id);
            Assert.Equal(7, read.collected);
            Assert.Equal(2, read.slotId);
            Assert.Equal(50, read.prize.softCurrency);
            Assert.Equal(new List<int> { (int)GameplayEventType.CoinPicked }, read.desiredEventTypes);
        }

        [Fact]
        public void GameSaveKeepsStartingValuesUntilSavedAndIsEmptyAfterReset()
        {
            var saveSystem = new SaveSystem<GameSave>("game-roundtrip");
            saveSystem.FromStorage();
            Assert.Equal(10, saveSystem.Data().GameSaveObject.HardCurrency.GetValue());

            saveSystem.Data().GameSaveObject.SoftCurrency.SetValue(123);
            saveSystem.SaveToStorage();
            var loaded = new SaveSystem<GameSave>("game-roundtrip");
            loaded.FromStorage();
            Assert.Equal(123, loaded.Data().GameSaveObject.SoftCurrency.GetValue());
            Assert.Equal(10, loaded.Data().GameSaveObject.HardCurrency.GetValue());

            loaded.ResetSave();
            var afterReset = new SaveSystem<GameSave>("game-roundtrip");
            afterReset.FromStorage();
            Assert.Equal(0, afterReset.Data().GameSaveObject.SoftCurrency.GetValue());
        }

        [Fact]
        public void MalformedJsonThrowsAndKeepsTheData()
        {
            var saveSystem = new SaveSystem<QuestSave>("quests-malformed");
            saveSystem.Data().QuestSaveObjects.Add(new QuestSaveObject { id = 4 });

            Assert.ThrowsAny<Exception>(() => saveSystem.DataFromJson("{\"questSaveObjects\":[{"));
            Assert.Equal(4, saveSystem.Data().QuestSaveObjects[0].id);
        }

        [Fact]
        public void MetaEventDataSurvivesAnAchievementSave()
        {
            var saveSystem = new SaveSystem<AchievementSave>("achievements-roundtrip");
            var metaData = new StringToStringDictionary(new Dictionary<string, string> { { "mapName", "monday" }, { "stars", "3" } });
            saveSystem.Data().GameWonEvents.Add(new MetaEvent(MetaEventType.GameWon, metaData));
            saveSystem.SaveToStorage();

            var loaded = new SaveSystem<AchievementSave>("achievements-roundtrip");
            loaded.FromStorage();

            MetaEvent read = Assert.Single(loaded.Data().GameWonEvents);
            Assert.Equal((int)MetaEventType.GameWon, read.EventType);
            Assert.Equal("monday", read.GetMetaData("mapName"));
            Assert.Equal("3", read.GetMetaData("stars"));
        }

        [Theory]
        [InlineData(null, 0L)]
        [InlineData("", 0L)]
        [InlineData("not a date", 0L)]
        [InlineData("1704164645000", 1704164645000L)]
        [InlineData("2024-01-02T03:04:05Z", 1704164645000L)]
        [InlineData("2024-01-02T04:04:05.000+01:00", 1704164645000L)]
        public void ServerTimeBecomesUnixMilliseconds(string value, long expected)
        {
            Assert.Equal(expected, WebUtils.StringToTimestamp(value));
        }
    }
}
