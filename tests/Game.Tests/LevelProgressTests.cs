/*
 * Drives MainManager, LevelSaveManager and InventoryManager of a game started by Launch, checking
 * what a finished or saved run leaves behind after restarts on the same data folder. PlayMonday
 * lets the auto player finish the sample level, and Unlocked reads the locally unlocked level
 * names. Restart clears the game's statics, so a test fetches its manager again after each one.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Example;
using UnityEngine.StandIn;
using Xunit;
using static Game.Tests.Launch;

namespace Game.Tests
{
    /// <summary>
    /// Level progress, level loading, skins and power-ups through MainManager and InventoryManager as the start
    /// creates them.
    /// </summary>
    public class LevelProgressTests
    {
        /// <summary>
        /// PrepareLocalUnlockedLevels is called on every use, so each check sees the unlocks made
        /// just before it.
        /// </summary>
        static List<string> Unlocked() => LevelSaveManager.PrepareLocalUnlockedLevels().Children.Select(n => n.Value).ToList();

        /// <summary>The sample level played to its end by the auto player, as a test build of the levels plays it.</summary>
        internal static void PlayMonday(MainManager main, MainManager.DifficultyLevel difficulty)
        {
            // The auto player is switched on before the load so that level plays itself, and
            // switched off after 26 s of host time so later loads are played by hand.
            LevelScene.AutoPlay = true;
            main.LoadLevelScene("monday", difficulty);
            Host.Run(26);
            LevelScene.AutoPlay = false;
        }

        [Fact]
        public void LoadLevelSceneLoadsTheLevelAndAFinishedRunRaisesTheBestAndPaysThePrize()
        {
            MainManager main = Launch.Fresh();
            // A leftover score of 5 is set so the next assertion shows that LoadLevelScene resets
            // the level's points to 0.
            main.LevelSaveSystem().points = 5;

            main.LoadLevelScene("monday", MainManager.DifficultyLevel.Normal);
            Assert.Equal(("monday", MainManager.DifficultyLevel.Normal, 0), (main.GetChosenLevelName(), main.GetCurrentDifficultyLevel(), main.LevelSaveSystem().points));
            Assert.Equal("monday", LevelSaveManager.Instance.GetLastSelectedLevelName());
            Host.Step();
            Assert.Equal("monday", Host.SceneName);

            PlayMonday(Manager<MainManager>.Instance(), MainManager.DifficultyLevel.Normal);
            // The coins are read before the restart, because the prize check below expects them
            // added to the prize's soft currency.
            int coins = main.LevelSaveSystem().coins;
            main = Launch.Restart();

            int best = LevelSaveManager.Instance.GetBestLevelScore("monday", MainManager.DifficultyLevel.Normal);
            Assert.True(best > 0);
            Assert.Equal(0, LevelSaveManager.Instance.GetBestLevelScore("monday", MainManager.DifficultyLevel.Easy));
            Assert.Equal(3, main.GetBestLevelStars("monday", out MainManager.DifficultyLevel starsDifficulty));
            Assert.Equal(MainManager.DifficultyLevel.Normal, starsDifficulty);
            Assert.Equal(best, Save().pointsTotal);
            Assert.True(LevelSaveManager.Instance.IsCompleted("monday"));
            Prize prize = MainManager.CalculateLevelPrize(MainManager.DifficultyLevel.Normal, 3, main.GetLevelNumber("monday"));
            Assert.Equal((prize.softCurrency + coins, prize.experience), (Save().SoftCurrency.GetValue(), Save().Experience.GetValue()));

            // The difficulty is kept for each level; a worse run keeps the best.
            MainManager.chosenLevelName = "when-it-comes";
            // when-it-comes, not played here, reads as Easy while monday keeps the Normal it was
            // won on.
            Assert.Equal(MainManager.DifficultyLevel.Easy, main.GetCurrentDifficultyLevel());
            MainManager.chosenLevelName = "monday";
            Assert.Equal(MainManager.DifficultyLevel.Normal, main.GetCurrentDifficultyLevel());
            // A worse run (one point below the best, one star) is saved, yet the best score and
            // the 3 stars stay.
            main.LevelSaveSystem().points = best - 1;
            main.LevelSaveSystem().stars = 1;
            main.LevelSaveSystem().SaveToStorage();
            Assert.Equal((best, 3), (LevelSaveManager.Instance.GetBestLevelScore("monday"), main.GetBestLevelStars("monday", out _)));
        }

        /// <summary>
        /// With monday and when-it-comes done, dont-you-dare opens but the-lion-king stays locked;
        /// with dont-you-dare done too, three more open but keep-climbing-up does not.
        /// </summary>
        [Theory]
        [InlineData("monday when-it-comes", "monday when-it-comes dont-you-dare", "the-lion-king")]
        [InlineData("monday when-it-comes dont-you-dare", "the-lion-king what-would-you-do sad-on-the-dancefloor", "keep-climbing-up")]
        public void CompletedLevelsUnlockByTheRules(string completed, string unlocked, string locked)
        {
            // This test starts no game, so the static unlock list is reset first to drop what
            // earlier tests unlocked.
            LevelSaveManager.LevelsUnlockedReset();
            LevelSaveManager.UpdateUnlocked(completed.Split(' ').ToList(), new List<string>());

            Assert.All(unlocked.Split(' '), level => Assert.Contains(level, Unlocked()));
            Assert.DoesNotContain(locked, Unlocked());
        }

        [Fact]
        public void SkinsAreBoughtOnlyWhenAffordableAndScoreLockedOnesComeWithTheTotalScore()
        {
            MainManager main = Launch.Fresh();
            InventoryManager inventory = main.InventoryManager;
            // At the start the classic skin is in use, rocker waits on the total score, ninja on
            // soft currency and gold on hard currency.
            Assert.Equal(new[] { SkinData.State.Selected, SkinData.State.ScoreLocked, SkinData.State.PriceLockedSC, SkinData.State.PriceLockedHC },
                new[] { "skin_classic", "skin_rocker", "skin_ninja", "skin_gold" }.Select(inventory.GetSkinState));

            Assert.False(inventory.BuySkinProduct("skin_ninja"));
            Assert.False(inventory.BuySkinProduct("skin_gold"));
            Assert.False(inventory.BuySkinProduct("skin_rocker"));
            // Before this prize every buy fails; the prize exactly covers ninja and gold, as the
            // (0, 0) balance below shows, and an owned skin can't be bought again.
            main.GivePrize(new Prize(500, 0, 10));
            Assert.True(inventory.BuySkinProduct("skin_ninja"));
            Assert.True(inventory.BuySkinProduct("skin_gold"));
            Assert.False(inventory.BuySkinProduct("skin_gold"));

            Assert.Equal((0, 0), (Save().SoftCurrency.GetValue(), Save().HardCurrency.GetValue()));
            Assert.False(main.CanBuyLevel());
            Assert.Equal(SkinData.State.Obtained, inventory.GetSkinState("skin_gold"));
            Assert.Equal(0.7f, inventory.SkinsTotalComboBonus, 3);

            MainManager.chosenLevelName = "monday";
            // The unlock follows the score summed over levels: 19999 on monday alone keeps rocker
            // locked, and one more point on another level makes 20000 and obtains it.
            main.LevelSaveSystem().points = 19999;
            main.LevelSaveSystem().SaveToStorage();
            Assert.Equal(SkinData.State.ScoreLocked, Launch.Restart().InventoryManager.GetSkinState("skin_rocker"));
            MainManager.chosenLevelName = "when-it-comes";
            // Restart built a new MainManager, so it is fetched again before the second score is
            // written.
            main = Manager<MainManager>.Instance();
            main.LevelSaveSystem().points = 1;
            main.LevelSaveSystem().SaveToStorage();
            Assert.Equal(SkinData.State.Obtained, Launch.Restart().InventoryManager.GetSkinState("skin_rocker"));
        }

        [Fact]
        public void ABoughtPowerupIsAppliedToThePlayerOfTheNextLevel()
        {
            MainManager main = Launch.Fresh();
            InventoryManager inventory = main.InventoryManager;
            Assert.False(inventory.CanAffordPowerup("pu_lifeup1"));
            Assert.False(inventory.BuyPowerupProduct("pu_lifeup1"));

            main.GivePrize(new Prize(110, 0, 0));
            Assert.True(inventory.BuyPowerupProduct("pu_lifeup1"));
            // 110 given minus 60 left means the life power-up cost 50.
            Assert.Equal(60, Save().SoftCurrency.GetValue());
            Assert.True(inventory.IsPowerupEnabled("pu_lifeup1"));

            main.LoadLevelScene("monday", MainManager.DifficultyLevel.Easy);
            Host.Run(0.5f);

            Player.Player player = GameObjects.GetPlayer();
            // One life above the 3 a player has without it, as the later level shows.
            Assert.Equal(4, player.maxLivesCount);
            Assert.True(player.InventoryAttached);

            // It lasts for that level only: the next, started from the setup screen without one, has none.
            ScreenManager.Instance().Open("MainMenu");
            // The next level is started through the menus, with no power-up bought, to show the
            // bonus is gone.
            Do("press PlayStory", "call ChooseLevels SelectLevel monday", "press StartLevel", "wait 1");
            Assert.Equal((3, 10), (GameObjects.GetPlayer().maxLivesCount, GameObjects.GetPlayer().comboMultiplierUpEventsNum));
            Assert.True(inventory.BuyPowerupProduct("pu_comboless1"));
            main.LoadLevelScene("monday", MainManager.DifficultyLevel.Easy);
            Host.Run(0.5f);
            // The combo power-up lowers the combo-up count from 10 to 9 and leaves the lives at 3.
            Assert.Equal((3, 9), (GameObjects.GetPlayer().maxLivesCount, GameObjects.GetPlayer().comboMultiplierUpEventsNum));
        }
    }
}
