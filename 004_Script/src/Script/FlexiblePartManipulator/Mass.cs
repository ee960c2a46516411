/*
 * Plain state for one simulated point: position, previous position, accumulated force, velocity,
 * optional target position with its flag, mass and collision flag. New masses start at rest with
 * Last equal to Pos.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Mass
    {
        public Vector3 Pos;
        public Vector3 Last;
        public Vector3 Force;
        public Vector3 Vel;

        public Vector3 TargetPos;
        public bool IsActiveTargetPos;
        public float MassValue;
        public bool Collide;

        public Mass(float m, Vector3 p)
        {
            MassValue = m;
            Pos = p;
            Last = p;
            Force = Vector3.zero;
            Vel = Vector3.zero;
        }
    }
}
