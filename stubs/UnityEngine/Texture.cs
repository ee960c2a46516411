// Stand-in for the Unity engine: Texture and Texture2D keep their pixels in memory; PNG/JPG go through StbImageSharp/StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror }

    public class Texture : Object
    {
        internal int m_Width, m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        Color32[] m_Pixels;
        bool m_Readable = true;
        readonly bool m_MipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// linear is ignored and mipChain is only stored: no mip levels are built, so every call
        /// taking a mip level acts on the full image, unlike Unity, which keeps a separate image
        /// per level.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            m_MipChain = mipChain;
            Reinitialize(width, height);
        }

        public TextureFormat format { get; private set; }

        static Texture2D s_White, s_Black;
        public static Texture2D whiteTexture => s_White ??= Filled(Color.white);

        static Texture2D Filled(Color c)
        {
            var t = new Texture2D(4, 4);
            t.SetPixels(Array.ConvertAll(new Color[16], _ => c));
            return t;
        }

        public bool Reinitialize(int width, int height)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Pixels = new Color32[m_Width * m_Height];
            return true;
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format;
            return Reinitialize(width, height);
        }

        public bool Resize(int width, int height) => Reinitialize(width, height);
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Reinitialize(width, height, format, hasMipMap);

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            } else {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            return y * m_Width + x;
        }

        /// <summary>
        /// Readability is never checked, so a texture made non-readable by Apply or LoadImage still
        /// answers here, whereas Unity throws when pixels of a non-readable texture are read.
        /// </summary>
        public Color GetPixel(int x, int y) => m_Pixels.Length == 0 ? Color.clear : m_Pixels[Index(x, y)];
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
            float tx = fx - x, ty = fy - y;
            Color bottom = Color.Lerp(GetPixel(x, y), GetPixel(x + 1, y), tx), top = Color.Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int miplevel) => GetPixels();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) {
                for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            }
            return result;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color;
        }

        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++) {
                for (int i = 0; i < blockWidth; i++) m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        /// <summary>
        /// Nothing is uploaded here, while Unity's Apply sends the pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { m_Readable = !makeNoLongerReadable; }
        /// <summary>
        /// The pixels and format stay as they are, unlike Unity, which converts the texture to a
        /// compressed format.
        /// </summary>
        public void Compress(bool highQuality) { }

        // Copies from RenderTexture.active; with none, the screen, which shows nothing.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

        /// <summary>
        /// recalculateMipMaps is ignored, as no mip levels exist.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            Color32[] from = rt?.Pixels();
            int sw = rt?.width ?? Screen.width, sh = rt?.height ?? Screen.height;
            for (int j = 0; j < (int)source.height; j++) {
                for (int i = 0; i < (int)source.width; i++) {
                    int sx = (int)source.x + i, sy = (int)source.y + j, dx = destX + i, dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height || sx < 0 || sy < 0 || sx >= sw || sy >= sh) continue;
                    m_Pixels[dy * m_Width + dx] = from != null ? from[sy * sw + sx] : new Color32(0, 0, 0, 255);
                }
            }
        }

        // Images: rows are kept bottom-up, as Unity does; files store them top-down.

        public bool LoadImage(byte[] data) => LoadImage(data, false);

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            ImageResult image;
            try {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception) {
                return false;
            }
            // Unity loads JPG into RGB24 and PNG into ARGB32; here the format follows the decoded
            // file instead, so an opaque PNG becomes RGB24 and an image with alpha becomes RGBA32.
            format = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            Reinitialize(image.Width, image.Height);
            for (int y = 0; y < m_Height; y++) {
                int src = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++, src += 4) m_Pixels[y * m_Width + x] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
            }
            m_Readable = !markNonReadable;
            return true;
        }

        byte[] TopDown(int components)
        {
            var data = new byte[m_Pixels.Length * components];
            int k = 0;
            for (int y = m_Height - 1; y >= 0; y--) {
                for (int x = 0; x < m_Width; x++) {
                    Color32 c = m_Pixels[y * m_Width + x];
                    data[k++] = c.r; data[k++] = c.g; data[k++] = c.b;
                    if (components == 4) data[k++] = c.a;
                }
            }
            return data;
        }

        bool HasAlpha => format != TextureFormat.RGB24;

        public byte[] EncodeToPNG()
        {
            using var stream = new MemoryStream();
            bool alpha = HasAlpha;
            new ImageWriter().WritePng(TopDown(alpha ? 4 : 3), m_Width, m_Height, alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToJPG() => EncodeToJPG(75);

        public byte[] EncodeToJPG(int quality)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(TopDown(3), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, Mathf.Clamp(quality, 1, 100));
            return stream.ToArray();
        }

        internal override Object CloneObject()
        {
            var copy = (Texture2D)MemberwiseCopy();
            copy.m_Pixels = (Color32[])m_Pixels.Clone();
            return copy;
        }

        internal static Object LoadFile(string fullPath)
        {
            string file = Resources.FindFile(fullPath, ".png", ".jpg", ".jpeg");
            if (file == null) return null;
            var texture = new Texture2D(2, 2);
            return texture.LoadImage(File.ReadAllBytes(file)) ? texture : null;
        }
    }
}
