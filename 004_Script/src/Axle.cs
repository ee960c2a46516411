/*
 * Represents one linear connection point of a part, such as an axle, bar, pin, clip, socket or
 * hole, told apart by SubType, and decides whether and where it can mate with another such point.
 * isConnectable holds the subtype pairing table. The rotation and transform checks add direction
 * alignment and then call getProjectedDistance, which limits how far along the partner's direction
 * this point may slide, using lengths, caps, guards and grabbing flags.
 * getTransformMatrixForConnection joins getRotationForConnection with that distance, snaps it to
 * grid steps and tests the result again. The text and binary forms carry the same five fields
 * after the base ones.
 */
using System;
using System.IO;
using UnityEngine;
using Studio.Common;

public class Axle : Connectivity
{
    private AxleT axleType;
    public float length;
    /// <summary>
    /// Tolerance passed to getProjectedDistance during interactive placement instead of the default
    /// 0.01. A dragged part may land up to 4 units past a length or cap limit and is clamped back
    /// to it rather than rejected.
    /// </summary>
    private const float k_snapTestThresholdValue = 4.0f;
    
    readonly float[] m_distTemp = new float[4];

    public Axle()
    {
        ConnType = PhysicalT.Axle;
        IsStartCapped = false;
        IsEndCapped = false;
        length = 0;
        IsGrabbing = false;
        IsRequireGrabbing = false;
        IsCrossType = false;
    }

    public Axle(string line)
    {
        ConnType = PhysicalT.Axle;
        parseString(line);
    }

    /// <summary>
    /// Copies the axle fields after the base copy; IsCrossType and axleType are taken from the
    /// original rather than derived again from SubType.
    /// </summary>
    public Axle(Axle original) : base(original)
    {
        IsStartCapped = original.IsStartCapped;
        IsEndCapped = original.IsEndCapped;
        length = original.length;
        IsGrabbing = original.IsGrabbing;
        IsRequireGrabbing = original.IsRequireGrabbing;
        IsCrossType = original.IsCrossType;
        axleType = original.axleType;
    }

    public Axle(BinaryReader br)
    {
        ConnType = PhysicalT.Axle;
        parseBytes(br);
    }

    /// <summary>
    /// Converts between the public enum and AxleT by casting, so both enums must share numeric
    /// values. The setter also writes SubType, which isConnectable and getProjectedDistance read.
    /// </summary>
    public Studio.Connectivity.AxleType AxleType
    {
        get
        {
            return (Studio.Connectivity.AxleType)axleType;
        }
        set
        {
            axleType = (AxleT)value;
            SubType = (int)axleType;
        }
    }
    public bool IsCrossType { get; private set; }
    public bool IsStartCapped { get; private set; }
    public bool IsEndCapped { get; private set; }
    public override float Length
    {
        get
        {
            return length;
        }
    }
    public bool IsGrabbing { get; private set; }
    public bool IsRequireGrabbing { get; private set; }

    /// <summary>
    /// Reads the fields in the order writeBytes writes them: start cap, end cap, length, grabbing,
    /// requires grabbing. Length passes through LDrawPrimitive.roundFloat with a 0.0001 step.
    /// </summary>
    private void parseBytes(BinaryReader br)
    {
        base.parseBytes(br);
        IsStartCapped = br.ReadBoolean();
        IsEndCapped = br.ReadBoolean();
        length = LDrawPrimitive.roundFloat(br.ReadSingle(), 0.0001f);
        IsGrabbing = br.ReadBoolean();
        IsRequireGrabbing = br.ReadBoolean();
        // Only Axle, AxleSocket and RoundHole count as cross type. When both sides are cross type,
        // getRotationForConnection also turns the part so their front directions meet at a
        // multiple of 90 degrees.
        if (SubType == (int)AxleT.Axle || SubType == (int)AxleT.AxleSocket || SubType == (int)AxleT.RoundHole)
            IsCrossType = true;
        else
            IsCrossType = false;
        axleType = (AxleT)SubType;
    }

