using System;
using System.IO;
using Newtonsoft.Json.Linq;
using SBM.DependencyInjection.Containers;
using Source.Core.Caches;
using Source.Core.WebServices;
using UnityEngine;
using Xunit;
using static Game.Tests.WebServiceTests;

namespace Game.Tests
{
    /// <summary>
    /// What the tests of the menus' jobs share: a container to fill with the project's bindings, a local backend,
    /// a persistent data folder of their own, and the sign-in of the test user as the boot does it.
    /// </summary>
    public abstract class LocalBackendTests : IDisposable
    {
        /// <summary>
        /// The test user's ID; the sign-in answer below writes 42 literally, so the two must change
        /// together.
        /// </summary>
        protected const int UserID = 42;

        protected const long Now = 1700000000;

        protected readonly string _folder;
        /// <summary>
        /// Read at field initialization, before the constructor redirects the path, so Dispose can
        /// put the previous value back.
        /// </summary>
        protected readonly string _previousDataPath = Host.PersistentDataPath;
        private protected readonly Backend _backend = new Backend();
        protected readonly DiContainer _container = new DiContainer();

        protected LocalBackendTests()
        {
            // Class name plus a fresh GUID gives every test instance its own folder, so tests
            // never share saved data.
            _folder = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
            Host.PersistentDataPath = _folder;
        }

        protected IClientAPIService API => _container.Resolve<IClientAPIService>();

        /// <summary>
        /// Signs in as the test user and loads the user's data from the backend, as the boot does; the backend names
        /// the user's notification channel, if given.
        /// </summary>
        protected void StartAs(string profile, string lists = "", string channel = null)
        {
            // `lists` is spliced in after "inbox", so it must start with a comma, e.g.
            // ",\"loadouts\":[]"; the default empty string adds nothing.
            string userData = "{\"profile\":" + profile + ",\"weapons\":[],\"weapon_types\":[],\"friends\":[],\"friend_presence\":[],"
                              + "\"clan_member_presence\":[],\"inbox\":[]" + lists + "}";
            RemoteCache cache = _container.Resolve<RemoteCache>();
            // Each answer is queued before the call whose request it answers.
            Answer("{\"success\":true,\"data\":{\"auth\":{\"user_id\":42,\"user_token\":\"tok-42\"},\"current_time\":" + Now
                   + (channel == null ? "" : ",\"notification_channel\":\"" + channel + "\"") + "}}");
            bool authenticated = false;
            API.Authenticate("device-1", null, null, r => authenticated = r.Success);
            RunFramesUntil(() => authenticated);
            Answer("{\"success\":true,\"data\":" + userData + "}");
            bool initialized = false;
            API.Initialize(r => initialized = r.Success);
            RunFramesUntil(() => initialized);
            Assert.NotNull(cache.GetCachedUser(UserID));
        }

        protected void Answer(string body)
        {
            _backend.Answer(200, body);
        }

        private protected Request LastRequest()
        {
            var requests = _backend.Requests;
            // Precondition: at least one request has been recorded.
            return requests[requests.Count - 1];
        }

        protected JObject LastBody()
        {
            return JObject.Parse(LastRequest().Body);
        }

        public virtual void Dispose()
        {
            _container.Dispose();
            _backend.Dispose();
            Host.PersistentDataPath = _previousDataPath;
            // Deletes recursively, and only if something created the folder.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }
    }
}
