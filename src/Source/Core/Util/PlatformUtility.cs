using Source.Core.WebServices.Payloads.Authentication;
using UnityEngine;

namespace Source.Core.Util
{
    /// <summary>
    /// What the platform the game runs on means to the backend: how it authenticates, and the name of its
    /// asset bundle folder.
    /// </summary>
    public static class PlatformUtility
    {
        /// <summary>
        /// Phones and tablets authenticate as devices; everything else as computers.
        /// </summary>
        public static AuthenticationType GetAuthenticationPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.tvOS:
                    return AuthenticationType.Device;
                default:
                    return AuthenticationType.Computer;
            }
        }

        /// <summary>
        /// The folder of the platform's asset bundles on the CDN.
        /// </summary>
        public static string GetCurrentPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.tvOS:
                    return "tvOS";
                case RuntimePlatform.WebGLPlayer:
                    return "WebGL";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "OSX";
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                    return "Linux";
                default:
                    return "Windows";
            }
        }
    }
}
