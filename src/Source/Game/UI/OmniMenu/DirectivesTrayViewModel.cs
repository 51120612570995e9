/*
 * Supplies directive data to the tray from the player cache, and sends refresh, collect and skip
 * requests through the client API service. Each tick it recomputes the skip cooldown from the
 * profile's next-skip date and the server time. It also recomputes whether any directive is ready
 * to collect. Each request wraps the caller's handler. When the API answers, that handler is
 * stored in _onAPIResponse and the response runs through a shared handler, which updates the cache
 * on success, then calls and clears the caller's handler. Initialize must run before any request,
 * because it creates those shared handler delegates.
 */
using System;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Tickers;
using SBM.WebServices.Data;
using UnityEngine;

namespace Source.Game.UI.OmniMenu
{
    public class DirectivesTrayViewModel : IDirectivesTrayViewModel, IInitialize, IDisposable, ITickable
    {
        [Inject]
        private ISBMLog Logger
        {
            set => _logger = value;
        }
        
        [Inject]
        private IPlayerCache PlayerCache
        {
            set => _playerCache = value;
        }
        
        [Inject]
        private IDataService DataService
        {
            set => _dataService = value;
        }
        
        [Inject]
        private ServerTime ServerTime
        {
            set => _serverTime = value;
        }
        
        [Inject]
        private IClientAPIService ClientAPIService
        {
            set => _clientAPIService = value;
        }
        
        public bool CanSkipDirective => _canSkipDirective;
        public int TimeUntilNextSkip => _timeUntilNextSkip;
        public bool IsActionable => _isActionable;
        
        private bool _isActionable;
        
        private bool _canSkipDirective;
        private int _timeUntilNextSkip;

        /// <summary>
        /// Caller's handler for the response currently being processed; it is set just before the
        /// shared handler runs and cleared after it is invoked.
        /// </summary>
        private ResponseHandler<DirectiveResponse> _onAPIResponse;
        private ResponseHandler<DirectiveResponse> _onDirectiveResponse;
        private ResponseHandler<DirectiveResponse> _onRefreshDirectiveResponse;
        
        private ISBMLog _logger;
        private IPlayerCache _playerCache;
        private IDataService _dataService;
        private ServerTime _serverTime;
        private IClientAPIService _clientAPIService;

        public void Initialize()
        {
            // Without a logger nothing else can be reported, so the method returns before checking
            // other dependencies or creating the handler delegates. Other missing dependencies are
            // only logged.
            if (_logger == null)
            {
                Debug.LogError($"{nameof(_logger)} is not injected!");
                return;
            }

            if (_playerCache == null)
            {
                _logger.LogError($"{nameof(_playerCache)} is not injected!");
            }

            if (_dataService == null)
            {
                _logger.LogError($"{nameof(_dataService)} is not injected!");
            }

            if (_serverTime == null)
            {
                _logger.LogError($"{nameof(_serverTime)} is not injected!");
            }

            if (_clientAPIService == null)
            {
                _logger.LogError($"{nameof(_clientAPIService)} is not injected!");
            }

            _onDirectiveResponse = OnDirectiveResponse;
            _onRefreshDirectiveResponse = OnRefreshDirectiveResponse;
        }

        public void Dispose()
        {
            _logger = null;
            _playerCache = null;
            _dataService = null;
            _serverTime = null;
            _clientAPIService = null;
        }

        public void Tick()
        {
            UserData userData = _playerCache.UserData;
            long dateOfNextSkip = userData.Profile.DateNextDirectiveSkip;
            _serverTime.TryGetServerTime(out long serverTime);
            // Seconds until the next skip. A next-skip date of 1200 and a server time of 1000 give
            // 200, so skipping is not allowed; zero or below allows it.
            _timeUntilNextSkip = (int)(dateOfNextSkip - serverTime);
            _canSkipDirective = _timeUntilNextSkip <= 0;
            
            AssignedDirectiveData[] assignedDirectives = userData.Directives;
            _isActionable = false;
            if (assignedDirectives != null)
            {
                foreach (AssignedDirectiveData assignedDirective in assignedDirectives)
                {
                    // Set when at least one directive is active, complete and not yet collected.
                    if (assignedDirective.IsActive && !assignedDirective.IsCollected && assignedDirective.IsComplete)
                    {
                        _isActionable = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first active directive of the given difficulty, or null when there is none
        /// or the cache has no directive array.
        /// </summary>
        public AssignedDirectiveData GetAssignedDirective(int difficulty)
        {
            if (_playerCache.UserData.Directives == null)
            {
                return null;
            }
            foreach (AssignedDirectiveData directiveData in _playerCache.UserData.Directives)
            {
                if (directiveData.IsActive && directiveData.Difficulty == difficulty)
                {
                    return directiveData;
                }
            }
            return null;
        }

        public DirectiveData GetDirectiveData(int directiveID)
        {
            return _dataService.GetDirectiveData(directiveID);
        }

        public void RefreshDirectives(ResponseHandler<DirectiveResponse> onResponse)
        {
            _clientAPIService.RefreshDirectives(response => { _onAPIResponse = onResponse; _onRefreshDirectiveResponse(response); });
        }

        public void CollectDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
        {
            _clientAPIService.CollectDirective(directiveID, response => { _onAPIResponse = onResponse; _onDirectiveResponse(response); });
        }

        public void SkipDirective(int directiveID, ResponseHandler<DirectiveResponse> onResponse)
        {
            _clientAPIService.SkipDirective(directiveID, response => { _onAPIResponse = onResponse; _onDirectiveResponse(response); });
        }

        private void OnDirectiveResponse(DirectiveResponse response)
        {
            // The response's inventory update is applied to the player cache only on success; the
            // caller's handler gets the response either way.
            if (response.Success)
            {
                _playerCache.ProcessInventoryUpdates(response.InventoryUpdate);
            }
            
            _onAPIResponse?.Invoke(response);
            _onAPIResponse = null;
        }

        private void OnRefreshDirectiveResponse(DirectiveResponse response)
        {
            // A successful refresh marks every cached directive inactive, so GetAssignedDirective
            // stops returning them. This happens before OnDirectiveResponse applies the inventory
            // update.
            if (response.Success)
            {
                AssignedDirectiveData[] assignedDirectives = _playerCache.UserData.Directives;
                for (int i = 0; assignedDirectives != null && i < assignedDirectives.Length; ++i)
                {
                    assignedDirectives[i].IsActive = false;
                }
            }
            OnDirectiveResponse(response);
        }
    }
}
