/*
 * Implements the connect tool. Its button switches the tool mode to ConnectTool, and other code
 * fills in the from and to connectivities, offsets and FromPart through the public properties
 * before calling PerformSnap. PerformSnap computes a transform joining one or two pairs of
 * connection points and moves the selected bricks. With two pairs and exactly one usable hinge in
 * the selection, it first rotates parts about that hinge by an angle from the law of cosines.
 * Selection changes invalidate the cached hinge check.
 */
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Studio.Connectivity;
using Zenject;
using Script.Services;
using Script.UI_Script.ActionPalette;

public class ToolBar_SnapTool : MonoBehaviour
{
    /// <summary>
    /// Holds the last instance that ran Start; the hinge branch of PerformSnap reads its inputs
    /// through it.
    /// </summary>
    public static ToolBar_SnapTool Current;

    private IActionPaletteService _actionPaletteService;
    private BelleMexWrapper _belleMexWrapper;
    private Preferences _preferences;
    private SelectionManager _selectionManager;
    
    private BoxCollider boxCollider;
    private SBButton button;
    private SBButtonColor buttonColor;
    private bool isPressed = false;
    /// <summary>
    /// Cached distance between the two from points, where -1 means not yet computed. It is reset
    /// whenever IsMultiPointConnect is assigned and after a hinge rotation moves the points.
    /// </summary>
    private float m_FromConnDistance = -1;
    private bool m_IsHingeable = false;
    private bool m_IsMultiPointConnect = false;
    private bool m_isToolOn = false;

    public bool IsMultiPointConnect
    {
        get => m_IsMultiPointConnect;
        set
        {
            m_IsMultiPointConnect = value;
            m_FromConnDistance = -1;
        }
    }

    public bool IsIgnoreHinge => KeyboardShortCutManager.IsShift;
    public IConnectivity HingeableConn { get; set; }

    /// <summary>
    /// Computed lazily: true only when exactly one rotatable connectivity survives filtering, and
    /// computing it also sets HingeableConn. The result is reused until IsCheckedHingeable is
    /// cleared, which every selection change does.
    /// </summary>
    public bool IsHingeable
    {
        get
        {
            if (!IsCheckedHingeable)
            {
                m_IsHingeable = getRotatibleConnectivities().Count == 1;
                IsCheckedHingeable = true;
            }

            return m_IsHingeable;
        }
        set => m_IsHingeable = value;
    }

    public bool IsCheckedHingeable { get; set; } = false;

    /// <summary>
    /// Computed only in multi-point mode while the cache is negative; otherwise the cached -1 comes
    /// back. Example: from points at (0,0,0) and (0,0,2) with zero offsets give 2.
    /// </summary>
    public float FromConnDistance
    {
        get
        {
            if (m_FromConnDistance < 0 && IsMultiPointConnect)
            {
                m_FromConnDistance = (FromConnectivity.Position + FromOffset
                                          - FromConnectivity_SecondPoint.Position - FromOffset_SecondPoint)
                    .magnitude;
            }

            return m_FromConnDistance;
        }
    }

    /// <summary>
    /// Unlike FromConnDistance this is not cached and is recomputed on every read in multi-point
    /// mode.
    /// </summary>
    public float ToConnDistance
    {
        get
        {
            if (IsMultiPointConnect)
            {
                return (ToConnectivity.Position + ToOffset
                                                - ToConnectivity_SecondPoint.Position - ToOffset_SecondPoint).magnitude;
            }

            return -1f;
        }
    }

    public IConnectivity FromConnectivity { get; set; }

    public IConnectivity ToConnectivity { get; set; }

    public Vector3 FromOffset { get; set; }

    public Vector3 ToOffset { get; set; }

    public float DistanceAlongDir { get; set; }

    public IConnectivity FromConnectivity_SecondPoint { get; set; }

    public IConnectivity ToConnectivity_SecondPoint { get; set; }

    public Vector3 FromOffset_SecondPoint { get; set; }

    public Vector3 ToOffset_SecondPoint { get; set; }

    public float DistanceAlongDir_SecondPoint { get; set; }

    public bool IsSecondClick { get; set; } = false;

    public LDrawPart FromPart { get; set; }

