// Stand-in for Unity: textures with pixels (Texture, Texture2D, RenderTexture), GPU readback, NativeArray, PNG encoding.
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2 }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        // What the GPU holds: RGBA8 rows from the bottom, null while blank.
        internal byte[] gpu;

        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;

        internal static byte[] ToBytes(Color c)
        {
            return new[] { ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a) };
        }

        internal static byte ToByte(float v) => (byte)MathF.Round(Math.Clamp(v, 0f, 1f) * 255f);
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture2D: size must be positive");
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get; }

        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Texture2D.SetPixels: wrong pixel count");
            Array.Copy(colors, pixels, pixels.Length);
        }

        // Uploads the pixels: what Graphics.Blit and readbacks see.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // Both arguments are ignored in this stub: no mip levels are built, and with
            // makeNoLongerReadable set to true the pixels stay readable and writable, whereas
            // Unity then drops the CPU copy.
            byte[] data = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                data[i * 4] = ToByte(c.r);
                data[i * 4 + 1] = ToByte(c.g);
                data[i * 4 + 2] = ToByte(c.b);
                data[i * 4 + 3] = ToByte(c.a);
            }
            gpu = data;
        }

        // Outside coordinates clamp or repeat by the wrap mode.
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Math.Clamp(x, 0, width - 1);
                y = Math.Clamp(y, 0, height - 1);
            }
            else
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            return y * width + x;
        }
    }

    public class RenderTexture : Texture
    {
        internal bool created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // The depth, format and readWrite arguments are ignored, so every render texture here
            // holds plain RGBA8 bytes with no depth buffer, unlike Unity, which allocates the
            // requested format and depth.
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;

        public bool Create()
        {
            created = true;
            return true;
        }

        public void Release()
        {
            created = false;
            gpu = null;
        }

        // Only level 0 is kept, so there is nothing to derive.
        public void GenerateMips()
        {
        }

        internal byte[] Pixels()
        {
            created = true;
            return gpu ??= new byte[width * height * 4];
        }
    }

    public static class ImageConversion
    {
        static readonly uint[] crcTable = CrcTable();

        // A PNG (8-bit RGBA) from RGBA8 pixels whose rows run from the bottom, as Unity's are.
        public static byte[] EncodeArrayToPNG(Array array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0)
        {
            // This stub throws for every format except the two RGBA8 ones, while Unity's encoder
            // also accepts other graphics formats.
            if (format != GraphicsFormat.R8G8B8A8_SRGB && format != GraphicsFormat.R8G8B8A8_UNorm)
            {
                throw new ArgumentException("EncodeArrayToPNG: only RGBA8 formats are supported");
            }
            byte[] src = array as byte[];
            if (src == null)
            {
                src = new byte[Buffer.ByteLength(array)];
                Buffer.BlockCopy(array, 0, src, 0, src.Length);
            }
            int w = (int)width, h = (int)height, stride = rowBytes > 0 ? (int)rowBytes : w * 4;
            if (src.Length < stride * (h - 1) + w * 4) throw new ArgumentException("EncodeArrayToPNG: array too small");

            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                for (int row = h - 1; row >= 0; row--)
                {
                    z.WriteByte(0);
                    z.Write(src, row * stride, w * 4);
                }
            }

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            BigEndian(header, 0, (uint)w);
            BigEndian(header, 4, (uint)h);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(MemoryStream png, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            png.Write(head);
            png.Write(data);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = crcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            byte[] tail = new byte[4];
            BigEndian(tail, 0, crc ^ 0xFFFFFFFFu);
            png.Write(tail);
        }

        static void BigEndian(byte[] to, int at, uint v)
        {
            to[at] = (byte)(v >> 24);
            to[at + 1] = (byte)(v >> 16);
            to[at + 2] = (byte)(v >> 8);
            to[at + 3] = (byte)v;
        }

        static uint[] CrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}

namespace UnityEngine.Rendering
{
    // Completes at once with the texture's pixels (blank ones read as zeros).
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat,
            Action<AsyncGPUReadbackRequest> callback = null)
        {
            AsyncGPUReadbackRequest request = new AsyncGPUReadbackRequest(Read(src, mipIndex, dstFormat));
            callback?.Invoke(request);
            return request;
        }

        static byte[] Read(Texture src, int mipIndex, TextureFormat format)
        {
            // Any mip but 0, and any format but RGBA32 or Alpha8, gives a failed request here,
            // whereas Unity can read other mip levels and convert to many more formats.
            if (src == null || mipIndex != 0) return null;
            if (format == TextureFormat.RGBA32) return src.gpu != null ? (byte[])src.gpu.Clone() : new byte[src.width * src.height * 4];
            byte[] rgba = src.gpu ?? new byte[src.width * src.height * 4];
            if (format != TextureFormat.Alpha8) return null;
            byte[] alpha = new byte[rgba.Length / 4];
            for (int i = 0; i < alpha.Length; i++) alpha[i] = rgba[i * 4 + 3];
            return alpha;
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        readonly byte[] data;

        internal AsyncGPUReadbackRequest(byte[] data)
        {
            this.data = data;
        }

        public bool done => true;
        public bool hasError => data == null;

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            if (data == null) throw new InvalidOperationException("AsyncGPUReadbackRequest: the request failed");
            // A view on the request's buffer, as in Unity.
            if (data is T[] same) return new NativeArray<T>(same);
            // For any element type other than the stored one, this stub returns a copy, so writes
            // through it never reach the request's buffer, unlike Unity's reinterpreted view.
            return new NativeArray<T>(MemoryMarshal.Cast<byte, T>(data).ToArray());
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 4, R8G8B8A8_UNorm = 8 }
}

namespace Unity.Collections
{
    /// <summary>
    /// This wraps a managed array and has no allocator and no Dispose, unlike Unity's NativeArray,
    /// which owns unmanaged memory that must be disposed.
    /// </summary>
    public struct NativeArray<T> where T : struct
    {
        readonly T[] items;

        internal NativeArray(T[] items)
        {
            this.items = items;
        }

        public int Length => items?.Length ?? 0;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public T[] ToArray() => (T[])items.Clone();
    }
}
