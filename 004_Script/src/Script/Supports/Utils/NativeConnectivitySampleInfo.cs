using Unity.Mathematics;

namespace Script.Supports.Utils
{
    /// <summary>
    /// Per-sample data for a connection point projected to screen, filled in after construction.
    /// </summary>
    public struct NativeConnectivitySampleInfo
    {
        /// <summary>
        /// Readonly, so the connection point cannot be replaced after construction; only the screen
        /// and connection fields change.
        /// </summary>
        public readonly NativeConnectivityInfo Connectivity;

        /// <summary>
        /// Screen space position containing x,y in screen space pixels and z representing the distance from camera plane
        /// to the world point.
        /// </summary>
        public float4 ScreenPosition;

        /// <summary>
        /// <see cref="int2"/> version of rounded integer <see cref="ScreenPosition"/>.
        /// </summary>
        public int2 ScreenPositionRounded;

        /// <summary>
        /// Whether assembled part's connectivity is physically connected to another connectivity.
        /// </summary>
        public bool IsConnectingToOther;

        /// <summary>
        /// Indicate that hollow stud is physically connected to a bar part connectivity.
        /// Only set for hollow stud.
        /// </summary>
        public bool IsHollowStudConnectingToBar;

        /// <summary>
        /// Indicate that hollow stud is physically connected to a hole part connectivity.
        /// Only set for hollow stud.
        /// </summary>
        public bool IsHollowStudConnectingToHole;

        /// <summary>
        /// Depth of this sample from camera plane. Use <c>float</c> type rather than <c>int</c> because we will apply
        /// weighting equations to the depth for floating point-specific use cases. To prevent from losing precisions,
        /// use float rather than int.
        /// </summary>
        public float Depth => ScreenPosition.z;

        /// <summary>
        /// Every other field starts at default and must be filled in by the code that projects the
        /// sample.
        /// </summary>
        public NativeConnectivitySampleInfo(NativeConnectivityInfo connectivity)
        {
            Connectivity = connectivity;
            ScreenPosition = default;
            ScreenPositionRounded = default;
            IsConnectingToOther = default;
            IsHollowStudConnectingToBar = default;
            IsHollowStudConnectingToHole = default;
        }
    }
}
