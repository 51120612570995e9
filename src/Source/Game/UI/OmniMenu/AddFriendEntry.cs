/*
 * Pooled row that shows one searched player's rank and profile summary and turns its three buttons
 * into events that carry the row itself. Awake attaches the button listeners and OnDestroy removes
 * them. Populate stores the profile and fills the rank visuals, and SetMaximized keeps the
 * expanded flag and drives the animator. The owning list subscribes to the events and decides what
 * each press does.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SBM.DependencyInjection.Factories;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;

namespace Source.Game.UI.OmniMenu
{
    public sealed class AddFriendEntry : MonoPoolable
    {
        #region Fields

        /// <summary>
        /// Hashed once, so SetBool does not look up the parameter by string on each toggle.
        /// </summary>
        private static readonly int OpenedParam = Animator.StringToHash("Opened");

        [SerializeField] private Animator _animator = null;
        [SerializeField] private FriendUI _friendUI = null;
        [SerializeField] private PressedButton _maximizeButton = null;
        [SerializeField] private PressedButton _addFriendButton = null;
        [SerializeField] private PressedButton _profileButton = null;
        [SerializeField] private TMP_Text _rankText = null;
        [SerializeField] private UnityEngine.UI.Image _rankImage = null;

        /// <summary>
        /// Kept apart from the animator, because the animator is only updated while the entry is
        /// active and enabled.
        /// </summary>
        private bool _isMaximized = false;

        #endregion

        #region Properties

        /// <summary>
        /// Null until the first Populate call; event handlers read the user id from it.
        /// </summary>
        public ProfileData ProfileData { get; private set; }
        public bool IsMaximized => _isMaximized;

        #endregion

        #region Delegates

        /// <summary>
        /// Each handler receives the entry that raised it, so one handler can serve several
        /// entries.
        /// </summary>
        public delegate void AddFriendPressedHandler(AddFriendEntry entry);

        #endregion

        #region Events

        public event AddFriendPressedHandler MaximizeToggled;
        public event AddFriendPressedHandler ProfilePressed;
        public event AddFriendPressedHandler AddFriendPressed;

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.AddListener(OnMaximizeToggled);
            }

            if (_addFriendButton != null)
            {
                _addFriendButton.onClick.AddListener(OnAddFriendPressed);
            }

            if (_profileButton != null)
            {
                _profileButton.onClick.AddListener(OnProfilePressed);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribe from events
            if (_maximizeButton != null)
            {
                _maximizeButton.onClick.RemoveListener(OnMaximizeToggled);
            }

            if (_addFriendButton != null)
            {
                _addFriendButton.onClick.RemoveListener(OnAddFriendPressed);
            }

            if (_profileButton != null)
            {
                _profileButton.onClick.RemoveListener(OnProfilePressed);
            }
        }

        /// <summary>
        /// friendData must not be null, and rankAtlas must not be null when _rankImage is set. The
        /// level id drives both the sprite and the text: level 12 takes the atlas sprite for 12 and
        /// shows "12".
        /// </summary>
        public void Populate(IBadgeAtlas badgeAtlas, IRankAtlas rankAtlas, ClanAtlas clanAtlas, ProfileData friendData, ClanData clan)
        {
            ProfileData = friendData;

            // Rank Icon
            if (_rankImage != null)
            {
                _rankImage.sprite = rankAtlas.GetSprite(friendData.LevelID);
            }

            // Rank text
            if (_rankText != null)
            {
                _rankText.text = friendData.LevelID.ToString();
            }

            // Shouldn't show indicator for users on search AddFriendList
            bool showIndicator = false;
            bool showBadge = false;

            // Indicator and badge are both off for search results; the FriendUI call is skipped
            // when none is assigned.
            _friendUI?.Populate(badgeAtlas, clanAtlas, friendData, clan, showIndicator, showBadge);
        }

        /// <summary>
        /// Only the add button changes; the maximize and profile buttons stay usable, so a player
        /// who is already a friend can still be viewed.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            if (_addFriendButton != null)
            {
                _addFriendButton.interactable = interactable;
            }
        }

        /// <summary>
        /// An inactive or disabled entry records the flag without touching the animator.
        /// </summary>
        public void SetMaximized(bool maximized)
        {
            _isMaximized = maximized;

            if (_animator != null && isActiveAndEnabled)
            {
                _animator.SetBool(OpenedParam, maximized);
            }
        }

        /// <summary>
        /// Raises the event with this entry; when nothing is subscribed, nothing happens.
        /// </summary>
        private void OnAddFriendPressed()
        {
            AddFriendPressed?.Invoke(this);
        }

        private void OnMaximizeToggled()
        {
            MaximizeToggled?.Invoke(this);
        }

        private void OnProfilePressed()
        {
            ProfilePressed?.Invoke(this);
        }

        #endregion
    }
}
