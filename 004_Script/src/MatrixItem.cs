/*
 * Represents one point of a connector grid and answers connection queries for it, mostly by
 * forwarding to its parent connector. Direction, type and transform properties read from or write
 * to the parent, while the item keeps its own altitude code, occupied area and grid indices.
 * isConnectable decides compatibility from which side is a Stud and from a table of altitude
 * codes, and the rotation and transform checks add direction and distance tests on top. World
 * position is cached and refreshed by the update methods. The getTransformMatrixForConnection
 * overloads compute where the parent part must go so this point lands on a target point.
 */
using System;
using System.Diagnostics;
using System.IO;
using PriviNex;
using Studio.Common;
using UnityEngine;
using Unity.Profiling;

public class MatrixItem : IConnectivity {
    /// <summary>
    /// These values are the altitude codes that isConnectable compares for the stud side.
    /// AntiStudType lists the codes for the receiving side.
    /// </summary>
    public enum StudType {
        Regular = 10,
        Hollow = 20,
        Stud3 = 3,
        Stud40 = 40,
        Stud50 = 50,
        Stud60 = 60
    }

    public enum AntiStudType {
        Regular = 10,
        Tube = 20,
        Anti40 = 40,
        Anti50 = 50,
        Post = 30
    }

    #region 字段

    protected int altitude;

    protected int columnIndex;

    protected int occupiedArea;

    protected int originalOccupiedArea; // 保存l3p解析出来的原始的矩阵，防止矩阵被修改后无法恢复原状

    protected IConnectivity parentConn;

    protected int rowIndex;
    /// <summary>
    /// Vector3.zero also means "not computed yet", so a point that really sits at the origin is
    /// recomputed on every Position read.
    /// </summary>
    protected Vector3 m_cachedPosition = Vector3.zero;

    #endregion 字段

    public MatrixItem() {
        // The chained assignment sets both altitude and originalOccupiedArea to 0. occupiedArea
        // and the indices keep their default 0.
        this.altitude = this.originalOccupiedArea = 0;
        this.parentConn = null;
    }

    public MatrixItem(Connectivity parent) : this() {
        this.parentConn = parent;
    }

    /// <summary>
    /// The copy shares the parent reference and copies the cached position. A caller that gives the
    /// copy a new parent must reset ParentConn, as Hole's copy constructor does.
    /// </summary>
    public MatrixItem(MatrixItem original) {
        m_cachedPosition = original.m_cachedPosition;
        this.parentConn = original.ParentConn;
        this.altitude = original.altitude;
        this.originalOccupiedArea = original.originalOccupiedArea;
        this.occupiedArea = original.occupiedArea;
        this.columnIndex = original.columnIndex;
        this.rowIndex = original.rowIndex;
    }

    #region 组件

    /// <summary>
    /// cos(45.57°) is about 0.70, so the parameterless rotation check accepts directions up to
    /// roughly 45° apart.
    /// </summary>
    private float DefaultAngleThresholdInDegree { get { return 45.57f; } }

    public int Altitude {
        get {
            return this.altitude;
        }
        set {
            this.altitude = value;
        }
    }

    public int OccupiedArea {
        get {
            return this.occupiedArea;
        }
        set {
            this.occupiedArea = value;
        }
    }
    public int OriginalOccupiedArea {
        get {
            return this.originalOccupiedArea;
        }
        set {
            this.originalOccupiedArea = value;
        }
    }
    public int ColumnIndex {
        get {
            return this.columnIndex;
        }
        set {
            this.columnIndex = value;
        }
    }
    public int RowIndex {
        get {
            return this.rowIndex;
        }
        set {
            this.rowIndex = value;
        }
    }
    public IConnectivity ParentConn {
        get {
            return this.parentConn;
        }
        set {
            this.parentConn = value;
        }
    }
    public float Length {
        get {
            return 0;
        }
    }

    /// <summary>
    /// The setters of SubType, OriginalConn and the parent-part properties discard the value. Reads
    /// go to the parent connector or, for OriginalConn, return this item.
    /// </summary>
    public int SubType {
        get { return this.parentConn.SubType; }
        set {
        }
    }

