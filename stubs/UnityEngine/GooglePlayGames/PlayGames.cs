// Stand-in for the Google Play Games plug-in: a local player (id and name from PLAY_GAMES_PLAYER_ID / PLAY_GAMES_PLAYER_NAME).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    /// <summary>The stand-in always gives a server auth code, so the configuration holds nothing.</summary>
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder RequestServerAuthCode(bool forceRefresh) => this;
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; internal set; }
        public string userName => authenticated ? Environment.GetEnvironmentVariable("PLAY_GAMES_PLAYER_NAME") ?? "Player" : "";
        public string id => authenticated ? Environment.GetEnvironmentVariable("PLAY_GAMES_PLAYER_ID") ?? "player-1" : "";
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
        public static bool DebugLogEnabled { get; set; }

        /// <summary>Scores reported, as (leaderboard id, score).</summary>
        public static readonly List<KeyValuePair<string, long>> ReportedScores = new List<KeyValuePair<string, long>>();

        public ILocalUser localUser => user;

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { }

        /// <summary>Makes this the platform behind Social.Active.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>Signs in the local player, silently or not; the answer comes on the next frame, as the plug-in's does.</summary>
        public void Authenticate(Action<bool> callback, bool silent)
        {
            Action answer = null;
            answer = () =>
            {
                UnityEngine.StandIn.Host.FrameStart -= answer;
                user.authenticated = true;
                Log("signed in as " + user.id);
                callback?.Invoke(true);
            };
            UnityEngine.StandIn.Host.FrameStart += answer;
        }

        public void SignOut() { user.authenticated = false; Log("signed out"); }

        public void ShowAchievementsUI() { Log("achievements UI"); }
        public void ShowLeaderboardUI(string leaderboardId) { Log("leaderboard UI " + leaderboardId); }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            ReportedScores.Add(new KeyValuePair<string, long>(board, score));
            Log("score " + score + " reported to " + board);
            callback?.Invoke(true);
        }

        /// <summary>The code the game server stand-in accepts: "authcode-" and the player id.</summary>
        public string GetServerAuthCode() => user.authenticated ? "authcode-" + user.id : null;

        static void Log(string message) { Debug.Log("PlayGames: " + message); }
    }
}
