// Stands in for the Unity engine: UnityEngine.Texture2D (keeps a pixel buffer).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        internal Texture2D() : this(1, 1)
        {
        }

        public TextureFormat format { get; private set; }

        public bool Resize(int width, int height)
        {
            base.width = width;
            base.height = height;
            pixels = new Color[width * height];
            return true;
        }

        /// <summary>
        /// Coordinates outside the texture are always clamped here, whereas Unity repeats or clamps
        /// them by the texture's wrap mode, and repeats them by default.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }

        public Color GetPixelBilinear(float u, float v)
        {
            var x = u * width - 0.5f;
            var y = v * height - 0.5f;
            var x0 = Mathf.FloorToInt(x);
            var y0 = Mathf.FloorToInt(y);
            var fx = x - x0;
            var fy = y - y0;
            var bottom = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var top = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.LerpUnclamped(bottom, top, fy);
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// The mip level is ignored, since no mipmaps are kept, so this always returns the
        /// full-size pixels.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color32[] GetPixels32() => Array.ConvertAll(pixels, c => (Color32)c);
        public void SetPixels(Color[] colors) => SetPixels(colors, 0);
        public void SetPixels(Color[] colors, int miplevel) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));

        /// <summary>
        /// This does nothing, since the pixel buffer is read directly, whereas Unity uploads the
        /// changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>Copies from RenderTexture.active (the stand-in draws nothing, so the pixels are its clear colour).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var src = RenderTexture.active;
            for (var y = 0; y < (int)source.height; y++)
                for (var x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, src != null ? src.GetPixel((int)source.x + x, (int)source.y + y) : Color.black);
        }

        /// <summary>An uncompressed-deflate PNG of the pixels (RGBA, 8 bits).</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (var y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (var x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteInt(header, width);
            WriteInt(header, height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", ZlibCompress(raw.ToArray()));
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] ZlibCompress(byte[] data)
        {
            var ms = new MemoryStream();
            using (var z = new ZLibStream(ms, CompressionLevel.Fastest, true))
                z.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        static void WriteInt(Stream s, int v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);

        static void Chunk(Stream png, string type, byte[] data)
        {
            WriteInt(png, data.Length);
            var body = new byte[4 + data.Length];
            for (var i = 0; i < 4; i++)
                body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            png.Write(body, 0, body.Length);
            WriteInt(png, (int)Crc(body));
        }

        static uint Crc(byte[] bytes)
        {
            var c = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                c ^= b;
                for (var k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFFu;
        }
    }
}