    public IConnectivity OriginalConn {
        get { return this; }
        set {
        }
    }

    public LDrawPart ParentPart { get => this.parentConn.ParentPart; set { } }

    public LDrawPart OriginalParentPart { get => this.parentConn.OriginalParentPart; set { } }

    public ITransformable ParentTransformable { get => ParentPart; set { } }

    public ITransformable OriginalParentTransformable { get => OriginalParentPart; set { } }

    public Studio.Connectivity.ConnectivityType ConnectivityType => this.parentConn.ConnectivityType;

    /// <summary>
    /// Setting a direction writes to the parent, so it changes the direction seen by every item
    /// that shares that parent.
    /// </summary>
    public Vector3 LocalDirectionVector { get => this.parentConn.LocalDirectionVector; set => this.parentConn.LocalDirectionVector = value; }
    public Vector3 DirectionVector => this.parentConn.DirectionVector;

    public Vector3 LocalFrontDirectionVector { get => this.parentConn.LocalFrontDirectionVector; set => this.parentConn.LocalFrontDirectionVector = value; }
    public Vector3 FrontDirectionVector => this.parentConn.FrontDirectionVector;

    public PhysicalT ConnType { get => this.parentConn.ConnType; set => this.parentConn.ConnType = value; }

    public Matrix4x4 TransformMatrix {
        get => this.parentConn.TransformMatrix;
        set {
            this.parentConn.TransformMatrix = value;
            // The cached position is refreshed right after the parent's transform changes, and the
            // refresh is skipped when there is no parent part.
            this.updateConnectivityOrientationInfo();
        }
    }

    public Vector3 Position {
        get {
            // The cache is not cleared when the part moves by other means. Only the update methods
            // and the TransformMatrix setter recompute it.
            if(m_cachedPosition == Vector3.zero) {
                if(this.ParentPart != null && this.ParentConn != null) {
                    // Applies the parent connector transform first and the part transform after
                    // it, giving the world point.
                    m_cachedPosition = this.ParentPart.TransformMatrix.MultiplyPoint3x4(
                        this.ParentConn.TransformMatrix.MultiplyPoint3x4(LocalPosition));
                } else {
                    m_cachedPosition = LocalPosition;
                }
            }
            return m_cachedPosition; 
        } 
    }

    public Vector3 LocalPosition {
        get {
            // Grid spacing is 10 units: RowIndex maps to x and ColumnIndex to z. Example: RowIndex
            // 2 and ColumnIndex 1 give (20, 0, 10).
            return new Vector3(this.rowIndex * 10, 0, this.columnIndex * 10);
        }
    }
    #endregion 组件

    #region 方法

    /// <summary>
    /// 解析矩阵子项
    /// </summary>
    public int parseString(string line) {
        // A null line leaves the item unchanged.
        if(line == null) return 0;
        var splits = line.Split(':');
        if(splits.Length == 0) return 0;
        this.altitude = int.Parse(splits[0]);
        // A third field is ignored, so three-part entries parse the same as two-part ones.
        if(splits.Length == 3) {
            this.originalOccupiedArea = int.Parse(splits[1]);
            this.occupiedArea = this.originalOccupiedArea;
        } else if(splits.Length == 2) {
            this.originalOccupiedArea = int.Parse(splits[1]);
            this.occupiedArea = this.originalOccupiedArea;
        } else {
            // A lone altitude sets the original area to 0 but leaves occupiedArea as it was.
            this.originalOccupiedArea = 0;
        }
        return 0;
    }

    /// <summary>
    /// 更新连接点的方向、全局位置等信息
    /// </summary>
    public void updateConnectivityOrientationInfo() {
        if(this.ParentPart == null) return;
        updateConnectivityOrientationInfo(this.ParentPart.TransformMatrix);
    }

