/*
 * A pooled row of the clan roster that shows one member's level, rank sprite, valor, role and
 * friend info, and shows or hides its kick, add-friend and join buttons according to how the local
 * player relates to that member. Populate stores the profile and presence, fills the display only
 * when a clan is given, and then always hands off to PopulateButtonBelt. SetRank is called
 * separately to set the place number and tint the background and gradients. Button clicks become
 * events that pass the entry itself, so one listener handling many rows can tell which member was
 * acted on.
 */
using SBM.DependencyInjection.Factories;
using Source.Core.Caches;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanRosterEntry : MonoPoolable, IMaximizableListElement
    {
        private const string FounderText = "FOUNDER";
        private const string MemberText = "MEMBER";
        /// <summary>
        /// Hashed once so that SetMaximized can set the animator's Opened bool without a string
        /// lookup on every call.
        /// </summary>
        private static readonly int OpenedParam = Animator.StringToHash("Opened");

        [Header("Maximizing")]
        [SerializeField] private Animator _animator;

        [Header("Information")]
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Image[] _gradients;
        [SerializeField] private TMPro.TMP_Text _placeText;
        [SerializeField] private TMPro.TMP_Text _nameText;
        [SerializeField] private FriendUI _friendUI;
        [SerializeField] private TMPro.TMP_Text _rankText;
        [SerializeField] private Image _rankImage;
        [SerializeField] private TMPro.TMP_Text _roleText;
        [SerializeField] private TMPro.TMP_Text _valorText;

        [Header("Buttons")]
        [SerializeField] private PressedButton _maximizeToggleButton;
        [SerializeField] private PressedButton _viewProfileButton;
        [SerializeField] private PressedButton _kickButton;
        [SerializeField] private PressedButton _addFriendButton;
        [SerializeField] private PressedButton _joinButton;
        [SerializeField] private SpinnerTarget _viewProfileSpinnerTarget;
        [SerializeField] private SpinnerTarget _kickSpinnerTarget;
        [SerializeField] private SpinnerTarget _addFriendSpinnerTarget;
        [SerializeField] private SpinnerTarget _joinSpinnerTarget;

        [Header("External References")]
        [SerializeField] private CustomColors _customColors;

        public delegate void ClanRosterEntryHandler(ClanRosterEntry entry);
        public event PressedHandler MaximizeToggled;
        public event ClanRosterEntryHandler ViewProfilePressed;
        public event ClanRosterEntryHandler KickPressed;
        public event ClanRosterEntryHandler AddFriendPressed;
        public event ClanRosterEntryHandler JoinPressed;

        public bool IsMaximized { get; private set; }
        public ProfileData ProfileData { get; private set; }
        public UserPresenceData Presence { get; private set; }
        public SpinnerTarget ViewProfileSpinnerTarget => _viewProfileSpinnerTarget;
        public SpinnerTarget KickSpinnerTarget => _kickSpinnerTarget;
        public SpinnerTarget AddFriendSpinnerTarget => _addFriendSpinnerTarget;
        public SpinnerTarget JoinSpinnerTarget => _joinSpinnerTarget;
        public int Rank { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // Each button is optional. A missing reference is skipped, so prefab variants without
            // some buttons still work, and OnDestroy removes exactly the same listeners.
            if (_maximizeToggleButton != null)
            {
                _maximizeToggleButton.onClick.AddListener(OnMaximizeTogglePressed);
            }

            if (_viewProfileButton != null)
            {
                _viewProfileButton.onClick.AddListener(OnViewProfilePressed);
            }

            if (_kickButton != null)
            {
                _kickButton.onClick.AddListener(OnKickPressed);
            }

            if (_addFriendButton != null)
            {
                _addFriendButton.onClick.AddListener(OnAddFriendPressed);
            }

            if (_joinButton != null)
            {
                _joinButton.onClick.AddListener(OnJoinPressed);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_maximizeToggleButton != null)
            {
                _maximizeToggleButton.onClick.RemoveListener(OnMaximizeTogglePressed);
            }

            if (_viewProfileButton != null)
            {
                _viewProfileButton.onClick.RemoveListener(OnViewProfilePressed);
            }

            if (_kickButton != null)
            {
                _kickButton.onClick.RemoveListener(OnKickPressed);
            }

            if (_addFriendButton != null)
            {
                _addFriendButton.onClick.RemoveListener(OnAddFriendPressed);
            }

            if (_joinButton != null)
            {
                _joinButton.onClick.RemoveListener(OnJoinPressed);
            }
        }

        /// <summary>
        /// Profile and presence are kept even when clan is null. In that case the display fields
        /// keep their old values, and PopulateButtonBelt logs "No clan" and leaves the buttons
        /// unchanged.
        /// </summary>
        public void Populate(ClanAtlas clanAtlas, IBadgeAtlas badgeAtlas, IRankAtlas rankAtlas, ProfileData profile, ClanData clan, UserPresenceData presence, ProfileData localPlayer, bool isFriend, bool isRequestingToBeFriend)
        {
            ProfileData = profile;
            Presence = presence;

            if (clan != null)
            {
                _rankText.text = profile.LevelID.ToString();

                if (rankAtlas != null)
                {
                    _rankImage.sprite = rankAtlas.GetSprite(profile.LevelID);
                }

                if (_friendUI != null)
                {
                    // A non-null presence counts as online. The member is in a room only when
                    // RoomID is non-zero, so RoomID 0 means online but not in a room.
                    bool isOnline = presence != null;
                    bool isInARoom = presence != null && presence.RoomID != 0;
                    _friendUI.Populate(badgeAtlas, clanAtlas, profile, clan, isOnline, isInARoom);
                }

                if (_valorText != null)
                {
                    _valorText.text = profile.Valor.ToString();
                }

                if (_roleText != null)
                {
                    // The founder is the member whose UserID equals the clan's OwnerID; every
                    // other member is labelled MEMBER.
                    _roleText.text = (clan.OwnerID == profile.UserID) ? FounderText : MemberText;
                }

                if (_nameText != null && _customColors != null)
                {
                    // The local player's own row gets the highlight color and every other row is
                    // set back to white, so a row that is populated again does not keep an old
                    // highlight.
                    _nameText.color = (localPlayer.UserID == profile.UserID) ? _customColors.LeaderboardHighlightColor : Color.white;
                }
            }

            PopulateButtonBelt(clan, profile, presence, localPlayer, isFriend, isRequestingToBeFriend);
        }

        /// <summary>
        /// Only the kick, add-friend and join buttons are toggled here; view-profile and maximize
        /// are left as they are. A null clan, profile or local profile logs an error and returns
        /// before any button changes.
        /// </summary>
        public void PopulateButtonBelt(ClanData clan, ProfileData profile, UserPresenceData presence, ProfileData localPlayerProfile, bool isFriend, bool isRequestingToBeFriend)
        {
            if (clan == null)
            {
                LogError("No clan");
                return;
            }

            if (profile == null)
            {
                LogError("No profile");
                return;
            }

            if (localPlayerProfile == null)
            {
                LogError("No localPlayerProfile");
                return;
            }

            bool selfIsInClan = clan.ClanID == localPlayerProfile.ClanID;
            bool selfOwnsClan = clan.OwnerID == localPlayerProfile.UserID;
            bool selfIsEntryIsSelf = profile.UserID == localPlayerProfile.UserID;
            // Example: an owner looking at another member who is not a friend, has no pending
            // request and is in room 5 sees kick, add-friend and join, while on their own row all
            // three are hidden. Join needs no clan membership, only a non-zero RoomID.
            bool joinable = !selfIsEntryIsSelf && presence != null && presence.RoomID != 0;
            bool addable = selfIsInClan && !selfIsEntryIsSelf && !isFriend && !isRequestingToBeFriend;
            bool kickable = selfOwnsClan && !selfIsEntryIsSelf;

            if (_kickButton != null)
            {
                _kickButton.gameObject.SetActive(kickable);
            }

            if (_addFriendButton != null)
            {
                _addFriendButton.gameObject.SetActive(addable);
            }

            if (_joinButton != null)
            {
                _joinButton.gameObject.SetActive(joinable);
            }
        }

        /// <summary>
        /// IsMaximized is recorded even when the object is inactive, but the animator is only
        /// updated while the object is active and enabled. The two can therefore disagree until
        /// SetMaximized is called again.
        /// </summary>
        public void SetMaximized(bool maximized)
        {
            IsMaximized = maximized;
            if (_animator != null && isActiveAndEnabled)
            {
                _animator.SetBool(OpenedParam, maximized);
            }
        }

        /// <summary>
        /// Ranks 1 to 3 get gold, silver and bronze with gradients shown. Any other value,
        /// including 0 or a negative one, gets the unexpanded color with gradients hidden; for
        /// example, SetRank(4) shows "4" and hides every gradient. Rank is stored even when no
        /// custom colors are set.
        /// </summary>
        public void SetRank(int rank)
        {
            Rank = rank;

            if (_placeText != null)
            {
                _placeText.text = rank.ToString();
            }

            if (_customColors != null)
            {
                if (rank == 1)
                {
                    SetRankColor(_customColors.LeaderboardGoldColor, true);
                }
                else if (rank == 2)
                {
                    SetRankColor(_customColors.LeaderboardSilverColor, true);
                }
                else if (rank == 3)
                {
                    SetRankColor(_customColors.LeaderboardBronzeColor, true);
                }
                else
                {
                    SetRankColor(_customColors.LeaderboardUnexpandedColor, false);
                }
            }
        }

        private void SetRankColor(Color color, bool enableGradients)
        {
            // Sets the color but preserves the alpha (Can't modify the struct's property directly, or else the color is not synced!)
            Color rankColor = new Color(color.r, color.g, color.b, _backgroundImage.color.a);
            if (_backgroundImage != null)
            {
                _backgroundImage.color = rankColor;
            }

            // Every gradient is shown or hidden, but it is only recolored when shown, and each one
            // keeps its own alpha. Hidden gradients keep whatever color they had before.
            for (int gi = 0; gi < _gradients.Length; gi++)
            {
                _gradients[gi].gameObject.SetActive(enableGradients);

                if (enableGradients)
                {
                    rankColor = new Color(color.r, color.g, color.b, _gradients[gi].color.a);
                    _gradients[gi].color = rankColor;
                }
            }
        }

        /// <summary>
        /// Each handler passes this entry to its event, so a single subscriber can serve every row.
        /// </summary>
        private void OnMaximizeTogglePressed()
        {
            MaximizeToggled?.Invoke(this);
        }

        private void OnViewProfilePressed()
        {
            ViewProfilePressed?.Invoke(this);
        }

        private void OnKickPressed()
        {
            KickPressed?.Invoke(this);
        }

        private void OnAddFriendPressed()
        {
            AddFriendPressed?.Invoke(this);
        }

        private void OnJoinPressed()
        {
            JoinPressed?.Invoke(this);
        }
    }
}
