/*
 * Switches a pawn between its animated body and a physics ragdoll, detaches limbs as gib objects
 * with blood effects, then fades and resets itself. Initialize takes the injected services, fills
 * the twelve-slot body-part visibility array in the batch info with ones and builds inactive gib
 * instances that share one cloned material; Start caches the ragdoll's rigidbodies and colliders
 * and runs the disable routine once. StartRagdoll or StartJetpackDeath hand control to physics
 * through a coroutine, and FixedUpdate applies the queued impulse. Tick counts the ragdoll's
 * lifetime and then starts the fade coroutine, which ends in CleanUpRagdollData returning the pawn
 * to its animated, fully visible state. The flags _enabled, _despawning and _showRagDoll, plus the
 * batch info's color and body-part array, are the state these paths share.
 */
#region Using Statements
using Newtonsoft.Json.Linq;
using SBM;
using SBM.DependencyInjection;
using SBM.DependencyInjection.Factories;
using SBM.DependencyInjection.Signals;
using SBM.Tickers;
using Source.Core.Audio;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Game.Factories;
using Source.Game.Graphics;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Settings;
using Source.Game.UI.Menus.Settings;
using Source.Game.VisualEffects.Player;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#endregion

namespace Source.Game.Objects
{
    /// <summary>
    /// Holds information about a ragdoll and is capable
    /// of toggling the ragdoll on and off
    /// </summary>
    public sealed class Ragdoll : SBMBehaviour, IInitialize, ITickable, IBaseTicker
    {
        /// <summary>
        /// Raised at the end of RagdollDisableRoutine, so it fires once from Start and again after
        /// every cleanup, not only after a fade.
        /// </summary>
        public event RagdollDespawnComplete RagdollDespawnComplete;
        /// <summary>
        /// Raised at the start of CleanUpRagDollRoutine, before the blood is stopped and the fade
        /// begins.
        /// </summary>
        public event RagdollDespawnBeginEvent RagdollDespawnBegin;

        /// <summary>
        /// Length of the batch info's body-part array; ToggleRagdollPart writes slots 0 to 11 of
        /// it.
        /// </summary>
        private const int MaxBodyPartCount = 12;
        /// <summary>
        /// Seconds, counted in Tick with Time.deltaTime, that the ragdoll stays fully visible
        /// before the fade starts.
        /// </summary>
        private const float RagdollLifeTime = 2f;
        /// <summary>
        /// Seconds the fade in CleanUpRagDollRoutine takes to lerp the batch color from white to
        /// clear.
        /// </summary>
        private const float RagdollFadeTime = 0.5f;
        // Ragdoll information
        private bool _enabled;
        /// <summary>
        /// Elapsed fade time; it is reset only in CleanUpRagdollData, so a fade cut off early
        /// resumes from where it stopped.
        /// </summary>
        private float _currentFadeTime;
        /// <summary>
        /// Lifetime accumulated by Tick while the ragdoll is enabled; reset to zero in
        /// CleanUpRagdollData.
        /// </summary>
        private float _ragDollLifeTimer;
        /// <summary>
        /// Set by Tick when the fade coroutine starts and cleared by CleanUpRagdollData, so Tick
        /// starts only one cleanup per ragdoll.
        /// </summary>
        private bool _despawning;

        private IDataService _dataService;


        // So the ragdoll fades everything properly on deactivation
        private bool _showRagDoll;

        /// <summary>
        /// The root transform controlling the ragdoll
        /// </summary>
        public Transform RagdollRootTransform => _ragDollRoot;
        /// <summary>
        /// Handle of the fade coroutine, kept so Tick does not start a second one and OnDestroy can
        /// stop it.
        /// </summary>
        private SBMCoroutine _coroutine;
        /// <summary>
        /// Set two frame ends after the ragdoll is enabled and consumed by the next FixedUpdate, so
        /// the impulse lands on bodies that are already non-kinematic.
        /// </summary>
        private bool _applyForce;
        /// <summary>
        /// Velocity given to the enable routine; FixedUpdate scales it and resets it to zero after
        /// using it.
        /// </summary>
        private Vector3 _ragDollForce;
        private RagdollBloodFactory _bloodFactory;

        private GameSettings _gameSettings;
        private IAudioService _audioService;
        private List<RagdollBlood> _ragdollBloodEffects;

