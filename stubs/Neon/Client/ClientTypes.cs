// Stand-in for the Neon engine's client side (Neon.Core.Client): ConnectionStatus (netcode.io's client
// states), the message handler delegate, IGameClient (what the simulation sees) and GameClient. The
// in-process transport behind Connect() is a later issue; listeners, events, entities and the message
// queues are here.
using System;
using System.Collections.Generic;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Utils;
using Neon.Logging;

namespace Neon.Core.Client
{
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
        private readonly Dictionary<ushort, GameClientMessageHandler> _listeners = new Dictionary<ushort, GameClientMessageHandler>();
        private readonly Dictionary<DataWriter, (ushort, ByteBuffer)> _open = new Dictionary<DataWriter, (ushort, ByteBuffer)>();
        private readonly Queue<(ushort, byte[])> _incoming = new Queue<(ushort, byte[])>();
        private readonly List<INetworkedEntity> _entities = new List<INetworkedEntity>();

        public GameClient(bool isMatchmakingClient) : this(isMatchmakingClient, null) { }

        public GameClient(bool isMatchmakingClient, ILog logger)
        {
            IsMatchmakingClient = isMatchmakingClient;
            Logger = logger;
        }

        public bool IsMatchmakingClient { get; }
        public ILog Logger { get; }

        public ConnectionStatus Status { get; protected set; } = ConnectionStatus.Disconnected;
        public float RTT { get; protected set; }
        public double NetworkTime { get; set; }
        public bool ProcessSnapshots { get; set; } = true;
        public bool LogSnapshots { get; set; }
        public bool MonitorTraffic { get; set; }
        public bool Suspend { get; set; }
        public NetworkSimulator Simulator { get; } = new NetworkSimulator();
        public EntityTable EntityTable { get; } = new EntityTable();
        public IList<INetworkedEntity> NetworkedEntities => _entities;

        /// <summary>The token of the last Connect call.</summary>
        public byte[] ConnectToken { get; private set; }

        /// <summary>Messages ended and not yet taken by the transport.</summary>
        public Queue<(ushort MessageType, QoSChannel Channel, byte[] Data)> Outgoing { get; } = new Queue<(ushort, QoSChannel, byte[])>();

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
        public event Action OnReconnecting;
        public event Action OnReconnected;

        public virtual void Connect(byte[] connectToken)
        {
            ConnectToken = connectToken ?? throw new ArgumentNullException(nameof(connectToken));
            Status = ConnectionStatus.SendingConnectionRequest;
        }

        public virtual void Disconnect()
        {
            if (Status == ConnectionStatus.Disconnected)
                return;
            bool wasConnected = Status == ConnectionStatus.Connected;
            Status = ConnectionStatus.Disconnected;
            if (wasConnected)
                OnDisconnected?.Invoke(ConnectionStatus.Disconnected, "Disconnected by client");
        }

        /// <summary>Re-syncs NetworkTime with the server's clock (the transport sets the offset).</summary>
        public virtual void UpdateNetworkTime() { }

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
            lock (Outgoing)
                Outgoing.Enqueue((open.Item1, channel, data));
        }

        /// <summary>Queues a message received from the server; PumpMessageQueue hands it out.</summary>
        public void QueueIncoming(ushort messageType, byte[] data)
        {
            lock (_incoming)
                _incoming.Enqueue((messageType, data));
        }

        /// <summary>Hands every queued message to its listeners, on the caller's thread.</summary>
        public virtual void PumpMessageQueue()
        {
            while (true)
            {
                (ushort, byte[]) msg;
                lock (_incoming)
                {
                    if (_incoming.Count == 0)
                        return;
                    msg = _incoming.Dequeue();
                }
                if (!_listeners.TryGetValue(msg.Item1, out GameClientMessageHandler h) || h == null)
                    continue;
                using (DataReader r = DataReader.Get(msg.Item2, msg.Item2.Length))
                    h(r);
            }
        }

        // Raisers for the transport (a later issue)
        protected void RaiseConnected() { Status = ConnectionStatus.Connected; OnConnected?.Invoke(); }
        protected void RaiseConnectionFailed(ConnectionStatus s, string m) { Status = s; OnConnectionFailed?.Invoke(s, m); }
        protected void RaiseJoinedRoom(DataReader.ReaderState s, DataReader r) => OnJoinedRoom?.Invoke(s, r);
        protected void RaiseLeftRoom() => OnLeftRoom?.Invoke();
        protected void RaiseEntitySpawned(INetworkedEntity e) { _entities.Add(e); OnEntitySpawned?.Invoke(e); OnPostEntitySpawned?.Invoke(e); }
        protected void RaiseEntityDespawned(INetworkedEntity e) { _entities.Remove(e); OnEntityDespawned?.Invoke(e); }
        protected void RaiseSnapshot(INetworkedEntity e, ISerializable prev, ISerializable next)
        {
            OnPreSnapshotReceived?.Invoke(e, prev, next);
            OnEntitySnapshotReceived?.Invoke(e);
        }
        protected void RaiseReconnecting() => OnReconnecting?.Invoke();
        protected void RaiseReconnected() => OnReconnected?.Invoke();
    }
}
