/*
 * Shows an on-screen gizmo that rotates the selected bricks about one or more axes of a connection
 * target (IConnectivity). The gizmo has two parts: a UI panel under the current viewport and a
 * separate world-space control object holding the arrows, circle, center cube and dragging
 * regions. The static Instance getter builds both parts and adds the tool to a static list, and
 * the static *_Static handlers pass each mouse event to the listed tools until one consumes it. A
 * press raycasts the gizmo, and drag start enters OnRotation on the hit arrow's axis. Each drag
 * step turns the mouse into a snapped angle and rotates by the difference from the angle already
 * applied, and drag end calls confirmUpdateTargetBricks. Update redoes the layout every frame, and
 * State decides which child objects are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

using Studio.Common;

/// <summary>
/// Each instance owns its control object (mRotationToolControlTr), which is not a child of this
/// GameObject, so OnDestroy destroys it explicitly.
/// </summary>
public class RotationTool : MonoBehaviour
{
    /// <summary>
    /// None shows only the confirm button with the pivot sprite. StandByRotation adds the center
    /// cube and the axis arrows. OnRotation hides the arrows and shows the circle, degree bar,
    /// dragging regions and degree input field.
    /// </summary>
    public enum RotationToolStateT
    {
        None,
        StandByRotation,
        OnRotation
    }

    public delegate void VoidDelegate();
    /// <summary>
    /// Raised by onClickConfirm only when a confirm leaves a state other than None.
    /// </summary>
    public static RotationTool.VoidDelegate onConfirmed;

    /// <summary>
    /// Set by DestroyInstancesExcept to the tool that survives and cleared by DestroyInstances; the
    /// Instance getter does not set it.
    /// </summary>
    public static RotationTool Current;

    /// <summary>
    /// Every read creates and registers a new tool rather than returning an existing one, and it
    /// needs ViewportsManager.Instance.CurrentViewport to be set. The caller should assign
    /// TargetConn before the next frame, because Start calls extractDegree, which indexes the axis
    /// list and reads targetConn.
    /// </summary>
    public static RotationTool Instance
    {
        get
        {
            GameObject serfacesRoot = Instantiate(Resources.Load("RotationTool/Rotation Tool")) as GameObject;
            serfacesRoot.transform.SetParent(ViewportsManager.Instance.CurrentViewport.RotationToolPanelTrs);
            serfacesRoot.transform.localScale = Vector3.one;
            serfacesRoot.transform.position = ViewportsManager.Instance.CurrentViewport.transform.position;

            RotationTool rotationTool = serfacesRoot.GetComponent<RotationTool>();
            rotationTool.parentViewport = ViewportsManager.Instance.CurrentViewport;
            rotationTool.collisionPreventerRotation = serfacesRoot.GetComponent<CollisionPreventerRotation>();
            // Lets the collision preventer roll the bricks back to an allowed angle during a drag.
            rotationTool.collisionPreventerRotation.onRecover += rotationTool.recoverTargetBricksToAngle;

            GameObject control = (GameObject)Instantiate(Resources.Load("RotationTool/Rotation Tool Control"));
            // The control object sits at the scene root; its children get world positions from the
            // reposition methods every frame.
            control.transform.SetParent(null);
            control.transform.position = new Vector3(1f, 1f, 1f);
            rotationTool.mRotationToolControlTr = control.transform;

            // The entry is removed in OnDestroy; the static handlers iterate this list in creation
            // order.
            instanceList.Add(rotationTool);

            return rotationTool;
        }
    }

    /// <summary>
    /// Root of the world-space gizmo. getChildComponents looks up the center cube, circle, degree
    /// bar and dragging regions under it, and hittest only accepts colliders below it.
    /// </summary>
    public Transform mRotationToolControlTr;

    /// <summary>
    /// Parallel to rotate_TrList: the arrow at index i turns about the axis quaternion at index i,
    /// and AddRotationAxis appends to both lists together.
    /// </summary>
    public List<Quaternion> rotationAxisQuaternionList = new List<Quaternion>();

    public List<Transform> rotate_TrList = new List<Transform>();

    private CollisionPreventerRotation collisionPreventerRotation;

    private Transform confirm_Tr;
    private Transform degreeInputField_Tr;

    private Transform centerCube_Tr;

    private Transform circle_Tr;
    private Transform innerCircle_Tr;

    private UIInput rotationDegreeInput;
    private UILabel rotationDegreeLabel;

    private Transform currentDegreeBar_Tr;

    private Transform draggingRegionForRotation_Tr;
    private Transform draggingRegionForRotation5_Tr;
    private Transform draggingRegionForRotation45_Tr;

    public IConnectivity targetConn;
    /// <summary>
    /// Each assignment appends another identity axis and arrow, so assigning twice leaves two axes.
    /// It then recomputes the target pose.
    /// </summary>
    public IConnectivity TargetConn
    {
        get
        {
            return targetConn;
        }
        set
        {
            targetConn = value;
            AddRotationAxis(Quaternion.identity);
            updateTargetPositionNRotation();
        }
    }

    private Material mCircleDefaultMaterial;
    /// <summary>
    /// This and the similar material getters load from Resources on first use and cache the result.
    /// A failed load leaves the field null, so it is retried on the next read.
    /// </summary>
    private Material CircleDefaultMaterial
    {
        get
        {
            if (mCircleDefaultMaterial == null)
            {
                mCircleDefaultMaterial = Resources.Load("ActionPalette/CircleMaterial") as Material;
            }
            return mCircleDefaultMaterial;
        }
    }

    private Material mCircleHoverMaterial;
    private Material CircleHoverMaterial
    {
        get
        {
            if (mCircleHoverMaterial == null)
            {
                mCircleHoverMaterial = Resources.Load("ActionPalette/CircleMaterial_Hover") as Material;
            }
            return mCircleHoverMaterial;
        }
    }

    private Material mInnerCircleDefaultMaterial;
    private Material InnerCircleDefaultMaterial
    {
        get
        {
            if (mInnerCircleDefaultMaterial == null)
            {
                mInnerCircleDefaultMaterial = Resources.Load("ActionPalette/InnerCircleMaterial") as Material;
            }
            return mInnerCircleDefaultMaterial;
        }
    }

    private Material mInnerCircleHoverMaterial;
    private Material InnerCircleHoverMaterial
    {
        get
        {
            if (mInnerCircleHoverMaterial == null)
            {
                mInnerCircleHoverMaterial = Resources.Load("ActionPalette/InnerCircleMaterial_Hover") as Material;
            }
            return mInnerCircleHoverMaterial;
        }
    }

    /// <summary>
    /// The center cube materials come from the inspector and are applied through sharedMaterial,
    /// not through a per-renderer copy.
    /// </summary>
    [SerializeField]
    private UnityEngine.Material _centerCubeDefaultMaterial;

    [SerializeField]
    private UnityEngine.Material _centerCubeHoverMaterial;

    private Material mRotateArrowDefaultMaterial;
    private Material RotateArrowDefaultMaterial
    {
        get
        {
            if (mRotateArrowDefaultMaterial == null)
            {
                mRotateArrowDefaultMaterial = Resources.Load("ActionPalette/RotateArrowMaterial") as Material;
            }
            return mRotateArrowDefaultMaterial;
        }
    }

    private Material mRotateArrowHoverMaterial;
    private Material RotateArrowHoverMaterial
    {
        get
        {
            if (mRotateArrowHoverMaterial == null)
            {
                mRotateArrowHoverMaterial = Resources.Load("ActionPalette/RotateArrowMaterial_Hover") as Material;
            }
            return mRotateArrowHoverMaterial;
        }
    }

    private Material mRotateArrowBorderDefaultMaterial;
    private Material RotateArrowBorderDefaultMaterial
    {
        get
        {
            if (mRotateArrowBorderDefaultMaterial == null)
            {
                mRotateArrowBorderDefaultMaterial = Resources.Load("ActionPalette/RotateArrowBorderMaterial") as Material;
            }
            return mRotateArrowBorderDefaultMaterial;
        }
    }

    private Material mRotateArrowBorderHoverMaterial;
    private Material RotateArrowBorderHoverMaterial
    {
        get
        {
            if (mRotateArrowBorderHoverMaterial == null)
            {
                mRotateArrowBorderHoverMaterial = Resources.Load("ActionPalette/RotateArrowBorderMaterial_Hover") as Material;
            }
            return mRotateArrowBorderHoverMaterial;
        }
    }

    private Material mDegreePointDefaultMaterial;
    private Material DegreePointDefaultMaterial
    {
        get
        {
            if (mDegreePointDefaultMaterial == null)
            {
                mDegreePointDefaultMaterial = Resources.Load("ActionPalette/DegreePointMaterial") as Material;
            }
            return mDegreePointDefaultMaterial;
        }
    }

    private Material mDegreePointHoverMaterial;
    private Material DegreePointHoverMaterial
    {
        get
        {
            if (mDegreePointHoverMaterial == null)
            {
                mDegreePointHoverMaterial = Resources.Load("ActionPalette/DegreePointHoverMaterial") as Material;
            }
            return mDegreePointHoverMaterial;
        }
    }

    /// <summary>
    /// Base sizes at zoom 1; the layout methods multiply them by the square root of zoomDistance.
    /// For example, zoomDistance 4 gives a circle scale of 8 × 2 = 16.
    /// </summary>
    private Vector3 defaultCenterCubeScale = new Vector3(4f, 4f, 4f);
    private Vector3 defaultCircleScale = new Vector3(8f, 8f, 8f);
    private Vector3 defaultCurrentDegreeBarScale = new Vector3(0.1f, 0.5f, 3.75f);
    private Vector3 defaultRotateArrowScale = new Vector3(1, 1, 1);

    /// <summary>
    /// Last slider-projected position, used by the slider drag methods to move the target by the
    /// change between two mouse samples.
    /// </summary>
    private Vector3 prevTargetPosition = Vector3.zero;

    public Viewport parentViewport;

    // Control Transforms
    public Quaternion initialRotation;

    /// <summary>
    /// The part under the cursor at the last mouse move; its material is reset when the hover moves
    /// elsewhere.
    /// </summary>
    private Transform prevHoveredTransform;

    private Vector3 targetPosition;

    private Quaternion targetRotation;

    // Control Variables
    public bool IsOnDrag
    {
        get; private set;
    }
    /// <summary>
    /// Both are captured by OnPress and kept for the whole press. The drag handlers dispatch on
    /// hittedTransform, and calculateDegreePointPosition measures the drag from hitPoint.
    /// </summary>
    private Transform hittedTransform;
    private Vector3 hitPoint;

    // State Variables
    public RotationToolStateT State { get; private set; }

    /// <summary>
    /// Chooses both the axis quaternion and the arrow; it is set when an arrow is clicked or
    /// dragged.
    /// </summary>
    private int m_rotationAxisIndex = 0;

    /// <summary>
    /// Toggled by clicking the center cube of a Ball connection; while true,
    /// updateTargetPositionNRotation uses an identity rotation for such targets.
    /// </summary>
    public bool IsUsingGlobalRotation
    {
        get; set;
    }

    /// <summary>
    /// Set when the degree text changes. It is consumed by confirmUpdateTargetBricks, which is
    /// called from updateChildGameObjectState or OnDestroy.
    /// </summary>
    private bool isDegreeModified = false;

    /// <summary>
    /// When false, confirming out of an active state destroys every tool instead of returning to
    /// axis selection.
    /// </summary>
    public bool IsReturnToSelectAxisWhenConfirm { get; set; }

    /// <summary>
    /// uiCamera renders the NGUI panel; targetCamera is the viewport's raycast camera, used for the
    /// gizmo and its hit tests.
    /// </summary>
    private Camera uiCamera;
    private Camera targetCamera;

    /// <summary>
    /// Makes sure the child lookups exist, then creates one arrow instance for the new axis under
    /// the control root.
    /// </summary>
    public void AddRotationAxis(Quaternion quat)
    {
        rotationAxisQuaternionList.Add(quat);

        if (circle_Tr == null)
        {
            getChildComponents();
        }
        GameObject rotationArrowObject = Instantiate(Resources.Load("RotationTool/RotationArrow")) as GameObject;
        Transform rotationArrow_Tr = rotationArrowObject.transform;
        rotationArrow_Tr.SetParent(mRotationToolControlTr);
        rotate_TrList.Add(rotationArrow_Tr);
    }

    /// <summary>
    /// Scales the center cube and dragging region by the square root of zoom. It then maps the
    /// target from viewport screen space into UI camera world space, with z zeroed, so the confirm
    /// button sits over the target.
    /// </summary>
    public void repositionTranslationGuide(float zoomDistance)
    {
        if (circle_Tr == null)
        {
            getChildComponents();
        }
        centerCube_Tr.localScale = defaultCenterCubeScale * Mathf.Sqrt(zoomDistance);
        centerCube_Tr.position = targetPosition;
        centerCube_Tr.localRotation = targetRotation;
        draggingRegionForRotation_Tr.position = targetPosition;
        draggingRegionForRotation_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);

        Vector3 worldPosition = uiCamera.ScreenToWorldPoint(targetCamera.WorldToScreenPoint(targetPosition));
        worldPosition.z = 0;
        confirm_Tr.position = worldPosition;

        repositionRotateArrow(zoomDistance);
    }

    /// <summary>
    /// Each arrow is oriented as target rotation × axis × 90° about Y and placed 25 units along its
    /// own back vector, an offset that does not change with zoom. For an identity target and axis,
    /// back (0,0,-1) becomes (-1,0,0), so the arrow sits at target + (-25,0,0).
    /// </summary>
    void repositionRotateArrow(float zoomDistance)
    {
        Vector3 rotateArrowScale = defaultRotateArrowScale * Mathf.Sqrt(zoomDistance);
        foreach (Transform tr in rotate_TrList)
        {
            tr.localScale = rotateArrowScale;
        }
        int cubeSideLength = 25;
        for (int i = 0; i < rotate_TrList.Count; i++)
        {
            rotate_TrList[i].localRotation = targetRotation * rotationAxisQuaternionList[i] * Quaternion.Euler(Vector3.up * 90);
            rotate_TrList[i].position = targetPosition + targetRotation * rotationAxisQuaternionList[i] * Quaternion.Euler(Vector3.up * 90) * Vector3.back * cubeSideLength;
        }
    }

    /// <summary>
    /// 드래그 대상의 정보에 맞게 RotationTool의 상단에 있는 각도기질하는 기둥 부분을 재배치
    /// </summary>
    public void repositionRotationGuide(float zoomDistance)
    {
        circle_Tr.position = targetPosition;
        circle_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);
        draggingRegionForRotation_Tr.position = targetPosition;
        draggingRegionForRotation_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);

        Quaternion rotationToBeUsed;

        // While dragging, the circle keeps the pose from the press so the mouse-angle plane does
        // not turn under the cursor, whereas the degree bar below follows the live targetRotation.
        if (IsOnDrag)
        {
            rotationToBeUsed = initialRotation;
        }
        else
        {
            rotationToBeUsed = targetRotation;
        }
        currentDegreeBar_Tr.localScale = defaultCurrentDegreeBarScale * Mathf.Sqrt(zoomDistance);

        // The circle and bar orientations change only in OnRotation; in other states the circle
        // keeps its last orientation.
        if (State == RotationToolStateT.OnRotation)
        {
            circle_Tr.localRotation = rotationToBeUsed * rotationAxisQuaternionList[m_rotationAxisIndex] * Quaternion.Euler(Vector3.up * 90);
            currentDegreeBar_Tr.localRotation = targetRotation * rotationAxisQuaternionList[m_rotationAxisIndex] * Quaternion.Euler(Vector3.up * -90);
            // Pushes the bar out along its own forward by five times its depth scale: 3.75 × 5 =
            // 18.75 units at zoom 1.
            currentDegreeBar_Tr.position = targetPosition + currentDegreeBar_Tr.localRotation * Vector3.forward * currentDegreeBar_Tr.localScale.z * 5;
        }

        // The dragging region takes the circle's orientation so that hits on it line up with the
        // plane used for angle measurement.
        draggingRegionForRotation_Tr.localRotation = circle_Tr.localRotation;


        repositionRotateArrow(zoomDistance);
    }

    /// <summary>
    /// 타겟의 바뀐 곳에 맞게 각도기의 위치 등 업데이트
    /// </summary>
    private void updateLayout()
    {
        if (targetCamera == null)
        {
            getChildComponents();
        }
        // Perspective zoom is the target's screen-space depth divided by 550, and orthographic
        // zoom is the camera size divided by 100. Both are clamped to at least 1. For example, a
        // depth of 2200 gives 4, so the gizmo is drawn at twice its base size.
        float zoomDistance = targetCamera.WorldToScreenPoint(targetPosition).z / 550;
        if (targetCamera.orthographic)
        {
            zoomDistance = targetCamera.orthographicSize / 100;
        }

        if (zoomDistance < 1)
        {
            zoomDistance = 1;
        }

        // The target camera is re-checked after the lookup, so layout is skipped if no camera was
        // found.
        if (targetCamera != null)
        {
            repositionTranslationGuide(zoomDistance);
            if (State == RotationToolStateT.OnRotation)
            {
                repositionRotationGuide(zoomDistance);
            }
        }
    }

    /// <summary>
    /// 텍스트를 업데이트
    /// </summary>
    void updateRotationDegreeText()
    {
        if (rotationDegreeLabel == null)
        {
            getChildComponents();
        }
        float currentDegree = extractDegree();

        // Skips the update while the input is focused, so the user's typing is not overwritten;
        // the shown value has two decimals followed by a backtick.
        if (!rotationDegreeInput.isSelected)
        {
            rotationDegreeLabel.text = string.Format("{0:f2}`", currentDegree);
        }
    }

    /// <summary>
    /// 블럭의 현재 각도를 반환(항상 +각도임을 보장, 단 World 좌표 기준)
    /// </summary>
    /// <returns>회전축 정중앙에서 바라봤을 때 회전방향을 +로 하여 0≤각도≤359.99로 출력함</returns>
    float extractDegree()
    {
        // Compares the connection's front direction under the part transform with the same front
        // direction carried by the shortest rotation from the local axis to the world axis. What
        // remains is the twist about the axis. ToAngleAxis returns an angle from 0 to 360, and an
        // axis pointing against the world axis flips it, so 90° about the opposite axis reads as
        // 270°. The modulo turns 360 into 0.
        float theta = 0;
        Vector3 axis;
        Quaternion quat = Quaternion.identity;

        Vector3 rotationAxis = rotationAxisQuaternionList[m_rotationAxisIndex] * targetConn.LocalDirectionVector;
        Vector3 worldRotationAxis = targetConn.ParentPart.TransformMatrix.MultiplyVector(rotationAxis);

        Vector3 refDirection = rotationAxisQuaternionList[m_rotationAxisIndex] * targetConn.LocalFrontDirectionVector;
        Vector3 worldRefDirection = targetConn.ParentPart.TransformMatrix.MultiplyVector(refDirection);
        Vector3 worldRefDirection2 = Quaternion.FromToRotation(rotationAxis, worldRotationAxis) * refDirection;

        quat = Quaternion.FromToRotation(worldRefDirection2, worldRefDirection);

        quat.ToAngleAxis(out theta, out axis);
        if (Vector3.Dot(axis, worldRotationAxis) < 0)
            theta = 360 - theta;

        theta = theta % 360;

        return theta;
    }

    private void updateChildGameObjectState()
    {
        // A pending typed degree is committed before the visibility changes.
        if (isDegreeModified)
        {
            confirmUpdateTargetBricks();
        }

        switch (State)
        {
            case RotationToolStateT.None:
                centerCube_Tr.gameObject.SetActive(false);
                confirm_Tr.gameObject.SetActive(true);
                confirm_Tr.GetComponent<UISprite>().spriteName = "hinge-pivot-hover";
                confirm_Tr.gameObject.SetActive(true);
                degreeInputField_Tr.gameObject.SetActive(false);
                circle_Tr.gameObject.SetActive(false);
                currentDegreeBar_Tr.gameObject.SetActive(false);
                draggingRegionForRotation_Tr.gameObject.SetActive(false);
                draggingRegionForRotation5_Tr.gameObject.SetActive(false);
                draggingRegionForRotation45_Tr.gameObject.SetActive(false);
                foreach (Transform tr in rotate_TrList)
                {
                    tr.gameObject.SetActive(false);
                }
                break;
            case RotationToolStateT.StandByRotation:
                centerCube_Tr.gameObject.SetActive(true);
                confirm_Tr.gameObject.SetActive(true);
                confirm_Tr.GetComponent<UISprite>().spriteName = "confirm-hover 24";
                degreeInputField_Tr.gameObject.SetActive(false);
                circle_Tr.gameObject.SetActive(false);
                currentDegreeBar_Tr.gameObject.SetActive(false);
                draggingRegionForRotation_Tr.gameObject.SetActive(false);
                draggingRegionForRotation5_Tr.gameObject.SetActive(false);
                draggingRegionForRotation45_Tr.gameObject.SetActive(false);
                foreach (Transform tr in rotate_TrList)
                {
                    tr.gameObject.SetActive(true);
                }
                break;
            // In OnRotation the confirm sprite is not reassigned, so it keeps the sprite set by
            // the previous state.
            case RotationToolStateT.OnRotation:
                centerCube_Tr.gameObject.SetActive(true);
                confirm_Tr.gameObject.SetActive(true);
                degreeInputField_Tr.gameObject.SetActive(true);
                circle_Tr.gameObject.SetActive(true);
                currentDegreeBar_Tr.gameObject.SetActive(true);
                draggingRegionForRotation_Tr.gameObject.SetActive(true);
                draggingRegionForRotation5_Tr.gameObject.SetActive(true);
                draggingRegionForRotation45_Tr.gameObject.SetActive(true);
                foreach (Transform tr in rotate_TrList)
                {
                    tr.gameObject.SetActive(false);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Intersects the line from lineFrom through lineTo with the plane (pOrigin, pn) by solving
    /// dot(pn, lineFrom + t·dir − pOrigin) = 0. It returns lineTo when the line is nearly parallel
    /// or the hit lies behind lineFrom (t &lt; 0). Example: origin at 0, normal (0,1,0), from
    /// (0,10,0) to (0,5,0) gives denominator −5, numerator −10, t = 2, and the result (0,0,0).
    /// </summary>
    public static Vector3 LineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
    {
        Vector3 lineDirection = lineTo - lineFrom;
        Vector3 originToLineStart = lineFrom - pOrigin;
        float denominator = Vector3.Dot(pn, lineDirection);
        float numerator = -Vector3.Dot(pn, originToLineStart);

        if (Mathf.Abs(denominator) < 0.0001f)
        {
            return lineTo;
        }

        float t = numerator / denominator;
        if (t < 0)
        {
            return lineTo;
        }

        return lineFrom + t * lineDirection;
    }

    /// <summary>
    /// Converts the world-space targetPosition back into submodel space before moving the
    /// selection; it does nothing when there is no header brick.
    /// </summary>
    private void moveTargetBricks()
    {
        LDrawPart rootTargetPart = SelectionManager.Instance.HeaderBrick;
        if (rootTargetPart == null)
            return;

        Matrix4x4 convertMat = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;
        BelleMexWrapper.Instance.translateSelectingBricks(rootTargetPart, convertMat.MultiplyPoint3x4(targetPosition), false);
    }

    /// <summary>
    /// Snap step in degrees for dragging. OnMouseMove sets it to 1, 5 or 90 depending on the
    /// dragging region under the cursor, and to 0.1 when over none.
    /// </summary>
    float rotationUnitByDragging = 1f;

    /// <summary>
    /// Works from the transform hit at press time, so it reports the click as consumed whenever the
    /// press hit the gizmo.
    /// </summary>
    public bool OnClick()
    {
        Transform hittedTransform = this.hittedTransform;
        if (hittedTransform == null)
        {
            return false;
        }
        // Clicks on the dragging regions are consumed without any change.
        if (hittedTransform == draggingRegionForRotation_Tr || hittedTransform == draggingRegionForRotation5_Tr || hittedTransform == draggingRegionForRotation45_Tr)
        {
        }
        else if (rotate_TrList.Contains(hittedTransform))
        {
            // Clicking an arrow enters OnRotation on that arrow's axis without a drag.
            State = RotationToolStateT.OnRotation;
            m_rotationAxisIndex = rotate_TrList.IndexOf(hittedTransform);
            updateChildGameObjectState();
            updateRotationDegreeText();
        }
        else if (hittedTransform == centerCube_Tr)
        {
            // Only Ball connections switch between local and global rotation; other connection
            // types ignore center cube clicks.
            if (targetConn.ConnType == PhysicalT.Ball)
            {
                IsUsingGlobalRotation = !IsUsingGlobalRotation;
                updateTargetPositionNRotation();
            }
        }
        else if (prevHoveredTransform != null && prevHoveredTransform.GetComponent<MeshRenderer>() != null)
        {
            prevHoveredTransform.GetComponent<MeshRenderer>().material = DegreePointDefaultMaterial;
        }
        return true;
    }

    public bool OnPress(bool isDown)
    {
        if (isDown)
        {
            // Only a press that hits the gizmo starts a drag and records the rotation the circle
            // will hold during the drag.
            hittedTransform = hittest(out hitPoint);
            if (hittedTransform != null)
            {
                IsOnDrag = true;
                initialRotation = targetRotation;
                return true;
            }
        }
        else
        {
            // A release returns false even when it ends a drag, so other handlers still receive
            // it.
            IsOnDrag = false;
        }

        return false;
    }

    public bool OnDragStart()
    {
        if (IsOnDrag)
        {
            // Dragging on the circle region restarts the angle accumulators without changing
            // state.
            if (hittedTransform == draggingRegionForRotation_Tr || hittedTransform == draggingRegionForRotation5_Tr || hittedTransform == draggingRegionForRotation45_Tr)
            {
                OnDragStartCurrentDegreePoint();
                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    collisionPreventerRotation.dragStart(draggingDegree, targetPosition);
                }
            }
            else if (rotate_TrList.Contains(hittedTransform))
            {
                // Dragging an arrow switches to its axis first, and updateLayout runs before the
                // angle reset so that circle_Tr.up matches the new axis before any angle is
                // measured.
                State = RotationToolStateT.OnRotation;
                m_rotationAxisIndex = rotate_TrList.IndexOf(hittedTransform);
                updateLayout();
                updateChildGameObjectState();
                OnDragStartCurrentDegreePoint();
                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    collisionPreventerRotation.dragStart(draggingDegree, targetPosition);
                }
            }
            return true;
        }
        return false;
    }

    public bool OnDrag(Vector2 delta)
    {
        if (IsOnDrag)
        {
            // Both branches do the same thing. Any other hit part is still consumed while IsOnDrag
            // is true.
            if (rotate_TrList.Contains(hittedTransform))
            {
                OnDragCurrentDegreePoint(delta);
            }
            else if (hittedTransform == draggingRegionForRotation_Tr || hittedTransform == draggingRegionForRotation5_Tr || hittedTransform == draggingRegionForRotation45_Tr)
            {
                OnDragCurrentDegreePoint(delta);
            }
            return true;
        }
        return false;
    }

    public bool OnDragEnd()
    {
        if (IsOnDrag)
        {
            if (rotate_TrList.Contains(hittedTransform) || hittedTransform == draggingRegionForRotation_Tr || hittedTransform == draggingRegionForRotation5_Tr || hittedTransform == draggingRegionForRotation45_Tr)
            {
                // Returning to StandByRotation brings the arrows back; OnDragEndCurrentDegreePoint
                // then refreshes the label and commits the rotation.
                State = RotationToolStateT.StandByRotation;
                updateChildGameObjectState();
                OnDragEndCurrentDegreePoint();
                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    collisionPreventerRotation.dragEnd();
                }
            }

            IsOnDrag = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Raised for any transformed primitive, not only the target's, and refreshes the pose every
    /// time.
    /// </summary>
    private void OnUpdateLDrawPrimitiveTransform(LDrawPrimitive primitive)
    {
        updateTargetPositionNRotation();
    }

    /// <summary>
    /// 타겟이 바뀐 경우 targetPosition, targetRotation을 갱신함
    /// </summary>
    public void updateTargetPositionNRotation()
    {
        // Matrix items always use their full transform and ignore IsUsingGlobalRotation. The
        // position always goes through the combined parent matrix, while the rotation includes it
        // only when a submodel or assembly is being edited.
        if (targetConn is MatrixItem)
        {
            MatrixItem matItem = targetConn as MatrixItem;
            matItem.updateConnectivityOrientationInfo();
            targetPosition = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(matItem.Position);
            Matrix4x4 finalMatrix = Matrix4x4.identity;
            if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
            {
                finalMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * matItem.ParentPart.TransformMatrix * matItem.TransformMatrix;
            }
            else
            {
                finalMatrix = matItem.ParentPart.TransformMatrix * matItem.TransformMatrix;
            }
            targetRotation = Matrix4x4Utility.GetQuaternionFromTransformMatrix(finalMatrix);
        }
        else
        {
            targetConn.updateConnectivityOrientationInfo();
            targetPosition = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(targetConn.Position);
            // A Ball connection in global mode aligns the gizmo with world axes.
            if (IsUsingGlobalRotation && targetConn.ConnType == PhysicalT.Ball)
            {
                targetRotation = Quaternion.identity;
            }
            else
            {
                Matrix4x4 finalMatrix = Matrix4x4.identity;
                if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                {
                    finalMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * targetConn.ParentPart.TransformMatrix * targetConn.TransformMatrix;
                }
                else
                {
                    finalMatrix = targetConn.ParentPart.TransformMatrix * targetConn.TransformMatrix;
                }
                targetRotation = Matrix4x4Utility.GetQuaternionFromTransformMatrix(finalMatrix);
            }
        }
    }

    public bool OnMouseMove()
    {
        Vector3 hitPoint;
        Transform hittedTransform = hittest(out hitPoint);
        // Starts from the fine 0.1° step; the region checks below raise it.
        rotationUnitByDragging = 0.1f;

        if (State == RotationToolStateT.OnRotation)
        {
            // Holding Ctrl or Command during rotation acts as if the coarse region were hovered,
            // giving 90° steps anywhere.
            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
            {
                hittedTransform = draggingRegionForRotation45_Tr;
            }
        }

        if (hittedTransform == draggingRegionForRotation_Tr)
        {
            rotationUnitByDragging = 1f;
        }
        else if (hittedTransform == draggingRegionForRotation5_Tr)
        {
            rotationUnitByDragging = 5f;
        }
        else if (hittedTransform == draggingRegionForRotation45_Tr)
        {
            rotationUnitByDragging = 90f;
        }

        // During a drag only the circle and inner circle highlight are updated. The method returns
        // before the cursor and hover logic, so arrow highlights freeze until the drag ends.
        if (IsOnDrag)
        {
            if (hittedTransform == draggingRegionForRotation5_Tr)
            {
                circle_Tr.GetComponent<MeshRenderer>().material = CircleHoverMaterial;
                innerCircle_Tr.GetComponent<MeshRenderer>().material = InnerCircleDefaultMaterial;
            }
            else if (hittedTransform == draggingRegionForRotation45_Tr)
            {
                circle_Tr.GetComponent<MeshRenderer>().material = CircleDefaultMaterial;
                innerCircle_Tr.GetComponent<MeshRenderer>().material = InnerCircleHoverMaterial;
            }
            else
            {
                circle_Tr.GetComponent<MeshRenderer>().material = CircleDefaultMaterial;
                innerCircle_Tr.GetComponent<MeshRenderer>().material = InnerCircleDefaultMaterial;
            }
            return true;
        }
        else
        {
            if (hittedTransform == draggingRegionForRotation_Tr || hittedTransform == draggingRegionForRotation5_Tr || hittedTransform == draggingRegionForRotation45_Tr)
            {
                if (MouseCursorManager.Current != null)
                {
                    MouseCursorManager.Current.UpdateDesiredCursor(MouseCursorManager.MouseState.RotatingBrick);
                }
            }
            else
            {
                if (MouseCursorManager.Current != null)
                {
                    MouseCursorManager.Current.UpdateDesiredCursor(MouseCursorManager.MouseState.Normal);
                }
            }
        }

        // Hovering the same part as last time needs no material swap.
        if (hittedTransform != null && hittedTransform == prevHoveredTransform)
            return true;

        if (prevHoveredTransform != null)
        {
            if (rotate_TrList.Contains(prevHoveredTransform))
            {
                prevHoveredTransform.GetComponent<MeshRenderer>().material = RotateArrowDefaultMaterial;
            }
            else if (prevHoveredTransform == centerCube_Tr)
            {
                prevHoveredTransform.GetComponent<MeshRenderer>().sharedMaterial = _centerCubeDefaultMaterial;
            }
        }

        prevHoveredTransform = hittedTransform;

        if (hittedTransform == null)
        {
            return false;
        }

        if (rotate_TrList.Contains(hittedTransform))
        {
            hittedTransform.GetComponent<MeshRenderer>().material = RotateArrowHoverMaterial;
        }
        else if (hittedTransform == centerCube_Tr && targetConn.ConnType == PhysicalT.Ball)
        {
            hittedTransform.GetComponent<MeshRenderer>().sharedMaterial = _centerCubeHoverMaterial;
        }
        return true;
    }

    /// <summary>
    /// The confirm button toggles between modes. From None it enters StandByRotation and adds the
    /// parts rotating with the target to the selection. From any other state it returns to None,
    /// notifies the hinge toolbar and onConfirmed listeners, and destroys every tool unless
    /// IsReturnToSelectAxisWhenConfirm is set.
    /// </summary>
    public void onClickConfirm(GameObject obj)
    {
        if (confirm_Tr == null)
        {
            getChildComponents();
        }
        // Other tools are removed first so that this one becomes Current.
        DestroyInstancesExcept(this);
        if (State != RotationToolStateT.None)
        {
            State = RotationToolStateT.None;

            if (ToolBar_Hinge.Current != null)
            {
                ToolBar_Hinge.Current.OnClickRotation(IsReturnToSelectAxisWhenConfirm, null);
            }
            if (onConfirmed != null)
            {
                onConfirmed();
            }

            if (!IsReturnToSelectAxisWhenConfirm)
            {
                DestroyInstances();
                // Returns right away because DestroyInstances has already destroyed this object.
                return;
            }
        }
        else
        {
            State = RotationToolStateT.StandByRotation;

            SelectionManager.Instance.addToSelection(
                GlobalConnectivityManager.Instance.getConnectedPartsForRotation(targetConn)
            );

        }
        updateChildGameObjectState();
    }

    /// <summary>
    /// Must run after getChildComponents. The selection-cleared, primitive-transform, keyboard and
    /// cursor hooks are undone in OnDestroy; the UI listeners belong to this panel's own children.
    /// </summary>
    private void initEventListener()
    {
        confirm_Tr.GetComponent<UIEventListener>().onClick = onClickConfirm;
        EventDelegate.Add(degreeInputField_Tr.GetComponent<UIInput>().onChange, OnDegreeTextFieldChanged);
        BelleMex.Instance.onTransformPrimitive += OnUpdateLDrawPrimitiveTransform;
        EventDelegate.Add(SelectionManager.Instance.onCleared, DestroyInstances);
    }

    /// <summary>
    /// Needs parentViewport and mRotationToolControlTr, which the Instance getter sets before
    /// anything else can call this. The field for the 45 region is bound to the child named
    /// "DraggingRegionForRotation 22.5", and uiCamera is the first registered NGUI camera.
    /// </summary>
    private void getChildComponents()
    {
        confirm_Tr = transform.Find("Rotation");
        degreeInputField_Tr = transform.Find("InputTextField");

        uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();

        var viewportCameraRig = parentViewport.transform.Find("ViewportCamera").GetComponent<ViewportCameraRig>();
        targetCamera = viewportCameraRig.RaycastCamera;

        rotationDegreeInput = degreeInputField_Tr.GetComponent<UIInput>();
        rotationDegreeLabel = degreeInputField_Tr.Find("Label").GetComponent<UILabel>();

        centerCube_Tr = mRotationToolControlTr.Find("CenterCube");

        circle_Tr = mRotationToolControlTr.Find("Circle");
        innerCircle_Tr = circle_Tr.Find("InnerCircle");

        currentDegreeBar_Tr = mRotationToolControlTr.Find("CurrentDegree_Bar");

        draggingRegionForRotation_Tr = mRotationToolControlTr.Find("DraggingRegionForRotation");
        draggingRegionForRotation5_Tr = draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 5");
        draggingRegionForRotation45_Tr = draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 22.5");
    }

    /// <summary>
    /// The order matters: lookups come before listeners, visibility and layout, and the text update
    /// needs TargetConn already assigned.
    /// </summary>
    private void Start()
    {
        getChildComponents();
        initEventListener();
        updateChildGameObjectState();
        updateLayout();

        updateRotationDegreeText();

        KeyboardShortCutManager.onKey += HandleKeyNavigation;
    }

    void HandleKeyNavigation(KeyCode keyCode)
    {
        // When any textfields are focused: Skip every key processing.
        if (KeyboardShortCutManager.IsFocusInTextBox())
        {
            return;
        }

        // Escape closes every tool, not just this one.
        if (keyCode == KeyCode.Escape)
        {
            KeyboardShortCutManager.current.IsKeyHandled = true;
            DestroyInstances();
            return;
        }

        float degree = 1f;

        // Outside OnRotation the arrow keys work only with exactly one axis, because
        // rotateTargetBricks then falls back to axis 0.
        if (State != RotationTool.RotationToolStateT.OnRotation)
        {
            if (rotationAxisQuaternionList.Count != 1)
            {
                return;
            }
        }

        switch (keyCode)
        {
            case KeyCode.LeftArrow:
                degree = -1f;
                break;

            case KeyCode.RightArrow:
                degree = 1f;
                break;

            case KeyCode.UpArrow:
                degree = 1f;
                break;

            case KeyCode.DownArrow:
                degree = -1f;
                break;

            default:
                return;
        }

        // Step sizes: Shift gives 5°, Ctrl or Command 1°, Alt 0.1°, and no modifier 45°. For
        // example, Shift+Left rotates by −5° and is recorded for undo.
        if (KeyboardShortCutManager.IsShift)
        {
            degree = degree * 5f;
        }
        else if (KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand)
        {
            degree = degree * 1f;
        }
        else if (KeyboardShortCutManager.IsAlt)
        {
            degree = degree * 0.1f;
        }
        else
        {
            degree = degree * 45f;
        }

        if (KeyboardShortCutManager.current != null)
        {
            KeyboardShortCutManager.current.IsKeyHandled = true;
        }
        rotateTargetBricks(degree, true);
    }

    /// <summary>
    /// 지속적으로 RotationTool의 정보 업데이트
    /// </summary>
    private void Update()
    {
        // The layout is refreshed every frame so the gizmo follows camera moves and target
        // changes.
        updateLayout();
    }

    /// <summary>
    /// The collision preventer calls this to move the bricks to an allowed angle. The difference
    /// from the angle already applied is wrapped to be non-negative, so going from 30 to 10 gives
    /// 340, which equals −20 in one full turn. The extra offset accumulates in (−180, 180] and is
    /// added to later mouse angles.
    /// </summary>
    private void recoverTargetBricksToAngle(float angle, float recoverOffsetToAdd)
    {
        float degreeToMoveAngle = angle - draggingDegree;
        if (degreeToMoveAngle < 0)
        {
            degreeToMoveAngle += 360;
        }
        recoverOffset += recoverOffsetToAdd;
        while (recoverOffset > 180)
        {
            recoverOffset -= 360;
        }
        while (recoverOffset <= -180)
        {
            recoverOffset += 360;
        }

        draggingDegree = angle;
        rotateTargetBricks(degreeToMoveAngle);
    }

    public void rotateTargetBricks(float degree, bool useUndo = false)
    {
        targetConn.updateConnectivityOrientationInfo();
        // During OnRotation the axis is the circle's up vector; otherwise it is rebuilt from axis
        // 0 with the same 90° yaw the arrows use.
        Vector3 localAxis = circle_Tr.up;

        if (State != RotationToolStateT.OnRotation)
        {
            localAxis = targetRotation * rotationAxisQuaternionList[0] * Quaternion.Euler(Vector3.up * 90) * Vector3.up;
        }

        // The axis is converted into the same space as targetConn.Position, which
        // updateTargetPositionNRotation maps to world through the combined parent matrix. The
        // degree is negated when passed on.
        Matrix4x4 convertMat = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;
        BelleMexWrapper.Instance.rotateBricks(SelectionManager.Instance.SelectingList, convertMat.MultiplyVector(localAxis), -degree, targetConn.Position, useUndo);

        updateRotationDegreeText();
    }

    private Transform hittest(out Vector3 hitPoint)
    {
        // Only the first collider on the ActionPalette layer counts, and it must lie under this
        // tool's own control root, so each instance ignores the others' gizmos.
        var layer = 1 << LayerMask.NameToLayer("ActionPalette");

        Ray ray = targetCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, layer))
        {
            Transform tr = hitInfo.collider.transform;
            hitPoint = hitInfo.point;
            if (tr.IsChildOf(mRotationToolControlTr))
            {
                return tr;
            }
        }
        hitPoint = Vector3.zero;
        return null;
    }

    /// <summary>
    /// Reapplies the header brick's current matrix with the flag true, unlike moveTargetBricks,
    /// which passes false. It then resets the selection's initial transform so the next operation
    /// starts from the new pose.
    /// </summary>
    private void confirmUpdateTargetBricks()
    {
        LDrawPart rootTargetPart = SelectionManager.Instance.HeaderBrick;
        if (rootTargetPart == null)
            return;

        BelleMexWrapper.Instance.translateSelectingBricks(rootTargetPart, rootTargetPart.TransformMatrix, true);
        SelectionManager.Instance.updateInitialTransform();
        isDegreeModified = false;
    }

    /// <summary>
    /// The plane faces the camera and passes through z on the world z axis; the mouse ray's hit on
    /// it is returned.
    /// </summary>
    Vector3 getWorldPositionOnPlane(Vector3 screenPosition, float z)
    {
        Ray ray = targetCamera.ScreenPointToRay(screenPosition);
        Plane yPlane = new Plane(targetCamera.transform.forward, new Vector3(0, 0, z));
        float distance;
        yPlane.Raycast(ray, out distance);

        return ray.GetPoint(distance);
    }

    /// <summary>
    /// Projects the mouse and the slider onto the camera-facing plane through the target. The mouse
    /// vector's length along the slider direction, minus the slider's own distance, is the movement
    /// along the slider. Degenerate vectors give NaN, in which case the slider stays where it is.
    /// </summary>
    private Vector3 getTargetPositionByDrag(Transform sliderTr)
    {
        Vector3 pOrigin = targetPosition;
        Vector3 camPos = targetCamera.transform.position;
        float depth = (targetPosition + targetCamera.transform.forward * 10000).z;
        Vector3 mouseWorldPos = getWorldPositionOnPlane(Input.mousePosition, depth);

        Vector3 currentCoordPosition = LineToPlaneIntersection(pOrigin, targetCamera.transform.forward, camPos, mouseWorldPos);
        Vector3 prevSliderCoordPosition = LineToPlaneIntersection(pOrigin, targetCamera.transform.forward, camPos, sliderTr.position);
        Vector3 currentOriginVector = currentCoordPosition - pOrigin;
        Vector3 prevSliderVector = prevSliderCoordPosition - pOrigin;

        float angle = Mathf.Acos(Vector3.Dot(currentOriginVector, prevSliderVector) / currentOriginVector.magnitude / prevSliderVector.magnitude);
        float realMovement = currentOriginVector.magnitude * Mathf.Cos(angle) - prevSliderVector.magnitude;
        Vector3 sliderNextPosition = targetPosition + (sliderTr.position - pOrigin).normalized * realMovement;

        if (float.IsNaN(sliderNextPosition.x) || float.IsNaN(sliderNextPosition.y) || float.IsNaN(sliderNextPosition.z))
        {
            sliderNextPosition = sliderTr.position;
        }

        return sliderNextPosition;
    }

    private void OnDragSliderStart(Transform targetSlider)
    {
        prevTargetPosition = getTargetPositionByDrag(targetSlider);
    }

    private void OnDragSlider(Transform targetSlider)
    {
        Vector3 sliderNextPosition = getTargetPositionByDrag(targetSlider);
        // Only the change between successive samples moves the target, so jitter at drag start
        // does not jump it.
        targetPosition = targetPosition + (sliderNextPosition - prevTargetPosition);

        prevTargetPosition = sliderNextPosition;

        moveTargetBricks();
    }

    /// <summary>
    /// Rotates by the current angle minus the typed value, and rotateTargetBricks negates that. For
    /// example, at 30 with 90 typed the argument is −60, and the bricks turn 60 toward 90. Text
    /// that fails to parse turns the target back to 0 by the same rule.
    /// </summary>
    private void OnDegreeTextFieldChanged()
    {
        isDegreeModified = true;
        float currentDegree = 0;
        try
        {
            if (State == RotationToolStateT.OnRotation)
            {
                currentDegree = float.Parse(rotationDegreeLabel.text);
                rotateTargetBricks(-currentDegree + extractDegree());
            }
        }
        catch
        {
            currentDegree = 0;
            rotateTargetBricks(extractDegree());
        }
    }

    /// <summary>
    /// draggingDegree is the snapped angle already applied in the current drag. recoverOffset is
    /// the correction accumulated from collision recovery.
    /// </summary>
    float draggingDegree = 0;
    float recoverOffset = 0;

    /// <summary>
    /// Called at each drag start so angles are measured from the press point.
    /// </summary>
    private void OnDragStartCurrentDegreePoint()
    {
        draggingDegree = 0;
        recoverOffset = 0;
    }


    private void OnDragEndCurrentDegreePoint()
    {
        draggingDegree = 0;
        updateRotationDegreeText();
        confirmUpdateTargetBricks();
    }

    private void OnDragCurrentDegreePoint(Vector2 delta)
    {
        calculateDegreePointPosition();
    }

    /// <summary>
    /// Measures the signed angle between the press point and the current mouse point, both
    /// projected onto the circle's plane. It adds the recovery offset, wraps to (−180, 180], snaps
    /// to rotationUnitByDragging, and rotates by the snapped angle minus draggingDegree, wrapped to
    /// be non-negative. Example: a 5° step and a raw 37.2° snap to 35°. With 20° already applied
    /// the bricks turn 15°, and a later snap to −10° from 35° turns them 315°.
    /// </summary>
    bool calculateDegreePointPosition()
    {
        Vector3 pOrigin = targetPosition;
        Vector3 pn = circle_Tr.up;

        Vector3 worldPosition = getWorldPositionOnPlane(Input.mousePosition, pOrigin.z);
        Vector3 currentStartPosition = targetCamera.ScreenPointToRay(worldPosition).origin;
        Vector3 currentCoordPosition = LineToPlaneIntersection(pOrigin, pn, currentStartPosition, worldPosition);
        Vector3 initialCoordPosition = LineToPlaneIntersection(pOrigin, pn, targetCamera.ScreenPointToRay(hitPoint).origin, hitPoint);

        Vector3 intialOriginVector = initialCoordPosition - pOrigin;
        Vector3 currentOriginVector = currentCoordPosition - pOrigin;
        intialOriginVector.Normalize(); currentOriginVector.Normalize();
        float angle = Mathf.Acos(Vector3.Dot(intialOriginVector, currentOriginVector));

        float correctAngle = Mathf.Rad2Deg * angle;
        if (Vector3.Dot(Vector3.Cross(currentOriginVector, intialOriginVector), pn) < 0)
            correctAngle *= -1;

        correctAngle += recoverOffset;

        while (correctAngle > 180)
            correctAngle -= 360;
        while (correctAngle <= -180)
            correctAngle += 360;

        // When the angle is not a number, the step is skipped and the bricks are left as they are.
        if (float.IsNaN(correctAngle))
            return false;

        float deltaAngle = (Mathf.Round(correctAngle / rotationUnitByDragging)) * rotationUnitByDragging - correctAngle;
        float movingAngle = correctAngle + deltaAngle;
        float degreeToMoveAngle = correctAngle - draggingDegree + deltaAngle;

        if (degreeToMoveAngle < 0)
        {
            degreeToMoveAngle += 360;
        }

        if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
        {
            // With collision checking on, the step and the applied angle change only when the
            // preventer accepts the new angle.
            if (collisionPreventerRotation.dragProcess(movingAngle))
            {
                rotateTargetBricks(degreeToMoveAngle);
                draggingDegree = movingAngle;
            }
        }
        else
        {
            rotateTargetBricks(degreeToMoveAngle);
            draggingDegree = movingAngle;
        }

        updateRotationDegreeText();

        return true;
    }

    /// <summary>
    /// The first registered tool that consumes the event stops the loop; the other static handlers
    /// below follow the same rule.
    /// </summary>
    public static bool OnPress_Static(bool isDown)
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnPress(isDown))
            {
                return true;
            }
        }
        return false;
    }

    public static bool OnClick_Static()
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnClick())
            {
                return true;
            }
        }
        return false;
    }

    public static bool OnDragStart_Static()
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnDragStart())
            {
                return true;
            }
        }
        return false;
    }

    public static bool OnDrag_Static(Vector2 delta)
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnDrag(delta))
            {
                return true;
            }
        }
        return false;
    }

    public static bool OnDragEnd_Static()
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnDragEnd())
            {
                return true;
            }
        }
        return false;
    }

    public static bool OnMouseMove_Static()
    {
        foreach (RotationTool rotationTool in instanceList)
        {
            if (rotationTool.OnMouseMove())
            {
                return true;
            }
        }
        return false;
    }

    static List<RotationTool> instanceList = new List<RotationTool>();

    public static bool isInstantiated()
    {
        return (instanceList.Count != 0);
    }

    /// <summary>
    /// Destroy is deferred, so the list is not changed while this loop iterates; each OnDestroy
    /// removes its entry later.
    /// </summary>
    public static void DestroyInstancesExcept(RotationTool rotationTool)
    {
        foreach (RotationTool cur_rotationTool in instanceList)
        {
            if (cur_rotationTool != rotationTool)
            {
                Destroy(cur_rotationTool.gameObject);
            }
        }
        RotationTool.Current = rotationTool;
    }

    public static void DestroyInstances()
    {
        // Iterates a copy because DestroyImmediate runs OnDestroy at once, and that removes the
        // entry from instanceList.
        foreach (RotationTool rotationTool in new List<RotationTool>(instanceList))
        {
            DestroyImmediate(rotationTool.gameObject);
        }
        RotationTool.Current = null;
    }

    /// <summary>
    /// Resets the cursor, drops the hooks added at setup, destroys the separate control object, and
    /// commits any typed degree that was not yet applied.
    /// </summary>
    private void OnDestroy()
    {
        if (MouseCursorManager.Current != null)
        {
            MouseCursorManager.Current.UpdateDesiredCursor(MouseCursorManager.MouseState.Normal);
        }

        BelleMex.Instance.onTransformPrimitive -= OnUpdateLDrawPrimitiveTransform;
        instanceList.Remove(this);

        if (mRotationToolControlTr != null)
            Destroy(mRotationToolControlTr.gameObject);

        EventDelegate.Remove(SelectionManager.Instance.onCleared, DestroyInstances);

        KeyboardShortCutManager.onKey -= HandleKeyNavigation;


        if (isDegreeModified)
        {
            confirmUpdateTargetBricks();
        }

    }
}
