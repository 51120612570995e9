// Stand-in for the Neon engine's server side (Neon.Core.Server): the client seen by the server
// (IServerClient), rooms (IServerRoom, with the ServerRoom base a game's room extends), the approval
// of a connecting client and the message handler delegate. The in-process transport that feeds them
// is a later issue; what is here keeps the state the callers read and write.
using System;
using System.Collections.Generic;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Utils;
using Neon.Logging;
using NetcodeIO.NET.Utils.IO;

namespace Neon.Core.Server
{
    public delegate void ServerMessageHandler(IServerClient sender, DataReader reader);

    public interface IServerClient
    {
        ulong ClientID { get; }
        /// <summary>The 256 bytes of user data from the client's connect token.</summary>
        byte[] UserData { get; }
        IServerRoom Room { get; }
        /// <summary>Round-trip time in milliseconds.</summary>
        float RTT { get; }
        void Disconnect(string reason);
    }

    public interface IServerRoom
    {
        IGameServer Server { get; }
        int Tickrate { get; }
        IList<IServerClient> Clients { get; }
        /// <summary>Called by the server right after it creates the room.</summary>
        void Initialize(IGameServer server, int tickrate, ILog logger);
        void Start();
        void Stop();
        void AddClient(IServerClient client);
        void RemoveClient(IServerClient client);
        void AddMessageListener(ushort messageType, ServerMessageHandler handler);
        void RemoveMessageListener(ushort messageType, ServerMessageHandler handler);
        DataWriter BeginMessage(ushort messageType);
        /// <summary>Sends the message to every client of the room.</summary>
        void EndMessage(DataWriter writer, QoSChannel channel);
        /// <summary>Sends the message to one client.</summary>
        void EndMessage(IServerClient client, DataWriter writer, QoSChannel channel);
        void Spawn(GameEntity entity);
        void Despawn(INetworkedEntity entity);
    }

    /// <summary>A message a room hands to the transport.</summary>
    public struct OutgoingMessage
    {
        public IServerClient Target;   // null: every client of the room
        public ushort MessageType;
        public QoSChannel Channel;
        public byte[] Data;
    }

    public class ServerRoom : IServerRoom
    {
        private readonly List<IServerClient> _clients = new List<IServerClient>();
        private readonly Dictionary<ushort, ServerMessageHandler> _listeners = new Dictionary<ushort, ServerMessageHandler>();
        private readonly Dictionary<DataWriter, (ushort, ByteBuffer)> _open = new Dictionary<DataWriter, (ushort, ByteBuffer)>();
        private readonly List<GameEntity> _spawned = new List<GameEntity>();
        private uint _nextNetworkID = 1;

        public IGameServer Server { get; private set; }
        public int Tickrate { get; private set; }
        public float Timestep => Tickrate > 0 ? 1f / Tickrate : 0f;
        public ILog Logger { get; private set; }
        public bool IsRunning { get; private set; }

        public IList<IServerClient> Clients => _clients;

        /// <summary>Entities spawned in this room and not despawned yet.</summary>
        public IList<GameEntity> SpawnedEntities => _spawned;

        /// <summary>Messages ended and not yet taken by the transport.</summary>
        public Queue<OutgoingMessage> Outgoing { get; } = new Queue<OutgoingMessage>();

        public virtual void Initialize(IGameServer server, int tickrate, ILog logger)
        {
            Server = server;
            Tickrate = tickrate;
            Logger = logger;
        }

        public virtual void Start() => IsRunning = true;

        public virtual void Stop() => IsRunning = false;

        /// <summary>One room tick; a game's room overrides it.</summary>
        public virtual void Update(float dt) { }

        public virtual void AddClient(IServerClient client)
        {
            if (_clients.Contains(client))
                return;
            _clients.Add(client);
            if (client is ServerClient sc)
                sc.Room = this;
            OnClientAdded(client);
        }

