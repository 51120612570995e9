using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NeonUnityClient.Debugging;
using NorviRio.Server;
using SBM.Dispatching;
using SBM.Logging;
using Source.Core.Caches;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// Runs the dedicated game server as a headless Unity player would: ZalbenexServer with the game's own services,
    /// its values from the build's settings assets in the resources folder (BuildSettings.json: APISettings' ServerURL,
    /// ServerKey and GameVersion, ServerSettings' address and port; NeonSettings.json: the protocol id, the key its
    /// connect tokens are sealed with and the entity manifest), authenticated with the backend, in real time (the
    /// dispatcher and the network each frame) until its standard input ends or reads "quit".
    /// Option: --resources DIR (by default the program's own folder, which holds the build's data).
    /// </summary>
    public static class Program
    {
        private const int MaxConnections = 128;
        private const int Tickrate = 30;
        private const int RoomCount = 1;
        private const float FrameTime = 1f / 60f;

        public static int Main(string[] args)
        {
            Host.ResourcesFolder = AppContext.BaseDirectory;
            if (args.Length == 2 && args[0] == "--resources")
            {
                Host.ResourcesFolder = Path.GetFullPath(args[1]);
            }
            else if (args.Length != 0)
            {
                Console.Error.WriteLine("Usage: Server [--resources DIR]");
                return 2;
            }

            BuildSettings build = JsonConvert.DeserializeObject<BuildSettings>(Resources.Load<TextAsset>("BuildSettings").text);
            JObject neon = JObject.Parse(Resources.Load<TextAsset>("NeonSettings").text);
            RealTimeServerSettings address = build.ServerSettings;

            ISBMLog logger = new SBMLog("Server");
            var dispatcher = new CallbackDispatcher();
            IStorageService storage = new StorageService();
            IDataService data = new DataService();
            var api = new APIService(logger, storage, new GameCache(), data, build.APISettings, dispatcher);
            var server = new ZalbenexServer(MaxConnections, Tickrate, api, data, false, build.APISettings.GameVersion,
                Resources.Load<TextAsset>((string)neon["_entityManifestFile"]).text, (ulong)neon["_protocolID"],
                Convert.FromBase64String((string)neon["_loopbackPrivateKey"]), address.ServerIPv4, address.ServerIPV6, address.ServerPort,
                0, null, null, 0, storage, dispatcher, logger, new UnityDebugDrawer(), null);
            // As the player's console would show it: where each connected client went
            server.Server.OnClientConnected += client =>
            {
                if (client.Room is ZalbenexRoom room)
                {
                    logger.Log("[SERVER] {0} is in room {1} {2}", server.GetUserData(client)?.Data.Alias, room.RoomID, room.GameInstance.Playlist?.Key);
                }
            };
            server.Start(RoomCount, true, false, false);

            bool running = true;
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
                {
                }

                running = false;
            }) { IsBackground = true }.Start();

            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (running)
            {
                double now = clock.Elapsed.TotalSeconds;
                dispatcher.Update();
                Host.RunFrame((float)(now - last));
                last = now;
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, now + FrameTime - clock.Elapsed.TotalSeconds)));
            }

            server.Stop();
            Host.Shutdown();
            return 0;
        }
    }
}
