/*
 * Checks what the game keeps across a restart. Each test changes state through the managers,
 * restarts the program through Launch, and reads the state back. The first test also calls
 * ResetSaves and restarts again to see every changed value return to its fresh-start figure. The
 * second builds a remote save from the local one, edits fields, merges it and checks the merge
 * rule for each field. Save() is called again after every restart rather than held in a variable,
 * so no reference taken before a restart is reused.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Quests;
using SimpleJSON;
using UnityEngine.StandIn;
using Xunit;
using static Game.Tests.Launch;

namespace Game.Tests
{
    /// <summary>
    /// Saves written by the game come back when the program starts again; OptionsPopup.ResetSaves clears them.
    /// </summary>
    public class SaveTests
    {
        /// <summary>
        /// Serializes each active quest's save object to a string, so lists taken before and after
        /// a restart can be compared by content with Assert.Equal, order included.
        /// </summary>
        static List<string> ActiveQuests() => Manager<QuestManager>.Instance().GetActiveQuests().Select(q => q.QuestSaveObject.ToString()).ToList();

        [Fact]
        public void SavesComeBackAfterARestartAndResetSavesClearsThem()
        {
            MainManager main = Launch.Fresh();
            // A fresh start holds 0 soft currency, 10 hard currency and 10 checkpoint starts. The
            // sums checked after the restart build on these.
            Assert.Equal((0, 10, 10), (Save().SoftCurrency.GetValue(), Save().HardCurrency.GetValue(), Save().CheckpointStarts.GetValue()));
            List<string> freshQuests = ActiveQuests();

            // The check after the restart shows where the three arguments land: 620 soft currency,
            // 40 experience and 25 hard currency.
            main.GivePrize(new Prize(620, 40, 25));
            Save().CheckpointStarts.AddValue(2);
            // This stores the currencies now. The level result below is written separately by the
            // level save system's SaveToStorage.
            main.SaveGameState();
            // The level name and the difficulty are set before the points and stars, so the level
            // save system files 900 and 2 under this level on Hard, as the checks read them.
            MainManager.chosenLevelName = "when-it-comes";
            main.SetDifficultyLevel(MainManager.DifficultyLevel.Hard);
            main.LevelSaveSystem().points = 900;
            main.LevelSaveSystem().stars = 2;
            main.LevelSaveSystem().SaveToStorage();
            // The level and skin purchases spend soft currency, so the restored total is not the
            // 620 granted.
            main.BuyLevel("run-the-beat", () => { });
            Assert.True(main.InventoryManager.BuySkinProduct("skin_ninja"));
            main.InventoryManager.SetSkinSelected("skin_ninja");
            // Exchanging a quest changes the active list, as the NotEqual check confirms. The
            // equality after the restart therefore shows that the exchanged set was saved, not
            // rebuilt as at a fresh start.
            Manager<QuestManager>.Instance().ExchangeUnfinishedQuest(1);
            List<string> quests = ActiveQuests();
            Assert.NotEqual(freshQuests, quests);

            main = Launch.Restart();

            // Worked figures: soft 620 − 500 − 50 = 70, experience 40, hard 25 + 10 − 5 = 30, and
            // checkpoint starts 10 + 2 = 12.
            Assert.Equal((620 - 500 - 50, 40, 25 + 10 - 5, 12), (Save().SoftCurrency.GetValue(), Save().Experience.GetValue(), Save().HardCurrency.GetValue(), Save().CheckpointStarts.GetValue()));
            Assert.Equal(900, LevelSaveManager.Instance.GetBestLevelScore("when-it-comes", MainManager.DifficultyLevel.Hard));
            // The star count is returned, and the difficulty it was earned on comes back through
            // the out parameter.
            Assert.Equal(2, main.GetBestLevelStars("when-it-comes", out MainManager.DifficultyLevel starsDifficulty));
            Assert.Equal(MainManager.DifficultyLevel.Hard, starsDifficulty);
            // Only one level has points, so the total equals that level's 900.
            Assert.Equal(900, Save().pointsTotal);
            Assert.Contains("run-the-beat", LevelSaveManager.PrepareLocalUnlockedLevels().Children.Select(n => n.Value));
            Assert.Equal(SkinData.State.Selected, main.InventoryManager.GetSkinState("skin_ninja"));
            Assert.Equal(quests, ActiveQuests());

            // The restart that follows makes the checks read what storage now holds, not values
            // still in memory.
            Host.CallMethod("OptionsPopup", "ResetSaves");
            main = Launch.Restart();

            // Every figure is back at the fresh-start values checked at the top, and experience is
            // back at 0.
            Assert.Equal((0, 0, 10, 10), (Save().SoftCurrency.GetValue(), Save().Experience.GetValue(), Save().HardCurrency.GetValue(), Save().CheckpointStarts.GetValue()));
            Assert.Equal(0, LevelSaveManager.Instance.GetBestLevelScore("when-it-comes"));
            Assert.DoesNotContain("run-the-beat", LevelSaveManager.PrepareLocalUnlockedLevels().Children.Select(n => n.Value));
            // The bought skin is locked behind its price again, and the default skin is selected
            // once more.
            Assert.Equal(SkinData.State.PriceLockedSC, main.InventoryManager.GetSkinState("skin_ninja"));
            Assert.Equal(SkinData.State.Selected, main.InventoryManager.GetSkinState(InventoryManager.DefaultSkin));
            // Every active quest has the plain Active status, so no progress or completion
            // survived the reset.
            Assert.All(Manager<QuestManager>.Instance().GetActiveQuests(), q => Assert.Equal((int)QuestStatus.Active, q.QuestSaveObject.status));
        }

        /// <summary>
        /// A remote save merged into the local one: each number, best score and star count keeps the larger value;
        /// unlocked levels, skins, quest progress and achievement claims are added.
        /// </summary>
        [Fact]
        public void RemoteSaveMergeKeepsTheLargerValues()
        {
            // The achievement file is written between Fresh and Restart, so the restarted program
            // reads it at startup. Local state then holds id 7 with 2 of 3 collected.
            Launch.Fresh();
            Launch.WriteSave("achievements.json", "{\"achievementSaveObjects\":[{\"id\":7,\"desiredCount\":3,\"collected\":2,\"prize\":{}}],\"gameWonEvents\":[]}");
            MainManager main = Launch.Restart();
            // Local soft currency is now 300, and hard currency is still the starting 10.
            main.GivePrize(new Prize(300, 0, 0));
            MainManager.chosenLevelName = "monday";
            main.SetDifficultyLevel(MainManager.DifficultyLevel.Easy);
            main.LevelSaveSystem().points = 900;
            main.LevelSaveSystem().stars = 2;
            main.LevelSaveSystem().SaveToStorage();

            // The remote save starts as a copy of the local save, so every path edited below
            // already exists in the expected shape.
            JSONNode remote = main.GameSaveSystem().Data().PrepareLocalSave();
            // Remote 100 is below local 300, so soft currency stays 300. Remote hard currency 40
            // is above local 10, so 40 wins.
            remote["softCurrency"].AsInt = 100;
            remote["hardCurrency"].AsInt = 40;
            // Score and stars are merged on their own: 800 loses to 900, but 3 stars beat 2. The
            // result mixes both saves.
            remote["levels"]["monday"]["highscores"]["Easy"]["bestScore"].AsInt = 800;
            remote["levels"]["monday"]["highscores"]["Easy"]["bestStars"].AsInt = 3;
            remote["levelsUnlocked"].Add("mandatory-titles");
            remote["inventory"]["inventorySaveObject"]["skinsObtained"].Add("skin_gold");
            // Collected 1 loses to the local 2, while the claimed flag, set only remotely, is
            // carried over. The expected result is (2, true).
            remote["achievements"]["achievementSaveObjects"][0]["collected"].AsInt = 1;
            remote["achievements"]["achievementSaveObjects"][0]["claimed"] = new JSONBool(true);
            remote["quests"]["questSaveObjects"][0]["collected"].AsInt = 4;
            // The quest id is read so the same quest can be found after the merge, whatever its
            // position.
            int questId = remote["quests"]["questSaveObjects"][0]["id"].AsInt;

            // The merge takes the remote save as JSON text. The restart after it shows that the
            // merged result was stored.
            main.GameSaveSystem().Data().MergeRemoteSave(remote.ToString());
            main = Launch.Restart();

            Assert.Equal((300, 40), (Save().SoftCurrency.GetValue(), Save().HardCurrency.GetValue()));
            Assert.Equal(900, LevelSaveManager.Instance.GetBestLevelScore("monday"));
            Assert.Equal(3, main.GetBestLevelStars("monday", out _));
            Assert.Contains("mandatory-titles", LevelSaveManager.PrepareLocalUnlockedLevels().Children.Select(n => n.Value));
            Assert.Equal(SkinData.State.Obtained, main.InventoryManager.GetSkinState("skin_gold"));
            var achievement = Assert.Single(Manager<AchievementManager>.Instance().GetAchievements);
            Assert.Equal((2, true), (achievement.collected, achievement.claimed));
            Assert.Equal(4, JSON.Parse(QuestManager.QuestSaveToJSON())["questSaveObjects"].Children.First(q => q["id"].AsInt == questId)["collected"].AsInt);
        }
    }
}
