/*
 * Holds a serializable shape reference with curve index, offset and two scales.
 */
using System;
using UnityEngine;

[Serializable]
public class MegaPathTarget {
    public MegaShape shape;
    public int curve;
    public float offset;
    public float Weight = 1.0f;
    public float modifier = 1.0f;
}
