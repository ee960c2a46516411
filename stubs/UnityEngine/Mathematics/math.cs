// Stand-in for Unity.Mathematics: the math functions the code calls, computed for real.
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public static int max(int a, int b) => Math.Max(a, b);
        public static float ceil(float x) => MathF.Ceiling(x);
        public static float2 round(float2 v) => new float2(MathF.Round(v.x), MathF.Round(v.y));
        public static float3 round(float3 v) => new float3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z));
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float4 normalize(float4 v) => v / length(v);
        public static float distance(float2 a, float2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public static float distance(float4 a, float4 b) => length(a - b);
        static float length(float4 v) => MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z + v.w * v.w);
        public static float4 mul(float4x4 m, float4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
    }
}
