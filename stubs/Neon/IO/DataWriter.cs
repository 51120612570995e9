// Stand-in for the Neon engine's Neon.Core.IO.DataWriter and IDataWriter: a bit stream written into a
// ByteBuffer. DataReader reads back, value for value, what this writes.
// Encoding: fixed-width values are written least significant bit first, so that from a byte boundary
// bytes, Bool (one byte, 0 or 1), Int16/32 and strings (an Int32 byte count, -1 for null, and UTF-8 bytes)
// come out as NetcodeIO's ByteArrayReaderWriter reads them (the game writes connect tokens' user data with
// this writer); var-ints are 7-bit groups with a continuation bit (signed ones zig-zag encoded);
// quantised floats are var-ints of value/precision;
// ranged floats are (value - min)/precision in as many bits as the range needs; a delta is a
// "changed" Bool followed, when changed, by the value (as a var-int when asked to).
using System;
using System.Collections.Generic;
using System.Text;
using Neon.Core.Utils;

namespace Neon.Core.IO
{
    public interface IDataWriter
    {
        void WriteBits(uint value, int bits);
        void WriteBool(bool value);
        void WriteByte(byte value);
        void WriteInt16(short value);
        void WriteUInt16(ushort value);
        void WriteInt32(int value);
        void WriteUInt32(uint value);
        void WriteDouble(double value);
        void WriteString(string value);
        void WriteBytes(byte[] data, int count);
        void WriteVarInt16(short value);
        void WriteVarUInt16(ushort value);
        void WriteVarInt32(int value);
        void WriteVarUInt32(uint value);
        void WriteSingle(float value);
        void WriteSingle(float value, float precision);
        void WriteSingle(float value, float min, float max, float precision);
        void WriteByteDelta(byte prev, byte value);
        void WriteInt16Delta(short prev, short value, bool varInt);
        void WriteUInt16Delta(ushort prev, ushort value, bool varInt);
        void WriteInt32Delta(int prev, int value, bool varInt);
        void WriteUInt32Delta(uint prev, uint value, bool varInt);
        void WriteDoubleDelta(double prev, double value);
        void WriteStringDelta(string prev, string value);
        void WriteSingleDelta(float prev, float value, float precision, bool varInt);
    }

    public sealed class DataWriter : IDataWriter, IDisposable
    {
        private static readonly Stack<DataWriter> _pool = new Stack<DataWriter>();

        private ByteBuffer _buffer;
        private int _bytePos;
        private ulong _scratch;
        private int _scratchBits;

        private DataWriter() { }

        /// <summary>A writer that appends to the buffer; Flush() updates the buffer's Length.</summary>
        public static DataWriter Get(ByteBuffer buffer)
        {
            DataWriter w = null;
            lock (_pool)
            {
                if (_pool.Count > 0)
                    w = _pool.Pop();
            }
            w = w ?? new DataWriter();
            w._buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
            w._bytePos = buffer.Length;
            w._scratch = 0;
            w._scratchBits = 0;
            return w;
        }

        public ByteBuffer Buffer => _buffer;

        /// <summary>Bits written so far, counted from the start of the buffer.</summary>
        public int BitPosition => _bytePos * 8 + _scratchBits;

        public void Flush()
        {
            while (_scratchBits > 0)
            {
                PutByte((byte)_scratch);
                _scratch >>= 8;
                _scratchBits = System.Math.Max(0, _scratchBits - 8);
            }
            _scratch = 0;
            _buffer.Length = _bytePos;
        }

        public void Dispose()
        {
            if (_buffer == null)
                return;
            Flush();
            _buffer = null;
            lock (_pool)
                _pool.Push(this);
        }

        private void PutByte(byte b)
        {
            _buffer.EnsureCapacity(_bytePos + 1);
            _buffer.InternalBuffer[_bytePos++] = b;
        }

        public void WriteBits(uint value, int bits)
        {
            if (bits < 1 || bits > 32)
                throw new ArgumentOutOfRangeException(nameof(bits));
            if (_buffer == null)
                throw new ObjectDisposedException(nameof(DataWriter));
            ulong mask = bits == 32 ? 0xFFFFFFFFUL : ((1UL << bits) - 1);
            _scratch |= ((ulong)value & mask) << _scratchBits;
            _scratchBits += bits;
            while (_scratchBits >= 8)
            {
                PutByte((byte)_scratch);
                _scratch >>= 8;
                _scratchBits -= 8;
            }
        }

