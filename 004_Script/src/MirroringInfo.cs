/*
 * Holds data only: two part names, a rotation, a position offset and a flag.
 */
using System;

public class MirroringInfo
{
    public string fromPartName;
    public string toPartName;
    public UnityEngine.Quaternion quaternion;
    public UnityEngine.Vector3 posDelta;
    public Boolean isNonSymetric;
}
