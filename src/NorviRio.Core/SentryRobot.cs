/*
 * A damageable robot entity that takes damage messages, reports each hit to clients and explodes
 * when its health runs out. OnStart sets full health, looks up its explosion weapon and registers
 * it as a collider; OnDestroy unregisters it. Until it has stayed grounded for GHOST_EXPIRE_TIME
 * it is ghosted, and any incoming damage is zeroed. It also answers circle sweeps, raycasts and
 * point tests as a circle of CollisionRadius around Position.
 */
using ContainedData = NorviRio.Data.SentryRobotNetState;

using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Core.Entities;
using Neon.Core.Utils;
using Neon.Core.GameEngine;

using Source.Core.WebServices;
using Source.Core.WebServices.Data;

using Newtonsoft.Json;


namespace NorviRio.Core
{
    /// <summary>
    /// Implementation of a homing robot which can be attached to walls
    /// and is weak to melee attacks from players
    /// </summary>
    public class SentryRobot : SentryRobotBase, IDamageable, ICollider, IMessageHandler<DamageMessage>, ICircleSweepTest, IRaycastable, IPointTestable
    {
        /// <summary>
        /// Grounded time, summed over updates, needed before ghosting ends.
        /// </summary>
        public const float GHOST_EXPIRE_TIME = 0.5f;
        public const int KILL_SCORE = 100;

        public int MaxHealth = 100;
        /// <summary>
        /// Weapon data ID looked up in OnStart and fired on explosion.
        /// </summary>
        public int SentryExplosionProjectileID = 1009;

        protected int _health;
        protected Weapon _sentryExplosion;
        protected float _ghostExpireTimer;

        public SentryRobot() : base()
        { }

        [JsonIgnore]
        public bool CanTakeDamage => true;

        [JsonIgnore]
        public bool IsAlive => _health > 0;

        /// <summary>
        /// Always reports zero.
        /// </summary>
        [JsonIgnore]
        public double TimeDied => 0;

        [JsonIgnore]
        public bool IsFullHealth => _health == MaxHealth;

        /// <summary>
        /// For example, 50 health out of 100 gives 0.5.
        /// </summary>
        [JsonIgnore]
        public float HealthPercent => (float)_health / MaxHealth;

        [JsonIgnore]
        protected virtual AwardKillType KillType => AwardKillType.SentryDestroyed;

        public override INetworkedEntity Clone() => CloneEntity<SentryRobot>();

