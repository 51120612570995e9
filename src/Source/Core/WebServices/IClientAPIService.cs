/*
 * Declares the client's web API: connection, authentication, account, loadout, bounty, directive,
 * friend, clan, matchmaking and store requests. Almost every request returns void and delivers its
 * outcome to a ResponseHandler typed to that request's response, so callers continue in the
 * callback. The UserAuthenticated and UserDataReceived events notify listeners that did not issue
 * the request. Post is the general form for any endpoint, and PrepareResponse is the only method
 * that returns a value.
 */
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Payloads.User;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.WebServices.Responses.Game;
using Source.Core.WebServices.Responses.User;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Receives the authenticated user's ID as an int.
    /// </summary>
    public delegate void UserAuthenticatedHandler(int userID);
    
    /// <summary>
    /// Takes no arguments, so the received data is not passed to listeners.
    /// </summary>
    public delegate void UserDataReceivedHandler();

    public interface IClientAPIService
    {
        event UserAuthenticatedHandler UserAuthenticated;
        
        event UserDataReceivedHandler UserDataReceived;

        AuthPayload ClientAuthenicationPayload { get; }

        string PlatformURL { get; }

        /// <summary>
        /// Uses the base Response type, so only the common response fields reach the handler.
        /// </summary>
        void Connect(ResponseHandler<Response> onConnected);

        /// <summary>
        /// Playlist and region pick the server; the reply is the same JoinGameResponse that both
        /// JoinGame overloads deliver.
        /// </summary>
        void RequestGameServer(Playlist playlist, Region region, ResponseHandler<JoinGameResponse> onGameServerRequestCompleted);

        /// <summary>
        /// Game mode, map and player count are ints here, while CustomGameParameters holds them as
        /// bytes, so a value like 300 fits here but not there.
        /// </summary>
        void CreateCustomGame(Region region, int gameModeID, int mapID, int maxPlayerCount,
            bool isPrivate, bool allowSpectators, ResponseHandler<CreateGameResponse> onPostComplete);

        /// <summary>
        /// Joins by room code string; the overload below joins by numeric room ID.
        /// </summary>
        void JoinGame(string roomCode, ResponseHandler<JoinGameResponse> onPostComplete);

        void JoinGame(int roomID, ResponseHandler<JoinGameResponse> onPostComplete);

        void SearchGame(Region region, ResponseHandler<SearchGameResponse> onPostComplete);
        
        /// <summary>
        /// Signs in with device and midator credentials; AuthenticateOffline takes only a user ID
        /// yet answers with the same AccountAccessResponse type.
        /// </summary>
        void Authenticate(string deviceID, string midatorID, string midatorToken, ResponseHandler<AccountAccessResponse> onAuthenticated);

        void AuthenticateOffline(int userID, ResponseHandler<AccountAccessResponse> onAuthenticated);

        void Initialize(ResponseHandler<GetUserDataResponse> onInitialized);
        
        /// <summary>
        /// CheckPlatform and Switch take the same device, platform ID and platform type arguments
        /// and differ only in response type.
        /// </summary>
        void CheckPlatform(string deviceID, string platformID, string platformType,
            ResponseHandler<Payloads.Authentication.AccountCheckPlatformResponse> onPlatformChecked);

        void Switch(string deviceID, string platformID, string platformType,
            ResponseHandler<Payloads.Authentication.AccountSwitchResponse> onSwitched);

        /// <summary>
        /// LogIn, Register, Verify and LogOut all key on deviceID plus midatorID; Verify adds the
        /// code and a rememberMe flag.
        /// </summary>
        void LogIn(string deviceID, string midatorID, ResponseHandler<Payloads.Authentication.AccountLoginResponse> onLoggedIn);

        void Register(string deviceID, string midatorID, bool registerNewsletter,
            ResponseHandler<Payloads.Authentication.AccountRegisterResponse> onRegistered);

        void Verify(string deviceID, string midatorID, string midatorCode, bool rememberMe,
            ResponseHandler<Payloads.Authentication.AccountVerifyResponse> onVerified);

        void LogOut(string deviceID, string midatorID, ResponseHandler<Payloads.Authentication.AccountLogoutResponse> onLoggedOut);

        /// <summary>
        /// Sets both slots of loadout id in one request.
        /// </summary>
        void EditLoadout(int id, int primaryID, int secondaryID, ResponseHandler<EditLoadoutResponse> onLoadoutEdited);

        void EditPerk(int perkID, ResponseHandler<EditPerkResponse> onPostComplete);

        void EditAvatar(int avatarID, ResponseHandler<EditAvatarResponse> onPostComplete);

        void EditBadge(int badgeID, ResponseHandler<EditBadgeResponse> onEditBadge);

        void EditAlias(string alias, ResponseHandler<UserEditAliasResponse> onEditAlias);

        /// <summary>
        /// Unlocking and both collect requests share UnlockBountyResponse and take only the slot
        /// ID.
        /// </summary>
        void UnlockBounty(int slotID, ResponseHandler<UnlockBountyResponse> onUnlockBountyComplete);

        void CollectBounty(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyComplete);

        void CollectBountyWithCurrency(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyWithCurrencyComplete);

        void CollectChallenge(int challengeID, ResponseHandler<CollectChallengeResponse> onCollectChallenge);

        void GetCurrentSeason(ResponseHandler<CurrentSeasonResponse> onCurrentSeasonReceived);

        /// <summary>
        /// All three directive requests reply with DirectiveResponse; RefreshDirectives takes no
        /// ID.
        /// </summary>
        void CollectDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse);

        void SkipDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse);

        void RefreshDirectives(ResponseHandler<DirectiveResponse> onResponse);

        void PusherAuth(PusherAuthData pusherAuth, ResponseHandler<PusherAuthResponse> onPusherAuthReceived);

        void GetPendingRewards(ResponseHandler<PendingRewardsResponse> onResponse);

        void GetUserData(int userID, ResponseHandler<UserDataResponse> onResponse);

        void AddFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse);
        
        void RemoveFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse);

        void AcceptFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse);

        /// <summary>
        /// Takes ulong platform IDs and a platform type, unlike the int user IDs of the other
        /// friend requests.
        /// </summary>
        void UploadFriends(ulong[] friends, string platformType, ResponseHandler<RequestFriendResponse> onResponse);

        /// <summary>
        /// T must derive from Payloads.Payload and F from Response, so any endpoint can be called
        /// with a typed payload and a typed reply.
        /// </summary>
        void Post<T, F>(string endpoint, T payload, ResponseHandler<F> responseHandler)
            where T : Payloads.Payload where F : Response;

        void DenyFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse);

        void GameInvite(int userID, int roomID, ResponseHandler<Response> onResponse);

        /// <summary>
        /// Sends one room invite to several users in a single request.
        /// </summary>
        void GameInvite(int[] userIDs, int roomID, ResponseHandler<Response> onResponse);

        void SearchUser(string alias, ResponseHandler<SearchUserResponse> onResponse);

        T PrepareResponse<T>(T response, int statusCode) where T : Response;

        /// <summary>
        /// StoreBundleItemType selects which in-game currency pays for the bundle.
        /// </summary>
        void PurchaseWithGameCurrency(SBM.WebServices.Data.StoreBundleItemType currencyType, int bundleID, ResponseHandler<PurchaseWithGameCurrencyResponse> callback);
        
        /// <summary>
        /// This overload carries a steamID and language and replies with a base Response; the next
        /// takes only retailer and bundle and replies with InitializePurchaseResponse.
        /// </summary>
        void InitializePurchase(string retailer, int bundleID, ulong steamID, string language, ResponseHandler<Response> callback);

        void InitializePurchase(string retailer, int bundleID, ResponseHandler<Responses.Store.InitializePurchaseResponse> callback);

        /// <summary>
        /// Receipt-based verification; the overload below uses an authorization flag, steamID and
        /// bundle instead, and both take orderID as ulong.
        /// </summary>
        void VerifyPurchase(string retailer, string receipt, ulong orderID, string transactionID, ResponseHandler<Responses.Store.VerifyPurchaseResponse> callback);

        void VerifyPurchase(string retailer, bool isAuthorized, ulong steamID, int bundleID, ulong orderID,
            ResponseHandler<Responses.Store.VerifyPurchaseResponse> callback);

        /// <summary>
        /// Takes the same orderID and transactionID pair as the receipt form of VerifyPurchase.
        /// </summary>
        void RedeemPurchase(ulong orderID, string transactionID, ResponseHandler<RedeemPurchaseResponse> callback);

        void SearchClan(string searchQuery, ResponseHandler<Responses.Clan.SearchClanResponse> onSearched);

        void CreateClan(ClanData clan, ResponseHandler<Responses.Clan.CreateClanResponse> onResponse);

        void EditClan(ClanData clan, ResponseHandler<Responses.Clan.EditClanResponse> onResponse);

        void EditClanName(int clanID, string clanName, ResponseHandler<Responses.Clan.EditClanNameResponse> onResponse);

        void GetSuggestedClans(ResponseHandler<Responses.Clan.SearchClanResponse> onResponse);

        /// <summary>
        /// Clan membership requests reply with a base Response, so only the common fields come
        /// back.
        /// </summary>
        void JoinClan(int clanID, ResponseHandler<Response> onResponse);

        void LeaveClan(ResponseHandler<Response> onResponse);

        void GetClanData(int clanID, ResponseHandler<Responses.Clan.GetClanDataResponse> onResponse);

        void AcceptClanInvite(int clanID, ResponseHandler<Response> onResponse);

        void DenyClanInvite(int clanID, ResponseHandler<Response> onResponse);

        void AcceptClanMember(int userID, ResponseHandler<Response> onResponse);

        void DenyClanMember(int userID, ResponseHandler<Response> onResponse);

        void RemoveClanMember(int userID, ResponseHandler<Response> onResponse);

        void InviteClanMember(int userID, ResponseHandler<Response> onResponse);

        /// <summary>
        /// The one request with no callback, so callers receive no result.
        /// </summary>
        void RegisterNotificationToken(string playerID);

        void CollectChromaPromotion(ResponseHandler<CollectChromaResponse> onResponse);
    }
}
