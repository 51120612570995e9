// Stand-in for the Neon engine's Neon.Core.IO.DataReader: reads back, value for value, the bit stream
// that DataWriter writes (see DataWriter.cs for the encoding). ReaderState is a saved cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Neon.Core.Utils;

namespace Neon.Core.IO
{
    public sealed class DataReader : IDisposable
    {
        public struct ReaderState
        {
            internal int BitPosition;
        }

        private static readonly Stack<DataReader> _pool = new Stack<DataReader>();

        private byte[] _data;
        private int _length;
        private int _bitPos;

        private DataReader() { }

        public static DataReader Get(ByteBuffer buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            return Get(buffer.InternalBuffer, buffer.Length);
        }

        public static DataReader Get(byte[] data, int length)
        {
            DataReader r = null;
            lock (_pool)
            {
                if (_pool.Count > 0)
                    r = _pool.Pop();
            }
            r = r ?? new DataReader();
            r._data = data;
            r._length = length;
            r._bitPos = 0;
            return r;
        }

        public void Dispose()
        {
            if (_data == null)
                return;
            _data = null;
            lock (_pool)
                _pool.Push(this);
        }

        public ReaderState State => new ReaderState { BitPosition = _bitPos };

        public ReaderState GetState() => State;

        public void SetState(ReaderState state)
        {
            _bitPos = state.BitPosition;
        }

        /// <summary>Bytes not read yet (a partly read byte counts as read).</summary>
        public int BytesRemaining => _length - (_bitPos + 7) / 8;

        public uint ReadBits(int bits)
        {
            if (bits < 1 || bits > 32)
                throw new ArgumentOutOfRangeException(nameof(bits));
            if (_data == null)
                throw new ObjectDisposedException(nameof(DataReader));
            if (_bitPos + bits > _length * 8)
                throw new EndOfStreamException("Read past the end of the data");
            ulong value = 0;
            int got = 0;
            while (got < bits)
            {
                int byteIndex = _bitPos >> 3;
                int bitIndex = _bitPos & 7;
                int take = System.Math.Min(8 - bitIndex, bits - got);
                ulong chunk = (ulong)((_data[byteIndex] >> bitIndex) & ((1 << take) - 1));
                value |= chunk << got;
                got += take;
                _bitPos += take;
            }
            return (uint)value;
        }

        public bool ReadBool() => ReadBits(8) != 0;
        public byte ReadByte() => (byte)ReadBits(8);
        public short ReadInt16() => (short)(ushort)ReadBits(16);
        public ushort ReadUInt16() => (ushort)ReadBits(16);
        public int ReadInt32() => (int)ReadBits(32);
        public uint ReadUInt32() => ReadBits(32);

        /// <summary>Reads a full Int32 and clamps it to [min, max].</summary>
        public int ReadInt32(int min, int max)
        {
            int v = ReadInt32();
            if (v < min) return min;
            if (v > max) return max;
            return v;
        }

        public double ReadDouble()
        {
            ulong lo = ReadBits(32);
            ulong hi = ReadBits(32);
            return BitConverter.Int64BitsToDouble((long)(lo | (hi << 32)));
        }

        public float ReadSingle() => BitConverter.Int32BitsToSingle((int)ReadBits(32));

        public void ReadBytes(byte[] dest, int count)
        {
            for (int i = 0; i < count; ++i)
                dest[i] = ReadByte();
        }

        public byte[] ReadBytes(int count)
        {
            byte[] b = new byte[count];
            ReadBytes(b, count);
            return b;
        }

        public string ReadString()
        {
            int n = ReadInt32();
            if (n < 0)
                return null;
            byte[] bytes = ReadBytes(n);
            return Encoding.UTF8.GetString(bytes);
        }

        public uint ReadVarUInt32()
        {
            uint value = 0;
            int shift = 0;
            while (true)
            {
                uint b = ReadBits(8);
                value |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return value;
                shift += 7;
                if (shift > 28)
                    throw new InvalidDataException("Malformed var-int");
            }
        }

        public int ReadVarInt32()
        {
            uint z = ReadVarUInt32();
            return (int)(z >> 1) ^ -(int)(z & 1);
        }

        public ushort ReadVarUInt16() => (ushort)ReadVarUInt32();
        public short ReadVarInt16() => (short)ReadVarInt32();

        public float ReadSingle(float precision) => ReadVarInt32() * precision;

        public float ReadSingle(float min, float max, float precision)
        {
            uint steps = DataWriter.RangeSteps(min, max, precision);
            uint index = ReadBits(DataWriter.BitsFor(steps));
            float v = min + index * precision;
            return v > max ? max : v;
        }

        public byte ReadByteDelta(byte prev) => ReadBool() ? ReadByte() : prev;

        public short ReadInt16Delta(short prev, bool varInt)
        {
            if (!ReadBool()) return prev;
            return varInt ? ReadVarInt16() : ReadInt16();
        }

        public ushort ReadUInt16Delta(ushort prev, bool varInt)
        {
            if (!ReadBool()) return prev;
            return varInt ? ReadVarUInt16() : ReadUInt16();
        }

        public int ReadInt32Delta(int prev, bool varInt)
        {
            if (!ReadBool()) return prev;
            return varInt ? ReadVarInt32() : ReadInt32();
        }

        public uint ReadUInt32Delta(uint prev, bool varInt)
        {
            if (!ReadBool()) return prev;
            return varInt ? ReadVarUInt32() : ReadUInt32();
        }

        public double ReadDoubleDelta(double prev) => ReadBool() ? ReadDouble() : prev;

        public string ReadStringDelta(string prev) => ReadBool() ? ReadString() : prev;

        public float ReadSingleDelta(float prev, float precision, bool varInt)
        {
            if (!ReadBool()) return prev;
            int v = varInt ? ReadVarInt32() : ReadInt32();
            return v * precision;
        }
    }
}
