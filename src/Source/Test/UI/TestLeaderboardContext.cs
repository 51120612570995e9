/*
 * Acts as a leaderboard context backed by test data authored in the inspector. The private Test*
 * classes mirror the response types field for field so Unity can serialize them.
 * ConvertLeaderboardData copies them into LeaderboardContextData each time CachedLeaderboardData
 * is read and each time UpdateLeaderboard runs. Only one update handler is held at a time, and
 * UpdateLeaderboard calls it synchronously with freshly converted data.
 */
using Source.Game.UI.Menus.Leaderboard;
using UnityEngine;
using System.Linq;
using Source.Core.WebServices.Responses.User;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Data;
using SBM;

namespace Source.Test.UI
{
    public sealed class TestLeaderboardContext : SBMBehaviour, ILeaderboardContext
    {
        /// <summary>
        /// Root of the inspector data; its own Valor field is not copied by ConvertLeaderboardData.
        /// </summary>
        [System.Serializable]
        private sealed class TestLeaderboardData
        {
            [SerializeField]
            public int Valor;

            [SerializeField]
            public TestSeasonData SeasonData;

            [SerializeField]
            public TestUserProfile[] Users;

            [SerializeField]
            public TestClanProfile[] Clans;
        }

        [System.Serializable]
        private sealed class TestSeasonData
        {
            [SerializeField]
            public int ID;

            [SerializeField]
            public string Name;

            [SerializeField]
            public string Snippet;

            [SerializeField]
            public string Description;

            [SerializeField]
            public string Asset;

            [SerializeField]
            public long StartDate;

            [SerializeField]
            public long EndDate;

            [SerializeField]
            public int MinValor;

            [SerializeField]
            public string BadgeID;

            [SerializeField]
            public object Paragon;

            /// <summary>
            /// Converted to UserProfile with every field, rank included.
            /// </summary>
            [SerializeField]
            public TestUserProfile[] PreviousWinners;
        }

        /// <summary>
        /// Used both for leaderboard users and for previous season winners. When it becomes
        /// ProfileData, rank and the Tag fields are dropped, and ClanID is kept only for Friends.
        /// </summary>
        [System.Serializable]
        private class TestUserProfile
        {
            [SerializeField]
            public int rank;

            [SerializeField]
            public int Valor;

            [SerializeField]
            public int UserID;

            [SerializeField]
            public int ClanID;

            [SerializeField]
            public string Alias;

            [SerializeField]
            public int LevelID;

            [SerializeField]
            public int BadgeID;

            [SerializeField]
            public int AvatarID;

            [SerializeField]
            public string Tag;

            [SerializeField]
            public int TagSymbol;

            [SerializeField]
            public int TagColor1;

            [SerializeField]
            public int TagColor2;
        }

        /// <summary>
        /// When converted to ClanData, rank and MemberAmount are not copied.
        /// </summary>
        [System.Serializable]
        private class TestClanProfile
        {
            [SerializeField]
            public int rank;

            [SerializeField]
            public int Valor;

            [SerializeField]
            public int ClanID;

            [SerializeField]
            public string Name;

            [SerializeField]
            public int MemberAmount;

            [SerializeField]
            public string Tag;

            [SerializeField]
            public int TagSymbol;

            [SerializeField]
            public int TagColor1;

            [SerializeField]
            public int TagColor2;
        }

        [SerializeField]
        private int _localUserID;

        [SerializeField]
        private TestLeaderboardData _leaderboardData;

        /// <summary>
        /// A single slot rather than a list, so registering again overwrites the earlier handler.
        /// </summary>
        private LeaderboardReceivedHandler _seasonDataReceivedHandler;

        public int LocalUserID
        {
            get { return _localUserID; }
        }

        /// <summary>
        /// Recomputed on every read, so each caller gets new objects built from the current
        /// inspector values.
        /// </summary>
        public LeaderboardContextData CachedLeaderboardData
        {
            get { return ConvertLeaderboardData(); }
        }

        /// <summary>
        /// Plain auto-property; nothing in this class reads or sets it.
        /// </summary>
        public bool IsNewSeason { get; set;  }

        public void RegisterForLeaderboardUpdates(LeaderboardReceivedHandler OnSeasonDataReceived)
        {
            _seasonDataReceivedHandler = OnSeasonDataReceived;
        }

        public void UnRegisterForLeaderboardUpdates(LeaderboardReceivedHandler OnSeasonDataReceived)
        {
            // Clears the slot whatever handler is passed, even one that was never registered.
            _seasonDataReceivedHandler = null;
        }

        /// <summary>
        /// Does nothing when no handler is registered.
        /// </summary>
        public void UpdateLeaderboard()
        {
            if(_seasonDataReceivedHandler != null)
            {
                _seasonDataReceivedHandler(ConvertLeaderboardData());
            }
        }

        /// <summary>
        /// Each call builds new response objects and arrays through Select and ToArray, so Users,
        /// Clans and PreviousWinners must be non-null arrays.
        /// </summary>
        private LeaderboardContextData ConvertLeaderboardData()
        {
            LeaderboardContextData leaderboardContextData = new LeaderboardContextData()
            {
                SeasonData = new SeasonData()
                {
                    ID = _leaderboardData.SeasonData.ID,
                    Name = _leaderboardData.SeasonData.Name,
                    Snippet = _leaderboardData.SeasonData.Snippet,
                    Description = _leaderboardData.SeasonData.Description,
                    Asset = _leaderboardData.SeasonData.Asset,
                    StartDate = _leaderboardData.SeasonData.StartDate,
                    EndDate = _leaderboardData.SeasonData.EndDate,
                    MinValor = _leaderboardData.SeasonData.MinValor,
                    BadgeID = _leaderboardData.SeasonData.BadgeID,
                    Paragon = _leaderboardData.SeasonData.Paragon,
                    PreviousWinners = _leaderboardData.SeasonData.PreviousWinners.Select(s => new UserProfile()
                    {
                        rank = s.rank,
                        Valor = s.Valor,
                        UserID = s.UserID,
                        ClanID = s.ClanID,
                        Alias = s.Alias,
                        LevelID = s.LevelID,
                        BadgeID = s.BadgeID,
                        AvatarID = s.AvatarID,
                        Tag = s.Tag,
                        TagSymbol = s.TagSymbol,
                        TagColor1 = s.TagColor1,
                        TagColor2 = s.TagColor2,
                    }).ToArray()
                },
                Users = _leaderboardData.Users.Select(s => new ProfileData()
                {
                    Valor = s.Valor,
                    UserID = s.UserID,
                    Alias = s.Alias,
                    LevelID = s.LevelID,
                    BadgeID = s.BadgeID,
                    AvatarID = s.AvatarID
                }).ToArray(),
                Clans = _leaderboardData.Clans.Select(s => new ClanData()
                {
                    Valor = s.Valor,
                    ClanID = s.ClanID,
                    Name = s.Name,
                    tag = s.Tag,
                    TagSymbol = s.TagSymbol,
                    TagColor1 = s.TagColor1,
                    TagColor2 = s.TagColor2
                }).ToArray(),
                Friends = _leaderboardData.Users.Select(s => new ProfileData()
                {
                    Valor = s.Valor,
                    UserID = s.UserID,
                    ClanID = s.ClanID,
                    Alias = s.Alias,
                    LevelID = s.LevelID,
                    BadgeID = s.BadgeID,
                    AvatarID = s.AvatarID
                }).ToArray()
            };

            return leaderboardContextData;
        }
    }
}
