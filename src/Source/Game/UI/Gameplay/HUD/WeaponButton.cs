/*
 * Shows one weapon slot on the gameplay HUD, primary or secondary according to _isPrimary, with a
 * card image, a fill bar and a selected or unselected frame. Initialize registers handlers on the
 * injected signals and the press listener. Weapon signals carry a primary flag, and each handler
 * acts only when the flag matches this instance, so both slots can listen to the same signals.
 * Visibility depends on both the last ShowHUD value and the UI state. OnDestroy unregisters every
 * hook and releases the loaded card sprite.
 */
using Source.Core.ResourceServices;
using SBM.DependencyInjection;
using Source.Game.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.HUD
{
    public class WeaponButton : SBM.SBMBehaviour, SBM.DependencyInjection.IInitialize
    {
        /// <summary>
        /// Half-transparent black tint applied to the weapon image when the weapon counts as
        /// disabled.
        /// </summary>
        private static readonly Color DisableColor = new Color(0, 0, 0, 0.5f);

        private IVisualDataService _visualDataService;
        [Inject]
        public IVisualDataService VisualDataService
        {
            set { _visualDataService = value; }
        }

        private SetWeaponSelectionSignal _setPrimarySelectedSignal;
        [Inject]
        public SetWeaponSelectionSignal SetWeaponSelectedSignal
        {
            set { _setPrimarySelectedSignal = value; }
        }
        
        private GameplayInputSignal _gameplayInputSignal;
        [Inject] 
        public GameplayInputSignal GameplayInputSignal
        {
            set { _gameplayInputSignal = value; }
        }

        private GameplayUIStateChangeSignal _gameplayUIStateChangeSignal;
        [Inject]
        public GameplayUIStateChangeSignal GameplayUIStateChangeSignal
        {
            set { _gameplayUIStateChangeSignal = value; }
        }

        private UpdateWeaponFillSignal _updateWeaponFillSignal;
        [Inject]
        public UpdateWeaponFillSignal UpdateWeaponFillSignal
        {
            set { _updateWeaponFillSignal = value; }
        }

        private WeaponCooldownChangedSignal _weaponCooldownChangedSignal;
        [Inject]
        public WeaponCooldownChangedSignal WeaponCooldownChangedSignal
        {
            set { _weaponCooldownChangedSignal = value; }
        }

        private UpdateWeaponImageSignal _updateWeaponImageSignal;
        [Inject]
        public UpdateWeaponImageSignal UpdateWeaponImageSignal { set { _updateWeaponImageSignal = value; } }

        private Sprite _weaponCardSprite;
        private WeaponVisualData _weaponVisualData;

        private ShowHUDSignal _showHUDSignal;
        [Inject]
        private ShowHUDSignal ShowHUDSignal
        {
            set { _showHUDSignal = value; }
        }

        [SerializeField] private PressedButton _pressedButton = null;
        [SerializeField] private Image _fillImage = null;
        [SerializeField] private Image _weaponImage = null;

        /// <summary>
        /// Set per instance in the inspector. It decides which slot's updates from primary-flagged
        /// signals this button accepts and which select input it fires.
        /// </summary>
        [SerializeField] private bool _isPrimary = false;

        [Header("Texture References")]
        [SerializeField] private Sprite _fillSelectedSprite = null;
        [SerializeField] private Sprite _fillUnselectedSprite = null;

        /// <summary>
        /// Starts false, so UI state changes keep the button hidden until ShowHUDSignal sends true.
        /// </summary>
        private bool _showHUD;
        
        public void Initialize()
        {
            if (_pressedButton != null)
            {
                _pressedButton.onClick.AddListener(OnButtonPressed);
            }
            else
            {
                LogError($"{nameof(_pressedButton)} is null!");
            }
            
            if (_fillImage == null)
            {
                LogError($"{nameof(_fillImage)} is null!");
            }
            
            if (_weaponImage != null)
            {
                // The weapon image stays hidden until a card sprite loads.
                _weaponImage.enabled = false;
            }
            else
            {
                LogError($"{nameof(_weaponImage)} is null!");
            }
            
            if (_fillSelectedSprite == null)
            {
                LogError($"{nameof(_fillSelectedSprite)} is null!");
            }
            
            if (_fillUnselectedSprite == null)
            {
                LogError($"{nameof(_fillUnselectedSprite)} is null!");
            }
            
            if (_setPrimarySelectedSignal != null)
            {
                _setPrimarySelectedSignal.Register(OnSetPrimarySelectedSignal);
            }
            else
            {
                LogError($"{nameof(_setPrimarySelectedSignal)} is null!");
            }

            if (_gameplayUIStateChangeSignal != null)
            {
                _gameplayUIStateChangeSignal.Event += OnGameplayUIStateChange;
            }
            else
            {
                LogError($"{nameof(_gameplayUIStateChangeSignal)} is null!");
            }
            
            if (_visualDataService == null)
            {
                LogError($"{nameof(_visualDataService)} is null!");
            }

            if (_weaponCooldownChangedSignal != null)
            {
                _weaponCooldownChangedSignal.Register(OnWeaponCooldownChanged);
            }
            else
            {
                LogError($"{nameof(_weaponCooldownChangedSignal)} is null!");
            }

            if (_updateWeaponFillSignal != null)
            {
                _updateWeaponFillSignal.Register(OnUpdateWeaponFillSignal);
            }
            else
            {
                LogError($"{nameof(_updateWeaponFillSignal)} is null!");
            }
            
            if (_updateWeaponImageSignal != null)
            {
                _updateWeaponImageSignal.Register(OnUpdateWeaponImageSignal);
            }
            else
            {
                LogError($"{nameof(_updateWeaponImageSignal)} is null!");
            }
            
            // No error is logged if this signal is absent. In that case _showHUD stays false, and
            // every UI state change hides the button.
            if (_showHUDSignal != null)
            {
                _showHUDSignal.Register(OnShowHUDSignal);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_pressedButton != null)
            {
                _pressedButton.onClick.RemoveListener(OnButtonPressed);
            }

            if (_setPrimarySelectedSignal != null)
            {
                _setPrimarySelectedSignal.UnRegister(OnSetPrimarySelectedSignal);
            }

            if (_gameplayUIStateChangeSignal != null)
            {
                _gameplayUIStateChangeSignal.Event -= OnGameplayUIStateChange;
            }

            if (_weaponCooldownChangedSignal != null)
            {
                _weaponCooldownChangedSignal.UnRegister(OnWeaponCooldownChanged);
            }

            if (_updateWeaponFillSignal != null)
            {
                _updateWeaponFillSignal.UnRegister(OnUpdateWeaponFillSignal);
            }

            if (_updateWeaponImageSignal != null)
            {
                _updateWeaponImageSignal.UnRegister(OnUpdateWeaponImageSignal);
            }

            // Releases the card sprite obtained through GetCardSprite in SetWeaponVisualData.
            if (_weaponVisualData != null)
            {
                _visualDataService.ReleaseCardSprite(_weaponVisualData, _weaponCardSprite);
            }

            if (_showHUDSignal != null)
            {
                _showHUDSignal.UnRegister(OnShowHUDSignal);
            }
            
            _setPrimarySelectedSignal = null;
            _gameplayUIStateChangeSignal = null;
            _weaponCooldownChangedSignal = null;
            _updateWeaponFillSignal = null;
            _updateWeaponImageSignal = null;
            _weaponVisualData = null;
            _weaponCardSprite = null;
            _visualDataService = null;
            _showHUDSignal = null;
        }

        /// <summary>
        /// The data is stored before the null check, so a null value clears it and then logs.
        /// Non-null data requests the card sprite, which is delivered to OnWeaponCardSpriteLoaded.
        /// </summary>
        private void SetWeaponVisualData(WeaponVisualData weaponVisualData)
        {
            _weaponVisualData = weaponVisualData;
            
            if (_weaponVisualData != null)
            {
                _visualDataService.GetCardSprite(_weaponVisualData, OnWeaponCardSpriteLoaded);
            }
            else
            {
                LogError("Unable to set weapon image as visual data is invalid: {0}",nameof(_weaponVisualData));
            }
        }

        /// <summary>
        /// Swaps the frame sprite only when it differs from the current one. ReferenceEquals checks
        /// for a plain null reference and does not use Unity's overloaded ==, which also treats
        /// destroyed objects as null.
        /// </summary>
        private void SetSelected(bool selected)
        {
            if (!ReferenceEquals(_fillImage,null))
            {
                if (selected && _fillImage.sprite != _fillSelectedSprite)
                {
                    _fillImage.sprite = _fillSelectedSprite;
                }
                else if (!selected && _fillImage.sprite != _fillUnselectedSprite)
                {
                    _fillImage.sprite = _fillUnselectedSprite;
                }
            }
        }
        
        /// <summary>
        /// Applies the disabled tint to the weapon image when the weapon is not enabled.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            if (!ReferenceEquals(_weaponImage,null))
            {
                _weaponImage.color = enabled ? Color.white : DisableColor;
            }
        }

        /// <summary>
        /// Clamps the value to 0..1 and forces a vertical Filled type so that fillAmount takes
        /// visible effect. For example, 1.2 draws full, and 0 draws empty and gives the weapon
        /// image the disabled tint. The enabled test uses the unclamped value and passes for
        /// anything above 0.
        /// </summary>
        private void SetFillAmount(float percentFilled)
        {
            if (_fillImage != null)
            {
                // Very easy to forget what type should be used.
                if (_fillImage.type != Image.Type.Filled)
                {
                    _fillImage.type = Image.Type.Filled;
                    _fillImage.fillMethod = Image.FillMethod.Vertical;
                }
                _fillImage.fillAmount = Mathf.Clamp(percentFilled, 0f, 1f);
            }
            
            SetEnabled(percentFilled > 0);
        }

        /// <summary>
        /// The cooldown fill is written unclamped, and the weapon counts as enabled only at exactly
        /// 1, so 0.99 still shows the disabled tint.
        /// </summary>
        private void SetCooldownFill(float fill)
        {
            _fillImage.fillAmount = fill;
            SetEnabled(fill == 1);
        }

        /// <summary>
        /// The input fired depends only on _isPrimary, and nothing here checks fill or cooldown.
        /// </summary>
        private void OnButtonPressed()
        {
            if (_gameplayInputSignal != null)
            {
                if (_isPrimary)
                {
                    _gameplayInputSignal.Fire(GameplayInputType.SelectPrimary);
                }
                else
                {
                    _gameplayInputSignal.Fire(GameplayInputType.SelectSecondary);
                }
            }
        }

        /// <summary>
        /// The button is shown only when the state is Spawned and the last ShowHUD value was true.
        /// </summary>
        private void OnGameplayUIStateChange(GameplayUIState state)
        {
            gameObject.SetActive(state == GameplayUIState.Spawned && _showHUD);
        }

        private void OnUpdateWeaponFillSignal(bool primary, float fillAmount)
        {
            if (_isPrimary == primary)
            {
                SetFillAmount(fillAmount);
            }
        }

        private void OnWeaponCooldownChanged(bool primary, float fill)
        {
            if (_isPrimary == primary)
            {
                SetCooldownFill(fill);
            }
        }

        private void OnUpdateWeaponImageSignal(bool primary, WeaponVisualData weaponVisualData)
        {
            if (_isPrimary == primary)
            {
                SetWeaponVisualData(weaponVisualData);
            }
        }

        /// <summary>
        /// Selects this slot when the flag matches it. True selects the primary and unselects the
        /// secondary, and false does the reverse.
        /// </summary>
        private void OnSetPrimarySelectedSignal(bool enabled)
        {
            SetSelected(_isPrimary == enabled);
        }
        
        /// <summary>
        /// A null sprite hides the image instead of drawing an empty one.
        /// </summary>
        private void OnWeaponCardSpriteLoaded(Sprite sprite)
        {
            _weaponCardSprite = sprite;
            _weaponImage.sprite = _weaponCardSprite;
            _weaponImage.enabled = _weaponCardSprite != null;
        }
        
        /// <summary>
        /// Sets the active state straight from the value without checking the UI state. The next UI
        /// state change combines both conditions.
        /// </summary>
        private void OnShowHUDSignal(bool show)
        {
            _showHUD = show;
            gameObject.SetActive(_showHUD);
        }
    }
}
