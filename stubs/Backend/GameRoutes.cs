// Stands in for the game's web backend: the game endpoints (/game/join by playlist, room code or room id;
// /game/create). They answer netcode.io connect tokens (base64) for the dedicated game server of the settings,
// sealed with the key it shares with the stand-in, carrying the user data that ZalbenexServer reads: user id, user
// token, the joining state, the room (-1 any, -2 a new custom game, then its mode, map, size, privacy, spectators).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using NetcodeIO.NET;
using NetcodeIO.NET.Utils.IO;
using Newtonsoft.Json.Linq;
using Source.Core.WebServices.Responses.Game;

namespace Backend
{
    public static class GameRoutes
    {
        private const int AnyRoom = -1;
        private const int NewCustomRoom = -2;

        public static void Register(Routes routes)
        {
            routes.User("/game/join", Join);
            routes.User("/game/create", call =>
            {
                JToken data = call.Data;
                byte[] custom =
                {
                    (byte)(int)data["game_mode_id"], (byte)(int)data["map_id"], (byte)(int)data["max_players"],
                    (byte)((bool)data["is_private"] ? 1 : 0), (byte)((bool)data["allow_spectators"] ? 1 : 0)
                };
                Console.WriteLine("  user {0} creates a custom game: mode {1}, map {2}", call.User.UserID, data["game_mode_id"], data["map_id"]);
                return new CreateGameResponse { ResponseData = Token(call, NewCustomRoom, custom) };
            });
        }

        private static object Join(Call call)
        {
            JToken data = call.Data;
            int roomID = AnyRoom;
            if (data["room_code"] != null)
            {
                string code = ((string)data["room_code"] ?? string.Empty).Trim();
                roomID = -1;
                foreach (KeyValuePair<int, RoomRecord> room in call.State.Rooms)
                {
                    if (room.Value.Code == code)
                    {
                        roomID = room.Key;
                    }
                }

                if (roomID < 0)
                {
                    throw new Refusal(200, 404, "No game with the room code " + code);
                }
            }
            else if (data["room_id"] != null)
            {
                roomID = (int)data["room_id"];
                ServerRoutes.Room(call, roomID);
            }

            Console.WriteLine("  user {0} joins {1}", call.User.UserID, roomID == AnyRoom ? "playlist " + data["playlist_id"] : "room " + roomID);
            return new JoinGameResponse { ConnectToken = Token(call, roomID, new byte[0]) };
        }

        /// <summary>
        /// A connect token for the game server, its user data in the layout the server reads.
        /// </summary>
        internal static string Token(Call call, int roomID, byte[] custom)
        {
            GameServerSettings server = call.Backend.Settings.GameServer;
            byte[] userData = new byte[TokenFactory.UserDataBytes];
            using (ByteArrayReaderWriter stream = ByteArrayReaderWriter.Get(userData))
            {
                stream.Write(call.User.UserID);
                byte[] tokenBytes = Encoding.UTF8.GetBytes(call.User.Token);
                stream.Write(tokenBytes.Length);
                stream.Write(tokenBytes);
                stream.Write((ushort)0);
                stream.Write(roomID);
                stream.Write(custom);
            }

            var endpoints = new List<IPEndPoint>();
            foreach (string address in new[] { server.IPv6, server.IPv4 })
            {
                if (!string.IsNullOrEmpty(address))
                {
                    endpoints.Add(new IPEndPoint(IPAddress.Parse(address), server.Port));
                }
            }

            var factory = new TokenFactory(server.ProtocolID, Convert.FromBase64String(server.PrivateKey));
            byte[] token = factory.GenerateConnectToken(endpoints.ToArray(), -1, server.TokenTimeoutSeconds, (ulong)call.User.UserID, (ulong)call.User.UserID, userData);
            return Convert.ToBase64String(token);
        }
    }
}
