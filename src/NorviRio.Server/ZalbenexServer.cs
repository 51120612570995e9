/*
 * Runs the game server side of a match: it admits clients, authenticates them through an API
 * service or admits tokenless test users, and places them into rooms on an IGameServer. On
 * approval, the payload is read and authenticated, then one of three Approve helpers records the
 * user in _userData and _userID. On connect, the client joins either the room stored in
 * _roomRequests or the first room that accepts it. Rooms come from the API when the server is
 * authenticated, or are built locally with counting IDs, and ScaleRooms adds or retires playlist
 * rooms by average fill. Most API callbacks go through the CallbackDispatcher before they touch
 * shared state, and Start must follow construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using SBM.Dispatching;
using SBM.Logging;
using Neon.Core.Client;
using Neon.Core.Server;
using Neon.Debug;
using NetcodeIO.NET;
using NetcodeIO.NET.Utils.IO;
using NorviRio.Core;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Server;

namespace NorviRio.Server
{
	public sealed class ZalbenexServer
	{
		/// <summary>
		/// Fill thresholds for ScaleRooms, compared with average clients per room divided by
		/// playlist MaxPlayers. With MaxPlayers 8 and 2 rooms, 14 clients give 7/8 = 0.875, which
		/// creates a room. Six clients give 3/8 = 0.375, which is at or below 0.4 and retires the
		/// emptiest room.
		/// </summary>
		private const float		MAX_RATIO_TO_CREATE				= 0.875f;
		private const float		MIN_RATIO_TO_DESTROY			= 0.4f;

		private IGameServer						_server;
		private int								_gameVersion;
		private Dictionary<IServerClient,
			ServerUser>							_userData						= new Dictionary<IServerClient, ServerUser>();
		/// <summary>
		/// User ID read from each client's connect payload. GetUserID returns -1 for clients
		/// missing here.
		/// </summary>
		private Dictionary<IServerClient, int>  _userID							= new Dictionary<IServerClient, int>();
		/// <summary>
		/// Room ID chosen at approval time, consumed and removed by ServerOnClientConnected once
		/// the client actually connects.
		/// </summary>
		private Dictionary<IServerClient, int>	_roomRequests					= new Dictionary<IServerClient, int>();

		/// <summary>
		/// Counter embedded in room names, for example playlist key K on server 7 gives K-100-7,
		/// then K-101-7.
		/// </summary>
		private int								_nextRoomNameID					= 100;
		/// <summary>
		/// Room IDs handed out locally only when the server is not authenticated; authenticated
		/// rooms get their IDs from the API response.
		/// </summary>
		private int								_nextRoomID						= 1;

		private IStorageService					_storageService;

		private IDataService					_gameData						= null;
		private IAPIService						_apiService						= null;
		private int								_serverID						= 0;
		private bool							_isAuthenticated				= false;
		private bool							_globalCheatsAllowed			= false;
		private bool							_randomizeLoadouts				= false;
		private bool							_enableLoadTesting				= false;

		private	CallbackDispatcher				_dispatcher						= null;

		/// <summary>
		/// Maps (serverID, roomID) to the log a new room receives. CreateRoom calls it once per
		/// room.
		/// </summary>
		private	Func<int, int, ISBMLog>			_logFactory						= null;

		private	IGameClient						_matchmakerConnection			= null;
		private	TokenFactory					_matchmakerTokenFactory			= null;
		/// <summary>
		/// Only ever set to false here, so InternalStart always requests playlist rooms and
		/// MergeRoom does nothing.
		/// </summary>
		private bool							_matchmakingActive				= false;
        private bool                            _allowTestUsers                 = false;
        private int                             _serverTickrate                 = 0;

        private List<Playlist>					_playlists						= new List<Playlist>();

		/// <summary>
		/// Builds the network server and wires its connect, disconnect and approval events, but
		/// nothing listens until Start runs. Only visible playlists are kept as the default room
		/// set.
		/// </summary>
		public ZalbenexServer(int maxConnections, int tickrate, IAPIService apiService, IDataService dataService, bool allowTestUsers, int gameVersion, string entityManifestData, ulong protocolID, byte[] privateKey, string ipv4, string ipv6, int port, ulong matchmakerProtocolID, byte[] matchmakerPrivateKey, string matchmakerIP, int matchmakerPort, IStorageService storageService, CallbackDispatcher callbackDispatcher, ISBMLog logger, IDebugDrawer debugDrawer, Func<int, int, ISBMLog> roomLogFactory)
		{
			_logFactory				= roomLogFactory;
            _allowTestUsers         = allowTestUsers;
            _serverTickrate         = tickrate;
			
			// Without a factory, every room logs to the same main logger whatever its IDs.
			if (_logFactory == null)
			{
				_logFactory = (int serverID, int roomID) =>
				{
					return logger;
				};
			}

			_matchmakingActive = false;
			string ipToUse = ipv4;

			// A non-empty IPv6 address takes priority over the IPv4 one.
			if (!string.IsNullOrEmpty(ipv6))
			{
				ipToUse = ipv6;
			}

			_server						= new GameServer(maxConnections, ipToUse, port, protocolID, privateKey);
			
			_server.DebugLogger			= logger;
			_server.DebugDrawer			= debugDrawer;

			_storageService				= storageService;

			_apiService					= apiService;

			_dispatcher					= callbackDispatcher;
			
			_server.OnClientConnected	+= ServerOnClientConnected;
			_server.OnClientDisconnected	+= ServerOnClientDisconnected;
			_server.OnApproveClient		+= ServerOnApproveClient;

			// Entity types are loaded before any room exists, since rooms are created only later
			// from Start.
			Server.EntityTable.LoadTypes(entityManifestData);

			_gameData					= dataService;
			_gameVersion				= gameVersion;

			// Make sure the MessageIds match on the server AND the client
			_server.DefineMessageName((ushort) MessageId.Chat, "Chat");
			_server.DefineMessageName((ushort) MessageId.ChatFilter, "ChatWindow");
			_server.DefineMessageName((ushort) MessageId.PlayerInput, "Input");
			
			// Hidden playlists, such as ones used only as templates, are left out, so they never
			// get rooms of their own.
			for (int index = 0; index < _gameData.Playlists.Count; index++)
			{
				if (_gameData.Playlists[index].IsVisible)
				{
					_playlists.Add(_gameData.Playlists[index]);						
				}
			}
		}

		public IGameServer Server
		{
			get { return _server; }
		}

		public bool Authenticated
		{
			get { return _isAuthenticated; }
		}

		public bool GlobalCheatsEnable
		{
			get { return _globalCheatsAllowed; }
		}

		public bool RandomizeLoadouts
		{
			get { return _randomizeLoadouts; }
			set { _randomizeLoadouts = value; }
		}

		public int GameVersion
		{
			get { return _gameVersion; }
		}

		/// <summary>
		/// Returns the dictionary itself so outside code can lock the same object that this class
		/// locks around _userData and _userID.
		/// </summary>
		public object UserDataLock
		{
			get { return _userData; }
		}

		public int ServerID
		{
			get { return _serverID; }
		}

		public bool MatchmakingActive
		{
			get { return _matchmakingActive; }
		}

		/// <summary>
		/// Single room, no global cheats, no load testing.
		/// </summary>
		public void Start(bool authenticate = false)
		{
			Start(1, authenticate, false, false);
		}

		/// <summary>
		/// When authenticate is true, room creation waits for the API reply, and InternalStart runs
		/// inside that callback, not through the dispatcher. Every reply, including a null or
		/// failed one, still starts the server, but with _isAuthenticated false, so rooms then get
		/// local IDs and no API room calls are made.
		/// </summary>
		public void Start(int roomCount, bool authenticate, bool globalCheatEnable, bool enableLoadTesting)
		{
			_globalCheatsAllowed = globalCheatEnable;

			if (authenticate)
			{
				_apiService.AuthenticateServer(_gameVersion, (response) =>
				{
					if (response == null)
					{
						_server.DebugLogger.LogWarning("Failed to authenticate server: Null response from API service");

						_isAuthenticated = false;
					}
					else if (response.Success)
					{
						_server.DebugLogger.Log("Server authenticated! Server ID: {0}", response.Data.ServerID);

						_serverID		= response.Data.ServerID;
						_isAuthenticated	= true;
					}
					else
					{
						_server.DebugLogger.LogWarning("Failed to authenticate server: {0} {1}", response.StatusCode, response.Error.Message);

						_isAuthenticated = false;
					}
					
					InternalStart(roomCount, enableLoadTesting);
				});
			}
			else
			{
				_isAuthenticated = false;

				InternalStart(roomCount, enableLoadTesting);
			}
		}

		/// <summary>
		/// Returns null for clients that were never approved or have already disconnected.
		/// </summary>
		public ServerUser GetUserData(IServerClient client)
		{
			ServerUser userData				= null;
			_userData.TryGetValue(client, out userData);
			return userData;
		}

		/// <summary>
		/// Re-authenticates, in one batch, every authenticated client of the room, using the ID and
		/// token stored in each client's UserData. On success, each matched user's Data is replaced
		/// on the dispatcher and the handler gets true, even if some users were missing from the
		/// reply and kept their old data. On a failed reply, the handler gets false.
		/// </summary>
		internal void RefreshUserData(ZalbenexRoom roomToRefresh, UserDataRefreshedHandler onUserDataRefreshed)
		{
			List<IServerClient> clientsToRefresh	= new List<IServerClient>(roomToRefresh.Clients.Count);
			for (int index = 0; index < roomToRefresh.Clients.Count; index++)
			{
				IServerClient client					= roomToRefresh.Clients[index];
				ServerUser userData					    = GetUserData(client);
				// Test users admitted without authentication are left out. A ServerUser is
				// expected to exist for every client in the room.
				if (!userData.IsAuthenticated) continue;

				clientsToRefresh.Add(client);
			}

			// The count is captured so the callback loops over exactly the users sent.
			int usersToRefreshCount					    = clientsToRefresh.Count;

			int roomID								    = roomToRefresh.RoomID;
			int gameModeID							    = roomToRefresh.GameInstance.GameMode.ModeInfo.ID;

			List<ServerAuthenticateUserData> usersToRefresh		    = new List<ServerAuthenticateUserData>(usersToRefreshCount);

			for (int i = 0; i < usersToRefreshCount; i++)
			{
				IServerClient client		                            = clientsToRefresh[i];

				// Same leading layout as the approval payload: an int32 user ID, an int32 token
				// length, then that many UTF-8 token bytes.
				using (ByteArrayReaderWriter reader		                = ByteArrayReaderWriter.Get(client.UserData))
				{
					int userID				                            = reader.ReadInt32();
					int userTokenLength		                            = reader.ReadInt32();
					byte[] userTokenBytes	                            = reader.ReadBytes(userTokenLength);
					string userToken		                            = Encoding.UTF8.GetString(userTokenBytes);
					
					usersToRefresh.Add(new ServerAuthenticateUserData()
					{
						Auth = new ServerAuthenticateUserAuth()
						{
							UserID          = userID,
							UserToken       = userToken
						},
						RoomID              = roomID,
						GameModeID          = gameModeID,
						IsPrivate           = false
					});
				}
			}

			_apiService.AuthenticateUsers(usersToRefresh, (response) =>
			{
				if (response.Success)
				{
					_dispatcher.Dispatch(() =>
					{
						for (int i = 0; i < usersToRefreshCount; i++)
						{
							ServerAuthenticateUserData userToRefresh = usersToRefresh[i];
							int userID						= userToRefresh.Auth.UserID;
							// Reply entries are matched by user ID, not by position, so a missing
							// user is skipped with a warning.
							int index  						= response.IndexOf(userID);
							if (index < 0)
							{
								_server.DebugLogger.LogWarning("Failed to refresh user data for user " + userID);
								continue;
							}

							ServerUserData newUserData	    = response.Data[index];
							// clientsToRefresh and usersToRefresh were filled in the same order,
							// so index i pairs each request with its client.
							IServerClient client		    = clientsToRefresh[i];
							lock (_userData)
							{
								// The client may have disconnected while the request was in
								// flight. Its entries are only overwritten if they are still
								// present.
								if (_userData.TryGetValue(client, out ServerUser user))
								{
									_userData[client].Data	= newUserData;
								}

								if (_userID.TryGetValue(client, out int userIDCheck))
								{
									_userID[client]	        = userID;
								}
							}

							_server.DebugLogger.Log("Refreshed user: " + newUserData.Alias);
						}

						if (onUserDataRefreshed != null) onUserDataRefreshed(true);
					});
				}
				else
				{
					_dispatcher.Dispatch(() =>
					{
						_server.DebugLogger.LogWarning("Failed to refresh users", response.StatusCode);

						if (onUserDataRefreshed != null) onUserDataRefreshed(false);
					});
				}
			});
		}

		public int GetUserID(IServerClient client)
		{
			if (!_userID.ContainsKey(client)) return -1;
			return _userID[client];
		}

		/// <summary>
		/// On the dispatcher: reports a final destroy (Destroy = 1) to the API when authenticated,
		/// removes the room from the server, then rescales its playlist unless the room is custom.
		/// The playlist is read before removal.
		/// </summary>
		internal void ShutdownRoom(ZalbenexRoom room)
		{
			_dispatcher.Dispatch(() =>
			{
				Playlist playlist		= room.GameInstance.Playlist;
				if (_isAuthenticated)
				{
					// Make final destroy call
					_apiService.DestroyRooms(new List<ServerDestroyRoomInfo>()
					{
						new ServerDestroyRoomInfo() { RoomID = room.RoomID, Destroy = 1 }
					}, (response) =>
					{
						if (!response.Success)
						{
							if (response.Error == null)
							{
								_server.DebugLogger.LogWarning("Final destroy room call failed with code {0}, but error was null!", response.StatusCode);
							}
							else
							{
								_server.DebugLogger.LogError("Final destroy room call failed! Code: {0} Message: {1}", response.StatusCode, response.Error.Message);
							}
						}
					});
				}

				// Remove the room from the room pool						
				lock (_server)
				{
					_server.RemoveRoom(room);
				}

				if (!room.GameInstance.IsCustom)
				{
					// If this was the playlist's last room, ScaleRooms finds zero rooms and
					// requests a replacement.
					ScaleRooms(playlist);
				}
			});
		}

		public void Stop()
		{
			_server.Stop();

			if (_matchmakerConnection != null && _matchmakerConnection.Status == ConnectionStatus.Connected)
			{
				_matchmakerConnection.Disconnect();
			}
		}

		/// <summary>
		/// With load testing and roomCount above 1, the playlist set is replaced by roomCount
		/// copies of the first visible playlist. For example, 4 gives four rooms of that playlist,
		/// and this needs at least one visible playlist. Otherwise there is one room per visible
		/// playlist.
		/// </summary>
		private void InternalStart(int roomCount, bool enableLoadTesting)
		{
			// Configure server settings
			_enableLoadTesting		= enableLoadTesting;

			if (roomCount > 1)
			{
				if (_enableLoadTesting)
				{
					Playlist playlist	= _playlists[0];
					_playlists.Clear();

					for (int i = 0; i < roomCount; i++)
					{
						_playlists.Add(playlist);
					}
				}
			}

			// Rooms are requested before the network server starts. On the authenticated path they
			// appear only once the API reply is dispatched, which can be after Start.
			if(!_matchmakingActive)
			{
				RequestCreatePlaylistRooms(_playlists, false);
			}

			_server.Start();
			_server.DebugLogger.Log("[SERVER] Server started!");
		}

		/// <summary>
		/// Linear scan over the server's rooms. Returns null when no ZalbenexRoom has that ID.
		/// </summary>
		private ZalbenexRoom FindRoomByID(int id)
		{
			for (int index = 0; index < _server.Rooms.Count; index++)
			{
				if (_server.Rooms[index] is ZalbenexRoom room)
				{
					if (room.RoomID == id)
					{
						return room;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Builds one create request per playlist, using the first entry of its comma-separated
		/// GameModeList and that mode's first map. For example, "5,7" uses mode 5. Playlists whose
		/// mode is unknown are logged and skipped, so fewer rooms than playlists may be requested.
		/// </summary>
		private void RequestCreatePlaylistRooms(List<Playlist> playlists, bool sendToMatchmaker, Action<ZalbenexRoom> onRoomCreatedHandler = null)
		{
			List<ServerCreateRoomInfo> roomsToCreate			= new List<ServerCreateRoomInfo>();
			for (int index = 0; index < playlists.Count; index++)
			{
				ServerCreateRoomInfo roomToCreate				= new ServerCreateRoomInfo();
				Playlist playlist								= playlists[index];
				string[] parsedModeData							= playlist.GameModeList.Split(',');
				int modeID										= int.Parse(parsedModeData[0]);
				GameMode modeInfo								= _gameData.GetGameMode(modeID);

				if (modeInfo == null)
				{
					_server.DebugLogger.LogError("Mode not found {0} in playlist {1}", modeID, playlist.Name);
					continue;
				}
				int mapID										= modeInfo.ParsedMapIDs[0];

                roomToCreate.RoomName                           = playlist.Key + "-" + _nextRoomNameID++ + "-" + _serverID;
				roomToCreate.ServerID							= _serverID;
				roomToCreate.PlaylistID							= playlist.ID;
				roomToCreate.GameModeID							= modeID;
				roomToCreate.MapID								= mapID;
				roomToCreate.HostID								= 0;

				roomToCreate.MinPlayers							= playlist.MinPlayers;
				roomToCreate.MaxPlayers							= playlist.MaxPlayers;
				roomToCreate.MaxSpectators						= playlist.MaxSpectators;

				roomToCreate.IsPrivate							= false;
				roomToCreate.IsCustom							= false;
				roomToCreate.AllowSpectators					= true;

				roomsToCreate.Add(roomToCreate);
			}

			// No override playlist, so CreateRoom looks each playlist up by its PlaylistID.
			RequestAndCreateRooms(roomsToCreate, sendToMatchmaker, null, onRoomCreatedHandler);
		}

		/// <summary>
		/// When authenticated, the API assigns IDs, and rooms are created on the dispatcher from
		/// the returned ServerRoomInfo list. Otherwise each request is turned into a local
		/// ServerRoomInfo with the next local ID and empty code and name, and is created
		/// synchronously on the caller's thread. The handler runs once per created room and never
		/// runs when the API call fails.
		/// </summary>
		private void RequestAndCreateRooms(List<ServerCreateRoomInfo> roomsToCreate, bool sendToMatchmaker, Playlist overridePlaylist = null, Action<ZalbenexRoom> onRoomCreatedHandler = null)
		{
			if (roomsToCreate == null || roomsToCreate.Count == 0)
			{
				_server.DebugLogger.LogError("Called RequestAndCreateRooms with invalid roomsToCreate (null or empty)!");
				return;
			}

			if (_isAuthenticated)
			{
				_apiService.CreateRooms(roomsToCreate, (response) =>
				{
					if (response.Success)
					{
						List<ServerRoomInfo> rooms		= response.Data;
						_dispatcher.Dispatch(() =>
						{
							for (int index = 0; index < rooms.Count; index++)
							{
								ZalbenexRoom newRoom		= CreateRoom(rooms[index], overridePlaylist, sendToMatchmaker);
								onRoomCreatedHandler?.Invoke(newRoom);
							}
						});
					}
					else
					{
						_server.DebugLogger.LogError("Failed to create rooms. Code: {0} Message: {1}", response.StatusCode, response.Error.Message);
					}
				});
			}
			else
			{
				for (int index = 0; index < roomsToCreate.Count; index++)
				{
					ZalbenexRoom newRoom						= CreateRoom(new ServerRoomInfo()
					{
                        RoomID                  = _nextRoomID++,
                        IsPrivate               = (roomsToCreate[index].IsPrivate   ? 1 : 0),
						IsCustom                = (roomsToCreate[index].IsCustom    ? 1 : 0),
						GameModeID              = roomsToCreate[index].GameModeID,
						MapID                   = roomsToCreate[index].MapID,
						MaxPlayers              = roomsToCreate[index].MaxPlayers,
						MaxSpectators           = roomsToCreate[index].MaxSpectators,
						MinPlayers              = roomsToCreate[index].MinPlayers,
						HostID                  = roomsToCreate[index].HostID,
						PlaylistID              = roomsToCreate[index].PlaylistID,
                        RoomCode				= string.Empty,
						RoomName				= string.Empty
					}, overridePlaylist, sendToMatchmaker);

					onRoomCreatedHandler?.Invoke(newRoom);
				}
			}
		}

		/// <summary>
		/// Moves every client of the given room into the first other room that is still in GameOver
		/// or Skirmish and can take all of them at once. At most one target room is used.
		/// </summary>
		internal void MergeRoom(ZalbenexRoom room)
		{
			// If we are matchmaking, then our capacities need to be dynamically managed by
			// merging rooms together. This will intelligently remove rooms as needed to make sure
			// we don't have a colossal number of rooms when demand is high
			if (_matchmakingActive)
			{
				lock (_server)
				{
					for (int index = 0; index < _server.Rooms.Count; index++)
					{
						if (!(_server.Rooms[index] is ZalbenexRoom serverRoom))
						{
							continue;
						}

						if (ReferenceEquals(serverRoom, room))
						{
							continue;
						}

						GameState serverRoomState		= serverRoom.GameInstance.GameMode.State;
						if (serverRoomState != GameState.GameOver && serverRoomState != GameState.Skirmish)
						{
							// Can't merge in games that already started
							continue;
						}

						if (!serverRoom.CanAddClients(room.Clients))
						{
							// Can't host all these clients in this room, cant merge in
							// See if theres another room we can be added to
							continue;
						}

						for (int clientIndex = 0; clientIndex < room.Clients.Count; clientIndex++)
						{
							IServerClient client		= room.Clients[clientIndex];
							room.RemoveClient(client);
							serverRoom.AddClient(client);
						}

						break;
					}
				}
			}
		}

		/// <summary>
		/// On the dispatcher, reports room status to the API, only when authenticated and only for
		/// rooms not marked for delete or destroyed. Spectators are clients minus humans, and bots
		/// are players minus humans. For example, 10 clients, 8 humans and 12 players report 2
		/// spectators and 4 bots. A missing mode or map is sent as 0.
		/// </summary>
		internal void UpdateRoom(ZalbenexRoom room, GameState newState)
		{
			_dispatcher.Dispatch(() =>
			{
				if (_isAuthenticated)
				{
					if (room.MarkForDelete || room.IsDestroyed)
					{
						return;
					}

					int modeID					= 0;
					GameMode mode				= room.GameInstance.GameMode.ModeInfo;
					if (mode != null)
					{
						modeID					= mode.ID;
					}
					else
					{
                        Server.DebugLogger.LogError("Mode info object on room's game mode was null! Sending 0 game mode instead. Room has any clients? " + room.Clients.Count);
                    }

					int mapID					= 0;
					Map map						= room.GameInstance.Map;
					if (map != null)
					{
						mapID					= map.ID;
					}
					else
					{
						Server.DebugLogger.LogError("Map info object on room is null! Sending 0 map ID instead. Room has any clients? " + room.Clients.Count);
                    }

					int humanPlayerCount		= room.GameInstance.HumanPlayerCount;
					int numSpectators			= room.Clients.Count - humanPlayerCount;
					int botCount				= room.GameInstance.Players.Count - humanPlayerCount;
					
					_apiService.UpdateRoom(room.RoomID, modeID, mapID, humanPlayerCount, numSpectators, botCount, (int)newState, RoomUpdatedHandler);
				}
			});
		}

		/// <summary>
		/// Reconnects the API service on the dispatcher, with no completion callback.
		/// </summary>
		internal void UpdateStaticData()
		{
			_dispatcher.Dispatch(() =>
			{
				_apiService.Connect(null);
			});
		}

		/// <summary>
		/// Counts the playlist's rooms that are not custom and not marked for delete, totals their
		/// clients, and remembers the room with the fewest clients. It then creates one room,
		/// retires that emptiest room, or does nothing, according to the two ratio constants.
		/// </summary>
		public void ScaleRooms(Playlist playlist)
		{
			if (playlist == null)
			{
				return;
			}

			_dispatcher.Dispatch(() =>
			{
				lock (this)
				{
					int roomCount					= 0;
					int playerCount					= 0;
					// Starting at MaxPlayers means a room only becomes the target if it has fewer
					// clients than that. Ties keep the earlier room.
					int minRoomPlayers				= playlist.MaxPlayers;
					ZalbenexRoom targetRoom			= null;
					int serverRoomCount				= _server.Rooms.Count;
					for (int index = 0; index < serverRoomCount; index++)
					{
						if (!(_server.Rooms[index] is ZalbenexRoom serverRoom))
						{
							continue;
						}

						if (serverRoom.MarkForDelete || serverRoom.GameInstance.IsCustom || serverRoom.GameInstance.Playlist.ID != playlist.ID)
						{
							continue;
						}

						int serverRoomPlayerCount			= serverRoom.Clients.Count;
						roomCount++;
						playerCount							+= serverRoomPlayerCount;
						if (serverRoomPlayerCount < minRoomPlayers)
						{
							minRoomPlayers					= serverRoomPlayerCount;
							targetRoom						= serverRoom;
						}
					}

					// With no rooms left, one room is requested no matter the ratio.
					if (roomCount == 0)
					{
						_server.DebugLogger.LogWarning("No rooms in playlist {0}, creating new room!", playlist.Name);

						RequestCreatePlaylistRooms(new List<Playlist>() { playlist }, false);
						return;
					}

					// Example: MaxPlayers 10, 3 rooms, 27 clients gives 9/10 = 0.9, so one more
					// room is requested.
					float ratio				= ((float)playerCount / (float)roomCount) / (float)playlist.MaxPlayers;
					if (ratio >= MAX_RATIO_TO_CREATE)
					{
						_server.DebugLogger.Log("CREATING ROOMS. Players: {0} Existing Rooms: {1}", playerCount, roomCount);
						RequestCreatePlaylistRooms(new List<Playlist>() { playlist }, false);
					}
					else if (ratio <= MIN_RATIO_TO_DESTROY && roomCount > 1)
					{
						_server.DebugLogger.Log("DELETING ROOMS. Players: {0} Existing Rooms: {1}", playerCount, roomCount);
						DestroyRoom(targetRoom);
					}
				}
			});
		}
		
		/// <summary>
		/// Marks the room and, when authenticated, sends a non-final destroy (Destroy = 0). It does
		/// not remove the room from the server; ShutdownRoom does that later. Marked rooms are
		/// ignored by ScaleRooms and UpdateRoom, and repeat calls return at once.
		/// </summary>
		private void DestroyRoom(ZalbenexRoom room)
		{
			if (room.MarkForDelete)
			{
				return;
			}

			room.MarkForDelete = true;

			if (_isAuthenticated)
			{
				// Make destroy call
				_apiService.DestroyRooms(new List<ServerDestroyRoomInfo>()
				{
					new ServerDestroyRoomInfo() { RoomID = room.RoomID, Destroy = 0 }
				}, (response) =>
				{
					if (response == null)
					{
						_server.DebugLogger.LogError("Destroy room call for room ID {0} failed, response was null.", room.RoomID);
						return;
					}

					if (!response.Success)
					{
						if (response.Error == null)
						{
							_server.DebugLogger.LogError("Destroy room call for room ID {0} failed with code {1}, but error was null!", room.RoomID, response.StatusCode);
						}
						else
						{
							_server.DebugLogger.LogError("Destroy room call for room ID {0} failed! Code: {1} Message: {2}", room.RoomID, response.StatusCode, response.Error.Message);
						}
					}
				});
			}
		}

		/// <summary>
		/// Only logs. A missing response body and an unsuccessful status are reported separately.
		/// </summary>
		private void RoomUpdatedHandler(Response response)
		{
			if (!response.HasData)
			{
				_server.DebugLogger.LogError("Failed to update room. Null response object. Code: {0}", response.StatusCode);
			}
			else if (!response.Success)
			{
				if (response.Error == null)
				{
					_server.DebugLogger.LogError("Failed to update room, response error is null. Code: {0}", response.StatusCode);
				}
				else
				{
					_server.DebugLogger.LogError("Failed to update room. Code: {0} Message: {1}", response.StatusCode, response.Error.Message);
				}
			}
		}

		/// <summary>
		/// Under the server lock, adds a room with the server tickrate and its own log, and copies
		/// shared services and settings onto it. The playlist is the override, or else the one
		/// looked up by ID. The game instance then loads playlist, map and mode before the room is
		/// initialised and started.
		/// </summary>
		private ZalbenexRoom CreateRoom(ServerRoomInfo roomInfo, Playlist overridePlaylist, bool sendToMatchmaker)
		{
			// Create room and configure
			_server.DebugLogger.Log("Creating room: " + roomInfo.RoomID);

			lock (_server)
			{
				ZalbenexRoom newRoom					= _server.AddRoom<ZalbenexRoom>(_serverTickrate, _logFactory(_serverID, roomInfo.RoomID));

				newRoom.APIService					= _apiService;
				newRoom.EnableLoadTesting			= _enableLoadTesting;
                newRoom.StorageService              = _storageService;
				newRoom.GameServer					= this;
				newRoom.RoomID						= roomInfo.RoomID;
                newRoom.RandomizeLoadouts           = _randomizeLoadouts;
				newRoom.RoomCode					= roomInfo.RoomCode;

				NorviRioCore gameInstance		= newRoom.GameInstance;
				gameInstance.InitDataService(_gameData);

				Playlist playlist					= overridePlaylist;
				if (playlist == null)
				{
					playlist						= _gameData.GetPlaylist(roomInfo.PlaylistID);
					
					// An unknown PlaylistID is only logged; LoadPlaylist still runs with null.
					if (playlist == null)
					{
                        _server.DebugLogger.LogError("ZalbenexServer.CreateRoom called with roomInfo with invalid PlaylistID");
                    }
                }

				gameInstance.IsCustom				= roomInfo.IsCustom == 1;
				gameInstance.AllowSpectatorsPastSkirmish	= roomInfo.AllowSpectators;
				gameInstance.CustomGameHostUserID   = roomInfo.HostID;

				// Configure the GameInstance room
				gameInstance.LoadPlaylist(playlist);
				gameInstance.LoadMap(roomInfo.MapID);
				gameInstance.InitGameMode(_gameData.GetGameMode(roomInfo.GameModeID));

				newRoom.InitGame();
				newRoom.Start();
				
				return newRoom;
			}
		}

		/// <summary>
		/// A client with a pending request joins that room, and the request entry is removed either
		/// way. Other clients join the first ZalbenexRoom whose CanAddClient reports no error.
		/// </summary>
		private void ServerOnClientConnected(IServerClient client)
		{
			_server.DebugLogger.Log("[SERVER] Client connected " + client.ClientID);

			if (_roomRequests.ContainsKey(client))
			{
				ZalbenexRoom requestedRoom			= FindRoomByID(_roomRequests[client]);
				_roomRequests.Remove(client);

				if (requestedRoom == null)
				{
					_server.DebugLogger.LogWarning("Client was approved with a room that no longer exists");
				}
				else
				{
					_server.DebugLogger.Log("Client requested room: " + requestedRoom.RoomID);
					requestedRoom.AddClient(client);
				}
			}
			else
			{
				// Reconnect flow or player couldn't find their room, do old logic
				for (int index = 0; index < _server.Rooms.Count; index++)
				{
					IServerRoom room				= _server.Rooms[index];
					bool valid						= room is ZalbenexRoom armaRoom && armaRoom.CanAddClient(client) == RequestJoinError.None;
					if (valid)
					{
						room.AddClient(client);
						break;
					}
				}
				
			}

			// Covers both a vanished requested room and no room accepting the client.
			if (client.Room == null)
			{
				client.Disconnect("No rooms available");
			}
		}

		/// <summary>
		/// Logs the alias, tells the API the user left when authenticated, then drops both
		/// per-client entries. An entry is expected to exist for the client.
		/// </summary>
		private void ServerOnClientDisconnected(IServerClient client)
		{
			lock (_userData)
			{
				_server.DebugLogger.Log("[SERVER] Client disconnected " + _userData[client].Data.Alias);
				
				if (_isAuthenticated)
				{
					_apiService.DisconnectUsers(new List<int> { _userID[client] }, (response) =>
					{
						if (response == null)
						{
							_server.DebugLogger.LogError("Failed to send user disconnect to platform, null response");
						}
						else if (!response.Success)
						{
							_server.DebugLogger.LogError("Failed to send user disconnect to platform: {0}", response.Error.Message);
						}
						else
						{
							_server.DebugLogger.Log("Sent user disconnect to platform");
						}
					});
				}

				_userData.Remove(client);
				_userID.Remove(client);
			}
		}

		/// <summary>
		/// Suspend lets the approval be decided later, after an asynchronous API reply. Payload
		/// layout: int32 user ID, int32 token length, token bytes, a uint16 that is skipped, then
		/// an int32 room ID. A room ID of -1 means any room, -2 means a new custom room, and any
		/// other value names a specific room.
		/// </summary>
		private void ServerOnApproveClient(ServerClientApproval approval)
		{
			approval.Suspend();
			
			int userID;
			string userToken				= null;
			int roomID;
			int requestedRoomID				= 0;
			int requestedModeID				= 0;

			using (ByteArrayReaderWriter reader = approval.GetUserDataSimpleReader())
			{
				userID						= reader.ReadInt32();

				int userTokenLength			= reader.ReadInt32();
				byte[] userTokenBytes		= reader.ReadBytes(userTokenLength);
				userToken					= Encoding.UTF8.GetString(userTokenBytes);

				_                         = reader.ReadUInt16();
				roomID						= reader.ReadInt32();

				// Only an existing room puts its ID and mode into the auth request; otherwise both
				// stay 0.
				if (roomID >= 0)
				{
					ZalbenexRoom room				= FindRoomByID(roomID);
					if (room != null)
					{
						requestedRoomID			    = room.RoomID;
						requestedModeID			    = room.GameInstance.GameMode.ModeInfo.ID;
					}
				}
			}

			ServerAuthenticateUserData authData			= new ServerAuthenticateUserData()
			{
				Auth                    = new ServerAuthenticateUserAuth()
				{
					UserID              = userID,
					UserToken           = userToken
				},
				RoomID                  = requestedRoomID,
				GameModeID              = requestedModeID,
				IsPrivate               = false
			};
            
			// An empty token with test users allowed skips the API entirely, and a fixed local
			// profile is used instead.
			if (string.IsNullOrEmpty(userToken) && _allowTestUsers)
			{
				// No token and test users are allowed, add them with default token data
				ServerUserData testData						= new ServerUserData()
				{
					IsAdmin										= 0,
					UserID										= userID,
					Alias										= "Player" + userID,
					LevelID										= 1,
					XP											= 0,
					LeagueID									= 1,
					Valor										= 1000,
					BadgeID										= 1,
					AvatarID									= 1,
					PerkID										= 1,
					Clan										= null,
					HasBounty									= false,
					BountyRarity								= 0,
					BountyTime									= 0,
					DirectiveIDs                                = new int[3],
					Loadout										= new List<UserLoadoutData>()
					{
						new UserLoadoutData()
						{
							ID									= 0,
							PrimaryID							= 1,
							SecondaryID							= 21
						},
						new UserLoadoutData()
						{
							ID									= 1,
							PrimaryID							= 1,
							SecondaryID							= 21
						},
						new UserLoadoutData()
						{
							ID									= 2,
							PrimaryID							= 1,
							SecondaryID							= 21
						},
					}
				};

				// Test users go through the same room choices, except that custom rooms are
				// refused.
				_server.DebugLogger.Log("Created non-authenticated test player: {0}", testData.Alias);
				
				// Find a spot to add them
				if (roomID == -1)
				{
					ApproveForAnyRoom(approval, testData, false, userID);
				}
				else if (roomID == -2)
				{
					// Invalid, non-authenticated users can't request custom games
					_server.DebugLogger.LogError("Custom games for non-authenticated users not supported");
					approval.Deny();
				}
				else
				{
					ApproveForSpecificRoom(approval, roomID, false, testData, userID);
				}
			}
			else
			{
				_apiService.AuthenticateUsers(new List<ServerAuthenticateUserData>() { authData }, (response) =>
				{
					if (response.Success)
					{
						// The reply is searched by user ID, and a user missing from it is denied.
						int index									= response.IndexOf(userID);
						if (index >= 0)
						{
							ServerUserData data						= response.Data[index];
							// Approval decisions and dictionary writes happen on the dispatcher,
							// not on the API callback.
							_dispatcher.Dispatch(() =>
							{
								_server.DebugLogger.Log("Authenticated user: " + data.Alias);

								// Find a spot to add them
								if (roomID == -1)
								{
									ApproveForAnyRoom(approval, data, true, userID);
								}
								else if (roomID == -2)
								{
									ApproveForNewCustomRoom(approval, data);
								}
								else
								{
									ApproveForSpecificRoom(approval, roomID, true, data, userID);
								}
							});
						}
						else
						{
							_dispatcher.Dispatch(() =>
							{
								_server.DebugLogger.LogWarning("Failed to authenticate user");
								approval.Deny();
							});
						}
					}
					else
					{
						_dispatcher.Dispatch(() =>
						{
							_server.DebugLogger.LogWarning("Failed to authenticate user: {0}", response.StatusCode);
							approval.Deny();
						});
					}
				});
			}
		}

		/// <summary>
		/// Only checks that some room would currently accept the client. No room request is stored,
		/// so ServerOnClientConnected does the actual placement later with its own scan. If no room
		/// accepts, the client is denied and nothing is recorded.
		/// </summary>
		private void ApproveForAnyRoom(ServerClientApproval approval, ServerUserData data, bool isAuthenticated, int userID)
		{
			bool approved										= false;
			ReadOnlyCollection<IServerRoom> rooms				= _server.Rooms;
			int numRooms										= rooms.Count;
			for (int index = 0; index < numRooms; index++)
			{
				if (!(_server.Rooms[index] is ZalbenexRoom room))
				{
					continue;
				}

				if (room.CanAddClient(approval.Client) != RequestJoinError.None)
				{
					continue;
				}

				// Entries are recorded before Approve so later lookups and the disconnect handler
				// find them.
				lock (_userData)
				{
					_userData.Add(approval.Client, new ServerUser(data, isAuthenticated));
					_userID.Add(approval.Client, userID);
				}

				approved										= true;
				break;
			}

			if (!approved)
			{
				approval.Deny();
			}
			else
			{
				approval.Approve();
			}
		}

		/// <summary>
		/// Approves and records the user plus a room request, and the connect handler later places
		/// the client. The room is checked here and again on connect, since it may be gone by then.
		/// </summary>
		private void ApproveForSpecificRoom(ServerClientApproval approval, int roomID, bool isAuthenticated, ServerUserData data, int userID)
		{
			if (FindRoomByID(roomID) == null)
			{
				_server.DebugLogger.LogWarning("User attempted to request room which does not exist, denying user");
				approval.Deny();
			}
			else
			{
				approval.Approve();
				IServerClient client			           = approval.Client;

				lock (_userData)
				{
					_userData.Add(client, new ServerUser(data, isAuthenticated));
					_userID.Add(client, userID);
				}
				_roomRequests.Add(client, roomID);
			}
		}

		/// <summary>
		/// Rereads the approval payload, skipping the fields already handled, and then reads five
		/// one-byte values: mode, map, max players, private flag and spectator flag. Each value is
		/// therefore in 0–255. A hidden playlist is built from playlist 3's config and spectator
		/// limit. Approval happens only after the room exists.
		/// </summary>
		private void ApproveForNewCustomRoom(ServerClientApproval approval, ServerUserData data)
		{
			int userID;
			int modeID, mapID, maxPlayers;
			bool isPrivate, allowSpectators;

			using (ByteArrayReaderWriter reader = approval.GetUserDataSimpleReader())
			{
				userID						= reader.ReadInt32();

				int userTokenLength			= reader.ReadInt32();
				// The token is skipped byte by byte, since only its length matters here.
				for (int i = 0; i < userTokenLength; i++) reader.ReadByte();
				
				_ = reader.ReadUInt16();
				_ = reader.ReadInt32();

				modeID						= reader.ReadByte();
				mapID						= reader.ReadByte();
				maxPlayers					= reader.ReadByte();
				// Any non-zero byte counts as true.
				isPrivate					= reader.ReadByte() == 0 ? false : true;
				allowSpectators				= reader.ReadByte() == 0 ? false : true;
			}

			// Create room
			// Create the subplaylist
			Playlist		      customListTemplate    = _gameData.GetPlaylist(3);
			Playlist		      customPlaylist		= new Playlist()
			{
				ConfigID		= customListTemplate.ConfigID,
				GameModeList	= modeID.ToString(),
				IsRanked		= false,
				IsVisible		= false,
				ID				= 0,
				Key				= "CST",
				MaxPlayers		= maxPlayers,
				MaxSpectators	= customListTemplate.MaxSpectators,
				MinPlayers		= -1
			};

			ServerCreateRoomInfo room		= new ServerCreateRoomInfo()
			{
				IsCustom                    = true,
				IsPrivate                   = isPrivate,
				GameModeID                  = modeID,
				MapID                       = mapID,
				RoomName                    = customPlaylist.Key + "-" + _nextRoomNameID++ + "-" + _serverID,
				MaxPlayers                  = customPlaylist.MaxPlayers,
				MinPlayers                  = -1,
				MaxSpectators               = customPlaylist.MaxSpectators,
				
				HostID                      = userID,
				PlaylistID                  = customPlaylist.ID,
				ServerID                    = _serverID,
				AllowSpectators             = allowSpectators
			};

			// The requesting user is stored as HostID. When authenticated, the callback runs on
			// the dispatcher after the API reply; otherwise it runs right away.
			RequestAndCreateRooms(new List<ServerCreateRoomInfo>() { room }, false, customPlaylist, (createdRoom) =>
			{
				approval.Approve();

				IServerClient user          = approval.Client;
				lock (_userData)
				{
					_userData.Add(user, new ServerUser(data, true));
					_userID.Add(user, userID);
				}

				// The room request makes the connect handler place the host in the room just
				// created.
				_roomRequests.Add(user, createdRoom.RoomID);
			});
		}
	}
}
