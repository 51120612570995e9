/*
 * Turns a bomb carrier's arrival into a capture. On each server update it scans every pawn, and
 * any character that carries a bomb, shares a team bit with this point and stands inside the
 * radius triggers a PlayerCapturedBombMessage to the game mode and loses the bomb. The point's
 * team is replicated through its net state and drawn as a debug label on clients.
 */
using Source.Core.WebServices.Data;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using NorviRio.Data;
using Newtonsoft.Json;

namespace NorviRio.Core
{
    public class BombCapturePointEntity : PropEntity<BombCapturePointEntity, BombCapturePointNetState>
    {
        /// <summary>
        /// The radius is compared squared against the squared distance, so a carrier strictly
        /// within 2 units of the point captures, and one at exactly 2 units does not.
        /// </summary>
        public float CAPTURE_POINT_RADIUS = 2.0f;

        private GameTeam _team;
        [JsonIgnore]
        public GameTeam Team { get { return _team; } set { _team = value; } }

        public BombCapturePointEntity() { }

        public override void OnStart()
        {
            base.OnStart();

            // The point starts as GameTeam.All, so until a net state sets a team, CompareTeam
            // matches any carrier whose team has a nonzero bit.
            _team = GameTeam.All;
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            var pawns = GameInstance.Pawns;
            int count = pawns.Count;
            for(int i = 0; i < count; ++i)
            {
                CharacterEntity character = pawns[i] as CharacterEntity;
                if (character == null || character.IsCarryingBomb == false)
                    continue;

                if (CompareTeam(character.Owner.Team) == true)
                {
                    float sqrDist = (this.Position - character.Position).SquareMagnitude;
                    if(sqrDist < CAPTURE_POINT_RADIUS * CAPTURE_POINT_RADIUS)
                    {
                        GameInstance.GameMode.SendMessage(new PlayerCapturedBombMessage() { Character = character, CapturePoint = this });
                        // Clearing the flag after sending the message stops the same carrier from
                        // capturing again on the next update.
                        character.IsCarryingBomb = false;
                    }
                }
            }
        }

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            var state = base.GetEntityState<StateType>(targetClient, isInitialState);
            // Only the low four bits of the team value are written into the replicated state.
            state.Team = (uint)_team & 15u;
            return state;
        }

        public override void SetEntityState(BombCapturePointNetState state, double timestamp)
        {
            base.SetEntityState(state, timestamp);

            _team = (GameTeam)state.Team;
        }

        public override void DrawDebugOverlay()
        {
            base.DrawDebugOverlay();
            if (Context == GameContext.GameClient)
            {
                DebugDrawer.DrawLabel(Position.X, Position.Y, _team.ToString());
            }
        }

        /// <summary>
        /// Checks if this capture point is relevant to a specific team
        /// </summary>
        public bool CompareTeam(GameTeam team)
        {
            return (((byte)_team & (byte)team) != 0);
        }
    }
}
