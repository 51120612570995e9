/*
 * Shows or hides the weapon buttons and the perk button based on two separate conditions. The
 * gameplay UI state must be Spawned or Ghosted, and the latest ShowHUD value must be true. Each
 * signal updates its own flag and then recomputes the combined result. Injection fills the signal
 * fields through setters before Initialize subscribes.
 */
using SBM;
using SBM.DependencyInjection;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class HUDView : SBMBehaviour, IInitialize
    {
        #region Injects

        private GameplayUIStateChangeSignal _stateChangeSignal;
        private ShowHUDSignal _showHUDSignal;

        /// <summary>
        /// Setter-only injection; Initialize reads the stored fields, so it relies on injection
        /// having run first.
        /// </summary>
        [Inject]
        GameplayUIStateChangeSignal StateChangeSignal
        {
            set
            {
                _stateChangeSignal = value;
            }
        }

        [Inject]
        ShowHUDSignal ShowHUDSignal
        {
            set
            {
                _showHUDSignal = value;
            }
        }

        #endregion Injects

        /// <summary>
        /// _hudActive stays false until a state signal reports Spawned or Ghosted, so a
        /// ShowHUD(true) arriving earlier still hides the buttons.
        /// </summary>
        private bool _show;
        private bool _hudActive;
        
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject _weaponButtonsRootObj;
        
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject _perkButtonObj;

        public void Initialize()
        {
            _show = true;
            
            if (_stateChangeSignal != null)
            {
                _stateChangeSignal.Register(OnStateChangeSignal);
            }
            else
            {
                _logger.LogError("failed to inject StateChangeSignal!");
            }

            if (_showHUDSignal != null)
            {
                _showHUDSignal.Event += OnShowHUD;
            }
            else
            {
                _logger.LogError("Show HUD signal not injected!");
            }
        }

        /// <summary>
        /// Unsubscribes from both signals before dropping the references.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_stateChangeSignal != null)
            {
                _stateChangeSignal.UnRegister(OnStateChangeSignal);
            }
            
            if (_showHUDSignal != null)
            {
                _showHUDSignal.Event -= OnShowHUD;
            }
            
            _stateChangeSignal = null;
            _showHUDSignal = null;
        }

        /// <summary>
        /// A missing button object is skipped, so either one can be left unassigned.
        /// </summary>
        private void Display(bool show)
        {
            if (_weaponButtonsRootObj != null)
            {
                _weaponButtonsRootObj.SetActive(show);
            }

            if (_perkButtonObj != null)
            {
                _perkButtonObj.SetActive(show);
            }
        }

        private void OnStateChangeSignal(GameplayUIState state)
        {
            // Any state other than Spawned or Ghosted hides the buttons, whatever the ShowHUD flag
            // says.
            _hudActive = state == GameplayUIState.Spawned || state == GameplayUIState.Ghosted;
            Display(_hudActive && _show);
        }
        
        private void OnShowHUD(bool showHUD)
        {
            _show = showHUD;
            Display(_show && _hudActive);
        }
        
    }
}
