/*
 * Holds one user from the backend's answer to the game server's user authentication, read by
 * Newtonsoft from snake_case keys; ServerAuthenticateUsersResponse.IndexOf finds an entry by
 * UserID.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;

namespace Source.Core.WebServices.Payloads.Server
{
    /// <summary>
    /// What the game server knows of a connected user: the profile, loadouts and directives
    /// the backend answers a user authentication with.
    /// </summary>
    public sealed class ServerUserData
    {
        /// <summary>
        /// Typed as an integer rather than a bool, unlike HasBounty.
        /// </summary>
        [JsonProperty("is_admin")]
        public int IsAdmin { get; set; }

        [JsonProperty("user_id")]
        public int UserID { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("level_id")]
        public int LevelID { get; set; }

        [JsonProperty("xp")]
        public int XP { get; set; }

        [JsonProperty("league_id")]
        public int LeagueID { get; set; }

        [JsonProperty("valor")]
        public int Valor { get; set; }

        [JsonProperty("badge_id")]
        public int BadgeID { get; set; }

        [JsonProperty("avatar_id")]
        public int AvatarID { get; set; }

        [JsonProperty("perk_id")]
        public int PerkID { get; set; }

        [JsonProperty("clan")]
        public ClanData Clan { get; set; }

        [JsonProperty("has_bounty")]
        public bool HasBounty { get; set; }

        [JsonProperty("bounty_rarity")]
        public int BountyRarity { get; set; }

        /// <summary>
        /// A 64-bit value; it is carried as read, with no conversion to a time type.
        /// </summary>
        [JsonProperty("bounty_time")]
        public long BountyTime { get; set; }

        /// <summary>
        /// Arrays and lists stay null when their key is missing from the answer, since no default
        /// is assigned.
        /// </summary>
        [JsonProperty("directive_ids")]
        public int[] DirectiveIDs { get; set; }

        /// <summary>
        /// Each entry pairs a loadout ID with its primary and secondary weapon IDs.
        /// </summary>
        [JsonProperty("loadout")]
        public List<UserLoadoutData> Loadout { get; set; }
    }
}
