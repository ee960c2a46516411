/*
 * Models a hinge-style connector whose match depends on axis direction and an isOriented flag.
 * Oriented hinges need their axes pointing the same way, while unoriented ones also accept axes
 * pointing in opposite directions. The connection path mirrors Fixed: getRotationForConnection
 * aligns only the axis, and getTransformMatrixForConnection moves the part so the connector sits
 * on the target. It then re-checks the trial transform and returns it relative to the current
 * transform. Four limit values, the flag and a tag round-trip through the text form, while the
 * binary form carries only the limits and the flag.
 */
using System;
using System.Globalization;
using System.IO;
using PriviNex;
using Studio.Common;
using UnityEngine;

public class Hinge : Connectivity {

    #region 字段

    /// <summary>
    /// The four limit values are stored, copied and serialized here, but none of this class's
    /// connection tests read them.
    /// </summary>
    private float flipLimMax;

    private float flipLimMin;

    private bool isOriented;

    private float limMax;

    private float limMin;

    private string tag;

    #endregion 字段

    public Hinge() { }

    public Hinge(string line) {
        this.ConnType = PhysicalT.Hinge;
        this.parseString(line);
    }

    public Hinge(Hinge original) : base(original) {
        this.flipLimMax = original.flipLimMax;
        this.flipLimMin = original.flipLimMin;
        this.isOriented = original.isOriented;
        this.limMax = original.limMax;
        this.limMin = original.limMin;
        this.tag = original.tag;
    }

    public Hinge(BinaryReader br) {
        this.ConnType = PhysicalT.Hinge;
        this.parseBytes(br);
    }

    #region 方法

    private void parseBytes(BinaryReader br) {
        base.parseBytes(br);
        this.flipLimMax = br.ReadSingle();
        this.flipLimMin = br.ReadSingle();
        this.limMax = br.ReadSingle();
        this.limMin = br.ReadSingle();
        this.isOriented = br.ReadBoolean();
    }

    /// <summary>
    /// Expects six tokens after the base fields: four invariant-culture floats, then 1 for oriented
    /// (any other integer means unoriented), then the tag.
    /// </summary>
    private int parseString(string line) {
        var ret = base.parseString(line);
        var splits = line.Split(' ');
        this.flipLimMax = float.Parse(splits[ret + 1], CultureInfo.InvariantCulture);
        this.flipLimMin = float.Parse(splits[ret + 2], CultureInfo.InvariantCulture);
        this.limMax = float.Parse(splits[ret + 3], CultureInfo.InvariantCulture);
        this.limMin = float.Parse(splits[ret + 4], CultureInfo.InvariantCulture);
        this.isOriented = int.Parse(splits[ret + 5]) == 1;
        this.tag =  splits[ret + 6];
        return 0;
    }

