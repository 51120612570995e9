/*
 * Shows one inbox message and reports its presses: each button raises an event carrying the entry
 * itself, so one listener can serve every entry. Populate stores the InboxData that the read-only
 * properties derive from, sets the message text, shows the accept button only for acceptable
 * message types, and fills the sender's card. The caller drives the clock text through
 * UpdateClock. Maximized state reaches the animator only while the entry is active.
 */
using SBM.DependencyInjection.Factories;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// One message of the inbox (a friend request, a game or clan invite, a clan membership request): the
    /// sender, what the message says, how long ago it came, and the buttons to view the sender's profile, to
    /// accept ("join") or to ignore it.
    /// </summary>
    public sealed class InboxEntry : MonoPoolable, IMaximizableListElement
    {
        public delegate void InboxPressedHandler(InboxEntry entry);

        // Animation Parameters
        private static readonly int OpenedParam = Animator.StringToHash("Opened");

        public event PressedHandler MaximizeToggled;
        public event InboxPressedHandler ProfilePressed;
        public event InboxPressedHandler IgnorePressed;
        public event InboxPressedHandler JoinPressed;

        public InboxData InboxData { get; private set; }
        /// <summary>
        /// These read through InboxData, so before Populate, or with no profile or presence, they
        /// give 0 or null rather than throwing.
        /// </summary>
        public int UserID => InboxData?.Profile?.UserID ?? 0;
        public string MessageType => InboxData?.Type;
        public long CreatedTimestamp => InboxData?.Created ?? 0;
        public int RoomID => InboxData?.Presence?.RoomID ?? 0;
        public bool IsMaximized => _isMaximized;

        private bool _isMaximized;

        [SerializeField] private Animator _animator;
        [SerializeField] private FriendUI _friendUI;
        [SerializeField] private TMP_Text _messageText;
        [SerializeField] private TMP_Text _clockText;
        [SerializeField] private PressedButton _maximizeButton;
        [SerializeField] private PressedButton _profileButton;
        [SerializeField] private PressedButton _ignoreButton;
        [SerializeField] private PressedButton _joinButton;

        protected override void Awake()
        {
            base.Awake();
            _maximizeButton?.onClick.AddListener(OnMaximizeToggled);
            _profileButton?.onClick.AddListener(OnProfilePressed);
            _ignoreButton?.onClick.AddListener(OnIgnorePressed);
            _joinButton?.onClick.AddListener(OnJoinPressed);
        }

        /// <summary>
        /// Every entry that becomes enabled starts collapsed.
        /// </summary>
        private void OnEnable()
        {
            SetMaximized(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _maximizeButton?.onClick.RemoveListener(OnMaximizeToggled);
            _profileButton?.onClick.RemoveListener(OnProfilePressed);
            _ignoreButton?.onClick.RemoveListener(OnIgnorePressed);
            _joinButton?.onClick.RemoveListener(OnJoinPressed);
        }

        public void Populate(IBadgeAtlas badgeAtlas, ClanAtlas clanAtlas, InboxData data, ProfileData profile, ClanData clan, UserPresenceData presence, GameMode gameMode)
        {
            // Stored first because the canAccept test below reads RoomID, which derives from
            // InboxData; assigning it later would test the previous message's room.
            InboxData = data;

            if (_messageText != null)
            {
                _messageText.text = GetMessageText(data, profile, gameMode);
            }

            if (_joinButton != null)
            {
                // A game invite can be joined only while it names a room; a missing presence or
                // RoomID 0 hides the button.
                bool canAccept = data.Type == "friend-request-received"
                    || data.Type == "clan-invite-received"
                    || data.Type == "member-request-received"
                    || (data.Type == "game-invite-received" && RoomID != 0);

                _joinButton.gameObject.SetActive(canAccept);
            }

            if (_friendUI != null && profile != null)
            {
                // Online means a presence exists; in a game means its RoomID is nonzero.
                _friendUI.Populate(badgeAtlas, clanAtlas, profile, clan, presence != null, presence != null && presence.RoomID != 0);
            }
        }

        public void SetOnline(UserPresenceData presence)
        {
            _friendUI?.SetOnline(presence != null, presence != null && presence.RoomID != 0);
        }

        /// <summary>
        /// Shows how long ago the message came.
        /// </summary>
        /// <param name="secondsElapsed">Seconds since the message was created.</param>
        public void UpdateClock(float secondsElapsed)
        {
            if (_clockText == null)
            {
                return;
            }

            // The cast truncates the seconds before integer division, and Max turns a negative
            // elapsed time into 0. For example, 59.9 seconds gives 0 minutes, NOW; 125 gives 2M
            // AGO; 7500 gives 125 minutes, 2H AGO; 200000 gives 3333 minutes, 2D AGO, each
            // division dropping its remainder.
            int minutes = Mathf.Max(0, (int)secondsElapsed / 60);

            if (minutes < 1)
            {
                _clockText.text = "NOW";
            }
            else if (minutes < 60)
            {
                _clockText.text = minutes + "M AGO";
            }
            else if (minutes < 60 * 24)
            {
                _clockText.text = (minutes / 60) + "H AGO";
            }
            else
            {
                _clockText.text = (minutes / (60 * 24)) + "D AGO";
            }
        }

        public void SetMaximized(bool maximized)
        {
            _isMaximized = maximized;
            // An inactive entry only records the flag; OnEnable collapses it again when it shows.
            if (isActiveAndEnabled)
            {
                _animator?.SetBool(OpenedParam, maximized);
            }
        }

        /// <summary>
        /// Takes the message off the list while the server removes it.
        /// </summary>
        public void Remove()
        {
            // Collapsed while still active so the animator receives false; once inactive,
            // SetMaximized would skip the animator.
            SetMaximized(false);
            gameObject.SetActive(false);
        }

        private static string GetMessageText(InboxData data, ProfileData profile, GameMode gameMode)
        {
            // With no profile the alias is empty, so the text starts with the verb, as in " wants
            // to be your friend"; unknown types show the alias alone.
            string alias = profile != null ? profile.Alias : string.Empty;

            switch (data.Type)
            {
                case "friend-request-received":
                    return alias + " wants to be your friend";
                case "friend-request-accepted":
                    return alias + " accepted your friend request";
                case "game-invite-received":
                    return gameMode != null ? alias + " invited you to play " + gameMode.Name : alias + " invited you to a game";
                case "clan-invite-received":
                    return data.Clan != null ? alias + " invited you to join " + data.Clan.Name : alias + " invited you to a clan";
                case "member-request-received":
                    return alias + " wants to join your clan";
                default:
                    return alias;
            }
        }

        private void OnMaximizeToggled()
        {
            MaximizeToggled?.Invoke(this);
        }

        private void OnProfilePressed()
        {
            ProfilePressed?.Invoke(this);
        }

        private void OnIgnorePressed()
        {
            IgnorePressed?.Invoke(this);
        }

        private void OnJoinPressed()
        {
            JoinPressed?.Invoke(this);
        }
    }
}
