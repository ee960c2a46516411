// Stand-in for the Unity engine: Graphics, GL and Gizmos draw nothing; Blit and GL.Clear fill render textures held in memory.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }

        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture target = dest ?? RenderTexture.active;
            if (target == null) return;
            if (source is Texture2D t) target.CopyFrom(t);
            else if (source is RenderTexture rt && rt != target) {
                var copy = new Texture2D(rt.width, rt.height);
                copy.SetPixels32(rt.Pixels());
                target.CopyFrom(copy);
            }
        }

        /// <summary>
        /// The material is ignored and the source is copied unchanged, while Unity draws the source
        /// through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) => Clear(clearDepth, clearColor, backgroundColor, 1f);

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (clearColor) RenderTexture.active?.Fill(backgroundColor);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
