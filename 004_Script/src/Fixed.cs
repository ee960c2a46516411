/*
 * Models a rigid connector that connects only when both connector frames line up completely. The
 * direction checks require near-parallel axes, and getRotationForConnection turns the part so this
 * connector's full orientation matches the target's. getTransformMatrixForConnection builds a
 * trial transform from that rotation and the target position, then re-tests it with the matrix
 * overload of isConnectableWithTransform. On success it returns the transform relative to the
 * part's current one. The text and binary readers and writers add an axes count to the base
 * Connectivity formats, and the text form also adds a tag.
 */
using System;
using System.IO;
using Studio.Common;
using UnityEngine;

public class Fixed : Connectivity {
    private int axes;

    private string tag;

    public Fixed() { }

    public Fixed(string line) {
        this.ConnType = PhysicalT.Fixed;
        this.parseString(line);
    }

    public Fixed(Fixed original) : base(original) {
        this.axes = original.axes;
        this.tag = original.tag;
    }

    public Fixed(BinaryReader br) {
        this.ConnType = PhysicalT.Fixed;
        this.parseBytes(br);
    }

    /// <summary>
    /// cos(89.99994°) is about 1.05e-6, so the default threshold accepts any pair of directions
    /// less than a right angle apart, close to the 1e-06 cutoff in the quaternion overload.
    /// </summary>
    protected override float DefaultAngleThresholdInDegree => 89.99994f;

    /// <summary>
    /// The index returned by base parsing is the token just before axes, so axes and tag are the
    /// next two space-separated tokens.
    /// </summary>
    private int parseString(string line) {
        var ret = base.parseString(line);
        var splits = line.Split(' ');
        this.axes = int.Parse(splits[ret + 1]);
        this.tag =  splits[ret + 2];
        return 0;
    }

    /// <summary>
    /// The binary form carries axes as a 16-bit value and no tag, the same layout writeBytes
    /// produces.
    /// </summary>
    private void parseBytes(BinaryReader br) {
        base.parseBytes(br);
        this.axes = br.ReadInt16();
    }
    public override bool isConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree) {
        if(!this.isConnectable(toConn)) return false;
        var angleThresshold = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);
        if(Vector3.Dot(DirectionVector, toConn.DirectionVector) < angleThresshold) return false;
        return true;
    }

    public override bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn) {
        if(!this.isConnectable(toConn)) return false;
        var dist = Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toConn.DirectionVector);
        if(dist < 1e-06f)
            return false;
        return true;
    }

    public override bool isConnectableWithTransform(IConnectivity toConn) {
        if(!this.isConnectable(toConn)) return false;
        // 0.9999 is the cosine of about 0.81°, so the axes must be almost exactly parallel, and
        // the two points must then be at most one fine grid unit apart.
        if(Vector3.Dot(DirectionVector, toConn.DirectionVector) < 0.9999f) return false;
        if((toConn.Position - Position).magnitude > Extenstions.UnitValueXZ(GridType.Fine)) return false;
        return true;
    }
    public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn) {
        if(!this.isConnectable(toConn)) return false;
        if(Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector), toConn.DirectionVector) < 0.9999f) return false;
        if((toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition)).magnitude > Extenstions.UnitValueXZ(GridType.Fine)) return false;
        return true;
    }

    public override ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthOfToConn, Matrix4x4 parentPartTransform, IConnectivity toConn) {
        var result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        result.IsSuccess = true;
        // toConn must be a Fixed, because the cast result is dereferenced below with no null
        // check.
        var toConnFixed = toConn as Fixed;
        var quaternionOfPart = parentPartTransform.GetQuaternionFromTransformMatrix();
        var newPartQuaternion = getRotationForConnection(quaternionOfPart, toConnFixed) * quaternionOfPart;
        // Places the part so that its rotated LocalPosition lands on the target connector's world
        // position.
        var newPartTransform = Vector3.zero - newPartQuaternion * LocalPosition + toConnFixed.Position;
        result.NewTransform = Matrix4x4.TRS(newPartTransform, newPartQuaternion, Vector3.one);
        if(!isConnectableWithTransform(result.NewTransform, toConn)) {
            result.IsSuccess = false;
        } else {
            // Multiplying by the inverse turns the absolute transform into the change to apply on
            // top of the current one, so that change * parentPartTransform gives the new
            // placement.
            result.NewTransform = result.NewTransform * parentPartTransform.inverse;
        }
        return result;
    }

    public override Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn) {
        // Returns a delta rotation R for which R * initial * own connector rotation equals the
        // target part rotation times the target connector rotation, so both connector frames
        // coincide once the caller applies R.
        var connToRotatedQuaternion = Quaternion.Inverse(initialPartQuaternion * this.TransformMatrix.rotation);
        return toConn.ParentPart.TransformMatrix.rotation * toConn.TransformMatrix.rotation * connToRotatedQuaternion;
    }

    public override string write() {
        // These fields are appended after the base fields, and parseString reads them back in the
        // same order: axes, then tag.
        string line = string.Format("{0} {1}", this.axes, this.tag);
        return base.write(line);
    }

    public override byte[] writeBytes() {
        var ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        bw.Write((short)this.axes);
        bw.Flush();
        return base.writeBytes(ms.ToArray());
    }


}
