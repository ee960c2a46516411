// Stand-in for Unity.Mathematics: the conversions between its types and the engine's vectors and matrices.
using UnityEngine;

namespace Unity.Mathematics
{
    public partial struct float2
    {
        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
    }

    public partial struct float3
    {
        /// <summary>
        /// Unlike Unity.Mathematics, this stub has no conversion from float3 back to Vector3.
        /// </summary>
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
    }

    public partial struct float4x4
    {
        public static implicit operator float4x4(Matrix4x4 m) => new float4x4 {
            c0 = new float4(m.m00, m.m10, m.m20, m.m30),
            c1 = new float4(m.m01, m.m11, m.m21, m.m31),
            c2 = new float4(m.m02, m.m12, m.m22, m.m32),
            c3 = new float4(m.m03, m.m13, m.m23, m.m33),
        };
    }
}
