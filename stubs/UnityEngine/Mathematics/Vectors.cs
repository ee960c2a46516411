// Stand-in for Unity.Mathematics: the vector and matrix structs the code uses, with real arithmetic.
using System;

namespace Unity.Mathematics
{
    public partial struct float2
    {
        public float x, y;

        public float2(float x, float y) { this.x = x; this.y = y; }

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator +(float2 a, float b) => new float2(a.x + b, a.y + b);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static implicit operator float2(int2 v) => new float2(v.x, v.y);
    }

    public partial struct float3
    {
        /// <summary>
        /// float3 here has only division by a scalar, while Unity.Mathematics also gives it
        /// addition, subtraction, multiplication and comparison.
        /// </summary>
        public float x, y, z;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
    }

    public partial struct float4
    {
        public float x, y, z, w;

        public static readonly float4 zero = default;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float2 xy, float z, float w) : this(xy.x, xy.y, z, w) { }
        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }

        /// <summary>
        /// xy and xyz can only be read here, while Unity.Mathematics also lets them be assigned.
        /// </summary>
        public float2 xy => new float2(x, y);
        public float3 xyz => new float3(x, y, z);

        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static float4 operator *(float4 a, float b) => new float4(a.x * b, a.y * b, a.z * b, a.w * b);
        public static float4 operator *(float a, float4 b) => b * a;
        public static float4 operator /(float4 a, float b) => new float4(a.x / b, a.y / b, a.z / b, a.w / b);
    }

    // Column-major, as Unity keeps it: c0..c3 are the columns.
    public partial struct float4x4
    {
        public float4 c0, c1, c2, c3;
    }

    public struct int2
    {
        public int x, y;

        public int2(int x, int y) { this.x = x; this.y = y; }

        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static int2 operator /(int2 a, int b) => new int2(a.x / b, a.y / b);
        public static explicit operator int2(float2 v) => new int2((int)v.x, (int)v.y);
    }

    public struct int3 : IEquatable<int3>
    {
        public int x, y, z;

        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static explicit operator int3(float3 v) => new int3((int)v.x, (int)v.y, (int)v.z);

        public bool Equals(int3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object o) => o is int3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }
}
