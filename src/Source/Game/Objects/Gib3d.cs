/*
 * Runs a pooled 3D gib through one cycle. ApplyForce resets its timers, restarts its particle
 * systems and gives the rigidbody an impulse and spin. Update then counts lifetime, and once that
 * passes GibLifeTime it starts a coroutine. The coroutine stops particle emission, fades the
 * renderer's colour alpha from 1 to 0 over GibFadeTime and raises DespawnCompleteEvent. The _alive
 * and _despawning flags, shared by Update, the coroutine and ApplyForce, make sure only one fade
 * runs per cycle.
 */
#region Using Statements
using SBM.DependencyInjection.Factories;
using System.Collections;
using UnityEngine;
using static UnityEngine.ParticleSystem;
#endregion

namespace Source.Game.Objects
{
    /// <summary>
    /// Gibs for 3D rig type object
    /// </summary>
    public class Gib3d : MonoPoolable
    {
        /// <summary>
        /// The shader property ID is looked up once, so SetColor avoids a string lookup on every
        /// fade frame.
        /// </summary>
        private static readonly int ColorID = Shader.PropertyToID("_Color");
        private const float GibFadeTime = 1f;
        private const float GibLifeTime = 2f;

        /// <summary>
        /// Seconds into the current fade. It is reset to zero after each fade and in ApplyForce.
        /// </summary>
        private float _fadeTimer;
        private float _currentLifeTime;
        private bool _alive;
        /// <summary>
        /// Set while the fade coroutine runs, so Update does not start a second coroutine each
        /// frame.
        /// </summary>
        private bool _despawning;

        private int _hashId;
        private MaterialPropertyBlock _propBlock;
        private Transform[] _particleSystemTransforms;

        /// <summary>
        /// Called on gib despawn completion
        /// </summary>
        public event GibDespawnCompleteDelegate DespawnCompleteEvent;

        /// <summary>
        /// Hash ID of the gib
        /// </summary>
        public int HashID { get => _hashId; set => _hashId = value; }

        [Header("Settings")]
        [SerializeField]
        private Rigidbody _rigidBody;
        [SerializeField]
        private Renderer _renderer;
        [SerializeField]
        private RagdollPartID _partId;

        /// <summary>
        /// The ID of the ragdoll part that this gib represents
        /// </summary>
        public RagdollPartID RagDollPartID => _partId;

        public Renderer GibRenderer => _renderer;

        [SerializeField]
        private ParticleSystem[] _particleSystems;

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();

            if (_rigidBody == null)
            {
                _logger.LogError("Gib Rigidbody Inspector Reference is null");
            }

            if (_renderer == null)
            {
                _logger.LogError("Gib Renderer Inspector Reference is null");
            }

            _alive = true;

            // Transforms are cached here so ApplyForce can re-parent each particle system without
            // calling the transform getter again.
            _particleSystemTransforms = new Transform[_particleSystems.Length];
            for (int i = 0; i < _particleSystems.Length; i++)
            {
                ParticleSystem system = _particleSystems[i];

                _particleSystemTransforms[i] = system.transform;

                ParticleSystemRenderer renderer = system.GetComponent<ParticleSystemRenderer>();
                renderer.sortingLayerID = SortingLayer.NameToID("VisualEffects");
                renderer.sortingOrder = 200;
            }

            // This sets the queue on the shared material, so it changes every renderer that uses
            // this material, not just this gib.
            _renderer.sharedMaterial.renderQueue = 3569;
        }

        public override void Create()
        {
            base.Create();

            // Create resets only the lifetime and alive flag. _fadeTimer and _despawning are reset
            // by ApplyForce and by the end of the fade.
            _currentLifeTime = 0f;
            _alive = true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            StopAllCoroutines();
        }

        private void Update()
        {
            if (_alive && !_despawning)
            {
                // The check uses <=, so a gib despawns only after more than 2 seconds have built
                // up. At 60 fps that is about 121 frames.
                if (_currentLifeTime <= GibLifeTime)
                {
                    _currentLifeTime += Time.deltaTime;
                    return;
                }

                StartCoroutine(GibDespawnRoutine());
            }
        }
        #endregion

        private IEnumerator GibDespawnRoutine()
        {
            _despawning = true;

            Vector4 startColor = Color.white;
            Vector4 endColor = Color.white;

            endColor.w = 0f;

            if (_particleSystems != null)
            {
                for (int i = 0, cachedCount = _particleSystems.Length; i < cachedCount; i++)
                {
                    var particleSystem = _particleSystems[i];
                    if (particleSystem != null)
                    {
                        particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
            }
            // The alpha follows _fadeTimer / GibFadeTime. For example, at a timer of 0.25 the
            // colour is white with alpha 0.75. The loop stops once the timer goes past 1 second.
            while (_fadeTimer <= GibFadeTime)
            {
                var color = Vector4.Lerp(startColor, endColor, _fadeTimer / GibFadeTime);
                SetColor(color);
                _fadeTimer += Time.deltaTime;

                yield return null;
            }

            _fadeTimer = 0f;
            _currentLifeTime = 0f;
            // The flags are cleared only after listeners run, so while they handle the event the
            // gib still counts as alive and despawning.
            DespawnCompleteEvent?.Invoke(this);

            _despawning = false;
            _alive = false;
        }


        /// <summary>
        /// Apply spin force to the gib
        /// </summary>
        /// <param name="force">The direction to apply force</param>
        /// <param name="spin">The direction to apply spin</param>
        public void ApplyForce(Vector3 force, Vector3 spin)
        {
            SetColor(Color.white);
            if (_particleSystems != null)
            {
                for (int i = 0; i < _particleSystems.Length; i++)
                {
                    var particleSystem = _particleSystems[i];
                    if (particleSystem != null)
                    {
                        // Passing false keeps each system's local pose, so it follows the gib
                        // again even if it was moved elsewhere.
                        _particleSystemTransforms[i].SetParent(_transform, false);
                        particleSystem.Play();
                    }
                }
            }

            _alive = true;
            _despawning = false;
            _currentLifeTime = 0f;

            _fadeTimer = 0f;

            // This compares the raw reference only and does not use Unity's overloaded null check.
            if (!object.ReferenceEquals(_rigidBody, null))
            {
                _rigidBody.AddForce(force, ForceMode.Impulse);
                _rigidBody.angularVelocity = spin;
            }
        }

        private void SetColor(Color color)
        {
            if (_propBlock == null)
            {
                _propBlock = new MaterialPropertyBlock();
            }

            // The existing block is read first, so other per-renderer properties survive and only
            // _Color is overridden. The material asset itself is not changed.
            _renderer.GetPropertyBlock(_propBlock);
            _propBlock.SetColor(ColorID, color);
            _renderer.SetPropertyBlock(_propBlock);
        }
    }
}
