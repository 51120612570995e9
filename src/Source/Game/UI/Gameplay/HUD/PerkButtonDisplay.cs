/*
 * Drives a HUD perk button: its fill image shows incoming perk charge, a click triggers the perk
 * once the fill is full, and after activation a countdown is animated. Initialize, run after
 * injection, hooks the injected signals and the button click, and OnDestroy undoes each hook and
 * releases the loaded icon sprite. Charge arrives through OnUpdatePerkFillSignal, and activation
 * arrives through OnPerkActivated, which starts the cooldown that Tick draws down each frame.
 * _visible, _fill, _cooldown and _cooldownTimer are shared by these handlers, and UI and game
 * state changes reset or redraw them.
 */
using SBM.DependencyInjection;
using SBM.Tickers;
using Source.Core.ZalbenexClientService;
using Source.Core.Audio;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.Data;
using Source.Game.InputDevices;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class PerkButtonDisplay : SBM.SBMBehaviour, SBM.DependencyInjection.IInitialize, ITickable
    {
        /// <summary>
        /// Full fill amount. Incoming charge and the drawn fill are compared against it to decide
        /// whether the perk is ready.
        /// </summary>
        private const float Full = 1.0f;

        
        private GameplayInputSignal _gameplayInputSignal;
        [Inject]
        public GameplayInputSignal GameplayInputSignal
        {
            get { return _gameplayInputSignal; }
            set { _gameplayInputSignal = value; }
        }
        
        private UpdatePerkFillSignal _updatePerkFillSignal;
        [Inject]
        public UpdatePerkFillSignal UpdatePerkFillSignal
        {
            get { return _updatePerkFillSignal; }
            set { _updatePerkFillSignal = value; }
        }
        
        private IAudioService _audioService;
        [Inject]
        public IAudioService AudioService
        {
            get { return _audioService; }
            set { _audioService = value; }
        }
        
        private GameplayUIStateChangeSignal _gameplayUIStateChangeSignal;
        [Inject]
        public GameplayUIStateChangeSignal GameplayUIStateChangeSignal
        {
            get { return _gameplayUIStateChangeSignal; }
            set { _gameplayUIStateChangeSignal = value; }
        }
        
        private GameStateChangedSignal _gameStateChanged;
        [Inject]
        public GameStateChangedSignal GameStateChanged
        {
            get { return _gameStateChanged; }
            set { _gameStateChanged = value; }
        }

        /// <summary>
        /// True only after the last visibility update saw the Spawned UI state. Charge updates
        /// received while this is false are stored in _fill but not drawn.
        /// </summary>
        private bool _visible;
        /// <summary>
        /// Last charge value received, kept so it can be redrawn when the button becomes visible
        /// again.
        /// </summary>
        private float _fill;
        
        private UpdatePerkDataSignal _updatePerkDataSignal;
        [Inject]
        public UpdatePerkDataSignal UpdatePerkDataSignal
        {
            get { return _updatePerkDataSignal; }
            set { _updatePerkDataSignal = value; }
        }

        /// <summary>
        /// Perk data from UpdatePerkDataSignal. DurationTime sets the cooldown length and ID looks
        /// up ready audio, so this must arrive before a full charge or an activation is handled.
        /// </summary>
        private Perk _perk;
        /// <summary>
        /// _cooldown marks the post-activation countdown that Tick animates, and _cooldownTimer
        /// holds the seconds elapsed in it.
        /// </summary>
        private bool _cooldown;
        private float _cooldownTimer;

        
        private SetPerkIconSignal _setPerkIconSignal;
        [Inject]
        public SetPerkIconSignal SetPerkIconSignal
        {
            get { return _setPerkIconSignal; }
            set { _setPerkIconSignal = value; }
        }
        
        private IVisualDataService _visualDataService;
        [Inject]
        public IVisualDataService VisualDataService
        {
            get { return _visualDataService; }
            set { _visualDataService = value; }
        }
        
        private PerkActivatedSignal _perkActivatedSignal;
        [Inject]
        public PerkActivatedSignal PerkActivatedSignal { set { _perkActivatedSignal = value; } }

        /// <summary>
        /// Sprite and visual data are kept so OnDestroy can hand the sprite back to the visual data
        /// service.
        /// </summary>
        private Sprite _perkSprite;
        private PerkVisualData _perkVisualData;
        /// <summary>
        /// Cached in Initialize and read by OnGameplayUIStateChanged for its parent check.
        /// </summary>
        private GameObject _gameObject;

        [SerializeField] private Button _perkButton = null;
        [SerializeField] private Animator _animator = null;
        [SerializeField] private Image _fillImage = null;
        [SerializeField] private Image _perkIcon = null;
        [SerializeField] private CustomColors _customColours = null;
        [SerializeField] private InputDeviceSettings _inputSettings = null;
        
        /// <summary>
        /// Copied from the perk visual data in OnSetPerkIconSignal and played on activation. Both
        /// stay null until an icon is set.
        /// </summary>
        private AudioEvent _deployEffectAudio;
        private AudioEvent _deployVOAudio;


        public PerkButtonDisplay()
        {
        }

        public void Initialize()
        {
            _gameObject = gameObject;
            
            // The fill starts empty and white, so the button shows no charge until the first fill
            // update.
            if (_fillImage != null)
            {
                _fillImage.color = _customColours.White;
                _fillImage.fillAmount = 0;
            }
            else {
                _logger.LogError("FIll image reference missing! GameObject: {0}", name);
            }
            
            if (_perkIcon == null)
            {
                LogError("Perk icon reference is missing! GameObject: {0}", name);
            }

            if (_perkButton != null)
            {
                // With a Guest authentication platform the button is made non-interactable, so
                // clicks can't trigger the perk. The listener is still attached.
                _perkButton.interactable = PlatformUtility.GetAuthenticationPlatform() != AuthenticationType.Guest;
                _perkButton.onClick.AddListener(OnPerkButtonPressed);
            }
            else
            {
                LogError("Perk button reference is missing! GameObject: {0}", name);
            }

            if (_animator == null)
            {
                LogError("Perk button animator reference is missing! GameObject: {0}", name);
            }

            // Signals hooked with Register are released with UnRegister in OnDestroy, and those
            // exposing Event use += here and -= there.
            if (_setPerkIconSignal != null)
            {
                _setPerkIconSignal.Register(OnSetPerkIconSignal);
            }
            else
            {
                _logger.LogError("failed to inject SetPerkIconSignal");
            }

            if (_updatePerkFillSignal != null)
            {
                _updatePerkFillSignal.Register(OnUpdatePerkFillSignal);
            }
            else
            {
                _logger.LogError("Failed to inject UpdatePerkFillSignal");
            }

            if (_gameplayInputSignal == null)
            {
                LogError("Gameplay input signal not found!");
            }

            if (_audioService == null)
            {
                LogError("_audioService not found!");
            }

            if (_gameplayUIStateChangeSignal != null)
            {
                _gameplayUIStateChangeSignal.Event += OnGameplayUIStateChanged;
            }
            else
            {
                LogError("Gameplay UI state change signal not found!");
            }

            // No error is logged when this signal is absent, and the button then gets no
            // game-state resets.
            if (_gameStateChanged != null)
            {
                _gameStateChanged.Event += OnGameStateChanged;
            }

            if (_updatePerkDataSignal != null)
            {
                _updatePerkDataSignal.Event += OnPerkDataUpdated;
            }
            else
            {
                LogError("Update perk data not found!");
            }

            if (_inputSettings == null)
            {
                LogError("Input settings not referenced! GameObject: {0}",this.name);
            }
            
            if (_visualDataService == null)
            {
                LogError("_visualDataService not referenced injected!");
            }

            if (_perkActivatedSignal != null)
            {
                _perkActivatedSignal.Event += OnPerkActivated;
            }
            else
            {
                LogError("Failed to inject _perkActivatedSignal");
            }
        }

        /// <summary>
        /// Runs the cooldown: fill = Lerp(1, 0, timer / DurationTime), then the timer advances by
        /// the frame time. With DurationTime 10 and 2.5 s elapsed, the fill is 0.75. When the timer
        /// reaches DurationTime, the colour returns to white and the cooldown ends. The fill keeps
        /// its last drawn value until the next charge update.
        /// </summary>
        public void Tick()
        {
            if (_cooldown)
            {
                if (_cooldownTimer < _perk.DurationTime)
                {
                    _fillImage.fillAmount = Mathf.Lerp(Full, 0, _cooldownTimer / _perk.DurationTime);
                    _cooldownTimer += Time.deltaTime;
                }
                else
                {
                    _fillImage.color = _customColours.White;
                    _cooldown = false;
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_setPerkIconSignal != null)
            {
                _setPerkIconSignal.UnRegister(OnSetPerkIconSignal);
            }

            if (_updatePerkFillSignal != null)
            {
                _updatePerkFillSignal.UnRegister(OnUpdatePerkFillSignal);
            }

            if (_perkButton != null)
            {
                _perkButton.onClick.RemoveListener(OnPerkButtonPressed);
            }

            if (_gameplayUIStateChangeSignal != null)
            {
                _gameplayUIStateChangeSignal.Event -= OnGameplayUIStateChanged;
            }

            if (_updatePerkDataSignal != null)
            {
                _updatePerkDataSignal.Event -= OnPerkDataUpdated;
            }

            if (_gameStateChanged != null)
            {
                _gameStateChanged.Event -= OnGameStateChanged;
            }

            if (_perkActivatedSignal != null)
            {
                _perkActivatedSignal.Event -= OnPerkActivated;
            }

            // The sprite is released only when visual data is set, which pairs it with the
            // GetCardSprite call in OnSetPerkIconSignal.
            if (_perkVisualData != null)
            {
                _visualDataService.ReleaseCardSprite(_perkVisualData, _perkSprite);
            }
            // Drops the references to the injected services and loaded assets held by this
            // component.
            _gameplayInputSignal = null;
            _setPerkIconSignal = null;
            _updatePerkFillSignal = null;
            _audioService = null;
            _gameplayUIStateChangeSignal = null;
            _updatePerkDataSignal = null;
            _gameStateChanged = null;
            _perkActivatedSignal = null;
            _perkVisualData = null;
            _perkSprite = null;
            _gameObject = null;
        }

        /// <summary>
        /// Plays whichever deploy audio events the perk supplied, tints the fill with the cooldown
        /// colour and zeroes the timer, so Tick starts from a full bar.
        /// </summary>
        private void OnPerkActivated()
        {
            if (_deployEffectAudio != null)
            {
                _audioService.Play(_deployEffectAudio);
            }

            if (_deployVOAudio != null)
            {
                _audioService.Play(_deployVOAudio);
            }
            
            _fillImage.color = _customColours.PerkCooldown;
            _cooldown = true;
            _cooldownTimer = 0;
        }
        
        /// <summary>
        /// Fires ActivatePerk only while the button is visible, the drawn fillAmount is at Full and
        /// the input signal exists. The check reads fillAmount rather than _fill, so once Tick
        /// draws the bar below 1 a press does nothing.
        /// </summary>
        private void OnPerkButtonPressed()
        {
            if (_visible && _fillImage.fillAmount >= Full && _gameplayInputSignal != null)
            {
                _gameplayInputSignal.Fire(GameplayInputType.ActivatePerk);
            }
        }

        /// <summary>
        /// The value is stored before the null check, so a null argument clears the stored data and
        /// OnDestroy then skips the release. The icon arrives through the OnPerkIconLoaded
        /// callback, and the audio events are copied straight away. Nothing is loaded when the data
        /// or the icon image is missing.
        /// </summary>
        private void OnSetPerkIconSignal(PerkVisualData perkVisualData)
        {
            _perkVisualData = perkVisualData;

            if (_perkVisualData != null && _perkIcon != null)
            {
                _visualDataService.GetCardSprite(_perkVisualData, OnPerkIconLoaded);
                _deployEffectAudio = _perkVisualData.DeployEffectAudio;
                _deployVOAudio = _perkVisualData.DeployVOAudio;
                
                // A missing audio event is only logged, and OnPerkActivated skips null events.
                if (_deployEffectAudio == null)
                {
                    _logger.LogError($"No Audio event for {nameof(_deployEffectAudio)}! Please assign for Perk: {perkVisualData.name}.");
                }

                if (_deployVOAudio == null)
                {
                    _logger.LogError($"No Audio event for {nameof(_deployVOAudio)}! Please assign for Perk: {perkVisualData.name}.");
                }
            }
        }
        
        /// <summary>
        /// The value is always stored but drawn only while visible. For example, a fill of 0.4
        /// draws fillAmount 0.4, hides the animator object and turns the icon black. A fill of 1
        /// plays the ready audio, shows the animator object and turns the icon white. Mathf.Lerp
        /// clamps its factor, so 1.3 draws as 1 and -0.2 draws as 0.
        /// </summary>
        private void OnUpdatePerkFillSignal(float fill)
        {
            _fill = fill;
            
            if (_visible)
            {
                if (_fill >= Full)
                {
                    // Ready audio comes from the visual data service's record for the current perk
                    // ID. It plays on every visible call with a full value, including the redraw
                    // from OnGameplayUIStateChanged.
                    var perkInventory = _visualDataService.GetPerk(_perk.ID);
                    
                    if (perkInventory != null)
                    {
                        if (perkInventory.ReadyEffectAudio != null)
                        {
                            _audioService.Play(perkInventory.ReadyEffectAudio);
                        }
                        
                        if (perkInventory.ReadyVOAudio != null)
                        {
                            _audioService.Play(perkInventory.ReadyVOAudio);
                        }
                    }
                }
                
                // The animator's object works as the ready indicator and is active only at full
                // charge.
                _animator.gameObject.SetActive(_fill >= Full);
                _fillImage.fillAmount = Mathf.Lerp(0, Full, _fill);
                _perkIcon.color = _fill >= Full ? _customColours.White : _customColours.Black;
            }
        }

        /// <summary>
        /// The Spectating state cancels a running cooldown and whitens the fill. Visibility changes
        /// only when the button has no parent or its parent is active in the hierarchy. Otherwise
        /// _visible and the object's active state keep their old values. When the button becomes
        /// visible, the stored charge is redrawn.
        /// </summary>
        private void OnGameplayUIStateChanged(GameplayUIState state)
        {
            if (_cooldown && state == GameplayUIState.Spectating)
            {
                _cooldown = false;
                _cooldownTimer = 0;
                _fillImage.color = _customColours.White;
            }
            if (_gameObject.transform.parent == null || _gameObject.transform.parent.gameObject.activeInHierarchy)
            {
                _visible = (state == GameplayUIState.Spawned);
                this.gameObject.SetActive(_visible);

                if (_visible)
                {
                    OnUpdatePerkFillSignal(_fill);
                }
            }
        }
        
        /// <summary>
        /// Any game state other than Overtime or SuddenDeath resets the charge to 0, drawn only if
        /// the button is visible. It also whitens the fill and stops the cooldown, while Overtime
        /// and SuddenDeath keep the current charge. _cooldownTimer isn't reset here;
        /// OnPerkActivated zeroes it before the next cooldown.
        /// </summary>
        private void OnGameStateChanged(NorviRio.Core.GameState state)
        {
            if (state != NorviRio.Core.GameState.Overtime && state != NorviRio.Core.GameState.SuddenDeath)
            {
                OnUpdatePerkFillSignal(0);
                _fillImage.color = _customColours.White;
                _cooldown = false;
            }
        }
        
        /// <summary>
        /// Replaces the current perk. Tick and the full-charge audio lookup read it.
        /// </summary>
        private void OnPerkDataUpdated(Perk data)
        {
            _perk = data;
        }

        /// <summary>
        /// Callback for GetCardSprite. The sprite is kept so OnDestroy can release it.
        /// </summary>
        private void OnPerkIconLoaded(Sprite asset)
        {
            _perkSprite = asset;
            _perkIcon.sprite = _perkSprite;
        }
    }
}
