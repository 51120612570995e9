// Stand-in for the Neon engine's Neon.Core.Server.IGameServer / GameServer: accepts netcode.io
// connections (tokens sealed with the server's private key), asks the game to approve each client,
// owns the rooms. The in-process transport behind Start() is a later issue; rooms, approval and
// client bookkeeping are here.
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

        public virtual void Start() => IsRunning = true;

        public virtual void Stop()
        {
            IsRunning = false;
            foreach (IServerClient c in _clients.ToArray())
                c.Disconnect("Server stopped");
            foreach (IServerRoom r in _rooms)
                r.Stop();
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
        /// the game suspended it). An approved client is connected once the decision is made.
        /// </summary>
        public ServerClientApproval RequestConnection(byte[] connectToken)
        {
            if (!ConnectToken.TryDecode(connectToken, ProtocolID, PrivateKey, out ConnectToken token))
                return null;
            var client = new ServerClient(token.ClientID, token.UserData);
            var approval = new ServerClientApproval(client);
            approval.OnDecided += a =>
            {
                if (a.State != ApprovalState.Approved)
                    return;
                _clients.Add(a.Client);
                OnClientConnected?.Invoke(a.Client);
            };
            OnApproveClient?.Invoke(approval);
            if (!approval.IsSuspended && approval.State == ApprovalState.Pending)
                approval.Approve();
            return approval;
        }

        /// <summary>Drops a connected client: it leaves its room and the game is told.</summary>
        public void DisconnectClient(IServerClient client, string reason)
        {
            if (!_clients.Remove(client))
                return;
            client.Disconnect(reason);
            OnClientDisconnected?.Invoke(client);
        }

        public void DrawDebugDisplay() { }
    }
}