        /// <summary>
        /// Every Rigidbody under the ragdoll root, collected in Start; the enable and disable
        /// routines flip all of them.
        /// </summary>
        private Rigidbody[] _ragdollRigidbodies;
        private Collider[] _colliders;
        private SkinnedMeshRenderer[] _renderers;
        /// <summary>
        /// Per-instance render data; its _bodyParts slots hide or show mesh sections (1 shown, 0
        /// hidden) and its _color drives the fade.
        /// </summary>
        private BatchInstanceInfo _batchInfo;
        /// <summary>
        /// Animator local position captured in Initialize; the animator is moved back to it
        /// whenever the body must be visible again.
        /// </summary>
        private Vector3 _restorePosition;
        /// <summary>
        /// One instance per gib prefab, in prefab order; StartRagdoll picks gibs by their index in
        /// this list.
        /// </summary>
        private List<Gib3d> _gibInstances;
        /// <summary>
        /// Cached delegate, so every subscribe and unsubscribe on a gib uses the same instance
        /// without building a new delegate each time.
        /// </summary>
        private GibDespawnCompleteDelegate _onGibDespawned;
        private GibSettings _gibSettings;
        /// <summary>
        /// Asset path loaded in Initialize and released in OnDestroy through the resource service.
        /// </summary>
        private static readonly string GibSettingsLocation = "Data/Gibs/GibSettings";
        private IResourceService _resourceService;
        private PawnAnimatorEnabledSignal _pawnAnimatorEnabledSignal;
        private ShowGoreSignal _showGoreSignal;
        /// <summary>
        /// Gore preference; when false, StartRagdoll never gibs or detaches limbs and
        /// ExplodeRagdoll does nothing.
        /// </summary>
        private bool _showGore;
        private UserSettingsData _userSettingsData;
        /// <summary>
        /// Copy of the first gib prefab's material, shared by every gib instance and destroyed in
        /// OnDestroy.
        /// </summary>
        private Material _clonedMaterial;
        /// <summary>
        /// Supplied by InitializeRagdoll; the jetpack death methods use it without a null check, so
        /// it must be set first.
        /// </summary>
        private JetpackEffect _jetpackEffect;

        #region Public Properties
        /// <summary>
        /// The root rigidbody of the ragdoll
        /// </summary>
        public Rigidbody RootRigidBody => _rootRigidBody;

        /// <summary>
        /// Injected properties are the only way these services arrive; Initialize logs an error for
        /// each one that is still null.
        /// </summary>
        [Inject]
        public RagdollBloodFactory BloodFactory { get => _bloodFactory; set => _bloodFactory = value; }

        [Inject]
        public GameSettings GameplaySettings { get => _gameSettings; set => _gameSettings = value; }

        [Inject]
        public IAudioService AudioService { get => _audioService; set => _audioService = value; }
        [Inject]
        public BatchInstanceInfo BatchInfo { private get => _batchInfo; set => _batchInfo = value; }

        [Inject]
        public IResourceService ResourceService { set => _resourceService = value; }
        [Inject]
        public PawnAnimatorEnabledSignal PawnAnimatorEnabledSignal { set => _pawnAnimatorEnabledSignal = value; }

        /// <summary>
        /// Private setter, yet still a target of injection; Initialize subscribes to the signal it
        /// supplies.
        /// </summary>
        [Inject]
        private ShowGoreSignal ShowGoreSignal { set => _showGoreSignal = value; }
        [Inject]
        private UserSettingsData UserSettingsData { set => _userSettingsData = value; }

        #endregion

        #region Inspector References

        [Header("Animations")]
        [SerializeField]
        private Animator _animator;

        [Header("Ragdoll References")]
        [SerializeField]
        private Transform _ragDollRoot;
        /// <summary>
        /// Ragdoll part transforms, indexed by a RagdollPartID cast to int, so their order must
        /// match that enum.
        /// </summary>
        [SerializeField]
        private List<Transform> _ragDollTransforms;

        [Header("Audio")]
        [SerializeField]
        private AudioEvent _gibAudioEvent;
        [SerializeField]
        private AudioEvent _limbAudioEvent;

        /// <summary>
        /// Body that receives the launch impulse from ApplyForce.
        /// </summary>
        [Header("Root physics body references")]
        [SerializeField]
        private Rigidbody _rootRigidBody;
        #endregion

        /// <summary>
        /// Creates the gib list here so Initialize can fill it and OnDestroy can walk it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _gibInstances = new List<Gib3d>();
        }

        #region Initialization

