using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Neon.Core.Server;
using NetcodeIO.NET;
using NetcodeIO.NET.Utils.IO;
using NorviRio.Core;
using NorviRio.Server;
using SBM.Dispatching;
using SBM.Logging;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Xunit;

namespace Game.Tests
{
    public class ServerJobTests
    {
        // A connect token as a client gets one: user id, user token, join as player, any room (-1).
        private static byte[] ConnectToken(ulong protocolID, byte[] key, int userID, string userToken)
        {
            byte[] token = Encoding.UTF8.GetBytes(userToken);
            byte[] userData = new byte[256];
            using (ByteArrayReaderWriter w = ByteArrayReaderWriter.Get(userData))
            {
                w.Write(userID);
                w.Write(token.Length);
                w.Write(token);
                w.Write((ushort)0);
                w.Write(-1);
            }
            var endpoints = new[] { new IPEndPoint(IPAddress.Loopback, 0) };
            return new TokenFactory(protocolID, key).GenerateConnectToken(endpoints, -1, 10, (ulong)userID, (ulong)userID, userData);
        }

        [Fact]
        public void GameServerOpensARoomForEachPlaylistAndAdmitsOnlyUsersTheBackendAuthenticates()
        {
            IDataService data = new DataService();
            foreach (int mapID in new[] { 1, 2 })
                SimulationTests.WriteArena(data.GetMap(mapID), SimulationTests.SmallScene());
            var dispatcher = new CallbackDispatcher();
            var api = new APIService(null, null, null, data, new APISettings { ServerURL = "https://backend" }, dispatcher);
            // The backend knows user 7 by the token tok-7 and no one else.
            api.RedirectPost((url, json, onAnswer, timeout) => onAnswer(json.Contains("\"tok-7\"")
                ? "{\"success\":true,\"data\":[{\"user_id\":7,\"alias\":\"Alice\"}]}" : "{\"success\":true,\"data\":[]}", 200));
            ulong protocolID = 0x4E52;
            byte[] key = RandomNumberGenerator.GetBytes(32);
            var server = new ZalbenexServer(4, 30, api, data, false, 1, SimulationTests.Manifest(("GameModeFFA", new GameModeFFA()),
                ("GameModeTDM", new GameModeTDM()), ("PlayerController", new BasePlayerController()), ("PlayerCharacter", new CharacterEntity())),
                protocolID, key, "127.0.0.1", string.Empty, 0, 0, null, null, 0, new StorageService(), dispatcher, new SBMLog("server"), null, null);
            server.Start(false);
            try
            {
                // One room for each visible playlist, playing its first mode on that mode's first map.
                var rooms = server.Server.Rooms.Cast<ZalbenexRoom>().ToList();
                Assert.Equal(new[] { 1, 2 }, rooms.Select(r => r.GameInstance.Playlist.ID));
                Assert.Equal(new[] { "GameModeFFA", "GameModeTDM" }, rooms.Select(r => r.GameInstance.GameMode.ModeInfo.Asset));
                Assert.Equal(new[] { 1, 2 }, rooms.Select(r => r.GameInstance.Map.ID));

                var gameServer = (GameServer)server.Server;
                ServerClientApproval alice = gameServer.RequestConnection(ConnectToken(protocolID, key, 7, "tok-7"));
                ServerClientApproval mallory = gameServer.RequestConnection(ConnectToken(protocolID, key, 8, "forged"));
                // Both wait for the backend's answer, which reaches the server on its main loop.
                Assert.Equal(ApprovalState.Pending, alice.State);
                Assert.Equal(ApprovalState.Pending, mallory.State);
                dispatcher.Update();

                Assert.Equal(ApprovalState.Approved, alice.State);
                Assert.Same(rooms[0], alice.Client.Room);
                Assert.Equal(7, server.GetUserID(alice.Client));
                Assert.Equal("Alice", server.GetUserData(alice.Client).Data.Alias);
                Assert.True(server.GetUserData(alice.Client).IsAuthenticated);
                Assert.Equal(ApprovalState.Denied, mallory.State);
                Assert.Null(mallory.Client.Room);
                Assert.Null(server.GetUserData(mallory.Client));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
