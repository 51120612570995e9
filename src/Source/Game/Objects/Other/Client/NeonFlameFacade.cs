using System;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SBM;
using SBM.DependencyInjection;
using UnityEngine;
using NorviRio.Core;
using Source.Core.NeonService;
using Source.Game.Graphics;

namespace Source.Game.Objects.Other.Client
{
    /// <summary>
    /// Neon entity view component for flame
    /// </summary>
    public class NeonFlameFacade : SBMBehaviour, IEntityFacade, IInitialize
    {
        /// <summary>
        /// Temporary vector to stay consistent with the GarbageMan policies. Remove once unmanaged lifetime object
        /// containers and instance handling is implemented.
        /// </summary>
        private Vector3 _position;
        private FlameEntity _entity;
        private ParticleSystem _visualAsset;
        private INeonService _neonService;
        private bool _despawn;
        private AnimatedPointLight _flameLightInstance;
        /// <summary>
        /// Raises the light this many units along its own up axis above the flame origin.
        /// </summary>
        private float LightPositionOffset = 1.5f;
        
        [SerializeField]
        private ParticleSystem _flameEffectPrefab;

        [SerializeField] private AnimatedPointLight _flameLightPrefab;

        #region Neon Injections

        [Inject]
        public INeonService NeonService
        {
            private get { return _neonService; }
            set { _neonService = value; }
        }

        #endregion

        #region Initialization

        public void Initialize()
        {

        }

        #endregion

        #region Update Frame State

        public void LateUpdate()
        {
            if (_entity != null && _transform != null)
            {
                _position.x = _entity.Position.X;
                _position.y = _entity.Position.Y;
                _transform.position = _position;
            }

            // Destruction waits until the particle system and its children have no live particles.
            if (_despawn)
            {
                //Fixed state check for whether visual system is playing to allow pool particle to properly finish
                //Was previously causing pooled objects to not stop playing, infinitely simulating
                //Pattern ensures particle stops with move fadeout and there for correcting both disjointed and hanign issues
                if (_visualAsset == null || !_visualAsset.IsAlive(true))
                {
                    if(_flameLightInstance != null)
                        Destroy(_flameLightInstance.gameObject);
                    
                    // Destroy takes effect at the end of the frame, so the members below can still
                    // be used on the following lines.
                    Destroy(gameObject);

                    if(_visualAsset != null)
                        Destroy(_visualAsset.gameObject);
                    
                    // Cleared so this block runs only once while destruction is pending.
                    _despawn = false; //reset GameObject
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Unregisters only if the entity was never despawned, because despawning clears
            // _entity.
            if (_entity != null)
                _neonService.UnregisterFacade(_entity);

            _entity = null;
        }

        #endregion

        #region IEntityFacade implementation

        public void SetEntity(INetworkedEntity entity)
        {
            _entity = entity as FlameEntity;
        }

        /// <summary>
        /// Requires SetEntity to have received a FlameEntity, because _entity is used without a
        /// null check.
        /// </summary>
        public void OnEntitySpawned()
        {
            _position.x = _entity.Position.X;
            _position.y = _entity.Position.Y;
            _transform.position = _position;
            
            if (_flameEffectPrefab != null)
            {
                _visualAsset = Instantiate(_flameEffectPrefab, _transform);
                _visualAsset.Play();
            }

            if (_flameLightPrefab != null)
            {
                _flameLightInstance = Instantiate(_flameLightPrefab, _transform);
                // The position is reset before translating, so the offset always starts from the
                // flame origin whatever the prefab stores.
                _flameLightInstance.Transform.localPosition = Vector3.zero;
                _flameLightInstance.transform.Translate(Vector3.up * LightPositionOffset);
                _flameLightInstance.ShowLight(false);
            }
        }

        public void OnEntityDespawned()
        {
            // Instead of forced cleanup, allow particle to finish and release early,
            // assuming better, smoother cleanup, allowing us to reuse existent game system
            _despawn = true;
            // Cleared so LateUpdate stops following the entity while the effect fades.
            _entity = null;

            if (_visualAsset != null)
            {
                // StopEmitting lets particles already emitted run out, and LateUpdate destroys the
                // objects once none are alive.
                _visualAsset.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            
            if (_flameLightInstance != null)
            {
                _flameLightInstance.HideLight();
            }
        }

        public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
        {
        }

        public void OnSnapshotReceived()
        {
        }

        public bool SupportsEntityType(Type entityType)
        {
            return entityType == typeof(FlameEntity);
        }
        #endregion
    }
}
