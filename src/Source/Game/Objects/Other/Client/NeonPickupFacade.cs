/*
 * Client-side view for pickup entities that smooths their movement. After every game tick it
 * appends the entity's position to an interpolator, and each late frame it places the transform at
 * the interpolated position. Initialize must run before OnEntitySpawned, because it creates the
 * interpolator that spawning seeds. It also subscribes to the post-tick signal, which OnDestroy
 * unsubscribes. Spawning creates the visual controller and shows the shadow; despawning clears the
 * entity, schedules destruction and plays the despawn effect.
 */
using System;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SBM;
using SBM.DependencyInjection;
using UnityEngine;
using NorviRio.Core;
using Source.Core.ZalbenexClientService;
using Source.Core.NeonService;
using Source.Game.Util;
using Source.Game.VisualEffects.Player;

namespace Source.Game.Objects.Other.Client
{
    /// <summary>
    /// Neon entity view component for pickup
    /// </summary>
    public class NeonPickupFacade : SBMBehaviour, IEntityFacade, IInitialize
    {
        /// <summary>
        /// Temporary vector to stay consistent with the GarbageMan policies. Remove once unmanaged lifetime object
        /// containers and instance handling is implemented.
        /// </summary>
        private Vector3 _position;
        private PickupBase _entity;
        private INeonService _neonService;
        private ActorShadow _actorShadowInstance;
        /// <summary>
        /// Created once per Initialize from the client timestep and reseeded on every spawn, so it
        /// never carries frames across entities.
        /// </summary>
        private Interpolator<PickupFrame> _interpolator;

        [Inject] public INeonService NeonService { private get => _neonService; set => _neonService = value; }
        [Inject] public PostGameTickSignal PostGameTickSignal { get; set; }
        [Inject] public IZalbenexClientService ZalbenexClientService { get; set; }

        [SerializeField]
        private PickupVisualController _visualPrefab;
        private PickupVisualController _visualController;
        
        [SerializeField]
        private ActorShadow _shadowPrefab;

        public void Initialize()
        {
            if (_shadowPrefab != null)
            {
                _actorShadowInstance = GameObject.Instantiate(_shadowPrefab, _transform);
            }

            //Previously this was done in OnEntityReceived, but since we register prior to that we
            //would have still had a stale interpolator from the pooled prior entity
            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event += PostGameTick;
            }
            
            // Timestep is read without a null check, so ZalbenexClientService must already be
            // injected when Initialize runs.
            _interpolator = new Interpolator<PickupFrame>(ZalbenexClientService.Timestep);
        }
        
        private void PostGameTick(float dt)
        {
            // Despawned: the entity is gone until the object's destroy at the end of the frame, as in LateUpdate
            if (_entity == null)
            {
                return;
            }

            // One frame per tick; LateUpdate blends between the frames gathered here.
            _interpolator.AppendFrame(new PickupFrame
            {
                Pos = _entity.Position
            });
        }

        #region Frame Presentation State Update

        public void LateUpdate()
        {
            if (_entity != null && _transform != null)
            {
                // Only X and Y come from the interpolated frame; z stays as held in the reused
                // _position.
                var f = _interpolator.Interpolate();
                _position.x = f.Pos.X;
                _position.y = f.Pos.Y;
                _transform.position = _position;
            }
        }

        #endregion

        #region IEntityFacade implementation

        public void SetEntity(INetworkedEntity entity)
        {
            _entity = entity as PickupBase;
        }

        public void OnEntitySpawned()
        {
            // Seeding with the spawn position gives the first Interpolate call a valid frame
            // instead of one left by an earlier entity.
            _interpolator.Init(new PickupFrame
            {
                Pos = _entity.Position
            });
            _position.x = _entity.Position.X;
            _position.y = _entity.Position.Y;
            _transform.position = _position;
            
            if (_visualPrefab != null)
            {
                _visualController = GameObject.Instantiate(_visualPrefab, _transform);
                // The controller is told whether the pickup was dropped.
                _visualController.PlaySpawnEffect(_entity.WasDropped);
            }

            //Display new shadow, in case the previous shadow got destroyed.
            if (_actorShadowInstance != null)
            {
                _actorShadowInstance.Display(true);
            }
        }

        public void OnEntityDespawned()
        {
            _entity = null;
            // Unity performs Destroy after the current update loop, so the child visual controller
            // is still usable for the despawn call below.
            GameObject.Destroy(gameObject);

            if (_visualController != null)
            {
                _visualController.PlayDespawnEffect();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // After OnEntityDespawned the entity is already null, so this only unregisters when
            // the object is destroyed while still bound.
            if (_entity != null)
                _neonService.UnregisterFacade(_entity);

            _entity = null;
            if (_actorShadowInstance != null)
                UnityEngine.GameObject.Destroy(_actorShadowInstance);

            //unregister signals
            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event -= PostGameTick;
            }
            
            _actorShadowInstance = null;
        }

 
        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
        }

        public void OnSnapshotReceived()
        {
        }

        public bool SupportsEntityType(Type entityType)
        {
            // IsSubclassOf is false for PickupBase itself, so only derived pickup types are
            // accepted.
            return entityType.IsSubclassOf(typeof(PickupBase));
        }
        #endregion

        private struct PickupFrame : IInterpolator<PickupFrame>
        {
            public Vector2D Pos;
            
            /// <summary>
            /// Linear blend of positions: for example, lhs (0,0), rhs (4,2) and t 0.5 give (2,1).
            /// </summary>
            public PickupFrame Lerp(ref PickupFrame lhs, ref PickupFrame rhs, ref float t)
            {
                return new PickupFrame
                {
                    Pos = Vector2D.Lerp(lhs.Pos, rhs.Pos, t)
                };
            }
        }
    }
}
