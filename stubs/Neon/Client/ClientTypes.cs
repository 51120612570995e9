// Stand-in for the Neon engine's client side (Neon.Core.Client): ConnectionStatus (netcode.io's client
// states), the message handler delegate, IGameClient (what the simulation sees) and GameClient, which
// connects over the in-process network (LocalNetwork), or a socket to another process, to the first server
// of its connect token that listens; when the server goes silent it reconnects (OnReconnecting) until the
// token's timeout, then reports the disconnect. What the server sends waits in a queue until PumpMessageQueue, on the caller's thread: the
// connection events, the room's join payload, messages to their listeners, and entities created from
// their spawn id's template (EntityTable) and updated from snapshots. While MonitorTraffic is on, a NetworkMonitor
// in NetworkMonitor.ActiveMonitors counts the bytes of the packets it sends and handles: each PumpMessageQueue's,
// and those of the last second of NetworkTime.
using System;
using System.Collections.Generic;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Utils;
using Neon.Debug;
using Neon.Logging;
using NetcodeIO.NET;

namespace Neon.Core.Client
{
    /// <summary>
    /// Connect checks the token and opens a LocalNetwork connection, and every later event comes
    /// back through PumpMessageQueue. It hands Handle the packets the client queued itself (under a
    /// lock on _incoming) before those the connection holds. A denial or timeout ends in
    /// OnDisconnected while _reconnecting (set by a lost connection) is on, and in
    /// OnConnectionFailed otherwise. Each BeginMessage writer waits in _open until one EndMessage
    /// with it. Snapshot states are kept per network id for OnPreSnapshotReceived and disposed, if
    /// disposable, when replaced or despawned; leaving a room despawns entities from last to first.
    /// </summary>
    public enum ConnectionStatus
    {
        Disconnected,
        SendingConnectionRequest,
        SendingChallengeResponse,
        Connected,
        ConnectTokenExpired,
        InvalidConnectToken,
        ConnectionTimeout,
        ConnectionRequestTimeout,
        ChallengeResponseTimeout,
        ConnectionDenied,
    }

    public delegate void GameClientMessageHandler(DataReader reader);

    public interface IGameClient
    {
        ConnectionStatus Status { get; }
        /// <summary>Round-trip time in milliseconds.</summary>
        float RTT { get; }
        double NetworkTime { get; set; }
        void Disconnect();
        void AddMessageListener(ushort messageType, GameClientMessageHandler handler);
        void RemoveMessageListener(ushort messageType, GameClientMessageHandler handler);
        DataWriter BeginMessage(ushort messageType);
        void EndMessage(DataWriter writer, QoSChannel channel);
    }

    public class GameClient : IGameClient
    {
        /// <summary>Seconds NetworkTime may drift from the server's snapshot time before it is set to it.</summary>
        private const double MaxClockDrift = 0.25;

        private readonly Dictionary<ushort, GameClientMessageHandler> _listeners = new Dictionary<ushort, GameClientMessageHandler>();
        private readonly Dictionary<DataWriter, (ushort, ByteBuffer)> _open = new Dictionary<DataWriter, (ushort, ByteBuffer)>();
        private readonly Queue<Packet> _incoming = new Queue<Packet>();
        private readonly List<INetworkedEntity> _entities = new List<INetworkedEntity>();
        private readonly Dictionary<uint, ISerializable> _lastStates = new Dictionary<uint, ISerializable>();
        private LocalConnection _connection;
        private ConnectToken _token;
        private bool _reconnecting;
        private bool _inRoom;
        private double _serverTime;
        private NetworkMonitor _monitor;
        private int _monitorBytes;
        private readonly Queue<(double Time, int Bytes)> _monitorWindow = new Queue<(double, int)>();

        public GameClient(bool isMatchmakingClient) : this(isMatchmakingClient, null) { }

        public GameClient(bool isMatchmakingClient, ILog logger)
        {
            IsMatchmakingClient = isMatchmakingClient;
            Logger = logger;
        }

        public bool IsMatchmakingClient { get; }
        public ILog Logger { get; }

