/*
 * Stands in for Unity's social platform, backed by a FakeLocalUser built from the constructor's
 * flag and ID. Only the two Authenticate overloads do anything: each calls a non-null callback at
 * once. The achievement, leaderboard, score, user and UI members return null or false, or do
 * nothing without calling their callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Source.Core.Platform 
{
    public sealed class FakeSocial : ISocialPlatform 
    {
        public ILocalUser localUser { get; private set;}

        public FakeSocial(bool authenticated, string userID) 
        {
            localUser = new FakeLocalUser(authenticated, userID);
        }

        /// <summary>
        /// Reports the passed user's own flag, so a FakeLocalUser built with false gets false.
        /// </summary>
        public void Authenticate(ILocalUser user, Action<bool> callback) 
        {
            if(callback != null)
                callback(user.authenticated);
        }

        /// <summary>
        /// Always reports success and passes the user's ID as the string argument, whatever the
        /// user's authenticated flag is.
        /// </summary>
        public void Authenticate(ILocalUser user, Action<bool, string> callback)
        {
            if(callback != null)
                callback(true, user.id);
        }
        
        public IAchievement CreateAchievement() => null;
        public ILeaderboard CreateLeaderboard() => null;
        public bool GetLoading(ILeaderboard board) => false;
        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { }
        public void LoadAchievements(Action<IAchievement[]> callback) { }
        public void LoadFriends(ILocalUser user, Action<bool> callback) { }
        public void LoadScores(string leaderboardID, Action<IScore[]> callback) { }
        public void LoadScores(ILeaderboard board, Action<bool> callback) { }
        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { }
        public void ReportScore(long score, string board, Action<bool> callback) { }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}
