/*
 * Draws and picks connection markers each frame for the connect tool and for the flexible-brick
 * editor. LateUpdate runs UpdateConnectToolControlInfo and then UpdateFlexibleModeInfo. Both build
 * ControlInfoPoint objects under this component, which Start publishes as Current so the
 * ControlInfoPoint factories can parent to it. In the first click phase, markers sit on the
 * selected brick's connections, and the one nearest the mouse on screen is written to
 * ToolBar_SnapTool as the From connection. In the second click phase, markers sit on a different,
 * unselected brick, filtered by angle and distance against that From choice, and the nearest is
 * written as the To connection.
 */
using System.Collections.Generic;
using System.Linq;
using Studio.Connectivity;
using UnityEngine;
using Zenject;

public class ConnectToolInfoWorld : MonoBehaviour
{
    /// <summary>
    /// Segment length used to split pin-type axles into pickable pieces. It is also the spacing at
    /// which target segments are marked as guides in the second click phase.
    /// </summary>
    private const int CylinderLengthPin = 10;
    /// <summary>
    /// Segment length for every other connection, so each unit of length gets its own marker.
    /// </summary>
    private const int CylinderLengthDefault = 1;

    /// <summary>
    /// Angle tolerance, in degrees, passed to isConnectableWithRotation when target connections are
    /// filtered against the chosen From connection.
    /// </summary>
    private const float AngleThresholdInDegreeForSnap = 90f;

    #region static variable

    /// <summary>
    /// Set in Start. ControlInfoPoint factories parent every new marker to this instance's
    /// transform, so no marker can be created before Start has run.
    /// </summary>
    public static ConnectToolInfoWorld Current;

    #endregion


    /// <summary>
    /// Pointing brick and sub-model part that the current first-phase markers were built for. The
    /// markers are destroyed and rebuilt when either differs from the selection manager's current
    /// values.
    /// </summary>
    private LDrawPart prevPointingBrick = null;
    private LDrawPart prevPointingInSubModel = null;
    /// <summary>
    /// Sphere and thin-cylinder markers for the flexible brick. They are destroyed and rebuilt on
    /// every UpdateFlexibleModeInfo call.
    /// </summary>
    private List<ControlInfoPoint> controlInfoPointForFlexList = new List<ControlInfoPoint>();
    /// <summary>
    /// Pickable connect-tool markers. This class owns them, and clearConnectoToolControlInfo
    /// destroys them.
    /// </summary>
    private List<ControlInfoPoint> controlInfoPointList = new List<ControlInfoPoint>();
    /// <summary>
    /// Highlighted marker that shows the From connection during the second click phase. It survives
    /// clearConnectoToolControlInfo() without clearAll, and it is destroyed when the first phase
    /// runs again.
    /// </summary>
    private ControlInfoPoint fromConnInfoPoint;
    private SelectionManager _selectionManager;
    private Preferences _preferences;


    /// <summary>
    /// Destroys the pickable markers. With clearAll it also destroys the From marker, which
    /// otherwise has to persist across second-phase frames.
    /// </summary>
    private void clearConnectoToolControlInfo(bool clearAll = false)
    {
        if (controlInfoPointList.Count != 0)
        {
            foreach (ControlInfoPoint item in controlInfoPointList)
            {
                Destroy(item.gameObject);
            }
            controlInfoPointList.Clear();
        }
        if (clearAll && fromConnInfoPoint != null)
        {
            Destroy(fromConnInfoPoint.gameObject);
            fromConnInfoPoint = null;
        }
    }

    /// <summary>
    /// Destroys every flexible-brick marker and empties the list, so the next build starts from
    /// nothing.
    /// </summary>
    private void clearFlexControlInfo()
    {
        foreach (ControlInfoPoint item in controlInfoPointForFlexList)
        {
            Destroy(item.gameObject);
        }
        controlInfoPointForFlexList.Clear();
    }


    private enum ConnectToolInfoT
    {
        SelectFromConn,
    }

    /// <summary>
    /// Pin, VanesHalfPin and BeamHoles axle subtypes get CylinderLengthPin (10). Every other
    /// connection, including anything that is not an Axle, gets 1.
    /// </summary>
    private static int GetConnectionCylinderLength(IConnectivity conn)
    {
        if (conn is Axle axle)
        {
            AxleType axleType = (AxleType)axle.SubType;

            if (axleType == AxleType.VanesHalfPin || axleType == AxleType.Pin || axleType == AxleType.BeamHoles)
            {
                return CylinderLengthPin;
            }
        }

        return CylinderLengthDefault;
    }