        public ConnectionStatus Status { get; protected set; } = ConnectionStatus.Disconnected;
        /// <summary>Round-trip time in milliseconds (0 in-process).</summary>
        public float RTT { get; protected set; }
        public double NetworkTime { get; set; }
        public bool ProcessSnapshots { get; set; } = true;
        public bool LogSnapshots { get; set; }
        /// <summary>While on, the client's traffic is counted in a monitor of NetworkMonitor.ActiveMonitors.</summary>
        public bool MonitorTraffic
        {
            get => _monitor != null;
            set
            {
                if (value == (_monitor != null))
                    return;
                if (value)
                {
                    _monitor = new NetworkMonitor(IsMatchmakingClient ? "Matchmaker" : "Game server");
                    NetworkMonitor.ActiveMonitors.Add(_monitor);
                }
                else
                {
                    NetworkMonitor.ActiveMonitors.Remove(_monitor);
                    _monitor = null;
                    _monitorBytes = 0;
                    _monitorWindow.Clear();
                }
            }
        }
        public bool Suspend { get; set; }
        public NetworkSimulator Simulator { get; } = new NetworkSimulator();
        public EntityTable EntityTable { get; } = new EntityTable();
        public IList<INetworkedEntity> NetworkedEntities => _entities;

        /// <summary>The token of the last Connect call.</summary>
        public byte[] ConnectToken { get; private set; }

        public event Action OnConnected;
        public event Action<ConnectionStatus, string> OnConnectionFailed;
        public event Action<ConnectionStatus, string> OnDisconnected;
        public event Action<DataReader.ReaderState, DataReader> OnJoinedRoom;
        public event Action OnLeftRoom;
        public event Action<INetworkedEntity> OnEntitySpawned;
        public event Action<INetworkedEntity> OnPostEntitySpawned;
        public event Action<INetworkedEntity> OnEntityDespawned;
        public event Action<INetworkedEntity> OnEntitySnapshotReceived;
        public event Action<INetworkedEntity, ISerializable, ISerializable> OnPreSnapshotReceived;
        /// <summary>The connection dropped: the client asks the token's servers again until its timeout.</summary>
        public event Action OnReconnecting;
        public event Action OnReconnected;

        /// <summary>
        /// Asks the token's servers, in order, for a connection; OnConnected or OnConnectionFailed
        /// follows from PumpMessageQueue.
        /// </summary>
        public virtual void Connect(byte[] connectToken)
        {
            ConnectToken = connectToken ?? throw new ArgumentNullException(nameof(connectToken));
            if (_connection != null)
                Disconnect();
            lock (_incoming)
                _incoming.Clear();

            if (!NetcodeIO.NET.ConnectToken.TryReadPublic(connectToken, out ConnectToken token))
            {
                Status = ConnectionStatus.InvalidConnectToken;
                Queue(new Packet { Kind = PacketKind.ConnectionDenied, Reason = "Invalid connect token" });
                return;
            }
            if (token.IsExpired)
            {
                Status = ConnectionStatus.ConnectTokenExpired;
                Queue(new Packet { Kind = PacketKind.ConnectionDenied, Reason = "Connect token expired" });
                return;
            }
            Status = ConnectionStatus.SendingConnectionRequest;
            _token = token;
            _connection = LocalNetwork.Connect(connectToken, token.ServerAddresses, token.TimeoutSeconds);
        }

        public virtual void Disconnect()
        {
            if (_connection == null && Status == ConnectionStatus.Disconnected)
                return;
            bool wasConnected = Status == ConnectionStatus.Connected;
            if (_connection != null)
            {
                _connection.SendToServer(new Packet { Kind = PacketKind.Disconnected, Reason = "Disconnected by client" });
                _connection.Close();
                _connection = null;
            }
            LeaveRoom();
            _reconnecting = false;
            Status = ConnectionStatus.Disconnected;
            if (wasConnected)
                OnDisconnected?.Invoke(ConnectionStatus.Disconnected, "Disconnected by client");
        }

        /// <summary>Re-syncs NetworkTime with the server's clock (the time of the last snapshot).</summary>
        public virtual void UpdateNetworkTime()
        {
            NetworkTime = _serverTime + RTT / 2000.0;
        }

        public INetworkedEntity FindEntityByID(NetworkEntityID id)
        {
            for (int i = 0; i < _entities.Count; ++i)
                if (_entities[i].NetworkID == id)
                    return _entities[i];
            return null;
        }

        public void AddMessageListener(ushort messageType, GameClientMessageHandler handler)
        {
            _listeners.TryGetValue(messageType, out GameClientMessageHandler h);
            _listeners[messageType] = h + handler;
        }