    /// <summary>
    /// 判断该Connectivity能否和toConn连接
    /// </summary>
    /// <param name="toConn">目标Connectivity</param>
    /// <returns>能否连接</returns>
    public override bool isConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree) {
        if(!this.isConnectable(toConn)) return false;
        var angleThreshold = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);
        var dot = Vector3.Dot(DirectionVector, toConn.DirectionVector);
        // An oriented hinge fails if dot is below the threshold. An unoriented hinge fails only
        // when dot lies strictly between -threshold and +threshold, so dot -1 (opposite axes)
        // passes.
        if(isOriented && dot < angleThreshold) return false;
        if(!isOriented && dot < angleThreshold && dot > -angleThreshold) return false;
        return true;
    }

    /// <summary>
    /// 判断该Connectivity能否和toConn连接
    /// </summary>
    /// <param name="testQuaternionOfPart">Connectivity的父零件的当前状态</param>
    /// <param name="toConn">目标Connectivity</param>
    /// <returns>能否连接</returns>
    public override bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn) {
        if(!this.isConnectable(toConn)) return false;
        var dot = Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toConn.DirectionVector);
        // Rejects only axes that are perpendicular or, when oriented, pointing backward. For
        // example, dot 0.3 passes both branches, while dot -0.3 passes only when unoriented.
        if(isOriented && dot < 1e-06f)
            return false;
        if(!isOriented && dot < 1e-06f && dot > -1e-06f)
            return false;
        return true;
    }

    public override bool isConnectableWithTransform(IConnectivity toConn) {
        if(!this.isConnectable(toConn)) return false;
        var dot = Vector3.Dot(DirectionVector, toConn.DirectionVector);
        if(isOriented && dot < 0.9999f) return false;
        if(!isOriented && dot < 0.9999f && dot > -0.9999f) return false;
        if((toConn.Position - Position).magnitude > Extenstions.UnitValueXZ(GridType.Fine)) return false;
        return true;
    }
    public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn) {
        if(!this.isConnectable(toConn)) return false;
        var dot = Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector), toConn.DirectionVector);
        if(isOriented && dot < 0.9999f) return false;
        if(!isOriented && dot < 0.9999f && dot > -0.9999f) return false;
        // Unlike the other transform checks, distance here is the signed component of the offset
        // along this connector's trial axis. Sideways offset is therefore not limited, and only a
        // forward gap larger than one fine grid unit fails.
        var diff = toConn.Position -  testTransformOfPart.MultiplyPoint3x4(LocalPosition);
        var testConnDir = testTransformOfPart.MultiplyVector(LocalDirectionVector);
        var distance=Vector3.Dot(diff, testConnDir);
        if(distance > Extenstions.UnitValueXZ(GridType.Fine)) return false;
        return true;
    }

    public override ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthOfToConn, Matrix4x4 parentPartTransform, IConnectivity toConn) {
        var result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        result.IsSuccess = true;
        // toConn must be a Hinge, because the cast result is dereferenced with no null check.
        var toConnHinge = toConn as Hinge;
        var quaternionOfPart = parentPartTransform.GetQuaternionFromTransformMatrix();
        var newPartQuaternion = getRotationForConnection(quaternionOfPart, toConnHinge) * quaternionOfPart;
        var newPartTransform = Vector3.zero - newPartQuaternion * LocalPosition + toConnHinge.Position;
        result.NewTransform = Matrix4x4.TRS(newPartTransform, newPartQuaternion, Vector3.one);

        if(!isConnectableWithTransform(result.NewTransform, toConn)) {
            result.IsSuccess = false;
        } else {
            // The transform is returned relative to the current transform, as in Fixed.
            result.NewTransform = result.NewTransform * parentPartTransform.inverse;
        }
        return result;
    }

    public override Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn) {
        // Works in world space: finds the rotation that turns the part's hinge axis onto the
        // target axis, and returns that rotation delta rather than the full part rotation.
        var partLocalDir = initialPartQuaternion * LocalDirectionVector;
        var newPartQuaternion = Quaternion.FromToRotation(partLocalDir, toConn.DirectionVector);

        if(isOriented) return newPartQuaternion;

        // Unoriented hinges may also connect with the axis reversed, so the reverse alignment is
        // computed as a second candidate.
        var otherPartQuaternion = Quaternion.FromToRotation(-partLocalDir, toConn.DirectionVector);

        // Picks whichever candidate moves the current axis less. For example, if the axis already
        // points opposite the target, the first candidate is a half turn (the axis moves by 2) and
        // the second is identity (it moves by 0), so the second wins.
        if((newPartQuaternion * partLocalDir - partLocalDir).magnitude < (otherPartQuaternion * partLocalDir - partLocalDir).magnitude)
            return newPartQuaternion;

        return otherPartQuaternion;
    }

    public override string write() {
        // The f3 format keeps three decimals, so 0.5 becomes 0.500. The flag is written as 1 or 0
        // to match parseString.
        string line = string.Format(CultureInfo.InvariantCulture, "{0:f3} {1:f3} {2:f3} {3:f3} {4} {5}", this.flipLimMax, this.flipLimMin, this.limMax, this.limMin, this.isOriented ? 1 : 0, this.tag);
        return base.write(line);
    }

    public override byte[] writeBytes() {
        var ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        // Field order must match parseBytes: max and min flip limits, then max and min limits,
        // then the flag.
        bw.Write(this.flipLimMax);
        bw.Write(this.flipLimMin);
        bw.Write(this.limMax);
        bw.Write(this.limMin);
        bw.Write(this.isOriented);
        bw.Flush();
        return base.writeBytes(ms.ToArray());
    }
    #endregion
}