        public virtual void RemoveClient(IServerClient client)
        {
            if (!_clients.Remove(client))
                return;
            if (client is ServerClient sc && sc.Room == this)
                sc.Room = null;
            OnClientRemoved(client);
        }

        protected virtual void OnClientAdded(IServerClient client) { }

        protected virtual void OnClientRemoved(IServerClient client) { }

        public void AddMessageListener(ushort messageType, ServerMessageHandler handler)
        {
            _listeners.TryGetValue(messageType, out ServerMessageHandler h);
            _listeners[messageType] = h + handler;
        }

        public void RemoveMessageListener(ushort messageType, ServerMessageHandler handler)
        {
            if (_listeners.TryGetValue(messageType, out ServerMessageHandler h))
                _listeners[messageType] = h - handler;
        }

        /// <summary>Hands a received message to the listeners of its type; false if there is none.</summary>
        public bool DispatchMessage(IServerClient sender, ushort messageType, DataReader reader)
        {
            if (!_listeners.TryGetValue(messageType, out ServerMessageHandler h) || h == null)
                return false;
            h(sender, reader);
            return true;
        }

        public DataWriter BeginMessage(ushort messageType)
        {
            ByteBuffer buffer = ByteBuffer.Get();
            DataWriter w = DataWriter.Get(buffer);
            lock (_open)
                _open[w] = (messageType, buffer);
            return w;
        }

        public void EndMessage(DataWriter writer, QoSChannel channel) => End(null, writer, channel);

        public void EndMessage(IServerClient client, DataWriter writer, QoSChannel channel) => End(client, writer, channel);

        private void End(IServerClient target, DataWriter writer, QoSChannel channel)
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
                Outgoing.Enqueue(new OutgoingMessage { Target = target, MessageType = open.Item1, Channel = channel, Data = data });
        }

        public void Spawn(GameEntity entity)
        {
            if (entity.NetworkID.Value != 0)
                return;
            entity.NetworkID = new NetworkEntityID(_nextNetworkID++);
            _spawned.Add(entity);
            entity.OnSpawned();
        }

        public void Despawn(INetworkedEntity entity)
        {
            if (entity is GameEntity ge && _spawned.Remove(ge))
                ge.NetworkID = new NetworkEntityID();
        }
    }

    /// <summary>The server's record of one connected client.</summary>
    public class ServerClient : IServerClient
    {
        public ServerClient(ulong clientID, byte[] userData)
        {
            ClientID = clientID;
            UserData = userData;
        }

        public ulong ClientID { get; }
        public byte[] UserData { get; }
        public IServerRoom Room { get; internal set; }
        public float RTT { get; set; }
        public bool IsConnected { get; private set; } = true;
        public string DisconnectReason { get; private set; }

        public void Disconnect(string reason)
        {
            if (!IsConnected)
                return;
            IsConnected = false;
            DisconnectReason = reason;
            Room?.RemoveClient(this);
        }
    }

    public enum ApprovalState
    {
        Pending,
        Approved,
        Denied,
    }

    /// <summary>The decision on a connecting client; Suspend() defers it until Approve() or Deny().</summary>
    public class ServerClientApproval
    {
        public ServerClientApproval(IServerClient client)
        {
            Client = client;
        }

        public IServerClient Client { get; }
        public bool IsSuspended { get; private set; }
        public ApprovalState State { get; private set; }

        public event Action<ServerClientApproval> OnDecided;

        public void Suspend() => IsSuspended = true;

        public void Approve() => Decide(ApprovalState.Approved);

        public void Deny() => Decide(ApprovalState.Denied);

        private void Decide(ApprovalState state)
        {
            if (State != ApprovalState.Pending)
                return;
            State = state;
            OnDecided?.Invoke(this);
        }

        /// <summary>A reader over the user data of the client's connect token.</summary>
        public ByteArrayReaderWriter GetUserDataSimpleReader()
        {
            return ByteArrayReaderWriter.Get(Client.UserData);
        }
    }
}
