// Stand-in for UnityEngine.Texture2D's image data and TextureFormat (Unity is not on this machine): plain, nothing is drawn; a texture keeps the image it loads and gives it back encoded, or a blank PNG of its size when it holds none.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24,
        ARGB32
    }

    public partial class Texture2D
    {
        byte[] imageData;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        /// <summary>
        /// Only the size is read from the PNG or JPEG header, and the bytes are kept. Unity decodes
        /// the pixels.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (data == null || !(readPngSize(data, out w, out h) || readJpegSize(data, out w, out h)))
            {
                return false;
            }
            imageData = (byte[])data.Clone();
            width = w;
            height = h;
            return true;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            // No pixels are read from the screen or render target. The kept image is dropped, so a
            // later encode gives a blank PNG of the texture's size.
            imageData = null;
        }

        public byte[] EncodeToPNG()
        {
            // The loaded bytes come back unchanged, so a JPEG that was loaded is returned as JPEG.
            // Unity re-encodes the pixels as PNG.
            return imageData != null ? (byte[])imageData.Clone() : BlankPng.encode(width, height);
        }

        public byte[] EncodeToJPG()
        {
            // This returns PNG bytes, not JPEG as Unity does.
            return EncodeToPNG();
        }

        static bool readPngSize(byte[] data, out int w, out int h)
        {
            w = h = 0;
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i])
                {
                    return false;
                }
            }
            w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        static bool readJpegSize(byte[] data, out int w, out int h)
        {
            w = h = 0;
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                return false;
            }
            int i = 2;
            while (i + 9 < data.Length)
            {
                if (data[i] != 0xFF)
                {
                    return false;
                }
                byte marker = data[i + 1];
                int length = (data[i + 2] << 8) | data[i + 3];
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    h = (data[i + 5] << 8) | data[i + 6];
                    w = (data[i + 7] << 8) | data[i + 8];
                    return true;
                }
                i += 2 + length;
            }
            return false;
        }
    }

    static class BlankPng
    {
        static uint[] crcTable;

        public static byte[] encode(int width, int height)
        {
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            writeInt(header, 0, width);
            writeInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            writeChunk(png, "IHDR", header);
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++)
                {
                    z.Write(row, 0, row.Length);
                }
            }
            writeChunk(png, "IDAT", pixels.ToArray());
            writeChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void writeInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static void writeChunk(Stream output, string type, byte[] data)
        {
            var chunk = new byte[8 + data.Length];
            writeInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            Array.Copy(data, 0, chunk, 8, data.Length);
            output.Write(chunk, 0, chunk.Length);
            var crc = new byte[4];
            writeInt(crc, 0, (int)crc32(chunk, 4, chunk.Length - 4));
            output.Write(crc, 0, 4);
        }

        static uint crc32(byte[] data, int offset, int count)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    crcTable[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++)
            {
                crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
