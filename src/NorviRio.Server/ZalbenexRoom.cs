using System.Collections.Generic;
using System.Linq;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Logging;
using NorviRio.Core;
using SBM.Logging;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses.Server;

namespace NorviRio.Server
{
	/// <summary>
	/// One match on the game server: its game instance, its clients, and the lobby messages
	/// (join, spectate, team, loadout, chat) that turn clients into players.
	/// </summary>
	public sealed class ZalbenexRoom : ServerRoom
	{
		private const string PlayerTemplate = "PlayerController";

		private NorviRioCore _game;
		private readonly Dictionary<IServerClient, BasePlayerController> _players = new Dictionary<IServerClient, BasePlayerController>();

		/// <summary>The server that created the room.</summary>
		public ZalbenexServer GameServer { get; set; }

		public IAPIService APIService { get; set; }

		public IStorageService StorageService
		{
			get { return _game.StorageService; }
			set { _game.StorageService = value; }
		}

		public bool EnableLoadTesting
		{
			get { return _game.EnableLoadTesting; }
			set { _game.EnableLoadTesting = value; }
		}

		public bool RandomizeLoadouts { get; set; }

		public int RoomID { get; set; }

		public string RoomCode { get; set; }

		/// <summary>The match this room runs.</summary>
		public NorviRioCore GameInstance => _game;

		/// <summary>Set when the server has decided to close the room.</summary>
		public bool MarkForDelete { get; set; }

		/// <summary>Set once the room has shut down.</summary>
		public bool IsDestroyed { get; private set; }

		/// <summary>The player a client controls, or null while it only watches.</summary>
		public BasePlayerController GetPlayer(IServerClient client)
		{
			BasePlayerController player;
			_players.TryGetValue(client, out player);
			return player;
		}

		public override void Initialize(IGameServer server, int tickrate, ILog logger)
		{
			base.Initialize(server, tickrate, logger);
			_game = new NorviRioCore(null, null, this, logger as ISBMLog, server.DebugDrawer);
			_game.Tickrate = tickrate;
		}

		/// <summary>
		/// Hooks the room up to its game once the data, playlist, map and mode are loaded.
		/// </summary>
		public void InitGame()
		{
			_game.OnGameStateChanged += OnGameStateChanged;

			AddMessageListener(MsgType.MsgJoinRequest, OnJoinRequest);
			AddMessageListener(MsgType.MsgSpectateRequest, OnSpectateRequest);
			AddMessageListener(MsgType.MsgTeamChange, OnTeamChange);
			AddMessageListener(MsgType.MsgLoadout, OnLoadout);
			AddMessageListener(MsgType.MsgPlayerChat, OnPlayerChat);
			AddMessageListener(MsgType.MsgPlayerChatWindowToggled, OnChatWindowToggled);
			AddMessageListener(MsgType.MsgAvatarChanged, OnAvatarChanged);
		}

		public override void Update(float dt)
		{
			base.Update(dt);
			if (!IsDestroyed)
				_game.Tick(dt);
		}

		public override void Stop()
		{
			base.Stop();
			if (IsDestroyed)
				return;
			IsDestroyed = true;
			_game.OnGameStateChanged -= OnGameStateChanged;
			if (_game.GameMode != null)
				_game.GameMode.Teardown();
		}

		/// <summary>
		/// Whether one more client fits (players and spectators) in an open room.
		/// </summary>
		public RequestJoinError CanAddClient(IServerClient client)
		{
			if (MarkForDelete || IsDestroyed)
				return RequestJoinError.RoomClosed;
			if (Clients.Contains(client))
				return RequestJoinError.None;
			return Clients.Count < Capacity ? RequestJoinError.None : RequestJoinError.RoomFull;
		}

		/// <summary>
		/// Whether all of these clients fit in the room together.
		/// </summary>
		public bool CanAddClients(IList<IServerClient> clients)
		{
			if (MarkForDelete || IsDestroyed)
				return false;
			return Clients.Count + clients.Count <= Capacity;
		}

		private int Capacity
		{
			get
			{
				var playlist = _game.Playlist;
				return playlist == null ? int.MaxValue : playlist.MaxPlayers + playlist.MaxSpectators;
			}
		}

