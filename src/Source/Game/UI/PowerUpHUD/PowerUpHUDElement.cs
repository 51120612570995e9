/*
 * Runs one power-up HUD element as a timed state machine that goes from Inactive to
 * ActiveOrActivating while a countdown runs, then to Deactivating for the length of the exit
 * animation, then back to Inactive. Callers enter the first two phases through StartActivate and
 * StartDeactivate, which set animator triggers. Update counts the time down each frame, shows it
 * on the counter text and moves to the next state when it runs out. Reaching Inactive raises
 * ElementDeactivated.
 */
using SBM.Utility;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.PowerUpHUD
{
    public class PowerUpHUDElement : SBM.SBMBehaviour
    {
        /// <summary>
        /// Update moves to the next state by adding one modulo Num, so the order 0, 1, 2 defines
        /// the cycle.
        /// </summary>
        public enum State
        {
            Invalid = -1,
            Inactive = 0,
            // This give the illusion of fast pickup (although there might be delay due to server latency)
            ActiveOrActivating = 1,
            Deactivating,
            Num,
        }

        /// <summary>
        /// Trigger names are hashed once, so each animator call passes an integer id.
        /// </summary>
        private static readonly int ActivateTriggerParam = Animator.StringToHash("Activate");
        private static readonly int DeactivatePositiveTriggerParam = Animator.StringToHash("DeactivatePositive");
        private static readonly int DeactivateNegativeTriggerParam = Animator.StringToHash("DeactivateNegative");

        public delegate void ElementDeactivatedHandler(PowerUpHUDElement deactivatedElement);
        public event ElementDeactivatedHandler ElementDeactivated;
        
        public State CurrentState => _currentState;
        
        [SerializeField] private TextMeshProUGUI _counterText;
        [SerializeField] private Animator _animator;
        /// <summary>
        /// Seconds spent in Deactivating before the element returns to Inactive and raises
        /// ElementDeactivated.
        /// </summary>
        [SerializeField] private float _deactivateAnimationTime = 1f;

        private float _timeRemainingInState = 0f;
        private State _currentState = State.Inactive;

        protected override void Awake()
        {
            base.Awake();
            _currentState = State.Inactive;
            
            if (_counterText == null)
            {
                _logger.LogError("Counter text is not linked in the inspector.");
            }
            
            if (_animator == null)
            {
                _logger.LogError("Animator is not linked in the inspector.");
            }
        }

        private void Update()
        {
            if (_currentState == State.Inactive)
            {
                return;
            }
            
            _timeRemainingInState -= Time.deltaTime;
            
            if (_currentState == State.ActiveOrActivating)
            {
                // Whole seconds are shown, truncated and never below zero; for example, 29.7
                // seconds left shows as 29.
                _counterText.text = LUTUtility.GetMinuteAndSecondsString((int)Mathf.Max(_timeRemainingInState, 0));
            }

            if (_timeRemainingInState <= 0.001f)
            {
                // From ActiveOrActivating the next state is 2, Deactivating, and from Deactivating
                // it is (2 + 1) % 3 = 0, Inactive.
                State newState = (State)(((int)_currentState + 1) % (int)State.Num);
                if (newState == State.Deactivating)
                {
                    // Weird case: if by the end of the timer the power up was never canceled, a negative deactivate animation is triggered.
                    StartDeactivate(PowerUpDeactivationReason.Expired);
                }
                else
                {
                    _currentState = newState;
                    if (newState == State.Inactive)
                    {
                        // This is raised only once the deactivate animation time has run out, not
                        // when deactivation starts.
                        ElementDeactivated?.Invoke(this);
                    }
                }
            }
        }

        public void StartActivate(float duration)
        {
            if (_currentState == State.ActiveOrActivating)
            {
                // Cannot activate if it is already active.
                return;
            }

            // Clearing pending deactivate triggers stops an earlier one from firing after
            // activation; a call made while Deactivating restarts the element without passing
            // through Inactive.
            _animator.ResetTrigger(DeactivateNegativeTriggerParam);
            _animator.ResetTrigger(DeactivatePositiveTriggerParam);
            _animator.SetTrigger(ActivateTriggerParam);
            _currentState = State.ActiveOrActivating;
            _timeRemainingInState = duration;
        }

        public void StartDeactivate(PowerUpDeactivationReason deactivationReason)
        {
            if (_currentState == State.Inactive || _currentState == State.Deactivating)
            {
                // Cannot deactivate if it was not activated or is in the middle of deactivating.
                return;
            }

            // State and timer are set before the animation is chosen, so even an out-of-range
            // reason still ends in Inactive.
            _currentState = State.Deactivating;
            _timeRemainingInState = _deactivateAnimationTime;
            
            switch (deactivationReason)
            {
                case PowerUpDeactivationReason.Success:
                    _animator.ResetTrigger(ActivateTriggerParam);
                    _animator.ResetTrigger(DeactivateNegativeTriggerParam);
                    _animator.SetTrigger(DeactivatePositiveTriggerParam);
                    break;
                case PowerUpDeactivationReason.Expired:
                case PowerUpDeactivationReason.Fail:
                case PowerUpDeactivationReason.Death:
                    _animator.ResetTrigger(ActivateTriggerParam);
                    _animator.ResetTrigger(DeactivatePositiveTriggerParam);
                    _animator.SetTrigger(DeactivateNegativeTriggerParam);
                    break;
                default:
                    LogError($"{nameof(deactivationReason)} is out of range! Value: {deactivationReason}");
                    break;
            }
        }
    }
}