        public void RemoveMessageListener(ushort messageType, GameClientMessageHandler handler)
        {
            if (_listeners.TryGetValue(messageType, out GameClientMessageHandler h))
                _listeners[messageType] = h - handler;
        }

        public DataWriter BeginMessage(ushort messageType)
        {
            if (Status != ConnectionStatus.Connected)
                throw new InvalidOperationException("Cannot send a message while not connected");
            ByteBuffer buffer = ByteBuffer.Get();
            DataWriter w = DataWriter.Get(buffer);
            lock (_open)
                _open[w] = (messageType, buffer);
            return w;
        }

        public void EndMessage(DataWriter writer, QoSChannel channel)
        {
            (ushort, ByteBuffer) open;
            lock (_open)
            {
                if (!_open.Remove(writer, out open))
                    throw new InvalidOperationException("EndMessage with a writer that BeginMessage did not return");
            }
            writer.Dispose();
            byte[] data = new byte[open.Item2.Length];
            Buffer.BlockCopy(open.Item2.InternalBuffer, 0, data, 0, data.Length);
            open.Item2.Dispose();
            var packet = new Packet { Kind = PacketKind.Message, MessageType = open.Item1, Channel = channel, Data = data };
            if (_monitor != null && _connection != null)
                _monitorBytes += packet.Size;
            _connection?.SendToServer(packet);
        }

        /// <summary>Queues a message as if the server had sent it; PumpMessageQueue hands it out.</summary>
        public void QueueIncoming(ushort messageType, byte[] data)
        {
            Queue(new Packet { Kind = PacketKind.Message, MessageType = messageType, Data = data });
        }

        private void Queue(Packet p)
        {
            lock (_incoming)
                _incoming.Enqueue(p);
        }

        private bool Next(out Packet p)
        {
            lock (_incoming)
            {
                if (_incoming.TryDequeue(out p))
                    return true;
            }
            LocalConnection c = _connection;
            return c != null && c.ReceiveOnClient(out p);
        }

        /// <summary>Handles everything the server sent, in order, on the caller's thread.</summary>
        public virtual void PumpMessageQueue()
        {
            while (Next(out Packet p))
            {
                if (_monitor != null)
                    _monitorBytes += p.Size;
                Handle(p);
            }
            if (_monitor != null)
                CountTraffic();
        }

        /// <summary>The monitor takes this pump's bytes, and the bytes of the last second of NetworkTime.</summary>
        private void CountTraffic()
        {
            lock (_monitor.QueuedBytesPerFrame)
                _monitor.QueuedBytesPerFrame.Enqueue(_monitorBytes);
            // A clock set back starts the count again
            if (_monitorWindow.Count > 0 && _monitorWindow.Peek().Time > NetworkTime)
                _monitorWindow.Clear();
            _monitorWindow.Enqueue((NetworkTime, _monitorBytes));
            while (_monitorWindow.Peek().Time <= NetworkTime - 1.0)
                _monitorWindow.Dequeue();
            int total = 0;
            foreach ((double Time, int Bytes) frame in _monitorWindow)
                total += frame.Bytes;
            _monitor.TotalBytesPerSecond = total;
            _monitorBytes = 0;
        }

