// Stands in for UnityEngine.ScreenCapture: a capture writes a blank (black) PNG of the screen's size, as the game expects a file.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>Captures keeps the written paths until Simulation.Reset.</summary>
    public static class ScreenCapture
    {
        public static readonly List<string> Captures = new List<string>();

        static ScreenCapture()
        {
            Simulation.WasReset += () => Captures.Clear();
        }

        /// <summary>A relative file name is written under persistentDataPath, as on a device.</summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            // The file is black and written at once, while Unity writes the rendered frame, and
            // only after the frame ends.
            File.WriteAllBytes(path, BlankPng(Screen.width, Screen.height));
            Captures.Add(path);
        }

        // An 8-bit grayscale PNG whose rows are all zero.
        private static byte[] BlankPng(int width, int height)
        {
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                var row = new byte[width + 1];
                for (int y = 0; y < height; y++)
                    zlib.Write(row, 0, row.Length);
            }

            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
                chunk[i] = (byte)type[i];
            data.CopyTo(chunk, 4);

            var number = new byte[4];
            WriteBigEndian(number, 0, data.Length);
            png.Write(number, 0, 4);
            png.Write(chunk, 0, chunk.Length);
            WriteBigEndian(number, 0, (int)Crc(chunk));
            png.Write(number, 0, 4);
        }

        private static uint Crc(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc ^ 0xFFFFFFFF;
        }

        private static void WriteBigEndian(byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }
    }
}