        /// <summary>
        /// Reads the injected services, so it needs injection to be complete; a missing service is
        /// logged and the step that needs it is skipped.
        /// </summary>
        public void Initialize()
        {
            if (_audioService == null)
            {
                _logger.LogError("AUDIO SERVICE FAILED TO BE INJECTED");
            }

            // The ragdoll keeps the factory's own list, so spawns and releases made through the
            // factory show up in it.
            if (_bloodFactory != null)
            {
                _ragdollBloodEffects = _bloodFactory.Objects;
            }
            else
            {
                _logger.LogError("Ragdoll blood effects factory not found!");
            }

            if (_batchInfo != null)
            {
                // A fresh array of twelve ones, so every body section starts visible.
                _batchInfo._bodyParts = new float[MaxBodyPartCount];

                var parts = _batchInfo._bodyParts;
                for(int i = 0; i < MaxBodyPartCount; ++i)
                {
                    parts[i] = 1;
                }
            }

            _restorePosition = _animator.transform.localPosition;

            if (_resourceService != null)
            {
                // Needs at least one gib prefab, because the shared material is cloned from the
                // one at index 0.
                _gibSettings = _resourceService.GetAsset<GibSettings>(GibSettingsLocation);
                var gibPrefabs = _gibSettings.GibPrefabs;

                // Create instances of each gibbed body part
                _clonedMaterial = Instantiate(gibPrefabs[0].GibRenderer.sharedMaterial);
                // Each instance stays inactive until StartRagdoll or ExplodeRagdoll positions and
                // activates it.
                for (int i = 0; i < gibPrefabs.Count; i++)
                {
                    var instance = Instantiate(gibPrefabs[i]);
                    instance.GibRenderer.sharedMaterial = _clonedMaterial;
                    instance.gameObject.SetActive(false);
                    _gibInstances.Add(instance);
                }
            }
            else
            {
                LogError("Unable to find resource service! GameObject: {0}", name);
            }

            // Takes the stored preference once; later changes arrive through the show gore signal.
            if (_userSettingsData != null)
            {
                _showGore = _userSettingsData.GameplaySettingsData.ShowGore;
            }

            if (_showGoreSignal != null)
            {
                _showGoreSignal.Event += OnShowGore;
            }
            else
            {
                LogError("Show gore signal not injected!");
            }

            // Assigned last, after every gib instance has been created.
            _onGibDespawned = OnGibDespawnComplete;
        }

        /// <summary>
        /// Enabling and then toggling off forces the disable routine to run once, which makes all
        /// bodies kinematic, turns colliders off and raises RagdollDespawnComplete.
        /// </summary>
        private void Start()
        {
            // Collected from the root down, so the enable routine treats element 0 as the first
            // body found.
            _ragdollRigidbodies = _ragDollRoot.GetComponentsInChildren<Rigidbody>();
            _colliders = _ragDollRoot.GetComponentsInChildren<Collider>();

            _enabled = true;
            ToggleRagdoll(false, Vector3.zero, false);
            _enabled = false;
        }

        #endregion

        #region Updates

        /// <summary>
        /// Runs the lifetime clock only while the ragdoll is enabled and no fade is underway.
        /// </summary>
        public void Tick()
        {
            if (_enabled && !_despawning)
            {
                // Returns early until the lifetime passes, so the fade starts on the first tick
                // after RagdollLifeTime is reached.
                if (_ragDollLifeTimer < RagdollLifeTime)
                {
                    _ragDollLifeTimer += Time.deltaTime;
                    return;
                }

                // Starts the fade only when no earlier coroutine is still running.
                if (_coroutine == null || !_coroutine.IsRunning)
                {
                    _despawning = true;
                    _coroutine = SBMStartCoroutine(CleanUpRagDollRoutine());
                }
            }
        }

        /// <summary>
        /// Applies the queued launch once, inside the physics step, then clears it so the impulse
        /// is not repeated.
        /// </summary>
        private void FixedUpdate()
        {
            if (_applyForce)
            {
                // The settings multiplier scales the stored velocity; with a velocity of (7, 7, 0)
                // and a multiplier of 2 the impulse is (14, 14, 0).
                ApplyForce(_ragDollForce * _gameSettings.GameplaySettings.RagdollVelocityMultiplier);
                _applyForce = false;
                _ragDollForce = Vector3.zero;
            }
        }
        #endregion

        /// <summary>
        /// Releases each active blood effect back to its pool; inactive ones are left alone.
        /// </summary>
        private void ClearRagdollBloodEffects()
        {
            for (int i = 0; i < _ragdollBloodEffects.Count; i++)
            {
                var effect = _ragdollBloodEffects[i];
                if (effect.Active)
                {
                    effect.Release();
                }
            }
        }

        #region Lifecycle
        /// <summary>
        /// Tears down in order: stop the fade, release blood, clear the factory, destroy the gib
        /// objects, unsubscribe, then free the material and the settings asset.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stops the fade so it cannot run CleanUpRagdollData on half-destroyed state.
            if (_coroutine != null && _coroutine.IsRunning)
            {
                _coroutine.Stop();
            }

            _enabled = false;
            _despawning = false;

            ClearRagdollBloodEffects();

            if (_bloodFactory != null)
            {
                _bloodFactory.Clear();
            }

