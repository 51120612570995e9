/*
 * Wraps a lower-level API service to give the game's client one method per server operation:
 * account access and login, profile edits, bounties, matchmaking, friends, clans and store
 * purchases. Most methods build a payload carrying the stored auth token, post it to a fixed or
 * ID-formatted endpoint with a 10-second timeout, and pass the typed response to the caller's
 * handler. Authenticate (or AuthenticateOffline) must run first, because the AuthPayload it stores
 * is attached to every later request. Some operations route the response through a private handler
 * first, which updates the shared player cache or server time before the caller's callback runs.
 * When a coroutine runner is supplied, the API service's POSTs are redirected into a Unity
 * coroutine that performs them with UnityWebRequest.
 */
using System;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using SBM.DependencyInjection;
using SBM.Logging;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Payloads.User;
using Source.Core.WebServices.Payloads.Friend;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.WebServices.Responses.User;
using Source.Core.WebServices.Responses.Clan;
using UnityEngine.Scripting;
using Source.Core.WebServices.Responses.Game;
using System.Net.Security;
using Source.Core.WebServices.Payloads.Game;
using Source.Core.WebServices.Payloads.Clan;
using Source.Core.WebServices.Payloads.Store;
using UnityEngine;
using UnityEngine.Networking;

namespace Source.Core.WebServices
{
	/// <summary>
	/// Preserve keeps Unity's code stripping from removing this class, whose construction may
	/// happen only by reflection through dependency injection.
	/// </summary>
	[Preserve]
	public sealed class ClientAPIService: IClientAPIService, IDisposable
	{
		/// <summary>
		/// Timeout in seconds. Request methods pass it as milliseconds (10 * 1000 = 10000), and
		/// InternalPost divides that back to 10 seconds. The SSL check uses the same number as
		/// minutes.
		/// </summary>
		private const int WebRequestTimeout = 10;

		/// <summary>
		/// The LoadoutData object sent by the latest EditLoadout call. OnLoadoutEdited writes the
		/// server's values back into it before storing it in the cache.
		/// </summary>
		private LoadoutData _loadout;
		/// <summary>
		/// Each of these fields holds one pending caller callback for its operation. If a second
		/// request of the same kind is made before the first response arrives, the newer callback
		/// overwrites the older one, and both responses reach the newer one.
		/// </summary>
		private ResponseHandler<EditLoadoutResponse> _loadoutCallback;
		private ResponseHandler<EditPerkResponse> _perkCallback;
		private ResponseHandler<EditAvatarResponse> _avatarCallback;
		private ResponseHandler<UnlockBountyResponse> _unlockBountyCallback;
		private ResponseHandler<PendingRewardsResponse> _pendingRewardsCallback;
		private ResponseHandler<EditClanNameResponse> _editClanNameCallback;
		private ResponseHandler<CreateClanResponse> _createClanCallback;
		private ResponseHandler<CollectChromaResponse> _collectChromaCallback;

		/// <summary>
		/// Raised after a 200 account-access response, and by AuthenticateOffline, with the user ID
		/// or -1 when no auth payload is held.
		/// </summary>
		public event UserAuthenticatedHandler UserAuthenticated;
		public event UserDataReceivedHandler UserDataReceived;

		/// <summary>
		/// Returns the token obtained by authentication. It is null until Authenticate succeeds or
		/// AuthenticateOffline runs.
		/// </summary>
		public AuthPayload ClientAuthenicationPayload { get { return _authenticationPayload; } }
		/// <summary>
		/// Asked of the underlying API service on every read; nothing is cached here.
		/// </summary>
		public string CDNLocation { get { return _apiService.GetCDNLocation(); } }
		public string PlatformURL { get { return _settings.APIURL; } }

		private IPlayerCache _playerCache;

		/// <summary>
		/// Receives the server's current time from each successful account-access response.
		/// </summary>
		private readonly ServerTime _serverTime;

		//Request handlers
		private ResponseHandler<AccountAccessResponse> _authenticateHandler;
		/// <summary>
		/// Caller callback for Initialize. It is invoked once by OnInitializeReceived and then
		/// cleared.
		/// </summary>
		private ResponseHandler<Source.Core.WebServices.Responses.User.GetUserDataResponse> _initializeHandler;
		/// <summary>
		/// A payload instance supplied by injection and reused: Authenticate overwrites its Data
		/// fields on each call instead of building a new payload.
		/// </summary>
		private AccountAccessPayload _accountAccessPayload;
		
		private ISBMLog _logHandler;
		private APISettings _settings;
		private IAPIService _apiService;

		/// <summary>
		/// Set by OnAuthenticationReceived or AuthenticateOffline and attached as Auth to nearly
		/// every outgoing payload.
		/// </summary>
		private AuthPayload _authenticationPayload;
		private ICoroutine _coroutine;

		/// <summary>
		/// Fired before each game-creation, join and search request. The failed signal fires when
		/// such a response reports no success.
		/// </summary>
		private RequestingGameSignal _requestingGameSignal;
		private RequestingGameFailedSignal _requestingGameFailedSignal;

		/// <summary>
		/// Stores the injected dependencies. The POST redirect is registered only when a coroutine
		/// runner exists, because OnPostRedirected needs one to run InternalPost.
		/// </summary>
		public ClientAPIService(ISBMLog logHandler, APISettings settings, AccountAccessPayload accountAccessPayload, IPlayerCache playerCache, ServerTime serverTime, IAPIService apiService, ICoroutine coroutine,
			RequestingGameSignal requestingGameSignal, RequestingGameFailedSignal requestingGameFailedSignal)
		{

			_logHandler = logHandler;
			_playerCache = playerCache;
			_serverTime = serverTime;
			_accountAccessPayload = accountAccessPayload;
			_settings = settings;
			_apiService = apiService;
			_coroutine = coroutine;
			_requestingGameSignal = requestingGameSignal;
			_requestingGameFailedSignal = requestingGameFailedSignal;

			// With no coroutine runner, the API service keeps its own POST path and InternalPost
			// is never used.
			if(_coroutine != null)
			{
				_apiService.RedirectPost(OnPostRedirected);
			}
		}
		
		/// <summary>
		/// Nulls references so they can be collected. Callers must not use the instance after
		/// Dispose, since every request method goes through _apiService, which is now null.
		/// </summary>
		public void Dispose()
		{	
			_logHandler = null;
			_playerCache = null;
			_accountAccessPayload =null	;
			_settings =null;
			_apiService =null;
			_coroutine =null;
			_loadout =null;
			_loadoutCallback=null;	
			_perkCallback =null;	
			_avatarCallback =null;
			_unlockBountyCallback =null;
		}

