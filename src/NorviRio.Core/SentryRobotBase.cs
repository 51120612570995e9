/*
 * Implements a networked sentry robot that falls under gravity, picks the nearest visible enemy,
 * aims with a PID-controlled turret angle and fires queued projectiles from a WeaponContext. On
 * the server, OnServerUpdate runs physics, targeting and firing. It records each tick into a
 * rewind buffer that Rewind/Restore use for lag compensation, and drives a two-stage expiry:
 * expire, then explode after POST_EXPIRE_DESPAWN_TIME. Clients receive position, angle, shot count
 * and the destroyed flag through GetEntityState/SetEntityState and render by interpolating between
 * buffered snapshots in OnClientUpdate. OnStart must run before any update, because the physics
 * controller and weapon it creates are used unguarded there.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Neon.Core.GameEngine;
using Neon.Core.Entities;
using Neon.Core.Server;
using Neon.Core.Attributes;
using NorviRio.Data;
using NorviRio.Core.Utils;

namespace NorviRio.Core
{
    public class SentryRobotBase : ActorEntity<SentryRobotBase, SentryRobotNetState>, IMoveableEntity, IRewindableEntity, IAimingEntity, ILogicalEntity
    {
        /// <summary>
        /// Capacity of the client snapshot buffer filled by SetEntityState; once full, the oldest
        /// snapshot is shifted out.
        /// </summary>
        protected const int STATE_BUFFER_SIZE = 32;
        /// <summary>
        /// Capacity of the server rewind history; at one entry per server update, this bounds how
        /// far back Rewind can reach.
        /// </summary>
        protected const int REWIND_BUFFER_SIZE = 256;
        public float POST_EXPIRE_DESPAWN_TIME = 2f;

        const int WEAPON_MOD_NONE = 0;

        public float Gravity;
        public bool EnableSleeping = false;
        public float SlopeLimit = 60f;
        public float CollisionRadius;
        public float InterpolationBackTime;
        public bool AllowAddForce;
        public float MinAimAngle = -90f;
        public float MaxAimAngle = 90f;
        public float ShootVerticalOffset = 0.3f;
        public int WeaponID;

        /* Core stuff */
        protected Vector2D _velocity;
        /// <summary>
        /// Set by SimulatePhysics only when the controller hit ground flatter than SlopeLimit;
        /// while true, vertical velocity is pinned to -1.
        /// </summary>
        protected bool _grounded;
        protected bool _sleeping;
        protected bool _ghosted;
        /// <summary>
        /// Set once the explode time has passed; from then on the server update only waits for the
        /// final despawn time.
        /// </summary>
        protected bool _expired;

        #region Networking
        protected struct SentryState
        {
            public Vector2D Pos;
            public float Angle;
            public double Timestamp;
        }
        /// <summary>
        /// Client-side snapshots in arrival order, oldest first, each stamped with the timestamp
        /// passed to SetEntityState.
        /// </summary>
        protected SentryState[] _stateBuffer = new SentryState[STATE_BUFFER_SIZE];
        protected int _stateBufferCount = 0;
        /// <summary>
        /// Server-side history of this sentry's position and angle, one entry per server update,
        /// oldest first.
        /// </summary>
        SentryState[] _rewindBuffer = new SentryState[REWIND_BUFFER_SIZE];
        int _rewindBufferCount = 0;
        /// <summary>
        /// Holds the live position between a Rewind and the matching Restore; while it is non-null,
        /// further Rewind calls keep the first saved value.
        /// </summary>
        SentryState? _restoreState;
        #endregion
        [JsonIgnore]
        public bool Grounded { get { return _grounded; } }
        [JsonIgnore]
        public bool Sleeping { get { return _sleeping; } set { _sleeping = value; } }
        [JsonIgnore]
        public bool Expired { get { return _expired; } }
        [JsonIgnore]
        public Vector2D Velocity
        {
            get { return _velocity; }
            // Assigning a velocity always clears the sleep flag, so SimulatePhysics resumes on the
            // next server update.
            set
            {
                _velocity = value;
                // Wake up the sentry robot on velocity change
                _sleeping = false;
            }
        }
        [JsonIgnore]
        public override Vector2D Position
        {
            // Once the physics controller exists, it is the authoritative position and the base
            // value can fall behind.
            get
            {
                if (_physics != null)
                    return _physics.Position;

                return base.Position;
            }

            // The setter writes both copies, so the position stays consistent before and after
            // OnStart creates the controller.
            set
            {
                if (_physics != null)
                    _physics.Position = value;

                base.Position = value;
            }
        }
        [JsonIgnore]
        public bool WasDisabled { get; set; }

        protected CharacterController2D _physics;

        /* Weapon stuff */
        protected WeaponContext _weapon;
        protected ProjectileEntity _projectileTemplate;

        /* Fields for AI logic */
        protected List<IMoveableEntity> _aggro = new List<IMoveableEntity>();
        protected IMoveableEntity _target;
        protected double _lastScan;

        AnglePIDController _aimController;
        float _currentLookVelocity;
        float _targetAngle;
        float _slopeLimitSin;
        Predicate<ICollider> _hitscanFilter;
        byte _shotCount;

        #region Entity Callbacks

        public override void OnStart()
        {
            base.OnStart();            

            _expired = false;
            // The position is read before _physics is assigned, so after a Reset it comes from the
            // base entity rather than a discarded controller.
            var initPos = Position;
            _physics = new CharacterController2D(GameInstance.GameArena, CollisionRadius);
            _physics.Position = initPos;
            _weapon = new WeaponContext(GameInstance, this, new XORShiftRNG(1u));
            _weapon.Reset(GameInstance.GameData.GetWeapon(WeaponID));

            _projectileTemplate = Engine.EntityTable.FindByName<ProjectileEntity>("ProjectileTemplate");

            _aimController = new AnglePIDController(5f, 0f, 1f);
            _targetAngle = 0f;

            // Only one limit pair is applied: a MinAimAngle above -90 takes precedence, and
            // MaxAimAngle is consulted only otherwise. For MinAimAngle -30, LimitMin is
            // WrapAngle(210) and LimitMax is WrapAngle(-30).
            if ((MinAimAngle - float.Epsilon) > -90f)
            {
                _aimController.EnableLimits = true;
                _aimController.LimitMin = MathUtils.WrapAngle(-MinAimAngle + 180f);
                _aimController.LimitMax = MathUtils.WrapAngle(MinAimAngle);
            }
            else if ((MaxAimAngle + float.Epsilon) < 90f)
            {
                _aimController.EnableLimits = true;
                _aimController.LimitMin = MathUtils.WrapAngle(-MaxAimAngle + 180f);
                _aimController.LimitMax = MathUtils.WrapAngle(MaxAimAngle);
            }

            // A scan time far in the past keeps the 0.5 second rescan throttle from delaying the
            // first scan.
            _lastScan = -100;
            // The method group is converted to a delegate once here, so each hitscan check reuses
            // it.
            _hitscanFilter = HitscanFilter;
            // Precomputed so slope comparisons in SimulatePhysics avoid a trig call; SlopeLimit 60
            // gives about 0.866.
            _slopeLimitSin = MathUtils.Sin(SlopeLimit * MathUtils.DegreeToRadian);
            _ghosted = false;
        }

        /// <summary>
        /// Returns the sentry to a pre-start state for reuse. The physics and weapon are dropped
        /// and recreated by OnStart, and the explode timer is cleared.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _physics = null;
            _weapon = null;
            _aggro.Clear();
            _target = null;
            _sleeping = false;
            _stateBufferCount = 0;
            _velocity = Vector2D.Zero;
            _shotCount = 0;
            ClearExplodeTime();
        }

        protected double _explodeTime = -1.0;

        /// <summary>
        /// Copies the configurable fields onto the clone; runtime state such as physics, weapon and
        /// buffers is rebuilt by OnStart.
        /// </summary>
        public override CloneType CloneEntity<CloneType>()
        {
            var clone = (SentryRobotBase)(object)base.CloneEntity<CloneType>();
            clone.Gravity = Gravity;
            clone.EnableSleeping = EnableSleeping;
            clone.CollisionRadius = CollisionRadius;
            clone.AllowAddForce = AllowAddForce;
            clone.WeaponID = WeaponID;
            clone.InterpolationBackTime = InterpolationBackTime;
            clone.MinAimAngle = MinAimAngle;
            clone.MaxAimAngle = MaxAimAngle;
            clone.SlopeLimit = SlopeLimit;
            clone.ShootVerticalOffset = ShootVerticalOffset;
            return (CloneType)(object)clone;
        }

        public override void OnClientUpdate(float dt)
        {
            base.OnClientUpdate(dt);

            // Renders InterpolationBackTime seconds in the past, so there are usually snapshots on
            // both sides of the rendered moment.
            var snapshotTime = Engine.NetworkTime - InterpolationBackTime;
            int before = 0;
            
            // The search starts at index 1 so the chosen entry always has an older neighbour at
            // index-1 to blend from.
            for (int i = 1; i < _stateBufferCount; i++)
            {
                if (_stateBuffer[i].Timestamp >= snapshotTime)
                {
                    before = i;
                    break;
                }
            }

            // Reject interpolation if we have no before frame
            if (before == 0)
                return;

            int after = before - 1;

            SentryState stateA = _stateBuffer[after];
            SentryState stateB = _stateBuffer[before];
            // Fraction of the way from the older to the newer snapshot: with timestamps 1.0 and
            // 1.1 and snapshotTime 1.05, alpha is 0.5.
            float snapshotAlpha = (float)(snapshotTime - stateA.Timestamp);
            snapshotAlpha /= (float)(stateB.Timestamp - stateA.Timestamp);

            var pos = Vector2D.Lerp(stateA.Pos, stateB.Pos, snapshotAlpha);
            var angle = MathUtils.LerpAngle(stateA.Angle, stateB.Angle, snapshotAlpha);

            _physics.Position = pos;
            Angle = angle;
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // After expiry, the sentry neither moves, aims nor records rewind history; it only
            // waits for the second explode time and then despawns.
            if (_expired)
            {
                if ((_explodeTime > 0.0) && (Engine.NetworkTime >= _explodeTime))
                {
                    Explode();
                }
                return;
            }

            if (!_sleeping)
                SimulatePhysics(dt);

            if (!_ghosted)
            {
                ScanTargets(dt);

                // GetAggro returns -1 without line of sight and 0 at 100 units or beyond, so
                // firing requires a visible target closer than 100 units.
                if ((_target != null) && (GetAggro(_target) > 0f))
                {
                    // The target's per-tick displacement (velocity times dt) is passed as the
                    // lead, and weapon force and gravity are converted from pixels to world units.
                    if (GetLaunchAngle(_target.Position, _target.Velocity * dt, _weapon.WeaponInfo.Force * UNITS_PER_PIXEL, _weapon.WeaponInfo.ForceGravity * UNITS_PER_PIXEL, out float launchAngle))
                    {
                        if (_aimController.ValidAngle(launchAngle))
                        {
                            _targetAngle = launchAngle;

                            // ExplodeTime is multiplied by 0.001, converting milliseconds to
                            // seconds, to give the projectile lifetime. The target must come
                            // within 5 units of the simulated arc.
                            if (CheckProjectileArc(launchAngle, _weapon.WeaponInfo.Force * UNITS_PER_PIXEL, _weapon.WeaponInfo.ForceGravity * UNITS_PER_PIXEL, _weapon.WeaponInfo.ExplodeTime * 0.001f, _target.Position, 5f))
                            {
                                _weapon.SetFire(true);
                            }
                            else
                            {
                                _weapon.SetFire(false);
                            }
                        }
                        else
                        {
                            _weapon.SetFire(false);
                        }
                    }
                    else
                    {
                        _weapon.SetFire(false);
                    }
                }
                else
                {
                    _weapon.SetFire(false);
                }

                // The PID output is an angular acceleration, clamped to ±360 per update, that
                // accumulates into look velocity; the angle then integrates that velocity over dt.
                _currentLookVelocity += MathUtils.Clamp(_aimController.Compute(Angle, _targetAngle, dt), -360f, 360f);
                Angle += _currentLookVelocity * dt;
                _weapon.Update(dt);
            }

            // Projectiles the weapon queued are spawned even while ghosted, and each one bumps the
            // byte shot counter that clients receive as ShotSequence.
            while (_weapon.DequeueProjectile(out WeaponQueuedProjectile projectileInfo))
            {
                FireProjectile(true, _weapon.WeaponInfo, WEAPON_MOD_NONE, projectileInfo);
                ++_shotCount;
            }

            var state = new SentryState { Pos = Position, Angle = Angle, Timestamp = Engine.NetworkTime };
            // When the rewind history is full, every entry is shifted down one slot and the newest
            // state overwrites the last slot, dropping the oldest.
            if (_rewindBufferCount == _rewindBuffer.Length)
            {
                for (int i = 0; i < _rewindBuffer.Length - 1; ++i)
                    _rewindBuffer[i] = _rewindBuffer[i + 1];

                _rewindBuffer[_rewindBufferCount - 1] = state;
            }
            else
            {
                _rewindBuffer[_rewindBufferCount] = state;
                ++_rewindBufferCount;
            }

            // First stage of expiry: when the explode time arrives, the sentry is marked expired
            // and a new deadline is set POST_EXPIRE_DESPAWN_TIME later. For example, an explode
            // time of 10 s leads to despawn at about 12 s.
            if ((_explodeTime > 0.0) && (Engine.NetworkTime >= _explodeTime))
            {
                SetExplodeTime(POST_EXPIRE_DESPAWN_TIME);
                _expired = true;
            }
        }

        public override void DrawDebugOverlay()
        {
            base.DrawDebugOverlay();
            // Grey marks a sleeping sentry and white an active one; the red ray shows the aim
            // direction, two units long.
            if (_sleeping)
                DebugDrawer.SetColor(0.5f, 0.5f, 0.5f, 1f);
            else
                DebugDrawer.SetColor(1f, 1f, 1f, 1f);

            DebugDrawer.DrawCircle(Position.X, Position.Y, CollisionRadius);
            DebugDrawer.SetColor(1f, 0f, 0f, 1f);
            var diff = Vector2D.Rotate(new Vector2D(2f, 0f), Angle);
            DebugDrawer.DrawRay(Position.X, Position.Y, diff.X, diff.Y);
        }

        /// <summary>
        /// Disabled because GetEntityState writes position and angle itself from the physics
        /// controller.
        /// </summary>
        protected override bool AutoSerializePositionAngle => false;

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            var state = base.GetEntityState<StateType>(targetClient, isInitialState);
            state.PosX = _physics.Position.X;
            state.PosY = _physics.Position.Y;
            state.Angle = MathUtils.WrapAngle(Angle);
            state.ShotSequence = _shotCount;
            // Health is always sent as 255, since the sentry takes no damage here.
            state.Health = 255;
            state.VisualID = (byte)VisualID;
            state.Destroyed = _expired;
            return state;
        }

        public override void SetEntityState(SentryRobotNetState state, double timestamp)
        {
            base.SetEntityState(state, timestamp);
            VisualID = state.VisualID;
            var newState = new SentryState();
            newState.Pos.X = state.PosX;
            newState.Pos.Y = state.PosY;
            newState.Angle = state.Angle;
            newState.Timestamp = timestamp;

            // Fills the buffer until full; after that, each snapshot shifts the rest down and
            // takes the last slot, keeping the newest 32 in order.
            if (_stateBufferCount < _stateBuffer.Length)
            {
                _stateBuffer[_stateBufferCount++] = newState;
            }
            else
            {
                for (int i = 0; i < _stateBuffer.Length - 1; ++i)
                    _stateBuffer[i] = _stateBuffer[i + 1];

                _stateBuffer[_stateBuffer.Length - 1] = newState;
            }

            _shotCount = state.ShotSequence;
            // The server's expired flag is mirrored, so clients see the same two-stage expiry
            // state.
            _expired = state.Destroyed;
        }

        #endregion

        #region Targeting + Aggressiveness

        protected struct TargetAggro : IEquatable<TargetAggro>
        {
            public IPlayableEntity Target;
            public float Aggro;

            public bool Equals(TargetAggro other)
            {
                return false;
            }
        }

        /// <summary>
        /// Drops the current target if it is dead, destroyed, owned by a teammate or invisible,
        /// then rescans at most every 0.5 s while a target remains. It prunes the aggro list by the
        /// same rules, adds newly eligible damageable movers, and switches target only to a
        /// candidate that clearly beats the current one.
        /// </summary>
        void ScanTargets(float dt)
        {

            // Quick validation
            if ((_target != null) && (_target is IDamageable))
            {
                var player = _target as IDamageable;
                if (!player.IsAlive)
                    _target = null;
            }
            if ((_target != null) && (_target as Neon.Core.GameEngine.GameEntity).IsDestroyed)
                _target = null;
            if ((_target != null) && (_target is IOwnableEntity))
            {
                var owner = _target as IOwnableEntity;
                if (owner.Owner != null && owner.Owner.CompareTeam(Owner))
                    _target = null;
            }
            if ((_target != null) && (_target is CharacterEntity))
            {
                var character = _target as CharacterEntity;
                if (character.IsInvisible)
                    _target = null;
            }

            // Rescan for targets
            if ((_target != null) && (Engine.NetworkTime < (_lastScan + 0.5)))
                return;

            _lastScan = Engine.NetworkTime;

            for (int i = _aggro.Count - 1; i >= 0; --i)
            {
                if (!(_aggro[i] as IDamageable).IsAlive
                    || (_aggro[i] as Neon.Core.GameEngine.GameEntity).IsDestroyed
                    || (_aggro[i] as IOwnableEntity)?.Owner?.CompareTeam(Owner) == true
                    || ((_aggro[i] as CharacterEntity)?.IsInvisible == true))
                {
                    _aggro.RemoveAt(i);
                }
            }

            for (int i = 0; i < Engine.Entities.Count; ++i)
            {
                var moveable = Engine.Entities[i] as IMoveableEntity;
                if (moveable == null) continue;

                var damageable = moveable as IDamageable;
                if (damageable == null) continue;

                // A candidate is rejected only when a launch angle exists but lies outside the aim
                // limits; an unreachable target still stays eligible.
                if (GetLaunchAngle(moveable.Position, _weapon.WeaponInfo.Force * UNITS_PER_PIXEL, _weapon.WeaponInfo.ForceGravity * UNITS_PER_PIXEL, out float targetLaunchAngle))
                {
                    if (!_aimController.ValidAngle(targetLaunchAngle))
                        continue;
                }

                var character = moveable as CharacterEntity;
                if (!damageable.CanTakeDamage || !damageable.IsAlive)
                    continue;
                if ((character != null) && character.IsInvisible)
                    continue;

                var ownable = moveable as IOwnableEntity;
                // Entities with the same owner, or an owner on the same team, are never added.
                if ((ownable?.Owner != null) && (ownable.Owner == Owner || ownable.Owner.CompareTeam(Owner)))
                    continue;

                if (!_aggro.Contains(moveable))
                    _aggro.Add(moveable);
            }

            float topAggro = 0f;
            // The current target gets a 0.25 bonus, so a switch needs a clear lead. With current
            // aggro 0.5, a rival must exceed 0.75.
            if (_target != null)
                topAggro = GetAggro(_target) + 0.25f;

            for (int i = 0; i < _aggro.Count; ++i)
            {
                var aggro = GetAggro(_aggro[i]);
                if (aggro > topAggro)
                {
                    _target = _aggro[i];
                    topAggro = aggro;
                }
            }
        }

        /// <summary>
        /// Scores a target from 1 when adjacent down to 0 at 100 units or more, and -1 without line
        /// of sight. For example, 25 units away with line of sight scores 0.75.
        /// </summary>
        float GetAggro(IMoveableEntity entity)
        {
            if (entity == null)
                return 0;

            bool hasLos = CheckLOS(entity.Position, false);
            var dist = (Position - entity.Position);
            var distAggro = 1f - MathUtils.Clamp01(dist.Magnitude / 100f); // Clamp to 100 units distance
            return (hasLos) ? distAggro : -1f;
        }

        protected bool CheckLOS(Vector2D targetPos, bool checkHitscan)
        {
            Vector2D hitPos;
            return CheckLOS(Position, targetPos, checkHitscan, out hitPos);
        }

        protected bool CheckLOS(Vector2D startPos, Vector2D targetPos, bool checkHitscan, out Vector2D hitPos)
        {
            hitPos = Vector2D.Zero;
            RayHit2D hit;
            // Sweeps a circle of radius 0.25 from start to target against the arena with a fixed
            // layer mask; line of sight means the sweep hit nothing.
            bool hasLos = !GameInstance.GameArena.SweepCircle(ref startPos, ref targetPos, 0.25f, -65537, out hit);
            // The reported hit point is pushed 0.5 units out along the surface normal, so callers
            // resuming from it start clear of the surface.
            hitPos = hit.Point + hit.Normal * 0.5f;
            if (hasLos && checkHitscan)
            {
                // The optional second pass also checks hitscan colliders accepted by HitscanFilter
                // along the same path.
                hasLos = !GameInstance.CheckHitscan(startPos, targetPos, 0.25f, true, out hit, _hitscanFilter);
                hitPos = hit.Point + hit.Normal * 0.5f;
            }
            return hasLos;
        }

        /// <summary>
        /// Decides whether a shot at launchAngle would reach within threshold of the target before
        /// the projectile's lifetime ends. Without gravity it uses straight-line flight time plus
        /// line of sight; with gravity it steps the arc segment by segment.
        /// </summary>
        bool CheckProjectileArc(float launchAngle, float projectileSpeed, float projectileGravity, float projectileLifetime, Vector2D targetPosition, float threshold)
        {
            // No need to shoot gun if target is too far away
            if ((targetPosition - Position).Magnitude > 15f)
                return false;

            if (!projectileGravity.NonZero())
            {
                var seconds = (targetPosition - Position).Magnitude / projectileSpeed;
                return (seconds < projectileLifetime) && CheckLOS(targetPosition, true);
            }

            Vector2D currPos = Position;
            Vector2D currDelta = Vector2D.Rotate(new Vector2D(projectileSpeed, 0f), launchAngle);

            // Each iteration advances by one whole step of currDelta and then lowers its vertical
            // part by projectileGravity, checking every segment for obstruction before testing
            // proximity.
            for (float time = 0f; time < projectileLifetime; ++time)
            {
                Vector2D nextPos = currPos + currDelta;

                if (!CheckLOS(currPos, nextPos, true, out Vector2D hitPos))
                {
                    currPos = hitPos;
                    break;
                }

                if ((currPos - targetPosition).SquareMagnitude < (threshold * threshold))
                    return true;

                currPos = nextPos;
                currDelta -= new Vector2D(0f, projectileGravity);
            }

            // Reached when the lifetime ran out or the arc was blocked; the last position, or the
            // pushed-out hit point, must still be near the target and see it.
            return (((currPos - targetPosition).SquareMagnitude < (threshold * threshold)) && CheckLOS(currPos, targetPosition, true, out Vector2D _));
        }

        /// <summary>
        /// Leads the target by its per-tick displacement. Without gravity it scales that by the
        /// straight-line flight time. With gravity it solves once, estimates flight time from
        /// horizontal distance over v·cos(angle), shifts the target, and solves again, keeping the
        /// first angle if the second solve fails.
        /// </summary>
        bool GetLaunchAngle(Vector2D targetPosition, Vector2D targetDelta, float projectileVelocity, float projectileGravity, out float launchAngle)
        {
            Vector2D myPos = Position;
            Vector2D adjustedTargetPos = targetPosition;

            // Projectile without gravity
            if (!projectileGravity.NonZero())
            {
                float myDist = (targetPosition - myPos).Magnitude;
                float myTime = myDist / projectileVelocity;
                adjustedTargetPos += targetDelta * myTime;

                Vector2D diff = (adjustedTargetPos - myPos).Normalized;
                launchAngle = MathUtils.Atan2(diff.Y, diff.X) * MathUtils.DegPerRad;
                return true;
            }

            if (!GetLaunchAngle(adjustedTargetPos, projectileVelocity, projectileGravity, out launchAngle))
                return false;

            // iterative twice
            float deltaX = adjustedTargetPos.X - myPos.X;
            float deltaT = MathUtils.Abs(deltaX) / MathUtils.Abs((projectileVelocity) * MathUtils.Cos(launchAngle * MathUtils.DegreeToRadian));
            adjustedTargetPos += targetDelta * deltaT;
            if (!GetLaunchAngle(adjustedTargetPos, projectileVelocity, projectileGravity, out float newLaunchAngle))
                return true;

            launchAngle = newLaunchAngle;
            return true;
        }

        /// <summary>
        /// Solves the ballistic low-arc angle atan((v² − √(v⁴ − g(g·x² + 2y·v²))) / (g·x)) in
        /// degrees. A negative discriminant gives NaN, meaning out of range. Targets to the left
        /// add 180 degrees. With zero gravity it returns true with angle 0.
        /// </summary>
        bool GetLaunchAngle(Vector2D targetPosition, float projectileVelocity, float projectileGravity, out float launchAngle)
        {
            Vector2D myPos = Position;
            launchAngle = 0;

            if (projectileGravity.NonZero())
            {
                Vector2D posDiff = targetPosition - myPos;
                float deltaX = posDiff.X;
                float deltaY = posDiff.Y;
                bool reverseLaunch = deltaX < 0f;

                float v = projectileVelocity;
                float g = projectileGravity;
                float underEq = v * v * v * v - g * (g * (deltaX * deltaX) + 2f * deltaY * (v * v));
                float atan = MathUtils.Atan((v * v - MathUtils.Sqrt(underEq)) / (g * deltaX));
                if (float.IsNaN(atan))
                {
                    // Cannot reach the target - too far
                    return false;
                }

                launchAngle = atan * MathUtils.DegPerRad;
                if (reverseLaunch)
                    launchAngle += 180f;

                return true;
            }

            return true;
        }

        #endregion

        #region Weapon 

        /// <summary>
        /// Spawns a projectile from the template at the sentry's own position and angle with force
        /// 1; the server is the only side that spawns.
        /// </summary>
        protected void FireProjectile(bool isServer, Source.Core.WebServices.Data.Weapon weaponInfo, int weaponModID)
        {
            if (isServer)
            {
                var newEnt = GameInstance.Instantiate(_projectileTemplate);
                var shootPos = this.Position;

                newEnt.Position = shootPos;
                newEnt.SetWeaponInfo(weaponInfo);
                newEnt.ParentWeaponInfo = _weapon.WeaponInfo;
                newEnt.IsDoubleDamage = false;
                newEnt.Fire(Owner, Angle, 1f, false, false);
            }
        }

        /// <summary>
        /// Spawns a projectile using the position, angle plus offset, and force that the weapon
        /// queued, with the sentry's owner passed to Fire.
        /// </summary>
        protected void FireProjectile(bool isServer, Source.Core.WebServices.Data.Weapon weaponInfo, int weaponModID, WeaponQueuedProjectile projectileInfo)
        {
            if (isServer)
            {
                var newEnt = GameInstance.Instantiate(_projectileTemplate);

                newEnt.Position = projectileInfo.ShootPos;
                newEnt.SetWeaponInfo(weaponInfo);
                newEnt.IsDoubleDamage = false;
                newEnt.Fire(Owner, projectileInfo.ShootAngle + projectileInfo.AngleOffset, projectileInfo.Force, false, false);
            }
        }

        /// <summary>
        /// Returns false for colliders rejected by the shared player filter and for ownable
        /// colliders whose owner is not on this sentry's team; everything else returns true.
        /// </summary>
        protected bool HitscanFilter(ICollider collider)
        {
            if (!NorviRioCore.PlayerHitscanFilter(collider))
                return false;

            var owner = collider as IOwnableEntity;
            if (owner != null && !owner.Owner.CompareTeam(Owner))
                return false;

            return true;
        }

        #endregion

        #region Rewind Code

        /// <summary>
        /// Applies an impulse only when AllowAddForce is set; it wakes the sentry and clears
        /// grounding so gravity applies on the next step.
        /// </summary>
        public virtual void AddForce(Vector2D force)
        {
            if (!AllowAddForce)
                return;

            _velocity += force;
            _sleeping = false;
            _grounded = false;
        }

        /// <summary>
        /// Moves the sentry to the newest recorded position at or before toTime, without touching
        /// the angle. The live state is saved even when this returns false, so every Rewind must be
        /// paired with Restore.
        /// </summary>
        public bool Rewind(double toTime)
        {
            if (_restoreState == null)
                _restoreState = new SentryState { Pos = Position, Angle = Angle, Timestamp = Engine.NetworkTime };

            if (_rewindBufferCount == 0)
                return false;

            int selectedBufferSlot = -1;
            for (int i = _rewindBufferCount - 1; i >= 0; --i)
            {
                if (_rewindBuffer[i].Timestamp <= toTime)
                {
                    selectedBufferSlot = i;
                    break;
                }
            }

            if (selectedBufferSlot == -1)
                return false;

            Position = _rewindBuffer[selectedBufferSlot].Pos;
            return true;
        }

        /// <summary>
        /// Puts back the position saved by the first Rewind and clears it, ready for the next
        /// rewind cycle.
        /// </summary>
        public void Restore()
        {
            if (_restoreState == null)
            {
                Logger.LogError("Failed to restore frame - no restore state was set! Did you mismatch calls to Rewind/Restore?");
                return;
            }

            Position = _restoreState.Value.Pos;
            _restoreState = null;
        }

        #endregion

        /// <summary>
        /// The shot origin sits ShootVerticalOffset above the sentry's centre and uses its current
        /// angle for every weapon.
        /// </summary>
        public Vector2D GetShootPos(Source.Core.WebServices.Data.Weapon weaponInfo, out float angle)
        {
            angle = Angle;
            return Position + new Vector2D(0f, ShootVerticalOffset);
        }

        /// <summary>
        /// Integrates gravity while airborne and pins vertical velocity at -1 while grounded to
        /// keep ground contact. A ground hit at least as steep as SlopeLimit counts as not
        /// grounded, and the move is told so. With EnableSleeping, a step that moves no more than
        /// float.Epsilon squared puts the sentry to sleep.
        /// </summary>
        protected virtual void SimulatePhysics(float dt)
        {
            if (!_grounded)
                _velocity.Y -= Gravity * dt;
            else
                _velocity.Y = -1f;

            Vector2D oldPos = _physics.Position;
            bool affectedByGravity = false;

            if (_physics.HitGround && (_physics.Slope >= _slopeLimitSin))
            {
                affectedByGravity = true;
            }

            _physics.Move(_velocity * dt, !affectedByGravity, false);
            _grounded = _physics.HitGround && (_physics.Slope < _slopeLimitSin);

            var delta = _physics.Position;

            // Attempt to detect sleep status
            if (EnableSleeping)
            {
                var posDelta = (delta - oldPos);
                if (posDelta.SquareMagnitude <= float.Epsilon)
                    _sleeping = true;
            }
        }

        #region Explode Logic
        /// <summary>
        /// Schedules expiry at the current network time plus the given seconds; OnServerUpdate
        /// checks it each tick.
        /// </summary>
        public void SetExplodeTime(float time)
        {
            _explodeTime = Engine.NetworkTime + time;
        }

        /// <summary>
        /// A negative time disables the timer, since both checks require a value above zero.
        /// </summary>
        public void ClearExplodeTime()
        {
            _explodeTime = -1;
        }

        /// <summary>
        /// Despawns the entity from clients through the server context, then destroys it locally.
        /// </summary>
        public virtual void Explode()
        {
            Engine.ServerContext.Despawn((INetworkedEntity)this);
            Destroy();
        }
        #endregion
    }
}