    /// <summary>
    /// 更新连接点的方向、全局位置等信息
    /// </summary>
    /// <param name="newTransform">用来计算的新零件的坐标</param>
    public void updateConnectivityOrientationInfo(Matrix4x4 newTransform) {
        if(parentConn == null) return;
        // The parent is updated first because the cached position below reads the parent's
        // TransformMatrix.
        ParentConn.updateConnectivityOrientationInfo(newTransform);
        m_cachedPosition = newTransform.MultiplyPoint3x4(
                        ParentConn.TransformMatrix.MultiplyPoint3x4(LocalPosition));
    }
    private static readonly ProfilerMarker s_IsConnectableMarker = new ProfilerMarker("MatrixItem.isConnectable");
    public bool isConnectable(IConnectivity conn) {
        // The marker times each call in the Unity profiler.
        using(s_IsConnectableMarker.Auto())
        {
            var otherMatrixItem = conn as MatrixItem;
            if(this.parentConn == null) {
                UnityEngine.Debug.Log("parent is null");
                return false;
            }
            if(otherMatrixItem == null) return false;
            if(otherMatrixItem.ParentConn == null) return false;

            MatrixItem stud = null;
            MatrixItem antiStud = null;
            // Exact type checks decide the roles. If this item's parent is a Stud, this item is
            // the stud side and the other must not be a Stud. Otherwise the other item is treated
            // as the stud side, and its parent must not be a Hole.
            if(this.parentConn.GetType() == typeof(Stud)) {
                if(otherMatrixItem.ParentConn.GetType() == typeof(Stud)) return false;
                stud = this;
                antiStud = otherMatrixItem;
            } else {
                if(otherMatrixItem.parentConn.GetType() == typeof(Hole)) return false;
                stud = otherMatrixItem;
                antiStud = this;
            }

            // Only the stud side's area is tested, and a value below 4 cannot connect.
            if(stud.OccupiedArea < 4)
                return false;
            // Example: a stud with altitude 20 accepts anti-stud altitudes 10, 20 and 30.
            // Altitudes 60 and 3 both need 20, while 40 and 50 need the same value. Any unlisted
            // stud altitude fails.
            switch(stud.Altitude) {
            case (int)StudType.Regular:
                switch(antiStud.Altitude) {
                case (int)AntiStudType.Regular:
                    return true;
                default:
                    return false;
                }
            case (int)StudType.Hollow:
                switch(antiStud.Altitude) {
                case (int)AntiStudType.Regular:
                    return true;
                case (int)AntiStudType.Tube:
                    return true;
                case (int)AntiStudType.Post:
                    return true;
                default:
                    return false;
                }
            case (int)StudType.Stud40:
                if(antiStud.Altitude == 40)
                    return true;
                return false;
            case (int)StudType.Stud50:
                if(antiStud.Altitude == 50)
                    return true;
                return false;
            case (int)StudType.Stud60:
                if(antiStud.Altitude == 20)
                    return true;
                return false;
            case (int)StudType.Stud3:
                if(antiStud.Altitude == 20)
                    return true;
                return false;
            default:
                return false;
            }
        }
    }

    public bool isConnectableWithRotation(IConnectivity toMatrixItem) {
        return this.isConnectableWithRotation(toMatrixItem, this.DefaultAngleThresholdInDegree);
    }

    public bool isConnectableWithRotation(IConnectivity toMatrixItem, float angleThresholdInDegree) {
        if(!this.isConnectable(toMatrixItem)) return false;
        // The angle is converted to a cosine once, so the test can compare the direction dot
        // product against it directly.
        var angleThreshold=Mathf.Cos(angleThresholdInDegree * Mathf.Deg2Rad);
        if(Vector3.Dot(DirectionVector, toMatrixItem.DirectionVector) < angleThreshold)
            return false;
        return true;
    }