    /// <summary>
    /// Tokens at index+1 to index+5, after the base fields, are start cap, end cap, length,
    /// grabbing and requires grabbing; a flag is true only for the integer 1. Length is stored
    /// divided by 25, so a token of 2 gives 50 units, and write divides by 25 again. Always returns
    /// 0.
    /// </summary>
    private int parseString(string line)
    {
        int index = base.parseString(line);
        string[] items = line.Split(' ');
        IsStartCapped = int.Parse(items[index + 1]) == 1 ? true : false;
        IsEndCapped = int.Parse(items[index + 2]) == 1 ? true : false;
        length = float.Parse(items[index + 3]) * 25.0f;
        IsGrabbing = int.Parse(items[index + 4]) == 1 ? true : false;
        IsRequireGrabbing = int.Parse(items[index + 5]) == 1 ? true : false;
        if (SubType == (int)AxleT.Axle || SubType == (int)AxleT.AxleSocket || SubType == (int)AxleT.RoundHole)
            IsCrossType = true;
        else
            IsCrossType = false;
        axleType = (AxleT)SubType;
        return 0;
    }

    

    /// <summary>
    /// Only another Axle-type connection can match, and then only the subtype pairs listed below.
    /// Any unlisted subtype, and every same-subtype pair, returns false. Each pair appears under
    /// both of its subtypes, so the result does not depend on which side calls.
    /// </summary>
    public override bool isConnectable(IConnectivity conn)
    {
        if (conn == null || conn.ConnType != PhysicalT.Axle)
            return false;
        AxleT thisConnType = (AxleT)SubType;
        AxleT oppositeConnType = (AxleT)conn.SubType;
        switch (thisConnType)
        {
            case AxleT.Axle:
            case AxleT.AxleWithGuard:
                switch (oppositeConnType)
                {
                    case AxleT.TechnicPinSocket:
                    case AxleT.AxleSocket:
                    case AxleT.RoundHole:
                        return true;
                }
                break;
            case AxleT.AxleSocket:
                switch (oppositeConnType)
                {
                    case AxleT.Axle:
                    case AxleT.AxleWithGuard:
                    case AxleT.Bar:
                    case AxleT.BarWithPinSocket:
                        return true;
                }
                break;
            case AxleT.Bar:
                if (oppositeConnType == AxleT.Clip || oppositeConnType == AxleT.AxleSocket || oppositeConnType == AxleT.TechnicPin)
                    return true;
                break;
            case AxleT.BarForRoundHole:
                if (oppositeConnType == AxleT.RoundHole)
                    return true;
                break;
            case AxleT.BarWithPinSocket:
                if (oppositeConnType == AxleT.Clip || oppositeConnType == AxleT.AxleSocket || oppositeConnType == AxleT.TechnicPin || oppositeConnType == AxleT.Pin)
                    return true;
                break;
            case AxleT.Clip:
                if (oppositeConnType == AxleT.Bar || oppositeConnType == AxleT.BarWithPinSocket)
                    return true;
                break;
            case AxleT.Pin:
                if (oppositeConnType == AxleT.PinSocket || oppositeConnType == AxleT.BarWithPinSocket)
                    return true;
                break;
            case AxleT.PinSocket:
                if (oppositeConnType == AxleT.Pin)
                    return true;
                break;
            case AxleT.RoundHole:
                switch (oppositeConnType)
                {
                    case AxleT.Axle:
                    case AxleT.AxleWithGuard:
                    case AxleT.BarForRoundHole:
                    case AxleT.TechnicPin:
                    case AxleT.TechnicPinWOHole:
                        return true;
                }
                break;
            case AxleT.TechnicPin:
                switch (oppositeConnType)
                {
                    case AxleT.TechnicPinSocket:
                    case AxleT.RoundHole:
                    case AxleT.Bar:
                    case AxleT.BarWithPinSocket:
                        return true;
                }
                break;
            case AxleT.TechnicPinWOHole:
                if (oppositeConnType == AxleT.TechnicPinSocket || oppositeConnType == AxleT.RoundHole)
                    return true;
                break;
            case AxleT.TechnicPinSocket:
                switch (oppositeConnType)
                {
                    case AxleT.TechnicPin:
                    case AxleT.TechnicPinWOHole:
                    case AxleT.Axle:
                    case AxleT.AxleWithGuard:
                        return true;
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// Pairing must hold, and the two directions must be parallel or opposite within the threshold.
    /// With 10 degrees, cos is about 0.985, so a dot of 0.9 is refused while -0.99 passes.
    /// </summary>
    public override bool isConnectableWithRotation(IConnectivity toConn, float angleThresholdInDegree)
    {
        if (!isConnectable(toConn))
            return false;

        float cosVal = Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);
        float dotVal = Vector3.Dot(DirectionVector, toConn.DirectionVector);
        if (dotVal < cosVal && dotVal > -cosVal)
            return false;
        return true;
    }

    public override bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
    {
        if (!isConnectableWithRotation(toConn))
            return false;
        // Beyond the pairing check, the direction under the test rotation is refused only when it
        // is nearly perpendicular to the partner's direction.
        float dotVal = Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toConn.DirectionVector);
        if (dotVal < 1e-05f && dotVal > -1e-05f) // 너무 수치가 작으면 연결 실패한것으로 간주
            return false;
        return true;
    }

    /// <summary>
    /// Checks the current placement in three steps. Unless the two positions coincide within 0.001,
    /// the line between them must lie within about 26 degrees (|cos| of at least 0.9) of this
    /// direction. The directions themselves must meet the same bound. Finally, getProjectedDistance
    /// under the part's own transform, with the 0.01 tolerance, must accept the position.
    /// </summary>
    public override bool isConnectableWithTransform(IConnectivity toConn)
    {
        if (!isConnectable(toConn))
            return false;
        float dotVal = Vector3.Dot(DirectionVector, (Position - toConn.Position).normalized);
        if ((Position - toConn.Position).magnitude > 1e-3f && System.Math.Abs(dotVal) < 0.9f)
            return false;
        dotVal = Vector3.Dot(DirectionVector, toConn.DirectionVector);
        if (System.Math.Abs(dotVal) < 0.9f)
            return false;
        float dist = 0;
        bool isRightDirection;
        if (!getProjectedDistance(ParentPart.TransformMatrix, toConn, out dist, out isRightDirection, 1e-2f))
            return false;
        return true;
    }

    /// <summary>
    /// Relies wholly on getProjectedDistance, which itself checks pairing, grabbing and that the
    /// directions are not perpendicular.
    /// </summary>
    public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
    {
        float dist = 0;
        bool isRightDirection;
        if (!getProjectedDistance(testTransformOfPart, toConn, out dist, out isRightDirection, 1e-2f))
            return false;
        return true;
    }

    /// <summary>
    /// Finds where this point may sit along the partner's direction, as outDistance, under
    /// testTransformOfPart. Returns false when the position lies outside the allowed range by more
    /// than offset; within that tolerance, positions beyond a limit are clamped to it.
    /// isSameDirection tells the caller which end to snap to the grid.
    /// </summary>
    private bool getProjectedDistance(Matrix4x4 testTransformOfPart, IConnectivity toConn, out float outDistance, out bool isSameDirection, float offset = 1e-2f)
    {
        outDistance = 0;
        isSameDirection = false;
        if (!isConnectable(toConn))
            return false;
        var toAxle = (Axle)toConn;
        // A side that requires grabbing needs a partner that grabs, checked in both directions.
        if (IsRequireGrabbing && !toAxle.IsGrabbing || toAxle.IsRequireGrabbing && !IsGrabbing)
            return false;
        float dotVal = Vector3.Dot(testTransformOfPart.MultiplyVector(LocalDirectionVector), toConn.DirectionVector);
        if (dotVal < 1e-05f && dotVal > -1e-05f)
            return false;
        // Signed distance from this point to the partner's position, measured along the partner's
        // direction and rounded to 0.01, so 12.3456 becomes 12.35.
        float dist = Vector3.Dot(toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition), toConn.DirectionVector);
        dist = (float)System.Math.Round(dist * 100.0f) / 100.0f;
        float thisLength = length;
        float oppositeLength = toAxle.length;
        bool isThisCapped = IsEndCapped;
        bool isOppositeCapped = toAxle.IsEndCapped;
        // A guarded axle acts as end capped and, except against a TechnicPinSocket, loses 2 units
        // of usable length. The same rule is applied to a guarded partner below.
        if (axleType == AxleT.AxleWithGuard)
        {
            isThisCapped = true;
            if (toAxle.axleType != AxleT.TechnicPinSocket)
            {
                thisLength = thisLength - 2.0f; // remove the guard
            }
        }
        if (toAxle.axleType == AxleT.AxleWithGuard)
        {
            isOppositeCapped = true;
            if (axleType != AxleT.TechnicPinSocket)
            {
                oppositeLength = oppositeLength - 2.0f; // remove the guard
            }
        }
        // Same direction: dist may range from -thisLength to oppositeLength. With lengths 20 and
        // 40 and offset 0.01, a dist of 45 fails, 40.005 is clamped to 40 and 12 is kept. A start
        // cap, or an end cap that would be overrun, pins the result to its limit and fails beyond
        // offset.
        if (dotVal > 0)
        {
            isSameDirection = true;
            if (dist > oppositeLength + offset || dist < -thisLength - offset)
                return false;
            if (IsStartCapped && dist > 0)
            {
                if (dist > offset)
                    return false;
                outDistance = 0;
                return true;
            }
            if (isThisCapped && dist + thisLength < oppositeLength)
            {
                if (dist + thisLength < oppositeLength - offset)
                    return false;
                outDistance = oppositeLength - thisLength;
                return true;
            }
            if (toAxle.IsStartCapped && dist < 0)
            {
                if (dist < -offset)
                    return false;
                outDistance = 0;
                return true;
            }
            if (isOppositeCapped && dist + thisLength > oppositeLength)
            {
                if (dist + thisLength > oppositeLength + offset)
                    return false;
                outDistance = oppositeLength - thisLength;
                return true;
            }
            // A BarForRoundHole against anything but a Clip, Pin or PinSocket is held 4 units in
            // from either end, so lengths 20 and 40 shrink the range to -16 through 36.
            if ((SubType == (int)AxleT.BarForRoundHole && toConn.SubType != (int)AxleT.Clip
                && toConn.SubType != (int)AxleT.Pin && toConn.SubType != (int)AxleT.PinSocket)
                || (toConn.SubType == (int)AxleT.BarForRoundHole && SubType != (int)AxleT.Clip
                && SubType != (int)AxleT.Pin && SubType != (int)AxleT.PinSocket))
            {
                if (dist > oppositeLength - 4.0f)
                {
                    outDistance = oppositeLength - 4f;
                    return true;
                }
                if (dist < -thisLength + 4f)
                {
                    outDistance = -thisLength + 4f;
                    return true;
                }
            }
            else
            {
                if (dist > oppositeLength)
                {
                    outDistance = oppositeLength;
                    return true;
                }
                if (dist < -thisLength)
                {
                    outDistance = -thisLength;
                    return true;
                }
            }

        }
        else
        {
            // Opposite directions: dist may range from 0 to thisLength + oppositeLength, so 0 to
            // 60 for lengths 20 and 40. The same cap and 4-unit BarForRoundHole rules apply from
            // those ends.
            if (dist > thisLength + oppositeLength + offset || dist < -offset)
                return false;
            if (IsStartCapped && dist < oppositeLength)
            {
                if (dist < oppositeLength - offset)
                    return false;
                outDistance = oppositeLength;
                return true;
            }
            if (isThisCapped && dist > thisLength)
            {
                if (dist - thisLength > offset)
                    return false;
                outDistance = thisLength;
                return true;
            }
            if (toAxle.IsStartCapped && dist < thisLength) // for Bar get out of the Clip
            {
                if (dist < -offset + thisLength)
                    return false;
                outDistance = thisLength;
                return true;
            }
            if (isOppositeCapped && dist > oppositeLength)
            {
                if (dist > oppositeLength + offset)
                    return false;
                outDistance = oppositeLength;
                return true;
            }
            if ((SubType == (int)AxleT.BarForRoundHole && toConn.SubType != (int)AxleT.Clip
                && toConn.SubType != (int)AxleT.Pin && toConn.SubType != (int)AxleT.PinSocket
                && toConn.SubType != (int)AxleT.RoundHole)
                || (toConn.SubType == (int)AxleT.BarForRoundHole && SubType != (int)AxleT.Clip
                && SubType != (int)AxleT.Pin && SubType != (int)AxleT.PinSocket && SubType != (int)AxleT.RoundHole))
            {
                if (dist > thisLength + oppositeLength - 4.0f)
                {
                    outDistance = thisLength + oppositeLength - 4f;
                    return true;
                }
                if (dist < 4.0f)
                {
                    outDistance = 4f;
                    return true;
                }
            }
            else
            {
                if (dist > thisLength + oppositeLength)
                {
                    outDistance = thisLength + oppositeLength;
                    return true;
                }
                if (dist < 0)
                {
                    outDistance = 0f;
                    return true;
                }
            }
        }
        outDistance = dist; // Middle
                            // Should consider the little axis (Length under 9)
        if (thisLength < 9.0f && oppositeLength < 9.0f)
        {
            if (dotVal > 0)
                outDistance = 0f;
            else
                outDistance = (thisLength + oppositeLength) / 2.0f; // make the center position
        }

        return true;
    }