        private void Handle(Packet p)
        {
            switch (p.Kind)
            {
                case PacketKind.ConnectionAccepted:
                    Status = ConnectionStatus.Connected;
                    if (_reconnecting)
                    {
                        _reconnecting = false;
                        OnReconnected?.Invoke();
                    }
                    else
                    {
                        OnConnected?.Invoke();
                    }
                    break;
                case PacketKind.ConnectionLost:
                    // The server went silent: ask again (same token) while the connection's timeout lasts
                    _reconnecting = true;
                    OnReconnecting?.Invoke();
                    _connection = LocalNetwork.Connect(ConnectToken, _token.ServerAddresses, _token.TimeoutSeconds);
                    break;
                case PacketKind.ConnectionDenied when _reconnecting:
                case PacketKind.ConnectionTimedOut when _reconnecting:
                    _reconnecting = false;
                    _connection = null;
                    LeaveRoom();
                    Status = ConnectionStatus.Disconnected;
                    OnDisconnected?.Invoke(ConnectionStatus.ConnectionTimeout, p.Reason);
                    break;
                case PacketKind.ConnectionDenied:
                case PacketKind.ConnectionTimedOut:
                    _connection = null;
                    if (Status == ConnectionStatus.SendingConnectionRequest)
                        Status = p.Kind == PacketKind.ConnectionDenied ? ConnectionStatus.ConnectionDenied : ConnectionStatus.ConnectionRequestTimeout;
                    OnConnectionFailed?.Invoke(Status, p.Reason);
                    break;
                case PacketKind.Disconnected:
                    _connection = null;
                    LeaveRoom();
                    Status = ConnectionStatus.Disconnected;
                    OnDisconnected?.Invoke(ConnectionStatus.Disconnected, p.Reason);
                    break;
                case PacketKind.JoinedRoom:
                    LeaveRoom();
                    _inRoom = true;
                    _serverTime = p.Timestamp;
                    UpdateNetworkTime();
                    using (DataReader r = DataReader.Get(p.Data, p.Data.Length))
                        OnJoinedRoom?.Invoke(r.State, r);
                    break;
                case PacketKind.LeftRoom:
                    LeaveRoom();
                    break;
                case PacketKind.Spawn:
                    Spawn(p);
                    break;
                case PacketKind.Despawn:
                    Despawn(FindEntityByID(new NetworkEntityID(p.NetworkID)));
                    break;
                case PacketKind.Snapshot:
                    if (ProcessSnapshots)
                        ApplySnapshot(p);
                    break;
                case PacketKind.Message:
                    if (_listeners.TryGetValue(p.MessageType, out GameClientMessageHandler h) && h != null)
                    {
                        using (DataReader r = DataReader.Get(p.Data, p.Data.Length))
                            h(r);
                    }
                    break;
            }
        }

        private ISerializable ReadState(GameEntity entity, byte[] data)
        {
            ISerializable state = entity.CreateState();
            using (DataReader r = DataReader.Get(data, data.Length))
                state.Deserialize(r);
            return state;
        }

        /// <summary>
        /// Creates the entity from its spawn id's template: OnEntitySpawned (the game registers it),
        /// its full state, then OnPostEntitySpawned.
        /// </summary>
        private void Spawn(Packet p)
        {
            if (!(EntityTable.FindBySpawnID(p.SpawnID)?.Clone() is GameEntity entity))
            {
                Logger?.LogError("No entity template for spawn id {0}", p.SpawnID);
                return;
            }
            entity.NetworkID = new NetworkEntityID(p.NetworkID);
            entity.SpawnID = p.SpawnID;
            _entities.Add(entity);
            OnEntitySpawned?.Invoke(entity);
            ISerializable state = ReadState(entity, p.Data);
            // The full state isn't a snapshot: the first snapshot has no previous state (facades start from it)
            entity.ApplyState(state, p.Timestamp);
            entity.OnSpawned();
            OnPostEntitySpawned?.Invoke(entity);
        }

        private void Despawn(INetworkedEntity entity)
        {
            if (entity == null || !_entities.Remove(entity))
                return;
            if (_lastStates.Remove(entity.NetworkID.Value, out ISerializable last))
                (last as IDisposable)?.Dispose();
            var ge = entity as GameEntity;
            if (ge != null && ge.SilenceDestruction)
            {
                ge.OnSilentDespawn();
                return;
            }
            ge?.OnDespawn();
            OnEntityDespawned?.Invoke(entity);
        }

        private void ApplySnapshot(Packet p)
        {
            _serverTime = p.Timestamp;
            if (Math.Abs(NetworkTime - _serverTime) > MaxClockDrift)
                UpdateNetworkTime();
            foreach (EntityStateData s in p.States)
            {
                if (!(FindEntityByID(new NetworkEntityID(s.NetworkID)) is GameEntity entity))
                    continue;
                ISerializable next = ReadState(entity, s.State);
                _lastStates.TryGetValue(s.NetworkID, out ISerializable prev);
                OnPreSnapshotReceived?.Invoke(entity, prev, next);
                entity.ApplyState(next, p.Timestamp);
                OnEntitySnapshotReceived?.Invoke(entity);
                _lastStates[s.NetworkID] = next;
                if (prev != null && prev != next)
                    (prev as IDisposable)?.Dispose();
            }
        }

        /// <summary>Leaving the room despawns its entities, then OnLeftRoom.</summary>
        private void LeaveRoom()
        {
            if (!_inRoom)
                return;
            _inRoom = false;
            for (int i = _entities.Count - 1; i >= 0; --i)
                if (i < _entities.Count)
                    Despawn(_entities[i]);
            OnLeftRoom?.Invoke();
        }
    }
}
