/*
 * Populate requests suggested clans and hands them to the ClanList. The search and create buttons
 * push the search screen or a clan edit screen with an empty context. Initialize subscribes to
 * RemoteCache.ClanJoined. When that event fires while this panel is active and the profile has a
 * clan ID, the full clan is fetched and the view scrolls to the clan screen. OnDestroy undoes the
 * button and event subscriptions.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.Caches;
using Source.Game.UI.Signals;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Clan
{
    /// <summary>
    /// Logic for interacting with clans while outside a clan
    /// </summary>
    public sealed class ClanJoin : SBMBehaviour, IInitialize
    {
        /// <summary>
        /// False until suggested clans arrive; while it is false, the refresh layout is shown.
        /// </summary>
        private bool _hasRetrievedClans;

        [SerializeField]
        private GameObject _refreshLayout;

        [SerializeField]
        private ClanList _clanList;
        
        [SerializeField]
        private PressedButton _searchButton;

        [SerializeField]
        private PressedButton _createButton;

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal { get; set; }
        
        [Inject]
        private RemoteCache RemoteCache { get; set; }

        [Inject]
        private IPlayerCache PlayerCache { get; set; }

        protected override void Awake()
        {
            base.Awake();
            
            if (_searchButton != null)
            {
                _searchButton.onClick.AddListener(OnSearchPressed);
            }

            if (_createButton != null)
            {
                _createButton.onClick.AddListener(OnCreatePressed);
            }
        }

        public void Initialize()
        {
            if (RemoteCache != null)
            {
                RemoteCache.ClanJoined += OnClanJoined;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_searchButton != null)
            {
                _searchButton.onClick.RemoveListener(OnSearchPressed);
            }
            
            if (_createButton != null)
            {
                _createButton.onClick.RemoveListener(OnCreatePressed);
            }

            if (RemoteCache != null)
            {
                RemoteCache.ClanJoined -= OnClanJoined;
            }

            RequestActiveMenuSignal = null;
            RemoteCache = null;
            PlayerCache = null;
        }
        
        /// <summary>
        /// Clears the flag and asks for suggested clans; no request is made when no ClanList is
        /// assigned.
        /// </summary>
        public void Populate()
        {
            RefreshText();

            _hasRetrievedClans = false;
            
            if (_clanList != null)
            {
                RemoteCache.GetSuggestedClans(OnSuggestedClansReceived);
            }
        }

        private void RefreshText()
        {
            if (_refreshLayout != null && _clanList != null)
            {
                _refreshLayout.SetActive(!_hasRetrievedClans);
            }
        }
        
        private void OnSearchPressed()
        {
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanSearch, true);
        }
        
        private void OnCreatePressed()
        {
            // A new empty context has no InputClan or WorkingClan, so ClanEditMenu opens in the
            // create layout.
            RequestActiveMenuSignal?.Fire(ScreenTransitionType.Push, ScreenId.ClanEdit, true, new ClanEditContext());
        }
        
        /// <summary>
        /// A failed response changes nothing. A success with null Clans still marks clans as
        /// retrieved and hides the refresh layout, but leaves the list as it was.
        /// </summary>
        private void OnSuggestedClansReceived(Core.WebServices.Responses.Clan.SearchClanResponse response)
        {
            if (response.Success)
            {
                _hasRetrievedClans = true;
                
                if (response.Data.Clans != null)
                {
                    _clanList.Populate(response.Data.Clans);
                }
                
                RefreshText();
            }
        }

        /// <summary>
        /// A ClanID of 0 means the profile has no clan, and an inactive panel ignores the event so
        /// that only a visible screen navigates.
        /// </summary>
        private void OnClanJoined()
        {
            int clanID = PlayerCache.UserData.Profile.ClanID;
            if (isActiveAndEnabled && clanID != 0)
            {
                RemoteCache.RequestFullClanWithMembers(PlayerCache.UserData.Profile.ClanID, OnFullClanReceived);
            }
        }
        
        /// <summary>
        /// Checked again because the panel may have been hidden while the request was in flight; a
        /// null clan is ignored without a message.
        /// </summary>
        private void OnFullClanReceived(RemoteClanData data)
        {
            if (isActiveAndEnabled)
            {
                if (data != null)
                {
                    RequestActiveMenuSignal?.Fire(ScreenTransitionType.Scroll, ScreenId.Clan, true);
                }
            }
        }
    }
}
