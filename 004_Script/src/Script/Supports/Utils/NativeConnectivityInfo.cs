/*
 * Holds a Burst-compatible value copy of a connectivity point. Create builds it on the managed
 * side from either an IConnectivity or a MatrixItem, and carries BurstDiscard so it is left out of
 * Burst-compiled code. The position is stored as a homogeneous point with w = 1, and the direction
 * is stored with the length packed into w; the end position is derived from the two. Only
 * instances made through Create have IsValid set to true, so a default struct reads as invalid.
 */
using Studio.Connectivity;
using Unity.Burst;
using Unity.Mathematics;

namespace Script.Supports.Utils
{
    [BurstCompile]
    public struct NativeConnectivityInfo
    {
        public readonly int Index;
        public readonly bool IsValid;
        public ConnectivityType ConnectivityType;
        public int SubType;
        public float4 WorldPos;
        public float4 DirVectorAndLength;

        /// <summary>
        /// Normalized direction vector.
        /// </summary>
        public float4 DirVector => new(DirVectorAndLength.xyz, 0);

        /// <summary>
        /// The length of the connectivity.
        /// </summary>
        public float Length => DirVectorAndLength.w;

        /// <summary>
        /// Example: WorldPos (0,0,0,1), direction (0,1,0) and length 2 give EndWorldPos (0,-2,0,1).
        /// The end lies opposite the direction vector, and w stays 1 because DirVector has w = 0.
        /// </summary>
        public float4 EndWorldPos => WorldPos - DirVector * Length;

        /// <summary>
        /// Chaining this() zero-initializes every field before Index and IsValid are assigned.
        /// </summary>
        private NativeConnectivityInfo(int index) : this()
        {
            Index = index;
            IsValid = true;
        }

        [BurstDiscard]
        public static NativeConnectivityInfo Create(IConnectivity connectivity, int index)
        {
            return new NativeConnectivityInfo(index)
            {
                WorldPos = new float4(connectivity.Position, 1f),
                DirVectorAndLength = new float4(connectivity.DirectionVector, connectivity.Length),
                ConnectivityType = connectivity.ConnectivityType
            };
        }

        /// <summary>
        /// The MatrixItem's Altitude goes into SubType, while the IConnectivity overload leaves
        /// SubType at 0.
        /// </summary>
        [BurstDiscard]
        public static NativeConnectivityInfo Create(MatrixItem matrixItem, int index)
        {
            return new NativeConnectivityInfo(index)
            {
                WorldPos = new float4(matrixItem.Position, 1f),
                DirVectorAndLength = new float4(matrixItem.DirectionVector, matrixItem.Length),
                ConnectivityType = matrixItem.ConnectivityType,
                SubType = matrixItem.Altitude
            };
        }
    }
}