		/// <summary>
		/// Callback handed to the API service. It turns each redirected POST into a coroutine so
		/// the request advances across frames without blocking.
		/// </summary>
		private void OnPostRedirected(string fullURL, string payload, GeneralResponseHandler onResponse, int timeoutMS)
		{
			_coroutine.StartCoroutine(InternalPost(fullURL, payload, onResponse, timeoutMS));
		}

		/// <summary>
		/// Performs one JSON POST and always ends by invoking onResponse exactly once with a body
		/// and a status code. Network failures are reported as status 503 with a synthesized body
		/// instead of throwing.
		/// </summary>
		private static IEnumerator InternalPost(string url, string payload, GeneralResponseHandler onResponse, int timeoutMS)
		{
			// UnityWebRequest.Post would form-encode the string, so the upload handler and content
			// type are replaced below to send the payload as raw JSON.
			var request = UnityWebRequest.Post(url, payload);
			
			var jsonToSend = System.Text.Encoding.UTF8.GetBytes(payload);
			
			// The raw UTF-8 bytes of the payload become the request body unchanged.
			request.uploadHandler = new UploadHandlerRaw( jsonToSend );
			request.downloadHandler = new DownloadHandlerBuffer();
			request.SetRequestHeader("Content-Type", "application/json");
			// Unity's timeout is in whole seconds, so milliseconds are integer-divided: 10000
			// becomes 10, 60000 becomes 60, and 1500 would become 1.
			request.timeout = timeoutMS/1000;

			var op = request.SendWebRequest();
			// Yields one frame at a time until the request completes or times out.
			while(!op.isDone)
			{
				yield return null;
			}

			var responseText = string.Empty;

			// HTTP error codes such as 404 or 500 are not treated specially. Their code and body
			// are passed through as received.
			int statusCode = (int)request.responseCode; 

			if (request.isNetworkError)
			{
				// The reported status becomes 503 no matter what responseCode held.
				statusCode = 503;
				responseText = "{\r\n\t\t\t\t\t\t'success': false,\r\n\t\t\t\t\t\t'error': {\r\n\t\t\t\t\t\t\t'code': 500,\r\n\t\t\t\t\t\t\t'message': '"+request.error+"'\r\n\t\t\t\t\t\t}\r\n\t\t\t\t\t}";
			}
			else
			{
				responseText = request.downloadHandler.text;
			}

			// The response is handed back to the API service, which parses and routes it to the
			// typed handler.
			onResponse.Invoke(responseText, statusCode);
		}

		/// <summary>
		/// Delegates to the API service. RequestGameServer uses it with a null response and status
		/// -1 to build a failure result.
		/// </summary>
		public T PrepareResponse<T>(T response, int statusCode) 
			where T : Responses.Response
		{
			return _apiService.PrepareResponse<T>(response, statusCode);
		}

		public void Connect(ResponseHandler<Responses.Response> onConnected)
		{
			_apiService.Connect(onConnected);
		}

		/// <summary>
		/// Fills the shared AccountAccessPayload with device, game version and the midator
		/// credentials, then posts to account access. If the payload, its Data or the settings are
		/// null, nothing is posted and onAuthenticated is never called.
		/// </summary>
		public void Authenticate(string deviceID, string midatorID, string midatorToken, ResponseHandler<AccountAccessResponse> onAuthenticated)
		{
			if(_accountAccessPayload != null && _accountAccessPayload.Data != null)
			{
				if (_settings != null)
				{
					var payloadData = _accountAccessPayload.Data;
					payloadData.GameVersion = _settings.GameVersion;
					payloadData.DeviceID = deviceID;
					payloadData.MidatorID = midatorID;
					payloadData.MidatorToken = midatorToken;
					if (_settings != null)
					{
						payloadData.DeviceType = _settings.AuthenticationType;
					}

					// Stored so OnAuthenticationReceived can call it after first recording the
					// token, server time and notification channel.
					_authenticateHandler = onAuthenticated;
					// The response goes to OnAuthenticationReceived rather than straight to the
					// caller, so shared state is updated before the caller sees it.
					_apiService.Post<AccountAccessPayload, AccountAccessResponse>("/account/access", _accountAccessPayload, OnAuthenticationReceived, WebRequestTimeout * 1000);
				}
			}
		}

		/// <summary>
		/// Creates a local session without contacting the server: the token is the literal
		/// "offline", which Initialize checks to skip its request. The caller gets a synthesized
		/// success response with status 200.
		/// </summary>
		public void AuthenticateOffline(int userID, ResponseHandler<AccountAccessResponse> onAuthenticated)
		{
			_logHandler.Log($"Offline Account/Access");

			_authenticationPayload = new AuthPayload();
			_authenticationPayload.UserID = userID;
			// Initialize compares against this exact string, so the two methods must keep the same
			// value.
			_authenticationPayload.UserToken = "offline";

			_playerCache.UserToken = _authenticationPayload.UserToken;

			// The event fires before the caller's callback, matching the order used by the online
			// path.
			UserAuthenticated?.Invoke(_authenticationPayload != null ? _authenticationPayload.UserID : -1);

			var response = new AccountAccessResponse()
			{
				Data = new AccountAccessData()
				{
					Auth = new AuthPayload
					{
						UserID = _authenticationPayload.UserID,
						UserToken = _authenticationPayload.UserToken
					}
				}
			};
			// Marks the synthesized response as a 200 success so callers handle it the same way as
			// a real server reply.
			response.Initialize(true, 200);
			response.APISuccess =true;
			onAuthenticated?.Invoke(response);
		}

