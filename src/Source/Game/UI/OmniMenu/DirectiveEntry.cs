/*
 * Shows one directive in the directive tray and switches it between four visible layouts (in
 * progress, ready to claim, skip confirmation, cooling down) and a hidden Invalid state. The tray
 * calls Init once, then UpdateEntry on each refresh with the assigned directive, its definition
 * and the server time. UpdateEntry picks the state and fills text, slider and icon, caching the
 * directive ID and progress so unchanged values aren't rewritten. SetState only toggles
 * GameObjects when the state actually changes. Collect and skip-confirm presses go back to the
 * tray, while skip and cancel change local state; the tray drives this entry's spinners through
 * SetCollectSpinner and SetSkipSpinner.
 */
using SBM;
using SBM.WebServices.Data;
using Source.Core;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// Representation and collection of data/functionality for a directive entry in the directive tray.
    /// </summary>
    public sealed class DirectiveEntry : SBMBehaviour
    {
        /// <summary>
        /// The states that the entry can be in
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Invalid hides all three roots; it is the starting value, and cancelling a skip uses
            /// it to force the next SetState to apply.
            /// </summary>
            Invalid = -1,
            InProgress = 0,
            ReadyToClaim,
            /// <summary>
            /// Replaces the info with a confirm/cancel prompt; UpdateEntry stops refreshing in this
            /// state while the tray allows skipping.
            /// </summary>
            SkipConfirmation,
            /// <summary>
            /// Used once the directive is collected, showing a countdown to the next one.
            /// </summary>
            CoolingDown
        }

        /// <summary>
        /// Holds description, progress, reward and buttons; visible only in InProgress and
        /// ReadyToClaim.
        /// </summary>
        [SerializeField]
        private GameObject _directiveInfoRoot;
        
        [SerializeField]
        private GameObject _replaceConfirmationRoot;
        
        [SerializeField]
        private GameObject _nextDirectiveTimerRoot;
        
        [SerializeField]
        private Button _collectButton;
        
        [SerializeField]
        private SpinnerTarget _collectSpinnerTarget;
        
        [SerializeField]
        private Button _skipButton;

        /// <summary>
        /// Recoloured on every in-progress update to show whether a skip is currently allowed.
        /// </summary>
        [SerializeField]
        private Image _skipButtonImage;
        
        [SerializeField]
        private Button _skipConfirmButton;
        
        [SerializeField]
        private SpinnerTarget _skipSpinnerTarget;
        
        [SerializeField]
        private Button _skipCancelButton;
        
        [SerializeField]
        private Slider _progressSlider;
        
        [SerializeField]
        private TextMeshProUGUI _descriptionText;
        
        [SerializeField]
        private TextMeshProUGUI _progressText;
        
        [SerializeField]
        private TextMeshProUGUI _rewardText;
        
        [SerializeField]
        private TextMeshProUGUI _nextDirectiveTimerText;
        
        [SerializeField]
        private Image _readyToCollectImage;
        
        [SerializeField]
        private Image _directiveIconImage;
        
        [SerializeField]
        private Transform _collectButtonLocator;

        /// <summary>
        /// The sprite the icon image has at Awake; used when the atlas has no sprite for a
        /// directive's asset.
        /// </summary>
        private Sprite _fallbackDirectiveIconSprite;
        
        /// <summary>
        /// Set by Init; UpdateEntry with valid data and the button handlers read it.
        /// </summary>
        private DirectivesTray _tray;
        private State _state;
        /// <summary>
        /// ID of the directive currently shown; -1 before any, so the first valid update fills in
        /// description, reward and icon.
        /// </summary>
        private int _directiveID;
        /// <summary>
        /// Last progress written to the UI; -1 forces the next update to rewrite it.
        /// </summary>
        private int _progressAmount;
        private int _rewardAmount;

        public Transform CollectButtonLocator => _collectButtonLocator;
        public int RewardAmount => _rewardAmount;
        public int DirectiveID => _directiveID;

        protected override void Awake()
        {
            base.Awake();

            // Ensure values are always cached correctly
            _directiveID = -1;
            _progressAmount = -1;
            // Because _state starts as Invalid, an early SetState(Invalid) returns at once and
            // leaves the roots as set in the scene.
            _state = State.Invalid;

            // Ensure the inspector is setup correctly
            if (_directiveInfoRoot == null)
            {
                LogError($"{nameof(_directiveInfoRoot)} not assigned in the inspector!");
            }

            if (_replaceConfirmationRoot == null)
            {
                LogError($"{nameof(_replaceConfirmationRoot)} not assigned in the inspector!");
            }

            if (_nextDirectiveTimerRoot == null)
            {
                LogError($"{nameof(_nextDirectiveTimerRoot)} not assigned in the inspector!");
            }

            // Click handlers are added only for buttons that exist and are removed again in
            // OnDestroy.
            if (_collectButton != null)
            {
                _collectButton.onClick.AddListener(OnCollectButtonPressed);
            }
            else
            {
                LogError($"{nameof(_collectButton)} not assigned in the inspector!");
            }

            if (_collectSpinnerTarget == null)
            {
                LogError($"{nameof(_collectSpinnerTarget)} not assigned in the inspector!");
            }
            
            if (_skipButton != null)
            {
                _skipButton.onClick.AddListener(OnSkipButtonPressed);
            }
            else
            {
                LogError($"{nameof(_skipButton)} not assigned in the inspector!");
            }

            if (_skipConfirmButton != null)
            {
                _skipConfirmButton.onClick.AddListener(OnSkipConfirmButtonPressed);
            }
            else
            {
                LogError($"{nameof(_skipConfirmButton)} not assigned in the inspector!");
            }

            if (_skipSpinnerTarget == null)
            {
                LogError($"{nameof(_skipSpinnerTarget)} not assigned in the inspector!");
            }
            
            if (_skipCancelButton != null)
            {
                _skipCancelButton.onClick.AddListener(OnSkipCancelButtonPressed);
            }
            else
            {
                LogError($"{nameof(_skipCancelButton)} not assigned in the inspector!");
            }

            if (_progressSlider == null)
            {
                LogError($"{nameof(_progressSlider)} not assigned in the inspector!");
            }
            
            if (_descriptionText == null)
            {
                LogError($"{nameof(_descriptionText)} not assigned in the inspector!");
            }
            
            if (_progressText == null)
            {
                LogError($"{nameof(_progressText)} not assigned in the inspector!");
            }
            
            if (_rewardText == null)
            {
                LogError($"{nameof(_rewardText)} not assigned in the inspector!");
            }
            
            if (_nextDirectiveTimerText == null)
            {
                LogError($"{nameof(_nextDirectiveTimerText)} not assigned in the inspector!");
            }
            
            if (_readyToCollectImage == null)
            {
                LogError($"{nameof(_readyToCollectImage)} not assigned in the inspector!");
            }
            
            if (_directiveIconImage != null)
            {
                // Captured before any UpdateEntry swaps the sprite, so the scene's sprite serves
                // as the fallback.
                _fallbackDirectiveIconSprite = _directiveIconImage.sprite;
            }
            else
            {
                LogError($"{nameof(_directiveIconImage)} not assigned in the inspector!");
            }
        }

        /// <summary>
        /// Removes the four click listeners added in Awake.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Clean up our listeners
            if (_skipButton != null)
            {
                _skipButton.onClick.RemoveListener(OnSkipButtonPressed);
            }
            
            if (_collectButton != null)
            {
                _collectButton.onClick.RemoveListener(OnCollectButtonPressed);
            }

            if (_skipConfirmButton != null)
            {
                _skipConfirmButton.onClick.RemoveListener(OnSkipConfirmButtonPressed);
            }
            
            if (_skipCancelButton != null)
            {
                _skipCancelButton.onClick.RemoveListener(OnSkipCancelButtonPressed);
            }
        }

        /// <summary>
        /// Sets up any initial setup between the entry and the tray
        /// </summary>
        /// <param name="ownerTray"></param>
        public void Init(DirectivesTray ownerTray)
        {
            // Must run before UpdateEntry with valid data or any button press, since those read
            // the tray.
            _tray = ownerTray;
        }

        /// <summary>
        /// Takes the given <see cref="AssignedDirectiveData"/> and initializes the entry with that data
        /// </summary>
        /// <param name="assignedDirective"></param>
        /// <param name="directiveData"></param>
        /// <param name="serverTime"></param>
        public void UpdateEntry(AssignedDirectiveData assignedDirective, DirectiveData directiveData, long serverTime)
        {
            // A null input or a server time of -1 hides the entry and leaves the cached ID and
            // progress untouched.
            if (assignedDirective == null || directiveData == null || serverTime == -1)
            {
                SetState(State.Invalid);
                return;
            }
            
            // We don't want to update while we're in the middle of skip confirmation, that makes for terrible UI design
            if (_state == State.SkipConfirmation)
            {
                // Unless we are NOT allowed to skip, then the timer updates don't matter because we can't even get to the confirmation state anyway
                if (_tray.CanSkipDirective)
                {
                    // Keeps the prompt on screen; when skipping isn't allowed this branch falls
                    // through and the state set below replaces the prompt.
                    return;
                }
            }

            // Check if we can actually start showing data or should it just be a timer for the next time we refresh
            if (!assignedDirective.IsCollected)
            {
                // Difficulty 1 to 3 selects the matching Amount and Reward fields; any other value
                // logs an error and yields -1.
                int difficulty = assignedDirective.Difficulty;
            
                // Targets
                int targetAmount = GetTargetAmount(directiveData, difficulty);
                // Example: progress 12 against a target of 10 shows 10.
                int clampedProgressAmount = Mathf.Min(assignedDirective.ProgressAmount, targetAmount);
                bool isComplete = assignedDirective.IsComplete;
                
                // Override if we're complete. This ensures that while the collection animation happens our progress looks complete
                if (isComplete)
                {
                    // Forced to the target so a complete directive shows a full bar even if the
                    // reported progress is lower.
                    clampedProgressAmount = targetAmount;
                    SetState(State.ReadyToClaim);
                }
                else
                {
                    SetState(State.InProgress);
                    // Set on every in-progress refresh, not only on a state change, so it follows
                    // the tray's skip availability.
                    _skipButtonImage.color = _tray.CanSkipDirective ? _tray.CustomColors.Yellow : _tray.CustomColors.Black;
                }

                // We only update overarching info when there is a different directive to display
                if (assignedDirective.ID != _directiveID)
                {
                    // The description is a format string whose {0} receives the target amount.
                    _descriptionText.text = string.Format(directiveData.Description, targetAmount);
                
                    _rewardAmount = GetReward(directiveData, difficulty);
                    _rewardText.text = _rewardAmount.ToString();

                    var iconSprite = _tray.DirectivesAtlas.GetSprite(directiveData.Asset);
                    if (iconSprite == null)
                    {
                        LogError($"directiveIconSprite with name: {directiveData.Asset} could not be found in the sprite atlas! Using the fallback sprite instead.");
                        iconSprite = _fallbackDirectiveIconSprite;
                    }

                    _directiveIconImage.sprite = iconSprite;

                    // Cached only after the display is filled; progress is then reset to -1 so the
                    // block below always writes for a new directive.
                    _directiveID = assignedDirective.ID;
                
                    // Reset progress to ensure we display the current progress for the new directive
                    _progressAmount = -1;
                }

                // We only update progress if it has changed since we last encountered it
                if (clampedProgressAmount != _progressAmount)
                {
                    _progressText.text = $"{clampedProgressAmount} of {targetAmount}";
                    // Example: 3 of 10 sets the slider to 0.3; the float casts avoid integer
                    // division, which would give 0.
                    _progressSlider.value = (float) clampedProgressAmount / (float) targetAmount;
                        
				    _progressAmount = clampedProgressAmount;
                }
            }
            else
            {
                // A collected directive shows only the countdown to the next one.
                SetState(State.CoolingDown);
                    
                // The long difference is cast to int; a zero or negative result shows the
                // refreshing text instead of a time.
                int timeLeft = (int) (assignedDirective.NextDirectiveTime - serverTime);
                _nextDirectiveTimerText.text = timeLeft > 0 ? UIUtilities.ToDisplayTime(timeLeft) : "REFRESHING...";
            }
        }
        
        /// <summary>
        /// Takes the given state and applies that to the Directive Entry if not already at that state
        /// </summary>
        /// <param name="requestedState"></param>
        public void SetState(State requestedState)
        {
            // Repeated calls with the current state do nothing, so UpdateEntry can call this on
            // every refresh.
            if (requestedState == _state)
            {
                return;
            }
            
            _state = requestedState;

            switch (_state)
            {
                case State.Invalid:
                    _directiveInfoRoot.SetActive(false);
                    _replaceConfirmationRoot.SetActive(false);
                    _nextDirectiveTimerRoot.SetActive(false);
                    break;
                
                case State.InProgress:
                    // Make sure the correct elements are visible for this state
                    _directiveInfoRoot.SetActive(true);
                    _replaceConfirmationRoot.SetActive(false);
                    _nextDirectiveTimerRoot.SetActive(false);
                    
                    // The skip button, collect button and ready marker are only set in InProgress
                    // and ReadyToClaim; the other states hide their parent root instead.
                    _skipButton.gameObject.SetActive(true);
                    _collectButton.gameObject.SetActive(false);
                    _readyToCollectImage.gameObject.SetActive(false);
                    break;
                
                case State.ReadyToClaim:
                    // Make sure the correct elements are visible for this state
                    _directiveInfoRoot.SetActive(true);
                    _replaceConfirmationRoot.SetActive(false);
                    _nextDirectiveTimerRoot.SetActive(false);
                    
                    _skipButton.gameObject.SetActive(false);
                    _collectButton.gameObject.SetActive(true);
                    _readyToCollectImage.gameObject.SetActive(true);
                    break;
                
                case State.SkipConfirmation:
                    // Make sure the correct elements are visible for this state
                    _directiveInfoRoot.SetActive(false);
                    _replaceConfirmationRoot.SetActive(true);
                    _nextDirectiveTimerRoot.SetActive(false);
                    break;
                
                case State.CoolingDown:
                    // Make sure the correct elements are visible for this state
                    _directiveInfoRoot.SetActive(false);
                    _replaceConfirmationRoot.SetActive(false);
                    _nextDirectiveTimerRoot.SetActive(true);
                    break;
                
                default:
                    LogError($"{nameof(_state)} out of range! Value: {_state}");
                    break;
            }
        }

        /// <summary>
        /// Maps difficulty 1, 2 or 3 to Reward1, Reward2 or Reward3; any other difficulty logs and
        /// returns -1, which UpdateEntry would then display as the reward.
        /// </summary>
        private int GetReward(DirectiveData data, int difficulty)
        {
            switch (difficulty)
            {
                case 1:
                    return data.Reward1;
                case 2:
                    return data.Reward2;
                case 3:
                    return data.Reward3;
                default:
                    LogError($"{nameof(GetReward)} called with invalid {nameof(difficulty)} : {difficulty}");
                    return -1;
            }
        }

        /// <summary>
        /// Same mapping onto Amount1 to Amount3, returning -1 for an unknown difficulty.
        /// </summary>
        private int GetTargetAmount(DirectiveData data, int difficulty)
        {
            switch (difficulty)
            {
                case 1:
                    return data.Amount1;
                case 2:
                    return data.Amount2;
                case 3:
                    return data.Amount3;
                default:
                    LogError($"{nameof(GetTargetAmount)} called with invalid {nameof(difficulty)} : {difficulty}");
                    return -1;
            }
        }
        
        /// <summary>
        /// Points the given spinner at the collect button's target; SetSkipSpinner does the same
        /// for the skip target.
        /// </summary>
        public void SetCollectSpinner(Spinner spinner, bool newIsActive)
        {
            spinner.SetIsSpinning(newIsActive, _collectSpinnerTarget, true);
        }
        
        public void SetSkipSpinner(Spinner spinner, bool newIsActive)
        {
            spinner.SetIsSpinning(newIsActive, _skipSpinnerTarget, true);
        }

        private void OnSkipButtonPressed()
        {
            // If we can't skip, we just show a message telling the user how long until they can
            if (!_tray.CanSkipDirective)
            {
                // When the tray disallows skipping, shows the time until the next skip in the
                // tray's blocking message for 1.5 instead of entering confirmation.
                var timeString = UIUtilities.ToDisplayTime(_tray.TimeUntilNextSkip);
                var confirmMessage = $"You can only skip 1 directive every 12 hours!\nNext skip: {timeString}";
                _tray.BlockingMessage.Display(confirmMessage, 1.5f);
                return;
            }
            
            // Hides the info and shows the prompt; UpdateEntry then leaves the entry alone while
            // skipping stays allowed.
            SetState(State.SkipConfirmation);
        }

        private void OnCollectButtonPressed()
        {
            // Passes the cached directive ID and this entry to the tray.
            _tray.CollectDirective(_directiveID, this);
        }

        private void OnSkipConfirmButtonPressed()
        {
            // Sends the skip request to the tray with the cached directive ID and this entry.
            _tray.SkipDirective(_directiveID, this);
        }

        /// <summary>
        /// Sets the field directly rather than through SetState, so the prompt stays on screen
        /// until the next UpdateEntry; that call's SetState then differs from Invalid and applies
        /// the matching layout, while the cached ID and progress keep their values.
        /// </summary>
        private void OnSkipCancelButtonPressed()
        {
            // Return to Invalid to fall back to server data, revert back to in progress, etc.
            _state = State.Invalid;
        }
    }
}
