using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices {
	/// <summary>
	/// The web service endpoints for sending client requests.
	/// </summary>
	internal abstract class ClientEndpoints : SharedEndpoints {
		#region Account Endpoints
		/// <summary>
		/// The endpoints going towards the account lobby.
		/// </summary>
		public static class AccountEndpoints {
            /// <summary>
            /// The endpoint for accessing an account.
            /// </summary>
            public const string Access = "/account/access";

            /// <summary>
            /// The endpoint for logging a user into the server.
            /// </summary>
            public const string Login = "/account/login";
            /// <summary>
            /// The endpoint for logging a user out of the server.
            /// </summary>
            public const string Logout = "/account/logout";
            /// <summary>
            /// The endpoint for registering a user onto the server.
            /// </summary>
            public const string Register = "/account/register";
            /// <summary>
            /// The endpoint for verifying a user's login.
            /// </summary>
            public const string Verify = "/account/verify";
            /// <summary>
            /// The endpoint for switching a user's account.
            /// </summary>
            public const string Switch = "/account/switch";
            /// <summary>
            /// The endpoint for checking a user's platform connection.
            /// </summary>
            public const string CheckPlatform = "/account/check-platform";
        }
        #endregion

        #region Clan Endpoints
        /// <summary>
        /// The endpoints going towards the clan lobby.
        /// </summary>
        public static class ClanEndpoints {
            /// <summary>
            /// The search for a clan endpoint.
            /// </summary>
            public const string SearchClan = "/clan/search";
            /// <summary>
            /// The create clan endpoint.
            /// </summary>
            public const string CreateClan = "/clan/create";
            /// <summary>
            /// The edit clan endpoint.
            /// </summary>
            public const string EditClan = "/clan/edit";
            /// <summary>
            /// The edit clan's name endpoint.
            /// </summary>
            public const string EditClanName = "/clan/edit-name";
            /// <summary>
            /// The get suggested clans endpoint.
            /// </summary>
            public const string GetSuggestedClans = "/clan/get-suggested";
            /// <summary>
            /// The join clan endpoint.
            /// </summary>
            public const string JoinClan = "/clan/{0}/join";
            /// <summary>
            /// The leave clan endpoint.
            /// </summary>
            public const string LeaveClan = "/clan/leave";
            /// <summary>
            /// The get clan data endpoint.
            /// </summary>
            public const string GetClanData = "/clan/{0}/data";
            /// <summary>
            /// The clan invite accept endpoint.
            /// </summary>
            public const string AcceptClanInvite = "/clan/{0}/accept-invite";
            /// <summary>
            /// The clan invite deny endpoint.
            /// </summary>
            public const string DenyClanInvite = "/clan/{0}/deny-invite";
            /// <summary>
            /// The clan member accept endpoint.
            /// </summary>
            public const string AcceptClanMember = "/clan/members/{0}/accept";
            /// <summary>
            /// The clan member deny endpoint.
            /// </summary>
            public const string DenyClanMember = "/clan/members/{0}/deny";
            /// <summary>
            /// The clan member kick endpoint.
            /// </summary>
            public const string RemoveClanMember = "/clan/members/{0}/remove";
            /// <summary>
            /// The clan member invite endpoint.
            /// </summary>
            public const string InviteClanMember = "/clan/members/{0}/invite";
        }
        #endregion

        #region Friend Endpoints
        /// <summary>
        /// The endpoints going towards the friend service.
        /// </summary>
        public static class FriendEndpoints {
            /// <summary>
            /// The endpoint to request a friend.
            /// </summary>
            public const string AddFriend = "/friend/{0}/add";
            /// <summary>
            /// The endpoint to remove a friend.
            /// </summary>
            public const string RemoveFriend = "/friend/{0}/remove";
            /// <summary>
            /// The endpoint to accept a friend request.
            /// </summary>
            public const string AcceptFriend = "/friend/{0}/request/accept";
            /// <summary>
            /// The endpoint to decline a friend request.
            /// </summary>
            public const string DenyFriend = "/friend/{0}/request/deny";
            /// <summary>
            /// The endpoint to invite a friend to a match.
            /// </summary>
            public const string GameInvite = "/friend/game/invite";
            /// <summary>
            /// The endpoint to upload friends from a different platform.
            /// </summary>
            public const string UploadFriends = "/friend/upload";
        }
        #endregion

        #region Game Endpoints
        /// <summary>
        /// The endpoints going towards the game lobby.
        /// </summary>
        internal static class GameEndpoints {
            /// <summary>
            /// The endpoint for joining a game.
            /// </summary>
            internal const string Join = "/game/join";
            /// <summary>
            /// The endpoint for creating a new game.
            /// </summary>
            internal const string Create = "/game/create";
            /// <summary>
            /// The endpoint for searching for games.
            /// </summary>
            internal const string Search = "/game/search";
        }
        #endregion

        #region Store Endpoints
        /// <summary>
        /// The endpoints going towards the in-game store.
        /// </summary>
        internal static class StoreEndpoints {
            /// <summary>
            /// The initialize purchase endpoint.
            /// </summary>
            internal const string InitializePurchase = "/purchase/initialize";
            /// <summary>
            /// The verify purchase endpoint.
            /// </summary>
            internal const string VerifyPurchase = "/purchase/verify/";
        }
        #endregion

        #region User Endpoints
        /// <summary>
        /// The endpoints going towards the user lobby.
        /// </summary>
        public static class UserEndpoints {
            /// <summary>
            /// Gets the player's data from the database. The response is synced with the client.
            /// </summary>
            public const string Initialize = "/user/initialize";
            /// <summary>
            /// Gets the player's data from the database. The response is not synced with the client.
            /// </summary>
            public const string GetUserData = "/user/{0}/data";
            /// <summary>
            /// Sets the player's alias.
            /// </summary>
            public const string EditAlias = "/user/edit/alias";
            /// <summary>
            /// Sets the player's loadout.
            /// </summary>
            public const string EditLoadout = "/user/edit/loadout";
            /// <summary>
            /// Sets the player's perk.
            /// </summary>
            public const string EditPerk = "/user/edit/perk";
            /// <summary>
            /// Sets the player's avatar.
            /// </summary>
            public const string EditAvatar = "/user/edit/avatar";
            /// <summary>
            /// Sets the player's badge.
            /// </summary>
            public const string EditBadge = "/user/edit/badge";
            /// <summary>
            /// Unlocks the player's bounty.
            /// </summary>
            public const string UnlockBounty = "/user/bounty/unlock";
            /// <summary>
            /// Collects the player's bounty.
            /// </summary>
            public const string CollectBounty = "/user/bounty/collect";
            /// <summary>
            /// Collects the player's bounty with game currency.
            /// </summary>
            public const string CollectBountyWithCurrency = "/user/bounty/collect-with-currency";
            /// <summary>
            /// Skips the player's directive.
            /// </summary>
            public const string DirectiveSkip = "/user/directive/skip";
            /// <summary>
            /// Collects the player's directive.
            /// </summary>
            public const string DirectiveCollect = "/user/directive/collect";
            /// <summary>
            /// Refreshes the player's directives.
            /// </summary>
            public const string DirectiveRefresh = "/user/directive/refresh";
            /// <summary>
            /// Gets the current season's rankings.
            /// </summary>
            public const string CurrentSeason = "/leaderboard/current-season";
            /// <summary>
            /// Gets the player's challenges to mark as collected.
            /// </summary>
            public const string ChallengeCollect = "/user/challenge/collect";
            /// <summary>
            /// Gets the player's pending rewards.
            /// </summary>
            public const string PendingRewards = "/user/rewards";
            /// <summary>
            /// Gets the player's auth token for Pusher.
            /// </summary>
            public const string PusherAuth = "/user/pusher-auth";
            /// <summary>
            /// Searches for another user.
            /// </summary>
            public const string SearchUser = "/user/search";
			/// <summary>
			/// Purchases an item in the store with the game currency.
			/// </summary>
			public const string PurchaseWithGameCurrency = "/user/purchase/with-game-currency";
			/// <summary>
			/// Redeems the player's orders.
			/// </summary>
			public const string RedeemPurchase = "/user/purchase/redeem";
            /// <summary>
            /// Registers the user's notification token.
            /// </summary>
            public const string RegisterNotificationToken = "/user/register-notification-token";
            /// <summary>
            /// Collects a chroma promotion.
            /// </summary>
            public const string CollectChromaPromotion = "/user/chroma";
        }
        #endregion

        #region Weapon Endpoints
        /// <summary>
        /// The endpoints going towards the weapon lobby.
        /// </summary>
        public static class WeaponEndpoints {
            /// <summary>
            /// The crafting endpoint.
            /// </summary>
            public const string Crafting = "/user/weapons/{0}/craft";
            /// <summary>
            /// The recycling endpoint.
            /// </summary>
            public const string Recycle = "/user/weapons/{0}/recycle";
        }
        #endregion
    }
}
