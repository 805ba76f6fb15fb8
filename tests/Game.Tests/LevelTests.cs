using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Quests;
using Player;
using Example;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Levels played from the start: the menus load a level built by LevelScene from the test's own
    /// layout, the HUD and the tap-to-start popup open, the countdown runs, then the taps.
    /// </summary>
    public class LevelTests
    {
        const string Taps = @"
song 12
ground -10 0 80
coin 5 1.5 2
jump 12 1
spike 14.5 0
attack 20 1
stone 22 0
checkpoint 26 0
coin 28 1.5
transparency 30 1
wall 33 0
roll 44 0 48
dragonfly 46 0
finish 52 0";

        static readonly List<MetaEvent> metaEvents = new List<MetaEvent>();
        static readonly List<GameplayEventType> gameplayEvents = new List<GameplayEventType>();

        static Player.Player Player => GameObjects.GetPlayer();
        static GameManager Game => GameObjects.GetGameManager();
        static string Popup => ScreenManager.Instance().GetCurrentPopup()?.name;

        /// <summary>
        /// A fresh, calibrated game at its main menu; the level "monday" chosen on the setup screen on Normal and started, with the
        /// given layout in place of the sample's.
        /// </summary>
        static void Load(string layout, bool tutorial = false)
        {
            Launch.Fresh(3.2f, true, prepare: layout == null ? null : () => Host.RegisterScene("monday", () => LevelScene.Build(layout)), tutorial: tutorial);
            Host.CallMethod("ChooseLevels", "OpenGamePlaySetup", "monday");
            Host.CallMethod("MainManager", "SetDifficultyLevel", "Normal");
            Program.Execute("press StartLevel");
            Host.Run(0.2f);
            metaEvents.Clear();
            gameplayEvents.Clear();
            EventManager.StartListening("MetaEvent", ev => metaEvents.Add((MetaEvent)ev));
            EventManager.StartListening("GameplayEvent", ev => gameplayEvents.Add((GameplayEventType)((GameplayEvent)ev).EventType));
        }

        /// <summary>
        /// Taps to start and waits out the countdown.
        /// </summary>
        static void Start()
        {
            Launch.Press("TapToStart", 3f);
        }

        /// <summary>
        /// Runs until the player reaches x (or a popup ends the run).
        /// </summary>
        static void RunTo(float x)
        {
            for (int i = 0; i < 6000 && Player.GetPosition().x < x && Popup == null; i++)
            {
                Host.Step();
            }
        }

        /// <summary>
        /// Runs to x, then presses the HUD button (a stop of the roll is its release).
        /// </summary>
        static void TapAt(float x, string button)
        {
            RunTo(x);
            if (button == "StopRoll")
            {
                Host.CallMethod("GameplayUI", "StopRollClick");
            }
            else
            {
                Program.Execute("press " + button);
            }
        }

        static void RunToEnd(float seconds = 40f)
        {
            for (int i = 0; i < seconds * 60 && Popup == null; i++)
            {
                Host.Step();
            }
        }

        [Fact]
        public void TapsOnTimeWinTheLevel()
        {
            Load(Taps);
            Assert.Equal("GameplayUI", ScreenManager.Instance().GetCurrent().name);
            Assert.Equal("TapToStartPopup", Popup);
            Program.Execute("press TapToStart");
            Host.Run(1.5f);
            Assert.Contains("ReadyTimer=2", Host.ActiveTexts());
            Assert.Equal(0f, Player.GetPosition().x);
            Host.Run(1.5f);

            TapAt(12f, "Jump");
            TapAt(20f, "Attack");
            Program.Execute("press Pause");
            float paused = Player.GetPosition().x;
            Host.Run(1f);
            Assert.Equal(paused, Player.GetPosition().x);
            Program.Execute("press Resume");
            TapAt(30f, "Transparency");
            TapAt(44f, "Roll");
            TapAt(48f, "StopRoll");
            RunToEnd();

            Assert.Equal("YouWinPopup", Popup);
            Assert.Equal(3, Player.LivesCount);
            Assert.Equal(25, Player.Points);
            Assert.Equal(5, Player.Combo);
            Assert.Equal(3, LevelSaveManager.Instance.LevelSaveSystem.coins);
            Assert.Contains(GameplayEventType.JumpedSpike, gameplayEvents);
            Assert.Contains(GameplayEventType.StoneDestroyed, gameplayEvents);
            Assert.Contains(GameplayEventType.DragonflyKilled, gameplayEvents);

            MetaEvent won = Assert.Single(metaEvents);
            Assert.Equal(MetaEventType.GameWon, (MetaEventType)won.EventType);
            Assert.Equal(new[] { "25", "3", "1", "2", "skin_classic", "monday" },
                new[] { "points", "stars", "level", "difficulty", "skin", "mapName" }.Select(won.GetMetaData));
            Assert.True(LevelSaveManager.Instance.IsCompleted("monday"));
            Assert.Equal(25, LevelSaveManager.Instance.GetBestLevelScore("monday"));
            Assert.Equal(3, LevelSaveManager.Instance.GetBestLevelStars("monday", out MainManager.DifficultyLevel difficulty));
            Assert.Equal(MainManager.DifficultyLevel.Normal, difficulty);
        }

        const string Falls = @"
song 12
ground -10 0 80
coin 3 1.5
jump 6 1
spike 8.5 0
checkpoint 12 0
coin 14 1.5
spike 20 0
hunter 35 0 0.01
spike 50 0
finish 60 0";

        [Fact]
        public void MissedSpikesCostLivesUntilTheFailPopupThenRestartsBringTheLevelBack()
        {
            Load(Falls);
            Start();
            TapAt(6f, "Jump");
            RunTo(21f);
            Assert.Equal(2, Player.LivesCount);
            Assert.Equal(MetaState.Reborn, Player.GetMetaState());
            RunToEnd();

            Assert.Equal("YouFailedPopup", Popup);
            Assert.Contains("CheckpointStarts=10", Program.Show());
            Assert.Equal(new[] { GameplayEventType.LifeLose, GameplayEventType.LifeLose, GameplayEventType.LifeLose, GameplayEventType.Death },
                gameplayEvents.Where(e => e == GameplayEventType.LifeLose || e == GameplayEventType.Death));
            Assert.Empty(metaEvents);

            // From the checkpoint: the coin taken before it stays taken, the one after comes back,
            // the points are those saved there, and one checkpoint start is spent.
            Program.Execute("press RepeatFromCheckpoint");
            Assert.Equal(12f, Player.GetPosition().x);
            Assert.Equal((5, 3), (Player.Points, Player.LivesCount));
            Assert.Equal(new[] { "Coin", "destroyed:true" }, GameObject.FindGameObjectsWithTag("Coin").OrderBy(c => -c.transform.position.x).Select(c => c.name));
            Assert.Equal(9, Starts());
            Assert.Equal("TapToStartPopup", Popup);
            Start();
            RunTo(16f);
            Assert.Equal(3, LevelSaveManager.Instance.LevelSaveSystem.coins);

            // From the start: everything comes back. Without a checkpoint crossed, a restart from a
            // checkpoint is a plain one and spends nothing.
            foreach (string restart in new[] { "Repeat", "RepeatFromCheckpoint" })
            {
                Host.CallMethod("GameManager", restart);
                Assert.Equal((0f, 0, 3), (Player.GetPosition().x, Player.Points, Player.LivesCount));
                Assert.All(GameObject.FindGameObjectsWithTag("Coin"), c => Assert.Equal("Coin", c.name));
                Assert.Equal(9, Starts());
            }
        }

        static int Starts()
        {
            return Launch.Save().CheckpointStarts.GetValue();
        }

        [Fact]
        public void AutoPlayerWinsTheSampleLevelThroughEveryKindOfObject()
        {
            Load(null);
            var options = UnityEngine.Object.FindObjectOfType<OptionsPopup>();
            options.AutoPlayerToggle.isOn = true;
            options.ApplyOptions();
            Start();
            RunToEnd();

            Assert.Equal("YouWinPopup", Popup);
            Assert.Equal(3, Player.LivesCount);
            Assert.Equal("3", metaEvents.Single().GetMetaData("stars"));
            foreach (var ev in new[] { GameplayEventType.CoinPicked, GameplayEventType.JumpedSpike, GameplayEventType.StoneDestroyed,
                GameplayEventType.TransparencyHit, GameplayEventType.CheckpointCrossed, GameplayEventType.DragonflyKilled,
                GameplayEventType.SpiderKilled, GameplayEventType.BumperFlightStart, GameplayEventType.SwingStart })
            {
                Assert.Contains(ev, gameplayEvents);
            }
            Assert.DoesNotContain(GameplayEventType.JumpMissed, gameplayEvents);
            // The caterpillar rose on its path as the player came; the looping dragonfly kept flying.
            Assert.InRange(GameObject.Find("Caterpillar").transform.position.y, 0.7f, 0.9f);
            Assert.NotEqual(new Vector3(75f, 9.5f, 0f), GameObject.Find("Looping").transform.position);
            Assert.Contains(Host.Logs, log => log.text == "<color=green>Test: ObjectIsDestroyed Passed</color>");
            // The caterpillar's attack at the end of its path broke the stone ahead of the player.
            Assert.Contains(Host.Logs, log => log.text == "<color=green>Test: CaterpillarShouldDestroyObstacle Passed</color>");
        }

        [Fact]
        public void TheFirstLevelIsTheTutorialUntilOneIsWon()
        {
            Load(null, tutorial: true);
            Assert.True(MainManager.TutorialMode);
            Assert.False(ScreenManager.Instance().GetCurrentPopup().GetElemByName<RectTransform>("QuestsPanel").gameObject.activeSelf);
            Host.CallMethod("AutoPlayer", "Enable", "true");
            Start();
            RunToEnd();
            Assert.Equal("YouWinPopup", Popup);

            MainManager main = Launch.Restart(0.5f, tutorial: true);
            Assert.True(Launch.Save().tutorialDone);
            main.LoadLevelScene("monday", MainManager.DifficultyLevel.Easy);
            Assert.False(MainManager.TutorialMode);
        }

        [Fact]
        public void CameraActionsMoveTheCameraAnimationTriggersFireAndTheBackgroundsFollowByDepth()
        {
            Load(@"
ground -10 0 60
background 0 4 10
background 0 4 20
camera 5 0 Zoom 20 0.02
camera 20 0 SmoothReset 10
animation 10 0 Bump
finish 30 0");
            Animator animated = GameObject.Find("AnimationTrigger/Animated").GetComponent<Animator>();
            Start();
            Assert.False(animated.IsTriggerSet("Bump"));
            RunTo(15f);
            Assert.True(animated.IsTriggerSet("Bump"));
            Assert.Equal(6.4f, Camera.main.orthographicSize, 3);
            float[] x = GameObject.FindGameObjectsWithTag("Background").Select(b => b.transform.position.x).ToArray();
            Assert.True(x[0] < -5f);
            Assert.Equal(2f * x[0], x[1], 3);
            RunTo(25f);
            Assert.Equal(6f, Camera.main.orthographicSize, 3);
        }

        [Fact]
        public void TestTriggersLogTheirPassOrFailure()
        {
            Load(@"
ground -10 0 40
test 5 0 AttackTest ShouldntHitSingleObstacleWhileRunning
test 8 0 AttackTest StateShouldRebornWhenHitsObstacle
finish 12 0");
            Start();
            RunToEnd();

            var lines = Host.Logs.Where(l => l.text.StartsWith("<color=")).Select(l => l.text).ToList();
            Assert.Equal(2, lines.Count);
            Assert.Equal("<color=green>Test: ShouldntHitSingleObstacleWhileRunning Passed</color>", lines[0]);
            Assert.StartsWith("<color=red>Test: StateShouldRebornWhenHitsObstacle failed. Reason: Assertion failure.", lines[1]);
            Assert.EndsWith("Meta state</color>", lines[1]);
        }

        [Fact]
        public void TestManagerPlaysItsLevelsWithTheAutoPlayerLogsEachAndQuits()
        {
            MainManager main = Launch.Fresh(0.5f);
            File.Delete("/tmp/autotest.log");

            LevelScene.RunTests();
            Host.Step();
            Assert.Equal(("Elec1", "Elec1", MainManager.DifficultyLevel.Normal), (Host.SceneName, main.GetChosenLevelName(), main.GetCurrentDifficultyLevel()));
            for (int i = 0; i < 200 * 60 && !Host.QuitRequested; i++)
            {
                Host.Step();
            }

            // The file is shared with any other run at the same time, so only its lines are looked for.
            Assert.True(Host.QuitRequested);
            string[] log = File.ReadAllLines("/tmp/autotest.log");
            foreach (string level in LevelScene.TestLevels)
            {
                Assert.Contains(level + ", Normal: LOAD SCENE", log);
                Assert.Contains(level + ", Normal: GAME FINISHED. points:45, stars: 3", log);
            }
        }

        /// <summary>
        /// Ten perfect presses raise the multiplier; a good one scores less; a press with no pointer
        /// in range is a failed one and ends the combo, and the pointer passed unpressed is missed.
        /// Stars follow the share of pointers hit.
        /// </summary>
        [Fact]
        public void PressesScoreByTheirWindowAndTheComboRaisesTheMultiplier()
        {
            Load(@"
ground -10 0 120
jump 10 1
jump 16 1
jump 22 1
jump 28 1
jump 34 1
jump 40 1
jump 46 1
jump 52 1
jump 58 1
jump 64 1
jump 72 1
jump 82 1
jump 90 1
jump 96 1
finish 104 0");
            Start();
            for (int i = 0; i < 10; i++)
            {
                TapAt(10f + 6f * i, "Jump");
            }
            Assert.Equal((55, 0), (Player.Points, Player.Combo));
            Assert.Contains(GameplayEventType.ComboMultiplierUp, gameplayEvents);

            TapAt(71.2f, "Jump");
            Assert.Equal(61, Player.Points);
            TapAt(79.5f, "Jump");
            RunTo(84f);
            Assert.Equal((61, 0), (Player.Points, Player.Combo));
            Assert.Equal(new[] { GameplayEventType.FailedJump, GameplayEventType.JumpMissed },
                gameplayEvents.Where(e => e == GameplayEventType.FailedJump || e == GameplayEventType.JumpMissed));
            Assert.Equal(3, Game.GetStars());
            RunTo(98f);
            Assert.Equal(2, Game.GetStars());
        }

        /// <summary>
        /// A roll released in the air goes back to the jump on the same curve; a roll held through a high jump lands
        /// rolling; transparency taken on a swing ends back on the swing, from which a jump leaves it.
        /// </summary>
        [Fact]
        public void AirRollsKeepTheirJumpAndLandRollingAndTransparencyEndsBackOnTheSwing()
        {
            Load(@"
ground -10 0 30.05
ground 20.05 0.25 60
swing 36 7.25
finish 60 0");
            Player.transparencyDuration = 0.5f;
            Start();
            TapAt(5f, "Jump");
            TapAt(6f, "Roll");
            Host.Step();
            Assert.Equal(State.JumpRoll, Player.GetState());
            TapAt(6.5f, "StopRoll");
            Host.Step();
            Assert.Equal(State.Jump, Player.GetState());
            RunTo(9f);
            Assert.True(Player.InAir());

            // A double tap just before a step up: the high jump roll lands on the step.
            TapAt(18f, "Roll");
            RunTo(19.6f);
            var jump = GameObject.Find("Jump").GetComponent<UnityEngine.UI.Button>();
            jump.onClick.Invoke();
            jump.onClick.Invoke();
            Host.Step();
            Assert.Equal((State.Roll, false, 1.35f), (Player.GetState(), Player.InAir(), Player.GetPosition().y));
            TapAt(22f, "StopRoll");

            TapAt(30f, "Jump");
            for (int i = 0; i < 120 && Player.GetState() != State.Swing; i++)
                Host.Step();
            Program.Execute("press Transparency");
            Host.Step();
            Assert.Equal(State.Transparency, Player.GetState());
            Host.Run(0.6f);
            Assert.Equal(State.Swing, Player.GetState());
            Program.Execute("press Jump");
            Host.Step();
            Assert.Equal(State.HighJump, Player.GetState());
        }

        /// <summary>
        /// A hunter right above the player snaps onto it, and an enemy without an animator starts.
        /// </summary>
        [Fact]
        public void AHunterAboveThePlayerReachesItAndAnEnemyNeedsNoAnimator()
        {
            Load(@"
ground -10 0 40
hunter 0 3 0.01
finish 30 0");
            Vector3 hunter = UnityEngine.Object.FindObjectOfType<Enemy.Hunter>().transform.position;
            Assert.Equal(Player.GetPosition().x, hunter.x, 3);
            Assert.Equal(Player.GetPosition().y, hunter.y, 3);

            new GameObject("Bare").AddComponent<Enemy.Enemy>();
            Host.Step();
            Assert.DoesNotContain(Host.Logs, log => log.type == LogType.Exception);
        }

        /// <summary>
        /// Transparency can't be used again before its duration and cooldown are over: the second
        /// press is dropped and its pointer missed; a later press is taken (and fails, with no pointer).
        /// </summary>
        [Fact]
        public void ATransparencyPressDuringItsCooldownIsDropped()
        {
            Load(@"
ground -10 0 60
transparency 10 1
transparency 14 1
finish 40 0");
            Start();
            TapAt(10f, "Transparency");
            TapAt(14f, "Transparency");
            TapAt(26f, "Transparency");
            RunTo(30f);

            Assert.Equal(new[] { GameplayEventType.TransparencyHit, GameplayEventType.TransparencyMissed, GameplayEventType.TransparencyFail },
                gameplayEvents.Where(e => e.ToString().StartsWith("Transparency")));
        }
    }
}