    /// <summary>
    /// Interactive placement: rotates the part onto the partner and shifts its start transform
    /// along the camera ray by screenDepthDiff. It then finds the allowed distance with the 4-unit
    /// tolerance, snaps it and places this point that far from the partner. The result is tested
    /// again with the strict check; on success it is returned relative to
    /// parentPartInitialTransform, so NewTransform times that start transform gives the final
    /// placement.
    /// </summary>
    public override ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentPartInitialTransform, IConnectivity toConn)
    {
        var result = new ConnectivityTestResult
        {
            ConnFrom = this,
            ConnTo = toConn,
            IsSuccess = true
        };
        var toAxle = toConn as Axle;
        Quaternion fromConvertedQuat = parentPartInitialTransform.GetQuaternionFromTransformMatrix();
        var _thisQuat = getRotationForConnection(fromConvertedQuat, toAxle) * fromConvertedQuat;
        var _fromConvertedOriginPos = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(parentPartInitialTransform.MultiplyPoint3x4(LocalPosition));
        var _unscaledMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * parentPartInitialTransform;
        // Moves this point's world position into screen space, changes its depth and maps it back.
        // The difference is added to the translation column, then the parent combined transform is
        // removed again so the matrix is back in the part's parent space.
        var _originScreenPos = camera.WorldToScreenPoint(_fromConvertedOriginPos);
        _originScreenPos.z -= screenDepthDiff;
        var _originColumnValue = (Vector3)_unscaledMatrix.GetColumn(3) + (camera.ScreenToWorldPoint(_originScreenPos) - _fromConvertedOriginPos);
        _unscaledMatrix.SetColumn(3, new Vector4(_originColumnValue.x, _originColumnValue.y, _originColumnValue.z, 1f));
        _unscaledMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse * _unscaledMatrix;
        float dist;
        bool isSameDirection = false;
        if (!getProjectedDistance(_unscaledMatrix, toAxle, out dist, out isSameDirection, k_snapTestThresholdValue))
        {
            result.IsSuccess = false;
            return result;
        }

        // Pin and TechnicPinSocket pairs snap to whole multiples of the coarse grid unit. If
        // either length is below that unit, they snap to multiples of the shorter length instead,
        // so lengths 10 and 30 with a larger coarse unit turn dist 17 into 20.
        if ((axleType == AxleT.TechnicPin || axleType == AxleT.TechnicPinWOHole) && toAxle.axleType == AxleT.TechnicPinSocket
            || (toAxle.axleType == AxleT.TechnicPin || toAxle.axleType == AxleT.TechnicPinWOHole) && axleType == AxleT.TechnicPinSocket)
        {
            // not snap on the center position when pin-pinsocket
            if (Preferences.Instance.BelleMexConfig.UseAxlePinSnapIn)
            {
                if (toAxle.length < Extenstions.UnitValueXZ(GridType.Coarse) || length < Extenstions.UnitValueXZ(GridType.Coarse))
                {
                    float round = Mathf.Min(toAxle.length, length);
                    dist = Mathf.Round(dist / round) * round;
                }
                else
                {
                    dist = Mathf.Round(dist / Extenstions.UnitValueXZ(GridType.Coarse)) * Extenstions.UnitValueXZ(GridType.Coarse);
                }
            }
        }
        else
        {
            if (Preferences.Instance.BelleMexConfig.UseAxleSnapIn)
            {
                // Same direction snaps dist itself to the coarse grid; otherwise the end of this
                // piece, dist - length, is snapped. Either snap applies only when it moves the
                // value by at most one fine unit.
                if (isSameDirection)
                {
                    var opToThisBARound = Extenstions.RoundToGridUnit(GridType.Coarse, dist);
                    if (Mathf.Abs(opToThisBARound - dist) <= Extenstions.UnitValueXZ(GridType.Fine))
                        dist = opToThisBARound;
                }
                else
                {
                    var opToThisEndBARound = Extenstions.RoundToGridUnit(GridType.Coarse, dist - length);
                    if (Mathf.Abs(opToThisEndBARound - dist + length) <= Extenstions.UnitValueXZ(GridType.Fine))
                        dist = opToThisEndBARound + length;
                }
            }
            // Shift rounds to half the coarse unit and Ctrl or Command to a quarter, truncated to
            // an integer; a step of 1 leaves dist unchanged.
            int round = 1;
            if (KeyboardShortCutManager.IsShift)
            {
                round = (int)(Extenstions.UnitValueXZ(GridType.Coarse) / 2);
            }
            else if (KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand)
            {
                round = (int)(Extenstions.UnitValueXZ(GridType.Coarse) / 4);
            }
            if (round != 1)
                dist = Mathf.Round(dist / round) * round;
        }
        var innerVec = toAxle.DirectionVector * dist;
        // Puts this point dist back from the partner's position along the partner's direction,
        // with the new rotation applied to the local offset.
        var innerPos = toAxle.Position - innerVec - _thisQuat * LocalPosition;
        result.NewTransform = Matrix4x4.TRS(innerPos, _thisQuat, Vector3.one);
        if (!isConnectableWithTransform(result.NewTransform, toConn))
        {
            result.IsSuccess = false;
        }
        else
            result.NewTransform = result.NewTransform * parentPartInitialTransform.inverse;
        return result;
    }

    /// <summary>
    /// Non-interactive placement from the part's current rotation. fromOffset is taken back into
    /// the part's unrotated frame and turned with the new rotation; this point plus that offset is
    /// then put on the partner's position plus toOffset. No distance limits are applied, and when
    /// the pair is not connectable IsSuccess is not set here.
    /// </summary>
    public override ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset)
    {
        var result = new ConnectivityTestResult()
        {
            ConnFrom = this,
            ConnTo = toConn
        };
        if (!isConnectable(toConn))
            return result;
        var vecDir = toConn.DirectionVector;
        Quaternion fromConvertedQuat = parentPart.TransformMatrix.GetQuaternionFromTransformMatrix();
        var _thisQuat = getRotationForConnection(fromConvertedQuat, toConn as Axle) * fromConvertedQuat;
        var resultMatrix = Matrix4x4.TRS(toConn.Position + toOffset - _thisQuat * (LocalPosition + Quaternion.Inverse(fromConvertedQuat) * fromOffset), _thisQuat, Vector3.one);
        result.IsSuccess = true;
        result.NewTransform = resultMatrix;
        return result;
    }

    /// <summary>
    /// Of the two rotations that take this direction onto the partner's direction or onto its
    /// reverse, keeps the one that moves this direction less. The part therefore turns by at most
    /// 90 degrees and may end up facing either way.
    /// </summary>
    public override Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
    {
        var toAxle = toConn as Axle;
        Vector3 _thisDir = initialPartQuaternion * LocalDirectionVector;

        Quaternion _quat = Quaternion.FromToRotation(_thisDir, toAxle.DirectionVector);

        Quaternion _quat2 = Quaternion.FromToRotation(-_thisDir, toAxle.DirectionVector);

        Quaternion resultQuat;
        if ((_quat * _thisDir - _thisDir).magnitude < (_quat2 * _thisDir - _thisDir).magnitude)
            resultQuat = _quat;
        else
            resultQuat = _quat2;

        if (IsCrossType && toAxle.IsCrossType)
        {
            var _thisFrontDir = resultQuat * initialPartQuaternion * LocalFrontDirectionVector;
            var _cosVal = Mathf.Clamp(Vector3.Dot(_thisFrontDir, toAxle.FrontDirectionVector), -1f, 1f);
            var _cross = Vector3.Cross(_thisFrontDir, toAxle.FrontDirectionVector);
            // For two cross types, the angle between front directions is reduced modulo 90 and
            // folded into -45 to 45, so 100 degrees gives 10 and 70 gives -20. Turning by that
            // amount about their cross product lines the fronts up at a multiple of 90 degrees.
            var _degree = (Mathf.Acos(_cosVal) * Mathf.Rad2Deg) % 90;
            if (_degree > 45)
            {
                _degree = -(90 - _degree);
            }
            resultQuat = Quaternion.AngleAxis(_degree, _cross) * resultQuat;
        }

        return resultQuat;
    }
    public override string write()
    {
        // Writes the fields in parseString's order, with flags as 0 or 1 and length divided by 25,
        // so 50 units is written as 2.
        string w = string.Format("{0} {1} {2} {3} {4}", IsStartCapped ? 1 : 0, IsEndCapped ? 1 : 0, length / 25f, IsGrabbing ? 1 : 0, IsRequireGrabbing ? 1 : 0);
        return write(w);
    }

    /// <summary>
    /// Writes the fields in parseBytes's order; unlike the text form, length is written in units
    /// without the factor of 25.
    /// </summary>
    public override byte[] writeBytes()
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        bw.Write(IsStartCapped);
        bw.Write(IsEndCapped);
        bw.Write(length);
        bw.Write(IsGrabbing);
        bw.Write(IsRequireGrabbing);
        bw.Flush();
        return writeBytes(ms.ToArray());
    }
}