    /// <summary>
    /// Assigning the current value does nothing. A real change cancels a pending second click,
    /// updates the button and clears both connectivities and the multi-point flag, which also
    /// resets the cached from distance.
    /// </summary>
    public bool IsToolOn
    {
        get => m_isToolOn;
        set
        {
            if (m_isToolOn == value)
            {
                return;
            }

            IsSecondClick = false;
            m_isToolOn = value;

            if (m_isToolOn)
            {
                SetState(SBButtonColor.State.Pressed, false);
            }
            else
            {
                SetState(SBButtonColor.State.Normal, false);
            }

            FromConnectivity = ToConnectivity = null;
            IsMultiPointConnect = false;
        }
    }

    [Inject]
    public void Init(IActionPaletteService actionPaletteService, Preferences preferences,
        SelectionManager selectionManager, BelleMexWrapper belleMexWrapper)
    {
        _actionPaletteService = actionPaletteService;
        _preferences = preferences;
        _selectionManager = selectionManager;
        _belleMexWrapper = belleMexWrapper;
    }

    /// <summary>
    /// Disabled also turns off the box collider, and OnHover checks that collider, so a disabled
    /// button ignores hover. Both SBButton and SBButtonColor receive every state.
    /// </summary>
    private void SetState(SBButtonColor.State state, bool immediate)
    {
        if (state == SBButtonColor.State.Disabled)
        {
            boxCollider.enabled = false;
        }
        else
        {
            boxCollider.enabled = true;
        }

        button.SetState(state, immediate);
        buttonColor.SetState(state, immediate);

        if (state == SBButtonColor.State.Pressed)
        {
            isPressed = true;
            return;
        }

        isPressed = false;
    }

    private void OnHover(bool isOver)
    {
        if (!isPressed && boxCollider.enabled)
        {
            SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }

    /// <summary>
    /// A press-down shows Pressed. A release on this object turns the tool on, and with the mouse
    /// it must also still be hovered. Other releases leave the look unchanged.
    /// </summary>
    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            SetState(SBButtonColor.State.Pressed, false);
            return;
        }

