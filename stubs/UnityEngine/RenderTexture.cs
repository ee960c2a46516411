// Stand-in for the Unity engine: RenderTexture keeps pixels in memory that Blit, GL.Clear and ReadPixels use; nothing renders into it.
using System;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, BGRA32 = 20 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class RenderTexture : Texture
    {
        Color32[] m_Pixels;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public override int width { get => m_Width; set { m_Width = value; m_Pixels = null; } }
        public override int height { get => m_Height; set { m_Height = value; m_Pixels = null; } }

        public bool Create() { Pixels(); return true; }
        public bool IsCreated() => m_Pixels != null;
        public void Release() => m_Pixels = null;
        public void DiscardContents() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { temp?.Release(); }

        internal Color32[] Pixels() => m_Pixels ??= new Color32[Math.Max(0, m_Width * m_Height)];
        internal void Fill(Color color) => Array.Fill(Pixels(), (Color32)color);

        internal void CopyFrom(Texture2D source)
        {
            Color32[] pixels = Pixels();
            for (int y = 0; y < m_Height; y++) {
                for (int x = 0; x < m_Width; x++) pixels[y * m_Width + x] = source.GetPixelBilinear((x + 0.5f) / m_Width, (y + 0.5f) / m_Height);
            }
        }
    }
}
