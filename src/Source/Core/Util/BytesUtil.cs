/*
 * Writes integers into a byte array in big-endian order, most significant byte first. A write is
 * skipped silently if the array is null or its last byte would fall past the end.
 */
namespace Source.Core.Util
{
    public static class BytesUtility
    {
        public static void SetBytesInt(byte[] bytes, int value, int offset)
        {
            if (bytes != null && offset + 3 < bytes.Length)
            {
                // For example, 0x01020304 at offset 0 gives the bytes 01 02 03 04.
                bytes[offset] = (byte)(value >> 24);
                bytes[offset + 1] = (byte)(value >> 16);
                bytes[offset + 2] = (byte)(value >> 8);
                bytes[offset + 3] = (byte)value;
            }
        }

        public static void SetBytesShort(byte[] bytes, int value, int offset)
        {
            if (bytes != null && offset + 1 < bytes.Length)
            {
                // Only the low 16 bits of value are kept, so 0x12345 stores the bytes 23 45.
                bytes[offset]   = (byte)(value >> 8);
                bytes[offset+1] = (byte)value;
            }
        }

        public static void SetByte(byte[] bytes, byte value, int offset)
        {
            if(bytes != null && offset < bytes.Length)
            {
                bytes[offset] = value;
            }
        }
    }
}