		protected override void OnClientRemoved(IServerClient client)
		{
			BasePlayerController player = GetPlayer(client);
			if (player != null)
				RemovePlayer(client, player);
			if (GameServer == null)
				return;
			if (MarkForDelete && Clients.Count == 0)
				GameServer.ShutdownRoom(this);
			else if (!_game.IsCustom)
				GameServer.ScaleRooms(_game.Playlist);
		}

		/// <summary>
		/// What a client reads when it enters the room (room, config, tickrate, pickups, code, custom flags, capacity).
		/// </summary>
		public override void WriteJoinPayload(IServerClient client, DataWriter writer)
		{
			var playlist = _game.Playlist;
			writer.WriteInt32(RoomID);
			writer.WriteInt32(_game.Config != null ? _game.Config.ID : 0);
			writer.WriteByte((byte)Tickrate);
			writer.WriteInt32(_game.Map != null ? _game.Map.ID : 0);
			writer.WriteByte((byte)_players.Count);
			WritePickupSchedule(writer);
			writer.WriteString(RoomCode ?? string.Empty);
			writer.WriteBool(_game.IsCustom);
			if (_game.IsCustom)
			{
				BasePlayerController player = GetPlayer(client);
				writer.WriteBool(player != null);
				if (player != null)
					writer.WriteBits((byte)player.Team, 4);
			}
			writer.WriteBool(_game.AllowSpectatorsPastSkirmish);
			writer.WriteByte((byte)(playlist != null ? playlist.MaxPlayers : 0));
		}

		/// <summary>
		/// The pickups waiting to spawn: type, timer start, spawn time and where.
		/// </summary>
		private void WritePickupSchedule(DataWriter writer)
		{
			var waiting = new List<ItemSpawner>();
			if (_game.GameMode != null)
			{
				foreach (ItemSpawner spawner in _game.GameMode.ItemSpawners)
				{
					if (spawner.ItemRef.Get() == null && spawner.SourceAnchor != null)
						waiting.Add(spawner);
				}
			}
			writer.WriteByte((byte)waiting.Count);
			foreach (ItemSpawner spawner in waiting)
			{
				writer.WriteByte((byte)spawner.SourceAnchor.ItemType);
				writer.WriteDouble(spawner.TimerStarted);
				writer.WriteDouble(spawner.ScheduledSpawnTime);
				writer.WriteSingle(spawner.SourceAnchor.Position.X, 0.1f);
				writer.WriteSingle(spawner.SourceAnchor.Position.Y, 0.1f);
			}
		}

		private void OnGameStateChanged(GameState oldState, GameState newState)
		{
			if (newState == GameState.GameOver)
				SendRoundStats();
			if (GameServer == null)
				return;
			GameServer.UpdateRoom(this, newState);
			if (newState != GameState.GameOver)
				return;
			if (MarkForDelete)
				GameServer.MergeRoom(this);
			else if (GameServer.Authenticated)
				GameServer.RefreshUserData(this, OnUserDataRefreshed);
		}

