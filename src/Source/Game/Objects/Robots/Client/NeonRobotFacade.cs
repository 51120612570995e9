/*
 * Presents a networked sentry robot entity on the client. SetEntity attaches the entity, and
 * OnEntitySpawned builds the RobotView model under this transform, links its dependency context,
 * then sets up the weapon, the spawn sound and the team colour. On each post-game tick the
 * entity's position and angle are stored in an interpolator. LateUpdate samples that interpolator
 * to move the transform and fires the actor angle signal. Snapshot callbacks compare the old and
 * new SentryRobotNetState to play shots and destruction. Initialize must run before LateUpdate,
 * because it creates the interpolator, and SetEntity must run before OnEntitySpawned.
 */
using NorviRio.Core;
using NorviRio.Data;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Context;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects.Robots.View;
using Source.Game.Util;
using Source.Game.VisualEffects.Player;
using UnityEngine;
using Net = NorviRio.Data;

namespace Source.Game.Objects.Robots.Client
{
    /// <summary>
    /// Presentation facade for the neon sentry robot.
    /// </summary>
    public class NeonRobotFacade : SBMBehaviour, IEntityFacade, IInitialize
    {
        /// <summary>
        /// Null until SetEntity gets a SentryRobotBase, and cleared again on despawn and destroy,
        /// so every use depends on call order.
        /// </summary>
        private SentryRobotBase _entity;
        private RobotView _visualAsset;

        /// <summary>
        /// Only x and y are ever written, so z keeps its default of 0.
        /// </summary>
        private Vector3 _cachedVector3;

        [SerializeField]
        private ActorShadow _shadowPrefab;

        private Weapon _equippedWeapon;

        #region Injected
        private IDataService _dataService;
        private INeonService _neonService;
        private IVisualDataService _visualDataService;
        private ActorAngleChangedSignal _actorAngleChangedSignal;
        private GameObjectContext _context;
        /// <summary>
        /// Exists only when a shadow prefab was assigned; it is shown when the entity spawns and
        /// destroyed on despawn.
        /// </summary>
        private ActorShadow _actorShadowInstance;
        private Interpolator<RobotFrame> _interpolator;

        /// <summary>
        /// Falls back to GameTeam.None while no entity is attached.
        /// </summary>
        public GameTeam Team => _entity != null ? _entity.Owner.Team : GameTeam.None;

        [Inject]
        public IDataService DataService
        {
            get => _dataService;
            set => _dataService = value;
        }

        [Inject]
        public INeonService NeonService
        {
            private get => _neonService;
            set => _neonService = value;
        }

        [Inject]
        public GameObjectContext Context
        {
            private get => _context;
            set => _context = value;
        }

        [Inject]
        public IVisualDataService VisualDataService
        {
            get => _visualDataService;
            set => _visualDataService = value;
        }

        [Inject]
        public ActorAngleChangedSignal ActorAngleChangedSignal
        {
            get => _actorAngleChangedSignal;
            set => _actorAngleChangedSignal = value;
        }

        [Inject]
        public PostGameTickSignal PostGameTickSignal { get; set; }

        [Inject]
        public IZalbenexClientService ZalbenexClientService { get; set; }
        #endregion Injected

        public void Initialize()
        {
            if (_dataService == null)
            {
                _logger.LogError("Data service not injected!");
            }

            if (_shadowPrefab != null)
            {
                // Created as a child of the facade's transform, so it follows the interpolated
                // position.
                _actorShadowInstance = Instantiate(_shadowPrefab, _transform);
            }

            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event += PostGameTick;
            }
            // Built with the client service's timestep, which matches the one-frame-per-tick rate
            // at which PostGameTick appends frames.
            _interpolator = new Interpolator<RobotFrame>(ZalbenexClientService.Timestep);
        }

        private void PostGameTick(float dt)
        {
            if (_entity != null)
            {
                // Adds one frame per tick, and only while an entity is attached.
                _interpolator.AppendFrame(new RobotFrame { Pos = _entity.Position, Angle = _entity.Angle });
            }
        }

