/*
 * Starts the game on quest and achievement lists written into the save files, then feeds them
 * gameplay events, meta events and played levels and checks the slots, counts, statuses and
 * currency that result, also across restarts. StartWithQuests writes a quest save and restarts on
 * it, InLevel loads a level to send events in, and At places the player where the song would be at
 * a given time before sending an event, so timed quests measure the gaps between those positions.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Quests;
using Assets.Scripts.SaveSystem;
using Assets.Scripts.Utils;
using Example;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Game.Tests.Launch;

namespace Game.Tests
{
    /// <summary>
    /// Quests and achievements through QuestManager and AchievementManager as the start creates them, fed with
    /// events the way GameManager sends them. The server does not answer, so the lists are the saved ones (or the
    /// built-in quests).
    /// </summary>
    public class QuestTests
    {
        static QuestManager Quests => Manager<QuestManager>.Instance();
        /// <summary>
        /// slotId indexes the active list, which a fresh start fills in slot order 0, 1, 2.
        /// </summary>
        static QuestSaveObject Slot(int slotId) => Quests.GetActiveQuests()[slotId].QuestSaveObject;
        static List<int> ActiveIds() => Quests.GetActiveQuests().Select(q => q.QuestSaveObject.id).ToList();
        static SecureInteger SoftCurrency => Save().SoftCurrency;
        static SecureInteger HardCurrency => Save().HardCurrency;

        /// <summary>
        /// Only quests placed in a slot this way are active at start; a quest left without one
        /// waits as a reserve, as 104 does in the first test.
        /// </summary>
        static QuestSaveObject InSlot(QuestSaveObject quest, int slotId)
        {
            quest.slotId = slotId;
            return quest;
        }

        /// <summary>The game started on the quest list a previous session saved.</summary>
        static MainManager StartWithQuests(params QuestSaveObject[] quests)
        {
            // A fresh start comes first, then player.json is overwritten with the quest list and a
            // restart reads it.
            Launch.Fresh();
            var save = new QuestSave();
            save.QuestSaveObjects.AddRange(quests);
            Launch.WriteSave("player.json", JsonUtility.ToJson(save));
            return Launch.Restart();
        }

        /// <summary>A level loaded and left standing, its player at the start.</summary>
        static void InLevel(MainManager main)
        {
            // Half a second of running follows the load before any event is sent.
            main.LoadLevelScene("monday", MainManager.DifficultyLevel.Easy);
            Host.Run(0.5f);
        }

        /// <summary>The player moved to the point it passes at that time of the song, then the event sent.</summary>
        static void At(float seconds, GameplayEventType type)
        {
            Player.Player player = GameObjects.GetPlayer();
            // x is the time times the player's speed, e.g. 2.5 seconds at speed 8 puts the player
            // at x 20; y stays as it was.
            player.transform.position = new Vector3(seconds * player.GetSpeed(), player.transform.position.y, 0f);
            GameObjects.GetGameManager().PutEvent(type);
        }

        static void MetaEvent(string mapName, int difficulty, int points = 100)
        {
            // All values travel as strings in the dictionary, with stars, level and skin fixed and
            // points defaulting to 100.
            EventManager.TriggerEvent("MetaEvent", new MetaEvent(MetaEventType.GameWon, new StringToStringDictionary {
                { "points", points.ToString() }, { "stars", "3" }, { "level", "1" }, { "difficulty", difficulty.ToString() }, { "skin", "skin_classic" }, { "mapName", mapName } }));
        }

        static Prize Coins(int softCurrency) => new Prize(softCurrency, 10, 0);

        [Fact]
        public void QuestsAreFedByALevelPaidAtTheNextSessionAndReplacedAfterTheWaitingTime()
        {
            // A fresh start fills slots 0 to 2 with three distinct quests taken from the quest
            // list.
            Launch.Fresh();
            Assert.Equal(new[] { 0, 1, 2 }, Quests.GetActiveQuests().Select(q => q.QuestSaveObject.slotId));
            Assert.Subset(Quests.GetQuestList().Select(q => q.id).ToHashSet(), ActiveIds().ToHashSet());
            Assert.Equal(3, ActiveIds().Distinct().Count());

            // Four saved quests, of which only the three with slots become active; 104 is held
            // back.
            MainManager main = StartWithQuests(InSlot(Quest.GetCoinQuest(2, Coins(50), 101), 0), InSlot(Quest.GetStoneQuest(5, Coins(50), 102), 1),
                InSlot(Quest.GetInAirDurationQuest(30f, Coins(50), 103), 2), Quest.GetSpikeQuest(50, Coins(50), 104));
            Assert.Equal(new[] { 101, 102, 103 }, ActiveIds());

            // One Easy run of Monday finishes the two-coin quest and leaves the stone and in-air
            // quests part done.
            LevelProgressTests.PlayMonday(main, MainManager.DifficultyLevel.Easy);
            Assert.Equal((int)QuestStatus.Done, Slot(0).status);
            int stones = Slot(1).collected;
            Assert.InRange(stones, 1, 4);
            Assert.InRange(Slot(2).collected, 50, 500);
            // Left by Next stage, before the quests' summary: the next session finds the level's progress and pays the done quest.
            Host.Run(12);
            // The balance is read before leaving, to show the done quest is paid 50 once on the
            // next start and not again later.
            int softCurrency = SoftCurrency.GetValue();
            Press("NextStage", 0);
            Launch.Restart();
            Assert.Equal(new[] { 101, 102, 103 }, ActiveIds());
            Assert.Equal(((int)QuestStatus.Completed, stones), (Slot(0).status, Slot(1).collected));
            Assert.Equal(softCurrency + 50, SoftCurrency.GetValue());
            // A new session before the waiting time has passed keeps the same three quests.
            Quests.PrepareQuestsForNewSession();
            Assert.Equal(new[] { 101, 102, 103 }, ActiveIds());

            // Moving slot 0's timestamp back by TimeToElapseQuest ends its wait, so the reserve
            // 104 takes slot 0 without another payment.
            Slot(0).questTimestamp -= QuestManager.TimeToElapseQuest;
            Quests.PrepareQuestsForNewSession();
            Assert.Equal(new[] { 104, 102, 103 }, ActiveIds());
            Assert.Equal(softCurrency + 50, SoftCurrency.GetValue());
        }

        [Fact]
        public void EachInterpreterCountsItsEventsAndTheResetOfARestartDropsATimingStart()
        {
            var counting = Quest.GetCoinQuest(3, Coins(50), 101);
            // LifeLose resets the coin count: two coins, a life lost, then one coin leave 1.
            counting.breakingEventTypes.Add((int)GameplayEventType.LifeLose);
            var span = Quest.GetMaxComboQuest(2f, Coins(50), 103);
            InLevel(StartWithQuests(InSlot(counting, 0), InSlot(Quest.GetRollDurationQuest(10f, Coins(50), 102), 1), InSlot(span, 2)));

            At(1f, GameplayEventType.CoinPicked);
            At(1f, GameplayEventType.CoinPicked);
            At(1f, GameplayEventType.LifeLose);
            At(1f, GameplayEventType.CoinPicked);
            Assert.Equal(1, Slot(0).collected);

            // Only the successful start at 1 s and stop at 2.5 s are counted. The failed start,
            // the start at 4 s closed by a failed stop, and the stray failed stop leave the count
            // at 199 or 200.
            At(1f, GameplayEventType.SuccessfulRollStart);
            At(2.5f, GameplayEventType.SuccessfullRollStop);
            At(3f, GameplayEventType.FailedRollStart);
            At(4f, GameplayEventType.SuccessfulRollStart);
            At(4.5f, GameplayEventType.FailedRollStop);
            At(5f, GameplayEventType.FailedRollStop);
            Assert.InRange(Slot(1).collected, 199, 200);
            // Repeat between a start at 6 s and a stop at 7 s drops the start, so the stop adds
            // nothing.
            At(6f, GameplayEventType.SuccessfulRollStart);
            GameObjects.GetGameManager().Repeat();
            At(7f, GameplayEventType.FailedRollStop);
            Assert.InRange(Slot(1).collected, 199, 200);

            // A combo held from 1 s to 2 s and then lost adds nothing by 3.5 s.
            At(1f, GameplayEventType.ComboMaxReached);
            At(2f, GameplayEventType.ComboLost);
            At(3.5f, GameplayEventType.None);
            Host.Step();
            Assert.Equal(0, Slot(2).collected);
            // A combo reached at 4 s and still held at 6.5 s adds 1; the second reach at 5 s does
            // not add a second.
            At(4f, GameplayEventType.ComboMaxReached);
            At(5f, GameplayEventType.ComboMaxReached);
            At(6.5f, GameplayEventType.None);
            Host.Step();
            Assert.Equal(1, Slot(2).collected);
            // The next event marks the span quest Done.
            At(6.5f, GameplayEventType.None);
            Assert.Equal((int)QuestStatus.Done, Slot(2).status);
        }

        [Fact]
        public void AnExchangeNeverHandsOutAQuestBlockedByAnUnfinishedAchievement()
        {
            var spike = Quest.GetSpikeQuest(50, Coins(50), 104);
            var roll = Quest.GetRollDurationQuest(10f, Coins(50), 106);
            // Both quests of the types not yet listed are blocked by achievement 9, which is not
            // finished.
            spike.blockedByAchievement = roll.blockedByAchievement = 9;
            StartWithQuests(InSlot(Quest.GetCoinQuest(2, Coins(50), 101), 0), InSlot(Quest.GetStoneQuest(5, Coins(50), 102), 1),
                InSlot(Quest.GetInAirDurationQuest(30f, Coins(50), 103), 2), spike, roll);

            // Every unblocked quest of a type not on the list has been handed out: the list starts over from those.
            Quests.ExchangeUnfinishedQuest(0);
            // So the exchange hands out none of them and the ids stay 101, 102, 103.
            Assert.Equal(new[] { 101, 102, 103 }, ActiveIds());
        }

        /// <summary>
        /// Four achievements: a first win, two maps won, a win at difficulty 3 with an empty prize,
        /// and points counted from the event's points field up to 1000.
        /// </summary>
        const string AchievementList = "{\"achievementSaveObjects\":[" +
            "{\"id\":1,\"name\":\"First win\",\"interpreterType\":0,\"desiredEventType\":1,\"mapNames\":[],\"skins\":[],\"desiredCount\":1,\"prize\":{\"softCurrency\":30,\"hardCurrency\":2}}," +
            "{\"id\":2,\"name\":\"Two maps\",\"interpreterType\":1,\"desiredEventType\":1,\"mapNames\":[],\"skins\":[],\"desiredCount\":2,\"prize\":{\"softCurrency\":40}}," +
            "{\"id\":3,\"name\":\"Hard win\",\"interpreterType\":0,\"desiredEventType\":1,\"mapNames\":[],\"skins\":[],\"desiredCount\":1,\"difficulty\":3,\"prize\":{}}," +
            "{\"id\":4,\"name\":\"Points\",\"interpreterType\":0,\"desiredEventType\":0,\"mapNames\":[],\"skins\":[],\"desiredCount\":1000,\"toCount\":\"points\",\"prize\":{}}],\"gameWonEvents\":[]}";

        static AchievementSaveObject Achievement(int id) => Manager<AchievementManager>.Instance().GetAchievements.Find(a => a.id == id);

        [Fact]
        public void AchievementsCountWonLevelsAndTheBoardPaysAClaimOnce()
        {
            Launch.Fresh();
            // A fresh start has no achievements; they come from achievements.json after the
            // restart.
            Assert.Empty(Manager<AchievementManager>.Instance().GetAchievements);
            Launch.WriteSave("achievements.json", AchievementList);
            MainManager main = Launch.Restart();

            // One Normal win on Monday gives a count of 1 to the first two, 0 to the difficulty-3
            // win, and part of the 1000 points.
            LevelProgressTests.PlayMonday(main, MainManager.DifficultyLevel.Normal);
            Assert.Equal(new[] { 1, 1, 0 }, new[] { 1, 2, 3 }.Select(id => Achievement(id).collected));
            Assert.InRange(Achievement(4).collected, 1, 999);
            AchievementManager achievements = Manager<AchievementManager>.Instance();
            Assert.Equal((true, false, true), (achievements.AchievementDone(1), achievements.AchievementDone(2), achievements.AchievementDone(0)));

            Launch.Restart();
            ScreenManager.Instance().OpenPopup("AchievementsBoard", ScreenManager.Instance().GetCurrent());
            Host.Step();
            var board = ScreenManager.Instance().GetCurrentPopup().GetElemByName<Transform>("AchievementsContent");
            var firstWin = board.GetChild(0).gameObject;
            // The first row shows its prize with a Claim button; the second row shows none.
            Assert.Equal(new[] { "AchievTitle=First win", "AchievDescription=", "SCValue=30", "HCValue=2", "ExpValue=0", "AchievProgress=1/1", "AchievClaim=Claim" }, Host.ActiveTexts(firstWin));
            Assert.False(board.GetChild(1).Find("AchievClaim").gameObject.activeSelf);
            int softCurrency = SoftCurrency.GetValue();
            // The claim pays 30 soft and 2 hard (10 + 2 = 12) and shows Done!. A second press
            // finds no Claim button and throws ArgumentException.
            Program.Execute("press AchievClaim");
            Assert.Equal((softCurrency + 30, 12), (SoftCurrency.GetValue(), HardCurrency.GetValue()));
            Assert.Contains("AchievProgress=Done!", Host.ActiveTexts(firstWin));
            Assert.Throws<System.ArgumentException>(() => Program.Execute("press AchievClaim"));

            // claimed survives the restart, so the board offers no Claim and the balance stays at
            // the first payout.
            Launch.Restart();
            Assert.True(Achievement(1).claimed);
            ScreenManager.Instance().OpenPopup("AchievementsBoard", ScreenManager.Instance().GetCurrent());
            Host.Step();
            Assert.Throws<System.ArgumentException>(() => Program.Execute("press AchievClaim"));
            Assert.Equal(softCurrency + 30, SoftCurrency.GetValue());
        }

        [Fact]
        public void CountingUniqueCountsEachMapOnceAndFiltersMustMatch()
        {
            Launch.Fresh();
            Launch.WriteSave("achievements.json", AchievementList);
            Launch.Restart();

            // Two Monday wins count 2 wins but 1 unique map.
            MetaEvent("monday", 2);
            MetaEvent("monday", 2);
            Assert.Equal((2, 1), (Achievement(1).collected, Achievement(2).collected));
            // A difficulty-3 win of 950 points on another map brings the wins to 3, the maps to 2,
            // the hard win to 1 and the points to 100 + 100 + 950 = 1150.
            MetaEvent("when-it-comes", 3, 950);
            Assert.Equal((3, 2, 1, 1150), (Achievement(1).collected, Achievement(2).collected, Achievement(3).collected, Achievement(4).collected));
            Assert.True(Manager<AchievementManager>.Instance().AchievementDone(2));

            // After a restart all four are Done, and a third Monday win leaves the unique count at
            // 2.
            Launch.Restart();
            Assert.Equal(4, Manager<AchievementManager>.Instance().GetAchievements.Count(a => a.Done));
            MetaEvent("monday", 1);
            Assert.Equal(2, Achievement(2).collected);
        }

        [Fact]
        public void TheServersAchievementListKeepsTheLocalProgressAndWonGamesById()
        {
            var server = Launch.StartServer();
            try
            {
                Launch.Fresh(1, server: server.Address);
                // Two wins before a restart and one after it, all against the server's list.
                MetaEvent("monday", 1);
                MetaEvent("when-it-comes", 1);
                Launch.Restart(1, server: server.Address);
                MetaEvent("monday", 1);

                // The server's achievements keep these counts per id: 3, 2 and 0.
                Assert.Equal(new[] { (101, 3), (102, 2), (103, 0) }, Manager<AchievementManager>.Instance().GetAchievements.Select(a => (a.id, a.collected)));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