		/// <summary>
		/// Tells each player how the round went for them: won or tied, kills, deaths, assists, suicides, medals,
		/// score, accuracy (percent), best streak, valor and bounty. Online, the backend first takes each authenticated
		/// player's round (with the playlist, which says whether it is ranked, the seconds played and the directives' progress,
		/// the round's win counted, and its medals by medal and kills by weapon) and its answer, the player's valor change and
		/// inventory updates, goes out with the stats; offline they go out at once, with no inventory updates.
		/// </summary>
		private void SendRoundStats()
		{
			DirectiveManager.OnRoundOver(_game);
			IGameMode mode = _game.GameMode;
			bool tie;
			GameTeam winningTeam = GameTeam.None;
			BasePlayerController winningPlayer = null;
			if (mode.IsTeamBased)
			{
				winningTeam = mode.GetWinningTeam();
				tie = winningTeam == GameTeam.None;
			}
			else
				winningPlayer = mode.GetWinningPlayer(out tie);

			var results = new Dictionary<IServerClient, ServerUserResultInfo>();
			var submitted = new List<ServerUserResultInfo>();
			foreach (var pair in _players)
			{
				BasePlayerController player = pair.Value;
				var result = new ServerUserResultInfo
				{
					UserID = player.UserID,
					PlaylistID = _game.Playlist != null ? _game.Playlist.ID : 0,
					Won = !tie && (mode.IsTeamBased ? player.Team == winningTeam : player == winningPlayer),
					Tie = tie,
					Kills = player.Kills,
					Deaths = player.Deaths,
					Assists = player.Assists,
					Suicides = player.Suicides,
					Medals = player.MedalsEarned,
					Score = player.Score,
					Accuracy = (int)(player.Accuracy * 100f),
					BestKillStreak = player.BestKillSpree,
					HasBounty = player.BountyResult.HasValue,
					KilledBounty = player.BountyResult.HasValue && player.BountyResult.Value.WonBounty,
					TimePlayed = (int)player.TimePlaying,
					Directives = player.RoundDirectiveProgresses.Where(p => p.DirectiveID > 0)
						.Select(p => new AssignedDirectiveData { ID = p.DirectiveID, ProgressAmount = p.Progress }).ToArray(),
					MedalAmounts = player.RoundMedals.Select(m => new UserMedalData { ID = m.Key, Amount = m.Value }).ToArray(),
					WeaponKills = player.RoundWeaponKills.Select(w => new PlayerWeaponData { ID = w.Key, WeaponKills = w.Value }).ToArray()
				};
				results[pair.Key] = result;
				ServerUser user = GameServer != null ? GameServer.GetUserData(pair.Key) : null;
				if (user != null && user.IsAuthenticated)
					submitted.Add(result);
			}
			_game.ClearAllBounties();

			if (submitted.Count == 0 || !GameServer.Authenticated)
			{
				SendRoundStats(results, null);
				return;
			}
			APIService.SubmitResults(submitted, response =>
			{
				if (!response.Success)
					Logger.LogWarning("Failed to submit the round results: {0}", response.StatusCode);
				if (!IsDestroyed)
					SendRoundStats(results, response.Success ? response : null);
			});
		}

		private void SendRoundStats(Dictionary<IServerClient, ServerUserResultInfo> results, ServerUserResultsResponse rewards)
		{
			foreach (var pair in results)
			{
				// A player who left while the backend answered gets nothing
				BasePlayerController player = GetPlayer(pair.Key);
				if (player == null)
					continue;
				ServerUserResultInfo result = pair.Value;
				int index = rewards != null ? rewards.IndexOf(result.UserID) : -1;
				InventoryUpdate[] updates = index >= 0 && rewards.Data[index].InventoryUpdates != null ? rewards.Data[index].InventoryUpdates : new InventoryUpdate[0];
				player.ValorDelta = index >= 0 ? rewards.Data[index].ValorDelta : 0;

				var writer = BeginMessage(MsgType.MsgRoundStats);
				writer.WriteBool(result.Won);
				writer.WriteBool(result.Tie);
				writer.WriteInt32(result.Kills);
				writer.WriteInt32(result.Deaths);
				writer.WriteInt32(result.Assists);
				writer.WriteInt32(result.Suicides);
				writer.WriteInt32(result.Medals);
				writer.WriteInt32(result.Score);
				writer.WriteInt32(result.Accuracy);
				writer.WriteInt32(result.BestKillStreak);
				writer.WriteInt32(player.ValorDelta);
				writer.WriteBool(result.HasBounty);
				writer.WriteBool(result.KilledBounty);
				writer.WriteByte((byte)updates.Length);
				foreach (InventoryUpdate update in updates)
					WriteInventoryUpdate(writer, update);
				EndMessage(pair.Key, writer, QoSChannel.Reliable);
			}
		}

		/// <summary>
		/// An inventory update as the client reads it: the path, a 2-bit type (0 a whole number or a flag, 1 a
		/// fraction, 2 a string) and the value.
		/// </summary>
		private static void WriteInventoryUpdate(DataWriter writer, InventoryUpdate update)
		{
			writer.WriteString(update.Path);
			if (update.Amount is string text)
			{
				writer.WriteBits(2, 2);
				writer.WriteString(text);
			}
			else if (update.Amount is double || update.Amount is float)
			{
				writer.WriteBits(1, 2);
				writer.WriteDouble(System.Convert.ToDouble(update.Amount));
			}
			else
			{
				writer.WriteBits(0, 2);
				writer.WriteInt32(System.Convert.ToInt32(update.Amount));
			}
		}