        public void WriteBool(bool value) => WriteBits(value ? 1u : 0u, 8);
        public void WriteByte(byte value) => WriteBits(value, 8);
        public void WriteInt16(short value) => WriteBits((ushort)value, 16);
        public void WriteUInt16(ushort value) => WriteBits(value, 16);
        public void WriteInt32(int value) => WriteBits((uint)value, 32);
        public void WriteUInt32(uint value) => WriteBits(value, 32);

        public void WriteDouble(double value)
        {
            ulong bits = (ulong)BitConverter.DoubleToInt64Bits(value);
            WriteBits((uint)bits, 32);
            WriteBits((uint)(bits >> 32), 32);
        }

        public void WriteSingle(float value) => WriteBits((uint)BitConverter.SingleToInt32Bits(value), 32);

        public void WriteBytes(byte[] data, int count)
        {
            for (int i = 0; i < count; ++i)
                WriteByte(data[i]);
        }

        public void WriteString(string value)
        {
            if (value == null)
            {
                WriteInt32(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteInt32(bytes.Length);
            WriteBytes(bytes, bytes.Length);
        }

        public void WriteVarUInt32(uint value)
        {
            do
            {
                uint group = value & 0x7F;
                value >>= 7;
                WriteBits(value != 0 ? group | 0x80 : group, 8);
            } while (value != 0);
        }

        public void WriteVarInt32(int value) => WriteVarUInt32((uint)((value << 1) ^ (value >> 31)));
        public void WriteVarUInt16(ushort value) => WriteVarUInt32(value);
        public void WriteVarInt16(short value) => WriteVarInt32(value);

        public void WriteSingle(float value, float precision)
        {
            WriteVarInt32(Quantize(value, precision));
        }

        public void WriteSingle(float value, float min, float max, float precision)
        {
            if (value < min) value = min;
            if (value > max) value = max;
            uint steps = RangeSteps(min, max, precision);
            uint index = (uint)System.Math.Round((value - min) / precision);
            if (index > steps) index = steps;
            WriteBits(index, BitsFor(steps));
        }

        internal static int Quantize(float value, float precision)
        {
            return (int)System.Math.Round(value / precision);
        }

        internal static uint RangeSteps(float min, float max, float precision)
        {
            if (max <= min || precision <= 0f)
                throw new ArgumentOutOfRangeException(nameof(precision));
            return (uint)System.Math.Ceiling((max - min) / precision);
        }

        internal static int BitsFor(uint steps)
        {
            int bits = 1;
            while (bits < 32 && (steps >> bits) != 0)
                bits++;
            return bits;
        }

        public void WriteByteDelta(byte prev, byte value)
        {
            WriteBool(prev != value);
            if (prev != value)
                WriteByte(value);
        }

        public void WriteInt16Delta(short prev, short value, bool varInt)
        {
            WriteBool(prev != value);
            if (prev == value)
                return;
            if (varInt) WriteVarInt16(value);
            else WriteInt16(value);
        }

        public void WriteUInt16Delta(ushort prev, ushort value, bool varInt)
        {
            WriteBool(prev != value);
            if (prev == value)
                return;
            if (varInt) WriteVarUInt16(value);
            else WriteUInt16(value);
        }

        public void WriteInt32Delta(int prev, int value, bool varInt)
        {
            WriteBool(prev != value);
            if (prev == value)
                return;
            if (varInt) WriteVarInt32(value);
            else WriteInt32(value);
        }

        public void WriteUInt32Delta(uint prev, uint value, bool varInt)
        {
            WriteBool(prev != value);
            if (prev == value)
                return;
            if (varInt) WriteVarUInt32(value);
            else WriteUInt32(value);
        }

        public void WriteDoubleDelta(double prev, double value)
        {
            bool changed = BitConverter.DoubleToInt64Bits(prev) != BitConverter.DoubleToInt64Bits(value);
            WriteBool(changed);
            if (changed)
                WriteDouble(value);
        }

        public void WriteStringDelta(string prev, string value)
        {
            bool changed = !string.Equals(prev, value, StringComparison.Ordinal);
            WriteBool(changed);
            if (changed)
                WriteString(value);
        }

        public void WriteSingleDelta(float prev, float value, float precision, bool varInt)
        {
            int p = Quantize(prev, precision);
            int v = Quantize(value, precision);
            WriteBool(p != v);
            if (p == v)
                return;
            if (varInt) WriteVarInt32(v);
            else WriteInt32(v);
        }
    }
}
