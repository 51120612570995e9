/*
 * Overlay menu for finding one player by exact name and sending them a friend request. A search
 * press checks the input, shows a spinner and calls the API. OnSearched stores the result in the
 * remote cache, fills the single AddFriendEntry and disables its add button when the player is
 * already a friend or has already been sent a request. The entry's events handle maximizing,
 * sending the request (OnFriendAdded turns the reply into a message) and opening the player's
 * profile after this overlay and the omni menu close. Every user message goes through
 * SetMessageText, which also clears the input field.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Signals;
using Source.Core.WebServices.Responses.Friend;
using System;
using Source.Core.WebServices.Responses;
using Source.Game.UI.Menus;
using Source.Game.UI.OtherMenus;

namespace Source.Game.UI.OmniMenu
{
    public sealed class AddFriendList : OtherMenu
    {
        #region Field

        // Serialized
        [SerializeField] private TMP_InputField _inputField = null;
        [SerializeField] private TMP_Text _messageText = null;
        [SerializeField] private PressedButton _backButton = null;
        [SerializeField] private PressedButton _searchButton = null;
        [SerializeField] private AddFriendEntry _friendEntry = null;
        [SerializeField] private GameObject _listRoot = null;
        [SerializeField] private SpinnerTarget _searchSpinnerTarget = null;
        [SerializeField] private SpinnerTarget _addFriendSpinnerTarget = null;

        // Injected
        private IClientAPIService _apiService = default;
        private RemoteCache _remoteCache = default;

        // Private
        private string _lastSearch = string.Empty;

        #endregion

        #region Properies

        [Inject] private IClientAPIService APIService { set => _apiService = value; }
        [Inject] private RemoteCache RemoteCache { set => _remoteCache = value; }
        [Inject] private BlockingMessage Message { get; set; }
        [Inject] private Spinner Spinner { get; set; }
        [Inject] private IPlayerCache PlayerCache { get; set; }
        [Inject] private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }
        [Inject] private OmniMenuStateSignal OmniMenuStateSignal { get; set; }
        [Inject] private IBadgeAtlas BadgeAtlas { get; set; }
        [Inject] private IRankAtlas RankAtlas { get; set; }
        [Inject] private ClanAtlas ClanAtlas { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Subscribes to the single entry's events and to both buttons; OnDestroy removes the same
        /// handlers.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Register callbacks
            if (_friendEntry != null)
            {
                _friendEntry.MaximizeToggled += OnMaximizePressed;
                _friendEntry.AddFriendPressed += OnAddFriendPressed;
                _friendEntry.ProfilePressed += OnProfilePressed;
            }

            if (_backButton != null)
            {
                _backButton.onClick.AddListener(OnBackPressed);
            }

            if (_searchButton != null)
            {
                _searchButton.onClick.AddListener(OnSearchPressed);
            }
        }

        /// <summary>
        /// Clears and focuses the input when the menu first starts.
        /// </summary>
        private void Start()
        {
            ResetText();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unregister callbacks
            if (_friendEntry != null)
            {
                _friendEntry.MaximizeToggled -= OnMaximizePressed;
                _friendEntry.AddFriendPressed -= OnAddFriendPressed;
                _friendEntry.ProfilePressed -= OnProfilePressed;
            }

            if (_backButton != null)
            {
                _backButton.onClick.RemoveListener(OnBackPressed);
            }

            if (_searchButton != null)
            {
                _searchButton.onClick.RemoveListener(OnSearchPressed);
            }

            // Releases the injected service references after the handlers are removed.
            _apiService = null;
            _remoteCache = null;
        }

        /// <summary>
        /// Empties the field, focuses it and moves the caret to the start.
        /// </summary>
        private void ResetText()
        {
            _inputField.text = string.Empty;
            _inputField.ActivateInputField();
            _inputField.MoveToStartOfLine(false, false);
        }

        /// <summary>
        /// Shows the message with a duration of 1.5 and then clears the input, so after any message
        /// the user types into an empty field.
        /// </summary>
        private void SetMessageText(string text)
        {
            Message?.Display(text, 1.5f);
            ResetText();
        }

        private void OnBackPressed()
        {
            Close();
        }

        /// <summary>
        /// Checks run in this order before any request: empty input gets a prompt, a repeat of the
        /// last successful search is ignored, and the player's own alias is refused.
        /// </summary>
        private void OnSearchPressed()
        {
            // Search for a new player request
            if (_inputField != null && !string.IsNullOrEmpty(_inputField.text))
            {
                // No need to search again if the search is the same as the last
                if (_inputField.text.Equals(_lastSearch, StringComparison.OrdinalIgnoreCase))
                {
                    // For example, after a successful search for "PlayerOne", typing "playerone"
                    // returns here without a request, because the comparison ignores case.
                    return;
                }

                // If searching yourself, bail
                if (_inputField.text.Equals(PlayerCache.UserData.Profile.Alias, StringComparison.OrdinalIgnoreCase))
                {
                    SetMessageText("You cannot be your own friend (in this game)");
                    return;
                }

                // Show the spinner while the search is happening
                if (Spinner != null)
                {
                    // Turned off again in OnSearched on both success and failure.
                    Spinner.SetIsSpinning(true, _searchSpinnerTarget);
                }

                // Search for the player the user entered
                if (_apiService != null)
                {
                    _apiService.SearchUser(_inputField.text, OnSearched);
                }
            }
            else
            {
                SetMessageText("Please enter a name");
            }
        }

        private void OnSearched(SearchUserResponse response)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _searchSpinnerTarget);
            }

            if (response.Success)
            {
                // Stored only after a successful reply, so a failed lookup can be retried with the
                // same text.
                _lastSearch = _inputField.text;

                // Show the response if the search succeed
                ProfileData profileData = response.Data.User;
                // A successful reply without a user means no match: the list is hidden and the
                // not-found message is shown.
                bool hasProfile = profileData != null;

                // Set list active to display player profile or not
                if (_listRoot != null)
                {
                    _listRoot.gameObject.SetActive(hasProfile);
                }

                if (hasProfile)
                {
                    // Refresh the cache
                    if (_remoteCache.GetUserState(profileData.UserID) != UserStorageState.FullFresh)
                    {
                        // Set their full data
                        _remoteCache.SetUser(profileData, false);
                    }

                    // If they are on the friends list after updating the search results, set interactable to false
                    bool isFriend = _remoteCache.IsFriend(profileData.UserID);

                    // Determine if a friend request has already been sent to the selected profile
                    bool alreadyRequested = _remoteCache.GetMessageFromUserOfType(profileData.UserID, "friend-request-sent") != null;

                    // Get their clan
                    if (response.Data.Clan != null && profileData.UserID != PlayerCache.UserData.Profile.UserID)
                    {
                        // Only other players' clans from search results are written to the cache,
                        // ahead of the lookup below.
                        _remoteCache.SetClan(response.Data.Clan, false);
                    }

                    // Reads the cache by the profile's clan id, so a clan cached earlier is found
                    // even when this reply had none; a miss passes null to the entry.
                    RemoteClanData clan = _remoteCache.GetClan(profileData.ClanID);

                    // Set the data on the friend list entry
                    if (_friendEntry != null)
                    {
                        // For example, a player who already has a pending sent request shows their
                        // profile with an inactive add button.
                        _friendEntry.Populate(BadgeAtlas, RankAtlas, ClanAtlas, profileData, clan != null ? clan.Clan : null);

                        // Turn off the Add Friend Button if the selected player is already a friend
                        _friendEntry.SetInteractable(!isFriend && !alreadyRequested);
                    }

                    // Set the text if they are a friend
                    if (isFriend == true)
                    {
                        SetMessageText("This user is already your friend");
                    }
                }
                else
                {
                    SetMessageText("Could not find a user with this name.  Please type an exact match");
                }
            }
            else
            {
                // A failed reply leaves the previous result and _lastSearch unchanged.
                SetMessageText("Failed to contact the server, please try again");
            }
        }

        /// <summary>
        /// Flips the entry's state, so a collapsed entry becomes maximized and a maximized one
        /// collapses.
        /// </summary>
        private void OnMaximizePressed(AddFriendEntry entry)
        {
            entry.SetMaximized(!entry.IsMaximized);
        }

        /// <summary>
        /// The request is sent only when the entry and a spinner are both available; the reply goes
        /// to OnFriendAdded.
        /// </summary>
        private void OnAddFriendPressed(AddFriendEntry entry)
        {
            if (entry != null && Spinner != null)
            {
                Spinner.SetIsSpinning(true, _addFriendSpinnerTarget);
                _apiService.AddFriend(entry.ProfileData.UserID, OnFriendAdded);
            }
        }

        /// <summary>
        /// A success and an API-level rejection that still carried data both disable the add
        /// button. The rejection is reported as a request already sent, and any other reply as a
        /// server failure.
        /// </summary>
        private void OnFriendAdded(RequestFriendResponse response)
        {
            if (Spinner != null)
            {
                Spinner.SetIsSpinning(false, _addFriendSpinnerTarget);
            }

            if (response.Success)
            {
                SetMessageText("Request sent!");

                if (_friendEntry != null)
                {
                    // Disable the Add Friend Button
                    _friendEntry.SetInteractable(false);
                }
            }
            else if (response.HasData && !response.APISuccess)
            {
                SetMessageText("You have already sent a friend request to this user");

                if (_friendEntry != null)
                {
                    // Disable the Add Friend Button
                    _friendEntry.SetInteractable(false);
                }
            }
            else
            {
                SetMessageText("Failed to contact the server, please try again");
            }
        }

        /// <summary>
        /// Reads the user id from the entry's stored ProfileData, so that entry must have been
        /// populated.
        /// </summary>
        private void OnProfilePressed(AddFriendEntry entry)
        {
            // Close the overlay
            Close();

            // Close omni
            OmniMenuStateSignal.Fire(OmniMenuState.CloseRequested);

            // Personal profile
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Profile, false, entry.ProfileData.UserID);
        }
        #endregion
    }
}
