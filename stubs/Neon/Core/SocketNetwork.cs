// Stand-in for the Neon engine's network between processes (netcode.io over UDP): a TCP socket on the
// server's address and port, which keeps packets in order and drops none. A client's first packet
// carries its connect token; the server's end of the connection then joins the server's connection
// requests as an in-process one does. Each packet goes as its length and its fields. When the other
// side goes away without a word (its process ended), the end that is left reads it as netcode.io notices
// the silence: the server a Disconnected packet, a connected client ConnectionLost (it tries to reconnect),
// one not connected yet ConnectionTimedOut.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Neon.Core.Server;

namespace Neon.Core
{
    /// <summary>A GameServer's socket: takes connections from other processes.</summary>
    internal sealed class SocketListener
    {
        private readonly TcpListener _listener;
        private readonly GameServer _server;

        public SocketListener(GameServer server, IPAddress ip, int port)
        {
            _server = server;
            _listener = new TcpListener(ip, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptAll) { IsBackground = true, Name = "Neon server socket " + Port }.Start();
        }

        public int Port { get; }

        public void Stop() => _listener.Stop();

        private void AcceptAll()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = _listener.AcceptSocket();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                var link = new SocketLink(socket);
                // The client's first packet is its request; the server's end reads what follows
                Packet request = link.Read();
                if (request == null || request.Kind != PacketKind.ConnectionRequest)
                {
                    link.Close();
                    continue;
                }
                var connection = new LocalConnection(request.Data, null, 0);
                connection.Attach(link, true);
                link.Start(connection);
                _server.QueueConnectionRequest(connection);
            }
        }
    }

    /// <summary>One connection's socket: writes this end's packets and reads the other end's on a thread.</summary>
    internal sealed class SocketLink
    {
        private const int ConnectAttemptMilliseconds = 1000;
        private const int RetryMilliseconds = 100;

        private readonly Socket _socket;
        private readonly NetworkStream _stream;
        private readonly object _writeLock = new object();
        private bool _closed;

        public SocketLink(Socket socket)
        {
            _socket = socket;
            _socket.NoDelay = true;
            _stream = new NetworkStream(socket, true);
        }

        /// <summary>
        /// Connects the client's request to the first of its addresses that accepts, trying again until the
        /// token's timeout; then sends the token. None answering: ConnectionTimedOut.
        /// </summary>
        public static void Connect(LocalConnection connection)
        {
            Task.Run(async () =>
            {
                DateTime giveUp = DateTime.UtcNow.AddSeconds(connection.TimeoutSeconds);
                while (!connection.Closed)
                {
                    foreach (IPEndPoint ep in connection.Addresses)
                    {
                        var socket = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        try
                        {
                            using (var cancel = new CancellationTokenSource(ConnectAttemptMilliseconds))
                                await socket.ConnectAsync(ep, cancel.Token);
                        }
                        catch (Exception e) when (e is SocketException || e is OperationCanceledException)
                        {
                            socket.Dispose();
                            continue;
                        }
                        var link = new SocketLink(socket);
                        connection.Attach(link, false);
                        link.Send(new Packet { Kind = PacketKind.ConnectionRequest, Data = connection.ConnectToken });
                        link.Start(connection);
                        if (connection.Closed)
                            link.Close();
                        return;
                    }
                    if (DateTime.UtcNow >= giveUp)
                        break;
                    await Task.Delay(RetryMilliseconds);
                }
                if (!connection.Closed)
                {
                    connection.Deliver(new Packet { Kind = PacketKind.ConnectionTimedOut, Reason = "No server answered" });
                    connection.Close();
                }
            });
        }

        /// <summary>Reads the other end's packets into the connection until the socket closes.</summary>
        public void Start(LocalConnection connection)
        {
            new Thread(() =>
            {
                bool accepted = false, ended = false;
                Packet p;
                while ((p = Read()) != null)
                {
                    accepted |= p.Kind == PacketKind.ConnectionAccepted;
                    ended |= p.Kind == PacketKind.Disconnected || p.Kind == PacketKind.ConnectionDenied || p.Kind == PacketKind.ConnectionTimedOut;
                    connection.Deliver(p);
                }
                // The other side went away without saying so
                if (!ended && !connection.Closed)
                    connection.Deliver(new Packet { Kind = connection.Addresses == null ? PacketKind.Disconnected : accepted ? PacketKind.ConnectionLost : PacketKind.ConnectionTimedOut, Reason = "Connection timed out" });
                connection.Close();
                lock (_writeLock)
                    _stream.Dispose();
            }) { IsBackground = true, Name = "Neon socket reader" }.Start();
        }

        /// <summary>Ends this side's sending; the reader ends once the other side closes too.</summary>
        public void Close()
        {
            lock (_writeLock)
            {
                if (_closed)
                    return;
                _closed = true;
                try
                {
                    _socket.Shutdown(SocketShutdown.Send);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>A packet as it goes on the socket: its length, then its fields.</summary>
        internal static byte[] Frame(Packet p)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new BinaryWriter(ms))
                {
                    w.Write(0);
                    Write(w, p);
                    w.Seek(0, SeekOrigin.Begin);
                    w.Write((int)ms.Length - 4);
                }
                return ms.ToArray();
            }
        }

        public void Send(Packet p)
        {
            byte[] frame = Frame(p);
            lock (_writeLock)
            {
                if (_closed)
                    return;
                try
                {
                    _stream.Write(frame, 0, frame.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    _closed = true;
                }
            }
        }

        /// <summary>The next packet, or null once the socket has closed.</summary>
        public Packet Read()
        {
            try
            {
                byte[] length = ReadExactly(4);
                if (length == null)
                    return null;
                byte[] body = ReadExactly(BitConverter.ToInt32(length, 0));
                if (body == null)
                    return null;
                using (var r = new BinaryReader(new MemoryStream(body)))
                    return Read(r);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                return null;
            }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = _stream.Read(data, read, count - read);
                if (n == 0)
                    return null;
                read += n;
            }
            return data;
        }

        private static void Write(BinaryWriter w, Packet p)
        {
            w.Write((byte)p.Kind);
            w.Write(p.MessageType);
            w.Write((byte)p.Channel);
            WriteBytes(w, p.Data);
            w.Write(p.NetworkID);
            w.Write(p.SpawnID);
            w.Write(p.Timestamp);
            w.Write(p.States == null ? -1 : p.States.Count);
            if (p.States != null)
            {
                foreach (EntityStateData s in p.States)
                {
                    w.Write(s.NetworkID);
                    WriteBytes(w, s.State);
                }
            }
            w.Write(p.Reason != null);
            if (p.Reason != null)
                w.Write(p.Reason);
        }

        private static Packet Read(BinaryReader r)
        {
            var p = new Packet
            {
                Kind = (PacketKind)r.ReadByte(),
                MessageType = r.ReadUInt16(),
                Channel = (QoSChannel)r.ReadByte(),
                Data = ReadBytes(r),
                NetworkID = r.ReadUInt32(),
                SpawnID = r.ReadUInt32(),
                Timestamp = r.ReadDouble(),
            };
            int states = r.ReadInt32();
            if (states >= 0)
            {
                p.States = new List<EntityStateData>(states);
                for (int i = 0; i < states; ++i)
                    p.States.Add(new EntityStateData { NetworkID = r.ReadUInt32(), State = ReadBytes(r) });
            }
            if (r.ReadBoolean())
                p.Reason = r.ReadString();
            return p;
        }

        private static void WriteBytes(BinaryWriter w, byte[] data)
        {
            w.Write(data == null ? -1 : data.Length);
            if (data != null)
                w.Write(data);
        }

        private static byte[] ReadBytes(BinaryReader r)
        {
            int n = r.ReadInt32();
            return n < 0 ? null : r.ReadBytes(n);
        }
    }
}
