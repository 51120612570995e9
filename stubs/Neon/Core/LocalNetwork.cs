// Stand-in for the network under the Neon engine's GameServer and GameClient (netcode.io over UDP):
// an in-process wire, and a socket between processes (SocketNetwork). A started GameServer listens on
// its address and port; a GameClient's connect token names the addresses to try. Each connection is a
// pair of ordered packet queues. The process's frame loop (UnityEngine.Host.RunFrame) runs the network
// once a frame: pending connection requests reach their server in the process, else go over a socket
// to a server in another process, and every listening server runs for the frame's time (its rooms tick
// at their tickrate). Nothing is lost, duplicated or delayed: the NetworkSimulator settings are kept only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Neon.Core.Server;

namespace Neon.Core
{
    public enum PacketKind
    {
        ConnectionAccepted,
        ConnectionDenied,
        ConnectionTimedOut,
        Disconnected,
        JoinedRoom,
        LeftRoom,
        Spawn,
        Despawn,
        Snapshot,
        Message,
        /// <summary>A client's first packet over a socket: Data is its connect token.</summary>
        ConnectionRequest,
        /// <summary>The server went away without a word (the client's end of a socket closed).</summary>
        ConnectionLost,
    }

    /// <summary>One packet on a connection; payloads (messages, join data, states) are bytes as on a wire.</summary>
    public sealed class Packet
    {
        public PacketKind Kind;
        public ushort MessageType;
        public QoSChannel Channel;
        /// <summary>Message payload, join payload, or a spawned entity's initial state.</summary>
        public byte[] Data;
        public uint NetworkID;
        public uint SpawnID;
        /// <summary>Server time (seconds) of a join, spawn or snapshot.</summary>
        public double Timestamp;
        /// <summary>A snapshot's entity states.</summary>
        public List<EntityStateData> States;
        public string Reason;

        /// <summary>The bytes the packet takes on a socket (SocketLink's frame: its length, then its fields).</summary>
        public int Size => SocketLink.Frame(this).Length;
    }

    public struct EntityStateData
    {
        public uint NetworkID;
        public byte[] State;
    }

    /// <summary>A client's connection to a server: what each side sent and the other has not read yet.</summary>
    public sealed class LocalConnection
    {
        private readonly Queue<Packet> _toServer = new Queue<Packet>();
        private readonly Queue<Packet> _toClient = new Queue<Packet>();
        /// <summary>Over a socket: the packets this end sends go on it, and what arrives is queued by Deliver.</summary>
        private SocketLink _link;
        private bool _serverEnd;

        public LocalConnection(byte[] connectToken, IPEndPoint[] addresses, int timeoutSeconds)
        {
            ConnectToken = connectToken;
            Addresses = addresses;
            TimeoutSeconds = timeoutSeconds;
        }

        public byte[] ConnectToken { get; }
        public IPEndPoint[] Addresses { get; }
        public int TimeoutSeconds { get; }
        /// <summary>Set once either side has dropped the connection.</summary>
        public bool Closed { get; private set; }

        /// <summary>True once the request went over a socket (the server is in another process).</summary>
        public bool Remote => _link != null;

        public void Close()
        {
            Closed = true;
            _link?.Close();
        }

        /// <summary>Makes this the client's or the server's end of a connection over a socket.</summary>
        internal void Attach(SocketLink link, bool serverEnd)
        {
            _serverEnd = serverEnd;
            _link = link;
        }

        /// <summary>A packet that came over the socket, for this end to read.</summary>
        internal void Deliver(Packet p)
        {
            Queue<Packet> queue = _serverEnd ? _toServer : _toClient;
            lock (queue)
                queue.Enqueue(p);
        }

        public void SendToServer(Packet p)
        {
            if (Closed)
                return;
            if (_link != null)
            {
                _link.Send(p);
                return;
            }
            lock (_toServer)
                _toServer.Enqueue(p);
        }

        public void SendToClient(Packet p)
        {
            if (_link != null)
            {
                if (!Closed)
                    _link.Send(p);
                return;
            }
            lock (_toClient)
                _toClient.Enqueue(p);
        }

        public bool ReceiveOnServer(out Packet p)
        {
            lock (_toServer)
                return _toServer.TryDequeue(out p);
        }

