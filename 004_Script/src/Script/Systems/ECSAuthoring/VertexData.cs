using Unity.Mathematics;

namespace Script.Systems.ECSAuthoring
{
    /// <summary>
    /// One vertex of a combined part mesh.
    /// </summary>
    public struct VertexData
    {
        public float4 Position;
        public float4 Normal;
        public int ColorCode;
    }
}
