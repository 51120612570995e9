// Stand-in for Unity's UnityEngine.ImageConversion: encodes a Texture2D's kept pixels as a real PNG
// file (8-bit RGBA, rows from the top as PNG wants; Unity's row 0 is the bottom one).
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>
        /// Every texture comes out as 8-bit RGBA, since the stub keeps no texture format.
        /// </summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            Color32[] pixels = tex.GetPixels32();
            int w = tex.width, h = tex.height;
            var image = new MemoryStream();
            using (var z = new ZLibStream(image, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + 4 * w];  // filter byte 0, then RGBA
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = pixels[y * w + x];
                        row[1 + 4 * x] = c.r; row[2 + 4 * x] = c.g; row[3 + 4 * x] = c.b; row[4 + 4 * x] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, (uint)w); BigEndian(header, 4, (uint)h);
            header[8] = 8; header[9] = 6;  // 8 bits a channel, RGBA
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", image.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            BigEndian(buf, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
            data.CopyTo(buf, 8);
            BigEndian(buf, 8 + data.Length, Crc32(buf, 4, 4 + data.Length));
            s.Write(buf, 0, buf.Length);
        }

        private static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        internal static uint Crc32(byte[] data, int start, int count)
        {
            uint crc = 0xFFFFFFFFu;
            for (int i = start; i < start + count; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}
