/*
 * Provides tolerance-based rotation checks. A rotation counts as identity within 0.0001 degrees,
 * and a vector counts as axis-aligned when exactly one component is non-negligible. A rotation
 * whose forward and up both lie along axes can be snapped to an exact one.
 */
using UnityEngine;

namespace Script.Supports.Utils
{
    public static class RotationUtility
    {
        public static bool IsIdentity(Quaternion q)
        {
            return Quaternion.Angle(q, Quaternion.identity) < 0.0001f;
        }

        /// <summary>
        /// Counts components with magnitude above 0.0001 and requires exactly one, so both (0,0,0)
        /// and (0.7,0.7,0) return false.
        /// </summary>
        public static bool IsAxisAligned(Vector3 vector)
        {
            int count = 0;
            for (var i = 0; i < 3; i++)
            {
                if (Mathf.Abs(vector[i]) > 0.0001f)
                {
                    count +=1;
                }
            }

            return count == 1;
        }
        
        public static bool TryGetAxisAlignedRotation(Quaternion q, out Quaternion axisAligned)
        {
            Vector3 forward = q * Vector3.forward;
            Vector3 up = q * Vector3.up;
            
            if (IsAxisAligned(forward) && IsAxisAligned(up))
            {
                // Rounding drops the small residual components; for example, (0.00005, 0.99999, 0)
                // becomes (0,1,0).
                forward = Vector3Int.RoundToInt(forward);
                up = Vector3Int.RoundToInt(up);
                axisAligned = Quaternion.LookRotation(forward, up);
                return true;
            }
            
            axisAligned = default;
            return false;
        }
    }
}
