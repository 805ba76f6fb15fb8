using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using Example;
using GooglePlayGames;
using StandIn.GameServer;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.StandIn.Ads;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// The game as the program starts it. Fresh is a new install on a data folder of its own, Restart the program
    /// started again on the same folder. Each start has what a new process has fresh: the engine, the game's statics
    /// (the shared game save, the level save manager, the chosen level and modes, the auto player), no ad ready and
    /// nobody signed in to Play Games. The game talks to the given server, or else to a closed loopback port; the
    /// player, when given, is the one Play Games signs in. Optionally the calibration is done (saved in the folder);
    /// prepare runs once the main scene is built, before its first frame; then the start runs for the given time.
    /// Unless asked for the tutorial, the player has done it.
    /// </summary>
    static class Launch
    {
        /// <summary>The data folder of the last new install.</summary>
        public static string Folder { get; private set; }

        public static MainManager Fresh(float run = 0.2f, bool calibrated = false, string server = null, string player = null, Action prepare = null, bool tutorial = false)
        {
            Folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid());
            return Restart(run, calibrated, server, player, prepare, tutorial);
        }

        public static MainManager Restart(float run = 0.2f, bool calibrated = false, string server = null, string player = null, Action prepare = null, bool tutorial = false)
        {
            PlayGamesPlatform.Instance.SignOut();
            PlayGamesPlatform.ReportedScores.Clear();
            Social.Active = null;
            Host.Reset();
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Folder);
            Environment.SetEnvironmentVariable("GAME_SERVER_ADDRESS", server ?? "http://127.0.0.1:" + FreePort());
            Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER_ID", player);
            Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER_NAME", player?.ToUpperInvariant());
            var statics = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(MonoBehaviourWrapper).GetField("gameSaveSystem", statics).SetValue(null, null);
            typeof(LevelSaveManager).GetField("instance", statics).SetValue(null, null);
            MainManager.chosenLevelName = string.Empty;
            MainManager.StoryMode = true;
            MainManager.TutorialMode = false;
            LevelScene.AutoPlay = false;
            AdService.SetRewardedAdForTest(false, false);
            if (calibrated)
            {
                PlayerPrefs.SetFloat("MusicDelay", 0);
                PlayerPrefs.Save();
            }
            Program.Start();
            if (!tutorial)
                Save().tutorialDone = true;
            prepare?.Invoke();
            Host.Run(run);
            return Assets.Scripts.Managers.Manager<MainManager>.Instance();
        }

        /// <summary>The game save of the running game.</summary>
        public static GameSaveObject Save() => Assets.Scripts.Managers.Manager<MainManager>.Instance().GameSaveSystem().Data().GameSaveObject;

        /// <summary>Player commands, as typed into the program: press, call, wait.</summary>
        public static void Do(params string[] commands)
        {
            foreach (string command in commands)
                Program.Execute(command);
        }

        /// <summary>A button pressed as the program's press command does, then the game run for the given time.</summary>
        public static void Press(string button, float seconds = 0.2f)
        {
            Program.Execute("press " + button);
            Host.Run(seconds);
        }

        /// <summary>A file of the save folder, as a previous session (or another install) left it.</summary>
        public static void WriteSave(string fileName, string json)
        {
            File.WriteAllText(Path.Combine(Folder, fileName), json);
        }

        /// <summary>The game server stand-in on a free loopback port, serving its own data, changed first by edit when given.</summary>
        public static Server StartServer(Action<JsonNode> edit = null)
        {
            string file = null;
            if (edit != null)
            {
                JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
                edit(data);
                file = Path.Combine(Path.GetTempPath(), "game-tests-server-" + Guid.NewGuid() + ".json");
                File.WriteAllText(file, data.ToJsonString());
            }
            var server = new Server(file);
            server.Start(FreePort());
            return server;
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
