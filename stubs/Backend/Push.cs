// Stands in for the game's push service (Pusher's, which the backend triggers): the socket at /pusher that the client's
// push library connects to (stubs/Pusher, whose wire protocol this is: JSON text frames {"event", "channel", "data"}),
// the signature /user/pusher-auth gives a user for the user's private channel and a socket id (checked on subscribe),
// and the events the backend sends on a user's channel. A user with a subscribed socket is online: the friends and
// clan members hear of it (friend-/member-online, and -offline when the last socket closes; -online again with the room
// that a game server approves the user for, and without it once the server disconnects the user), and a second socket of
// the same user (another device) makes the first ones hear self-online.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.User;

namespace Backend
{
    public sealed class Push
    {
        private sealed class Connection
        {
            public WebSocket Socket;
            public string SocketID;
            public int UserID;
        }

        private readonly Service _backend;
        private readonly byte[] _secret = RandomNumberGenerator.GetBytes(32);
        private readonly List<Connection> _connections = new List<Connection>();

        public Push(Service backend)
        {
            _backend = backend;
        }

        public static void Register(Routes routes)
        {
            routes.User("/user/pusher-auth", call =>
            {
                string socketID = (string)call.Data["socket_id"];
                string channel = (string)call.Data["channel_name"];
                if (channel != Channel(call.User.UserID))
                {
                    throw new Refusal(403, 403, "Not the user's channel: " + channel);
                }

                return new PusherAuthResponse
                {
                    Data = new PusherAuthResponseData { Auth = call.Backend.Push.Sign(socketID, channel), SocketID = socketID, ChannelName = channel }
                };
            });
        }

        /// <summary>
        /// The user's private channel, which /account/access names.
        /// </summary>
        public static string Channel(int userID)
        {
            return "private-user-" + userID;
        }

