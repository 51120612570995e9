// Stand-in for the Neon engine's server side (Neon.Core.Server): the client seen by the server
// (IServerClient), rooms (IServerRoom, with the ServerRoom base a game's room extends), the approval
// of a connecting client and the message handler delegate. Rooms tick at their tickrate when their
// server runs (LocalNetwork), replicate spawned entities to their clients (spawn with the full state,
// then a snapshot of every entity each tick) and hand the clients' messages to their listeners.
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

    public class ServerRoom : IServerRoom
    {
        private const int MaxTicksPerRun = 8;

        private readonly List<IServerClient> _clients = new List<IServerClient>();
        private readonly Dictionary<ushort, ServerMessageHandler> _listeners = new Dictionary<ushort, ServerMessageHandler>();
        private readonly Dictionary<DataWriter, (ushort, ByteBuffer)> _open = new Dictionary<DataWriter, (ushort, ByteBuffer)>();
        private readonly List<GameEntity> _spawned = new List<GameEntity>();
        private uint _nextNetworkID = 1;
        private float _accumulator;

        public IGameServer Server { get; private set; }
        public int Tickrate { get; private set; }
        public float Timestep => Tickrate > 0 ? 1f / Tickrate : 0f;
        public ILog Logger { get; private set; }
        public bool IsRunning { get; private set; }

        /// <summary>Seconds of game time the room has ticked; snapshots carry it as the server time.</summary>
        public double Time { get; private set; }

        public IList<IServerClient> Clients => _clients;

        /// <summary>Entities spawned in this room and not despawned yet.</summary>
        public IList<GameEntity> SpawnedEntities => _spawned;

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

        /// <summary>What a client reads when it enters the room (GameClient.OnJoinedRoom); a game's room writes it.</summary>
        public virtual void WriteJoinPayload(IServerClient client, DataWriter writer) { }

        /// <summary>Runs a started room for dt seconds: as many ticks as whole timesteps fit (at most 8).</summary>
        public void Run(float dt)
        {
            if (!IsRunning || Timestep <= 0f)
                return;
            _accumulator += dt;
            int ticks = 0;
            while (_accumulator >= Timestep && ticks < MaxTicksPerRun)
            {
                _accumulator -= Timestep;
                Tick();
                ticks++;
            }
            if (_accumulator >= Timestep)
                _accumulator = 0f;
        }

        /// <summary>One tick: the messages the clients sent, Update, then a snapshot to every client.</summary>
        public void Tick()
        {
            foreach (IServerClient client in _clients.ToArray())
            {
                if (!(client is ServerClient sc))
                    continue;
                foreach (Packet p in sc.TakeReceived())
                {
                    if (sc.Room != this)
                        break;
                    using (DataReader reader = DataReader.Get(p.Data, p.Data.Length))
                    {
                        try
                        {
                            DispatchMessage(sc, p.MessageType, reader);
                        }
                        catch (Exception e)
                        {
                            if (Logger == null)
                                throw;
                            Logger.LogException(e);
                        }
                    }
                }
            }

            Update(Timestep);
            Time += Timestep;
            SendSnapshot();
        }

        private void SendSnapshot()
        {
            foreach (IServerClient client in _clients)
            {
                if (!(client is ServerClient sc) || !sc.IsConnected)
                    continue;
                var states = new List<EntityStateData>();
                for (int i = 0; i < _spawned.Count; ++i)
                {
                    GameEntity e = _spawned[i];
                    if (!sc.KnownEntities.Contains(e.NetworkID.Value))
                    {
                        SpawnTo(sc, e);
                        continue;
                    }
                    if (e.IsDestroyed || e.GetUpdatePriority(sc) < 0 || !e.IsRelevantTo(sc))
                        continue;
                    states.Add(new EntityStateData { NetworkID = e.NetworkID.Value, State = CaptureState(e, sc, false) });
                }
                sc.Send(new Packet { Kind = PacketKind.Snapshot, Timestamp = Time, States = states });
                sc.Flush();
            }
        }

        /// <summary>The entity's net state for the client, as bytes.</summary>
        internal static byte[] CaptureState(GameEntity entity, IServerClient target, bool isInitialState)
        {
            ISerializable state = entity.CaptureState(target, isInitialState);
            ByteBuffer buffer = ByteBuffer.Get();
            using (DataWriter writer = DataWriter.Get(buffer))
                state.Serialize(writer);
            byte[] data = new byte[buffer.Length];
            Buffer.BlockCopy(buffer.InternalBuffer, 0, data, 0, data.Length);
            buffer.Dispose();
            (state as IDisposable)?.Dispose();
            return data;
        }

        public virtual void AddClient(IServerClient client)
        {
            if (_clients.Contains(client))
                return;
            var sc = client as ServerClient;
            if (sc != null && sc.Room != null)
                sc.Room.RemoveClient(sc);
            _clients.Add(client);
            if (sc != null)
            {
                sc.Room = this;
                ByteBuffer buffer = ByteBuffer.Get();
                using (DataWriter writer = DataWriter.Get(buffer))
                    WriteJoinPayload(client, writer);
                byte[] data = new byte[buffer.Length];
                Buffer.BlockCopy(buffer.InternalBuffer, 0, data, 0, data.Length);
                buffer.Dispose();
                sc.Send(new Packet { Kind = PacketKind.JoinedRoom, Data = data, Timestamp = Time });
                foreach (GameEntity e in _spawned)
                    SpawnTo(sc, e);
            }
            OnClientAdded(client);
        }

        public virtual void RemoveClient(IServerClient client)
        {
            if (!_clients.Remove(client))
                return;
            var sc = client as ServerClient;
            if (sc != null && sc.Room == this)
                sc.Room = null;
            OnClientRemoved(client);
            if (sc != null)
            {
                sc.KnownEntities.Clear();
                sc.CancelSpawns();
                sc.Send(new Packet { Kind = PacketKind.LeftRoom });
                sc.Flush();
            }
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
            var packet = new Packet { Kind = PacketKind.Message, MessageType = open.Item1, Channel = channel, Data = data };
            if (target != null)
            {
                (target as ServerClient)?.Send(packet);
                return;
            }
            foreach (IServerClient client in _clients)
                (client as ServerClient)?.Send(packet);
        }

        /// <summary>Gives the entity a network id; each client (to which it is relevant) creates it from its spawn id and full state.</summary>
        public void Spawn(GameEntity entity)
        {
            if (entity.NetworkID.Value != 0)
                return;
            entity.NetworkID = new NetworkEntityID(_nextNetworkID++);
            _spawned.Add(entity);
            entity.OnSpawned();
            foreach (IServerClient client in _clients)
                if (client is ServerClient sc)
                    SpawnTo(sc, entity);
        }

        private void SpawnTo(ServerClient client, GameEntity entity)
        {
            if (entity.IsDestroyed || !entity.IsRelevantTo(client))
                return;
            client.KnownEntities.Add(entity.NetworkID.Value);
            client.SendSpawn(entity, Time);
        }

        public void Despawn(INetworkedEntity entity)
        {
            if (!(entity is GameEntity ge) || !_spawned.Remove(ge))
                return;
            uint id = ge.NetworkID.Value;
            ge.NetworkID = new NetworkEntityID();
            foreach (IServerClient client in _clients)
            {
                if (client is ServerClient sc && sc.KnownEntities.Remove(id) && !sc.CancelSpawn(id))
                    sc.Send(new Packet { Kind = PacketKind.Despawn, NetworkID = id, Timestamp = Time });
            }
        }
    }

    /// <summary>The server's record of one client, and its end of the connection.</summary>
    public class ServerClient : IServerClient
    {
        private readonly List<(Packet Packet, GameEntity Spawned)> _outbox = new List<(Packet, GameEntity)>();
        private readonly List<Packet> _received = new List<Packet>();

        public ServerClient(ulong clientID, byte[] userData) : this(clientID, userData, null, null) { }

        public ServerClient(ulong clientID, byte[] userData, GameServer server, LocalConnection connection)
        {
            ClientID = clientID;
            UserData = userData;
            GameServer = server;
            Connection = connection;
        }

        public ulong ClientID { get; }
        public byte[] UserData { get; }
        public IServerRoom Room { get; internal set; }
        public float RTT { get; set; }
        public bool IsConnected { get; private set; } = true;
        public string DisconnectReason { get; private set; }
        public GameServer GameServer { get; }
        public LocalConnection Connection { get; }

        /// <summary>Network ids of the entities this client has been told to create.</summary>
        public HashSet<uint> KnownEntities { get; } = new HashSet<uint>();

        public void Disconnect(string reason)
        {
            if (!IsConnected)
                return;
            if (GameServer != null)
                GameServer.DisconnectClient(this, reason);
            else
                Drop(reason);
        }

        /// <summary>Closes the connection: the client leaves its room and is told why.</summary>
        internal void Drop(string reason)
        {
            if (!IsConnected)
                return;
            Room?.RemoveClient(this);
            Send(new Packet { Kind = PacketKind.Disconnected, Reason = reason });
            Flush();
            IsConnected = false;
            DisconnectReason = reason;
            Connection?.Close();
        }

        /// <summary>Queues a packet for the client; Flush puts it on the wire.</summary>
        public void Send(Packet packet)
        {
            if (Connection != null && IsConnected)
                _outbox.Add((packet, null));
        }

        internal void SendSpawn(GameEntity entity, double time)
        {
            if (Connection == null || !IsConnected)
                return;
            var packet = new Packet { Kind = PacketKind.Spawn, NetworkID = entity.NetworkID.Value, SpawnID = entity.SpawnID, Timestamp = time };
            _outbox.Add((packet, entity));
        }

        /// <summary>Drops a spawn not sent yet; true if there was one.</summary>
        internal bool CancelSpawn(uint networkID)
        {
            int i = _outbox.FindIndex(o => o.Spawned != null && o.Packet.NetworkID == networkID);
            if (i < 0)
                return false;
            _outbox.RemoveAt(i);
            return true;
        }

        internal void CancelSpawns() => _outbox.RemoveAll(o => o.Spawned != null);

        /// <summary>Sends what was queued, in order; a spawn carries the entity's full state as it is now.</summary>
        public void Flush()
        {
            if (Connection == null)
            {
                _outbox.Clear();
                return;
            }
            foreach ((Packet packet, GameEntity spawned) in _outbox)
            {
                if (spawned != null && spawned.NetworkID.Value != packet.NetworkID)
                    continue;
                if (spawned != null)
                    packet.Data = ServerRoom.CaptureState(spawned, this, true);
                Connection.SendToClient(packet);
            }
            _outbox.Clear();
        }

        /// <summary>Takes the client's packets off the wire: messages wait for the room's tick; false once the client has hung up.</summary>
        internal bool Receive()
        {
            if (Connection == null)
                return true;
            while (Connection.ReceiveOnServer(out Packet p))
            {
                if (p.Kind == PacketKind.Disconnected)
                    return false;
                if (p.Kind == PacketKind.Message && Room != null)
                    _received.Add(p);
            }
            return true;
        }

        internal Packet[] TakeReceived()
        {
            Packet[] packets = _received.ToArray();
            _received.Clear();
            return packets;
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
