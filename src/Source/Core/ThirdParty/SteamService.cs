using Steamworks;
using SBM.Logging;
using SBM.Tickers;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.Platform;
using Source.Game.UI.Menus.Settings;
using System;
using UnityEngine;

namespace Source.Core.ThirdParty
{
    /// <summary>
    /// Owns the Steam API lifetime. Init runs in the constructor, callbacks run in Tick and
    /// shutdown happens in Dispose.
    /// </summary>
    public sealed class SteamService : IDisposable, ITickable
    {
        public const int AppID = 0;
        
        // A value that indicates whether Steam API was successfully loaded
        public static bool Initialized;
        
        private ISBMLog _logger;
        private IClientAPIService _clientService;
        private IPlatformService _platformService;
        private UserSettingsData _userSettingsData;
        
        public SteamService(
            ISBMLog logger, 
            IClientAPIService clientAPIService,
            IPlatformService platformService,
            UserSettingsData userSettingsData)
        {
            _logger = logger;
            _clientService = clientAPIService;
            _platformService = platformService;
            _userSettingsData = userSettingsData;
            
            // Holds whether Steam is running. Only then is RestartAppIfNecessary called and an
            // Init failure logged.
            var restarted = SteamAPI.IsSteamRunning();
            // Both checks only log, and construction carries on either way.
            if (!Packsize.Test())
            {
                _logger.LogError("Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
            }

            if (!DllCheck.Test())
            {
                _logger.LogError("DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
            }
            
            try
            {
                // Ensure that the "steam_appid.txt" file is in the same directory that the executable is in
                // or that the AppID is embed in the assembly. Otherwise, Steam will think that we are a
                // pirated copy. If someone then attempts to convert "steam_appid.txt" into a symlink to
                // bypass the piracy detection, we will call the .exe that is in this folder and also check
                // if it is a symlink.
                if (restarted)
                {
                    SteamAPI.RestartAppIfNecessary((AppId_t) AppID);
                }
            }
            catch (DllNotFoundException exception)
            {
                _logger.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n{0}", exception);
                // Quit does not end this constructor, so the code below still runs.
                Application.Quit();
            }
            
            // Inits Steam API environment and pipelines
            Initialized = SteamAPI.Init();
            // When Steam is not running, a failed Init is silent. Initialized stays false and
            // every Steam call in this class is skipped.
            if (!Initialized && restarted)
            {
                _logger.LogError(
                    "[Steamworks.NET] SteamAPI_Init() failed.");
            }
            
            // Friends are uploaded after each authentication through this handler.
            if (_clientService != null)
            {
                _clientService.UserAuthenticated += OnUserAuthenicated;
            }
            else
            {
                _logger.LogError("Unable to inject client service!");
            }
            
            if (_platformService == null)
            {
                _logger.LogError("Unable to inject platform services!");
            }

            if (_userSettingsData == null)
            {
                _logger.LogError("User settings data is not injected!");
            }
        }
        
        // Global access to basic user details
        public static bool Authenticated => Initialized ? SteamUser.BLoggedOn() : false;
        /// <summary>
        /// Before a successful Init these return false and CSteamID.Nil instead of calling Steam.
        /// </summary>
        public static CSteamID LocalUserID => Initialized ? SteamUser.GetSteamID() : CSteamID.Nil;

        /// <summary>
        /// Steam callbacks are only delivered from RunCallbacks, so this must be ticked regularly.
        /// </summary>
        public void Tick()
        {
            if (Initialized)
            {
                // Run Steam client callbacks
                SteamAPI.RunCallbacks();
            }
        }

        /// <summary>
        /// Shuts Steam down only after a successful Init, and any exception from the shutdown is
        /// swallowed. The handler is detached before the fields are nulled, so it cannot run
        /// against null references.
        /// </summary>
        public void Dispose()
        {
            if (Initialized)
            {
                // Shutdown steam API
                try
                {
                    SteamAPI.Shutdown();
                }
                catch (Exception e)
                {
                    /*
                     * This try-catch is a hack, bandaid, to resolve a Steam API bug causing the exception due to a race-condition with the Unity main thread:
                     * SteamAPI_Shutdown crashes in shutdown callback when deinitializing threads in IPC.run()
                     * https://github.com/Facepunch/Facepunch.Steamworks/issues/312 
                     */
                }
            }
            
            // Cleanup references
            _clientService.UserAuthenticated -= OnUserAuthenicated;
            _clientService = null;
            _platformService = null;
            _userSettingsData = null;
        }

        /// <summary>
        /// Uploads only when the friend count differs from the saved count. A different set of
        /// friends with the same count is not sent. For example, saved 12 and now 13 gives a 13-ID
        /// upload, then 13 is saved. The count is saved before the upload reports back, so after a
        /// failure the list is sent again only when the count next changes.
        /// </summary>
        private void AddFriends()
        {
            var friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagAll);
            if (friendCount != _userSettingsData.FriendListCount)
            {
                _userSettingsData.FriendListCount = friendCount;
                ulong[] friendIds = new ulong[friendCount];
                for (int i = 0; i < friendCount; i++)
                {
                    CSteamID steamId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagAll);
                    // The raw 64-bit ID is what gets sent to the client service.
                    friendIds[i] = steamId.m_SteamID;
                }
                
                _clientService.UploadFriends(friendIds, _platformService.PlatformType, OnUploadFriends);
                _userSettingsData.Save();
            }
        }

        /// <summary>
        /// Only failures are handled. They are logged together with the response.
        /// </summary>
        private void OnUploadFriends(RequestFriendResponse response)
        {
            if (!response.Success)
            {
                _logger.LogError("Upload friends error: {0}", response);
            }
        }
        
        /// <summary>
        /// Runs only after a successful Init, because AddFriends calls SteamFriends directly.
        /// </summary>
        private void OnUserAuthenicated(int userID)
        {
            if (Initialized)
            {
                AddFriends();
            }
        }
    }
}
