using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating a user.
    /// </summary>
    [Serializable]
    public sealed class ProfileData {
        /// <summary>
        /// Initializes a new Profile Data.
        /// </summary>
        public ProfileData() { }

        /// <summary>
        /// The user's ID.
        /// </summary>
        [JsonProperty("user_id")]
        public int UserID { get; set; }
        /// <summary>
        /// The user's clan ID.
        /// </summary>
        [JsonProperty("clan_id")]
        public int ClanID { get; set; }
        /// <summary>
        /// The user's alias.
        /// </summary>
        [JsonProperty("alias")]
        public string Alias { get; set; }
        /// <summary>
        /// The user's level.
        /// </summary>
        [JsonProperty("level_id")]
        public int LevelID { get; set; }
        /// <summary>
        /// The user's XP.
        /// </summary>
        [JsonProperty("xp")]
        public int XP { get; set; }
        /// <summary>
        /// The user's valor.
        /// </summary>
        [JsonProperty("valor")]
        public int Valor { get; set; }
        /// <summary>
        /// The user's valor ranking status.
        /// </summary>
        [JsonProperty("valor_ranked")]
        public string ValorRanked { get; set; }
        /// <summary>
        /// The user's gold.
        /// </summary>
        [JsonProperty("gold")]
        public int Gold { get; set; }
        /// <summary>
        /// The user's paragon rank.
        /// </summary>
        [JsonProperty("paragon")]
        public int Paragon { get; set; }
        /// <summary>
        /// The user's badge.
        /// </summary>
        [JsonProperty("badge_id")]
        public int BadgeID { get; set; }
        /// <summary>
        /// The user's avatar.
        /// </summary>
        [JsonProperty("avatar_id")]
        public int AvatarID { get; set; }
        /// <summary>
        /// The user's equipped perk.
        /// </summary>
        [JsonProperty("perk_id")]
        public int PerkID { get; set; }
        /// <summary>
        /// The total number of games.
        /// </summary>
        [JsonProperty("total_games")]
        public int TotalGames { get; set; }
        /// <summary>
        /// The total time.
        /// </summary>
        [JsonProperty("total_time")]
        public long TotalTime { get; set; }
        /// <summary>
        /// The total score.
        /// </summary>
        [JsonProperty("total_score")]
        public int TotalScore { get; set; }
        /// <summary>
        /// The total number of wins.
        /// </summary>
        [JsonProperty("total_wins")]
        public int TotalWins { get; set; }
        /// <summary>
        /// The total number of losses.
        /// </summary>
        [JsonProperty("total_losses")]
        public int TotalLosses { get; set; }
        /// <summary>
        /// The total number of ties.
        /// </summary>
        [JsonProperty("total_ties")]
        public int TotalTies { get; set; }
        /// <summary>
        /// A string representing the total number of wins and losses, ordered by most recent.
        /// </summary>
        [JsonProperty("winloss_history")]
        public string WinLossHistory { get; set; }
        /// <summary>
        /// The total number of kills.
        /// </summary>
        [JsonProperty("total_kills")]
        public int TotalKills { get; set; }
        /// <summary>
        /// The total number of deaths.
        /// </summary>
        [JsonProperty("total_deaths")]
        public int TotalDeaths { get; set; }
        /// <summary>
        /// The total number of suicides.
        /// </summary>
        [JsonProperty("total_suicides")]
        public int TotalSuicides { get; set; }
        /// <summary>
        /// The total number of assists.
        /// </summary>
        [JsonProperty("total_assists")]
        public int TotalAssists { get; set; }
        /// <summary>
        /// The total number of medals.
        /// </summary>
        [JsonProperty("total_medals")]
        public int TotalMedals { get; set; }
        /// <summary>
        /// The highest single game score.
        /// </summary>
        [JsonProperty("best_score")]
        public int BestScore { get; set; }
        /// <summary>
        /// The highest single game kills.
        /// </summary>
        [JsonProperty("best_kills")]
        public int BestKills { get; set; }
        /// <summary>
        /// The highest single game deaths.
        /// </summary>
        [JsonProperty("best_deaths")]
        public int BestDeaths { get; set; }
        /// <summary>
        /// The highest single game suicides.
        /// </summary>
        [JsonProperty("best_suicides")]
        public int BestSuicides { get; set; }
        /// <summary>
        /// The highest single game assists.
        /// </summary>
        [JsonProperty("best_assists")]
        public int BestAssists { get; set; }
        /// <summary>
        /// The highest single game medals.
        /// </summary>
        [JsonProperty("best_medals")]
        public int BestMedals { get; set; }
        /// <summary>
        /// The highest single game killstreak.
        /// </summary>
        [JsonProperty("best_killstreak")]
        public int BestKillStreak { get; set; }
        /// <summary>
        /// The highest single game kill-death ratio.
        /// </summary>
        [JsonProperty("best_kdratio")]
        public float BestKDRatio { get; set; }
        /// <summary>
        /// The highest single game accuracy.
        /// </summary>
        [JsonProperty("best_accuracy")]
        public float BestAccuracy { get; set; }
        /// <summary>
        /// The average number of medals per game.
        /// </summary>
        [JsonProperty("avg_medals")]
        public float AverageMedals { get; set; }
        /// <summary>
        /// The total kill-death ratio. It's total kills divided by total deaths.
        /// </summary>
        [JsonIgnore]
        public float AverageKDRatio
        {
            get
            {
                var deaths = TotalDeaths;
                return ((float)TotalKills) / ((deaths == 0) ? 1 : deaths); 
            }
        }
        /// <summary>
        /// The average number of kills per game.
        /// </summary>
        [JsonProperty("avg_kills")]
        public float AverageKills { get; set; }
        /// <summary>
        /// The average kill streak per game.
        /// </summary>
        [JsonProperty("avg_killstreak")]
        public float AverageKillStreak { get; set; }
        /// <summary>
        /// The average accuracy per game.
        /// </summary>
        [JsonProperty("avg_accuracy")]
        public float AverageAccuracy { get; set; }
        /// <summary>
        /// The average score per game.
        /// </summary>
        [JsonProperty("avg_score")]
        public float AverageScore { get; set; }
        /// <summary>
        /// The average number of deaths per game.
        /// </summary>
        [JsonProperty("avg_deaths")]
        public float AverageDeaths { get; set; }
        /// <summary>
        /// The kill-death ratio for round 1.
        /// </summary>
        [JsonProperty("kd_round1")]
        public float KillDeathRound1 { get; set; }
        /// <summary>
        /// The kill-death ratio for round 2.
        /// </summary>
        [JsonProperty("kd_round2")]
        public float KillDeathRound2 { get; set; }
        /// <summary>
        /// The kill-death ratio for round 3.
        /// </summary>
        [JsonProperty("kd_round3")]
        public float KillDeathRound3 { get; set; }
        /// <summary>
        /// The kill-death ratio for round 4.
        /// </summary>
        [JsonProperty("kd_round4")]
        public float KillDeathRound4 { get; set; }
        /// <summary>
        /// The kill-death ratio for round 5.
        /// </summary>
        [JsonProperty("kd_round5")]
        public float KillDeathRound5 { get; set; }
        /// <summary>
        /// Whether the player needs to resubmit an alias.
        /// </summary>
        [JsonProperty("need_new_alias")]
        public bool NeedNewAlias { get; set; }
        /// <summary>
        /// The total number of unlocks from challenges.
        /// </summary>
        [JsonProperty("total_challenge_unlocks")]
        public int TotalChallengeUnlocks { get; set; }
        /// <summary>
        /// The total number of unlocks from medals.
        /// </summary>
        [JsonProperty("total_medal_unlocks")]
        public int TotalMedalsUnlocked { get; set; }
        /// <summary>
        /// The total number of unlocks from the armory.
        /// </summary>
        [JsonProperty("total_armory_unlocks")]
        public int TotalArmoryUnlocks { get; set; }
        /// <summary>
        /// The top-most weapon.
        /// </summary>
        [JsonProperty("top_weapon")]
        public int TopWeapon { get; set; }
        /// <summary>
        /// The total number of kills with the top-most weapon ID.
        /// </summary>
        [JsonProperty("top_weapon_kills")]
        public int TopWeaponKills { get; set; }
        /// <summary>
        /// The top-most medal.
        /// </summary>
        [JsonProperty("top_medal")]
        public int TopMedal { get; set; }
        /// <summary>
        /// Whether this user is an administrator.
        /// </summary>
        [JsonProperty("is_admin")]
        public bool IsAdmin { get; set; }
        [JsonProperty("region")]
        public string RegionString {
            set {
                Region = (Region)Enum.Parse(typeof(Region), value);
            }
        }
        /// <summary>
        /// The user's region.
        /// </summary>
        [JsonIgnore]
        public Region Region { get; set; }
        /// <summary>
        /// The date the user last logged into the server as an alias-holding user.
        /// </summary>
        [JsonProperty("date_last_login")]
        public long DataLastLogin { get; set; }
        /// <summary>
        /// The date the user's alias was last edited.
        /// </summary>
        [JsonProperty("date_last_alias_edit")]
        public long DateLastAliasEdit { get; set; }
        /// <summary>
        /// The date the user can skip a Directive from the kit.
        /// </summary>
        [JsonProperty("date_next_directive_skip")]
        public long DateNextDirectiveSkip { get; set; }
    }
}
