// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture, ImageConversion): pixels in memory, PNG/JPEG through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }

    public partial class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get => m_Width; set => throw new Exception("Not implemented. Use Reinitialize/Resize instead."); }
        public virtual int height { get => m_Height; set => throw new Exception("Not implemented. Use Reinitialize/Resize instead."); }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public virtual bool isReadable => true;
    }

    // Pixels are stored row by row from the bottom row up, as Unity does.
    public partial class Texture2D : Texture
    {
        Color32[] m_Pixels;
        bool m_Readable = true;
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; } = 1;
        public override bool isReadable => m_Readable;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must be non-negative");
            Init(width, height, textureFormat, mipChain);
        }

        void Init(int w, int h, TextureFormat f, bool mip)
        {
            // mipmapCount follows Unity's rule (256x64 gives 1 + floor(log2 256) = 9), but only
            // the full-size level of pixels is kept.
            m_Width = w; m_Height = h; format = f; mipmapCount = mip ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(w, h)), 2)) : 1;
            m_Pixels = new Color32[w * h];
            var fill = new Color32(205, 205, 205, 205); // Unity's fresh texture is grey-ish
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = fill;
        }
        internal void SetRaw(int w, int h, TextureFormat f, Color32[] pixels) { m_Width = w; m_Height = h; format = f; m_Pixels = pixels; }
        internal Color32[] Raw => m_Pixels;

        internal static Texture2D Filled(int w, int h, Color32 c, string name)
        {
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = name };
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }

        int Wrap(int v, int size)
        {
            if (size <= 0) return 0;
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp: return Math.Max(0, Math.Min(size - 1, v));
                case TextureWrapMode.Mirror:
                    { int p = ((v % (2 * size)) + 2 * size) % (2 * size); return p < size ? p : 2 * size - 1 - p; }
                case TextureWrapMode.MirrorOnce: { int a = v < 0 ? -v - 1 : v; return Math.Min(size - 1, a); }
                default: return ((v % size) + size) % size;
            }
        }
        void CheckReadable() { if (!m_Readable) throw new ArgumentException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts."); }

        public Color GetPixel(int x, int y) { CheckReadable(); if (m_Pixels.Length == 0) return new Color(0, 0, 0, 0); return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)]; }
        /// <summary>
        /// The mip level is ignored and the full-size pixels are read, whereas Unity reads the
        /// given level; the other miplevel overloads below likewise act on the full-size pixels
        /// only.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);
        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckReadable(); CheckBlock(x, y, blockWidth, blockHeight);
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            return r;
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) => GetPixels(x, y, blockWidth, blockHeight);
        public Color32[] GetPixels32() { CheckReadable(); return (Color32[])m_Pixels.Clone(); }
        public Color32[] GetPixels32(int miplevel) => GetPixels32();

        public void SetPixel(int x, int y, Color color) { CheckReadable(); if (m_Pixels.Length == 0) return; m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)] = color; }
        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckReadable(); CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) => SetPixels(x, y, blockWidth, blockHeight, colors);
        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            CheckReadable(); CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++) Array.Copy(colors, j * blockWidth, m_Pixels, (y + j) * m_Width + x, blockWidth);
        }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel) => SetPixels32(x, y, blockWidth, blockHeight, colors);
        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + "," + y + "," + w + "," + h + " in " + m_Width + "x" + m_Height + ")");
        }

        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);
        /// <summary>
        /// Nothing is uploaded and no mipmaps are rebuilt, since the pixel array itself is what
        /// later reads use; only makeNoLongerReadable has an effect, after which every pixel read
        /// or write throws from CheckReadable.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) m_Readable = false; }

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, format, mipmapCount > 1);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            if (width < 0 || height < 0) return false;
            m_Width = width; m_Height = height; this.format = format; m_Pixels = new Color32[width * height];
            return true;
        }

        // Copies from the active render target; nothing is rendered here, so the area reads the target's clear colour.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            CheckReadable();
            var rt = RenderTexture.active;
            int sw = rt != null ? rt.width : Screen.width, sh = rt != null ? rt.height : Screen.height;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int dx = destX + i, dy = destY + j, px = sx + i, py = sy + j;
                    if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height || px < 0 || py < 0 || px >= sw || py >= sh) continue;
                    m_Pixels[dy * m_Width + dx] = rt != null ? rt.ClearColor : new Color32(0, 0, 0, 255);
                }
        }
    }

    public partial class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        internal Color32 ClearColor = new Color32(0, 0, 0, 255);
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public override int width { get => m_Width; set => m_Width = value; }
        public override int height { get => m_Height; set => m_Height = value; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; }
        public RenderTexture(RenderTexture other) : this(other.width, other.height, other.depth, other.format) { }
        bool created;
    }

    public static partial class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new NullReferenceException("tex");
            if (data == null || data.Length == 0) return false;
            // When the data is not PNG or JPG, or fails to decode, false is returned and the
            // texture keeps its size and pixels, unlike Unity, which replaces the texture with a
            // small question-mark image.
            if (!ImageCodec.TryDecode(data, out int w, out int h, out Color32[] px, out bool hasAlpha)) return false;
            tex.SetRaw(w, h, hasAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24, px);
            if (markNonReadable) tex.Apply(false, true);
            return true;
        }
        public static byte[] EncodeToPNG(this Texture2D tex) => ImageCodec.Encode(tex, ImageFormat.Png, 0);
        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => ImageCodec.Encode(tex, ImageFormat.Jpeg, Math.Max(1, Math.Min(100, quality)));
    }

    // PNG/JPEG codec over System.Drawing (libgdiplus on Mono).
    internal static class ImageCodec
    {
        static readonly object s_Lock = new object();
        public static bool TryDecode(byte[] data, out int w, out int h, out Color32[] pixels, out bool hasAlpha)
        {
            w = h = 0; pixels = null; hasAlpha = false;
            bool png = data.Length > 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            bool jpg = data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            if (!png && !jpg) return false; // Unity's LoadImage reads PNG and JPG only
            try
            {
                lock (s_Lock)
                    using (var ms = new MemoryStream(data))
                    using (var img = Image.FromStream(ms))
                    using (var bmp = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb))
                    {
                        using (var g = Graphics.FromImage(bmp))
                        {
                            g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                            g.DrawImage(img, new System.Drawing.Rectangle(0, 0, img.Width, img.Height));
                        }
                        w = bmp.Width; h = bmp.Height;
                        hasAlpha = png && (img.PixelFormat & PixelFormat.Alpha) != 0 || png && ((img.Flags & (int)ImageFlags.HasAlpha) != 0);
                        var raw = new byte[w * h * 4];
                        var bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                        try
                        {
                            for (int y = 0; y < h; y++) Marshal.Copy(bd.Scan0 + y * bd.Stride, raw, y * w * 4, w * 4);
                        }
                        finally { bmp.UnlockBits(bd); }
                        pixels = new Color32[w * h];
                        for (int y = 0; y < h; y++)
                        {
                            int src = y * w * 4, dst = (h - 1 - y) * w; // image rows top-down, Unity rows bottom-up
                            for (int x = 0; x < w; x++, src += 4)
                                pixels[dst + x] = new Color32(raw[src + 2], raw[src + 1], raw[src], hasAlpha ? raw[src + 3] : (byte)255);
                        }
                        return true;
                    }
            }
            catch (Exception) { pixels = null; return false; }
        }

        public static byte[] Encode(Texture2D tex, ImageFormat fmt, int quality)
        {
            if (tex == null) throw new NullReferenceException("tex");
            if (!tex.isReadable) throw new ArgumentException("Texture '" + tex.name + "' is not readable; it cannot be encoded.");
            int w = tex.width, h = tex.height;
            if (w == 0 || h == 0) return null;
            var px = tex.Raw;
            var raw = new byte[w * h * 4];
            bool jpeg = fmt.Guid == ImageFormat.Jpeg.Guid;
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w, dst = y * w * 4;
                for (int x = 0; x < w; x++, dst += 4)
                {
                    var c = px[src + x];
                    raw[dst] = c.b; raw[dst + 1] = c.g; raw[dst + 2] = c.r; raw[dst + 3] = jpeg ? (byte)255 : c.a;
                }
            }
            lock (s_Lock)
                using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
                {
                    var bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    try { for (int y = 0; y < h; y++) Marshal.Copy(raw, y * w * 4, bd.Scan0 + y * bd.Stride, w * 4); }
                    finally { bmp.UnlockBits(bd); }
                    using (var ms = new MemoryStream())
                    {
                        if (jpeg)
                        {
                            using (var rgb = bmp.Clone(new System.Drawing.Rectangle(0, 0, w, h), PixelFormat.Format24bppRgb))
                            {
                                var codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
                                var ep = new EncoderParameters(1);
                                ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                                rgb.Save(ms, codec, ep);
                            }
                        }
                        else bmp.Save(ms, ImageFormat.Png);
                        return ms.ToArray();
                    }
                }
        }
    }
}
