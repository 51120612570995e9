// Stand-in for NetcodeIO.NET's NetcodeIO.NET.TokenFactory, which makes netcode.io connect tokens, and
// for the server side's reading of them (ConnectToken.TryDecode). A token is 2048 bytes: a public
// header (version, protocol id, create/expire times, sequence), the private part sealed with the
// server's private key (AES-GCM; client id, timeout, server addresses, the two session keys and the
// 256 bytes of user data), then the public copy of timeout, addresses and keys.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using NetcodeIO.NET.Utils.IO;

namespace NetcodeIO.NET
{
    public class TokenFactory
    {
        public const int ConnectTokenBytes = 2048;
        public const int PrivateBytes = 1024;
        public const int UserDataBytes = 256;
        public const int KeyBytes = 32;
        public const int MaxServers = 32;

        private readonly ulong _protocolID;
        private readonly byte[] _privateKey;

        public TokenFactory(ulong protocolID, byte[] privateKey)
        {
            _protocolID = protocolID;
            _privateKey = privateKey ?? throw new ArgumentNullException(nameof(privateKey));
        }

        /// <param name="expirySeconds">Seconds until the token expires; negative: never.</param>
        /// <param name="serverTimeout">Seconds of silence after which a connection times out.</param>
        public byte[] GenerateConnectToken(IPEndPoint[] addressList, int expirySeconds, int serverTimeout,
            ulong sequence, ulong clientID, byte[] userData)
        {
            if (addressList == null || addressList.Length == 0 || addressList.Length > MaxServers)
                throw new ArgumentOutOfRangeException(nameof(addressList));
            if (userData != null && userData.Length > UserDataBytes)
                throw new ArgumentOutOfRangeException(nameof(userData), "User data may be at most 256 bytes");

            ulong created = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            ulong expires = expirySeconds < 0 ? ulong.MaxValue : created + (ulong)expirySeconds;

            byte[] clientToServerKey = RandomNumberGenerator.GetBytes(KeyBytes);
            byte[] serverToClientKey = RandomNumberGenerator.GetBytes(KeyBytes);

            byte[] plain = new byte[PrivateBytes - ConnectToken.TagBytes];
            using (var w = ByteArrayReaderWriter.Get(plain))
            {
                w.Write(clientID);
                w.Write(serverTimeout);
                ConnectToken.WriteAddresses(w, addressList);
                w.Write(clientToServerKey);
                w.Write(serverToClientKey);
                byte[] ud = new byte[UserDataBytes];
                if (userData != null)
                    Buffer.BlockCopy(userData, 0, ud, 0, userData.Length);
                w.Write(ud);
            }

            byte[] token = new byte[ConnectTokenBytes];
            using (var w = ByteArrayReaderWriter.Get(token))
            {
                w.Write(ConnectToken.Version);
                w.Write(_protocolID);
                w.Write(created);
                w.Write(expires);
                w.Write(sequence);

                byte[] sealedPart = ConnectToken.Seal(plain, _privateKey, _protocolID, expires, sequence);
                w.Write(sealedPart);

                w.Write(serverTimeout);
                ConnectToken.WriteAddresses(w, addressList);
                w.Write(clientToServerKey);
                w.Write(serverToClientKey);
            }
            return token;
        }
    }

    /// <summary>A connect token read back by a server that holds the private key (or its public part by a client).</summary>
    public class ConnectToken
    {
        internal static readonly byte[] Version = Encoding.ASCII.GetBytes("NETCODE 1.02\0");
        internal const int TagBytes = 16;
        private const int NonceBytes = 12;

        public ulong ProtocolID;
        public ulong CreateTimestamp;
        public ulong ExpireTimestamp;
        public ulong Sequence;
        public ulong ClientID;
        public int TimeoutSeconds;
        public IPEndPoint[] ServerAddresses;
        public byte[] ClientToServerKey;
        public byte[] ServerToClientKey;
        public byte[] UserData;

