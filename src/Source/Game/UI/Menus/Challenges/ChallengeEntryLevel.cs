/*
 * Shows one level of a challenge as a row: the challenge name with a Roman numeral, the gold
 * reward, progress toward that level's target and a collect button. Init is called once to bind
 * the owning entry and the level, then Refresh is called on each change. Refresh works out whether
 * the level is Active, Collected or Locked from the user's last collected level. It uses that
 * state to set the animator bools and the minimized-mode icons, and to fill the maximized-mode
 * text. Clicking collect forwards this level to the owning ChallengeEntry, and the menu calls
 * SetSpinner around the server request.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using SBM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Challenges
{
    public class ChallengeEntryLevel : SBMBehaviour
    {
        private enum State { Active, Collected, Locked }

        /// <summary>
        /// The animator parameter names are hashed once, so each Refresh sets the bools without a
        /// string lookup.
        /// </summary>
        private static readonly int IsLevelActiveParam = Animator.StringToHash("LevelActive");
        private static readonly int IsLevelCompleteParam = Animator.StringToHash("LevelComplete");
        private static readonly int IsDrawerOpenParam = Animator.StringToHash("DrawerOpen");

        public Transform CollectButtonLocator => _collectButton.transform;
        public ChallengeEntry Entry => _entry;

        private int _level = 0;
        private ChallengeEntry _entry = null;
        /// <summary>
        /// These fields hold the prefab's original checkmark and coin sprites and colors, captured
        /// in Awake. Refresh copies them onto the reward icon to switch between the "COMPLETE" look
        /// and the coin look.
        /// </summary>
        private Sprite _cachedCheckmarkSprite = null;
        private Sprite _cachedCoinSprite = null;
        private Color _cachedCheckmarkColor;
        private Color _cachedCoinColor;

        private int _rewardAmount = 0;
        public int RewardAmount => _rewardAmount;
        private int _challengeID = 0;
        public int ChallengeID => _challengeID;

        [SerializeField]
        private Animator _animator = null;

        [SerializeField]
        private Image _rewardIconImage = null;

        [SerializeField]
        private TMP_Text _nameText = null;

        [SerializeField]
        private Image _challengeIconImage = null;

        [SerializeField]
        private TMP_Text _rewardText = null;

        [SerializeField]
        private Slider _progressSlider = null;

        [Header("Minimized Mode Objects")]
        [SerializeField]
        private TMP_Text _levelText = null;

        [SerializeField]
        private Image _checkmarkImage = null;

        [SerializeField]
        private Image _lockImage = null;

        [Header("Maximized Mode Objects")]
        [SerializeField]
        private Button _collectButton = null;

        [SerializeField]
        private SpinnerTarget _collectSpinnerTarget = null;

        [SerializeField]
        private TMP_Text _progressText = null;

        [SerializeField]
        private TMP_Text _descriptionText = null;

        #region Unity Listeners
        protected override void Awake()
        {
            base.Awake();

            // The original values are cached before any Refresh overwrites the reward icon's
            // sprite and color. Otherwise the coin look could not be restored later.
            if (_checkmarkImage != null)
            {
                _cachedCheckmarkColor = _checkmarkImage.color;
                _cachedCheckmarkSprite = _checkmarkImage.sprite;
            }

            if (_rewardIconImage != null)
            {
                _cachedCoinColor = _rewardIconImage.color;
                _cachedCoinSprite = _rewardIconImage.sprite;
            }

            if (_collectButton != null)
            {
                _collectButton.onClick.AddListener(OnCollectClicked);
            }

            if (_animator!= null)
            {
                // This keeps the animator's bools and controller state while the object is
                // disabled, so re-enabling it does not reset the level's visual state.
                _animator.keepAnimatorControllerStateOnDisable = true;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The listener is removed only once Init has set _entry.
            if (_collectButton != null && _entry != null)
            {
                _collectButton.onClick.RemoveListener(OnCollectClicked);
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Init must run before Refresh, because it sets the _level and _entry that Refresh and the
        /// click handler rely on. It ends with a Refresh in minimized mode.
        /// </summary>
        public void Init(ChallengeEntry entry, ChallengesAtlas spriteAtlas, Challenge challenge,
            UserChallengeData userChallenge, int level)
        {
            _entry = entry;
            _level = level;

            // For example, a level of 3 turns the name "Speed" into "Speed III".
            _nameText.text = challenge.Name + GetLevelText(level);

            _rewardAmount = GetGoldRewardAmount(challenge, _level);
            _rewardText.text = _rewardAmount.ToString();

            _challengeID = challenge.ID;

            Sprite challengeSprite = spriteAtlas.GetSprite(challenge.Asset);
            // If the atlas has no sprite for the asset, an error is logged and the icon keeps
            // whatever sprite it already had.
            if (challengeSprite != null)
            {
                _challengeIconImage.sprite = challengeSprite;
            }
            else
            {
                LogError($"No sprite found for {nameof(challenge)}: {challenge.Name} with {nameof(Challenge.Asset)}: {challenge.Asset}");
            }

            Refresh(challenge, userChallenge, false);
        }

        public void Refresh(Challenge challenge, UserChallengeData userChallenge, bool isEntryMaximized)
        {
            State state = GetState(userChallenge, _level);
            // Level 5 is treated as the last level. For example, with LastLevelCollected 5,
            // GetState returns Collected for level 5, but the level is shown as Active with a
            // "COMPLETE" label and no collect button.
            bool justCompleted = state == State.Collected && _level == 5;
            if (justCompleted)
            {
                state = State.Active;
            }

            UpdateAnimator(state, isEntryMaximized);
            UpdateMinimizedModeGraphics(state);

            // Missing user data counts as zero progress.
            int progressAmount = userChallenge?.ProgressAmount ?? 0;

            int targetAmount = GetTargetAmount(challenge, _level);

            // For example, 30 of 50 sets the slider to 0.6.
            float progressPercentage = (float)progressAmount / targetAmount;
            _progressSlider.value = progressPercentage;

            if (state == State.Active)
            {
                if (justCompleted)
                {
                    _collectButton.gameObject.SetActive(false);
                    _rewardIconImage.sprite = _cachedCheckmarkSprite;
                    _rewardIconImage.color = _cachedCheckmarkColor;
                    _rewardText.color = _cachedCheckmarkColor;
                    _rewardText.text = "COMPLETE";
                }
                else
                {
                    // The button appears only once progress reaches the target, for example 50 of
                    // 50 or more.
                    _collectButton.gameObject.SetActive(progressAmount >= targetAmount);
                    _rewardIconImage.sprite = _cachedCoinSprite;
                    _rewardIconImage.color = _cachedCoinColor;
                    _rewardText.color = _cachedCoinColor;
                    _rewardText.text = GetGoldRewardAmount(challenge, _level).ToString();
                }

                _progressText.text = $"{progressAmount} of {targetAmount}";
                // The challenge Description is used as a format string, with the target amount
                // filling its {0} slot.
                _descriptionText.text = string.Format(challenge.Description, targetAmount);
            }
            else
            {
                // Locked and Collected levels never show a collect button.
                _collectButton.gameObject.SetActive(false);
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Levels 1 to 5 get a leading space and a Roman numeral. Any other level adds nothing to
        /// the name.
        /// </summary>
        private static string GetLevelText(int level)
        {
            switch (level)
            {
                case 1:
                    return " I";
                case 2:
                    return " II";
                case 3:
                    return " III";
                case 4:
                    return " IV";
                case 5:
                    return " V";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The target is RequirementAmount × RequirementMultiplier^level, truncated toward zero.
        /// For example, 10 × 1.5² = 22.5 gives 22. Level 1 already applies the multiplier once.
        /// </summary>
        private static int GetTargetAmount(Challenge challenge, int level)
        {
            return (int)(challenge.RequirementAmount * Mathf.Pow(challenge.RequirementMultiplier, level));
        }

        /// <summary>
        /// The reward is computed the same way as the target, for example 100 × 2³ = 800 gold at
        /// level 3.
        /// </summary>
        private static int GetGoldRewardAmount(Challenge challenge, int level)
        {
            return (int)(challenge.RewardGold * Mathf.Pow(challenge.RewardMultiplier, level));
        }

        private static State GetState(UserChallengeData userChallenge, int level)
        {
            // LastLevelCollected can be null from the API
            int lastLevelCollected = userChallenge?.LastLevelCollected ?? 0;
            // The active level is the one after the last collected level. For example, if the last
            // collected level is 2, then levels 1–2 are Collected, level 3 is Active and levels
            // 4–5 are Locked. With no user data, level 1 is Active.
            int activeLevel = lastLevelCollected + 1;
            if (level == activeLevel)
            {
                return State.Active;
            }

            if (level > activeLevel)
            {
                return State.Locked;
            }

            return State.Collected;
        }

        private void UpdateMinimizedModeGraphics(State state)
        {
            // The level number text is hidden for the active level. The checkmark shows only for
            // collected levels and the lock only for locked ones.
            _levelText.enabled = state != State.Active;
            _checkmarkImage.enabled = state == State.Collected;
            _lockImage.enabled = state == State.Locked;
        }

        private void UpdateAnimator(State state, bool isEntryMaximized)
        {
            // For a finished level 5, LevelComplete stays false, because Refresh has already
            // forced the state to Active.
            _animator.SetBool(IsLevelActiveParam, state == State.Active);
            _animator.SetBool(IsLevelCompleteParam, state == State.Collected);
            _animator.SetBool(IsDrawerOpenParam, isEntryMaximized);
        }

        public void SetSpinner(Spinner spinner, bool newIsSpinning)
        {
            // The spinner is attached to this level's collect spinner target.
            spinner.SetIsSpinning(newIsSpinning, _collectSpinnerTarget, true);
        }

        private void OnCollectClicked()
        {
            // This depends on Init having set _entry, because the listener is added in Awake.
            _entry.OnCollect(this);
        }
        #endregion
    }
}
