// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi): Activate installs the
// platform as UnityEngine.Social.Active; sign-in always succeeds as one local player; reports and
// UI calls are recorded in PlayGamesPlatform.Recorded (for tests) and print one line.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        sealed class LocalPlayer : ILocalUser
        {
            public string userName => "Local Player";
            public string id => "g00000000000000000001";
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                if (!authenticated) Debug.Log("Google Play Games: signed in as " + userName);
                authenticated = true;
                callback?.Invoke(true);
            }
        }

        static PlayGamesPlatform instance;
        public static readonly List<string> Recorded = new List<string>();

        static PlayGamesPlatform() { Player.OnReset += () => { instance = null; Recorded.Clear(); }; }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        /// <summary>
        /// The configuration is ignored here and a new, signed-out instance replaces the old one;
        /// Google Play Games applies the configuration to its client.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        readonly LocalPlayer player = new LocalPlayer();
        public ILocalUser localUser => player;

        void Record(string line)
        {
            Recorded.Add(line);
            Debug.Log("Google Play Games: " + line);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (player.authenticated) Record("achievement " + achievementID + " progress " + progress);
            callback?.Invoke(player.authenticated);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (player.authenticated) Record("score " + score + " on " + board);
            callback?.Invoke(player.authenticated);
        }

        public void ShowAchievementsUI() => Record("achievements shown");

        public void ShowLeaderboardUI(string leaderboardId) => Record("leaderboard " + leaderboardId + " shown");
    }
}