        /// <summary>Opens a token made by TokenFactory with the same protocol id and private key.</summary>
        public static bool TryDecode(byte[] token, ulong protocolID, byte[] privateKey, out ConnectToken result)
        {
            result = null;
            if (token == null || token.Length != TokenFactory.ConnectTokenBytes)
                return false;
            var t = new ConnectToken();
            byte[] sealedPart;
            using (var r = ByteArrayReaderWriter.Get(token))
            {
                byte[] version = r.ReadBytes(Version.Length);
                for (int i = 0; i < Version.Length; ++i)
                    if (version[i] != Version[i])
                        return false;
                t.ProtocolID = r.ReadUInt64();
                t.CreateTimestamp = r.ReadUInt64();
                t.ExpireTimestamp = r.ReadUInt64();
                t.Sequence = r.ReadUInt64();
                sealedPart = r.ReadBytes(TokenFactory.PrivateBytes);
            }
            if (t.ProtocolID != protocolID)
                return false;
            if (t.ExpireTimestamp != ulong.MaxValue && t.ExpireTimestamp < (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                return false;

            byte[] plain = Open(sealedPart, privateKey, t.ProtocolID, t.ExpireTimestamp, t.Sequence);
            if (plain == null)
                return false;
            using (var r = ByteArrayReaderWriter.Get(plain))
            {
                t.ClientID = r.ReadUInt64();
                t.TimeoutSeconds = r.ReadInt32();
                t.ServerAddresses = ReadAddresses(r);
                t.ClientToServerKey = r.ReadBytes(TokenFactory.KeyBytes);
                t.ServerToClientKey = r.ReadBytes(TokenFactory.KeyBytes);
                t.UserData = r.ReadBytes(TokenFactory.UserDataBytes);
            }
            result = t;
            return true;
        }

        /// <summary>Reads the public part of a token, as a client does: times, timeout, server addresses, keys.</summary>
        public static bool TryReadPublic(byte[] token, out ConnectToken result)
        {
            result = null;
            if (token == null || token.Length != TokenFactory.ConnectTokenBytes)
                return false;
            var t = new ConnectToken();
            using (var r = ByteArrayReaderWriter.Get(token))
            {
                byte[] version = r.ReadBytes(Version.Length);
                for (int i = 0; i < Version.Length; ++i)
                    if (version[i] != Version[i])
                        return false;
                t.ProtocolID = r.ReadUInt64();
                t.CreateTimestamp = r.ReadUInt64();
                t.ExpireTimestamp = r.ReadUInt64();
                t.Sequence = r.ReadUInt64();
                r.ReadBytes(TokenFactory.PrivateBytes);
                t.TimeoutSeconds = r.ReadInt32();
                try
                {
                    t.ServerAddresses = ReadAddresses(r);
                }
                catch (FormatException)
                {
                    return false;
                }
                t.ClientToServerKey = r.ReadBytes(TokenFactory.KeyBytes);
                t.ServerToClientKey = r.ReadBytes(TokenFactory.KeyBytes);
            }
            result = t;
            return true;
        }

        /// <summary>True once the token's expiry time has passed.</summary>
        public bool IsExpired => ExpireTimestamp != ulong.MaxValue && ExpireTimestamp < (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        internal static void WriteAddresses(ByteArrayReaderWriter w, IPEndPoint[] addresses)
        {
            w.Write(addresses.Length);
            foreach (IPEndPoint ep in addresses)
            {
                // Each address takes 19 bytes here: a type byte, 16 address bytes with an IPv4
                // address zero-padded, and the port. The netcode.io format writes only 4 address
                // bytes for IPv4.
                byte[] ip = ep.Address.GetAddressBytes();
                w.Write((byte)(ep.AddressFamily == AddressFamily.InterNetworkV6 ? 2 : 1));
                byte[] padded = new byte[16];
                Buffer.BlockCopy(ip, 0, padded, 0, ip.Length);
                w.Write(padded);
                w.Write((ushort)ep.Port);
            }
        }

        private static IPEndPoint[] ReadAddresses(ByteArrayReaderWriter r)
        {
            int n = r.ReadInt32();
            if (n < 1 || n > TokenFactory.MaxServers)
                throw new FormatException("Bad server address count");
            var list = new List<IPEndPoint>(n);
            for (int i = 0; i < n; ++i)
            {
                byte type = r.ReadByte();
                byte[] padded = r.ReadBytes(16);
                ushort port = r.ReadUInt16();
                byte[] ip = new byte[type == 2 ? 16 : 4];
                Buffer.BlockCopy(padded, 0, ip, 0, ip.Length);
                list.Add(new IPEndPoint(new IPAddress(ip), port));
            }
            return list.ToArray();
        }

        /// <summary>
        /// A private key of any length other than 32 bytes is hashed down to 32 with SHA-256 here,
        /// while netcode.io keys are 32 bytes.
        /// </summary>
        private static byte[] Key(byte[] privateKey)
        {
            return privateKey.Length == TokenFactory.KeyBytes ? privateKey : SHA256.HashData(privateKey);
        }

        private static byte[] Nonce(ulong sequence)
        {
            byte[] nonce = new byte[NonceBytes];
            BitConverter.TryWriteBytes(new Span<byte>(nonce, 4, 8), sequence);
            return nonce;
        }

        private static byte[] AssociatedData(ulong protocolID, ulong expires)
        {
            byte[] ad = new byte[Version.Length + 16];
            Buffer.BlockCopy(Version, 0, ad, 0, Version.Length);
            BitConverter.TryWriteBytes(new Span<byte>(ad, Version.Length, 8), protocolID);
            BitConverter.TryWriteBytes(new Span<byte>(ad, Version.Length + 8, 8), expires);
            return ad;
        }

        /// <summary>
        /// Seals with AES-GCM under a 12-byte nonce holding the sequence. netcode.io seals the
        /// private part with a ChaCha20-Poly1305 AEAD, so tokens from this stub and from the real
        /// library can't open each other.
        /// </summary>
        internal static byte[] Seal(byte[] plain, byte[] privateKey, ulong protocolID, ulong expires, ulong sequence)
        {
            byte[] output = new byte[plain.Length + TagBytes];
            using (var aes = new AesGcm(Key(privateKey), TagBytes))
            {
                aes.Encrypt(Nonce(sequence), plain, new Span<byte>(output, 0, plain.Length),
                    new Span<byte>(output, plain.Length, TagBytes), AssociatedData(protocolID, expires));
            }
            return output;
        }

        private static byte[] Open(byte[] sealedPart, byte[] privateKey, ulong protocolID, ulong expires, ulong sequence)
        {
            int n = sealedPart.Length - TagBytes;
            byte[] plain = new byte[n];
            try
            {
                using (var aes = new AesGcm(Key(privateKey), TagBytes))
                {
                    aes.Decrypt(Nonce(sequence), new ReadOnlySpan<byte>(sealedPart, 0, n),
                        new ReadOnlySpan<byte>(sealedPart, n, TagBytes), plain, AssociatedData(protocolID, expires));
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
            return plain;
        }
    }
}
