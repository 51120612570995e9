/*
 * Tests that drive the menu features against a local backend, through the caches and services the
 * container builds: clan search, creation, roster and leaving, push subscription, friend presence
 * and requests, the inbox, the leaderboard, store and gold purchases, challenge rewards, the
 * directives tray and another player's profile. Most tests start a session with StartAs and give
 * the backend's reply with Answer before each call. They then run frames until the callback has
 * fired and check the request's path and body and what the caches now hold. Backend pushes are
 * injected with Pusher.Fire, and the assertions that follow read the result at once. Bindings a
 * single test needs are added to the container before that test resolves them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SBM.Dispatching;
using SBM.DependencyInjection.Containers;
using SBM.WebServices.Data;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.Purchasing;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.ThirdParty;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Clan;
using Source.Core.WebServices.Responses.Friend;
using Source.Core.WebServices.Responses.User;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.Menus.Profile;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using Xunit;
using static Game.Tests.WebServiceTests;

namespace Game.Tests
{
    /// <summary>
    /// The menu features backed by the web API, through the caches and services as the project's container joins them,
    /// against a local backend.
    /// </summary>
    public class MenuJobTests : LocalBackendTests
    {
        /// <summary>
        /// All shared bindings are made before _container.Initialize; the properties below only
        /// resolve afterwards.
        /// </summary>
        public MenuJobTests()
        {
            // The bindings of ProjectInstaller that the menus' caches rest on, with the backend's address
            var buildSettings = new BuildSettings(null, null, Settings(_backend.URL), new FeatureSettings { Clan = true }, null, null);
            _container.Bind<BuildSettings>().AsSingle(buildSettings);
            // APISettings is the instance held inside buildSettings, not a second copy, so both
            // bindings carry the same backend address.
            _container.Bind<APISettings>().AsSingle(buildSettings.APISettings);
            _container.Bind<IStorageService>().AsSingle<StorageService>();
            _container.Bind<IDataService>().AsSingle<DataService>();
            _container.BindSelf<SaveUserSettingsSignal>();
            _container.BindSelf<UserSettingsData>();
            _container.BindSelf<Pathing>();
            _container.BindSelf<ServerTime>();
            _container.BindSelf<GameCache>();
            _container.BindSelf<CurrencyUpdatedSignal>();
            _container.BindSelf<RequestingGameSignal>();
            _container.BindSelf<RequestingGameFailedSignal>();
            // One AccountAccessPayload, wrapping a new ClientAuthenticationPayload, is shared by
            // everything that resolves it.
            _container.Bind<AccountAccessPayload>().AsSingle(new AccountAccessPayload(new ClientAuthenticationPayload()));
            _container.Bind<IAPIService>().AsSingle<APIService>();
            _container.Bind<IClientAPIService>().AsSingle<ClientAPIService>();
            _container.Bind<IPlayerCache>().AsSingle<PlayerCache>();
            _container.BindSelf<PusherEventReceivedSignal>();
            _container.BindSelf<ApplicationReloadSignal>();
            _container.BindSelf<RemoteCache>();

            // PurchasingServiceInstaller and the store's signals
            _container.Bind<IPurchasingService>().AsSingle<UnityPurchasingService>();
            _container.BindSelf<PurchaseSuccessSignal>();
            _container.BindSelf<PurchaseFailureSignal>();
            _container.BindSelf<PurchaseDeferredSignal>();
            // Initialize comes last, after every binding above.
            _container.Initialize();
        }

        /// <summary>
        /// Each use resolves again from the container. The tests subscribe to events through one
        /// access and fire pushes through another, so they rely on getting the instance the
        /// services themselves use.
        /// </summary>
        private IPlayerCache PlayerCache => _container.Resolve<IPlayerCache>();

        private PusherEventReceivedSignal Pusher => _container.Resolve<PusherEventReceivedSignal>();

        private RemoteCache RemoteCache => _container.Resolve<RemoteCache>();

        /// <summary>
        /// Clan search and creation: the found clans go into the clan cache, and creating a clan
        /// updates the player's profile and inventory from the one reply.
        /// </summary>
        [Fact]
        public void ClanSearchCachesTheClansFoundAndCreatingAClanMakesItThePlayersAndPaysForIt()
        {
            // The session's player is user 42 with 1000 gold.
            StartAs("{\"user_id\":42,\"alias\":\"Ace\",\"gold\":1000}");

            Answer("{\"success\":true,\"data\":{\"clans\":[{\"clan_id\":7,\"name\":\"Wolves\",\"owner_id\":9,\"member_amount\":5}]}}");
            SearchClanResponse found = null;
            // The search text goes out as data.name. The clan in the reply is then readable
            // through GetClan(7) with no further request.
            RemoteCache.SearchClan("Wol", r => found = r);
            // The callback runs after a frame, so frames are pumped until it has set the local.
            RunFramesUntil(() => found != null);

            Assert.Equal("/clan/search", LastRequest().Path);
            Assert.Equal("Wol", (string)LastBody()["data"]["name"]);
            Assert.Equal("Wolves", RemoteCache.GetClan(7).Clan.Name);

            // In the create reply the clan is nested twice (clan.clan holds the clan, clan.members
            // the roster), and the inventory array sits beside data, not inside it.
            Answer("{\"success\":true,\"data\":{\"clan\":{\"clan\":{\"clan_id\":8,\"name\":\"Hawks\",\"tag\":\"HWK\",\"owner_id\":42,\"member_amount\":1},"
                   + "\"members\":[{\"user_id\":42,\"alias\":\"Ace\",\"clan_id\":8}]}},\"inventory\":[{\"path\":\"profile.gold\",\"amount\":500}]}");
            CreateClanResponse created = null;
            RemoteCache.CreateClan(new ClanData { Name = "Hawks", tag = "HWK", ClanType = ClanType.Open }, r => created = r);
            RunFramesUntil(() => created != null);

            Assert.Equal("/clan/create", LastRequest().Path);
            Assert.Equal("Hawks", (string)LastBody()["data"]["name"]);
            Assert.Equal("HWK", (string)LastBody()["data"]["tag"]);
            // Creating the clan writes clan 8 into the player's own profile. Gold ends at 500, the
            // amount the inventory entry carries.
            Assert.Equal(8, PlayerCache.UserData.Profile.ClanID);
            Assert.Equal(500, PlayerCache.UserData.Profile.Gold);
            Assert.Contains(UserID, RemoteCache.GetClan(8).Members);
        }

        /// <summary>
        /// Roster test: the first load goes through the backend, and later kicks and joins arrive
        /// only as pushes.
        /// </summary>
        [Fact]
        public void ClanRosterLoadsTheMembersAndFollowsKicksAndJoinsPushedByTheBackend()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\",\"clan_id\":8}");
            int removed = 0;
            RemoteUserData added = null;
            // Handlers are attached before any traffic so the kick and the join further down are
            // both caught.
            RemoteCache.ClanMemberRemoved += userID => removed = userID;
            RemoteCache.ClanMemberAdded += user => added = user;

            // The roster screen asks for its clan with members
            Answer("{\"success\":true,\"data\":{\"clan\":{\"clan_id\":8,\"name\":\"Hawks\",\"owner_id\":42,\"member_amount\":2},"
                   + "\"members\":[{\"user_id\":42,\"alias\":\"Ace\",\"clan_id\":8},{\"user_id\":43,\"alias\":\"Bo\",\"clan_id\":8}]}}");
            RemoteClanData roster = null;
            // The clan is requested by id 8 and comes back as /clan/8/data. Its members are held
            // as user ids, and their profiles go into the user cache.
            RemoteCache.RequestFullClanWithMembers(8, clan => roster = clan);
            RunFramesUntil(() => roster != null);

            Assert.Equal("/clan/8/data", LastRequest().Path);
            // Members are sorted before comparing because the test does not depend on their stored
            // order.
            Assert.Equal(new[] { 42, 43 }, roster.Members.OrderBy(id => id));
            Assert.Equal("Bo", RemoteCache.GetCachedUser(43).Profile.Alias);

            // The owner kicks Bo; the backend confirms and pushes the kick
            Answer("{\"success\":true}");
            Response kicked = null;
            // The kick request is answered here, but the assertions on the roster come only after
            // the MemberKicked push that follows.
            API.RemoveClanMember(43, r => kicked = r);
            RunFramesUntil(() => kicked != null);
            Assert.Equal("/clan/members/43/remove", LastRequest().Path);

            // MemberKicked carries a FriendRemovedData with the kicked user's id 43.
            // ClanMemberRemoved is raised with that id.
            Pusher.Fire(InviteType.MemberKicked, new FriendRemovedData { UserID = 43 });
            Assert.Equal(43, removed);
            // roster is the object the earlier callback received, and it changes after the push,
            // so the cache handed out its own live clan object. The member count goes from 2 to 1
            // and Bo's cached clan id becomes 0.
            Assert.DoesNotContain(43, roster.Members);
            Assert.Equal(1, roster.Clan.MemberAmount);
            Assert.Equal(0, RemoteCache.GetCachedUser(43).Profile.ClanID);

            // Cy joins: the roster gets a new member
            Pusher.Fire(InviteType.MemberJoined, new InboxData
            {
                ID = "join-1", Type = InviteType.MemberJoined, Clan = roster.Clan,
                Profile = new ProfileData { UserID = 44, Alias = "Cy", ClanID = 8 }
            });
            Assert.Equal("Cy", added.Profile.Alias);
            Assert.Contains(44, roster.Members);
            Assert.Equal(2, roster.Clan.MemberAmount);
        }

        /// <summary>
        /// Push service test: the client's socket id reaches /user/pusher-auth, and the returned
        /// signature is used in the channel subscription.
        /// </summary>
        [Fact]
        public void ThePushServiceSubscribesToThePlayersChannelWithTheBackendsSignatureAndItsEventsReachTheCache()
        {
            // The push server: the socket's id, the subscription, then a friend request on the player's channel
            JObject subscription = null;
            // Scripted push server: it ignores the client's first message, sends a connected event
            // with socket id s-1, keeps the next message as the subscription, then pushes a friend
            // request on private-user-42.
            _backend.Socket = context => Task.Run(async () =>
            {
                WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
                await Receive(socket);
                await Send(socket, "{\"event\":\"connected\",\"data\":{\"socket_id\":\"s-1\"}}");
                subscription = JObject.Parse(await Receive(socket));
                await Send(socket, "{\"event\":\"friend-request-received\",\"channel\":\"private-user-42\","
                                   + "\"data\":{\"id\":\"r-1\",\"type\":\"friend-request-received\",\"user\":{\"user_id\":51,\"alias\":\"Eve\"}}}");
            });
            // PusherService is bound after Initialize and resolved only to create it. The test
            // calls nothing on it directly.
            _container.BindSelf<PusherService>();
            _container.Resolve<PusherService>();
            InboxData received = null;
            RemoteCache.InboxMessageAdded += data => received = data;

            // The third argument names the channel the server pushes on and the one the
            // subscription must ask for.
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}", "", "private-user-42");
            // This reply answers the auth request, and its sig-1 has to appear in the
            // subscription.
            Answer("{\"success\":true,\"data\":{\"auth\":\"sig-1\"}}");
            var dispatcher = _container.Resolve<CallbackDispatcher>();
            // Each frame also calls dispatcher.Update, so callbacks queued on the
            // CallbackDispatcher are run. The wait ends only when the pushed friend request
            // reaches InboxMessageAdded.
            RunFramesUntil(() =>
            {
                dispatcher.Update();
                return received != null;
            });

            // The auth body pairs the socket id from the connected event with the channel name,
            // and the subscription echoes the same channel with the backend's signature.
            Assert.Equal("/user/pusher-auth", LastRequest().Path);
            Assert.Equal("s-1", (string)LastBody()["data"]["socket_id"]);
            Assert.Equal("private-user-42", (string)LastBody()["data"]["channel_name"]);
            Assert.Equal("private-user-42", (string)subscription["data"]["channel"]);
            Assert.Equal("sig-1", (string)subscription["data"]["auth"]);
            Assert.Equal("Eve", received.Profile.Alias);
        }

        /// <summary>
        /// Presence test: a friend's presence follows FriendOffline and FriendOnline pushes.
        /// </summary>
        [Fact]
        public void AFriendsPresenceFollowsTheirOnlineAndOfflineEvents()
        {
            // The second argument is written as the rest of a JSON object, hence its leading
            // comma. Here it gives friend 50 a presence entry with no room.
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}", ",\"friends\":[{\"user_id\":50,\"alias\":\"Dee\"}],\"friend_presence\":[{\"user_id\":50}]");
            var updated = new List<int>();
            RemoteCache.UserUpdated += user => updated.Add(user.Profile.UserID);

            // FriendOffline clears the cached presence to null. FriendOnline sets a new one with
            // room 3.
            Pusher.Fire(InviteType.FriendOffline, new UserPresenceUpdate { Presence = new UserPresenceData { UserID = 50 } });
            Assert.Null(RemoteCache.GetCachedUser(50).Presence);

            Pusher.Fire(InviteType.FriendOnline, new UserPresenceUpdate { Presence = new UserPresenceData { UserID = 50, RoomID = 3 } });
            Assert.Equal(3, RemoteCache.GetCachedUser(50).Presence.RoomID);
            // Each of the two pushes raises UserUpdated once for user 50.
            Assert.Equal(new[] { 50, 50 }, updated);
        }

        [Fact]
        public void AMemberWhoLeavesHasNoClanOnceTheBackendPushesTheirLeaving()
        {
            // User 43 owns the clan, so the player is a plain member who can leave it.
            StartAs("{\"user_id\":42,\"alias\":\"Ace\",\"clan_id\":8}", ",\"clan\":{\"clan\":{\"clan_id\":8,\"name\":\"Hawks\",\"owner_id\":43},"
                    + "\"members\":[{\"user_id\":42,\"alias\":\"Ace\",\"clan_id\":8},{\"user_id\":43,\"alias\":\"Bo\",\"clan_id\":8}]}");
            bool left = false;
            RemoteCache.ClanLeft += () => left = true;

            Answer("{\"success\":true}");
            Response answered = null;
            // The leave request is answered first. The player's clan state is checked only after
            // the MemberLeft push below.
            RemoteCache.LeaveClan(r => answered = r);
            RunFramesUntil(() => answered != null);
            Assert.Equal("/clan/leave", LastRequest().Path);

            // The player's own clan follows the backend's member-left event for the player (the Clan screen then offers the ways in)
            Pusher.Fire(InviteType.MemberLeft, new FriendRemovedData { UserID = UserID });
            Assert.True(left);
            Assert.Equal(0, PlayerCache.UserData.Profile.ClanID);
            Assert.DoesNotContain(UserID, RemoteCache.GetClan(8).Members);
        }

        [Fact]
        public void AddingAFriendFoundBySearchWaitsForTheRequestToBeAcceptedBeforeListingThem()
        {
            // Friend 50 starts online in room 3.
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}", ",\"friends\":[{\"user_id\":50,\"alias\":\"Dee\"}],\"friend_presence\":[{\"user_id\":50,\"room_id\":3}]");
            Assert.Equal(new List<int> { 50 }, RemoteCache.GetFriends());
            Assert.Equal(3, RemoteCache.GetCachedUser(50).Presence.RoomID);
            int friendListChanges = 0;
            RemoteCache.FriendListChanged += () => friendListChanges++;

            Answer("{\"success\":true,\"data\":{\"user\":{\"user_id\":51,\"alias\":\"Eve\"}}}");
            SearchUserResponse found = null;
            // The search sends the text as data.alias, and the match comes back under data.user.
            API.SearchUser("Eve", r => found = r);
            RunFramesUntil(() => found != null);
            Assert.Equal("/user/search", LastRequest().Path);
            Assert.Equal("Eve", (string)LastBody()["data"]["alias"]);
            Assert.Equal(51, found.Data.User.UserID);

            Answer("{\"success\":true,\"data\":{\"friend_id\":51}}");
            RequestFriendResponse requested = null;
            // The friend's id is part of the path. The body carries the session's user id under
            // auth.user_id.
            API.AddFriend(51, r => requested = r);
            RunFramesUntil(() => requested != null);
            Assert.Equal("/friend/51/add", LastRequest().Path);
            Assert.Equal(42, (int)LastBody()["auth"]["user_id"]);

            // The backend tells of the sent request (the add button stays off), then of its acceptance
            Eve(InviteType.FriendRequestSent, "sent-1");
            Assert.NotNull(RemoteCache.GetMessageFromUserOfType(51, InviteType.FriendRequestSent));
            Assert.False(RemoteCache.IsFriend(51));
            Assert.Empty(RemoteCache.GetInbox());

            // Acceptance makes 51 a friend, raises FriendListChanged once and drops the
            // sent-request message. The acceptance itself becomes the single visible inbox entry.
            Eve(InviteType.FriendRequestAccepted, "accepted-1");
            Assert.True(RemoteCache.IsFriend(51));
            Assert.Equal(1, friendListChanges);
            Assert.Null(RemoteCache.GetMessageFromUserOfType(51, InviteType.FriendRequestSent));
            Assert.Equal("accepted-1", Assert.Single(RemoteCache.GetInbox()).ID);
        }

        /// <summary>
        /// Inbox test: which messages are shown, and how answering them or reading them removes
        /// them.
        /// </summary>
        [Fact]
        public void InboxShowsRequestsAndInvitesAndDropsThemOnceAnsweredOrStale()
        {
            // Four messages: a friend request from 60, a clan invite for clan 9, a request the
            // player sent to 62, and a game invite from 63 for room 5. User 63 has no presence in
            // the session.
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}", ",\"inbox\":["
                    + "{\"id\":\"r-1\",\"type\":\"friend-request-received\",\"user\":{\"user_id\":60,\"alias\":\"Fay\"}},"
                    + "{\"id\":\"c-1\",\"type\":\"clan-invite-received\",\"user\":{\"user_id\":61},\"clan\":{\"clan_id\":9,\"name\":\"Owls\"}},"
                    + "{\"id\":\"s-1\",\"type\":\"friend-request-sent\",\"user\":{\"user_id\":62}},"
                    + "{\"id\":\"g-1\",\"type\":\"game-invite-received\",\"user\":{\"user_id\":63},\"presence\":{\"user_id\":63,\"room_id\":5}}]");

            // Sent requests are kept but not shown; a game invite from someone not online is stale
            Assert.Equal(new[] { "r-1", "c-1" }, RemoteCache.GetInbox().Select(message => message.ID));
            var removed = new List<string>();
            RemoteCache.InboxMessageRemoved += removed.Add;

            // The player accepts Fay's request; the inbox changes only once the push below
            // arrives.
            Answer("{\"success\":true,\"data\":{\"friend_id\":60}}");
            RequestFriendResponse accepted = null;
            API.AcceptFriend(60, r => accepted = r);
            RunFramesUntil(() => accepted != null);
            Assert.Equal("/friend/60/request/accept", LastRequest().Path);

            // The FriendRequestAccepted push from 60 makes Fay a friend. InboxMessageRemoved is
            // raised first for the answered request r-1, then for the acceptance a-1 itself. In
            // the sent-request flow above, the acceptance instead stays in the inbox.
            Pusher.Fire(InviteType.FriendRequestAccepted, new InboxData
            {
                ID = "a-1", Type = InviteType.FriendRequestAccepted, Profile = new ProfileData { UserID = 60, Alias = "Fay" }
            });
            Assert.True(RemoteCache.IsFriend(60));
            Assert.Equal(new[] { "r-1", "a-1" }, removed);

            Answer("{\"success\":true}");
            Response denied = null;
            // The deny request goes to /clan/9/deny-invite. The test then marks the invite read
            // itself, looked up by clan and type, which empties the inbox and makes that lookup
            // return null.
            API.DenyClanInvite(9, r => denied = r);
            RunFramesUntil(() => denied != null);
            Assert.Equal("/clan/9/deny-invite", LastRequest().Path);

            RemoteCache.MarkAsRead(RemoteCache.GetMessageFromClanOfType(9, InviteType.ClanInviteReceived));
            Assert.Empty(RemoteCache.GetInbox());
            Assert.Null(RemoteCache.GetMessageFromClanOfType(9, InviteType.ClanInviteReceived));
        }

        [Fact]
        public void LeaderboardRanksPlayersClansAndFriendsAndIsFetchedAgainOnlyAfterTenMinutes()
        {
            // Friend Dee has 300 valor and the player 200.
            StartAs("{\"user_id\":42,\"alias\":\"Ace\",\"valor\":200}", ",\"friends\":[{\"user_id\":50,\"alias\":\"Dee\",\"valor\":300}]");
            _container.Bind<ILeaderboardContext>().AsSingle<LeaderboardContext>();
            var leaderboard = _container.Resolve<ILeaderboardContext>();
            LeaderboardContextData shown = null;
            int updates = 0;
            leaderboard.RegisterForLeaderboardUpdates(data => { shown = data; updates++; });

            // Users and clans arrive out of rank order, and the board lists them by rank: Hal (1)
            // before Gus (2), Wolves (1) before Owls (2).
            Answer("{\"success\":true,\"data\":{\"season\":{\"id\":3,\"name\":\"Spring\",\"end_date\":" + (Now + 86400) + "},"
                   + "\"users\":[{\"rank\":2,\"user_id\":71,\"alias\":\"Gus\",\"valor\":900},{\"rank\":1,\"user_id\":70,\"alias\":\"Hal\",\"valor\":950}],"
                   + "\"clans\":[{\"rank\":2,\"clan_id\":9,\"name\":\"Owls\"},{\"rank\":1,\"clan_id\":7,\"name\":\"Wolves\",\"member_amount\":12}]}}");
            leaderboard.UpdateLeaderboard();
            RunFramesUntil(() => updates == 1);

            Assert.Equal("/leaderboard/current-season", LastRequest().Path);
            Assert.Equal("Spring", shown.SeasonData.Name);
            Assert.Equal(new[] { "Hal", "Gus" }, shown.Users.Select(user => user.Alias));
            Assert.Equal(new[] { "Wolves", "Owls" }, shown.Clans.Select(clan => clan.Name));
            Assert.Equal(12, shown.Clans[0].MemberAmount);
            // The friends board holds the friend and the player, ordered by valor: Dee 300, then
            // Ace 200.
            Assert.Equal(new[] { "Dee", "Ace" }, shown.Friends.Select(user => user.Alias));

            // Opened again soon after: the same board, without asking the backend
            int requests = _backend.Requests.Count;
            leaderboard.UpdateLeaderboard();
            Assert.Equal(2, updates);
            Assert.Same(shown, leaderboard.CachedLeaderboardData);
            Assert.Equal(requests, _backend.Requests.Count);
        }

        /// <summary>
        /// Store test: a real-money purchase fails locally, while a gold purchase goes through the
        /// backend.
        /// </summary>
        [Fact]
        public void StorePurchasesAreNotGrantedWhenNoStoreTakesThePaymentAndGoldPurchasesPostTheBundle()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\",\"gold\":700}");
            var failures = new List<PurchaseFailState>();
            StoreBundleData granted = null;
            _container.Resolve<PurchaseFailureSignal>().Register(failures.Add);
            _container.Resolve<PurchaseSuccessSignal>().Register(bundle => granted = bundle);
            int requests = _backend.Requests.Count;

            // "Sack of Gold" costs real money: no app store on this machine takes it
            _container.Resolve<IPurchasingService>().Purchase(1);
            Host.RunFrame(0.02f);

            // The single failure is PurchasingServiceNotInitialized. Nothing is granted, no
            // request is made and the gold stays at 700.
            Assert.Equal(new[] { PurchaseFailState.PurchasingServiceNotInitialized }, failures);
            Assert.Null(granted);
            Assert.Equal(requests, _backend.Requests.Count);
            Assert.Equal(700, PlayerCache.UserData.Profile.Gold);

            // "Scattergun Mk III" costs gold: the backend is asked
            Answer("{\"success\":true,\"data\":{\"bundle_id\":2,\"currency\":" + (int)StoreBundleItemType.Gold + ",\"currency_amount_left\":200}}");
            PurchaseWithGameCurrencyResponse bought = null;
            API.PurchaseWithGameCurrency(StoreBundleItemType.Gold, 2, r => bought = r);
            RunFramesUntil(() => bought != null);

            Assert.Equal("/user/purchase/with-game-currency", LastRequest().Path);
            Assert.Equal(2, (int)LastBody()["data"]["bundle_id"]);
            Assert.Equal((int)StoreBundleItemType.Gold, (int)LastBody()["data"]["currency"]);
            Assert.Equal(200, bought.Data.CurrencyAmountLeft);
        }

        /// <summary>
        /// Challenge test: collecting a level applies the inventory updates from the reply.
        /// </summary>
        [Fact]
        public void CollectingAChallengeLevelAppliesTheRewardAndTheLevelTheBackendSends()
        {
            // Challenge 5 is on level 2 with level 1 collected. No challenge 6 exists yet.
            StartAs("{\"user_id\":42,\"alias\":\"Ace\",\"gold\":100}",
                    ",\"challenges\":[{\"id\":5,\"progress_amount\":30,\"current_level\":2,\"last_level_collected\":1}]");
            int currencyUpdates = 0;
            _container.Resolve<CurrencyUpdatedSignal>().Register(() => currencyUpdates++);

            // Each entry's path names an item by id in parentheses, then a field. challenges(6)
            // has no match, so it adds challenge 6 with progress 1. profile.gold replaces the
            // value: 100 becomes 350, not 450.
            Answer("{\"success\":true,\"data\":[{\"path\":\"challenges(5).last_level_collected\",\"amount\":2},"
                   + "{\"path\":\"challenges(6).progress_amount\",\"amount\":1},{\"path\":\"profile.gold\",\"amount\":350}]}");
            CollectChallengeResponse collected = null;
            API.CollectChallenge(5, r => collected = r);
            RunFramesUntil(() => collected != null);
            Assert.Equal("/user/challenge/collect", LastRequest().Path);
            Assert.Equal(5, (int)LastBody()["data"]["challenge_id"]);

            // What ChallengesView does with a successful answer
            PlayerCache.ProcessInventoryUpdates(collected.InventoryUpdates);

            UserChallengeData[] challenges = PlayerCache.UserData.Challenges;
            Assert.Equal(2, challenges.Single(challenge => challenge.ID == 5).LastLevelCollected);
            Assert.Equal(1, challenges.Single(challenge => challenge.ID == 6).ProgressAmount);
            Assert.Equal(350, PlayerCache.UserData.Profile.Gold);
            // One gold entry among the three updates gives one CurrencyUpdatedSignal.
            Assert.Equal(1, currencyUpdates);
        }

        [Fact]
        public void DirectivesTrayOffersCompleteDirectivesAndTheSkipOnlyOnceItsTimeHasCome()
        {
            // The next directive skip is due 3600 after Now. Directive 7 is complete, directive 8
            // is not.
            StartAs("{\"user_id\":42,\"alias\":\"Ace\",\"date_next_directive_skip\":" + (Now + 3600) + "}", ",\"directives\":["
                    + "{\"id\":7,\"difficulty\":1,\"completed\":true,\"is_active\":true},{\"id\":8,\"difficulty\":2,\"is_active\":true}]");
            _container.Bind<IDirectivesTrayViewModel>().AsSingle<DirectivesTrayViewModel>();
            var tray = _container.Resolve<IDirectivesTrayViewModel>();
            // A container tick runs before the tray's state is read, and another after the collect
            // further down.
            _container.Tick();

            Assert.True(tray.IsActionable);
            Assert.False(tray.CanSkipDirective);
            // The range allows for time that has passed since the session began: at most 10 below
            // the 3600 that was set.
            Assert.InRange(tray.TimeUntilNextSkip, 3590, 3600);

            // Marking directive 7 collected leaves only the incomplete directive 8, so after a
            // tick the tray has nothing to act on.
            Answer("{\"success\":true,\"data\":[{\"path\":\"directives(7).is_collected\",\"amount\":true}]}");
            DirectiveResponse collected = null;
            tray.CollectDirective(7, r => collected = r);
            RunFramesUntil(() => collected != null);
            Assert.Equal("/user/directive/collect", LastRequest().Path);
            Assert.Equal(7, (int)LastBody()["data"]["directive_id"]);
            _container.Tick();
            Assert.False(tray.IsActionable);

            // A refresh retires the assigned directives; the backend sends the new ones
            Answer("{\"success\":true,\"data\":[{\"path\":\"directives(9).is_active\",\"amount\":true},{\"path\":\"directives(9).difficulty\",\"amount\":2}]}");
            DirectiveResponse refreshed = null;
            tray.RefreshDirectives(r => refreshed = r);
            RunFramesUntil(() => refreshed != null);
            Assert.Equal("/user/directive/refresh", LastRequest().Path);
            Assert.Equal(9, tray.GetAssignedDirective(2).ID);
            Assert.Null(tray.GetAssignedDirective(1));
        }

        /// <summary>
        /// A user with no directives at all: the tray finds nothing, and the first refresh fills
        /// it.
        /// </summary>
        [Fact]
        public void DirectivesTrayOfAUserWithNoDirectivesYetTakesTheFirstOnesARefreshSends()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}");
            _container.Bind<IDirectivesTrayViewModel>().AsSingle<DirectivesTrayViewModel>();
            var tray = _container.Resolve<IDirectivesTrayViewModel>();
            // Before any refresh, a difficulty with no directive gives null, not an error.
            Assert.Null(tray.GetAssignedDirective(1));

            // The same reply as in the test above builds directive 9 from an empty list.
            Answer("{\"success\":true,\"data\":[{\"path\":\"directives(9).is_active\",\"amount\":true},{\"path\":\"directives(9).difficulty\",\"amount\":2}]}");
            DirectiveResponse refreshed = null;
            tray.RefreshDirectives(r => refreshed = r);
            RunFramesUntil(() => refreshed != null);
            Assert.Equal(9, tray.GetAssignedDirective(2).ID);
        }

        /// <summary>
        /// Profile test: the full profile is loaded, and accepting the friend request is checked
        /// for a refusal, a success and the case with no request.
        /// </summary>
        [Fact]
        public void ProfileOfAPlayerAskingToBeFriendsLoadsTheFullProfileAndAnswersTheRequest()
        {
            StartAs("{\"user_id\":42,\"alias\":\"Ace\"}",
                    ",\"inbox\":[{\"id\":\"r-1\",\"type\":\"friend-request-received\",\"user\":{\"user_id\":60,\"alias\":\"Fay\"}}]");
            _container.Bind<IProfileViewModel>().AsSingle<ProfileViewModel>();
            var profile = _container.Resolve<IProfileViewModel>();

            // User 60 is not the session's player, and the inbox holds a friend request from 60,
            // so the profile shows that request.
            profile.SetBasicProfile(60);
            Assert.False(profile.IsSelf);
            Assert.True(profile.IsRequestingToBeFriend);

            // RequestFullUser asks for /user/60/data, and the profile's valor and kill count come
            // from that reply.
            Answer("{\"success\":true,\"data\":{\"profile\":{\"user_id\":60,\"alias\":\"Fay\",\"valor\":640,\"total_kills\":30}}}");
            RemoteUserData full = null;
            profile.RequestFullUser(user => full = user);
            RunFramesUntil(() => full != null);
            Assert.Equal("/user/60/data", LastRequest().Path);
            Assert.Equal(640, profile.Valor);
            Assert.Equal(30, profile.TotalKills);

            // A refusal reaches the view (which shows it) and the request stays
            var answers = new List<Response>();
            // The backend answers with HTTP 200 but success false. The error's message reaches the
            // callback, and the pending request is still shown.
            _backend.Answer(200, "{\"success\":false,\"error\":{\"code\":12,\"message\":\"Friend list full\"}}");
            profile.AcceptFriend(answers.Add);
            RunFramesUntil(() => answers.Count == 1);
            Assert.Equal("Friend list full", answers[0].Error.Message);
            Assert.True(profile.IsRequestingToBeFriend);

            // The retry succeeds and the request is no longer shown.
            Answer("{\"success\":true,\"data\":{\"friend_id\":60}}");
            profile.AcceptFriend(answers.Add);
            RunFramesUntil(() => answers.Count == 2);
            Assert.Equal("/friend/60/request/accept", LastRequest().Path);
            Assert.True(answers[1].Success);
            Assert.False(profile.IsRequestingToBeFriend);

            // Without a request there is nothing to accept: the backend is not asked
            int requests = _backend.Requests.Count;
            // With no pending request, the callback gets an unsuccessful response after one frame
            // and no request is sent to the backend.
            profile.AcceptFriend(answers.Add);
            Host.RunFrame(0.02f);
            Assert.False(answers[2].Success);
            Assert.Equal(3, answers.Count);
            Assert.Equal(requests, _backend.Requests.Count);
        }

        /// <summary>
        /// Pushes a message of the given type and id from user 51, Eve, so the friend-flow test can
        /// send each step with one call.
        /// </summary>
        private void Eve(string type, string inboxID)
        {
            Pusher.Fire(type, new InboxData { ID = inboxID, Type = type, Profile = new ProfileData { UserID = 51, Alias = "Eve" } });
        }

        /// <summary>
        /// Reads one message with a single receive into a 4096-byte buffer and decodes only the
        /// result.Count bytes actually received as UTF-8.
        /// </summary>
        internal static async Task<string> Receive(WebSocket socket)
        {
            var buffer = new byte[4096];
            WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
            return Encoding.UTF8.GetString(buffer, 0, result.Count);
        }

        /// <summary>
        /// Sends the text as one complete UTF-8 text message, with no cancellation.
        /// </summary>
        internal static Task Send(WebSocket socket, string text)
        {
            return socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }
}
