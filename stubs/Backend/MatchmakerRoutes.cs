// Stands in for the game's web backend: matchmaking (/game/search) and the matchmaker, a server not in the tree.
// /game/search answers a connect token (base64) for a plain Neon matchmaker that this program runs on 127.0.0.1 (a
// free port): a client that joins it is told that the search runs (message 16, the search state), then gets a token
// for any room of the dedicated game server (message 15), as MatchmakingService reads them.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Server;
using NetcodeIO.NET;
using NetcodeIO.NET.Utils.IO;
using Source.Core.WebServices.Responses.Game;

namespace Backend
{
    public static class MatchmakerRoutes
    {
        private const int AnyRoom = -1;
        private const ushort MsgConnectToServer = 15;
        private const ushort MsgUpdateSearchState = 16;
        private const byte Searching = 1;
        private const int Tickrate = 10;
        private const float FrameTime = 1f / 60f;

        private static Service _backend;
        private static GameServer _server;
        private static TokenFactory _tokens;

        public static void Register(Routes routes)
        {
            routes.User("/game/search", call =>
            {
                if (_server == null)
                {
                    Start(call.Backend);
                }

                byte[] userData = new byte[TokenFactory.UserDataBytes];
                using (ByteArrayReaderWriter stream = ByteArrayReaderWriter.Get(userData))
                {
                    stream.Write(call.User.UserID);
                }

                Console.WriteLine("  user {0} searches a game", call.User.UserID);
                byte[] token = _tokens.GenerateConnectToken(new[] { new IPEndPoint(IPAddress.Loopback, _server.Port) }, -1,
                    call.Backend.Settings.GameServer.TokenTimeoutSeconds, (ulong)call.User.UserID, (ulong)call.User.UserID, userData);
                return new SearchGameResponse { Data = Convert.ToBase64String(token) };
            });
        }

        /// <summary>
        /// The matchmaker: a Neon server with one room, whose network runs on its own thread.
        /// </summary>
        private static void Start(Service backend)
        {
            ulong protocolID = backend.Settings.GameServer.ProtocolID;
            byte[] key = RandomNumberGenerator.GetBytes(TokenFactory.KeyBytes);
            _backend = backend;
            _tokens = new TokenFactory(protocolID, key);
            _server = new GameServer(64, "127.0.0.1", 0, protocolID, key);
            IServerRoom room = _server.AddRoom<MatchmakerRoom>(Tickrate, null);
            room.Start();
            _server.OnClientConnected += client => room.AddClient(client);
            _server.Start();
            Console.WriteLine("Matchmaker listening on 127.0.0.1:" + _server.Port);
            new Thread(() =>
            {
                while (true)
                {
                    lock (_backend)
                    {
                        LocalNetwork.Run(FrameTime);
                    }

                    Thread.Sleep(TimeSpan.FromSeconds(FrameTime));
                }
            }) { IsBackground = true, Name = "Matchmaker" }.Start();
        }

        private sealed class MatchmakerRoom : ServerRoom
        {
            protected override void OnClientAdded(IServerClient client)
            {
                int userID;
                using (ByteArrayReaderWriter reader = ByteArrayReaderWriter.Get(client.UserData))
                {
                    userID = reader.ReadInt32();
                }

                DataWriter state = BeginMessage(MsgUpdateSearchState);
                state.WriteByte(Searching);
                EndMessage(client, state, QoSChannel.Reliable);

                var call = new Call { Backend = _backend, User = _backend.User(userID) };
                byte[] token = Convert.FromBase64String(GameRoutes.Token(call, AnyRoom, new byte[0]));
                DataWriter found = BeginMessage(MsgConnectToServer);
                found.WriteBytes(token, token.Length);
                EndMessage(client, found, QoSChannel.Reliable);
                Console.WriteLine("  matchmaker: user {0} found a game", userID);
            }
        }
    }
}
