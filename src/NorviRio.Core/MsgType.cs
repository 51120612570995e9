namespace NorviRio.Core
{
	/// <summary>
	/// Ids of the game's own messages between client and server (Neon's built-in ids, such as player input = 1, are Neon's).
	/// The numbers the simulation writes as literals (18, 19, 21, 25, 35, 40, 42) are fixed here; 15 and 16 are the matchmaker's.
	/// </summary>
	public static class MsgType
	{
		// Client -> server
		public const ushort MsgJoinRequest = 2;
		public const ushort MsgSpectateRequest = 4;
		public const ushort MsgTeamChange = 6;
		public const ushort MsgLoadout = 7;
		public const ushort MsgPlayerReady = 11;
		public const ushort MsgAvatarChanged = 12;
		public const ushort MsgMapVoteCandidateRequest = 13;
		public const ushort MsgMapVote = 17;

		// Both ways
		public const ushort MsgPlayerChat = 9;
		public const ushort MsgPlayerChatWindowToggled = 10;

		// Server -> client
		public const ushort MsgJoinRequestResponse = 3;
		public const ushort MsgSpectateRequestResponse = 5;
		public const ushort MsgPlayerLoadout = 8;
		public const ushort MsgMapVoteCandidateResponse = 14;
		public const ushort MsgMapVotesUpdated = 20;
		public const ushort MsgSpreeStarted = 18;
		public const ushort MsgSpreeEnded = 19;
		public const ushort MsgGetAward = 22;
		public const ushort MsgPlayerDamaged = 21;
		public const ushort MsgPlayerKilled = 23;
		public const ushort MsgPickup = 24;
		public const ushort MsgAirstrikeStarted = 26;
		public const ushort MsgJumperHit = 25;
		public const ushort MsgRoundStats = 27;
		public const ushort MsgSpectatorList = 28;
		public const ushort MsgBountyAvailable = 29;
		public const ushort MsgBountyCompleted = 30;
		public const ushort MsgBountyLost = 31;
		public const ushort MsgReceivedScheduledPickupSpawns = 32;
		public const ushort MsgBombDropped = 33;
		public const ushort MsgBombPickedUp = 34;
		public const ushort MsgBombScored = 38;
		public const ushort MsgPerkActivated = 35;
		public const ushort MsgRobotDamageResult = 36;
		public const ushort MsgPlayerDamagePush = 37;
		public const ushort MsgBombReset = 40;
		public const ushort MsgDestroyProjectile = 42;
	}

	/// <summary>
	/// Messages the simulation sends from the server, and those it receives there.
	/// </summary>
	public enum ServerMessageType : ushort
	{
		PlayerInput = Neon.Core.BuiltInMessageTypes.PlayerInput,
		RequestMapVotes = MsgType.MsgMapVoteCandidateRequest,
		MapVote = MsgType.MsgMapVote,
		FlagIsReadySet = MsgType.MsgPlayerReady,
		Death = MsgType.MsgPlayerKilled,
		ScoreAward = MsgType.MsgGetAward,
		StartStrike = MsgType.MsgAirstrikeStarted,
		Bounty = MsgType.MsgBountyCompleted,
		VoteResponse = MsgType.MsgMapVoteCandidateResponse,
		VoteCountUpdate = MsgType.MsgMapVotesUpdated,
	}

	/// <summary>
	/// Messages the simulation listens for on the client.
	/// </summary>
	public enum ClientMessageType : ushort
	{
		// Its layout (victim, instigator, weapon, projectile, push, pusher) differs from MsgPlayerDamaged's, so it has an id of its own.
		PlayerDamage = MsgType.MsgPlayerDamagePush,
	}

	/// <summary>
	/// Messages of the bomb game mode.
	/// </summary>
	public enum GameMessageType : ushort
	{
		BombCaptured = MsgType.MsgBombScored,
		BombDropped = MsgType.MsgBombDropped,
		BombGrabbed = MsgType.MsgBombPickedUp,
	}

	/// <summary>
	/// Messages of the pickups.
	/// </summary>
	public enum NetworkMessages : ushort
	{
		PickupCollect = MsgType.MsgPickup,
	}

	/// <summary>
	/// Messages of the robots.
	/// </summary>
	public enum ZalbenexPackets : ushort
	{
		DamageResult = MsgType.MsgRobotDamageResult,
	}
}
