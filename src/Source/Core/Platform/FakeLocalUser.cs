/*
 * Stands in for a platform user. The authenticated flag and the ID come from the constructor, and
 * every other property returns a fixed value, with no friends and no image. All three methods are
 * empty, so any callback passed to them is never invoked.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Source.Core.Platform 
{
    public sealed class FakeLocalUser : ILocalUser 
    {
        public IUserProfile[] friends => null;
        public bool authenticated { get; private set; }
        public bool underage => false;
        public string userName => "superbitman";
        public string id { get; private set; }
        public bool isFriend => false;
        public UserState state => UserState.Online;
        public Texture2D image => null;

        public FakeLocalUser(bool authenticate, string userID) 
        {
            authenticated = authenticate;
            id = userID;
        }

        public void Authenticate(Action<bool> callback) { }
        public void Authenticate(Action<bool, string> callback) { }
        public void LoadFriends(Action<bool> callback) { }
    }
}
