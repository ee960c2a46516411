/*
 * Represents a ball connection point: it mates with any partner the inherited pairing check
 * accepts, keeps the part's rotation when placing, and moves the part so both positions coincide.
 * The text form may carry comma-separated flex values after the base fields. Neither writer adds
 * fields of its own, and the binary form has none.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Studio.Common;

public class Ball : Connectivity
{
    float[] flexAttributes;

    public Ball() : base()
    {
        ConnType = PhysicalT.Ball;
    }

    /// <summary>
    /// Chains to the parameterless constructor so ConnType is set before parsing.
    /// </summary>
    public Ball(string line) : this()
    {
        parseString(line);
    }

    /// <summary>
    /// Copies the flex values into a new array, so the copy and the original do not share it.
    /// </summary>
    public Ball(Ball original) : base(original)
    {
        if (original.flexAttributes != null)
        {
            flexAttributes = new float[original.flexAttributes.Length];
            for (int i = 0; i < flexAttributes.Length; i++)
            {
                flexAttributes[i] = original.flexAttributes[i];
            }
        }
    }

    public Ball(BinaryReader br)
    {
        ConnType = PhysicalT.Ball;
        parseBytes(br);
    }

    private void parseBytes(BinaryReader br)
    {
        base.parseBytes(br);
    }

    private int parseString(string line)
    {
        int index = base.parseString(line);
        string[] items = line.Split(' ');
        // Flex values are read only when at least two tokens follow the base fields. The first of
        // them is split on commas and parsed with the invariant culture, so "0.5,1" gives 0.5 and
        // 1.
        if (items.Length > index + 2)
        {
            var flexString = items[index + 1].Split(',');
            flexAttributes = new float[flexString.Length];
            for (int i = 0; i < flexString.Length; i++)
            {
                flexAttributes[i] = float.Parse(flexString[i], CultureInfo.InvariantCulture);
            }
        }
        return 0;
    }

    /// <summary>
    /// The angle threshold is not used; pairing alone decides.
    /// </summary>
    public override bool isConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree)
    {
        if (!isConnectable(toConn))
            return false;
        return true;
    }

    public override bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
    {
        return isConnectableWithRotation(toConn);
    }

    public override bool isConnectableWithTransform(IConnectivity toConn)
    {
        if (!isConnectable(toConn))
            return false;
        // Fails only when the partner lies more than one fine grid unit ahead along this
        // direction; any distance behind passes.
        if (Vector3.Dot(toConn.Position - Position, DirectionVector) > Extenstions.UnitValueXZ(GridType.Fine))
            return false;
        return true;
    }

    public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
    {
        if (!isConnectableWithRotation(toConn))
            return false;
        if (Vector3.Dot(toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition), testTransformOfPart.MultiplyVector(LocalDirectionVector)) > Extenstions.UnitValueXZ(GridType.Fine))
            return false;
        return true;
    }

    public override ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthOfToConn, Matrix4x4 parentPartTransform, IConnectivity toConn)
    {
        var result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        result.IsSuccess = true;
        var toBall = toConn as Ball;
        var thisQuat = parentPartTransform.GetQuaternionFromTransformMatrix();
        // Keeps the part's rotation and translates it so this point lands on the partner's
        // position. The result is then tested and returned relative to parentPartTransform.
        var innerPos = toBall.Position - thisQuat * LocalPosition;
        result.NewTransform = Matrix4x4.TRS(innerPos, thisQuat, Vector3.one);
        if (!isConnectableWithTransform(result.NewTransform, toConn))
        {
            result.IsSuccess = false;
        }
        else
            result.NewTransform = result.NewTransform * parentPartTransform.inverse;
        return result;
    }

    public override ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn)
    {
        var result = new ConnectivityTestResult()
        {
            ConnFrom = this,
            ConnTo = toConn
        };
        if (!isConnectableWithRotation(toConn))
            return result;
        var vecDir = toConn.DirectionVector;
        Quaternion fromConvertedQuat = parentPart.TransformMatrix.GetQuaternionFromTransformMatrix();
        // Same placement using the part's current transform, with no distance test.
        var resultMatrix = Matrix4x4.TRS(toConn.Position - fromConvertedQuat * LocalPosition, fromConvertedQuat, Vector3.one);
        result.IsSuccess = true;
        result.NewTransform = resultMatrix;
        return result;
    }

    public override string write()
    {
        string w = null;

        return write(w);
    }

    public override byte[] writeBytes()
    {
        return writeBytes((byte[])null);
    }
}
