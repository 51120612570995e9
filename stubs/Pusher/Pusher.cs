// Stand-in for Pusher's client library (namespace PusherClient): a connection to the push service, which names the
// connection's socket id once it is open, and the private channels subscribed with the signature the game's backend
// gave for that socket id (/user/pusher-auth); each event on a channel reaches the channel's listener with its name
// and its data (JSON). It runs over a WebSocket (WebSocketSharp) to the push server that stubs/Backend plays,
// with a wire protocol of its own: JSON text frames {"event", "channel", "data"}. Once the socket is open, "connect"
// is answered with "connected" {"socket_id"}, and "subscribe" {"channel", "auth"} with "subscribed" or "error" {"message"}.
// Events are raised on the socket's thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

namespace PusherClient
{
    public sealed class Pusher
    {
        private readonly WebSocket _socket;
        private readonly Dictionary<string, Action<string, string>> _channels = new Dictionary<string, Action<string, string>>();

        /// <param name="url">The push server's socket (ws://host:port/path).</param>
        public Pusher(string url)
        {
            _socket = new WebSocket(url);
            _socket.Log.Output = (data, file) => { };
            _socket.OnMessage += (sender, e) => OnMessage(e.Data);
            _socket.OnError += (sender, e) => Error?.Invoke(e.Message);
            _socket.OnClose += (sender, e) => Disconnected?.Invoke();
        }

        /// <summary>The connection is open: its socket id, which a private channel's signature is made for.</summary>
        public event Action<string> Connected;

        public event Action<string> Error;

        /// <summary>The server accepted the subscription to a channel (its name).</summary>
        public event Action<string> Subscribed;

        public event Action Disconnected;

        public void Connect()
        {
            Task.Run(() =>
            {
                _socket.Connect();
                // Once the socket's open() has returned: an answer that came while it ran would be lost
                if (_socket.ReadyState == WebSocketState.Open)
                {
                    _socket.Send(JsonConvert.SerializeObject(new { @event = "connect" }));
                }
            });
        }

        public void Disconnect()
        {
            Task.Run(() => _socket.Close());
        }

        /// <summary>
        /// Subscribes to a private channel with the signature the backend gave for it and this connection's socket id;
        /// the listener gets each event on the channel: its name and its data (JSON).
        /// </summary>
        public void Subscribe(string channelName, string auth, Action<string, string> listener)
        {
            lock (_channels)
            {
                _channels[channelName] = listener;
            }

            _socket.Send(JsonConvert.SerializeObject(new { @event = "subscribe", data = new { channel = channelName, auth } }));
        }

        private void OnMessage(string text)
        {
            JObject message = JObject.Parse(text);
            string eventName = (string)message["event"];
            JToken data = message["data"];

            if (eventName == "connected")
            {
                Connected?.Invoke((string)data["socket_id"]);
                return;
            }

            if (eventName == "error")
            {
                Error?.Invoke((string)data?["message"]);
                return;
            }

            string channelName = (string)message["channel"] ?? string.Empty;
            Action<string, string> listener;
            lock (_channels)
            {
                _channels.TryGetValue(channelName, out listener);
            }

            if (eventName == "subscribed")
            {
                Subscribed?.Invoke(channelName);
            }
            else if (listener != null)
            {
                listener(eventName, data == null || data.Type == JTokenType.Null ? null : data.ToString(Formatting.None));
            }
        }
    }
}