        private string Sign(string socketID, string channel)
        {
            using (var hmac = new HMACSHA256(_secret))
            {
                return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(socketID + ":" + channel))).ToLowerInvariant();
            }
        }

        /// <summary>
        /// The user's presence while online (in the menus, or in the room the user plays in, with its game mode and flags), else null.
        /// </summary>
        public UserPresenceData Presence(int userID)
        {
            if (!_connections.Any(c => c.UserID == userID))
            {
                return null;
            }

            var presence = new UserPresenceData { UserID = userID };
            if (_backend.State.UserRooms.TryGetValue(userID, out int roomID) && _backend.State.Rooms.TryGetValue(roomID, out RoomRecord room))
            {
                presence.RoomID = roomID;
                presence.GameModeID = room.GameModeID;
                presence.IsCustom = room.IsCustom;
                presence.IsPrivate = room.IsPrivate;
            }

            return presence;
        }

        /// <summary>
        /// The user plays in the room (0: one the game server names later), or in none (null): the friends and clan members
        /// of an online user hear the change as they hear the user coming online.
        /// </summary>
        public void Play(int userID, int? roomID)
        {
            UserPresenceData before = Presence(userID);
            if (roomID == null)
            {
                _backend.State.UserRooms.Remove(userID);
            }
            else
            {
                _backend.State.UserRooms[userID] = roomID.Value;
            }

            if (before != null && before.RoomID != Presence(userID).RoomID)
            {
                Announce(userID, true);
            }
        }

        /// <summary>
        /// Sends an event on the user's channel (to each of the user's subscribed sockets).
        /// </summary>
        public void Send(int userID, string eventName, object data)
        {
            foreach (Connection connection in _connections.Where(c => c.UserID == userID).ToList())
            {
                Console.WriteLine("  push to user {0}: {1}", userID, eventName);
                Send(connection, eventName, Channel(userID), data);
            }
        }

        private static void Send(Connection connection, string eventName, string channel, object data)
        {
            string text = JsonConvert.SerializeObject(new { @event = eventName, channel, data });
            try
            {
                connection.Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                Console.WriteLine("  push socket {0}: {1}", connection.SocketID, e.Message);
            }
        }

        /// <summary>
        /// Tells the user's friends and clan members that the user came online or went offline.
        /// </summary>
        private void Announce(int userID, bool online)
        {
            Account user = _backend.User(userID);
            var update = new UserPresenceUpdate { Presence = online ? Presence(userID) : new UserPresenceData { UserID = userID } };
            Console.WriteLine("  user {0} is {1}", userID, !online ? "offline" : update.Presence.RoomID != 0 ? "in room " + update.Presence.RoomID : "online");
            foreach (int friendID in user.Friends)
            {
                Send(friendID, online ? InviteType.FriendOnline : InviteType.FriendOffline, update);
            }

            if (_backend.State.Clans.TryGetValue(user.Data.Profile.ClanID, out ClanRecord clan))
            {
                foreach (ProfileData member in _backend.Members(clan).Where(m => m.UserID != userID && !user.Friends.Contains(m.UserID)))
                {
                    Send(member.UserID, online ? InviteType.MemberOnline : InviteType.MemberOffline, update);
                }
            }
        }

        /// <summary>
        /// A socket asked for at /pusher: it asks for its socket id, then subscribes to its user's channel.
        /// </summary>
        public void Accept(HttpListenerContext context)
        {
            Task.Run(() => Serve(context));
        }

        private async Task Serve(HttpListenerContext context)
        {
            var connection = new Connection { SocketID = Guid.NewGuid().ToString("N") };
            try
            {
                connection.Socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            }
            catch (WebSocketException e)
            {
                Console.WriteLine("{0} push socket refused: {1}", DateTime.Now.ToString("HH:mm:ss"), e.Message);
                return;
            }

            Console.WriteLine("{0} push socket {1} open", DateTime.Now.ToString("HH:mm:ss"), connection.SocketID);
            lock (_backend)
            {
                _connections.Add(connection);
            }

            try
            {
                string text;
                while ((text = await Receive(connection.Socket)) != null)
                {
                    lock (_backend)
                    {
                        Handle(connection, JObject.Parse(text));
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is JsonException)
            {
                Console.WriteLine("  push socket {0}: {1}", connection.SocketID, e.Message);
            }

            Console.WriteLine("{0} push socket {1} closed", DateTime.Now.ToString("HH:mm:ss"), connection.SocketID);
            lock (_backend)
            {
                _connections.Remove(connection);
                if (connection.UserID != 0 && Presence(connection.UserID) == null)
                {
                    Announce(connection.UserID, false);
                }
            }
        }

        /// <summary>
        /// The next text message, or null once the socket closes.
        /// </summary>
        private static async Task<string> Receive(WebSocket socket)
        {
            var buffer = new byte[4096];
            var text = new StringBuilder();
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    return null;
                }

                text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                if (result.EndOfMessage)
                {
                    return text.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// "connect": the socket's id. "subscribe" {"channel", "auth"}: the auth must be the signature of this socket id
        /// and the channel.
        /// </summary>
        private void Handle(Connection connection, JObject message)
        {
            if ((string)message["event"] == "connect")
            {
                Send(connection, "connected", null, new { socket_id = connection.SocketID });
                return;
            }

            if ((string)message["event"] != "subscribe")
            {
                return;
            }

            string channel = (string)message["data"]?["channel"];
            int userID = _backend.State.Users.Keys.FirstOrDefault(id => Channel(id) == channel);
            if (userID == 0 || (string)message["data"]["auth"] != Sign(connection.SocketID, channel))
            {
                Console.WriteLine("  push socket {0}: subscription to {1} refused", connection.SocketID, channel);
                Send(connection, "error", null, new { message = "Invalid signature for " + channel });
                return;
            }

            UserPresenceData presence = Presence(userID);
            if (presence != null)
            {
                // The same user on another device
                Send(userID, InviteType.SelfOnline, new UserPresenceUpdate { Presence = presence });
            }

            connection.UserID = userID;
            Console.WriteLine("  push socket {0} subscribed to {1}", connection.SocketID, channel);
            Send(connection, "subscribed", channel, null);
            if (presence == null)
            {
                Announce(userID, true);
            }
        }
    }
}