        if (UICamera.currentTouch.current == gameObject)
        {
            if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
            {
                OnClickItem();
                return;
            }

            if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
            {
                OnClickItem();
            }
        }
    }

    /// <summary>
    /// Returns true whenever both connectivities are set, even if no valid transform is found and
    /// nothing moves. Single-point mode passes offsets only when the target's Length is non-zero.
    /// On success the selected bricks are moved, with FromPart and the new transform passed along,
    /// and the selection manager is notified.
    /// </summary>
    public bool PerformSnap()
    {
        var result = false;

        if (FromConnectivity != null && ToConnectivity != null)
        {
            result = true;

            var matrixResult = new ConnectivityTestResult();
            
            if (IsMultiPointConnect)
            {
                if (IsHingeable)
                {
                    // Both from points are taken relative to the hinge and projected onto the
                    // plane normal to its axis, so only their placement around the axis counts;
                    // angle is the signed angle between them about that axis.
                    var fromConnVector = Vector3.ProjectOnPlane(
                        Current.FromConnectivity.Position + Current.FromOffset - Current.HingeableConn.Position,
                        HingeableConn.DirectionVector);

                    var toConnVector = Vector3.ProjectOnPlane(
                        Current.FromConnectivity_SecondPoint.Position + Current.FromOffset_SecondPoint -
                        Current.HingeableConn.Position,
                        HingeableConn.DirectionVector);

                    var angle = Vector3.SignedAngle(
                        fromConnVector,
                        toConnVector,
                        HingeableConn.DirectionVector);

                    var a = fromConnVector.magnitude;
                    var b = toConnVector.magnitude;
                    var c = ToConnDistance;

                    // Law of cosines: angleA is the angle between sides a and b of a triangle
                    // whose third side is c, the distance between the two to points. Example: a =
                    // 3, b = 4, c = 5 gives acos(0) = 90; a current angle of 60 gives finalAngle
                    // -30, and one of -60 gives 30.
                    var angleA = Mathf.Acos((a * a + b * b - c * c) / (2 * a * b)) * Mathf.Rad2Deg;
                    var finalAngle = 0f;
                    
                    if (angle < 0)
                    {
                        finalAngle = angleA + angle;
                    }
                    else
                    {
                        finalAngle = -angleA + angle;
                    }

                    var rotateParts = GlobalConnectivityManager.Instance
                        .getConnectedPartsForRotation(HingeableConn).ToList();

                    // The sign flips when the part holding the first from point is itself among
                    // the parts rotated about the hinge.
                    if (rotateParts.Contains(FromConnectivity.ParentTransformable as LDrawPart))
                    {
                        finalAngle *= -1;
                    }

                    _belleMexWrapper.rotateBricks(rotateParts, HingeableConn.DirectionVector, -finalAngle,
                        HingeableConn.Position, false);

                    // The from points moved with the rotation, so their orientation data is
                    // refreshed and the cached distance is reset before the matrix is computed.
                    FromConnectivity.updateConnectivityOrientationInfo();
                    FromConnectivity_SecondPoint.updateConnectivityOrientationInfo();
                    m_FromConnDistance = -1;
                }

                matrixResult = FromConnectivity.getTransformMatrixForConnection(ToConnectivity, FromOffset, ToOffset,
                    FromConnectivity_SecondPoint, ToConnectivity_SecondPoint, FromOffset_SecondPoint,
                    ToOffset_SecondPoint);
            }
            else
            {
                if (ToConnectivity.Length != 0)
                {
                    matrixResult = FromConnectivity.getTransformMatrixForConnection(ToConnectivity, FromOffset, ToOffset);
                }
                else
                {
                    matrixResult = FromConnectivity.getTransformMatrixForConnection(ToConnectivity);
                }
            }

            if (matrixResult.IsSuccess)
            {
                _belleMexWrapper.translateSelectingBricks(FromPart, matrixResult.NewTransform, true);

                _selectionManager.NotifyonChangeDraggingState();   
            }
        }

        return result;
    }

    private void getComponents()
    {
        button = base.GetComponent<SBButton>();
        buttonColor = base.GetComponent<SBButtonColor>();
        boxCollider = base.GetComponent<BoxCollider>();
    }

    private void OnClickItem()
    {
        IsToolOn = true;

        _preferences.BelleMexConfig.ToolMode = ToolModeT.ConnectTool;
    }

    /// <summary>
    /// Any selection change forces IsHingeable to be recomputed on its next read, and an empty
    /// selection also cancels a pending second click.
    /// </summary>
    private void handleSelectingBrickChanged()
    {
        IsCheckedHingeable = false;

        if (_selectionManager.SelectingCount == 0)
        {
            IsSecondClick = false;
        }
    }
    
    /// <summary>
    /// Current is assigned here, so PerformSnap's hinge branch needs Start to have run first.
    /// </summary>
    private void Start()
    {
        getComponents();

        _preferences.BelleMexConfig.onChangedToolMode += HandleChangedToolMode;

        EventDelegate.Add(_selectionManager.onChanged, handleSelectingBrickChanged);

        Current = this;
    }
    
    private void OnDestroy()
    {
        _preferences.BelleMexConfig.onChangedToolMode -= HandleChangedToolMode;

        EventDelegate.Remove(_selectionManager.onChanged, handleSelectingBrickChanged);
    }

    /// <summary>
    /// The tool is on exactly while ToolMode is ConnectTool, and action palettes are cleared
    /// whenever it ends up on.
    /// </summary>
    private void HandleChangedToolMode()
    {
        IsToolOn = _preferences.BelleMexConfig.ToolMode == ToolModeT.ConnectTool;
        
        if (m_isToolOn)
        {
            _actionPaletteService.DestroyAllActionPalettes();
        }
    }
    
    /// <summary>
    /// Returns empty when nothing is selected, or when the selection count differs from what
    /// getConnectedParts reports for the first selected part. Candidates are hinge, ball and axle
    /// connectivities plus stud and hole matrix items for which
    /// getDirectlyConnectedConnectivitiesOfSelectingBricks returns a non-empty collection.
    /// </summary>
    private System.Collections.Generic.ICollection<IConnectivity> getRotatibleConnectivities()
    {
        if (_selectionManager.SelectingCount == 0)
        {
            return new System.Collections.Generic.List<IConnectivity>();   
        }

        if (_selectionManager.SelectingCount !=
            GlobalConnectivityManager.Instance.getConnectedParts(_selectionManager.SelectingList[0]).Count)
        {
            return new System.Collections.Generic.List<IConnectivity>();
        }
        
        var rotateableConns =
            new System.Collections
                .Generic.Dictionary<IConnectivity, System.Collections.Generic.ICollection<IConnectivity>>();

        var start = Stopwatch.StartNew().ElapsedMilliseconds;
        
        foreach (var selectPart in _selectionManager.SelectingList)
        {
            foreach (var partConnectivity in selectPart.ConnectivityList)
            {
                if (partConnectivity.ConnectivityType == ConnectivityType.Hinge ||
                    partConnectivity.ConnectivityType == ConnectivityType.Ball ||
                    partConnectivity.ConnectivityType == ConnectivityType.Axle)
                {
                    var conns = GlobalConnectivityManager.Instance
                        .getDirectlyConnectedConnectivitiesOfSelectingBricks(partConnectivity);

                    if (conns != null && conns.Count != 0)
                    {
                        rotateableConns.Add(partConnectivity, conns);
                    }
                }
            }

            foreach (var matrixItem in selectPart.StudMatrixItemList)
            {
                var conns = GlobalConnectivityManager.Instance
                    .getDirectlyConnectedConnectivitiesOfSelectingBricks(matrixItem);

                if (conns != null && conns.Count != 0)
                {
                    rotateableConns.Add(matrixItem, conns);
                }
            }

            foreach (var matrixItem in selectPart.HoleMatrixItemList)
            {
                var conns = GlobalConnectivityManager.Instance
                    .getDirectlyConnectedConnectivitiesOfSelectingBricks(matrixItem);

                if (conns != null && conns.Count != 0)
                {
                    rotateableConns.Add(matrixItem, conns);
                }
            }
        }
        
        var removes = new System.Collections.Generic.HashSet<IConnectivity>();

        // A candidate whose rotation group holds as many parts as the selection is dropped.
        foreach (var conn in rotateableConns.Keys)
        {
            if (GlobalConnectivityManager.Instance.getConnectedPartsForRotation(conn).Count ==
                _selectionManager.SelectingCount)
            {
                removes.Add(conn);
            }
        }

        foreach (var conn in removes)
        {
            rotateableConns.Remove(conn);
        }
        
        removes.Clear();

        // With several left, a candidate is dropped when either from point lies within 0.01 of it
        // or on its axis line (absolute dot of unit vectors at least 0.999), since rotating about
        // it would not move that point. Both from connectivities must be set here.
        if (rotateableConns.Keys.Count > 1)
        {
            foreach (var conn in rotateableConns.Keys)
            {
                var vector1 = FromConnectivity.Position - conn.Position;
                var vector2 = FromConnectivity_SecondPoint.Position - conn.Position;

                if (vector1.magnitude > 0.01f &&
                    Mathf.Abs(Vector3.Dot(vector1.normalized, conn.DirectionVector)) < 0.999f && 
                    vector2.magnitude > 0.01f &&
                    Mathf.Abs(Vector3.Dot(vector2.normalized, conn.DirectionVector)) < 0.999f)
                {
                    // Connected
                }
                else
                {
                    removes.Add(conn);
                }
            }
        }
        
        foreach (var conn in removes)
        {
            rotateableConns.Remove(conn);
        }
        
        removes.Clear();

        // Still several: the first key enumerated is kept, and each other key is dropped unless it
        // lies more than 0.01 away and either its axis is not parallel or the offset's projection
        // on the first axis is under 0.999. Example: first at the origin with axis (0,1,0); one at
        // (2,0,0) stays (projection 0), one at (0,2,0) goes (projection 2).
        if (rotateableConns.Keys.Count > 1)
        {
            IConnectivity firstConn = null;
            
            foreach (var conn in rotateableConns.Keys)
            {
                if (firstConn == null)
                {
                    firstConn = conn;
                }
                else
                {
                    if ((firstConn.Position - conn.Position).magnitude > 0.01f &&
                        (Mathf.Abs(Vector3.Dot(firstConn.DirectionVector, conn.DirectionVector)) < 0.999f ||
                         Mathf.Abs(Vector3.Dot((firstConn.Position - conn.Position), firstConn.DirectionVector)) < 0.999f))
                    {
                        // Connected
                    }
                    else
                    {
                        removes.Add(conn);
                    }
                }
            }
        }
        
        foreach (var conn in removes)
        {
            rotateableConns.Remove(conn);
        }
        
        removes.Clear();

        // HingeableConn is set only when exactly one candidate survives; otherwise it keeps its
        // previous value.
        if (rotateableConns.Keys.Count == 1)
        {
            foreach (var conn in rotateableConns.Keys)
            {
                HingeableConn = conn;
                break;
            }
        }

        return rotateableConns.Keys;
    }
}
