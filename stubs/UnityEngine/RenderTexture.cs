// Stand-in for the Unity engine: RenderTexture keeps pixels in memory that Blit, GL.Clear and ReadPixels use; nothing renders into it.
using System;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        Color32[] m_Pixels;

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        /// <summary>
        /// A new width or height drops the pixels, so the texture is no longer created; Unity
        /// instead refuses to resize a texture that is already created and logs an error.
        /// </summary>
        public override int width { get => m_Width; set { m_Width = value; m_Pixels = null; } }
        public override int height { get => m_Height; set { m_Height = value; m_Pixels = null; } }

        public bool Create() { Pixels(); return true; }
        public bool IsCreated() => m_Pixels != null;
        public void Release() => m_Pixels = null;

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
