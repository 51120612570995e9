/*
 * Exposes the active social platform's local user as an IPlatformService. Authentication starts as
 * soon as the service is constructed, and only the outcome is logged.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using SBM.Logging;

namespace Source.Core.Platform 
{
    public sealed class SocialPlatformService : IPlatformService 
    {
        private ISBMLog _logger;

        /// <summary>
        /// This and UserID are read from Social.localUser on each access, so they reflect whichever
        /// platform is active at the time of the call.
        /// </summary>
        public bool IsAuthenticated => Social.localUser.authenticated;
        
        public string UserID => Social.localUser.id;

        public string PlatformType => "gp";

        public SocialPlatformService(ISBMLog logger) 
        {
            _logger = logger;
            SetupLocalAuthentication();
        }

        private void SetupLocalAuthentication() 
        {
            // When FakeSocial is active, FakeLocalUser.Authenticate is empty, so this callback
            // never runs and nothing is logged.
            Social.localUser.Authenticate((bool success) => 
            {
                if (success) 
                {
                    _logger.Log("Platform authentication successful");
                    string message = "Username: " + Social.localUser.userName 
                                    + "\nUser ID: " + Social.localUser.id
                                    + "\nIsUnderage: " + Social.localUser.underage;
                    _logger.Log(message);
                } 
                else {
                    _logger.Log("Platform authentication failed");
                }
            });
        }
    }
}