		/// <summary>
		/// After a round the platform's view of the users (directives, loadouts, bounty) is taken over by their players.
		/// </summary>
		private void OnUserDataRefreshed(bool success)
		{
			if (!success || IsDestroyed)
				return;
			foreach (var pair in _players)
			{
				ServerUser user = GameServer.GetUserData(pair.Key);
				if (user == null || user.Data == null)
					continue;
				pair.Value.InitDirectives(user.Data);
				pair.Value.Loadouts.Clear();
				AddLoadouts(pair.Value, user.Data.Loadout);
				_game.SendLoadouts(pair.Value);
				_game.ScheduleBounty(pair.Value, user.Data);
			}
		}

		protected override void OnClientAdded(IServerClient client)
		{
			if (GameServer != null && !_game.IsCustom)
				GameServer.ScaleRooms(_game.Playlist);
		}

		private void OnJoinRequest(IServerClient sender, DataReader reader)
		{
			GameTeam preferredTeam = (GameTeam)(byte)reader.ReadBits(4);

			JoinGameStatus status = JoinGameStatus.Approved;
			if (GetPlayer(sender) != null)
				status = JoinGameStatus.AlreadyJoined;
			else if (MarkForDelete || IsDestroyed)
				status = JoinGameStatus.RoomClosed;
			else if (_game.GameMode != null && _game.GameMode.State == GameState.GameOver)
				status = JoinGameStatus.GameOver;
			else if (_game.Playlist != null && _game.HumanPlayerCount >= _game.Playlist.MaxPlayers)
				status = JoinGameStatus.RoomFull;

			if (status != JoinGameStatus.Approved)
			{
				var deny = BeginMessage(MsgType.MsgJoinRequestResponse);
				deny.WriteBool(false);
				deny.WriteByte((byte)status);
				EndMessage(sender, deny, QoSChannel.Reliable);
				return;
			}

			BasePlayerController player = AddPlayer(sender, preferredTeam);

			var grant = BeginMessage(MsgType.MsgJoinRequestResponse);
			grant.WriteBool(true);
			grant.WriteUInt16(player.PlayerID);
			EndMessage(sender, grant, QoSChannel.Reliable);

			BalanceBots();
		}

		private BasePlayerController AddPlayer(IServerClient client, GameTeam preferredTeam)
		{
			ServerUser user = GameServer != null ? GameServer.GetUserData(client) : null;
			int userID = GameServer != null ? GameServer.GetUserID(client) : -1;
			string name = user != null && user.Data != null ? user.Data.Alias : "Player " + client.ClientID;

			var template = _game.Engine.EntityTable.FindByName<BasePlayerController>(PlayerTemplate);
			int avatarID = user != null && user.Data != null ? user.Data.AvatarID : 0;
			BasePlayerController player = _game.CreatePlayer(template, name, avatarID, userID, preferredTeam, client);
			if (user != null && user.Data != null)
			{
				player.InitDirectives(user.Data);
				player.EquippedPerk = _game.GameData.GetPerk(user.Data.PerkID);
				AddLoadouts(player, user.Data.Loadout);
				_game.ScheduleBounty(player, user.Data);
			}
			_game.Spawn(player);
			_players[client] = player;
			_game.SendLoadouts(player);
			return player;
		}

		/// <summary>
		/// The player's loadouts: the user's own, or random weapons when the server randomizes them.
		/// </summary>
		private void AddLoadouts(BasePlayerController player, List<UserLoadoutData> loadouts)
		{
			if (loadouts == null)
				return;
			IDataService data = _game.GameData;
			foreach (UserLoadoutData loadout in loadouts)
			{
				Weapon primary = data.GetWeapon(loadout.PrimaryID);
				Weapon secondary = data.GetWeapon(loadout.SecondaryID);
				if (RandomizeLoadouts)
				{
					primary = _game.RandomWeapon(true) ?? primary;
					secondary = _game.RandomWeapon(false) ?? secondary;
				}
				if (primary != null && secondary != null)
					player.Loadouts.Add(new LoadoutInfo(primary, secondary));
			}
		}

		private void RemovePlayer(IServerClient client, BasePlayerController player)
		{
			_players.Remove(client);
			_game.RemovePlayer(player);
			BalanceBots();
		}

