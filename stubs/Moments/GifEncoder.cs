// Stand-in for Moments' GifEncoder: writes an animated GIF89a file (256-colour palette per frame, LZW).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Moments.Encoder
{
    public class GifEncoder
    {
        private FileStream stream;
        private int width, height;
        private int repeat = -1;
        private int delay;
        private int sample = 10;
        private bool headerWritten;

        /// <summary>
        /// Loop count: -1 plays once, 0 loops forever.
        /// </summary>
        public void SetRepeat(int count)
        {
            repeat = count;
        }

        /// <summary>
        /// Sampling step when building the palette: 1 reads every pixel, larger is faster.
        /// </summary>
        public void SetQuality(int quality)
        {
            sample = Math.Max(1, quality);
        }

        public void SetFrameRate(float fps)
        {
            delay = fps > 0 ? (int)Math.Round(100f / fps) : 0;
        }

        public void ResetSize()
        {
            width = 0;
            height = 0;
        }

        public void Start(string path)
        {
            stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            headerWritten = false;
        }

        public void AddFrame(GifFrame frame)
        {
            if (stream == null)
                throw new InvalidOperationException("GifEncoder.Start was not called.");
            if (width == 0)
            {
                width = frame.Width;
                height = frame.Height;
            }
            if (!headerWritten)
                WriteHeader();

            Color32[] palette;
            byte[] indices = Quantize(frame, out palette);

            // Graphic control extension: frame delay.
            stream.Write(new byte[] { 0x21, 0xF9, 4, 0 }, 0, 4);
            WriteShort(delay);
            stream.Write(new byte[] { 0, 0 }, 0, 2);

            // Image descriptor with a local 256-entry colour table.
            stream.WriteByte(0x2C);
            WriteShort(0);
            WriteShort(0);
            WriteShort(width);
            WriteShort(height);
            stream.WriteByte(0x87);
            for (int i = 0; i < 256; i++)
            {
                Color32 c = i < palette.Length ? palette[i] : new Color32(0, 0, 0, 255);
                stream.WriteByte(c.r);
                stream.WriteByte(c.g);
                stream.WriteByte(c.b);
            }

            stream.WriteByte(8);
            WriteLzw(indices);
        }

        public void Finish()
        {
            if (stream == null)
                return;
            if (!headerWritten)
                WriteHeader();
            stream.WriteByte(0x3B);
            stream.Dispose();
            stream = null;
        }

        private void WriteHeader()
        {
            stream.Write(new byte[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a' }, 0, 6);
            WriteShort(width);
            WriteShort(height);
            stream.Write(new byte[] { 0x70, 0, 0 }, 0, 3);
            if (repeat >= 0)
            {
                stream.Write(new byte[] { 0x21, 0xFF, 11 }, 0, 3);
                foreach (char ch in "NETSCAPE2.0")
                    stream.WriteByte((byte)ch);
                stream.Write(new byte[] { 3, 1 }, 0, 2);
                WriteShort(repeat);
                stream.WriteByte(0);
            }
            headerWritten = true;
        }

        private void WriteShort(int value)
        {
            stream.WriteByte((byte)(value & 0xFF));
            stream.WriteByte((byte)((value >> 8) & 0xFF));
        }

        private static int Key(Color32 c)
        {
            return ((c.r >> 3) << 10) | ((c.g >> 3) << 5) | (c.b >> 3);
        }

        /// <summary>
        /// Palette of the 256 most frequent 15-bit colours (sampled), each pixel mapped to the
        /// nearest entry. Rows are written top first, so the frame's bottom-first rows are flipped.
        /// </summary>
        private byte[] Quantize(GifFrame frame, out Color32[] palette)
        {
            // Colours are picked by how often their 15-bit key appears in the sampled pixels, not
            // by the NeuQuant network the Moments encoder trains, so palettes and file bytes
            // differ from its output.
            var counts = new Dictionary<int, int>();
            Color32[] data = frame.Data;
            for (int i = 0; i < data.Length; i += sample)
            {
                int k = Key(data[i]);
                counts.TryGetValue(k, out int n);
                counts[k] = n + 1;
            }
            var keys = new List<int>(counts.Keys);
            keys.Sort((a, b) => counts[b] != counts[a] ? counts[b].CompareTo(counts[a]) : a.CompareTo(b));
            int size = Math.Min(256, keys.Count);
            palette = new Color32[size];
            for (int i = 0; i < size; i++)
            {
                int k = keys[i];
                palette[i] = new Color32((byte)(((k >> 10) & 31) << 3 | 4), (byte)(((k >> 5) & 31) << 3 | 4), (byte)((k & 31) << 3 | 4), 255);
            }

            var nearest = new Dictionary<int, byte>();
            var indices = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                int src = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = data[src + x];
                    int k = Key(c);
                    if (!nearest.TryGetValue(k, out byte index))
                    {
                        index = Nearest(palette, c);
                        nearest[k] = index;
                    }
                    indices[y * width + x] = index;
                }
            }
            return indices;
        }

        private static byte Nearest(Color32[] palette, Color32 c)
        {
            int best = 0, bestDist = int.MaxValue;
            for (int i = 0; i < palette.Length; i++)
            {
                int dr = palette[i].r - c.r, dg = palette[i].g - c.g, db = palette[i].b - c.b;
                int d = dr * dr + dg * dg + db * db;
                if (d < bestDist)
                {
                    bestDist = d;
                    best = i;
                }
            }
            return (byte)best;
        }

        /// <summary>
        /// Variable-width LZW (minimum code size 8), written in sub-blocks of at most 255 bytes.
        /// </summary>
        private void WriteLzw(byte[] indices)
        {
            const int clear = 256, end = 257;
            var block = new List<byte>(255);
            int bitBuffer = 0, bitCount = 0;

            void Emit(int code, int codeSize)
            {
                bitBuffer |= code << bitCount;
                bitCount += codeSize;
                while (bitCount >= 8)
                {
                    block.Add((byte)(bitBuffer & 0xFF));
                    bitBuffer >>= 8;
                    bitCount -= 8;
                    if (block.Count == 255)
                        FlushBlock(block);
                }
            }

            var table = new Dictionary<int, int>();
            int next = end + 1, codeSize = 9;
            Emit(clear, codeSize);
            int prefix = -1;
            foreach (byte b in indices)
            {
                if (prefix < 0)
                {
                    prefix = b;
                    continue;
                }
                int key = (prefix << 8) | b;
                if (table.TryGetValue(key, out int code))
                {
                    prefix = code;
                    continue;
                }
                Emit(prefix, codeSize);
                if (next < 4096)
                {
                    table[key] = next++;
                    if (next > (1 << codeSize) && codeSize < 12)
                        codeSize++;
                }
                else
                {
                    Emit(clear, codeSize);
                    table.Clear();
                    next = end + 1;
                    codeSize = 9;
                }
                prefix = b;
            }
            if (prefix >= 0)
                Emit(prefix, codeSize);
            Emit(end, codeSize);
            if (bitCount > 0)
                block.Add((byte)(bitBuffer & 0xFF));
            FlushBlock(block);
            stream.WriteByte(0);
        }

        private void FlushBlock(List<byte> block)
        {
            if (block.Count == 0)
                return;
            stream.WriteByte((byte)block.Count);
            stream.Write(block.ToArray(), 0, block.Count);
            block.Clear();
        }
    }
}
