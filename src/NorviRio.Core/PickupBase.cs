/*
 * Defines a physics-driven pickup that falls, bounces and comes to rest, and that players collect
 * by touching it. Every context runs the motion in Update; only the server runs the despawn timer
 * and the touch test, then announces a collection with a reliable message. The entity state
 * carries whether the pickup was dropped (it has no spawn anchor) and its velocity, so a client
 * receiving a dropped pickup wakes it and simulates the same motion locally.
 */
using NorviRio.Data;
using Neon.Core.IO;
using Neon.Core.Server;
using Newtonsoft.Json;
using Neon.Core.Entities;
using Neon.Core;
using Neon.Core.GameEngine;

namespace NorviRio.Core
{
    public class PickupBase : PropEntity<PickupBase, PickupEntityNetState>, ITargetable
    {
        public const float GRAVITY = 10f;
        public const float BOUNCE = 0.5f;
        public const float COLLISION_RADIUS = 1f;
        public const float PICKUP_RADIUS = 0.50f;
        public const float SLOPE_LIMIT = 60f;

        public float Duration;
        public SpawnItemType PickupType { get { return _pickupType; } }
        protected SpawnItemType _pickupType;

        [JsonIgnore]
        public ItemSpawnAnchor SourceAnchor
        {
            get { return _spawnAnchor; }
            set { _spawnAnchor = value; }
        }
        protected ItemSpawnAnchor _spawnAnchor;

        [JsonIgnore]
        public bool Sleeping
        {
            get { return _isSleeping; }
            set { _isSleeping = value; }
        }
        private bool _isSleeping;

        [JsonIgnore]
        public Vector2D Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }
        private Vector2D _velocity;
        private float _sleepTimer;

        [JsonIgnore]
        public double DespawnTime
        {
            get { return _despawnTime; }
            set { _despawnTime = value; }
        }
        private double _despawnTime;

        [JsonIgnore]
        public float TotalAggro { get; set; }

        [JsonIgnore]
        public TargetSlotManager SlotManager { get { return _slotManager; } }
        private TargetSlotManager _slotManager = new TargetSlotManager();

        /// <summary>
        /// On the server the answer comes from the anchor itself; clients only know the IsDropped
        /// flag copied in SetEntityState.
        /// </summary>
        [JsonIgnore]
        public bool WasDropped
        {
            get
            {
                if (Context == GameContext.Server)
                    return _spawnAnchor == null;

                return _wasDropped;
            }
        }
        private bool _wasDropped;

        public override int GetUpdatePriority(IServerClient client)
        {
            return -1;
        }

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);
            state.IsDropped = _spawnAnchor == null;

            state.VelX = _velocity.X;
            state.VelY = _velocity.Y;

            return state;
        }

        /// <summary>
        /// Only dropped pickups take the replicated velocity and are woken; anchored ones keep
        /// whatever local physics state they had.
        /// </summary>
        public override void SetEntityState(PickupEntityNetState state, double timestamp)
        {
            base.SetEntityState(state, timestamp);

            _wasDropped = state.IsDropped;
            if (state.IsDropped)
            {
                _isSleeping = false;
                _velocity.X = state.VelX;
                _velocity.Y = state.VelY;
            }
        }

        /// <summary>
        /// Resets the pickup to rest, with no anchor and no targets. A despawn time of -1 turns the
        /// timer off, because OnServerUpdate only checks it when it is above zero.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            _isSleeping = true;
            _velocity = Vector2D.Zero;
            _despawnTime = -1;
            _spawnAnchor = null;
            SlotManager.Clear();
        }

        /// <summary>
        /// Sleeping pickups skip all motion. Awake ones sweep a circle of COLLISION_RADIUS along
        /// this frame's step.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            if (!_isSleeping)
            {
                Vector2D posA = Position;
                Vector2D posB = Position + (_velocity * dt);
                // The step is taken before the sweep because the sweep receives both points by
                // ref.
                Vector2D delta = posB - posA;

                if (GameInstance.GameArena.SweepCircle(ref posA, ref posB, COLLISION_RADIUS, -1, out RayHit2D hit))
                {
                    // On a hit the pickup moves hit.Distance along the step direction. Its
                    // velocity is reflected off the surface and cut to a quarter, so a speed of 8
                    // leaves at 2.
                    Position = posA + delta.Normalized * hit.Distance;
                    _velocity = Vector2D.Reflect(_velocity, hit.Normal) * 0.25f;
                }
                else
                {
                    Position = posB;
                }

                // Gravity is applied after the move, so it first affects the next frame's step.
                _velocity.Y -= GRAVITY * dt;

                // The timer only counts frames in which the position did not change, and any
                // movement resets it. It is compared with BOUNCE (0.5), so with dt 0.1 the pickup
                // sleeps after about six still frames.
                if ((Position - posA).SquareMagnitude <= float.Epsilon)
                {
                    _sleepTimer += dt;
                    if (_sleepTimer > BOUNCE)
                    {
                        _isSleeping = true;
                    }
                }
                else
                {
                    _sleepTimer = 0;
                }
            }
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // The despawn check runs first and returns after Destroy, so an expired pickup is
            // never tested for collection.
            if (_despawnTime > 0 && Engine.NetworkTime >= _despawnTime)
            {
                OnPickupDespawn();
                Engine.ServerContext.Despawn(this);
                Destroy();
                return;
            }

            // Pawns are tested in list order and the first one that touches the pickup collects
            // it. Dead damageable pawns are skipped, and pawns that are not ICircleTestable are
            // never tested.
            for (int i = 0; i < GameInstance.Pawns.Count; i++)
            {
                IPlayableEntity pawn = GameInstance.Pawns[i];
                if (pawn is IDamageable && !(pawn as IDamageable).IsAlive)
                    continue;

                if (!CanPickUp(pawn))
                    continue;

                if (!(pawn is ICircleTestable pawnTestable))
                    continue;

                if (pawnTestable.IntersectCircle(Position, PICKUP_RADIUS))
                {
                    OnPickedUp(pawn);
                    Engine.ServerContext.Despawn(this);
                    Destroy();
                    return;
                }
            }
        }

        public virtual void OnPickedUp(IPlayableEntity pawn)
        {
            // The collect message is sent only for pawns that have an owner, but the caller
            // despawns the pickup either way.
            if (pawn is IOwnableEntity ownable)
            {
                DataWriter writer = Engine.ServerContext.BeginMessage((ushort)NetworkMessages.PickupCollect);
                writer.WriteUInt16(ownable.Owner.PlayerID);
                writer.WriteUInt16((ushort)_pickupType);
                writer.WriteSingle(Position.X, 0.1f);
                writer.WriteSingle(Position.Y, 0.1f);
                bool hasDuration = Duration > 0f;
                writer.WriteBool(hasDuration);
                // Duration is cast to short, so 12.7 is sent as 12.
                writer.WriteInt16((short)Duration);
                writer.WriteBool(_spawnAnchor != null);
                if (_spawnAnchor != null)
                    writer.WriteDouble(Engine.NetworkTime + _spawnAnchor.RespawnTime);
                Engine.ServerContext.EndMessage(writer, Neon.Core.QoSChannel.Reliable);
            }
        }

        /// <summary>
        /// Subclasses override this to refuse some pawns; here every pawn may collect.
        /// </summary>
        public virtual bool CanPickUp(IPlayableEntity pawn)
        {
            return true;
        }

        public virtual void OnPickupDespawn()
        {
        }
    }
}