        public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
        {
            var state = base.GetEntityState<StateType>(targetClient, isInitialState);
            // Health is sent as a single byte.
            state.Health = (byte)_health;
            return state;
        }
        public override void SetEntityState(ContainedData state, double timestamp)
        {
            base.SetEntityState(state, timestamp);
            _health = state.Health;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            CloneType clone = base.CloneEntity<CloneType>();

            SentryRobot other = clone as SentryRobot;
            other.MaxHealth = MaxHealth;
            other.SentryExplosionProjectileID = SentryExplosionProjectileID;

            return clone;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Health is set here rather than in the constructor, so pooled robots restart at full
            // health.
            _health = MaxHealth;
            _sentryExplosion = GameInstance.GameData.GetWeapon(SentryExplosionProjectileID);

            // Register for damage queries
            GameInstance.RegisterCollider(this);

            // Ghost until grounded for a while
            _ghosted = true;
            _ghostExpireTimer = 0;
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // Expire ghosting after some time
            if (_ghosted && _grounded)
            {
                // The timer is not reset when the robot leaves the ground, so grounded time adds
                // up across separate landings.
                _ghostExpireTimer += dt;
                if (_ghostExpireTimer >= GHOST_EXPIRE_TIME)
                    _ghosted = false;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Unregister for collisions
            GameInstance.UnregisterCollider(this);
        }

        public override void Release() => ObjectPool<SentryRobot>.Return(this);

        public event TookDamageHandler OnTookDamage;

        public void ReceiveMessage(DamageMessage damage)
        {
            // An already dead robot ignores further hits, so it cannot explode or award a kill
            // twice.
            if (_health == 0) return;

            // Don't damage from your team's attacks
            if (damage.Instigator != null && Owner.CompareTeam(damage.Instigator))
                damage.Damage = 0;

            // Reject damage if partially active
            if (_ghosted)
                damage.Damage = 0;

            // Damage zeroed by the team or ghost checks above still reaches this point, so a
            // zero-damage result is still broadcast.
            _health -= damage.Damage;

            OnTookDamage?.Invoke(damage);

            // Broadcast updated health
            DataWriter writer = Engine.ServerContext.BeginMessage((ushort)ZalbenexPackets.DamageResult);
            writer.WriteVarUInt16((ushort)damage.Damage);
            writer.WriteBool(false);

            // Victim ID
            writer.WriteUInt16(Owner.PlayerID);
            writer.WriteUInt32(NetworkID.Value);

            // Damage source stuff
            writer.WriteBool(damage.Instigator != null);
            if (damage.Instigator != null)
                writer.WriteUInt16(damage.Instigator.PlayerID);

            // Projectile ID (for derpy killfeed)
            writer.WriteBool(damage.Projectile != null);
            if (damage.Projectile != null)
            {
                writer.WriteUInt32(((GameEntity)damage.Projectile).NetworkID.Value);

                Vector2D rel = damage.Projectile.Position - Position;
                writer.WriteSingle(rel.X, 0.1f);
                writer.WriteSingle(rel.Y, 0.1f);
            }

            Engine.ServerContext.EndMessage(writer, QoSChannel.Unreliable);

            // Only a human instigator earns the kill award; health is clamped to 0 before
            // exploding.
            if (_health <= 0)
            {
                if (damage.Instigator != null && damage.Instigator.IsHuman)
                {
                    GameInstance.GiveAward(damage.Instigator, null, KillType, KILL_SCORE, ((BaseData)damage.WeaponInfo).ID);
                }
                _health = 0;
                Explode();
            }
        }

        public override void Explode()
        {
            // Explode from projectile IMP
            FireProjectile(true, _sentryExplosion, 0);

            base.Explode();
        }

        public bool SweepCircle(ref Vector2D start, ref Vector2D end, float radius, int mask, out RayHit2D hit)
        {
            float selfRadius = CollisionRadius;

            Vector2D self = Position;
            Vector2D delta = end - start;

            Vector2D test = Vector2D.Zero;
            float d;
            // d is the fraction of delta travelled before the moving circle touches this robot.
            bool hitSuccess = CollisionUtils.SweepCircleCircle(ref start, radius, ref delta, ref self, selfRadius, ref test, out d);
            Vector2D positionWhenHit = start + delta * d;

            // The normal points from the robot's centre to the swept circle's centre at contact,
            // and the hit point is placed on the robot's own edge.
            Vector2D hitNormal = (positionWhenHit - Position).Normalized;

            // The hit is filled in whether or not a collision occurred; callers should check the
            // return value. For example, with delta length 10 and d 0.3, Distance is 3.
            hit = new RayHit2D()
            {
                Distance = delta.Magnitude * d,
                Point = Position + hitNormal * selfRadius,
                Normal = hitNormal,
                HitCollider = this,
            };
            return hitSuccess;
        }

        /// <summary>
        /// A raycast is a sweep with a zero-radius circle.
        /// </summary>
        public bool Raycast(ref Vector2D start, ref Vector2D end, int mask, out RayHit2D hit) => SweepCircle(ref start, ref end, 0, mask, out hit);
        /// <summary>
        /// Points exactly on the edge count as inside.
        /// </summary>
        public bool ContainsPoint(Vector2D pt) => (pt - Position).SquareMagnitude <= CollisionRadius * CollisionRadius;
    }
}