        public bool ReceiveOnClient(out Packet p)
        {
            lock (_toClient)
                return _toClient.TryDequeue(out p);
        }
    }

    public static class LocalNetwork
    {
        private const int DefaultTimeoutSeconds = 5;

        private static readonly object _lock = new object();
        private static readonly Dictionary<IPEndPoint, GameServer> _listeners = new Dictionary<IPEndPoint, GameServer>();
        private static readonly Dictionary<GameServer, SocketListener> _sockets = new Dictionary<GameServer, SocketListener>();
        private static readonly List<LocalConnection> _requests = new List<LocalConnection>();

        /// <summary>
        /// Binds the server to address:port in the process and on a socket for other processes (port 0: a free
        /// port, which the system chooses); returns the port.
        /// </summary>
        public static int Listen(GameServer server, string address, int port)
        {
            IPAddress ip = string.IsNullOrEmpty(address) ? IPAddress.Any : IPAddress.Parse(address);
            lock (_lock)
            {
                if (port != 0 && IsBound(ip, port))
                    throw new InvalidOperationException("Address already in use: " + ip + ":" + port);
                var socket = new SocketListener(server, ip, port);
                port = socket.Port;
                _sockets[server] = socket;
                _listeners[new IPEndPoint(ip, port)] = server;
            }
            return port;
        }

        private static bool IsBound(IPAddress ip, int port)
        {
            foreach (IPEndPoint ep in _listeners.Keys)
                if (ep.Port == port && (ep.Address.Equals(ip) || IsAny(ep.Address) || IsAny(ip)))
                    return true;
            return false;
        }

        private static bool IsAny(IPAddress ip) => ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any);

        public static void Close(GameServer server)
        {
            lock (_lock)
            {
                var bound = new List<IPEndPoint>();
                foreach (KeyValuePair<IPEndPoint, GameServer> pair in _listeners)
                    if (pair.Value == server)
                        bound.Add(pair.Key);
                foreach (IPEndPoint ep in bound)
                    _listeners.Remove(ep);
                if (_sockets.Remove(server, out SocketListener socket))
                    socket.Stop();
            }
        }

        /// <summary>The server listening on the endpoint (or on any address at its port), or null.</summary>
        public static GameServer Find(IPEndPoint endpoint)
        {
            lock (_lock)
            {
                foreach (KeyValuePair<IPEndPoint, GameServer> pair in _listeners)
                {
                    if (pair.Key.Port != endpoint.Port)
                        continue;
                    IPAddress a = pair.Key.Address;
                    if (a.Equals(endpoint.Address) || (a.Equals(IPAddress.Any) && endpoint.AddressFamily == a.AddressFamily) || a.Equals(IPAddress.IPv6Any))
                        return pair.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a connection request to the first of the token's servers that listens (on the next Run): in the
        /// process, else over a socket.
        /// </summary>
        public static LocalConnection Connect(byte[] connectToken, IPEndPoint[] addresses, int timeoutSeconds)
        {
            var connection = new LocalConnection(connectToken, addresses, timeoutSeconds > 0 ? timeoutSeconds : DefaultTimeoutSeconds);
            lock (_lock)
                _requests.Add(connection);
            return connection;
        }

        /// <summary>
        /// Runs the network for dt seconds: connection requests reach a listening server in the process, or go
        /// over a socket to one in another process (which times them out when none answers), then every server runs.
        /// </summary>
        public static void Run(float dt)
        {
            LocalConnection[] requests;
            GameServer[] servers;
            lock (_lock)
            {
                requests = _requests.ToArray();
                servers = _listeners.Values.Distinct().ToArray();
            }

            foreach (LocalConnection c in requests)
            {
                GameServer server = null;
                if (!c.Closed)
                {
                    foreach (IPEndPoint ep in c.Addresses)
                        if ((server = Find(ep)) != null)
                            break;
                }
                if (server == null && !c.Closed)
                    SocketLink.Connect(c);
                lock (_lock)
                    _requests.Remove(c);
                server?.QueueConnectionRequest(c);
            }

            foreach (GameServer s in servers)
                s.Update(dt);
        }
    }
}