    public bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toMatrixItem) {
        if(!this.isConnectable(toMatrixItem)) return false;
        // Passes whenever the trial direction is less than 90° from the target's direction.
        var dist = Vector3.Dot(testQuaternionOfPart * LocalDirectionVector, toMatrixItem.DirectionVector);
        if(dist < 1e-06f)
            return false;
        return true;
    }

    public bool isConnectableWithTransform(IConnectivity toMatrixItem) {
        // Uses the default 45.57° threshold, then requires the two world points to be within one
        // fine grid unit of each other.
        if(!this.isConnectableWithRotation(toMatrixItem)) return false;
        if((Position - toMatrixItem.Position).magnitude > Extenstions.UnitValueXZ(GridType.Fine)) 
            return false;
        return true;
    }

    public bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toMatrixItem) {
        // The trial world point uses the same chain as Position, but with the proposed part
        // transform instead of the current one.
        var testQuaternionOfPart = testTransformOfPart.GetQuaternionFromTransformMatrix();
        if(!this.isConnectableWithRotation(testQuaternionOfPart, toMatrixItem))
            return false;
        var testPosition = testTransformOfPart.MultiplyPoint3x4(this.ParentConn.TransformMatrix.MultiplyPoint3x4(LocalPosition));
        if((testPosition - toMatrixItem.Position).magnitude > Extenstions.UnitValueXZ(GridType.Fine))
            return false;
        return true;
    }

    /// <summary>
    /// The offsets are ignored, and the call delegates to the single-target overload.
    /// </summary>
    public ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset) {
        return this.getTransformMatrixForConnection(toConn);
    }

    public ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset, IConnectivity fromConn2, IConnectivity toConn2, Vector3 fromOffset2, Vector3 toOffset2) {
        ConnectivityTestResult result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        // If the items cannot connect, the result is returned without IsSuccess or NewTransform
        // being set here.
        if(!this.isConnectable(toConn)) {
            return result;
        }
        var quaternionOfPart = this.ParentPart.TransformMatrix.GetQuaternionFromTransformMatrix();
        // The rotation turns the vector from this item to the second source point (both with their
        // offsets) onto the vector between the two target points, and is applied on top of the
        // part's current rotation.
        var newPartQuaternion = Quaternion.FromToRotation(fromConn2.Position + fromOffset2 - Position - fromOffset,
            toConn2.Position + toOffset2  - toConn.Position - toOffset) * quaternionOfPart;
        // The translation places this item's part-space point, after rotation, on toConn's world
        // position.
        var newPartTransform = Matrix4x4.TRS(toConn.Position
            - newPartQuaternion * this.ParentConn.TransformMatrix.MultiplyPoint3x4(this.LocalPosition), newPartQuaternion, Vector3.one);

        result.IsSuccess = true;
        result.NewTransform = newPartTransform;
        return result;
    }

    public ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthOfToConn, Matrix4x4 parentPartInitialTransform, IConnectivity toConn) {

        ConnectivityTestResult result = new ConnectivityTestResult {ConnFrom = this, ConnTo = toConn, IsSuccess = true};
        var toConnMatrixItem = toConn as MatrixItem;
        var quaternionOfPart = parentPartInitialTransform.GetQuaternionFromTransformMatrix();
        // A non-MatrixItem target keeps the rotation; its position is read through the interface.
        var newPartQuaternion = (toConnMatrixItem == null) ? quaternionOfPart
            : this.getRotationForConnection(quaternionOfPart, toConnMatrixItem);
        // Uses the same placement rule, then makes the result relative to the initial transform.
        // No connectability check is made here, so IsSuccess stays true.
        var newPartTransform = Matrix4x4.TRS(toConn.Position 
            - newPartQuaternion * this.ParentConn.TransformMatrix.MultiplyPoint3x4(LocalPosition), newPartQuaternion, Vector3.one);

        newPartTransform *= parentPartInitialTransform.inverse;

        result.NewTransform = newPartTransform;
        return result;
    }

    /// <summary>
    /// Returns an absolute transform built from the part's current rotation. Because toConn has
    /// static type IConnectivity, the axis-only overload of getRotationForConnection is chosen, so
    /// no front alignment happens.
    /// </summary>
    public ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn) {
        ConnectivityTestResult result = new ConnectivityTestResult {ConnFrom = this, ConnTo = toConn, IsSuccess = true};
        var quaternionOfPart = this.ParentPart.TransformMatrix.GetQuaternionFromTransformMatrix();
        var newPartQuaternion = this.getRotationForConnection(quaternionOfPart, toConn);
        var newPartTransform = Matrix4x4.TRS(toConn.Position
            - newPartQuaternion * this.ParentConn.TransformMatrix.MultiplyPoint3x4(LocalPosition), newPartQuaternion, Vector3.one);

        result.NewTransform = newPartTransform;
        return result;
    }


    /// <summary>
    /// Items store nothing of their own in text or binary form. Hole writes each item's altitude
    /// and area itself.
    /// </summary>
    public void parseBytes(BinaryReader br) {
    }

    public string write() {
        return "";
    }
    /// <summary>
    /// Recomputes only this item's cached position without updating the parent connector, so the
    /// parent's TransformMatrix must already be current.
    /// </summary>
    public void updateMatrixOrientationInfo(Matrix4x4 newTransform) {
        if(parentConn == null) return;
        m_cachedPosition = newTransform.MultiplyPoint3x4(
            ParentConn.TransformMatrix.MultiplyPoint3x4(LocalPosition));
    }

    /// <summary>
    /// 根据零件方向和目标矩阵子项的方向，计算新的quaternion
    /// </summary>
    public Quaternion getRotationForConnection(Quaternion initialPartQuaternion, MatrixItem toMatrixItem) {
        // Step one rotates the part so this connector's direction matches the target's. The result
        // is kept as an absolute rotation.
        var targetPartQuaternion = Quaternion.FromToRotation(initialPartQuaternion * LocalDirectionVector, toMatrixItem.DirectionVector) * initialPartQuaternion;

        var targetLocal = targetPartQuaternion * this.parentConn.TransformMatrix.MultiplyVector(Vector3.left);
        Vector3 flippedLocalLeft = -targetLocal;

        // The candidates are the connector's forward, left, reversed left and reversed forward
        // after step one, tested in that order. A later candidate wins only if it is strictly
        // closer to the target's front direction.
        var targetLocalFornt = targetPartQuaternion * this.parentConn.TransformMatrix.MultiplyVector(Vector3.forward);
        Vector3 flippedLocalFront = -targetLocalFornt;
        var connectLoaclFront = targetLocalFornt;
        var frontDist = (targetLocalFornt - toMatrixItem.FrontDirectionVector).magnitude;
        var leftDist = (targetLocal - toMatrixItem.FrontDirectionVector).magnitude;
        if(leftDist < frontDist) {
            connectLoaclFront = targetLocal;
            frontDist = leftDist;
        }
        leftDist = (flippedLocalLeft - toMatrixItem.FrontDirectionVector).magnitude;
        if(leftDist < frontDist) {
            connectLoaclFront = flippedLocalLeft;
            frontDist = leftDist;
        }
        leftDist = (flippedLocalFront - toMatrixItem.FrontDirectionVector).magnitude;
        if(leftDist < frontDist) {
            connectLoaclFront = flippedLocalFront;
            frontDist = leftDist;
        }

        // Step two twists the part by the rotation that brings the chosen candidate onto the
        // target's front direction, so the result snaps to the nearest of the four. Example: if
        // forward is 80° off and left is 10° off, left is chosen and the twist is 10°.
        targetPartQuaternion = Quaternion.FromToRotation(connectLoaclFront, toMatrixItem.FrontDirectionVector) * targetPartQuaternion;

        return targetPartQuaternion;
    }
    public Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn) {
        // Aligns the axis only. The returned rotation already includes initialPartQuaternion,
        // unlike the delta rotations returned by Fixed and Hinge.
        var targetPartQuaternion = Quaternion.FromToRotation(initialPartQuaternion * LocalDirectionVector, toConn.DirectionVector) * initialPartQuaternion;
        return targetPartQuaternion;
    }

    public byte[] writeBytes() {
        return null;
    }
    #endregion 方法
}