        public void LateUpdate()
        {
            // Runs every render frame and blends the stored tick frames, so rendering can run at a
            // different rate than the simulation ticks.
            RobotFrame frame = _interpolator.Interpolate();
            _cachedVector3.x = frame.Pos.X;
            _cachedVector3.y = frame.Pos.Y;
            transform.position = _cachedVector3;
            // The angle is converted to Y-up before subscribers of the signal, such as
            // RobotAnimator, receive it.
            var angle = MathUtility.ConvertNeonToYUpAngle(frame.Angle);
            _actorAngleChangedSignal.Fire(angle);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_entity != null)
            {
                // Skipped when OnEntityDespawned has already cleared _entity.
                _neonService.UnregisterFacade(_entity);
            }
            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event -= PostGameTick;
            }
            _entity = null;
        }

        public void OnEntityDespawned()
        {
            // The view explodes with sound only when the entity is not marked Expired; the facade
            // itself is destroyed in either case.
            if (_visualAsset != null && !_entity.Expired)
            {
                _visualAsset.StopSpawnSound();
                _visualAsset.PlayDespawnSound();
                _visualAsset.Explode();
                Destroy(_visualAsset.gameObject);
            }

            if(_actorShadowInstance != null)
            {
                Destroy(_actorShadowInstance);
            }

            _actorShadowInstance = null;
            _entity = null;
            _equippedWeapon = null;
            // Destroying this object leads to OnDestroy, which then finds _entity already null.
            Destroy(gameObject);
        }

        public void OnEntitySpawned()
        {
            // Seeds the cached position from the spawn point; LateUpdate overwrites it each frame.
            _cachedVector3.x = _entity.Position.X;
            _cachedVector3.y = _entity.Position.Y;

            _equippedWeapon = _dataService.GetWeapon(_entity.WeaponID);

            var visuals = _visualDataService.GetRobot(_entity.VisualID);
            if (visuals != null)
            {
                if (visuals.InGameModel)
                {
                    // The model prefab is created as a child of the facade, so moving the facade
                    // moves the model.
                    _visualAsset = Instantiate(visuals.InGameModel, _transform);
                    var context = _visualAsset.GetComponent<GameObjectContext>();
                    // The model's context is cross-linked to the facade's context and then
                    // injected manually, so the view has its injected services before Configure
                    // and the calls after it.
                    context.CreateCrossLink(_context);
                    context.ManualInject();
                    _visualAsset.Configure(visuals, _entity.SpawnID, _entity.Owner.Name);

                    // This is the local player's team, or Team1 when there is no local player, and
                    // it is passed to SetTeamColor as the friendly reference.
                    var teamOne = _entity.GameInstance.LocalPlayer != null ? _entity.GameInstance.LocalPlayer.Team : GameTeam.Team1;
                    if (_entity.GameInstance != null && _entity.Owner != null)
                    {
                        // The robot counts as an enemy when there is no local player or its owner
                        // is on a different team from the local player.
                        bool isEnemy = _entity.GameInstance.LocalPlayer == null || !_entity.Owner.CompareTeam(_entity.GameInstance.LocalPlayer);
                        _visualAsset.CreateWeapon(_equippedWeapon, _visualDataService.GetWeapon(_entity.WeaponID));
                        _visualAsset.PlaySpawnSound(isEnemy);
                    }
                    // Runs after CreateWeapon has stored the weapon visuals, which SetWeaponColor
                    // needs to pick a team material.
                    _visualAsset.SetTeamColor(_entity.Owner.Team, teamOne, _entity.Owner.IsOwner);
                }
            }

            if(_actorShadowInstance != null)
            {
                _actorShadowInstance.Display(true);
            }
        }

        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
            // States that are not sentry robot states are ignored.
            if (!(prevState is SentryRobotNetState old))
            {
                return;
            }
            var newSentryState = newState as SentryRobotNetState;

            // A change in the sequence fires one shot per snapshot. For example, a jump from 4 to
            // 6 still plays one FireShot.
            if (newSentryState.ShotSequence != old.ShotSequence)
            {
                FireShot();
            }

            // Reacts only to the false-to-true transition, so repeated snapshots with Destroyed
            // set do not explode the view again.
            if (!old.Destroyed && newSentryState.Destroyed)
            {
                if (_visualAsset != null)
                {
                    _visualAsset.PlayDespawnSound();
                    _visualAsset.Explode();
                    Destroy(_visualAsset.gameObject);
                }
            }
        }

        public void OnSnapshotReceived()
        {
        }

        public void SetEntity(INetworkedEntity entity)
        {
            // The "as" cast gives null for other entity types; SupportsEntityType screens them
            // out.
            _entity = entity as SentryRobotBase;
        }

        public bool SupportsEntityType(System.Type entityType) => typeof(SentryRobotBase).IsAssignableFrom(entityType);

        public void SetTeamColor(GameTeam team, GameTeam localPlayerTeam)
        {
            _visualAsset.SetTeamColor(team, localPlayerTeam, _entity.Owner.IsOwner);
        }

        private void FireShot()
        {
            // Uses the entity's current angle, not the interpolated one shown by LateUpdate.
            _visualAsset.FireWeapon(MathUtility.ConvertNeonToYUpAngle(_entity.Angle));
        }

        /// <summary>
        /// One sampled tick of position and angle that the interpolator blends between.
        /// </summary>
        private struct RobotFrame : IInterpolator<RobotFrame>
        {
            public Vector2D Pos;
            public float Angle;

            public RobotFrame Lerp(ref RobotFrame lhs, ref RobotFrame rhs, ref float t)
            {
                // Mathf.LerpAngle wraps at 360 degrees. For example, going from 350 to 10 with t =
                // 0.5 gives 360, which passes through 0 rather than 180.
                return new RobotFrame
                {
                    Pos = Vector2D.Lerp(lhs.Pos, rhs.Pos, t),
                    Angle = Mathf.LerpAngle(lhs.Angle, rhs.Angle, t)
                };
            }
        }
    }
}
