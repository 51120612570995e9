// Stand-in for Unity's UnityEngine.Social: the device's social platform. No platform account exists on
// this machine, so the local user is not signed in and signing in fails, unless a platform is made the active one.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly ILocalUser _localUser = new SignedOutUser();

        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser => Active != null ? Active.localUser : _localUser;

        private sealed class SignedOutUser : ILocalUser
        {
            public string userName => string.Empty;
            public string id => string.Empty;
            public bool isFriend => false;
            public UserState state => UserState.Offline;
            public Texture2D image => null;
            public IUserProfile[] friends => new IUserProfile[0];
            public bool authenticated => false;
            public bool underage => false;

            public void Authenticate(Action<bool> callback)
            {
                callback?.Invoke(false);
            }

            public void Authenticate(Action<bool, string> callback)
            {
                callback?.Invoke(false, "No social platform account on this machine.");
            }

            public void LoadFriends(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }
    }
}
