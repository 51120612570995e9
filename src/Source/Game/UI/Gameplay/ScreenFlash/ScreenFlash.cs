namespace Source.Game.UI.Gameplay.ScreenFlash
{
    using SBM;
    using SBM.DependencyInjection;
    using SBM.Tickers;
    using Source.Core.ZalbenexClientService;
    using Source.Core.Tweens;
    using Source.Core.Util;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// ScreenFlash shows a UI indicator on the screen in a specific colour. On different occasions, it will show 
    /// a different colour. This class handles the visual part of ScreenFlashes.
    /// </summary>
    public sealed class ScreenFlash : SBMBehaviour, IInitialize, ITickable
    {
        [SerializeField]
        private Image _flashImage = null;

        [SerializeField]
        private CustomColors _customColours = null;

        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float _regularDuration = 0.5f;

        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float _intenseDuration = 1.0f;

        [SerializeField]
        private EasingTypes _easeType = EasingTypes.SineOut;

        /// <summary>
        /// Signal for signalling a player being killed
        /// </summary>
        private PawnKilledSignal _pawnKilled;

        /// <summary>
        /// Used for tweening colors
        /// </summary>
        private ITween<Color> _tween;

        /// <summary>
        /// Signal for an input being about to be pressed
        /// </summary>
        private GameplayInputSignal _gameplayInputSignal;

        /// <summary>
        /// The pickup despawned signal.
        /// </summary>
        private PickupDespawnedSignal _pickupDespawnedSignal;

        /// <summary>
        /// Sets The Pawn Killed Signal.
        /// </summary>
        [Inject]
        public PawnKilledSignal PawnKilledSignal
        {
            private get { return _pawnKilled; }
            set { _pawnKilled = value; }
        }

        /// <summary>
        /// Sets the Color Tween
        /// </summary>
        [Inject]
        public ITween<Color> Tween
        {
            private get { return _tween; }
            set { _tween = value; }
        }

        /// <summary>
        /// Sets the signal for when a gameplay input is made
        /// </summary>
        [Inject]
        public GameplayInputSignal GameplayInputSignal
        {
            private get { return _gameplayInputSignal; }
            set { _gameplayInputSignal = value; }
        }

        /// <summary>
        /// Sets the Pickup Despawned Signal
        /// </summary>
        [Inject]
        public PickupDespawnedSignal PickupDespawnedSignal
        {
            private get { return _pickupDespawnedSignal; }
            set { _pickupDespawnedSignal = value; }
        }

        protected override void Awake()
        {
            base.Awake();

            if (_flashImage != null)
            {
                _flashImage.enabled = false;
            }
            else
            {
                LogError("Flash image reference not set! GameObject; {0}", name);
            }

            if (_customColours == null)
            {
                LogError("Custom colours not set! GameObject: {0}", name);
            }
        }

        /// <summary>
        /// Initializes this ScreenFlash by listening to all relevant signals
        /// </summary>
        public void Initialize()
        {
            if (_pawnKilled != null)
            {
                _pawnKilled.Event += OnPlayerKilled;
            }
            else
            {
                LogError("Player killed signal not found!");
            }


            if (_gameplayInputSignal != null)
            {
                _gameplayInputSignal.Event += OnGameplayInput;
            }
            else
            {
                LogError("Gameplay input signal not found!");
            }

            if (_pickupDespawnedSignal != null)
            {
                _pickupDespawnedSignal.Event += OnPickupDespawned;
            }
            else
            {
                LogError("Player collected device signal not found!");
            }

            if (_tween != null)
            {
                _tween.Complete += OnColorTweened;
            }
            else
            {
                LogError("Color tweener not found!");
            }
        }

        /// <summary>
        /// Updates this ScreenFlash's tween and image color
        /// </summary>
        public void Tick()
        {
            if (_tween.State == TweenState.Running)
            {
                _tween.Update();
                _flashImage.color = _tween.Value;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_pawnKilled != null)
            {
                _pawnKilled.Event -= OnPlayerKilled;
            }

            if (_gameplayInputSignal != null)
            {
                _gameplayInputSignal.Event -= OnGameplayInput;
            }

            if (_tween != null)
            {
                _tween.Complete -= OnColorTweened;
                _tween.Stop();
            }

            if (_pickupDespawnedSignal != null)
            {
                _pickupDespawnedSignal.Event -= OnPickupDespawned;
            }

            _pawnKilled = null;
            _gameplayInputSignal = null;
            _tween = null;
            _pickupDespawnedSignal = null;
        }

        /// <summary>
        /// Starts a tween to flash the specified color for the specified duration.
        /// </summary>
        /// <param name="color">The color</param>
        /// <param name="duration">The duration</param>
        private void Flash(Color color, float duration)
        {
            _flashImage.enabled = true;
            _tween.Start(color, Color.clear, _easeType, duration);
        }

        /// <summary>
        /// Event handler for OnPlayerKilled. Creates a different kind of screen flash depending on whether the local player killed or was killed.
        /// </summary>
        /// <param name="victim">The player that was killed</param>
        /// <param name="instigator">The player that killed</param>
        /// <param name="info">The kill info, such as which weapon dealt the killing blow</param>
        private void OnPlayerKilled(NorviRio.Core.BasePlayerController victim, NorviRio.Core.BasePlayerController instigator, KillInfo info)
        {
            if (instigator != null && instigator.IsOwner && victim != null)
            {
                Flash(_customColours.Killed, _regularDuration);
            }
            else if (victim != null && victim.IsOwner)
            {
                Flash(_customColours.Died, _intenseDuration);
            }
        }

        /// <summary>
        /// Event handler for OnGameplayInput. Creates a different kind of screen flash depending on which action was executed.
        /// </summary>
        /// <param name="inputType">The input type. What the player is about to do.</param>
        private void OnGameplayInput(GameplayInputType inputType)
        {
            if (inputType == GameplayInputType.ActivatePerk)
            {
                Flash(_customColours.ActivatePerk, _regularDuration);
            }
        }

        /// <summary>
        /// Event handler for PickupDespawned. Creates a different kind of screen flash depending on which action was executed.
        /// </summary>
        /// <param name="info">The player and spawn item type.</param>
        private void OnPickupDespawned(PickupDespawnInfo info)
        {
            if (info._isLocalPlayer)
            {
                if (info._spawnItemType == NorviRio.Core.SpawnItemType.Shields)
                {
                    Flash(_customColours.PickedUpShield, _regularDuration);
                }
                else if (info._spawnItemType == NorviRio.Core.SpawnItemType.DoubleDamage)
                {
                    Flash(_customColours.PickedUpDoubleDamage, _regularDuration);
                }
                else if (info._spawnItemType == NorviRio.Core.SpawnItemType.Invisibility)
                {
                    Flash(_customColours.PickedUpInvisibility, _regularDuration);
                }
                else if (info._spawnItemType == NorviRio.Core.SpawnItemType.Unknown)
                {
                    Flash(_customColours.PickedUpHealth, _regularDuration);
                }
            }
        }

        /// <summary>
        /// Invoked by the <see cref="ITween{T}"/> Complete event to remove flash effect after color change.
        /// </summary>
        private void OnColorTweened()
        {
            _flashImage.enabled = false;
        }
    }
}
