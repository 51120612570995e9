/*
 * Displays one friend as a pooled list row. Populate stores the profile, room and clan state, then
 * derives online and in-game status from the presence data. That status sets the status text, its
 * colour and whether the join button works. The four buttons are wired in Awake and unwired in
 * OnDestroy, and each raises an event carrying this entry so the owning list can react. Expansion
 * is kept in a flag, mirrored to the animator's Opened parameter, and reset to collapsed each time
 * the row is enabled.
 */
using Source.Core.Caches;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using SBM;
using SBM.DependencyInjection.Factories;
using Source.Game.Atlases;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.OmniMenu
{
    public sealed class FriendEntry : MonoPoolable, IMaximizableListElement
    {
        public delegate void FriendPressedHandler(FriendEntry entry);
        
        // Animation Parameters
        private static readonly int OpenedParam = Animator.StringToHash("Opened");
        private static readonly int ResetParam = Animator.StringToHash("Reset");

        public event PressedHandler MaximizeToggled;
        public event FriendPressedHandler ProfilePressed;
        public event FriendPressedHandler ClanPressed;
        public event FriendPressedHandler JoinPressed;

        public bool Online => _online;
        public bool InGame => _inGame;
        public int RoomID => _roomID;
        public bool IsMaximized => _isMaximized;
        public ProfileData Profile { get; private set; }

        private bool _online, _inGame, _isMaximized;
        private int _roomID;
        
        [SerializeField] private Animator _animator;
        [SerializeField] private FriendUI _friendUI;
        [SerializeField] private TMP_Text _statusText;

        [SerializeField] private CustomColors _customColors;
        [SerializeField] private PressedButton _maximizeButton;
        [SerializeField] private PressedButton _profileButton;
        [SerializeField] private PressedButton _clanButton;
        [SerializeField] private PressedButton _joinButton;
        [SerializeField] private SpinnerTarget _clanSpinnerTarget;

        public SpinnerTarget ClanSpinnerTarget => _clanSpinnerTarget;

        protected override void Awake()
        {
            base.Awake();
            // Listeners are added once per instance rather than in Populate, so repeated Populate
            // calls do not stack subscriptions.
            _maximizeButton?.onClick.AddListener(OnMaximizeToggled);
            _profileButton?.onClick.AddListener(OnProfilePressed);
            _clanButton?.onClick.AddListener(OnClanPressed);
            _joinButton?.onClick.AddListener(OnJoinPressed);
        }

        private void OnEnable()
        {
            SetMaximized(false);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _maximizeButton?.onClick.RemoveListener(OnMaximizeToggled);
            _profileButton?.onClick.RemoveListener(OnProfilePressed);
            _clanButton?.onClick.RemoveListener(OnClanPressed);
            _joinButton?.onClick.RemoveListener(OnJoinPressed);
        }

        public void Populate(IBadgeAtlas badgeAtlas, ClanAtlas clanAtlas, ProfileData friendData, ClanData clan, UserPresenceData status, GameMode gameMode, bool inSameGame)
        {
            // Null profile data leaves the row unchanged.
            if (friendData == null)
            {
                return;
            }
            Profile = friendData;
            // Animator triggers and parameters are set only while the row is active and enabled.
            if (isActiveAndEnabled)
            {
                _animator?.SetTrigger(ResetParam);
            }
            // The room ID is 0 when there is no presence data.
            _roomID = status?.RoomID ?? 0;
            if (_clanButton != null)
            {
                // The clan button works only when the friend has a nonzero clan ID.
                _clanButton.interactable = friendData.ClanID != 0;
            }
            
            SetOnline(status, gameMode, inSameGame);
            _friendUI?.Populate(badgeAtlas, clanAtlas, friendData, clan, _online, _inGame);
        }

        /// <summary>
        /// The flag is recorded even while the row is inactive, but the animator is updated only
        /// when active. OnEnable collapses the row when it becomes enabled.
        /// </summary>
        public void SetMaximized(bool maximized)
        {
            _isMaximized = maximized;
            if (isActiveAndEnabled)
            {
                _animator?.SetBool(OpenedParam, maximized);
            }
        }

        private void SetOnline(UserPresenceData status, GameMode gameMode, bool inSameGame)
        {
            _online = false;
            _inGame = false;
            if (status != null)
            {
                // Any presence data means online, and a nonzero room ID means in a game.
                _online = status != null;
                _inGame = status.RoomID != 0;
            }
            
            if (_joinButton != null)
            {
                // Join is allowed only when the friend is in a game other than this player's and
                // that game is not private. When status is null, _inGame is false, so
                // status.IsPrivate is never read.
                _joinButton.interactable = _inGame && !inSameGame && !status.IsPrivate;
            }
            
            if (_statusText != null)
            {
                // Status text order: private match, then custom match, then the game mode name. An
                // online friend with no room shows as in menus, and one without presence shows as
                // offline in white.
                if (_inGame)
                {
                    _statusText.color = _customColors.FriendInGameColor;
                    
                    if (status.IsPrivate)
                    {
                        _statusText.text = "PLAYING A PRIVATE MATCH";
                    }
                    else if (status.IsCustom)
                    {
                        _statusText.text = "PLAYING A CUSTOM MATCH";
                    }
                    else
                    {
                        _statusText.text = "PLAYING " + gameMode.Name;
                    }
                }
                else if (_online)
                {
                    _statusText.text = "IN MENUS";
                    _statusText.color = _customColors.FriendOnlineColor;
                }
                else
                {
                    _statusText.text = "OFFLINE";
                    _statusText.color = Color.white;
                }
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

        private void OnClanPressed()
        {
            ClanPressed?.Invoke(this);
        }

        private void OnJoinPressed()
        {
            JoinPressed?.Invoke(this);
        }
    }
}
