/*
 * Shows a badge with the number of friends whose cached user data carries presence information. It
 * recounts whenever the cache reports a friend-list change or a user update. Initialize subscribes
 * to those events and counts once. Dispose unsubscribes and drops the cache reference, after which
 * Refresh does nothing.
 */
using System;
using Source.Core.Caches;
using System.Collections.Generic;
using SBM;
using SBM.DependencyInjection;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.OmniMenu
{
    public sealed class FriendAlertBadge : SBMBehaviour, IInitialize, IDisposable
    {
        [Inject] private RemoteCache RemoteCache { get; set; }

        [SerializeField] private GameObject _badge;
        [SerializeField] private TMP_Text _text;

        protected override void Awake()
        {
            base.Awake();
        }

        public void Initialize()
        {
            if (RemoteCache != null)
            {
                RemoteCache.FriendListChanged += OnFriendListChanged;
                RemoteCache.UserUpdated += OnFriendUpdated;
            }

            Refresh();
        }

        public void Dispose()
        {
            if (RemoteCache != null)
            {
                RemoteCache.FriendListChanged -= OnFriendListChanged;
                RemoteCache.UserUpdated -= OnFriendUpdated;
            }

            RemoteCache = null;
        }

        private void Refresh()
        {
            if (RemoteCache == null) { return; }

            List<int> friends = RemoteCache.GetFriends();
            int onlineCount = 0;

            // A friend counts as online when the cache holds their user data and its Presence is
            // set. For example, five friends with two such entries show the badge with 2, and zero
            // online hides the badge.
            for (int i = 0; i < friends.Count; ++i)
            {
                var data = RemoteCache.GetCachedUser(friends[i]);
                if (data != null && data.Presence != null)
                    onlineCount++;
            }

            _badge?.SetActive(onlineCount > 0);

            if (_text != null)
                _text.text = onlineCount.ToString();
        }

        private void OnFriendListChanged()
        {
            Refresh();
        }

        private void OnFriendUpdated(RemoteUserData friend)
        {
            Refresh();
        }
    }
}
