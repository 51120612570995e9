using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating a user.
    /// </summary>
    [Serializable]
    public sealed class UserData {
        /// <summary>
        /// Initializes a new User Data.
        /// </summary>
        public UserData() { }

        /// <summary>
        /// The user's profile data.
        /// </summary>
        [JsonProperty("profile")]
        public ProfileData Profile { get; set; }
        /// <summary>
        /// The user's clan data.
        /// </summary>
        [JsonProperty("clan")]
        public ClanWithMembersData ClanData { get; set; }
        /// <summary>
        /// The user's avatars.
        /// </summary>
        [JsonProperty("avatars")]
        public AvatarData[] Avatars { get; set; }
        /// <summary>
        /// The user's badges.
        /// </summary>
        [JsonProperty("badges")]
        public UserBadgeData[] Badges { get; set; }
        /// <summary>
        /// The user's challenges.
        /// </summary>
        [JsonProperty("challenges")]
        public UserChallengeData[] Challenges { get; set; }
        /// <summary>
        /// The user's directives.
        /// </summary>
        [JsonProperty("directives")]
        public AssignedDirectiveData[] Directives { get; set; }
        /// <summary>
        /// The user's loadouts.
        /// </summary>
        [JsonProperty("loadouts")]
        public LoadoutData[] Loadouts { get; set; }

        /// <summary>
        /// The user's medals.
        /// </summary>
        [JsonProperty("medals")]
        public UserMedalData[] Medals { get; set; }
        /// <summary>
        /// The user's perks.
        /// </summary>
        [JsonProperty("perks")]
        public PlayerPerkData[] Perks { get; set; }
        /// <summary>
        /// The user's weapons.
        /// </summary>
        [JsonProperty("weapons")]
        public PlayerWeaponData[] Weapons { get; set; }
        /// <summary>
        /// The user's weapon types.
        /// </summary>
        [JsonProperty("weapon_types")]
        public PlayerWeaponType[] WeaponTypes { get; set; }
        /// <summary>
        /// The user's bounty slots.
        /// </summary>
        [JsonProperty("bounty_slots")]
        public BountySlot[] BountySlots { get; set; }
        /// <summary>
        /// The user's friends.
        /// </summary>
        [JsonProperty("friends")]
        public ProfileData[] Friends { get; set; }
        /// <summary>
        /// The user's friends' presence.
        /// </summary>
        [JsonProperty("friend_presence")]
        public UserPresenceData[] FriendPresences { get; set; }
        /// <summary>
        /// Clans that relate to the user's friends.
        /// </summary>
        [JsonProperty("friends_clans")]
        public ClanData[] FriendClans { get; set; }
        /// <summary>
        /// Presence data relating to clan members.
        /// </summary>
        [JsonProperty("clan_member_presence")]
        public UserPresenceData[] ClanMemberPresences { get; set; }
        /// <summary>
        /// Inbox mail that may have been missed.
        /// </summary>
        [JsonProperty("inbox")]
        public InboxData[] Inbox { get; set; }
        /// <summary>
        /// Unredeemed order ID's.
        /// </summary>
        [JsonProperty("pending_redemptions")]
        public uint[] UnredeemedOrderIDs { get; set; }

	}
}
