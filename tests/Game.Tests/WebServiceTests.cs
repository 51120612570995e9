/*
 * Tests the web service client against a local HTTP backend that runs on its own thread. The tests
 * check each request's path, method and JSON body, and check that canned answers arrive in the
 * handlers as typed responses. ClientAPIService calls are driven by Host.RunFrame frames, while
 * APIService calls are driven by updating their CallbackDispatcher; both loops stop at a 20-second
 * deadline. Backend records every request under one lock and replies with the answer set for that
 * path, or else the answer set last, optionally after a delay. UnusedURL finds a free loopback
 * port, used both to start the backend and as a URL nothing listens on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using SBM.DependencyInjection;
using SBM.Dispatching;
using SBM.Logging;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses;
using Source.Core.WebServices.Responses.Game;
using Source.Core.WebServices.Responses.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WebServiceTests
    {
        /// <summary>
        /// GameVersion goes into Settings and is checked coming back as game_version in the request
        /// bodies.
        /// </summary>
        private const int GameVersion = 7;

        [Fact]
        public void AccessAndPerkRequestsPostTheirEndpointAndJsonAndTheTypedAnswersReachTheHandlers()
        {
            using (var backend = new Backend())
            {
                var playerCache = new TokenPlayerCache();
                var serverTime = new ServerTime();
                // The client gets its own APIService from NewClient; the coroutine runner lives on
                // a new GameObject.
                var client = NewClient(backend.URL, playerCache, serverTime, new GameObject("coroutines").AddComponent<CoroutineRunner>());

                // The answer is set before the request, so the backend's next reply carries it.
                backend.Answer(200, "{\"success\":true,\"data\":{\"auth\":{\"user_id\":42,\"user_token\":\"tok-42\"},\"current_time\":1700000000,\"notification_channel\":\"chan-42\"}}");
                AccountAccessResponse access = null;
                client.Authenticate("device-1", "player@example.com", "midator-token", r => access = r);
                RunFramesUntil(() => access != null);

                // Requests returns a copy, so index 0 is the first request recorded.
                Request accessRequest = backend.Requests[0];
                Assert.Equal("POST", accessRequest.Method);
                Assert.Equal("/account/access", accessRequest.Path);
                Assert.StartsWith("application/json", accessRequest.ContentType);
                // The access fields are nested under "data" in the body.
                JObject accessData = (JObject)JObject.Parse(accessRequest.Body)["data"];
                Assert.Equal(GameVersion, (int)accessData["game_version"]);
                // device_type matches the AuthenticationType.Computer that Settings passes in.
                Assert.Equal("Computer", (string)accessData["device_type"]);
                Assert.Equal("device-1", (string)accessData["device_id"]);
                Assert.Equal("player@example.com", (string)accessData["midator_id"]);

                Assert.True(access.Success);
                Assert.Equal(200, access.StatusCode);
                Assert.Equal(42, access.Data.Auth.UserID);
                // Token and channel are stored in the player cache, and current_time in
                // ServerTime.
                Assert.Equal("tok-42", playerCache.UserToken);
                Assert.Equal("chan-42", playerCache.NotificationChannel);
                Assert.Equal(1700000000, serverTime.ServerTimestamp);

                // This answer replaces the access answer for every later request.
                backend.Answer(200, "{\"success\":true,\"data\":{\"perk_id\":9,\"perk_variant\":2}}");
                EditPerkResponse perk = null;
                client.EditPerk(9, r => perk = r);
                RunFramesUntil(() => perk != null);

                Request perkRequest = backend.Requests[1];
                Assert.Equal("/user/edit/perk", perkRequest.Path);
                JObject perkBody = JObject.Parse(perkRequest.Body);
                // Later requests send the auth from the access answer next to their own data.
                Assert.Equal(42, (int)perkBody["auth"]["user_id"]);
                Assert.Equal("tok-42", (string)perkBody["auth"]["user_token"]);
                Assert.Equal(9, (int)perkBody["data"]["perk_id"]);

                Assert.True(perk.Success);
                Assert.Equal(9, perk.Data.PerkID);
                Assert.Equal(2, perk.Data.PerkVariant);
            }
        }

        [Fact]
        public void RefusedFailedAndTimedOutRequestsReachTheHandlersAsFailures()
        {
            using (var backend = new Backend())
            {
                var client = NewClient(backend.URL, new TokenPlayerCache(), new ServerTime(), new GameObject("coroutines").AddComponent<CoroutineRunner>());
                // Offline authentication gives the client an auth without any request, so the
                // backend sees only the EditPerk calls; the null handler is allowed here.
                client.AuthenticateOffline(5, null);

                // With HTTP 500 and an error body, both the status and the body's code (as
                // PlatformCode) and message reach the handler.
                backend.Answer(500, "{\"success\":false,\"error\":{\"code\":31,\"message\":\"Unknown perk\"}}");
                EditPerkResponse failed = null;
                client.EditPerk(1234, r => failed = r);
                RunFramesUntil(() => failed != null);

                Assert.False(failed.Success);
                Assert.Equal(500, failed.StatusCode);
                Assert.Equal(31, failed.Error.PlatformCode);
                Assert.Equal("Unknown perk", failed.Error.Message);

                // A 200 reply whose success flag is false still comes back as a failure.
                backend.Answer(200, "{\"success\":false,\"error\":{\"code\":4,\"message\":\"Name taken\"}}");
                EditPerkResponse refusedByBackend = null;
                client.EditPerk(1, r => refusedByBackend = r);
                RunFramesUntil(() => refusedByBackend != null);

                Assert.False(refusedByBackend.Success);
                Assert.Equal("Name taken", refusedByBackend.Error.Message);
            }

            // Nothing listens on this port, so the connection fails, yet the handler is still
            // called, with a non-empty error message.
            var unreachable = NewClient(UnusedURL(), new TokenPlayerCache(), new ServerTime(), new GameObject("coroutines").AddComponent<CoroutineRunner>());
            unreachable.AuthenticateOffline(5, null);
            EditPerkResponse unanswered = null;
            unreachable.EditPerk(1, r => unanswered = r);
            RunFramesUntil(() => unanswered != null);

            Assert.False(unanswered.Success);
            Assert.False(string.IsNullOrEmpty(unanswered.Error.Message));

            // The loopback server's service sends by itself and answers on the dispatcher
            using (var silent = new Backend())
            {
                // The backend holds its answer for 5 seconds, longer than the 300 passed to Post,
                // so the handler gets a 408 failure instead of the late answer.
                silent.Answer(200, "{\"success\":true}", TimeSpan.FromSeconds(5));
                var dispatcher = new CallbackDispatcher();
                var api = new APIService(new SBMLog("test"), null, new GameCache(), null, Settings(silent.URL), dispatcher);

                Response timedOut = null;
                api.Post<ConnectPayload, Response>("/slow", new ConnectPayload(), r => timedOut = r, 300);
                // This APIService is driven by updating its own dispatcher rather than by frames.
                PumpUntil(dispatcher, () => timedOut != null);

                Assert.False(timedOut.Success);
                Assert.Equal(408, timedOut.StatusCode);
                Assert.NotNull(timedOut.Error.Message);
            }
        }

        [Fact]
        public void AuthenticateOfflineFillsThePlayerCacheTokenWithoutABackend()
        {
            var playerCache = new TokenPlayerCache();
            var client = NewClient(UnusedURL(), playerCache, new ServerTime(), null);
            int authenticatedUser = -1;
            client.UserAuthenticated += userID => authenticatedUser = userID;

            AccountAccessResponse access = null;
            // No pumping follows, so the handler must already have run inside AuthenticateOffline
            // for the asserts below to pass.
            client.AuthenticateOffline(77, r => access = r);

            Assert.Equal("offline", playerCache.UserToken);
            Assert.Equal(77, authenticatedUser);
            Assert.Equal(77, client.ClientAuthenicationPayload.UserID);
            Assert.True(access.Success);
            Assert.True(access.APISuccess);
            Assert.Equal("offline", access.Data.Auth.UserToken);
        }

        [Fact]
        public void TheCdnLocationOfTheLastConnectionIsReadBackByANewServiceWhenTheBackendIsGone()
        {
            // A fresh temporary folder keeps anything saved under the persistent data path out of
            // the real one and apart from other runs.
            string folder = Path.Combine(Path.GetTempPath(), "WebServiceTests-" + Guid.NewGuid().ToString("N"));
            string previous = Host.PersistentDataPath;
            Host.PersistentDataPath = folder;
            try
            {
                using (var backend = new Backend())
                {
                    backend.Answer(200, "{\"success\":true,\"data\":{\"cdn_location\":\"https://cdn.test/bundles/\"}}");
                    var dispatcher = new CallbackDispatcher();
                    var api = new APIService(new SBMLog("test"), new StorageService(), new GameCache(), null, Settings(backend.URL), dispatcher);

                    Response connected = null;
                    api.Connect(r => connected = r);
                    PumpUntil(dispatcher, () => connected != null);

                    Assert.True(connected.Success);
                    Assert.Equal("/connect", backend.Requests[0].Path);
                    // For /connect, game_version sits at the top level of the body, not under
                    // "data".
                    Assert.Equal(GameVersion, (int)JObject.Parse(backend.Requests[0].Body)["game_version"]);
                }

                var dispatcherAfterRestart = new CallbackDispatcher();
                // A new service with its own storage and no reachable backend: Connect fails, yet
                // GetCDNLocation still returns the location from the earlier run.
                var restarted = new APIService(new SBMLog("test"), new StorageService(), new GameCache(), null, Settings(UnusedURL()), dispatcherAfterRestart);
                Response offline = null;
                restarted.Connect(r => offline = r);
                PumpUntil(dispatcherAfterRestart, () => offline != null);

                Assert.False(offline.Success);
                Assert.Equal("https://cdn.test/bundles/", restarted.GetCDNLocation());
            }
            finally
            {
                // The finally block restores the path and deletes the folder with its contents
                // even when an assert has failed.
                Host.PersistentDataPath = previous;
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        internal static APISettings Settings(string url)
        {
            // The same URL fills three of the address arguments, so every request goes to the one
            // test backend.
            return new APISettings(url, url, "https://cdn.default/", url, "server-key", GameVersion, AuthenticationType.Computer);
        }

        internal static ClientAPIService NewClient(string url, IPlayerCache playerCache, ServerTime serverTime, ICoroutine coroutine)
        {
            var settings = Settings(url);
            // Each client gets its own APIService and a new CallbackDispatcher, sharing the
            // client's settings.
            var api = new APIService(new SBMLog("test"), null, new GameCache(), null, settings, new CallbackDispatcher());
            return new ClientAPIService(new SBMLog("test"), settings, new AccountAccessPayload(new ClientAuthenticationPayload()),
                playerCache, serverTime, api, coroutine, new RequestingGameSignal(), new RequestingGameFailedSignal());
        }

        internal static void RunFramesUntil(Func<bool> done)
        {
            // A wall-clock deadline of 20 seconds turns a handler that is never called into a
            // failed assert instead of a hang.
            DateTime deadline = DateTime.UtcNow.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < deadline, "No answer reached the handler");
                // Each frame advances 0.02 seconds, and the short sleep gives the backend thread
                // time to answer.
                Host.RunFrame(0.02f);
                Thread.Sleep(5);
            }
        }

        private static void PumpUntil(CallbackDispatcher dispatcher, Func<bool> done)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < deadline, "No answer reached the handler");
                dispatcher.Update();
                Thread.Sleep(5);
            }
        }

        private static string UnusedURL()
        {
            // Binding port 0 lets the operating system pick a free port, which is read back and
            // then released, so nothing listens on the returned URL.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port;
        }

        internal sealed class Request
        {
            public string Method;
            public string Path;
            public string ContentType;
            public string Body;
        }

        /// <summary>
        /// A web backend on 127.0.0.1 that records each request and gives the answer set last.
        /// </summary>
        internal sealed class Backend : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly Thread _thread;
            private readonly List<Request> _requests = new List<Request>();
            private int _status;
            private string _body;
            private TimeSpan _delay;
            private readonly Dictionary<string, (int, string, TimeSpan)> _answers = new Dictionary<string, (int, string, TimeSpan)>();

            public Backend()
            {
                // A start that throws HttpListenerException retries with a new port. The filter
                // catches attempts 0 to 4, so there are at most six tries, and the sixth failure
                // is thrown.
                for (int attempt = 0; ; attempt++)
                {
                    URL = UnusedURL();
                    try
                    {
                        // Clearing the prefixes drops the URL of a failed attempt before the new
                        // one is added.
                        _listener.Prefixes.Clear();
                        _listener.Prefixes.Add(URL + "/");
                        _listener.Start();
                        break;
                    }
                    catch (HttpListenerException) when (attempt < 5)
                    {
                    }
                }

                // As a background thread, the server does not keep the process alive.
                _thread = new Thread(Serve) { IsBackground = true };
                _thread.Start();
            }

            public string URL { get; private set; }

            /// <summary>
            /// Takes the WebSocket requests (the push service's socket), when set.
            /// </summary>
            public Action<HttpListenerContext> Socket { get; set; }

            public List<Request> Requests
            {
                // The copy is made under the lock, so callers can index it while the server thread
                // keeps adding.
                get { lock (_requests) { return new List<Request>(_requests); } }
            }

            public void Answer(int status, string body, TimeSpan delay = default(TimeSpan))
            {
                // The answer fields share the request lock, so Serve always reads a status, body
                // and delay that were set together.
                lock (_requests)
                {
                    _status = status;
                    _body = body;
                    _delay = delay;
                }
            }

            /// <summary>
            /// The answer to the requests of one path, instead of the one set last.
            /// </summary>
            public void Answer(string path, int status, string body, TimeSpan delay = default(TimeSpan))
            {
                lock (_requests)
                {
                    // A path's answer replaces any earlier one for that path and is never removed.
                    _answers[path] = (status, body, delay);
                }
            }

            private void Serve()
            {
                // Closing the listener makes GetContext throw, and the catch below ends the
                // thread.
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                        return;
                    }

                    // WebSocket requests go to Socket and are not recorded; without a handler they
                    // are treated like any other request.
                    if (context.Request.IsWebSocketRequest && Socket != null)
                    {
                        Socket(context);
                        continue;
                    }

                    int status;
                    string body;
                    TimeSpan delay;
                    lock (_requests)
                    {
                        // The body is read as UTF-8 under the lock, so Requests never shows a
                        // request whose body is only partly read.
                        _requests.Add(new Request
                        {
                            Method = context.Request.HttpMethod,
                            Path = context.Request.Url.AbsolutePath,
                            ContentType = context.Request.ContentType,
                            Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()
                        });
                        (status, body, delay) = _answers.TryGetValue(context.Request.Url.AbsolutePath, out var answer) ? answer : (_status, _body, _delay);
                    }

                    // The delay runs outside the lock, so Answer and Requests are not blocked
                    // while a reply waits.
                    Thread.Sleep(delay);
                    try
                    {
                        // Write errors, such as a client that has already gone, are ignored so the
                        // loop keeps serving.
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.StatusCode = status;
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is IOException)
                    {
                    }
                }
            }

            public void Dispose()
            {
                // Closing the listener stops Serve through the exception GetContext then throws.
                _listener.Close();
            }
        }

        /// <summary>
        /// The player cache's token, channel and user data; ClientAPIService needs nothing else of it here.
        /// </summary>
        private sealed class TokenPlayerCache : IPlayerCache
        {
            public UserData UserData { get; set; }
            public string UserToken { get; set; }
            public string NotificationChannel { get; set; }
            /// <summary>
            /// Every member but the three properties throws NotSupportedException, so any call to
            /// them fails the test.
            /// </summary>
            public bool CanCraftWeapons(WeaponRecipe weaponRecipe) => throw new NotSupportedException();
            public bool HasWeaponIngredient(int weaponID, int amount) => throw new NotSupportedException();
            public int GetWeaponIngredient(int weaponID) => throw new NotSupportedException();
            public void UpdateWeaponTypeXP(int weaponTypeID, int xp) => throw new NotSupportedException();
            public void UpdateWeaponTotal(int weaponID, int amount) => throw new NotSupportedException();
            public void ProcessInventoryUpdates(InventoryUpdate[] updates) => throw new NotSupportedException();
            public LoadoutData GetLoadout(int loadoutID) => throw new NotSupportedException();
            public void SetLoadout(LoadoutData loadout) => throw new NotSupportedException();
            public int FindCurrency(CurrencyData[] currencies, CurrencyType type) => throw new NotSupportedException();
            public PlayerWeaponType GetWeaponType(int weaponTypeID) => throw new NotSupportedException();
            public PlayerWeaponData GetPlayerWeaponData(int id) => throw new NotSupportedException();
            public BountySlot GetBountySlot(int slotID) => throw new NotSupportedException();
            public PlayerPerkData GetPlayerPerk(int id) => throw new NotSupportedException();
            public Source.Core.WebServices.Data.AvatarData GetAvatarData(int avatarID) => throw new NotSupportedException();
            public bool IsAvatarOwned(int avatarID) => throw new NotSupportedException();
            public List<PlayerWeaponRarityData> GetPlayerWeaponTotals(int weaponTypeID) => throw new NotSupportedException();
        }
    }
}