    /// <summary>
    /// Builds and picks connect-tool markers for this frame. Leaving connect-tool mode removes
    /// every marker, including the From marker.
    /// </summary>
    private void UpdateConnectToolControlInfo()
    {
        if (_preferences.BelleMexConfig.ToolMode != ToolModeT.ConnectTool)
        {
            clearConnectoToolControlInfo(true);
        }
        else
        {

            // Connection positions and directions are mapped through this sub-model transform to
            // place markers in the world.
            Matrix4x4 subModelTransformModifiedByChildMatrix =
                SubModelEditingManager.Instance.ParentCombinedTransformMatrix;

            // First click phase: pick a From connection on a selected brick.
            if (!ToolBar_SnapTool.Current.IsSecondClick)
            {
                LDrawPart pointingPart = _selectionManager.PointingBrickInfo.PointingBrick;
                // Only a selected brick under the mouse offers From connections. Anything else
                // clears all markers, including the From marker, and ends this frame's work.
                if (pointingPart != null && pointingPart.IsSelected)
                {

                    // While the same part stays under the mouse, the existing markers are reused.
                    // Only a change triggers the destroy-and-rebuild below.
                    if (_selectionManager.PointingBrickInfo.PointingBrick != prevPointingBrick ||
                    _selectionManager.PointingBrickInfo.PointingBrickInSubModel != prevPointingInSubModel)
                    {
                        clearConnectoToolControlInfo();

                        LDrawPart p = _selectionManager.PointingBrickInfo.PointingBrick;
                        LDrawPart pPartInASubModel = _selectionManager.PointingBrickInfo.PointingBrickInSubModel;

                        List<IConnectivity> conns = new List<IConnectivity>();
                        // Takes plain connectivities except holes and studs. Studs and holes are
                        // taken from the matrix lists below instead.
                        foreach (Connectivity conn in p.ConnectivityList)
                        {
                            if (!(conn is Hole) && !(conn is Stud))
                            {
                                if (IsPointingBricksConnectivity(pPartInASubModel, conn))
                                {
                                    conns.Add(conn);
                                }
                            }
                        }

                        foreach (MatrixItem si in p.StudMatrixItemList)
                        {
                            if (IsPointingBricksConnectivity(pPartInASubModel, si))
                            {
                                // Only stud items whose row and column indices are both odd get a
                                // marker, e.g. (1,1), (1,3) and (3,1). An even index on either
                                // axis skips the item.
                                if (si.ColumnIndex % 2 == 1 && si.RowIndex % 2 == 1)
                                {
                                    conns.Add(si);
                                }
                            }
                        }

                        foreach (MatrixItem si in p.HoleMatrixItemList)
                        {
                            if (IsPointingBricksConnectivity(pPartInASubModel, si))
                            {
                                conns.Add(si);
                            }
                        }

                        foreach (var conn in conns)
                        {
                            // Refreshes the orientation so that Position and DirectionVector below
                            // are current.
                            conn.updateConnectivityOrientationInfo();

                            Vector3 connPosition = conn.Position;
                            ControlInfoPoint cip = null;
                            // A zero-length connection becomes one cube. A longer one is split
                            // into cylinder segments.
                            if (conn.Length == 0)
                            {
                                cip = ControlInfoPoint.InstantiateCube(subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(connPosition));
                                cip.Conn = conn;
                                controlInfoPointList.Add(cip);
                            }
                            else
                            {
                                int cylinderLength = GetConnectionCylinderLength(conn);

                                // Segments step by cylinderLength from Position along
                                // -DirectionVector. For Length 25 with a pin (10), i = 0, 10 and
                                // 20 give centres at 5, 15 and 25 and lengths 10, 10 and 5. The
                                // first segment, and the last one (20 + 10 >= 25), are guides; the
                                // middle one is not.
                                for (int i = 0; i < conn.Length; i += cylinderLength)
                                {
                                    bool isGuide = i == 0 || i + cylinderLength >= conn.Length;
                                    float distanceAlongDir = (float)(i + cylinderLength / 2f);
                                    cip = ControlInfoPoint.InstantiateCylinder(subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(connPosition - conn.DirectionVector * distanceAlongDir), Mathf.Min(conn.Length - i, cylinderLength), subModelTransformModifiedByChildMatrix.MultiplyVector(conn.DirectionVector), isGuide: isGuide);
                                    cip.Conn = conn;
                                    // Stored so that a pick can record how far along the
                                    // connection the chosen segment lies.
                                    cip.DistanceAlongDir = distanceAlongDir;
                                    controlInfoPointList.Add(cip);
                                }
                            }
                        }
                    }

                    // The mouse position is the screen projection of the viewport's last hit
                    // point.
                    Camera cam = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
                    Vector2 mousePos = cam.WorldToScreenPoint(ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos);

                    float minDistance = float.MaxValue;
                    ControlInfoPoint closestControlInfoPoint = null;
                    foreach (ControlInfoPoint cip in controlInfoPointList)
                    {
                        Vector3 connPosition = cip.Position;
                        Vector2 position = cam.WorldToScreenPoint(connPosition);

                        // The nearest marker in screen pixels wins. The snap tool fields are
                        // overwritten on each closer marker, so after the loop they hold the
                        // closest marker's values. An empty list leaves them unchanged.
                        if ((mousePos - position).magnitude < minDistance)
                        {
                            minDistance = (mousePos - position).magnitude;

                            if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                            {
                                ToolBar_SnapTool.Current.FromConnectivity_SecondPoint = cip.Conn;
                                // Offset from the connection's transformed origin to the picked
                                // segment, so a long connection is grabbed at a specific segment.
                                ToolBar_SnapTool.Current.FromOffset_SecondPoint = cip.Position - subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(cip.Conn.Position);
                                ToolBar_SnapTool.Current.DistanceAlongDir_SecondPoint = cip.DistanceAlongDir;
                            }
                            else
                            {

                                ToolBar_SnapTool.Current.FromConnectivity = cip.Conn;
                                ToolBar_SnapTool.Current.FromOffset = cip.Position - subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(cip.Conn.Position);
                                ToolBar_SnapTool.Current.DistanceAlongDir = cip.DistanceAlongDir;
                            }
                            closestControlInfoPoint = cip;
                        }
                    }

                    // Null only when the list is empty.
                    if (closestControlInfoPoint != null)
                    {
                        closestControlInfoPoint.Highlight();
                    }

                    // The From marker belongs to the second phase, so any left-over one is
                    // discarded once the first phase runs.
                    if (fromConnInfoPoint != null)
                    {
                        Destroy(fromConnInfoPoint.gameObject);
                        fromConnInfoPoint = null;
                    }

                }
                else
                {
                    // 마우스가 다른 브릭 위에 있지 않으면 지워주기
                    clearConnectoToolControlInfo(true);
                    return;
                }
            }
            else
            {

                // Second click phase: the target markers are rebuilt every frame, and the From
                // marker is kept.
                clearConnectoToolControlInfo();

                // Created once per second phase from the From connection, or from the second point
                // in multi-point mode. A cylinder is placed at the position plus the recorded
                // offset and is one segment long, not the whole connection.
                if (fromConnInfoPoint == null)
                {
                    if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                    {
                        if (ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Length == 0)
                        {
                            fromConnInfoPoint = ControlInfoPoint.InstantiateCube(subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Position), highlight: true);
                        }
                        else
                        {
                            fromConnInfoPoint = ControlInfoPoint.InstantiateCylinder(subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Position + ToolBar_SnapTool.Current.FromOffset_SecondPoint), GetConnectionCylinderLength(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint), subModelTransformModifiedByChildMatrix.MultiplyVector(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.DirectionVector), highlight: true);
                        }
                    }
                    else
                    {
                        if (ToolBar_SnapTool.Current.FromConnectivity.Length == 0)
                        {
                            fromConnInfoPoint = ControlInfoPoint.InstantiateCube(subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity.Position), highlight: true);
                        }
                        else
                        {
                            fromConnInfoPoint = ControlInfoPoint.InstantiateCylinder(subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity.Position + ToolBar_SnapTool.Current.FromOffset), GetConnectionCylinderLength(ToolBar_SnapTool.Current.FromConnectivity), subModelTransformModifiedByChildMatrix.MultiplyVector(ToolBar_SnapTool.Current.FromConnectivity.DirectionVector), highlight: true);
                        }
                    }
                }

                LDrawPart pointingPart = _selectionManager.PointingBrickInfo.PointingBrick;

                // 마우스가 다른 브릭 위에 있지 않으면 지워주기
                if (pointingPart != null && pointingPart != ToolBar_SnapTool.Current.FromPart)
                {
                    // If the pointed part is missing, is the From part or is selected, the list
                    // stays empty after the clear above, so no To connection is written this
                    // frame.
                    if (pointingPart.IsSelected == false)
                    {
                        LDrawPart p = _selectionManager.PointingBrickInfo.PointingBrick;
                        LDrawPart pPartInASubModel = _selectionManager.PointingBrickInfo.PointingBrickInSubModel;

                        List<IConnectivity> conns = new List<IConnectivity>();

                        // Unlike the first phase, holes, studs and every stud matrix item are
                        // candidates here.
                        foreach (Connectivity conn in p.ConnectivityList)
                        {
                            if (IsPointingBricksConnectivity(pPartInASubModel, conn))
                            {
                                // Together, the two tests check one From connection only:
                                // FromConnectivity in single-point mode and
                                // FromConnectivity_SecondPoint in multi-point mode. It must pass
                                // isConnectableWithRotation within the 90° threshold.
                                if (ToolBar_SnapTool.Current.IsMultiPointConnect || conn.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity, angleThresholdInDegree: AngleThresholdInDegreeForSnap))
                                {
                                    if (!ToolBar_SnapTool.Current.IsMultiPointConnect || conn.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint, angleThresholdInDegree: AngleThresholdInDegreeForSnap))
                                    {
                                        conns.Add(conn);
                                    }
                                }
                            }
                        }

                        foreach (MatrixItem item in p.StudMatrixItemList)
                        {
                            if (IsPointingBricksConnectivity(pPartInASubModel, item))
                            {
                                if (ToolBar_SnapTool.Current.IsMultiPointConnect || item.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity, angleThresholdInDegree: AngleThresholdInDegreeForSnap))
                                {
                                    if (!ToolBar_SnapTool.Current.IsMultiPointConnect || item.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint, angleThresholdInDegree: AngleThresholdInDegreeForSnap))
                                    {
                                        conns.Add(item);
                                    }
                                }
                            }
                        }

                        foreach (MatrixItem item in p.HoleMatrixItemList)
                        {
                            if (IsPointingBricksConnectivity(pPartInASubModel, item))
                            {
                                if (ToolBar_SnapTool.Current.IsMultiPointConnect || item.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity, angleThresholdInDegree: AngleThresholdInDegreeForSnap))
                                {
                                    if (!ToolBar_SnapTool.Current.IsMultiPointConnect || item.isConnectableWithRotation(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint, angleThresholdInDegree: AngleThresholdInDegreeForSnap))
                                    {
                                        conns.Add(item);
                                    }
                                }
                            }
                        }

                        // multi point connect 할 때 connectivity 선택 후보의 제한 조건 : forward point from fromConnectivity 를 중심으로 forward point from fromConnectivity_SecondPoint 는 일정 거리 이내에 있어야 함. (원래는 이런 제한이 없어서, 되고 안되는 경우가 보는 사람의 입장에서는 헷갈릴 수 있음)
                        bool isConstrainedByFromAndSecondPoints = !ToolBar_SnapTool.Current.IsIgnoreHinge && ToolBar_SnapTool.Current.IsMultiPointConnect;
                        // Window of allowed distances from the first target point (ToConnectivity
                        // position plus ToOffset) for second-point candidates. The window is
                        // applied only in multi-point mode, and both paths below overwrite these
                        // defaults.
                        float minDistanceToFromConnectivityForSecondPointCandidate = 0f; //default value
                        float maxDistanceToFromConnectivityForSecondPointCandidate = int.MaxValue; //default value
                        if (isConstrainedByFromAndSecondPoints)
                        {
                            // The hinge bound applies only when the snap tool reports a hingeable
                            // connection.
                            isConstrainedByFromAndSecondPoints = ToolBar_SnapTool.Current.IsHingeable;
                            if (isConstrainedByFromAndSecondPoints)
                            {
                                if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                                {
                                    // d1 and d2 are the hinge's distances to the first and second
                                    // From points. Two points at those distances from one point
                                    // lie between |d2 − d1| and d1 + d2 apart, e.g. d1 = 3 and d2
                                    // = 5 allow 2 to 8.
                                    float d1max = (ToolBar_SnapTool.Current.HingeableConn.Position - ToolBar_SnapTool.Current.FromConnectivity.Position - ToolBar_SnapTool.Current.FromOffset).magnitude;
                                    float d2max = (ToolBar_SnapTool.Current.HingeableConn.Position -
                                                   ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Position -
                                                   ToolBar_SnapTool.Current.FromOffset_SecondPoint).magnitude;
                                    maxDistanceToFromConnectivityForSecondPointCandidate = d1max + d2max;
                                    minDistanceToFromConnectivityForSecondPointCandidate = Mathf.Abs(d2max - d1max);
                                }
                            }
                        }

                        if (!isConstrainedByFromAndSecondPoints)
                        {
                            // Without the hinge bound, the window is FromConnDistance ± 1, e.g. 20
                            // gives 19 to 21.
                            maxDistanceToFromConnectivityForSecondPointCandidate = ToolBar_SnapTool.Current.FromConnDistance + 1f; //각각의 단일 포인트로 스냅된 건 거리 상 제한 넣지 않음.
                            minDistanceToFromConnectivityForSecondPointCandidate = ToolBar_SnapTool.Current.FromConnDistance - 1f; //각각의 단일 포인트로 스냅된 건 거리 상 제한 넣지 않음.
                        }

                        foreach (var conn in conns)
                        {
                            conn.updateConnectivityOrientationInfo();

                            Vector3 connPosition = conn.Position;
                            ControlInfoPoint cip = null;
                            if (conn.Length == 0)
                            {
                                // multi point connect 할 때 connectivity 선택 후보의 제한 조건 : forward point from fromConnectivity 를 중심으로 forward point from fromConnectivity_SecondPoint 는 일정 거리 이내에 있어야 함. (원래는 이런 제한이 없어서, 되고 안되는 경우가 보는 사람의 입장에서는 헷갈릴 수 있음)

                                if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                                {
                                    // Candidates outside the window are skipped without a marker.
                                    // The check uses positions before the sub-model transform.
                                    if ((connPosition - ToolBar_SnapTool.Current.ToConnectivity.Position - ToolBar_SnapTool.Current.ToOffset).magnitude < minDistanceToFromConnectivityForSecondPointCandidate)
                                        continue;
                                    if ((connPosition - ToolBar_SnapTool.Current.ToConnectivity.Position - ToolBar_SnapTool.Current.ToOffset).magnitude > maxDistanceToFromConnectivityForSecondPointCandidate)
                                        continue;
                                }

                                cip = ControlInfoPoint.InstantiateCube(subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(connPosition));
                                cip.Conn = conn;
                                controlInfoPointList.Add(cip);
                            }
                            else
                            {
                                // The target's segments are aligned with the picked From segment,
                                // measured in the target's own length frame.
                                var fromCandConn = ToolBar_SnapTool.Current.IsMultiPointConnect
                                    ? ToolBar_SnapTool.Current.FromConnectivity_SecondPoint
                                    : ToolBar_SnapTool.Current.FromConnectivity;
                                var fromCandDistanceAlongDir = ToolBar_SnapTool.Current.IsMultiPointConnect
                                    ? ToolBar_SnapTool.Current.DistanceAlongDir_SecondPoint
                                    : ToolBar_SnapTool.Current.DistanceAlongDir;

                                // For opposite directions, the From distance is measured from the
                                // other end, e.g. length 20 at distance 5 becomes 15.
                                if (Vector3.Dot(fromCandConn.DirectionVector, conn.DirectionVector) < 0)
                                {
                                    fromCandDistanceAlongDir = fromCandConn.Length - fromCandDistanceAlongDir;
                                }

                                // Shifts by the length difference, e.g. a From length of 20 at 15
                                // against a target of length 30 becomes 25.
                                fromCandDistanceAlongDir += conn.Length - fromCandConn.Length;

                                // The smaller of the two segment lengths is used, so a pin paired
                                // with a non-pin steps by 1.
                                int cylinderLength = Mathf.Min(GetConnectionCylinderLength(conn), GetConnectionCylinderLength(fromCandConn));

                                for (int i = 0; i < conn.Length; i += cylinderLength)
                                {
                                    float distanceAlongDir = (float)(i + cylinderLength / 2f);

                                    // A segment is a guide when its centre lies a whole multiple
                                    // of CylinderLengthPin from the adjusted From distance. With
                                    // 25 as that distance and 10-unit segments, the centres 5, 15
                                    // and 25 differ by -20, -10 and 0, so all three are guides. C#
                                    // % keeps the sign, but a zero remainder is detected either
                                    // way.
                                    bool isGuide = Mathf.RoundToInt(distanceAlongDir - fromCandDistanceAlongDir) % CylinderLengthPin == 0;

                                    Vector3 controlPointPos = connPosition - conn.DirectionVector * distanceAlongDir;

                                    // multi point connect 할 때 connectivity 선택 후보의 제한 조건 : forward point from fromConnectivity 를 중심으로 forward point from fromConnectivity_SecondPoint 는 일정 거리 이내에 있어야 함. (원래는 이런 제한이 없어서, 되고 안되는 경우가 보는 사람의 입장에서는 헷갈릴 수 있음)

                                    if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                                    {
                                        // The same window test as for cubes, applied to each
                                        // segment centre before the transform.
                                        if ((controlPointPos - ToolBar_SnapTool.Current.ToConnectivity.Position - ToolBar_SnapTool.Current.ToOffset).magnitude < minDistanceToFromConnectivityForSecondPointCandidate)
                                            continue;
                                        if ((controlPointPos - ToolBar_SnapTool.Current.ToConnectivity.Position - ToolBar_SnapTool.Current.ToOffset).magnitude > maxDistanceToFromConnectivityForSecondPointCandidate)
                                            continue;
                                    }

                                    cip = ControlInfoPoint.InstantiateCylinder(subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(controlPointPos), Mathf.Min(conn.Length - i, cylinderLength), subModelTransformModifiedByChildMatrix.MultiplyVector(conn.DirectionVector), isGuide: isGuide);
                                    cip.Conn = conn;
                                    controlInfoPointList.Add(cip);
                                }
                            }
                        }
                    }
                }

                Camera cam = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
                Vector2 mousePos = cam.WorldToScreenPoint(ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos);

                float minDistance = float.MaxValue;
                ControlInfoPoint closestControlInfoPoint = null;
                foreach (ControlInfoPoint cip in controlInfoPointList)
                {
                    Vector3 connPosition = cip.Position;
                    Vector2 position = cam.WorldToScreenPoint(connPosition);

                    // Same nearest-in-screen search as in the first phase, but the results go to
                    // the To fields. DistanceAlongDir is not recorded for targets.
                    if ((mousePos - position).magnitude < minDistance)
                    {
                        minDistance = (mousePos - position).magnitude;

                        if (ToolBar_SnapTool.Current.IsMultiPointConnect)
                        {
                            ToolBar_SnapTool.Current.ToConnectivity_SecondPoint = cip.Conn;
                            ToolBar_SnapTool.Current.ToOffset_SecondPoint = cip.Position - subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(cip.Conn.Position);
                        }
                        else
                        {

                            ToolBar_SnapTool.Current.ToConnectivity = cip.Conn;
                            ToolBar_SnapTool.Current.ToOffset = cip.Position - subModelTransformModifiedByChildMatrix.MultiplyPoint3x4(cip.Conn.Position);
                        }

                        closestControlInfoPoint = cip;
                    }
                }


                if (closestControlInfoPoint != null)
                {
                    closestControlInfoPoint.Highlight();
                }
            }
        }
    }

    /// <summary>
    /// With no sub-model part, every connection of the pointed brick qualifies. Otherwise only the
    /// connections that originate from that part qualify.
    /// </summary>
    private static bool IsPointingBricksConnectivity(LDrawPart pointingBrickInASubModel, IConnectivity conn)
    {
        if (pointingBrickInASubModel == null)
        {
            return true;
        }

        return IsACopiedConnectivityFrom(pointingBrickInASubModel, conn);
    }

    /// <summary>
    /// For an ordinary model, the connection's original parent must be the part itself. For a
    /// modified flexible or assembly brick, it may be any sub-part the model contains. The as cast
    /// yields null when the original parent is not an LDrawPart.
    /// </summary>
    private static bool IsACopiedConnectivityFrom(LDrawPart fromPart, IConnectivity connectivity)
    {
        if (!fromPart.Model.IsModifiedFlexibleOrAssemblyBrick)
        {
            return connectivity.OriginalParentTransformable == fromPart;
        }

        return fromPart.Model.ContainsSubPart(connectivity.OriginalParentTransformable as LDrawPart);
    }

    /// <summary>
    /// Rebuilds the flexible brick's markers every frame: one sphere per mass and one thin cylinder
    /// between each pair of consecutive masses. Nothing is drawn when no flexible brick is active
    /// or when the masses array is null.
    /// </summary>
    void UpdateFlexibleModeInfo()
    {
        clearFlexControlInfo();

        if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
            return;

        // Masses are in the flexible brick's local space. Brick transform, then sub-model
        // transform, maps them into the world.
        Matrix4x4 subLdrModelTransform = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix;
        Vector3[] masspos = FlexibleBrickManager.Instance.activeMegaRope.masspos;

        if (masspos == null)
            return;

        ControlInfoPoint cip;

        Camera cam = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
        Vector2 mousePos = cam.WorldToScreenPoint(ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos);

        float minDistance = float.MaxValue;
        ControlInfoPoint closestControlInfoPoint = null;
        for (int i = 0; i < masspos.Length; i++)
        {
            Vector3 connPosition = subLdrModelTransform.MultiplyPoint3x4(masspos[i]);
            cip = ControlInfoPoint.InstantiateSphere(connPosition);
            controlInfoPointForFlexList.Add(cip);

            if (FlexibleBrickManager.Instance.DraggingMass != null) // 현재 드래그 중인 마스가 있으면, 그 마스 위치에 가장 가까운 마스가 역시 highlight됨
            {
                // In this branch, distance is measured between mass positions as stored, not in
                // screen pixels.
                if ((FlexibleBrickManager.Instance.DraggingMass.pos - masspos[i]).magnitude < minDistance)
                {
                    minDistance = (FlexibleBrickManager.Instance.DraggingMass.pos - masspos[i]).magnitude;
                    closestControlInfoPoint = cip;
                }
            }
            else // ((FlexibleBrickManager.Instance.DraggingMass == null) / 즉 현재 드래그 중인 마스가 없으면, 마우스에 가장 가까운 마스가 highlight됨
            {
                Vector2 position = cam.WorldToScreenPoint(connPosition);

                if ((mousePos - position).magnitude < minDistance)
                {
                    minDistance = (mousePos - position).magnitude;
                    closestControlInfoPoint = cip;
                }
            }
        }


        if (_selectionManager.PointingBrickInfo.PointingBrick != null) // 여기 PointingBrick 은 플렉시블 브릭이 아니라, 플렉시블브릭에 마스를 draggin할 때 여전히 존재하는 그 스냅타겟 브릭을 의미함.
            if (closestControlInfoPoint != null)
                closestControlInfoPoint.Highlight();

        // n masses give n - 1 segments, and a single mass gives none. delta points from mass i+1
        // to mass i, and InstantiateThinCylinder steps back half its length from mass i, which
        // centres each segment between the two masses.
        for (int i = 0; i < masspos.Length - 1; i++)
        {
            Vector3 connPosition = subLdrModelTransform.MultiplyPoint3x4(masspos[i]);
            Vector3 delta = subLdrModelTransform.MultiplyPoint3x4(masspos[i]) - subLdrModelTransform.MultiplyPoint3x4(masspos[i + 1]);
            float length = delta.magnitude;
            cip = ControlInfoPoint.InstantiateThinCylinder(connPosition, length, delta);
            controlInfoPointForFlexList.Add(cip);
        }

    }

    void Start()
    {
        Current = this;
    }


    /// <summary>
    /// Connect-tool markers are handled before flexible markers. Both share ControlInfoPoint's
    /// single highlight slot, so when both highlight in one frame, the flexible one replaces the
    /// connect-tool one.
    /// </summary>
    void LateUpdate()
    {
        UpdateConnectToolControlInfo();
        UpdateFlexibleModeInfo();
    }

    /// <summary>
    /// Zenject calls this to supply the selection manager and preferences, which every LateUpdate
    /// reads.
    /// </summary>
    [Inject]
    public void Init(SelectionManager selectionManager, Preferences preferences)
    {
        _selectionManager = selectionManager;
        _preferences = preferences;
    }
}
