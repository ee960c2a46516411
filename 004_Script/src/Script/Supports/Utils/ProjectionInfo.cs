using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

namespace Script.Supports.Utils
{
    /// <summary>
    /// A struct for information needed to project using a camera.
    /// <br/>
    /// Aims to be compatible with burst compile.
    /// </summary>
    [BurstCompile]
    public struct ProjectionInfo
    {
        /// <summary>
        /// Projection matrix times world-to-camera matrix, with the parent transform multiplied in
        /// when editing a submodel.
        /// </summary>
        public float4x4 WorldToProjectionMatrix;
        public float2 ViewportMin;
        public float2 ViewportSize;

        public readonly Rect PixelRect => new(ViewportMin, ViewportSize);

        /// <summary>
        /// Get view port space position from world position.
        /// <br/>
        /// Unity coordinates convention for screen, pixel rect: bottom-left corner is (0,0)
        /// </summary>
        /// <returns>
        /// Screen point position. <c>x</c>,<c>y</c> component is in viewport space. i.e., screen point is located in
        /// accordance with screen pixel rect bottom-left corner. <br/>
        /// Also has additional property: <c>z</c> component containing the depth of this point from camera plane.
        /// </returns>
        public readonly float4 Project(float4 worldPosition)
        {
            var positionProjectionSpace = math.mul(WorldToProjectionMatrix, worldPosition);
            // Perspective divide; a point with w of 0, on the camera plane, gives non-finite
            // values.
            var normalized = positionProjectionSpace / positionProjectionSpace.w;
            // Maps normalized device coordinates from -1..1 to 0..1. Example: x of -1 becomes 0
            // and x of 1 becomes 1.
            var positionViewPort = (normalized.xy + 1f) * .5f;

            // z is the pre-divide clip-space z, not the normalized value, and w is fixed at 1.
            return new float4(ViewportMin + positionViewPort * ViewportSize, positionProjectionSpace.z, 1f);
        }

        [BurstDiscard]
        public static ProjectionInfo FromCamera(Camera camera, SubModelEditingManager subModelEditingManager = null)
        {
            var matrix = camera.projectionMatrix * camera.worldToCameraMatrix;
            if (subModelEditingManager?.IsEditingSubmodelOrAssembly == true)
            {
                // Multiplying on the right makes local submodel positions pass through the parent
                // transform before the view.
                matrix *= subModelEditingManager.ParentCombinedTransformMatrix;
            }
            var pixelRect = camera.pixelRect;
            return new ProjectionInfo
            {
                WorldToProjectionMatrix = matrix,
                ViewportMin = pixelRect.min,
                ViewportSize = pixelRect.size,
            };
        }
    }
}
