/*
 * Runs a capture-the-bomb team mode. A neutral bomb spawns at a random anchor tagged BombSpawn,
 * players grab, drop and capture it, and each capture scores for the carrier's team. Three message
 * handlers keep _bombInstance and _bombCarrier current and broadcast reliable events carrying the
 * player's ID. GameTick reads both references and spawns a new bomb when neither exists. The
 * server creates capture point entities on start and removes them on destroy, leaving an
 * in-progress phase removes any loose bomb, and a tie at time-out goes to sudden death.
 */
using System.Collections.Generic;
using NorviRio.Data;
using Neon.Core;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	public class GameModeCaptureTheNuke : GameModeTeamBase<GameModeCaptureTheNuke, GameModeNetState>,
		IMessageHandler<DropBombMessage>,
		IMessageHandler<PlayerGrabbedBombMessage>,
		IMessageHandler<PlayerCapturedBombMessage>
	{
		/// <summary>
		/// BOMB_SPAWN_TIME is the delay after the bomb is neither loose nor carried before a new
		/// one spawns; BOMB_DESTROY_TIME is passed to SetResetTime on a dropped bomb.
		/// </summary>
		public const float BOMB_SPAWN_TIME = 5;
		public const float BOMB_DESTROY_TIME = 5;
		
		/// <summary>
		/// The last network time a bomb existed or was carried; GameTick refreshes it.
		/// </summary>
		private double _timeLastHadBomb;
		private List<SceneAnchor> _bombSpawns = new List<SceneAnchor>();
		private GameEntityReference<BombPickup> _bombInstance = null;
		private GameEntityReference<CharacterEntity> _bombCarrier = null;
		
		private List<BombCaptureAnchor> _bombCaptureAnchors = new List<BombCaptureAnchor>();
		private List<BombCapturePointEntity> _bombCapturePoints = new List<BombCapturePointEntity>();

		public override bool OvertimeIsSuddenDeath
		{
			get
			{
				return true;
			}
		}

		public void ReceiveMessage(PlayerCapturedBombMessage message)
		{
			this._bombCarrier = null;
			// Clears the carrier and scores for the carrier owner's team.
			this.AddScore(message.Character.Owner.Team);
			
			// When the point is open to all teams, the point just used goes to the capturing team
			// and every other point to the opposing team. For example, a Team2 capture at point A
			// makes A Team2 and the rest Team1.
			if (message.CapturePoint.Team == GameTeam.All)
			{
				GameTeam capturingTeam = message.Character.Owner.Team;
				// Any capturing team other than Team1 maps to Team1 as the next team.
				GameTeam nextTeam = capturingTeam == GameTeam.Team1 ? GameTeam.Team2 : GameTeam.Team1;
				for (int i = 0; i < this._bombCapturePoints.Count; ++i)
				{
					BombCapturePointEntity capturePoint = this._bombCapturePoints[i];
					capturePoint.Team = capturePoint == message.CapturePoint ? capturingTeam : nextTeam;
				}
			}
			
			var writer = this.Engine.ServerContext.BeginMessage((ushort)GameMessageType.BombCaptured);
			writer.WriteUInt16(message.Character.Owner.PlayerID);
			this.Engine.ServerContext.EndMessage(writer, QoSChannel.Reliable);
		}

		public void ReceiveMessage(DropBombMessage message)
		{
			// Creates a new loose bomb at the pawn's position, moving with the message velocity
			// and awake, and makes it the tracked instance in place of any carrier.
			var bombPickup = this.GameInstance.Instantiate<BombPickup>("NeutralBombPickup");
			bombPickup.Position = message.DropFromPawn.Position;
			bombPickup.Velocity = message.Velocity;
			bombPickup.Sleeping = false;
			bombPickup.SetResetTime(BOMB_DESTROY_TIME);
			bombPickup.Duration = 0;
			bombPickup.SetHolder(message.DropFromPawn);
			
			this.Engine.ServerContext.Spawn(bombPickup);

			this._bombCarrier = null;
			this._bombInstance = bombPickup;

			if (message.DropFromPawn != null)
			{
				var writer = this.Engine.ServerContext.BeginMessage((ushort)GameMessageType.BombDropped);
				writer.WriteUInt16(message.DropFromPawn.Owner.PlayerID);
				this.Engine.ServerContext.EndMessage(writer, QoSChannel.Reliable);
			}
		}

		public void ReceiveMessage(PlayerGrabbedBombMessage message)
		{
			// Recording the carrier makes GameTick treat the bomb as present while it is held.
			this._bombCarrier = message.Character;

			var writer = this.Engine.ServerContext.BeginMessage((ushort)GameMessageType.BombGrabbed);
			writer.WriteUInt16(message.Character.Owner.PlayerID);
			this.Engine.ServerContext.EndMessage(writer, QoSChannel.Reliable);
		}

		public override void OnStart()
		{
			// The base OnStart registers the mode and runs Initialize before bomb anchors are
			// gathered.
			base.OnStart();
			
			this._bombSpawns.Clear();
			this.GameInstance.GameArena.FindAnchorsWithTag("BombSpawn", this._bombSpawns);

			if (this._bombSpawns.Count == 0)
			{
				this.Logger.LogError("Map has no bomb spawns!");
			}
			
			// Only the server creates capture point entities, one per BombCaptureAnchor, and
			// spawns each one.
			if (this.Context == GameContext.Server)
			{
				this._bombCaptureAnchors.Clear();
				this.GameInstance.GameArena.FindAnchorsOfType<BombCaptureAnchor>(this._bombCaptureAnchors);

				this._bombCapturePoints.Clear();
				for (int i = 0; i < this._bombCaptureAnchors.Count; ++i)
				{
					var pickup = this.GameInstance.Instantiate<BombCapturePointEntity>("BombCapturePoint");
					pickup.Position = this._bombCaptureAnchors[i].Position;
					this._bombCapturePoints.Add(pickup);
					this.Engine.ServerContext.Spawn(pickup);
				}
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			
			// Server only: each capture point is despawned from the network, then destroyed.
			if (this.Context == GameContext.Server)
			{
				for (int i = 0; i < this._bombCapturePoints.Count; ++i)
				{
					this.Engine.ServerContext.Despawn(this._bombCapturePoints[i]);
					this._bombCapturePoints[i].Destroy();
				}
				this._bombCapturePoints.Clear();
			}
		}

		protected override void OnStateChanged(GameState newState)
		{
			// This runs before State updates. Entering Progress starts the bomb timer, so the
			// first bomb appears about BOMB_SPAWN_TIME after the match starts.
			base.OnStateChanged(newState);

			if (newState == GameState.Progress)
			{
				this._timeLastHadBomb = this.Engine.NetworkTime;
			}
			
			// Leaving the in-progress phases removes a loose bomb; a carried bomb is not touched
			// here.
			if (!newState.IsInProgress())
			{
				BombPickup bomb = this._bombInstance.Get();
				if (bomb != null)
				{
					this.Engine.ServerContext.Despawn(bomb);
					bomb.Destroy();
				}
			}
		}

		public override void GameTick(float dt)
		{
			base.GameTick(dt);

			// The bomb counts as hidden only when neither the loose bomb nor the carrier reference
			// resolves to an entity.
			bool bombHidden = this._bombInstance.Get() == null && this._bombCarrier.Get() == null;
			if (bombHidden)
			{
				// If the bomb was last present at 100, a new one spawns once network time passes
				// 105.
				if (this.Engine.NetworkTime > this._timeLastHadBomb + BOMB_SPAWN_TIME)
				{
					this.SpawnBomb();
				}
			}
			else
			{
				this._timeLastHadBomb = this.Engine.NetworkTime;
			}
		}

		private void SpawnBomb()
		{
			if (this._bombSpawns.Count == 0)
			{
				return;
			}
			
			this.Logger.Log("Spawning bomb");
			// Next(0, count) picks an index from 0 up to count minus 1.
			SceneAnchor bombAnchor = this._bombSpawns[this.GameInstance.RNG.Next(0, this._bombSpawns.Count)];
			var pickup = this.GameInstance.Instantiate<BombPickup>("NeutralBombPickup");
			pickup.Position = bombAnchor.Position;
			this.Engine.ServerContext.Spawn(pickup);
			this._bombInstance = pickup;
		}
	}
}