		/// <summary>
		/// Keeps a match that humans play at its playlist's minimum of players: bots take the places
		/// no human has taken, and leave as humans come (all of them once the last human has left).
		/// </summary>
		private void BalanceBots()
		{
			var playlist = _game.Playlist;
			if (playlist == null || IsDestroyed)
				return;
			int humans = _game.HumanPlayerCount;
			int wanted = humans > 0 ? System.Math.Max(0, playlist.MinPlayers - humans) : 0;
			var bots = new List<BotPlayerController>();
			foreach (BasePlayerController player in _game.Players)
			{
				if (player is BotPlayerController bot)
					bots.Add(bot);
			}
			for (int i = bots.Count; i < wanted; i++)
			{
				if (_game.AddBot() == null)
					break;
			}
			for (int i = bots.Count - 1; i >= wanted; i--)
				_game.RemovePlayer(bots[i]);
		}

		private void OnSpectateRequest(IServerClient sender, DataReader reader)
		{
			bool approved = _game.AllowSpectatorsPastSkirmish || _game.GameMode == null || !_game.GameMode.State.IsInProgress();
			if (approved)
			{
				BasePlayerController player = GetPlayer(sender);
				if (player != null)
					RemovePlayer(sender, player);
			}
			var response = BeginMessage(MsgType.MsgSpectateRequestResponse);
			response.WriteBool(approved);
			EndMessage(sender, response, QoSChannel.Reliable);
		}

		private void OnTeamChange(IServerClient sender, DataReader reader)
		{
			ushort playerID = reader.ReadUInt16();
			GameTeam team = (GameTeam)(byte)reader.ReadBits(4);
			BasePlayerController player = GetPlayer(sender);
			if (player == null || player.PlayerID != playerID)
				return;
			player.SwitchTeam(team);
		}

		private void OnLoadout(IServerClient sender, DataReader reader)
		{
			ushort playerID = reader.ReadUInt16();
			int index = reader.ReadByte();
			BasePlayerController player = GetPlayer(sender);
			if (player == null || player.PlayerID != playerID)
				return;
			player.SelectLoadout(index);
			// A player who picks a loadout while the match is being played enters it at once
			if (player.ControlledEntity == null && _game.GameMode != null && _game.GameMode.State.IsGameplay())
				_game.CreatePawn(player);
		}

		private void OnPlayerChat(IServerClient sender, DataReader reader)
		{
			bool registered = reader.ReadBool();
			ushort playerID = reader.ReadUInt16();
			string text = reader.ReadString();
			ushort userID = registered ? (ushort)0 : reader.ReadUInt16();

			BasePlayerController player = GetPlayer(sender);
			ServerUser user = GameServer != null ? GameServer.GetUserData(sender) : null;
			string userName = player != null ? player.Name : (user != null && user.Data != null ? user.Data.Alias : string.Empty);

			// An administrator's command line (anyone's, where the server allows cheats to all) runs on the room's game; it
			// goes to the chat as any line
			bool mayCheat = GameServer != null && GameServer.GlobalCheatsEnable || user != null && user.Data != null && user.Data.IsAdmin != 0;
			if (mayCheat && _game.Engine.IsCommandString(text))
				_game.Engine.ExecuteCommand(text);

			var relay = BeginMessage(MsgType.MsgPlayerChat);
			relay.WriteBool(registered);
			relay.WriteUInt16(playerID);
			relay.WriteString(text);
			relay.WriteString(userName);
			if (!registered)
				relay.WriteUInt16(userID);
			EndMessage(relay, QoSChannel.Reliable);
		}

		private void OnChatWindowToggled(IServerClient sender, DataReader reader)
		{
			ushort playerID = reader.ReadUInt16();
			bool enabled = reader.ReadBool();
			BasePlayerController player = GetPlayer(sender);
			if (player == null || player.PlayerID != playerID)
				return;
			var relay = BeginMessage(MsgType.MsgPlayerChatWindowToggled);
			relay.WriteUInt16(playerID);
			relay.WriteBool(enabled);
			EndMessage(relay, QoSChannel.Unreliable);
		}

		private void OnAvatarChanged(IServerClient sender, DataReader reader)
		{
			ushort playerID = reader.ReadUInt16();
			ushort avatarID = reader.ReadUInt16();
			BasePlayerController player = GetPlayer(sender);
			if (player == null || player.PlayerID != playerID)
				return;
			var relay = BeginMessage(MsgType.MsgAvatarChanged);
			relay.WriteUInt16(playerID);
			relay.WriteUInt16(avatarID);
			EndMessage(relay, QoSChannel.Reliable);
		}
	}
}
