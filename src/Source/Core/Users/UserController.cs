/*
 * Tracks users spawned from a pooled factory and marks the user reported by the API service's
 * authentication event as the local user. The constructor subscribes to that event. Dispose
 * unsubscribes, clears the factory and the list, then nulls them, so afterwards lookups and
 * creation return null. If no factory is supplied, the list is never created and the same null
 * results apply from the start.
 */
using SBM.DependencyInjection.Factories;
using SBM.DependencyInjection.Signals;
using SBM.Logging;
using System.Collections.Generic;

using Source.Core.WebServices;

namespace Source.Core.Users
{
    public sealed class UserController : IUserController
    {
        /// <summary>
        /// Created only when a factory exists; null otherwise, and null again after Dispose.
        /// </summary>
        private List<IUser> _users;

        private IFactory<IUser> _userFactory;
        private ISBMLog _logger;
        private IUser _localUser;
        private IClientAPIService _apiService;

        public UserController(IFactory<IUser> userFactory, ISBMLog logger, IClientAPIService apiService)
        {
            _userFactory = userFactory;
            _logger = logger;
            _apiService = apiService;

            if(_userFactory != null)
            {
                _users = new List<IUser>();
            }
            else
            {
                _logger.LogError("User factory not found!");
            }

            if(_apiService != null)
            {
                _apiService.UserAuthenticated += OnUserAuthenticated;
            }
            else
            {
                _logger.LogError("User authenticated signal not injected!");
            }
        }

        #region Properties

        public IUser LocalUser
        {
            get
            {
                return _localUser;
            }
        }

        public List<IUser> Users
        {
            get
            {
                return _users;
            }
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            if(_apiService != null)
            {
                _apiService.UserAuthenticated -= OnUserAuthenticated;
            }

            if(_userFactory != null)
            {
                _userFactory.Clear();
            }

            if(_users != null && _users.Count > 0)
            {
                _users.Clear();
            }

            _users = null;
            _userFactory = null;
            _apiService = null;
        }

        /// <summary>
        /// Scans the list in order, skipping null entries, and returns the first user with a
        /// matching ID. Returns null when none matches or when the list is missing or empty.
        /// </summary>
        public IUser GetUser(int userID)
        {
            IUser user = null;

            if (_users != null && _users.Count > 0)
            {
                for (int i = 0; i < _users.Count; i++)
                {
                    var cache = _users[i];
                    if (cache == null)
                        continue;

                    if (cache.UserID == userID)
                    {
                        user = cache;
                        break;
                    }
                }
            }

            return user;
        }

        /// <summary>
        /// Does not check for existing IDs: creating ID 7 twice adds two entries, and GetUser(7)
        /// then returns the first. Returns null if the factory spawns nothing.
        /// </summary>
        public IUser CreateUser(int userID)
        {
            IUser newUser = null;

            if (_userFactory != null && _users != null)
            {
                newUser = _userFactory.Spawn();
                if (newUser != null)
                {
                    newUser.UserID = userID;
                    _users.Add(newUser);
                }
            }

            return newUser;
        }

        public void RemoveUsers()
        {

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each authentication spawns a new user and replaces the local user reference; the earlier
        /// user stays in the list.
        /// </summary>
        private void OnUserAuthenticated(int userID)
        {
            _localUser = CreateUser(userID);
        }

        #endregion
    }
}
