/*
 * Applies a bending force to three consecutive rope masses. Each call measures how far the triplet
 * bends away from a straight line and turns that into a capped exponential magnitude. It adds
 * force to the outer masses and subtracts their average from the middle one. Rope ends use the
 * rope's head and tail positions and rotations instead of their mass points.
 */
using System;
using UnityEngine;

[Serializable]
public class MegaRopeTorqueSpring {

    public int p1, p2, p3; // indexes of the mass points of the triplet
    public float ks; // stiffness of the torque spring
    public float kd; // damping
    public Vector3 directionV = new Vector3(0f, 0f, 1f);

    float restlen1 = 1.0f; // rest length 1st and 2nd spring
    float restlen2 = 1.0f; // rest length 1st and 2nd spring

    public MegaRopeTorqueSpring(int _p1, int _p2, int _p3, float _ks, float _kd, MegaRope hose, Vector3 frontVector, float linkLength = -1f) {

        p1 = _p1;
        p2 = _p2;
        p3 = _p3;

        ks = _ks;
        kd = _kd;

        directionV = frontVector;

        // compute current rest lengths (distance between the three mass points)
        if (linkLength > 0) {
            // Any positive linkLength selects the rope's own LinkLength for both rest lengths, not
            // the argument's value.
            restlen1 = hose.LinkLength;
            restlen2 = hose.LinkLength;
        } else {
            restlen1 = (hose.masses[p1].pos - hose.masses[p2].pos).magnitude;
            restlen2 = (hose.masses[p2].pos - hose.masses[p3].pos).magnitude;
        }

    }


    public void doCalculateTorqueSpringForce(MegaRope hose) {

        Vector3 pos1 = hose.masses[p1].pos;
        Vector3 pos2 = hose.masses[p2].pos;
        Vector3 pos3 = hose.masses[p3].pos;

        //if link to scene model should be at head
        if (p1 == 0) {
            // The rope ends follow the head and tail positions rather than their first and last
            // mass points.
            pos1 = hose.HeadPosition;
        }
        if (p3 == hose.masses.Count - 1) {
            pos3 = hose.TailPosition;
        }

        float angle2;
        float angle;
        Vector3 torqueDirectionVector = getTorqueDirectionVector(pos1, pos2, pos3, out angle);
        Vector3 torqueDirectionVector2 = getTorqueDirectionVector(pos3, pos2, pos1, out angle2);

        // The returned angle is the bend away from straight, from 0 to 180, so magnitude runs from
        // 0 for a straight triplet to 1 for a fully folded one.
        float magnitude = angle / 180f;
        magnitude = getMagnitude(hose, magnitude);


        // End masses get no force here because their positions come from the head and tail.
        if (p3 != hose.masses.Count - 1) {
            hose.masses[p3].force += torqueDirectionVector * magnitude;
        }
        if ((p1 != 0)) {
            hose.masses[p1].force += torqueDirectionVector2 * magnitude;
        }

        // The middle mass takes the negated average of both outer forces.
        hose.masses[p2].force -= (torqueDirectionVector2 + torqueDirectionVector) / 2f * magnitude;

        if ((p1 == 0) || (p3 == hose.masses.Count - 1)) {
            Vector3 heaptorqueDirectionVector;
            if (p1 == 0) { // head has no rigidbody
                float mag2;
                // A virtual point lies restlen1 behind the head, along its rotated directionV, so
                // the first link bends toward the head's facing; the tail case mirrors this.
                Vector3 tempvec = hose.head.localRotation * directionV;
                heaptorqueDirectionVector = getTorqueDirectionVector(pos1 - tempvec * restlen1, pos1, pos2, out mag2);
                magnitude = mag2 / 180f;

            } else {
                float mag2;
                Vector3 tempvec = hose.tail.localRotation * directionV;
                heaptorqueDirectionVector = getTorqueDirectionVector(pos3 - tempvec * restlen2, pos3, pos2, out mag2);
                magnitude = mag2 / 180f;


            }
            magnitude = getMagnitude(hose, magnitude) * 3f;

            hose.masses[p2].force += heaptorqueDirectionVector * magnitude;
        }

    }

    /// <summary>
    /// With torqueSpringK2 = 2 and torqueSpringK = 1, magnitude 0 gives 2^1-2 = 0 and magnitude 1
    /// gives 2^2-2 = 2. The result is then capped at torqueSpringMax.
    /// </summary>
    float getMagnitude(MegaRope hose,float _magnitude) {
        return Mathf.Min((Mathf.Pow(hose.torqueSpringK2, 1 + _magnitude) - hose.torqueSpringK2) * hose.torqueSpringK, hose.torqueSpringMax);
    }

    Vector3 getTorqueDirectionVector(Vector3 pos1, Vector3 pos2, Vector3 pos3, out float _angle) {
        Vector3 v1, v3;
        Vector3 axis;
        float angle;
        v1 = (pos1 - pos2).normalized;
        v3 = (pos3 - pos2).normalized;
        Quaternion r = Quaternion.FromToRotation(v1, v3);
        r.ToAngleAxis(out angle, out axis);
        // ToAngleAxis gives 0 to 360 degrees, and a straight line (v1 opposite v3) gives 180, so
        // 150 yields a bend of 30.
        if (angle > 180)
            _angle = angle - 180;
        else
            _angle = 180 - angle;

        if (angle > 180f)
            angle -= 90f;
        else
            angle += 90f;

        // The result is v3 turned a quarter turn within the bend plane, perpendicular to the
        // pos2–pos3 segment.
        r = Quaternion.AngleAxis(angle, axis);


        return r * v1;
    }
}
