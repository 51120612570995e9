// Stand-in for the Neon engine's Neon.Core.Utils.ByteBuffer: a pooled, growable byte array that
// DataWriter writes into and DataReader reads from.
using System;
using System.Collections.Generic;

namespace Neon.Core.Utils
{
    public sealed class ByteBuffer : IDisposable
    {
        private static readonly Stack<ByteBuffer> _pool = new Stack<ByteBuffer>();

        private byte[] _buffer = new byte[64];

        public byte[] InternalBuffer => _buffer;

        public int Length { get; set; }

        private ByteBuffer() { }

        public static ByteBuffer Get()
        {
            ByteBuffer b = null;
            lock (_pool)
            {
                if (_pool.Count > 0)
                    b = _pool.Pop();
            }
            b = b ?? new ByteBuffer();
            b.Length = 0;
            return b;
        }

        public static ByteBuffer Get(byte[] data, int length)
        {
            ByteBuffer b = Get();
            b.EnsureCapacity(length);
            Buffer.BlockCopy(data, 0, b._buffer, 0, length);
            b.Length = length;
            return b;
        }

        public void EnsureCapacity(int capacity)
        {
            if (_buffer.Length >= capacity)
                return;
            int size = _buffer.Length;
            while (size < capacity)
                size *= 2;
            Array.Resize(ref _buffer, size);
        }

        public void Dispose()
        {
            Length = 0;
            lock (_pool)
                _pool.Push(this);
        }
    }
}
