// Stand-in for NetcodeIO.NET's NetcodeIO.NET.Utils.IO.ByteArrayReaderWriter: a pooled little-endian
// reader/writer over a fixed byte array (the token's user data).
using System;
using System.Collections.Generic;
using System.IO;

namespace NetcodeIO.NET.Utils.IO
{
    public sealed class ByteArrayReaderWriter : IDisposable
    {
        private static readonly Stack<ByteArrayReaderWriter> _pool = new Stack<ByteArrayReaderWriter>();

        private MemoryStream _stream;
        private BinaryReader _reader;
        private BinaryWriter _writer;

        private ByteArrayReaderWriter() { }

        public static ByteArrayReaderWriter Get(byte[] data)
        {
            ByteArrayReaderWriter rw = null;
            lock (_pool)
            {
                if (_pool.Count > 0)
                    rw = _pool.Pop();
            }
            rw = rw ?? new ByteArrayReaderWriter();
            rw._stream = new MemoryStream(data, 0, data.Length, true, true);
            rw._reader = new BinaryReader(rw._stream);
            rw._writer = new BinaryWriter(rw._stream);
            return rw;
        }

        public long ReadPosition => _stream.Position;
        public long WritePosition => _stream.Position;

        public void SeekRead(long pos) => _stream.Position = pos;
        public void SeekWrite(long pos) => _stream.Position = pos;

        public void Write(byte value) => _writer.Write(value);
        public void Write(short value) => _writer.Write(value);
        public void Write(ushort value) => _writer.Write(value);
        public void Write(int value) => _writer.Write(value);
        public void Write(uint value) => _writer.Write(value);
        public void Write(long value) => _writer.Write(value);
        public void Write(ulong value) => _writer.Write(value);
        public void Write(byte[] data) => _writer.Write(data);
        public void Write(byte[] data, int length) => _writer.Write(data, 0, length);

        public byte ReadByte() => _reader.ReadByte();
        public short ReadInt16() => _reader.ReadInt16();
        public ushort ReadUInt16() => _reader.ReadUInt16();
        public int ReadInt32() => _reader.ReadInt32();
        public uint ReadUInt32() => _reader.ReadUInt32();
        public long ReadInt64() => _reader.ReadInt64();
        public ulong ReadUInt64() => _reader.ReadUInt64();

        public byte[] ReadBytes(int length)
        {
            byte[] b = _reader.ReadBytes(length);
            if (b.Length != length)
                throw new EndOfStreamException();
            return b;
        }

        public void ReadBytesIntoBuffer(byte[] dest, int length)
        {
            byte[] b = ReadBytes(length);
            Buffer.BlockCopy(b, 0, dest, 0, length);
        }

        public void Dispose()
        {
            if (_stream == null)
                return;
            _writer.Flush();
            _stream = null;
            _reader = null;
            _writer = null;
            lock (_pool)
                _pool.Push(this);
        }
    }
}
