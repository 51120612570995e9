/*
 * Shows a respawn prompt after the locally owned player dies and fires the show-loadout signal
 * once the player taps. The constructor subscribes to the kill, touch-down, gameplay UI state and
 * immersion mode signals, and Dispose removes each of those subscriptions. A kill starts the
 * ShowRespawn coroutine. It waits TapToRespawnDuration seconds, enables tapping and shows the
 * text, then polls until OnTap sets _tapped. The coroutine and the handlers share _timer, _tapped
 * and _canTap. A Ghosted state reached after the wait, or a RoundOver or Spectating state, hides
 * the text and stops the coroutine.
 */
using SBM;
using SBM.DependencyInjection.Signals;
using SBM.Logging;
using Source.Core.ZalbenexClientService;
using System.Collections;
using TMPro;
using UnityEngine;
using SBM.DependencyInjection;
using Source.Game.InputDevices;
using Source.Game.Settings;
using Source.Game.UI.Menus.Settings;

namespace Source.Game.UI.Gameplay.InGameRespawn
{
    public sealed class InGameRespawn : System.IDisposable
    {
        private const string DesktopRespawnText = "Click to Respawn";
        private ISBMLog _logger;
        private GameObject _respawnTextGameObject;
        private TextMeshProUGUI _respawnText;
        private Animator _respawnAnimator;

        // Injected references
        private PawnKilledSignal _pawnKilledSignal;
        /// <summary>
        /// Handle of the current prompt coroutine. A new kill stops any running one first, so at
        /// most one prompt sequence runs at a time.
        /// </summary>
        private SBMCoroutine _killedRoutine;
        private ICoroutine _coroutineService;
        private GameplayShowLoadoutSignal _showLoadoutSignal;
        private IInputService _inputService;
        private GameSettings _gameSettings;
        /// <summary>
        /// Seconds since ShowRespawn started. OnGameplayUIStateChanged also reads it to tell
        /// whether the wait has passed.
        /// </summary>
        private float _timer;
        private bool _tapped;
        private GameplayUIStateChangeSignal _gameplayUIStateChanged;
        /// <summary>
        /// Stays false during the wait, so touches made before the prompt appears are ignored.
        /// </summary>
        private bool _canTap;
        private ShowImmersionModeSignal _showImmersionModeSignal;
        private bool _immersionMode;
        
        /// <summary>
        /// The trigger name is hashed once here so that SetTrigger does not hash the string on
        /// every death.
        /// </summary>
        private static readonly int FadeIn = Animator.StringToHash("FadeIn");

        public InGameRespawn(ISBMLog logger, TextMeshProUGUI respawnText, Animator respwawnAnimator,
            PawnKilledSignal pawnKilledSignal, ICoroutine coroutineService,
            GameplayShowLoadoutSignal gameplayShowLoadout, IInputService inputService, 
            GameSettings gameSettings, GameplayUIStateChangeSignal gameplayUIStateChange,
            ShowImmersionModeSignal showImmersionModeSignal)
        {
            _logger = logger;
            _respawnText = respawnText;
            // The GameObject is cached because the coroutine and the UI state handler toggle it
            // directly.
            _respawnTextGameObject = _respawnText.gameObject;
            _respawnAnimator = respwawnAnimator;
            _pawnKilledSignal = pawnKilledSignal;
            _coroutineService = coroutineService;
            _showLoadoutSignal = gameplayShowLoadout;
            _inputService = inputService;
            _gameSettings = gameSettings;
            _gameplayUIStateChanged = gameplayUIStateChange;
            _showImmersionModeSignal = showImmersionModeSignal;
            _immersionMode = false;

            // A missing dependency is only logged and construction continues. Subscriptions to
            // null sources are skipped, and Dispose skips them the same way.
            if (_respawnTextGameObject == null)
            {
                _logger.LogError("Respawn text is not found!");
            }
            
            if (_respawnAnimator == null)
            {
                _logger.LogError("Fade tween is not found!");
            }
            
            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.Register(OnPlayerKilled);
            }
            else
            {
                _logger.LogError("Player kill signal not found!");
            }

            if (_coroutineService == null)
            {
                _logger.LogError("Coroutine service not found!");
            }

            if (_showLoadoutSignal == null)
            {
                _logger.LogError("Show loadout signal not found!");
            }

            if (_inputService != null)
            {
                _inputService.TouchDown += OnTap;
            }
            else
            {
                _logger.LogError("Input service not found!");
            }

            if (_gameSettings == null)
            {
                _logger.LogError("Game settings not found!");
            }

            if (_gameplayUIStateChanged != null)
            {
                _gameplayUIStateChanged.Register(OnGameplayUIStateChanged);
            }
            else
            {
                _logger.LogError("Gameplay UI state signal not found!");
            }

