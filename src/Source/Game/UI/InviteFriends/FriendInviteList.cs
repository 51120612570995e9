/*
 * Builds a scrollable list of friend invite rows from the remote cache, and either sends invites
 * from it or records them. Awake sets up the sort picker, Initialize hooks cache and signal
 * events, and Start runs the first Refresh. Refresh despawns the old rows, spawns one per cached
 * friend, reapplies invites already sent for the custom game, and sorts. Cache events either patch
 * one row's presence or rebuild the whole list. An invite press toggles the row in toggle mode, to
 * be collected by GetInvitedFriends, and otherwise sends an invite at once.
 */
using SBM;
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Core.Util;
using Source.Game.UI.Menus.CustomGames;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.InviteFriends
{
	public sealed class FriendInviteList : SBMBehaviour, IInitialize
	{
		public enum SortBy
		{
			Name,
			Level
		}

		[SerializeField]
		private Transform _scrollContents = null;
		[SerializeField]
		private TMP_Text _noFriendText = null;

		private RemoteCache _remoteCache = null;
		private IBadgeAtlas _badgeAtlas = null;
		private IRankAtlas _rankAtlas = null;
		private FriendInviteEntryFactory _friendEntryFactory = null;
		private IClientAPIService _apiService = null;
		private List<FriendInviteEntry> _friendEntries = null;
		/// <summary>
		/// The row whose immediate invite is waiting for a response; a newer press replaces it, so
		/// the response updates the row pressed last.
		/// </summary>
		private FriendInviteEntry _processingEntry = null;
		private SortBy _sortBy = SortBy.Name;
		[SerializeField]
		private bool _isInviteToggle = false;
		[SerializeField]
		private IteratingListView _sortByList = null;

		[Inject]
		private RemoteCache RemoteCache { set { _remoteCache = value; } }
		[Inject]
		private IBadgeAtlas BadgeAtlas { set { _badgeAtlas = value; } }
		[Inject]
		private IRankAtlas RankAtlas { set { _rankAtlas = value; } }
		[Inject]
		private FriendInviteEntryFactory FriendInviteEntryFactory { set { _friendEntryFactory = value; } }
		[Inject]
		private IClientAPIService APIService { set { _apiService = value; } }
		[Inject]
		private IZalbenexClientService ClientService { get; set; }
		[Inject]
		private FriendInvitedSignal FriendInvitedSignal { get; set; }
		[Inject]
		private CustomGameContext CustomGameContext { get; set; }
		[Inject]
		private ClanAtlas ClanAtlas { get; set; }
		[Inject]
		private CustomColors CustomColors { get; set; }

		protected override void Awake()
		{
			// Created in Awake because Clear, Refresh and GetInvitedFriends all iterate it.
			_friendEntries = new List<FriendInviteEntry>();

			if (_sortByList != null)
			{
				// The picker options are the enum names in declaration order, so a picked index
				// casts straight back to SortBy: 0 is Name and 1 is Level.
				_sortByList.Init(new List<string>(Enum.GetNames(typeof(SortBy))), OnSortByChanged);
			}
		}

		public new void Initialize()
		{
			if (_remoteCache != null)
			{
				_remoteCache.UserUpdated += OnFriendUpdated;
				_remoteCache.FriendListChanged += OnFriendListChanged;
			}

			var signal = FriendInvitedSignal;
			if (signal is null)
				return;

			signal.Register(OnFriendInvitedExternally);
		}

		private void Start()
		{
			// Builds the list once when the behaviour starts; later rebuilds come from friend-list
			// changes.
			Refresh();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_remoteCache != null)
			{
				_remoteCache.UserUpdated -= OnFriendUpdated;
				_remoteCache.FriendListChanged -= OnFriendListChanged;
			}

			var signal = FriendInvitedSignal;
			if (signal != null)
			{
				signal.UnRegister(OnFriendInvitedExternally);
			}

			// Rows are returned to the factory while it is still set, because it is nulled just
			// below.
			Clear();

			_remoteCache = null;
			_badgeAtlas = null;
			_rankAtlas = null;
			_friendEntryFactory = null;
			_apiService = null;
		}

		public List<int> GetInvitedFriends()
		{
			var friendsToInvite = new List<int>();

			// Only rows marked invited count. For example, rows for IDs 3, 7 and 8 with only 7
			// marked give [7].
			for (int i = 0; i < _friendEntries.Count; i++)
			{
				var entry = _friendEntries[i];

				if (!entry.Invited)
					continue;

				friendsToInvite.Add(entry.Profile.UserID);
			}

			return friendsToInvite;
		}

		private void Refresh()
		{
			// Every rebuild starts from an empty list, so rows are never duplicated across
			// refreshes.
			Clear();

			if (_remoteCache != null)
			{
				var friendIDs = _remoteCache.GetFriends();

				if (_noFriendText != null)
				{
					_noFriendText.gameObject.SetActive(friendIDs.Count == 0);
				}

				for (var i = 0; i < friendIDs.Count; i++)
				{
					var friendID = friendIDs[i];
					var state = _remoteCache.GetUserState(friendID);
					// A friend whose user state is below Cached gets no row, only an error log.
					if (state >= UserStorageState.Cached)
					{
						var entry = SpawnEntry();
						PopulateFriend(_remoteCache.GetCachedUser(friendID), entry);
					}
					else
					{
						LogError("Friend is in friend list but not in user data, this is an invalid state, id: " + friendID);
					}
				}
			}

			// When the custom-game invites have already gone out, those IDs are marked again on
			// the fresh rows so they do not show as uninvited.
			if (CustomGameContext != null &&
				CustomGameContext.Invited)
            {
				for (int i = 0; i < CustomGameContext.FriendsToInvite.Length; i++)
                {
					OnFriendInvitedExternally(CustomGameContext.FriendsToInvite[i]);
                }
            }

			// Sorting runs last so the re-marked rows are ordered along with the rest.
			SortFriends();
		}

		private void Clear()
		{
			for (var i = 0; i < _friendEntries.Count; i++)
			{
				_friendEntries[i].InvitePressed -= OnFriendInvitePressed;
				// The handler is removed before despawning so that a reused row does not call this
				// list twice.
				_friendEntryFactory.Despawn(_friendEntries[i]);
			}
			_friendEntries.Clear();
		}

		private FriendInviteEntry SpawnEntry()
		{
			var entry = _friendEntryFactory.Spawn();
			// Passing false keeps the row's local layout values instead of preserving its world
			// position when it is reparented.
			entry.Transform.SetParent(_scrollContents, false);

			entry.InvitePressed += OnFriendInvitePressed;

			_friendEntries.Add(entry);
			return entry;
		}

		private void PopulateFriend(RemoteUserData friend, FriendInviteEntry entry)
		{
			if(friend == null || entry == null)
            {
				LogError("Could not populate friend, null data");
				return;
            }

			var inSameGame = IsInSameGame(friend.Presence);

			// The clan lookup can return null, and the row then receives a null clan.
			var clanData = _remoteCache.GetClan(friend.Profile.ClanID);

			entry.gameObject.SetActive(true);
			entry.Populate(_badgeAtlas, ClanAtlas, _rankAtlas, CustomColors, friend.Profile, null == clanData ? null : clanData.Clan, friend.Presence, inSameGame);
		}

		private bool IsInSameGame(UserPresenceData presence)
		{
			// Needs a real room on this client's side: a local RoomID of 0 never matches, even
			// when the friend's RoomID is also 0.
			return presence != null && ClientService != null && ClientService.RoomID != 0 && ClientService.RoomID == presence.RoomID;
		}

		private void SortFriends()
		{
			// Sibling indices follow the sorted order, so the layout draws the rows in that order.
			_friendEntries.Sort(FriendComparer);
			for (var i = 0; i < _friendEntries.Count; i++)
			{
				_friendEntries[i].Transform.SetSiblingIndex(i);
			}
		}

		private void OnSortByChanged(int index)
		{
			_sortBy = (SortBy)index;

			SortFriends();
		}

		/// <summary>
		/// Rows with presence and a nonzero RoomID come first, then other rows with presence, then
		/// rows without presence. Ties are broken by alias in ascending order or by LevelID,
		/// highest first.
		/// </summary>
		private int FriendComparer(FriendInviteEntry a, FriendInviteEntry b)
		{
			var bIsOnline = b.Presence != null;
			var bInvisible = bIsOnline && b.Presence.RoomID != 0;
			var aIsOnline = a.Presence != null;
			var aInvisible = aIsOnline && a.Presence.RoomID != 0;

			if (aInvisible != bInvisible)
			{
				// If only a is in a room, this gives 0 - 1 = -1, which puts a first.
				return Convert.ToInt32(bInvisible) - Convert.ToInt32(aInvisible);
			}

			if (aIsOnline != bIsOnline)
			{
				return Convert.ToInt32(bIsOnline) - Convert.ToInt32(aIsOnline);
			}

			switch (_sortBy)
			{
				case SortBy.Name:
					{
						return string.Compare(a.Profile.Alias, b.Profile.Alias);
					}
				case SortBy.Level:
					{
						// For example, a at level 12 and b at level 7 gives -5, so a comes first.
						return b.Profile.LevelID - a.Profile.LevelID;
					}
			}

			LogError("Unsupported SortBy: " + _sortBy);
			return 0;
		}

		private void OnFriendUpdated(RemoteUserData friend)
		{
			for (var i = 0; i < _friendEntries.Count; i++)
			{
				// Only the first matching row is updated, and the list is re-sorted even when no
				// row matched.
				if (_friendEntries[i].Profile.UserID == friend.Profile.UserID)
				{
					var inSameGame = IsInSameGame(friend.Presence);
					_friendEntries[i].SetOnline(friend.Presence, inSameGame);
					break;
				}
			}

			SortFriends();
		}

		private void OnFriendInvitePressed(FriendInviteEntry entry)
		{
			if (entry == null)
			{
				return;
			}

			if(_isInviteToggle)
            {
				// Toggle mode only flips the row; nothing is sent until the owner reads
				// GetInvitedFriends.
				entry.SetInvited(!entry.Invited);
			}
			else
			{
				_processingEntry = entry;
				// Marked as invited before the request so the button disables at once; the
				// response can clear it again.
				_processingEntry.SetInvited(true);

				if (ClientService != null)
				{
					var roomID = ClientService.RoomID;
					_apiService.GameInvite(entry.Profile.UserID, roomID, OnFriendInvited);
				}
			}
		}

		private void OnFriendInvited(Response response)
		{
			if (_processingEntry != null)
			{
				// A failed request clears the mark, so the friend can be invited again.
				_processingEntry.SetInvited(response.Success);
			}

			if (!response.Success)
			{
				LogError(response.ToString());
			}
		}

		private void OnFriendInvitedExternally(int userID)
        {
            for (int i = 0; i < _friendEntries.Count; i++)
            {
				// The null-profile check skips rows that were spawned but never populated.
				if (_friendEntries[i].Profile != null && _friendEntries[i].Profile.UserID == userID)
				{
					_friendEntries[i].SetInvited(true);
					break;
				}
            }
        }

		private void OnFriendListChanged()
		{
			// Rebuilds only while this list is active and enabled.
			if (isActiveAndEnabled)
			{
				Refresh();
			}
		}
	}
}
