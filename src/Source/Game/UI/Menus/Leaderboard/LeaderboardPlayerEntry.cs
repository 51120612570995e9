/*
 * Drives one leaderboard row. Populate fills in the rank, level icon, valor and friend details
 * from a profile and clan, and picks a color scheme from the placement. Button clicks are raised
 * again as events that carry the row itself, so a list owner can tell which row was pressed.
 * Expansion is stored in IsMaximized and copied to the animator's Opened flag. Release clears that
 * flag, and OnEnable then closes the animator for any row that is not maximized, so a reused row
 * starts collapsed. Button listeners are added in Awake and removed in OnDestroy.
 */
using SBM.DependencyInjection.Factories;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Leaderboard
{
    public sealed class LeaderboardPlayerEntry : MonoPoolable
    {
        public event PlayerButtonPressed MaximizeToggled;
        public event PlayerButtonPressed ProfilePressed;
        public event PlayerButtonPressed ClanPressed;

        /// <summary>
        /// Handlers receive the entry that raised the event, so they can read its Profile and Clan
        /// to learn which player was pressed.
        /// </summary>
        public delegate void PlayerButtonPressed(LeaderboardPlayerEntry entry);

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private TMP_Text _leaderboardPlaceText;

        [SerializeField]
        private FriendUI _friendUI;

        [SerializeField]
        private Transform _placeUp;

        [SerializeField]
        private Transform _placeDown;

        [SerializeField]
        private Transform _placeEqual;

        [SerializeField]
        private TMP_Text _placeUpText;

        [SerializeField]
        private TMP_Text _placeDownText;

        [SerializeField]
        private TMP_Text _rankText;

        [SerializeField]
        private Image _rankIcon;

        [SerializeField]
        private TMP_Text _nameText;

        [SerializeField]
        private TMP_Text _valorText;

        [SerializeField]
        private PressedButton _maximizeButton;

        [SerializeField]
        private PressedButton _profileButton;

        [SerializeField]
        private PressedButton _clanButton;

        [SerializeField]
        private SpinnerTarget _profileSpinnerTarget;

        [SerializeField]
        private SpinnerTarget _clanSpinnerTarget;

        [SerializeField]
        private Image _backgroundImage;

        [SerializeField]
        private Image[] _gradients;

        [SerializeField]
        private CustomColors _customColors;

        /// <summary>
        /// The parameter name is hashed once, so each SetBool call reuses the id instead of hashing
        /// the string again.
        /// </summary>
        private static readonly int OpenedParam = Animator.StringToHash("Opened");

        /// <summary>
        /// Set by every Populate call, nulls included, so event handlers can read which player and
        /// clan the row currently shows.
        /// </summary>
        public ProfileData Profile { get; set; }
        public ClanData Clan { get; set; }

        public SpinnerTarget ProfileSpinnerTarget => _profileSpinnerTarget;
        public SpinnerTarget ClanSpinnerTarget => _clanSpinnerTarget;
        public bool IsMaximized { get; set; }

        protected override void Awake()
        {
            base.Awake();

            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.AddListener(OnMaximizeToggled);
            }

            if (_profileButton != null)
            {
                _profileButton.onClick.AddListener(OnProfilePressed);
            }

            if (_clanButton != null)
            {
                _clanButton.onClick.AddListener(OnClanPressed);
            }
        }

        /// <summary>
        /// Only ever closes the animator: a row not marked maximized is forced to the closed state
        /// when enabled, and a maximized row keeps whatever animator state it had.
        /// </summary>
        private void OnEnable()
        {
            if (IsMaximized == false && isActiveAndEnabled && _animator != null)
            {
                _animator.SetBool(OpenedParam, false);
            }
        }

        /// <summary>
        /// Clearing the flag here means the next OnEnable of this reused row sets the animator to
        /// closed.
        /// </summary>
        public override void Release()
        {
            base.Release();
            IsMaximized = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.RemoveListener(OnMaximizeToggled);
            }

            if (_profileButton != null)
            {
                _profileButton.onClick.RemoveListener(OnProfilePressed);
            }

            if (_clanButton != null)
            {
                _clanButton.onClick.RemoveListener(OnClanPressed);
            }
        }

        /// <summary>
        /// With a null userProfile, only Profile, Clan and the rank colors change, and the row
        /// keeps its earlier text. With a profile, the up, down and equal place markers are all
        /// hidden.
        /// </summary>
        public void Populate(IBadgeAtlas badgeAtlas, ClanAtlas clanAtlas, IRankAtlas rankAtlas, ProfileData userProfile, ClanData clan, int ranking, bool isLocalUser, bool isOnline, bool isInGame)
        {
            Profile = userProfile;
            Clan = clan;

            if (userProfile != null)
            {
                if (_leaderboardPlaceText != null)
                {
                    _leaderboardPlaceText.text = ranking.ToString();
                }

                if (_placeUp != null)
                {
                    _placeUp.gameObject.SetActive(false);
                }

                if (_placeDown != null)
                {
                    _placeDown.gameObject.SetActive(false);
                }

                if (_placeEqual != null)
                {
                    _placeEqual.gameObject.SetActive(false);
                }

                if (_rankText != null)
                {
                    _rankText.text = userProfile.LevelID.ToString();
                }

                if (_rankIcon != null)
                {
                    // rankAtlas is used without a null check, so it must be supplied whenever a
                    // rank icon is assigned.
                    _rankIcon.sprite = rankAtlas.GetSprite(userProfile.LevelID);
                }

                if (_friendUI != null)
                {
                    _friendUI.Populate(badgeAtlas, clanAtlas, userProfile, clan, isOnline, isInGame);
                }

                if (_nameText != null && _customColors != null)
                {
                    // The local player's name gets the highlight color, and every other name is
                    // plain white.
                    _nameText.color = isLocalUser ? _customColors.LeaderboardHighlightColor : Color.white;
                }

                if (_valorText != null)
                {
                    _valorText.text = userProfile.Valor.ToString();
                }

                if (_clanButton != null)
                {
                    // The clan button is disabled for players without a clan, so no click on it
                    // reaches OnClanPressed for them.
                    _clanButton.interactable = clan != null;
                }
            }

            // The top three placements get medal colors with gradients shown. For example, ranking
            // 2 uses the silver color, while ranking 4, 0 or a negative value uses the unexpanded
            // color with the gradients hidden.
            if (_customColors != null)
            {
                if (ranking == 1)
                {
                    SetRankColor(_customColors.LeaderboardGoldColor, true);
                }
                else if (ranking == 2)
                {
                    SetRankColor(_customColors.LeaderboardSilverColor, true);
                }
                else if (ranking == 3)
                {
                    SetRankColor(_customColors.LeaderboardBronzeColor, true);
                }
                else
                {
                    SetRankColor(_customColors.LeaderboardUnexpandedColor, false);
                }
            }
        }

        public void SetOnline(bool isOnline, bool isInGame)
        {
            if (_friendUI != null)
            {
                _friendUI.SetOnline(isOnline, isInGame);
            }
        }

        /// <summary>
        /// The flag is stored even while the row is inactive, but the animator is only driven while
        /// the row is active and enabled.
        /// </summary>
        public void SetMaximized(bool maximized)
        {
            IsMaximized = maximized;

            if (isActiveAndEnabled && _animator != null)
            {
                _animator.SetBool(OpenedParam, maximized);
            }
        }

        /// <summary>
        /// Only RGB is taken from color, and each image keeps its own alpha. For example, color (1,
        /// 0.8, 0, 1) on a background at alpha 0.5 gives (1, 0.8, 0, 0.5). Gradient images are
        /// shown or hidden, and they are only recolored when shown.
        /// </summary>
        private void SetRankColor(Color color, bool enableGradients)
        {
            Color colorTemp;

            if (_backgroundImage != null)
            {
                colorTemp = new Color(color.r, color.g, color.b, _backgroundImage.color.a);
                _backgroundImage.color = colorTemp;
            }

            for (int i = 0, length = _gradients.Length; i < length; ++i)
            {
                _gradients[i].gameObject.SetActive(enableGradients);

                if (enableGradients)
                {
                    colorTemp = new Color(color.r, color.g, color.b, _gradients[i].color.a);
                    _gradients[i].color = colorTemp;
                }
            }
        }

        /// <summary>
        /// Returns early when nothing is subscribed, so a click with no listener raises nothing.
        /// The profile and clan handlers below follow the same pattern.
        /// </summary>
        private void OnMaximizeToggled()
        {
            if (MaximizeToggled == null)
            {
                return;
            }

            MaximizeToggled(this);
        }

        private void OnProfilePressed()
        {
            if (ProfilePressed == null)
            {
                return;
            }

            ProfilePressed(this);
        }

        private void OnClanPressed()
        {
            if (ClanPressed == null)
            {
                return;
            }

            ClanPressed(this);
        }
    }
}
