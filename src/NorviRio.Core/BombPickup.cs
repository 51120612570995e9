/*
 * A team-bound bomb that characters not on its team can pick up. It tracks its last holder and
 * ends on the server in one of three ways: capture near a point whose team matches the holder, an
 * explosion once the SetResetTime timer passes, or despawn below the arena's kill height. The
 * explosion is fired as a projectile for the last holder and announced with a network message.
 * After that the _exploded flag stops both updates and pickups, and instances go back to their
 * pool through Release.
 */
using Source.Core.WebServices.Data;
using Neon.Core;
using Neon.Core.GameEngine;
using Neon.Core.Utils;
using Neon.Core.IO;
using System.Collections.Generic;

namespace NorviRio.Core
{
    public class BombPickup : PickupBase
    {
        /// <summary>
        /// Global weapon id for the custom bomb game mode explosion
        /// </summary>
        public const int EXPLOSION_PROJECTILE_ID = 1013;

        public GameTeam Team;

        /// <summary>
        /// Set through SetHolder and cleared by Reset; captures and the explosion projectile act
        /// only while this resolves to a live character.
        /// </summary>
        GameEntityReference<CharacterEntity> _lastHolder;
        protected Weapon _explosion;
        protected ProjectileEntity _projectileTemplate;

        List<BombCapturePointEntity> _bombCapturePoints = new List<BombCapturePointEntity>();
        /// <summary>
        /// Zero means no timer is running; OnServerUpdate compares it with Engine.NetworkTime.
        /// </summary>
        double _targetResetTime;
        /// <summary>
        /// Reset leaves this alone and OnStart clears it, so a pooled bomb becomes usable again
        /// only after it is started.
        /// </summary>
        bool _exploded;

        public BombPickup()
        { }

        public override void Release()
        {
            ObjectPool<BombPickup>.Return(this);
        }

        public override void Reset()
        {
            base.Reset();
            _lastHolder = new GameEntityReference<CharacterEntity>(null);
            _targetResetTime = 0;
        }

        public override void OnStart()
        {
            base.OnStart();

            // The weapon and the projectile template found next are looked up once per start and
            // used by FireProjectile.
            _explosion = GameInstance.GameData.GetWeapon(EXPLOSION_PROJECTILE_ID);
            _projectileTemplate = Engine.EntityTable.FindByName<ProjectileEntity>("ProjectileTemplate");
            _exploded = false;
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            if (_exploded == true)
                return;

            // The timer fires only once, because ExplodeBomb sets _exploded and later updates
            // return at the top.
            if (_targetResetTime > 0 && Engine.NetworkTime >= _targetResetTime)
            {
                ExplodeBomb();
            }

            if (GameInstance.GameArena.KillHeightAnchor != null)
            {
                if (this.Position.Y < GameInstance.GameArena.KillHeightAnchor.Position.Y)
                {
                    OnPickupDespawn();
                    Engine.ServerContext.Despawn(this);
                    Destroy();
                }
            }

            // check if were going to capture
            CharacterEntity holder = _lastHolder.Get();
            if(holder != null)
            {
                // The list is reused across updates and refilled with all capture points on each
                // pass.
                _bombCapturePoints.Clear();
                GameInstance.GetEntitiesOfType(_bombCapturePoints);
                for (int i = 0; i < _bombCapturePoints.Count; ++i)
                {
                    if (!holder.Owner.CompareTeam(_bombCapturePoints[i].Team))
                        continue;

                    float sqrDist = (_bombCapturePoints[i].Position - this.Position).SquareMagnitude;
                    // A squared distance under 2.0 means the bomb lies within about 1.41 units of
                    // the point, a tighter range than the capture point's own 2-unit check on
                    // carriers.
                    if (sqrDist < 2.0)
                    {
                        GameInstance.GameMode.SendMessage(new PlayerCapturedBombMessage() { Character = holder, CapturePoint = _bombCapturePoints[i] });
                        Engine.ServerContext.Despawn(this);
                        Destroy();
                        return;
                    }
                }
            }
        }

        public override CloneType CloneEntity<CloneType>()
        {
            var output = base.CloneEntity<BombPickup>();
            output.Team = Team;
            return output as CloneType;
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            if (_exploded == true)
                return false;

            var ownable = pawn as IOwnableEntity;
            // A pawn whose owner shares a team bit with the bomb's Team is refused, so only other
            // teams can take the bomb.
            if (ownable != null && ownable.Owner.CompareTeam(Team) == true)
                return false;

            var character = pawn as CharacterEntity;
            if (character != null && character.CanPickUpBomb == false)
                return false;
            return true;
        }

        public void SetResetTime(float time)
        {
            // The explosion is always one second before DespawnTime. At network time 100 with time
            // 5, the bomb explodes at 105 and DespawnTime is 106.
            DespawnTime = Engine.NetworkTime + time + 1.0;
            _targetResetTime = Engine.NetworkTime + time;
        }

        public void SetHolder(CharacterEntity holder)
        {
            _lastHolder = new GameEntityReference<CharacterEntity>(holder);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            base.OnPickedUp(pawn);
            pawn.SendMessage(new GrabBombMessage());
        }

        public override void OnPickupDespawn()
        {
            base.OnPickupDespawn();
        }

        void ExplodeBomb()
        {
            FireProjectile(true, _explosion);

            // Message type 40 carries only this entity's network ID and goes out on the sequenced
            // unreliable ordered channel.
            DataWriter dw = Engine.ServerContext.BeginMessage(40);
            dw.WriteUInt32(NetworkID.Value);
            Engine.ServerContext.EndMessage(dw, QoSChannel.SequencedUnreliableOrdered);

            _exploded = true;
        }

        protected void FireProjectile(bool isServer, Weapon weaponInfo)
        {
            CharacterEntity holder = _lastHolder.Get();
            // With no live last holder, no projectile is created, yet ExplodeBomb still sends its
            // message and marks the bomb exploded.
            if (isServer == true && holder != null)
            {
                ProjectileEntity projectile = GameInstance.Instantiate(_projectileTemplate) as ProjectileEntity;
                Vector2D vec = this.Position;
                projectile.Position = vec;
                projectile.SetWeaponInfo(weaponInfo);
                projectile.IsDoubleDamage = false;
                // The projectile is fired for the holder's owner at the bomb's current angle, with
                // double damage switched off.
                projectile.Fire(holder.Owner, Angle, 1.0f, false, false);
            }
        }
    }
}
