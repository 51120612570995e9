// Stand-in for the Neon engine's Neon.Core.Server.IGameServer / GameServer: accepts netcode.io
// connections (tokens sealed with the server's private key), asks the game to approve each client,
// owns the rooms. Start() listens on the in-process network (LocalNetwork) and on a socket for other
// processes (SocketNetwork); each time the network
// runs, the server takes connection requests (approval, then the connect event that routes the client
// into a room), reads what its clients sent and runs its rooms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Neon.Core.GameEngine;
using Neon.Debug;
using Neon.Logging;
using NetcodeIO.NET;

namespace Neon.Core.Server
{
    public interface IGameServer
    {
        ILog DebugLogger { get; set; }
        IDebugDrawer DebugDrawer { get; set; }
        EntityTable EntityTable { get; }
        int Port { get; }
        NetworkSimulator Simulator { get; }
        ReadOnlyCollection<IServerRoom> Rooms { get; }
        event Action<IServerClient> OnClientConnected;
        event Action<IServerClient> OnClientDisconnected;
        event Action<ServerClientApproval> OnApproveClient;
        void DefineMessageName(ushort messageType, string name);
        void Start();
        void Stop();
        TRoom AddRoom<TRoom>(int tickrate, ILog roomLog) where TRoom : IServerRoom, new();
        void RemoveRoom(IServerRoom room);
        void DrawDebugDisplay();
    }

    public class GameServer : IGameServer
    {
        private readonly List<IServerRoom> _rooms = new List<IServerRoom>();
        private readonly List<IServerClient> _clients = new List<IServerClient>();
        private readonly Dictionary<ushort, string> _messageNames = new Dictionary<ushort, string>();
        private readonly ReadOnlyCollection<IServerRoom> _roomsView;
        private readonly List<LocalConnection> _requests = new List<LocalConnection>();
        private readonly List<ServerClient> _accepted = new List<ServerClient>();
        private int _approving;

        public GameServer(int maxConnections, string address, int port, ulong protocolID, byte[] privateKey)
        {
            MaxConnections = maxConnections;
            Address = address;
            Port = port;
            ProtocolID = protocolID;
            PrivateKey = privateKey;
            _roomsView = _rooms.AsReadOnly();
        }

        public int MaxConnections { get; }
        public string Address { get; }
        public int Port { get; protected set; }
        public ulong ProtocolID { get; }
        public byte[] PrivateKey { get; }
        public bool IsRunning { get; private set; }

        public ILog DebugLogger { get; set; }
        public IDebugDrawer DebugDrawer { get; set; }
        public EntityTable EntityTable { get; } = new EntityTable();
        public NetworkSimulator Simulator { get; } = new NetworkSimulator();
        public ReadOnlyCollection<IServerRoom> Rooms => _roomsView;
        public IList<IServerClient> Clients => _clients;

        public event Action<IServerClient> OnClientConnected;
        public event Action<IServerClient> OnClientDisconnected;
        public event Action<ServerClientApproval> OnApproveClient;

        public void DefineMessageName(ushort messageType, string name) => _messageNames[messageType] = name;

        public string GetMessageName(ushort messageType)
        {
            return _messageNames.TryGetValue(messageType, out string n) ? n : messageType.ToString();
        }

        /// <summary>Listens on the address and port (port 0: a free one, then Port tells which).</summary>
        public virtual void Start()
        {
            if (IsRunning)
                return;
            Port = LocalNetwork.Listen(this, Address, Port);
            IsRunning = true;
        }

        public virtual void Stop()
        {
            if (!IsRunning)
                return;
            IsRunning = false;
            LocalNetwork.Close(this);
            foreach (IServerClient c in _clients.ToArray())
                DisconnectClient(c, "Server stopped");
            foreach (ServerClient c in _accepted)
                c.Drop("Server stopped");
            _accepted.Clear();
            foreach (IServerRoom r in _rooms)
                r.Stop();
            lock (_requests)
            {
                foreach (LocalConnection c in _requests)
                    c.SendToClient(new Packet { Kind = PacketKind.ConnectionDenied, Reason = "Server stopped" });
                _requests.Clear();
            }
        }