            if (_showImmersionModeSignal != null)
            {
                _showImmersionModeSignal.Register(OnShowImmersionMode);
            }
            else
            {
                _logger.LogError("Show Immersion mode signal not found!");
            }
        }

        /// <summary>
        /// Unsubscribes from every source that was registered and stops a running prompt, so a
        /// disposed instance cannot fire the loadout signal later.
        /// </summary>
        public void Dispose()
        {
            if (_pawnKilledSignal != null)
            {
                _pawnKilledSignal.UnRegister(OnPlayerKilled);
            }

            if (_killedRoutine != null && _killedRoutine.IsRunning)
            {
                _killedRoutine.Stop();
            }

            if (_inputService != null)
            {
                _inputService.TouchDown -= OnTap;
            }

            if (_gameplayUIStateChanged != null)
            {
                _gameplayUIStateChanged.UnRegister(OnGameplayUIStateChanged);
            }

            if (_showImmersionModeSignal != null)
            {
                _showImmersionModeSignal.UnRegister(OnShowImmersionMode);
            }
            
            _pawnKilledSignal = null;
            _respawnAnimator = null;
            _killedRoutine = null;
            _coroutineService = null;
            _showLoadoutSignal = null;
            _inputService = null;
            _gameSettings = null;
            _gameplayUIStateChanged = null;
            _showImmersionModeSignal = null;
        }
        
        private IEnumerator ShowRespawn()
        {
            // The flags are reset so that a tap or state left from an earlier death cannot end
            // this prompt early.
            _timer = 0.0f;
            _tapped = false;
            _canTap = false;
            
            // The timer grows only after a frame has passed, so even a zero duration waits one
            // frame. Example: duration 0, first check 0 <= 0, yield, timer = deltaTime > 0, exit.
            while (_timer <= _gameSettings.GameplayUISettings.TapToRespawnDuration)
            {
                yield return null;
                _timer += Time.deltaTime;
            }
            
            // If either the text or the animator is missing, _canTap stays false. OnTap then never
            // sets _tapped, so the loop below waits until the coroutine is stopped.
            if (_respawnTextGameObject != null && _respawnAnimator != null)
            {
                _canTap = true;
                
                // In immersion mode the text stays hidden, but tapping is still enabled.
                _respawnTextGameObject.SetActive(!_immersionMode);
                
                // The trigger is set only on an active and enabled animator.
                if (_respawnAnimator.isActiveAndEnabled)
                {
                    _respawnAnimator.SetTrigger(FadeIn);
                }
            }

            // Polled once per frame until OnTap reports a tap.
            while (!_tapped)
            {
                yield return null;
            }
            
            if (_respawnTextGameObject != null)
            {
                _respawnTextGameObject.SetActive(false);
            }
            
            if (_showLoadoutSignal != null)
            {
                _showLoadoutSignal.Fire();
            }
        }

        /// <summary>
        /// Reacts only when the victim's IsOwner is true. Kills of other players leave the prompt
        /// untouched.
        /// </summary>
        private void OnPlayerKilled(NorviRio.Core.BasePlayerController victim, NorviRio.Core.BasePlayerController instigator,
            KillInfo info)
        {
            if (victim != null && victim.IsOwner)
            {
                if (_killedRoutine != null &&  _killedRoutine.IsRunning)
                {
                    _killedRoutine.Stop();
                }

                if (_coroutineService != null)
                {
                    _killedRoutine = _coroutineService.SBMStartCoroutine(ShowRespawn());
                }
            }
        }
        
        private void OnTap(InputEventData obj)
        {
            if (_canTap)
            {
                // A tap counts only while the coroutine is still running. A tap after it was
                // stopped leaves _tapped false.
                _tapped = _killedRoutine != null && _killedRoutine.IsRunning;
            }
        }
        
        private void OnGameplayUIStateChanged(GameplayUIState state)
        {        
            // Ghosted cancels the prompt only once the wait has elapsed. Before that, the
            // coroutine keeps counting.
            if (_timer >= _gameSettings.GameplayUISettings.TapToRespawnDuration
                && _killedRoutine != null && _killedRoutine.IsRunning && state == GameplayUIState.Ghosted)
            {
                _respawnTextGameObject.SetActive(false);
                _killedRoutine.Stop();
            }

            // These states always hide the text, even when no prompt is running, and stop any
            // running coroutine.
            if (state == GameplayUIState.RoundOver || state == GameplayUIState.Spectating)
            {
                _respawnTextGameObject.SetActive(false);
                
                if (_killedRoutine != null && _killedRoutine.IsRunning)
                {
                    _killedRoutine.Stop();
                }
            }
        }

        private void OnShowImmersionMode(bool show)
        {
            // Read only when the prompt appears, so a change while it is shown does not update the
            // text.
            _immersionMode = show;
        }
    }
}