            _bloodFactory = null;
            _ragdollBloodEffects = null;

            // Only the gib instances are destroyed here; the prefabs themselves belong to the
            // released settings asset.
            for (int i = 0; i < _gibInstances.Count; i++)
            {
                Gib3d gibInstance = _gibInstances[i];
                if (gibInstance != null)
                {
                    Destroy(gibInstance.gameObject);
                }
            }

            if (_showGoreSignal != null)
            {
                _showGoreSignal.Event -= OnShowGore;
            }

            if (_clonedMaterial != null)
            {
                Destroy(_clonedMaterial);
            }
            if (_resourceService != null)
            {
                // Hands the loaded settings back through the path that loaded them.
                _resourceService.ReleaseAsset(GibSettingsLocation, _gibSettings);
            }

            _gibInstances.Clear();
            _gibInstances = null;
            _showGoreSignal = null;
            _resourceService = null;

            _jetpackEffect = null;
        }

        #endregion

        /// <summary>
        /// Initializes the ragdoll with the required data
        /// </summary>
        /// <param name="renderers">All player part renderers</param>
        /// <param name="jetPackEffect">Jetpack effect of the pawn</param>
        public void InitializeRagdoll(SkinnedMeshRenderer[] renderers, JetpackEffect jetPackEffect)
        {
            // Must run before the jetpack death methods and before any fade, since those read
            // these renderers and this effect.
            _renderers = renderers;
            _jetpackEffect = jetPackEffect;
        }

        /// <summary>
        /// Start ragdolling
        /// </summary>
        /// <param name="velocity">The velocity to use in ragdoll ahem</param>
        /// <param name="explosive">Indicates whether the ragdoll should explode outwards</param>
        public void StartRagdoll(int avatarId, Vector3 velocity, Vector3 collisionOffset, bool explosive, bool isGibbed)
        {
            // Stops the animator and puts it at its rest position before physics takes over, so
            // the ragdoll starts from the pose's spot.
            _animator.enabled = false;

            _animator.transform.localPosition = _restorePosition;

            // Gives the launch at least 7 units upward; a small fall also becomes upward, so
            // velocity (3, -2, 0) becomes (7, 7, 0).
            if (Math.Abs(velocity.y) < 7)
            {
                velocity.y = 7;
            }

            // Raises small horizontal speeds to 7 in the same direction; an x of exactly 0 is left
            // at 0.
            if (velocity.x > 0 && velocity.x < 7)
            {
                velocity.x = 7;
            }
            else if (velocity.x < 0 && velocity.x > -7)
            {
                velocity.x = -7;
            }

            // Stays empty when the hit is between the limb bands, and then no gib is spawned.
            int[] bodyPartIndices = Array.Empty<int>();

            // Gore off cancels gibbing, so the body always ragdolls whole.
            if (!_showGore)
            {
                isGibbed = false;
            }

            // Gibbing
            if (isGibbed)
            {
                // A gibbed body is not shown as a ragdoll; all six gib instances (indices 0 to 5)
                // replace it instead.
                _showRagDoll = false;
                bodyPartIndices = new int[] { 0, 1, 2, 3, 4, 5 };

                if (_audioService != null && _gibAudioEvent != null)
                {
                    _audioService.Play(_gibAudioEvent, _transform);
                }
            }
            else
            {
                // Ragdoll
                _showRagDoll = true;
                // The hit's vertical offset picks the band: above 0.7 one gib, above 0.4 arm gibs,
                // below -0.5 leg gibs.
                if (collisionOffset.y > 0.4)
                {
                    // SHOOT STRAIGHT UP
                    if (collisionOffset.y > 0.7)
                    {
                        bodyPartIndices = new int[] { 1 };
                    }
                    else
                    {
                        // An explosive hit detaches both gibs of the band; otherwise one of the
                        // two is chosen at random.
                        if (explosive)
                        {
                            bodyPartIndices = new int[] { 2, 5 };
                        }
                        else
                        {
                            // Integer Random.Range excludes the upper bound, so this yields 1 or 2
                            // with equal chance.
                            int randomArm = UnityEngine.Random.Range(1, 3);
                            switch (randomArm)
                            {
                                case 1:
                                    {
                                        bodyPartIndices = new int[] { 2 };
                                        break;
                                    }
                                case 2:
                                    {
                                        bodyPartIndices = new int[] { 5 };
                                        break;
                                    }
                            }
                        }
                    }
                }
                else if (collisionOffset.y < -0.5)
                {
                    // Same rule as the upper band, using gib indices 3 and 4.
                    if (explosive)
                    {
                        bodyPartIndices = new int[] { 3, 4 };
                    }
                    else
                    {
                        int randomLeg = UnityEngine.Random.Range(1, 3);

                        switch (randomLeg)
                        {
                            case 1:
                                {
                                    bodyPartIndices = new int[] { 3 };
                                    break;
                                }
                            case 2:
                                {
                                    bodyPartIndices = new int[] { 4 };
                                    break;
                                }
                        }
                    }
                }
            }

            // Handle ragdolling of body parts
            if (_showRagDoll)
            {
                // The limb sound plays only when at least one part is being torn off a visible
                // ragdoll.
                if (bodyPartIndices != null && bodyPartIndices.Length > 0 && _showGore)
                {
                    if (_audioService != null && _limbAudioEvent != null)
                    {
                        _audioService.Play(_limbAudioEvent, _transform);
                    }
                }

                // Physics is enabled through a coroutine, so bodies become dynamic only after a
                // frame end.
                ToggleRagdoll(true, velocity, false);
            }
            else
            {
                // Without a visible ragdoll, only the flag is set, so Tick still times the
                // lifetime and runs the fade and cleanup.
                _enabled = true;
            }

            // Handle body part gibbing
            if (_showGore)
            {
                // Runs for both the gibbed and the limb cases; the loop does nothing when no index
                // was chosen.
                for (int bodyPartIndex = 0; bodyPartIndex < bodyPartIndices.Length; bodyPartIndex++)
                {
                    // The index selects the gib instance; the gib's own part ID then selects the
                    // ragdoll transform it spawns from.
                    Gib3d gib = _gibInstances[bodyPartIndices[bodyPartIndex]];
                    gib.gameObject.SetActive(true);
                    Transform ragdollPart = _ragDollTransforms[(int)gib.RagDollPartID];

                    // The handler unsubscribes itself when the gib finishes despawning and
                    // deactivates it.
                    gib.DespawnCompleteEvent += _onGibDespawned;

                    // Set gib transform
                    gib.Transform.position = ragdollPart.position;
                    // Starts from zero rotation so only the yaw copied below is kept.
                    gib.Transform.rotation = Quaternion.identity;
                    Vector3 eulers = gib.Transform.eulerAngles;
                    // Right arm takes the torso's yaw and right leg the left leg's yaw; every
                    // other gib takes the yaw of its own part.
                    switch (gib.RagDollPartID)
                    {
                        case RagdollPartID.RightArm:
                            {
                                // Align it to chest
                                eulers.y = _ragDollTransforms[(int)RagdollPartID.Torso].eulerAngles.y;

                                gib.Transform.eulerAngles = eulers;

                                break;
                            }
                        case RagdollPartID.RightLeg:
                            {
                                // Align it to pelvis
                                eulers.y = _ragDollTransforms[(int)RagdollPartID.LeftLeg].eulerAngles.y;
                                break;
                            }
                        default:
                            {
                                // Align it to ragdoll part
                                eulers.y = ragdollPart.eulerAngles.y;

                                break;
                            }
                    }

                    gib.Transform.eulerAngles = eulers;

                    // Set visual ragdoll part to inactive and spawn blood
                    if (_showRagDoll)
                    {
                        if (_bloodFactory != null)
                        {
                            // The blood is parented to the ragdoll root at the part's local
                            // position, so it moves with the ragdoll.
                            var blood = _bloodFactory.Spawn();

                            if (blood != null)
                            {
                                var transform = blood.Transform;
                                transform.parent = _ragDollRoot;
                                transform.localPosition = ragdollPart.localPosition;
                                transform.rotation = Quaternion.identity;
                            }
                            else
                            {
                                LogError("Shit");
                            }
                        }

                        // Hides the torn-off section on the ragdoll mesh so the gib appears to
                        // replace it.
                        ToggleRagdollPart(gib.RagDollPartID, 0, true);
                    }

                    // Calculate orbital velocity
                    Vector3 randomVector = GetRandomVector(velocity);
                    // The launch direction is the velocity turned by a random spread; spin uses
                    // the same direction scaled by 0.2 to 0.6.
                    Vector3 angularVelocity = randomVector * UnityEngine.Random.Range(0.2f, 0.6f);

                    // Apply push force on gib
                    randomVector *= _gameSettings.GameplaySettings.GibVelocityMultiplier;
                    // Keeps every gib moving upward even when the rotation turned it downward.
                    randomVector.y = Math.Abs(randomVector.y);

                    gib.ApplyForce(randomVector, angularVelocity);
                }
            }

            // A gibbed body is moved far off by a 999 offset on each axis instead of being
            // disabled.
            if (!_showRagDoll)
            {
                _animator.transform.localPosition = Vector3.one * 999;
            }
        }

        /// <summary>
        /// Toggles the ragdoll on or off using physics force
        /// </summary>
        /// <param name="enabled">Value indicating whether the ragdoll should be enabled or not</param>
        /// <param name="velocity">The direction to apply force to the ragdoll</param>
        public void ToggleRagdoll(bool enabled, Vector3 velocity, bool isJetpackDeath)
        {
            // A coroutine starts only on a real change, yet the flag is updated at once even
            // though the physics switch lands frames later.
            if (_enabled != enabled)
            {
                if (enabled)
                {
                    StartCoroutine(RagdollEnableRoutine(velocity, isJetpackDeath));
                }
                else
                {
                    StartCoroutine(RagdollDisableRoutine());
                }
            }

            _enabled = enabled;
        }

        /// <summary>
        /// Starts jetpack death sequence
        /// </summary>
        public void StartJetpackDeath()
        {
            // Jetpack death holds the body in place: the ragdoll is enabled with colliders and
            // gravity off and no impulse.
            _animator.enabled = false;

            _animator.transform.localPosition = _restorePosition;

            ToggleRagdoll(true, Vector3.zero, true);
            _jetpackEffect.ShowJetpackDeathEffect(true);
        }

        /// <summary>
        /// Ends jetpack death sequence
        /// </summary>
        /// <param name="position">The current pawn position</param>
        public void EndJetpackDeath(Vector3 position)
        {
            // Only the first renderer is hidden before the gibs burst out at the pawn's position.
            _renderers[0].enabled = false;

            ExplodeRagdoll(position);
            _jetpackEffect.ShowJetpackDeathEffect(false);
        }

        /// <summary>
        /// Disables the ragdoll routine
        /// </summary>
        /// <returns>IEnumerator</returns>
        private IEnumerator RagdollDisableRoutine()
        {
            // The animator is enabled just long enough to set the trigger, then stopped again
            // before the bodies are frozen.
            _animator.enabled = true;
            _animator.SetTrigger("Jiggle");
            _animator.enabled = false;

            // We have to yield so the animator works before we disable the rigidbodies!
            yield return new WaitForEndOfFrame();

            // Colliders go off before the bodies turn kinematic, so no contact is resolved in
            // between.
            for (int i = 0; i < _colliders.Length; i++)
            {
                Collider collider = _colliders[i];
                collider.enabled = false;
            }

            for (int i = 0; i < _ragdollRigidbodies.Length; i++)
            {
                Rigidbody body = _ragdollRigidbodies[i];
                body.Sleep();
                body.isKinematic = true;
                body.useGravity = false;
            }

            // We have to yield again so we ensure the skinned mesh is actually gone before we show it again!
            yield return new WaitForEndOfFrame();
            // A clear color keeps the batch copy invisible until something sets it again.
            if(_batchInfo != null)
            {
                _batchInfo._color = Color.clear;
            }
            // Root rotation, animator trigger and position are reset before listeners hear that
            // despawn is complete.
            _ragDollRoot.localRotation = Quaternion.identity;
            _animator.enabled = true;
            _animator.ResetTrigger("Jiggle");
            _animator.transform.localPosition = _restorePosition;
            // Okay done
            RagdollDespawnComplete onDespawnCompleteHandler = RagdollDespawnComplete;
            if (onDespawnCompleteHandler != null)
            {
                onDespawnCompleteHandler(this);
            }
        }

        /// <summary>
        /// Mirrors the disable routine: wait a frame end, wake the bodies, wait again, then queue
        /// the impulse for FixedUpdate.
        /// </summary>
        private IEnumerator RagdollEnableRoutine(Vector3 velocity, bool isJetpackDeath)
        {
            _animator.enabled = false;

            yield return new WaitForEndOfFrame();

            // On jetpack death colliders stay off, so the floating body does not collide.
            for (int i = 0; i < _colliders.Length; i++)
            {
                Collider collider = _colliders[i];
                collider.enabled = !isJetpackDeath;
            }

            for (int i = 0; i < _ragdollRigidbodies.Length; i++)
            {
                Rigidbody body = _ragdollRigidbodies[i];
                body.isKinematic = false;
                body.useGravity = !isJetpackDeath;
            }

            // Applies the same gravity rule to the first collected body again.
            _ragdollRigidbodies[0].useGravity = !isJetpackDeath;

            yield return new WaitForEndOfFrame();

            // Jetpack death queues no impulse; the velocity is stored either way.
            _applyForce = !isJetpackDeath;
            _ragDollForce = velocity;
        }

        /// <summary>
        /// Explodes the ragdoll with gibs
        /// </summary>
        public void ExplodeRagdoll(Vector3 position)
        {
            // Unlike StartRagdoll, every gib instance bursts out here, all from the same point.
            if (_showGore)
            {
                if (_audioService != null && _gibAudioEvent != null)
                {
                    _audioService.Play(_gibAudioEvent, _transform);
                }

                if (_gibInstances != null)
                {
                    for (int i = 0; i < _gibInstances.Count; i++)
                    {
                        Gib3d gibInstance = _gibInstances[i];
                        // Skips list entries that are null references.
                        if (object.ReferenceEquals(gibInstance, null))
                        {
                            continue;
                        }

                        gibInstance.Transform.position = position;
                        gibInstance.gameObject.SetActive(true);

                        gibInstance.DespawnCompleteEvent += _onGibDespawned;

                        // A random direction in the XY plane at speed 20; an angle of pi/2 gives
                        // (0, 20, 0).
                        float randomAngle = UnityEngine.Random.Range(0, 2 * (float)Math.PI);

                        var va = Vector3.zero;

                        va.x = MathUtility.Cos(randomAngle);
                        va.y = MathUtility.Sin(randomAngle);

                        va *= 20;

                        // Steep downward launches are flipped up at half speed: a y of -16 becomes
                        // 8, while -8 stays.
                        if (va.y < -10)
                        {
                            va.y = -va.y * 0.5f;
                        }

                        // Calculate orbital velocity
                        Vector3 orbitalVelocity = va * UnityEngine.Random.Range(0.2f, 0.6f);

                        gibInstance.ApplyForce(va, orbitalVelocity);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles rendering of a ragdoll part
        /// </summary>
        /// <param name="part">The part to toggle</param>
        /// <param name="toggleValue">The visibility value to set on the part</param>
        public void ToggleRagdollPart(RagdollPartID part, int toggleValue, bool skipSettingRenderer = false)
        {
            // Without batch info there is nothing to hide, so the call does nothing.
            if (_batchInfo == null)
            {
                return;
            }

            var parts = _batchInfo._bodyParts;
            // Each part maps to its slots in the twelve-slot array; slot 3 is set by no case, and
            // unlisted IDs change nothing.
            switch (part)
            {
                case RagdollPartID.Torso:
                {
                    parts[1] = toggleValue;
                    parts[2] = toggleValue;

                    break;
                }
                case RagdollPartID.Head:
                {
                    parts[0] = toggleValue;
                    break;
                }
                case RagdollPartID.LeftArm:
                {
                    parts[5] = toggleValue;
                    parts[7] = toggleValue;
                    break;
                }
                case RagdollPartID.LeftLeg:
                {
                    parts[8] = toggleValue;
                    parts[10] = toggleValue;

                    break;
                }
                case RagdollPartID.RightArm:
                {
                    parts[4] = toggleValue;
                    parts[6] = toggleValue;

                    break;
                }
                case RagdollPartID.RightLeg:
                {
                    parts[9] = toggleValue;
                    parts[11] = toggleValue;

                    break;
                }
            }
        }
        /// <summary>
        /// Apply force to the casters root transform
        /// </summary>
        /// <param name="force">The direction to apply force</param>
        private void ApplyForce(Vector3 force)
        {
            // Impulse mode adds the force as an instant change of momentum, not spread over time.
            if (!object.ReferenceEquals(_rootRigidBody, null))
            {
                if (!object.ReferenceEquals(_rootRigidBody, null))
                {
                    _rootRigidBody.AddForce(force, ForceMode.Impulse);
                }
            }
        }

        /// <summary>
        /// Fades out the ragdoll after time has passed
        /// </summary>
        /// <returns></returns>
        private IEnumerator CleanUpRagDollRoutine()
        {
            // Notify ragdoll despawn begin
            RagdollDespawnBeginEvent onDespawnBeginHandler = RagdollDespawnBegin;
            if (onDespawnBeginHandler != null)
            {
                onDespawnBeginHandler(this);
            }

            // Alpha over time
            Vector4 startColor = Color.white;
            // Lerping between these drives every channel, alpha included, from 1 to 0; halfway
            // through the fade the color is (0.5, 0.5, 0.5, 0.5).
            Vector4 endColor = Color.clear;
            endColor.w = 0;

            // Blood stops emitting first, so its particles can finish while the body fades.
            if (_bloodFactory != null)
            {
                var objs = _bloodFactory.Objects;
                for (var i = 0; i < objs.Count; ++i)
                {
                    var obj = objs[i];
                    if (obj != null && obj.Active)
                    {
                        obj.StopEffect();
                    }
                }
            }

            // One step per frame; the last frame before the limit still has a small alpha, since
            // clear is never written inside the loop.
            while (_currentFadeTime < RagdollFadeTime)
            {
                if (_batchInfo != null)
                {
                    _batchInfo._color = Vector4.Lerp(startColor, endColor, _currentFadeTime / RagdollFadeTime);
                }

                _currentFadeTime += Time.deltaTime;
                yield return null;
            }

            // All renderers are hidden once the fade ends, before the ragdoll data is reset.
            for (int i = 0; i < _renderers.Length; i++)
            {
                SkinnedMeshRenderer renderer = _renderers[i];
                if (renderer != null)
                {
                    renderer.enabled = false;
                }
            }

            // Resets flags and timers and turns the ragdoll off.
            CleanUpRagdollData();

            _showRagDoll = false;
        }

        /// <summary>
        /// Cleans up any remaining ragdoll artifacts
        /// </summary>
        private void CleanUpRagdollData()
        {
            // Clears _despawning and both timers so the next ragdoll starts its lifetime and fade
            // from zero.
            ClearRagdollBloodEffects();
            _despawning = false;
            _ragDollLifeTimer = 0f;
            _currentFadeTime = 0f;

            // Starts the disable routine, which after two frame ends puts the animator back at
            // _restorePosition, overriding the 999 offset set below.
            ToggleRagdoll(false, Vector3.zero, false);

            _animator.enabled = true;
            // Tells listeners the animator is running again.
            _pawnAnimatorEnabledSignal.Fire();

            if (_batchInfo != null)
            {
                // Sets every section back to visible for the next use.
                float[] parts = _batchInfo._bodyParts;
                for (int i = 0; i < parts.Length; ++i)
                {
                    parts[i] = 1f;
                }
            }

            _animator.transform.localPosition = Vector3.one * 999;

            _showRagDoll = false;
        }

        /// <summary>
        /// Brings the animated body back from the 999 offset to where it was captured in
        /// Initialize.
        /// </summary>
        public void RestoreRagdoll()
        {
            _animator.transform.localPosition = _restorePosition;
        }

        /// <summary>
        /// Rotates the source vector by a random spread angle from the gameplay settings
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private Vector3 GetRandomVector(Vector3 source)
        {
            // The spread angle is drawn between the settings' minimum and maximum, then passed to
            // RotateVector.
            float angle = UnityEngine.Random.Range(_gameSettings.GameplaySettings.GibMinSpreadAmount, _gameSettings.GameplaySettings.GibMaxSpreadAmount);
            return RotateVector(source, angle);
        }

        /// <summary>
        /// Rotates a 2d vector by an angle
        /// </summary>
        /// <param name="source">Source vector-to-rotate</param>
        /// <param name="angle">Angle to rotate vector by</param>
        /// <returns>Returns rotated vector by angle</returns>
        private Vector3 RotateVector(Vector3 source, float angle)
        {
            // Rotates in the XY plane only and drops z, so gibs move in the game's 2D plane.
            Vector3 returnVector;

            // Standard 2D rotation; with cos 0 and sin 1 (a quarter turn) the vector (1, 0)
            // becomes (0, 1).
            returnVector.x = MathUtility.Cos(angle) * source.x - MathUtility.Sin(angle) * source.y;
            returnVector.y = MathUtility.Sin(angle) * source.x + MathUtility.Cos(angle) * source.y;
            returnVector.z = 0f;

            return returnVector;
        }

        /// <summary>
        /// Despawn complete spawn for an individual gib
        /// </summary>
        /// <param name="gib">Gib who's despawn has completed</param>
        private void OnGibDespawnComplete(Gib3d gib)
        {
            // Returns the gib to its inactive state so it can be reused, and drops the handler
            // added at spawn.
            gib.gameObject.SetActive(false);
            gib.DespawnCompleteEvent -= _onGibDespawned;
        }

        /// <summary>
        /// Called through the show gore signal; takes effect on the next StartRagdoll or
        /// ExplodeRagdoll.
        /// </summary>
        private void OnShowGore(bool show)
        {
            _showGore = show;
        }
    }

    /// <summary>
    /// Represents a blood "object" that floats around while a player is ragdolling
    /// </summary>
    public class RagdollBlood : MonoPoolable
    {
        /// <summary>
        /// Particle system played and stopped by this pooled blood object.
        /// </summary>
        [SerializeField]
        private ParticleSystem _particleSystem;

        /// <summary>
        /// Plays the blood effect
        /// </summary>
        public void PlayEffect()
        {
            if (!object.ReferenceEquals(_particleSystem, null))
            {
                _particleSystem.Play();
            }
        }

        /// <summary>
        /// Stops new particles while the ones already emitted finish their lives; child systems are
        /// not stopped.
        /// </summary>
        public void StopEffect()
        {
            if (!object.ReferenceEquals(_particleSystem, null))
            {
                _particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
}