        /// <summary>A connection request that reached this server; handled on its next Update.</summary>
        public void QueueConnectionRequest(LocalConnection connection)
        {
            lock (_requests)
                _requests.Add(connection);
        }

        /// <summary>
        /// Runs the server for dt seconds: connection requests, the clients' packets, then each
        /// started room's ticks at its tickrate.
        /// </summary>
        public void Update(float dt)
        {
            if (!IsRunning)
                return;

            LocalConnection[] requests;
            lock (_requests)
            {
                requests = _requests.ToArray();
                _requests.Clear();
            }
            foreach (LocalConnection c in requests)
                Accept(c);
            Connect();

            foreach (IServerClient client in _clients.ToArray())
            {
                if (client is ServerClient sc && !sc.Receive())
                    DisconnectClient(sc, "Disconnected by client");
            }

            foreach (IServerRoom room in _rooms.ToArray())
                (room as ServerRoom)?.Run(dt);

            foreach (IServerClient client in _clients.ToArray())
                (client as ServerClient)?.Flush();
        }

        private void Accept(LocalConnection connection)
        {
            if (connection.Closed)
                return;
            if (_clients.Count + _accepted.Count + _approving >= MaxConnections)
            {
                connection.SendToClient(new Packet { Kind = PacketKind.ConnectionDenied, Reason = "Server full" });
                connection.Close();
                return;
            }
            ServerClientApproval approval = RequestConnection(connection.ConnectToken, connection);
            if (approval == null)
            {
                connection.SendToClient(new Packet { Kind = PacketKind.ConnectionDenied, Reason = "Invalid connect token" });
                connection.Close();
            }
        }

        /// <summary>Approved clients complete their connection: they are told so, then the game is (OnClientConnected).</summary>
        private void Connect()
        {
            ServerClient[] accepted = _accepted.ToArray();
            _accepted.Clear();
            foreach (ServerClient client in accepted)
            {
                if (client.Connection != null && client.Connection.Closed)
                    continue;
                _clients.Add(client);
                client.Send(new Packet { Kind = PacketKind.ConnectionAccepted });
                OnClientConnected?.Invoke(client);
                client.Flush();
            }
        }

        public TRoom AddRoom<TRoom>(int tickrate, ILog roomLog) where TRoom : IServerRoom, new()
        {
            TRoom room = new TRoom();
            room.Initialize(this, tickrate, roomLog);
            _rooms.Add(room);
            return room;
        }

        public void RemoveRoom(IServerRoom room)
        {
            if (!_rooms.Remove(room))
                return;
            room.Stop();
        }

        /// <summary>
        /// Opens a connect token, asks OnApproveClient, and returns the approval (still pending when
        /// the game suspended it); null when the token doesn't open with this server's keys. An
        /// approved client is told so and connected (OnClientConnected) on the server's next Update, as
        /// netcode.io completes a connection; a denied one is told so.
        /// </summary>
        public ServerClientApproval RequestConnection(byte[] connectToken, LocalConnection connection = null)
        {
            if (!ConnectToken.TryDecode(connectToken, ProtocolID, PrivateKey, out ConnectToken token))
                return null;
            var client = new ServerClient(token.ClientID, token.UserData, this, connection);
            var approval = new ServerClientApproval(client);
            _approving++;
            approval.OnDecided += a =>
            {
                _approving--;
                if (a.State != ApprovalState.Approved || !IsRunning || (connection != null && connection.Closed))
                {
                    connection?.SendToClient(new Packet { Kind = PacketKind.ConnectionDenied, Reason = "Connection denied" });
                    connection?.Close();
                    return;
                }
                _accepted.Add(client);
            };
            OnApproveClient?.Invoke(approval);
            if (!approval.IsSuspended && approval.State == ApprovalState.Pending)
                approval.Approve();
            return approval;
        }

        /// <summary>Drops a connected client: it leaves its room, is told why, and the game is told.</summary>
        public void DisconnectClient(IServerClient client, string reason)
        {
            bool connected = _clients.Remove(client);
            (client as ServerClient)?.Drop(reason);
            if (connected)
                OnClientDisconnected?.Invoke(client);
        }

        public void DrawDebugDisplay() { }
    }
}