		/// <summary>
		/// Loads the player's data into the cache and then reports to the caller through
		/// OnInitializeReceived. It relies on an earlier Authenticate or AuthenticateOffline;
		/// otherwise the payload's AuthPayload is null.
		/// </summary>
		public void Initialize(ResponseHandler<GetUserDataResponse> onInitialized)
		{
			UserDataPayload payload = new UserDataPayload();
			payload.AuthPayload = _authenticationPayload;
			_initializeHandler = onInitialized;
			if (_authenticationPayload != null && _authenticationPayload.UserToken == "offline")
			{
				// Offline (AuthenticateOffline): the player is the one the cache holds, with no request
				var response = new Responses.User.GetUserDataResponse() { Data = _playerCache.UserData };
				response.Initialize(true, 200);
				response.APISuccess = true;
				OnInitializeReceived(response);
				return;
			}

			// The online path. The reply is routed through OnInitializeReceived, which stores
			// UserData in the cache before invoking the caller.
			_apiService.Post<UserDataPayload, GetUserDataResponse>("/user/initialize", payload, OnInitializeReceived, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Sends device and platform identity for checking. The device type always comes from
		/// settings, so settings must be non-null here and in the account methods below.
		/// </summary>
		public void CheckPlatform(string deviceID, string platformID, string platformType, ResponseHandler<AccountCheckPlatformResponse> onPlatformChecked)
		{
			AccountCheckPlatformPayload payload = new AccountCheckPlatformPayload();
			payload.Data = new AccountCheckPlatformPayloadData();
			payload.Data.DeviceID = deviceID;
			payload.Data.DeviceType = _settings.AuthenticationType;
			payload.Data.PlatformID = platformID;
			payload.Data.PlatformType = platformType;
			_apiService.Post<AccountCheckPlatformPayload, AccountCheckPlatformResponse>("/account/check-platform", payload, onPlatformChecked, WebRequestTimeout*1000);
		}

		public void Switch(string deviceID, string platformID, string platformType, ResponseHandler<AccountSwitchResponse> onSwitched)
		{
			AccountSwitchPayload payload = new AccountSwitchPayload();
			payload.Data = new AccountSwitchPayloadData();
			payload.Data.DeviceID = deviceID;
			payload.Data.DeviceType = _settings.AuthenticationType;
			payload.Data.PlatformID = platformID;
			payload.Data.PlatformType = platformType;
			_apiService.Post<AccountSwitchPayload, AccountSwitchResponse>("/account/switch", payload, onSwitched, WebRequestTimeout*1000);
		}

		/// <summary>
		/// Like the other account calls, this passes the caller's handler straight to the API
		/// service. No shared state here changes on the response.
		/// </summary>
		public void LogIn(string deviceID, string midatorID, ResponseHandler<AccountLoginResponse> onLoggedIn)
		{
			AccountLoginPayload payload = new AccountLoginPayload();
			payload.Data = new AccountLoginPayloadData();
			payload.Data.DeviceID = deviceID;
			payload.Data.DeviceType = _settings.AuthenticationType;
			payload.Data.MidatorID = midatorID;
			_apiService.Post<AccountLoginPayload, AccountLoginResponse>("/account/login", payload, onLoggedIn, WebRequestTimeout*1000);
		}

		public void Register(string deviceID, string midatorID, bool registerNewsletter, ResponseHandler<AccountRegisterResponse> onRegistered)
		{
			AccountRegisterPayload payload = new AccountRegisterPayload();
			payload.Data = new AccountRegisterPayloadData();
			payload.Data.DeviceID = deviceID;
			payload.Data.DeviceType = _settings.AuthenticationType;
			payload.Data.MidatorID = midatorID;
			payload.Data.RegisterNewsletter = registerNewsletter;
			
			_apiService.Post<AccountRegisterPayload, AccountRegisterResponse>("/account/register", payload, onRegistered, WebRequestTimeout*1000 );
		}

		public void Verify(string deviceID, string midatorID, string midatorCode, bool rememberMe, ResponseHandler<AccountVerifyResponse> onVerified)
		{
			AccountVerifyPayload payload = new AccountVerifyPayload();
			payload.Data = new AccountVerifyPayloadData();
			payload.Data.DeviceID = deviceID;
			payload.Data.DeviceType = _settings.AuthenticationType;
			payload.Data.MidatorID = midatorID;
			payload.Data.MidatorCode = midatorCode;
			payload.Data.RememberMe = rememberMe;

			_apiService.Post<AccountVerifyPayload, AccountVerifyResponse>("/account/verify", payload, onVerified, WebRequestTimeout*1000);
		}

		public void LogOut(string deviceID, string midatorID, ResponseHandler<AccountLogoutResponse> onLoggedOut)
		{
			AccountLogoutPayload payload = new AccountLogoutPayload();
			payload.Data = new AccountLogoutPayloadData();
			payload.Data.DeviceID = deviceID;
			payload.Data.DeviceType = _settings.AuthenticationType;
			payload.Data.MidatorID = midatorID;
			_apiService.Post<AccountLogoutPayload, AccountLogoutResponse>("/account/logout", payload, onLoggedOut, WebRequestTimeout*1000);
		}

		/// <summary>
		/// Posts a loadout change and keeps the sent LoadoutData so OnLoadoutEdited can overwrite
		/// it with the server's IDs and store it in the player cache.
		/// </summary>
		public void EditLoadout(int id, int primaryID, int secondaryID, ResponseHandler<EditLoadoutResponse> onLoadoutEdited)
		{
			var payload = new EditLoadoutPayload();
			payload.Data = new LoadoutData();
			payload.Data.ID = id;
			payload.Data.PrimaryID = primaryID;
			payload.Data.SecondaryID = secondaryID;
			payload.Auth = _authenticationPayload;

			// The payload's Data object itself is kept, so the instance that was sent is the one
			// later passed to SetLoadout.
			_loadout = payload.Data;
			_loadoutCallback = onLoadoutEdited;

			_apiService.Post<EditLoadoutPayload, EditLoadoutResponse>("/user/edit/loadout", payload, OnLoadoutEdited, WebRequestTimeout*1000);
		}

		/// <summary>
		/// The reply goes through OnPerkEdited, which copies the returned perk ID into the cached
		/// profile before calling back.
		/// </summary>
		public void EditPerk(int perkID, ResponseHandler<EditPerkResponse> onPostComplete)
		{
			var payload = new EditPerkPayload();
			payload.Data = new EditPerkData();
			payload.Data.PerkID = perkID;
			payload.Auth = _authenticationPayload;

			_perkCallback = onPostComplete;

			_apiService.Post<EditPerkPayload, EditPerkResponse>("/user/edit/perk", payload, OnPerkEdited, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// The reply goes through OnAvatarEdited, which updates the cached profile's avatar ID
		/// before calling back.
		/// </summary>
		public void EditAvatar(int avatarID, ResponseHandler<EditAvatarResponse> onPostComplete)
		{
			
			var payload = new EditAvatarPayload();
			payload.Data = new EditAvatarData();
			payload.Data.AvatarID = avatarID;
			payload.Auth = _authenticationPayload;

			_avatarCallback = onPostComplete;

			_apiService.Post<EditAvatarPayload, EditAvatarResponse>("/user/edit/avatar", payload, OnAvatarEdited, WebRequestTimeout*1000);
		}

		/// <summary>
		/// Badge and alias edits pass the caller's handler directly, so the player cache is not
		/// changed by these responses here.
		/// </summary>
		public void EditBadge(int badgeID, ResponseHandler<EditBadgeResponse> onEditBadge )
		{
			var payload = new EditBadgePayload();
			payload.Data = new BadgeData();
			payload.Data.BadgeID = badgeID;
			payload.Auth = _authenticationPayload;

			_apiService.Post<EditBadgePayload, EditBadgeResponse>("/user/edit/badge", payload, onEditBadge, WebRequestTimeout * 1000);
		}

		public void EditAlias(string alias, ResponseHandler<UserEditAliasResponse> onEditAlias)
		{
			var payload = new EditAliasPayload();
			payload.Data = new EditData();
			payload.Data.Alias = alias;
			payload.Auth = _authenticationPayload;

			_apiService.Post<EditAliasPayload, UserEditAliasResponse>("/user/edit/alias", payload, onEditAlias, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// UnlockBounty, CollectBounty and CollectBountyWithCurrency share one callback slot and
		/// OnBountyUnlocked, which applies inventory updates from the reply.
		/// </summary>
		public void UnlockBounty(int slotID, ResponseHandler<UnlockBountyResponse> onUnlockBountyComplete)
		{
			var payload = new UnlockBountyPayload();
			payload.Data = new BountyData();
			payload.Data.SlotID = slotID;
			payload.Auth = _authenticationPayload;

			_unlockBountyCallback = onUnlockBountyComplete;

			_apiService.Post<UnlockBountyPayload, UnlockBountyResponse>("/user/bounty/unlock", payload, OnBountyUnlocked, WebRequestTimeout*1000);
		}

		/// <summary>
		/// Same payload type and handler as UnlockBounty; only the endpoint differs.
		/// </summary>
		public void CollectBounty(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyComplete)
		{
			var payload = new UnlockBountyPayload();
			payload.Data = new BountyData();
			payload.Data.SlotID = slotID;
			payload.Auth = _authenticationPayload;

			_unlockBountyCallback = onCollectBountyComplete;

			_apiService.Post<UnlockBountyPayload, UnlockBountyResponse>("/user/bounty/collect", payload, OnBountyUnlocked, WebRequestTimeout*1000);
		}

		/// <summary>
		/// The value passed as playerID is sent as the notification token. The empty lambda
		/// discards the response, so failures are not reported to the caller.
		/// </summary>
		public void RegisterNotificationToken(string playerID)
		{
			var payload = new RegisterNotificationPayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new RegisterNotificationData();
			payload.Data.NotificationToken = playerID;

			_apiService.Post<RegisterNotificationPayload, Source.Core.WebServices.Responses.Response>("/user/register-notification-token", payload, response => { }, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Requests a server for a playlist in a region and fires the requesting signal first. When
		/// the response reports no success the failed signal fires, and the caller's handler runs
		/// in both cases.
		/// </summary>
		public void RequestGameServer(Playlist playlist, Region region, ResponseHandler<JoinGameResponse> onGameServerRequestCompleted)
		{
			// A null playlist never reaches the server. The caller gets a failure response built
			// from null with status -1.
			if(playlist != null)
			{
				var payload = new JoinGameRegionPayload();
				payload.Auth = _authenticationPayload;
				payload.Data = new GameRegion();
				payload.Data.PlaylistID = playlist.ID;
				// The region is sent as its code string from GetCode, not as the enum value.
				payload.Data.Region = region.GetCode();

				if (_requestingGameSignal != null)
				{					
					_requestingGameSignal.Fire();
				}
				// Every game request here wraps the caller's handler the same way: signal failure
				// on an unsuccessful reply, then invoke the caller.
				_apiService.Post<JoinGameRegionPayload, JoinGameResponse>("/game/join", payload,
				                                                          (r) =>
				                                                          {
					                                                          if (!r.Success)
					                                                          {
						                                                          _requestingGameFailedSignal.Fire();
					                                                          }
					                                                          onGameServerRequestCompleted.Invoke(r);
				                                                          }
					, WebRequestTimeout * 1000);
			}
			else
			{
				_logHandler.LogError("Unable to request server due to invalid playlist!");
				// The null-conditional invoke allows a null handler on this path only. The success
				// path calls Invoke directly.
				onGameServerRequestCompleted?.Invoke(PrepareResponse<JoinGameResponse>(null, -1));
			}
			
		}

		/// <summary>
		/// Creates a custom game with the given mode, map and player settings. It uses the same
		/// requesting and failed signal pattern as RequestGameServer.
		/// </summary>
		public void CreateCustomGame(Region region, int gameModeID, int mapID, int maxPlayerCount, bool isPrivate, bool allowSpectators, ResponseHandler<CreateGameResponse> onPostComplete)
		{
			var payload = new CreateGamePayload();
			payload.PayloadData = new CreateGamePayload.Data()
			{
				Region = region.GetCode(),
				GameModeID = gameModeID,
				MapID = mapID,
				MaxPlayers = maxPlayerCount,
				IsPrivate = isPrivate,
				AllowSpectators = allowSpectators
			};
			payload.Auth = _authenticationPayload;

			if (_requestingGameSignal != null) {		
				_requestingGameSignal.Fire();
			}
			_apiService.Post<CreateGamePayload, CreateGameResponse>("/game/create", payload,
			                                                        (r) =>
			                                                        {
				                                                        if (!r.Success) {
					                                                        _requestingGameFailedSignal.Fire();
				                                                        }
				                                                        onPostComplete.Invoke(r);
			                                                        }
				, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Joins by room code. ForceJoin is always set to true in the payload.
		/// </summary>
		public void JoinGame(string roomCode, ResponseHandler<JoinGameResponse> onPostComplete)
		{
			var payload = new JoinGameRoomPayload();
			payload.Data = new GameRoom()
			{
				RoomCode = roomCode,
				ForceJoin = true
			};
			payload.Auth = _authenticationPayload;

			if (_requestingGameSignal != null) {				
				_requestingGameSignal.Fire();
			}
			_apiService.Post<JoinGameRoomPayload, JoinGameResponse>("/game/join", payload,
			                                                        (r) => {
			                                                            if (!r.Success) {
				                                                            _requestingGameFailedSignal.Fire();
			                                                            }
				                                                        onPostComplete.Invoke(r);
			                                                        }
				, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Joins by numeric room ID on the same /game/join endpoint as the room-code and playlist
		/// requests, each using a different payload type.
		/// </summary>
		public void JoinGame(int roomID, ResponseHandler<JoinGameResponse> onPostComplete)
		{
			var payload = new JoinGameRoomIDPayload();
			payload.Data = new GameRoomID()
			{
				RoomID = roomID
			};
			payload.Auth = _authenticationPayload;

			if (_requestingGameSignal != null)
			{				
				_requestingGameSignal.Fire();
			}
			_apiService.Post<JoinGameRoomIDPayload, JoinGameResponse>("/game/join", payload,
			                                                          (r) =>
			                                                          {
				                                                          if (!r.Success) {
					                                                          _requestingGameFailedSignal.Fire();
				                                                          }
				                                                          onPostComplete.Invoke(r);
			                                                          }
				, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Searches for games in a region with the same signal handling as the join requests.
		/// </summary>
		public void SearchGame(Region region, ResponseHandler<SearchGameResponse> onPostComplete)
		{
			var payload = new SearchGamePayload();
			payload.Data = new SearchGamePayload.DataPayload()
			{
				Region = region.GetCode()
			};
			payload.Auth = _authenticationPayload;

			if (_requestingGameSignal != null)
			{				
				_requestingGameSignal.Fire();
			}
			_apiService.Post<SearchGamePayload, SearchGameResponse>("/game/search", payload,
			                                                        (r) =>
			                                                        {
				                                                        if (!r.Success)
				                                                        {
					                                                        _requestingGameFailedSignal.Fire();
				                                                        }
				                                                        onPostComplete.Invoke(r);
			                                                        }, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// The payment currency is always the enum name string, e.g. "BanditCurrency", taken from
		/// ToString.
		/// </summary>
		public void CollectBountyWithCurrency(int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyWithCurrencyComplete)
		{
			var payload = new CollectBountyWithCurrencyPayload();
			payload.Data = new CollectBountyData();
			payload.Data.SlotID = slotID;
			payload.Data.Payment = new CollectBountyPaymentData();
			payload.Data.Payment.Currency = CurrencyType.BanditCurrency.ToString();
			payload.Auth = _authenticationPayload;

			_unlockBountyCallback = onCollectBountyWithCurrencyComplete;

			_apiService.Post<CollectBountyWithCurrencyPayload, UnlockBountyResponse>("/user/bounty/collect-with-currency", payload, OnBountyUnlocked, WebRequestTimeout*1000);
		}

		/// <summary>
		/// Challenge, season and directive calls pass the caller's handler straight through, so the
		/// player cache is not changed by them here.
		/// </summary>
		public void CollectChallenge(int challengeID, ResponseHandler<CollectChallengeResponse> onCollectChallenge)
		{
			var payload = new CollectChallengePayload();
			payload.Data = new CollectChallengeData();
			payload.Data.ID = challengeID;
			payload.Auth = _authenticationPayload;

			_apiService.Post<CollectChallengePayload, CollectChallengeResponse>("/user/challenge/collect", payload, onCollectChallenge, WebRequestTimeout * 1000);
		}

		public void GetCurrentSeason(ResponseHandler<CurrentSeasonResponse> onCurrentSeasonReceived)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;

			_apiService.Post<GenericAuthPayload, CurrentSeasonResponse>("/leaderboard/current-season", payload, onCurrentSeasonReceived, WebRequestTimeout * 1000);
		}
		
		public void CollectDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
		{
			var payload = new DirectivePayload();
			payload.Data = new DirectiveIDData();
			payload.Data.DirectiveID = directiveID;
			payload.Auth = _authenticationPayload;

			_apiService.Post<DirectivePayload, DirectiveResponse>("/user/directive/collect", payload, onResponse, WebRequestTimeout * 1000);
		}
		public void SkipDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
		{
			var payload = new DirectivePayload();
			payload.Data = new DirectiveIDData();
			payload.Data.DirectiveID = directiveID;
			payload.Auth = _authenticationPayload;

			_apiService.Post<DirectivePayload, DirectiveResponse>("/user/directive/skip", payload, onResponse, WebRequestTimeout * 1000);
		}
		public void RefreshDirectives(ResponseHandler<DirectiveResponse> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;

			_apiService.Post<GenericAuthPayload, DirectiveResponse>("/user/directive/refresh", payload, onResponse, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Routed through OnPendingRewards, which applies inventory updates from a successful reply
		/// before calling back.
		/// </summary>
		public void GetPendingRewards(ResponseHandler<PendingRewardsResponse> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;

			_pendingRewardsCallback = onResponse;

			_apiService.Post<GenericAuthPayload, PendingRewardsResponse>("/user/rewards", payload, OnPendingRewards, WebRequestTimeout * 1000);
		}
		
		/// <summary>
		/// The user ID is placed in the URL path, so user 42 becomes "/user/42/data". The body
		/// carries only the auth token.
		/// </summary>
		public void GetUserData(int userID, ResponseHandler<UserDataResponse> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;

			var endpoint =  string.Format("/user/{0}/data",userID);
			_apiService.Post<GenericAuthPayload, UserDataResponse>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Friend actions put the target user ID in the path, e.g. "/friend/42/add", and send only
		/// the auth token.
		/// </summary>
		public void AddFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;

			var endpoint =  string.Format("/friend/{0}/add",userID);
			_apiService.Post<GenericAuthPayload, RequestFriendResponse>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}

		public void RemoveFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			
			var endpoint =  string.Format("/friend/{0}/remove",userID);
			_apiService.Post<GenericAuthPayload, RequestFriendResponse>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}
		/// <summary>
		/// Generic passthrough for endpoints without a dedicated method. The caller supplies a
		/// complete payload, including Auth, and the timeout is fixed at 10000 ms.
		/// </summary>
		public void Post<T,F>(string endpoint, T payload, ResponseHandler<F> responseHandler)
			where T : Payload
			where F : Responses.Response
		{
			_apiService.Post<T,F>(endpoint, payload, responseHandler, WebRequestTimeout * 1000);
		}

		public void AcceptFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;

			var endpoint =  string.Format("/friend/{0}/request/accept",userID);
			_apiService.Post<GenericAuthPayload, RequestFriendResponse>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}
		
		public void DenyFriend(int userID, ResponseHandler<RequestFriendResponse> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;

			var endpoint =  string.Format("/friend/{0}/request/deny",userID);
			_apiService.Post<GenericAuthPayload, RequestFriendResponse>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Sends a list of platform friend IDs as unsigned 64-bit numbers together with the
		/// platform type.
		/// </summary>
		public void UploadFriends(ulong[] friends, string platformType, ResponseHandler<RequestFriendResponse> onResponse)
		{
			var payload = new UploadFriendsPayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new UploadFriendsData();
			payload.Data.FriendIDs = friends;
			payload.Data.PlatformType = platformType;

			_apiService.Post<UploadFriendsPayload, RequestFriendResponse>("/friend/upload", payload, onResponse, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Single-user form; it wraps the ID in a one-element array and uses the array overload.
		/// </summary>
		public void GameInvite(int userID, int roomID, ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
		{
			GameInvite(new int[]{userID}, roomID, onResponse);
		}

		public void GameInvite(int[] userIDs, int roomID, ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
		{
			var payload = new GameInvitePayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new GameInviteData();
			payload.Data.RoomID = roomID;
			payload.Data.FriendIDs = userIDs;
			_apiService.Post<GameInvitePayload, Source.Core.WebServices.Responses.Response>("/friend/game/invite", payload, onResponse, WebRequestTimeout * 1000);
		}
		
		/// <summary>
		/// Looks up users by alias. The response is passed to the caller unchanged.
		/// </summary>
		public void SearchUser(string alias, ResponseHandler<SearchUserResponse> onResponse)
		{
			var payload = new SearchUserPayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new Payloads.User.SearchUserData();
			payload.Data.Alias = alias;
			_apiService.Post<SearchUserPayload, SearchUserResponse>("/user/search", payload, onResponse, WebRequestTimeout * 1000);
		}

		public void SearchClan(string searchQuery, ResponseHandler<SearchClanResponse> onSearched)
		{
			var payload = new SearchClanPayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new Payloads.Clan.SearchClanData();
			payload.Data.ClanName = searchQuery;
			_apiService.Post<SearchClanPayload, SearchClanResponse>("/clan/search", payload, onSearched, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Copies the fields of the given ClanData into the create payload. The reply goes through
		/// OnCreateClan, which applies inventory updates.
		/// </summary>
		public void CreateClan(ClanData clan, ResponseHandler<CreateClanResponse> onResponse)
		{
			var payload = new CreateClanPayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new Payloads.Clan.CreateClanData();
			payload.Data.Name = clan.Name;
			payload.Data.Motto = clan.Motto;
			payload.Data.Tag = clan.tag;
			payload.Data.MinValor = clan.MinValor;
			payload.Data.LocationID = clan.LocationID;
			payload.Data.ClanType = clan.ClanType;
			payload.Data.TagSymbol = clan.TagSymbol;
			payload.Data.TagColor1 = clan.TagColor1;
			payload.Data.TagColor2 = clan.TagColor2;

			_createClanCallback = onResponse;
            _apiService.Post<CreateClanPayload, CreateClanResponse>("/clan/create", payload, OnCreateClan, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Unlike CreateClan, the clan name and tag are not sent here. The name changes through
		/// EditClanName.
		/// </summary>
		public void EditClan(ClanData clan, ResponseHandler<EditClanResponse> onResponse)
		{
			var payload = new EditClanPayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new Payloads.Clan.EditClanData();
			payload.Data.ClanID = clan.ClanID;
			payload.Data.Motto = clan.Motto;
			payload.Data.MinValor = clan.MinValor;
			payload.Data.LocationID = clan.LocationID;
			payload.Data.ClanType = clan.ClanType;
			payload.Data.TagSymbol = clan.TagSymbol;
			payload.Data.TagColor1 = clan.TagColor1;
			payload.Data.TagColor2 = clan.TagColor2;

			_apiService.Post<EditClanPayload, EditClanResponse>("/clan/edit", payload, onResponse, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// The reply goes through OnEditClanName, which applies inventory updates before calling
		/// back.
		/// </summary>
		public void EditClanName(int clanID, string clanName, ResponseHandler<EditClanNameResponse> onResponse)
		{
			var payload = new EditClanNamePayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new EditClanNameData();
			payload.Data.ClanID = clanID;
			payload.Data.Name = clanName;

			_editClanNameCallback = onResponse;

			_apiService.Post<EditClanNamePayload, EditClanNameResponse>("/clan/edit-name", payload, OnEditClanName, WebRequestTimeout * 1000);
		}

		public void GetSuggestedClans(ResponseHandler<SearchClanResponse> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			_apiService.Post<GenericAuthPayload, SearchClanResponse>("/clan/get-suggested", payload, onResponse, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Clan membership and invite calls put the clan or user ID in the URL path and send only
		/// the auth token.
		/// </summary>
		public void JoinClan(int clanID, ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			var endpoint =  string.Format("/clan/{0}/join",clanID);
			_apiService.Post<GenericAuthPayload, Source.Core.WebServices.Responses.Response>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}
		
		public void LeaveClan(ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			_apiService.Post<GenericAuthPayload, Source.Core.WebServices.Responses.Response>("/clan/leave", payload, onResponse, WebRequestTimeout * 1000);
		}

		public void GetClanData(int clanID, ResponseHandler<GetClanDataResponse> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			var endpoint =  string.Format("/clan/{0}/data",clanID);
			_apiService.Post<GenericAuthPayload, GetClanDataResponse>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}

		public void AcceptClanInvite(int clanID, ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			var endpoint =  string.Format("/clan/{0}/accept-invite",clanID);
			_apiService.Post<GenericAuthPayload, Source.Core.WebServices.Responses.Response>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}
		
		public void DenyClanInvite(int clanID, ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			var endpoint =  string.Format("/clan/{0}/deny-invite",clanID);
			_apiService.Post<GenericAuthPayload, Source.Core.WebServices.Responses.Response>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}

		public void AcceptClanMember(int userID, ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			var endpoint =  string.Format("/clan/members/{0}/accept",userID);
			_apiService.Post<GenericAuthPayload, Source.Core.WebServices.Responses.Response>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}
		
		public void DenyClanMember(int userID, ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			var endpoint =  string.Format("/clan/members/{0}/deny",userID);
			_apiService.Post<GenericAuthPayload, Source.Core.WebServices.Responses.Response>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}

		public void RemoveClanMember(int userID, ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			var endpoint =  string.Format("/clan/members/{0}/remove",userID);
			_apiService.Post<GenericAuthPayload, Source.Core.WebServices.Responses.Response>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}
		
		public void InviteClanMember(int userID, ResponseHandler<Source.Core.WebServices.Responses.Response> onResponse)
		{
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			var endpoint =  string.Format("/clan/members/{0}/invite",userID);
			_apiService.Post<GenericAuthPayload, Source.Core.WebServices.Responses.Response>(endpoint, payload, onResponse, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// The currency is sent as the integer value of the store item type enum, not its name.
		/// </summary>
		public void PurchaseWithGameCurrency(SBM.WebServices.Data.StoreBundleItemType currencyType, int bundleID, ResponseHandler<PurchaseWithGameCurrencyResponse> callback)
		{
			var payload = new PurchaseWithGameCurrencyPayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new PurchaseWithGameCurrencyPayloadData();
			// The cast uses the enum's underlying number, so reordering that enum would change
			// what is sent.
			payload.Data.Currency = (int)currencyType;
			payload.Data.BundleID = bundleID;

			_apiService.Post<PurchaseWithGameCurrencyPayload, PurchaseWithGameCurrencyResponse>("/user/purchase/with-game-currency", payload, callback, WebRequestTimeout*1000);
		}
		
		/// <summary>
		/// Store requests go through StorePost instead of Post. This overload also sends steamID
		/// and language.
		/// </summary>
		public void InitializePurchase(string retailer, int bundleID, ulong steamID, string language, ResponseHandler<Source.Core.WebServices.Responses.Response> callback)
		{
			var payload = new InitializePurchasePayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new InitializePurchasePayloadData();
			payload.Data.BundleID = bundleID;
			payload.Data.Retailer = retailer;
			payload.Data.SteamID = steamID;
			payload.Data.Language = language;

			_apiService.StorePost<InitializePurchasePayload, Source.Core.WebServices.Responses.Response>("/purchase/initialize", payload, callback, WebRequestTimeout*1000);
		}

		/// <summary>
		/// Overload without steamID and language that returns a typed InitializePurchaseResponse.
		/// </summary>
		public void InitializePurchase(string retailer, int bundleID,  ResponseHandler<Responses.Store.InitializePurchaseResponse> callback)
		{
			var payload = new InitializePurchasePayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new InitializePurchasePayloadData();
			payload.Data.BundleID = bundleID;
			payload.Data.Retailer = retailer;

			_apiService.StorePost<InitializePurchasePayload, Source.Core.WebServices.Responses.Store.InitializePurchaseResponse>("/purchase/initialize", payload, callback, WebRequestTimeout*1000);
		}


		/// <summary>
		/// Receipt-based verification is given six times the usual time: WebRequestTimeout * 6000 =
		/// 60000 ms, which InternalPost turns into 60 seconds.
		/// </summary>
		public void VerifyPurchase(string retailer, string receipt, ulong orderID, string transactionID, ResponseHandler<Responses.Store.VerifyPurchaseResponse> callback)
		{
			var payload = new VerifyPurchasePayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new VerifyPurchasePayloadData();
			payload.Data.Receipt = receipt;
			payload.Data.TransactionID = transactionID;
			payload.Data.Retailer = retailer;
			payload.Data.OrderID = orderID;

			_apiService.StorePost<VerifyPurchasePayload, Source.Core.WebServices.Responses.Store.VerifyPurchaseResponse>("/purchase/verify/", payload, callback, WebRequestTimeout*6000);
		}

		/// <summary>
		/// The authorization flag is sent as the string "true" or "false" in the TransactionID
		/// field, along with steamID and bundle ID.
		/// </summary>
		public void VerifyPurchase(string retailer, bool isAuthorized, ulong steamID, int bundleID, ulong orderID, ResponseHandler<Responses.Store.VerifyPurchaseResponse> callback)
		{
			var payload = new VerifyPurchasePayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new VerifyPurchasePayloadData();
			payload.Data.Retailer = retailer;
			payload.Data.OrderID = orderID;
			payload.Data.TransactionID = isAuthorized ? "true" : "false";
			payload.Data.SteamID = steamID;
			payload.Data.BundleID = bundleID;

			_apiService.StorePost<VerifyPurchasePayload, Source.Core.WebServices.Responses.Store.VerifyPurchaseResponse>("/purchase/verify/", payload, callback, WebRequestTimeout*1000);
		}

		/// <summary>
		/// Redeems a verified order through the regular Post path, not StorePost.
		/// </summary>
		public void RedeemPurchase(ulong orderID, string transactionID, ResponseHandler<RedeemPurchaseResponse> callback)
		{
			var payload = new RedeemPurchasePayload();
			payload.Auth = _authenticationPayload;
			payload.Data = new RedeemPurchasePayloadData();
			payload.Data.OrderID = orderID;
			payload.Data.TransactionID = transactionID;

			_apiService.Post<RedeemPurchasePayload, RedeemPurchaseResponse>("/user/purchase/redeem", payload, callback, WebRequestTimeout*1000);
		}

		/// <summary>
		/// The callback is stored before posting and OnChromaCollected applies inventory updates on
		/// success.
		/// </summary>
		public void CollectChromaPromotion(ResponseHandler<CollectChromaResponse> onResponse)
		{
			_collectChromaCallback = onResponse;
			var payload = new GenericAuthPayload();
			payload.Auth = _authenticationPayload;
			_apiService.Post<GenericAuthPayload, CollectChromaResponse>("/user/chroma", payload, OnChromaCollected, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Applies inventory updates from a successful reply to the cache, then always invokes the
		/// stored caller callback.
		/// </summary>
		private void OnPendingRewards(PendingRewardsResponse response)
		{
			if (response.Success)
			{
				_playerCache.ProcessInventoryUpdates(response.Data.InventoryUpdates);
			}

			_pendingRewardsCallback?.Invoke(response);
		}

		/// <summary>
		/// Only when the cached user already has at least one loadout are the server's IDs written
		/// into the kept LoadoutData and passed to SetLoadout. The caller is called back in every
		/// case.
		/// </summary>
		private void OnLoadoutEdited(Responses.User.EditLoadoutResponse response)
		{
			if(response.Success && _playerCache != null && _playerCache.UserData != null 
			   && _playerCache.UserData.Loadouts != null && _playerCache.UserData.Loadouts.Length > 0)
			{
				// Server values replace what was sent, so the cache holds the IDs the server
				// accepted.
				_loadout.ID = response.Data.LoadoutID;
				_loadout.PrimaryID = response.Data.PrimaryID;
				_loadout.SecondaryID = response.Data.SecondaryID;
				_playerCache.SetLoadout(_loadout);
			}

			_loadoutCallback?.Invoke(response);
		}

		/// <summary>
		/// Copies the confirmed perk ID into the cached profile when there is one. The stored
		/// callback runs whether or not the reply succeeded.
		/// </summary>
		private void OnPerkEdited(Responses.User.EditPerkResponse response)
		{
			if (response.Success && _playerCache != null && _playerCache.UserData != null)
			{
				//Set the perk 
				if (_playerCache.UserData.Profile != null)
				{
					_playerCache.UserData.Profile.PerkID = response.Data.PerkID;
				}
			}

			_perkCallback?.Invoke(response);
		}

		/// <summary>
		/// Copies the confirmed avatar ID into the cached profile when present, then invokes the
		/// stored callback.
		/// </summary>
		private void OnAvatarEdited(Responses.User.EditAvatarResponse response)
		{
			if (response.Success && _playerCache != null && _playerCache.UserData != null)
			{
				//Set the avatar id
				if(_playerCache.UserData.Profile != null)
				{
					_playerCache.UserData.Profile.AvatarID = response.Data.AvatarID;
				}
			}

			_avatarCallback?.Invoke(response);
		}

		/// <summary>
		/// Shared by unlock, collect and collect-with-currency. Inventory updates are applied only
		/// when cached user data and a profile exist.
		/// </summary>
		private void OnBountyUnlocked(UnlockBountyResponse response)
		{
			if (response.Success && _playerCache != null && _playerCache.UserData != null)
			{
				if (_playerCache.UserData.Profile != null)
				{
					_playerCache.ProcessInventoryUpdates(response.InventoryUpdates);
				}
			}

			_unlockBountyCallback?.Invoke(response);
		}

		/// <summary>
		/// Stores the token, notification channel and server time from a successful account-access
		/// reply. It raises UserAuthenticated on any 200 status, then invokes and clears the
		/// caller's handler.
		/// </summary>
		private void OnAuthenticationReceived(AccountAccessResponse response)
		{
			_logHandler.Log("Account/Access response: " + response);

			// Non-200 replies skip the state updates and the event, but still reach the caller's
			// handler below.
			if (response.StatusCode == 200)
			{
				if (response.APISuccess)
				{
					// When APISuccess is false this is skipped, so the previous token, possibly
					// null, stays in place and the event reports its user ID or -1.
					_authenticationPayload = response.Data.Auth;

					if (_authenticationPayload != null && _playerCache != null && _serverTime != null)
					{
						_playerCache.UserToken = _authenticationPayload.UserToken;
                        _playerCache.NotificationChannel = response.Data.NotificationChannel;
						_serverTime.ServerTimestamp = response.Data.CurrentTime;
					}
					else
					{
						_logHandler.LogError("Unable to authenticate user! StatusCode: " + response.StatusCode);
					}
				}

				// For example, a 200 reply with a token for user 7 raises the event with 7. A 200
				// reply with no stored token raises it with -1.
				UserAuthenticated?.Invoke(_authenticationPayload != null ? _authenticationPayload.UserID : -1);
			}

			// The handler is cleared after use, so a second response without a new Authenticate
			// call reaches no caller.
			if (_authenticateHandler != null)
			{
				_authenticateHandler(response);
				_authenticateHandler = null;
			}
		}

		/// <summary>
		/// On success with non-null data, the cache's UserData is replaced. UserDataReceived fires
		/// even on failure, and then the caller's handler is invoked once and cleared.
		/// </summary>
		private void OnInitializeReceived(Responses.User.GetUserDataResponse response)
		{
			if (response.Success)
			{
				UserData userData = response.Data;

				if (userData != null && _playerCache != null) 
				{
					_playerCache.UserData = userData;
				} 
				else 
				{
					_logHandler.LogError("Unable to retrieve user data! Error: " + response.Error);
				}
			}

			// Listeners get no argument and must check the cache themselves, since this fires for
			// failed replies too.
			UserDataReceived?.Invoke();

			if (_initializeHandler != null)
			{
				_initializeHandler(response);
				_initializeHandler = null;
			}
		}

		/// <summary>
		/// Certificate validation callback that logs the certificate and chain. With no policy
		/// errors it accepts at once, and a name mismatch or missing certificate makes it reject at
		/// once.
		/// </summary>
		public bool OnSSLValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			bool ok = true;
			// Reads the hash here so it can be logged. Nothing compares it against an expected
			// value.
			var certHash = certificate.GetCertHashString();
			
			_logHandler.Log("Cert Hash: " + certHash + " Cert: " + certificate + " Chain: " + chain + " PolicyErrors: " + sslPolicyErrors);
			
			// Reaching the loop means only chain errors were reported, so each chain status is
			// examined.
			if (sslPolicyErrors != SslPolicyErrors.None) {
				// Checks the name-mismatch and not-available bits with a bitwise AND, since
				// several policy errors can be set at once.
				if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0) {
					return false;
				}
				_logHandler.Log("Num chain: " + chain.ChainStatus.Length);
				// An empty status list leaves ok true, so the certificate is accepted.
				for (int i = 0; i < chain.ChainStatus.Length; i++) {
					var status = chain.ChainStatus[i];
					_logHandler.Log("Chain status: " + status.Status + " Info: " + status.StatusInformation);
					// Statuses of RevocationStatusUnknown alone never trigger a rebuild, so a
					// chain whose only status is that flag is accepted.
					if (chain.ChainStatus[i].Status == X509ChainStatusFlags.RevocationStatusUnknown) {
						continue;
					}
					
					// The policy is reset and the chain rebuilt once for each non-skipped status.
					// Revocation is checked online across the whole chain, ignoring unknown
					// revocation at every level.
					chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
					chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
					// TimeSpan takes hours, minutes and seconds here, so the retrieval timeout is
					// 10 minutes.
					chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan (0, WebRequestTimeout, 0);
					chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown
						| X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
						| X509VerificationFlags.IgnoreRootRevocationUnknown;
					
					// The cast throws InvalidCastException if the certificate is not an
					// X509Certificate2.
					var valid = chain.Build((X509Certificate2)certificate);
					if (!valid) {
						_logHandler.LogError("Chain build failed");
						ok = false;
						break;
					}
				}
			}
			
			// True unless a rebuild failed. The loop stops at the first failed build.
			return ok;
		}

		/// <summary>
		/// Posts the caller-built authorization data with the auth token and passes the reply
		/// straight to the caller.
		/// </summary>
		public void PusherAuth(PusherAuthData pusherAuth, ResponseHandler<PusherAuthResponse> onPusherAuthReceived)
		{
			var payload = new PusherAuthPayload();
			payload.Auth = _authenticationPayload;
			payload.Data = pusherAuth;

			_apiService.Post<PusherAuthPayload, PusherAuthResponse>("/user/pusher-auth", payload, onPusherAuthReceived, WebRequestTimeout * 1000);
		}

		/// <summary>
		/// Applies inventory updates from a successful clan creation to the cache, then invokes the
		/// stored callback.
		/// </summary>
		private void OnCreateClan(CreateClanResponse response)
		{
			if(response.Success)
			{
				_playerCache.ProcessInventoryUpdates(response.InventoryUpdates);
			}

			_createClanCallback?.Invoke(response);
		}

		/// <summary>
		/// Applies inventory updates from a successful rename to the cache, then invokes the stored
		/// callback in every case.
		/// </summary>
		private void OnEditClanName(EditClanNameResponse response)
		{
			if (response.Success)
			{				
				_playerCache.ProcessInventoryUpdates(response.InventoryUpdates);
			}

			_editClanNameCallback?.Invoke(response);
		}

		/// <summary>
		/// Applies inventory updates from a successful collection, then invokes the callback stored
		/// by CollectChromaPromotion.
		/// </summary>
		private void OnChromaCollected(CollectChromaResponse response)
		{
			if(response.Success)
			{
				_playerCache.ProcessInventoryUpdates(response.InventoryUpdates);
			}

			_collectChromaCallback?.Invoke(response);
		}
		
	}
}
