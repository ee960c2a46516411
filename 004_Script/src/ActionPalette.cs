/*
 * Provides an on-screen manipulator for the current selection, made of a UI panel and a separate
 * world-space control object with sliders, a center cube and rotation rings. The Instace getter
 * builds both objects from Resources, hooks the collision preventers' recover callbacks and stores
 * the palette in the static current field. Start then finds the child transforms, wires UI and
 * manager events, and snaps targetPosition and targetRotation to the selection's reference
 * transform. Each frame, Update lays out the panel and guides from the viewport camera, and closes
 * the palette once nothing is selected. Outside code forwards mouse events to the On* methods,
 * which hit-test the ActionPalette layer and turn slider drags into translation and ring drags
 * into rotation of the selected bricks.
 */
using System.Collections;
using System.Collections.Generic;
using Script.Preference;
using Script.Services;
using Script.UndoRedo;
using Studio.Common;
using UnityEngine;
using Zenject;

public class ActionPalette : MonoBehaviour
{
    /// <summary>
    /// None shows only the menu buttons. Translation shows the three sliders and the coordinate
    /// fields. RotationX, RotationY and RotationZ each show the ring for one axis of
    /// targetRotation. Rotation shows the center cube and hides the sliders and rings.
    /// </summary>
    public enum ActionPaletteStateT
    {
        None, Translation, Rotation, RotationX, RotationY, RotationZ, Scale
    };

    public delegate void VoidDelegate();

    /// <summary>
    /// Raised by the State setter only when the state actually changes.
    /// </summary>
    public static VoidDelegate onStateChanged;
    
    /// <summary>
    ///Static reference to ActionPalette instance.
    /// </summary>
    private static ActionPalette current;
    
    /// <summary>
    /// Shown together with the scale button only in the None state, and only when exactly one
    /// non-brick selectable and no bricks are selected.
    /// </summary>
    [SerializeField] private UISprite _lockButton;
    
    /// <summary>
    /// Supplied by Init through injection. OnClickLockButton uses it when the lock explanation
    /// preference is on.
    /// </summary>
    private LockReferenceImageDialog.Factory _lockReferenceImageDialogFactory;
    
    private IReferenceImagePreferences _referenceImagePreferences;
    
    /// <summary>
    /// Supplied by Init. moveTargetBricks uses it to mark the loaded file as modified after
    /// selectables move.
    /// </summary>
    private Script.Services.ILoadedFileService _loadedFileService;

    private Transform            assemblyMode_Tr;
    private Transform            centerCube_Tr;
    private CollisionPreventerRotation    collisionPreventerRotation;
    private CollisionPreventerTranslation collisionPreventerTranslation;
    private Transform            coordination_Tr;
    private Transform            coordinationInputFieldX_Tr;
    private Transform            coordinationInputFieldY_Tr;
    private Transform            coordinationInputFieldZ_Tr;
    private UIInput              coordinationInputX;
    private UIInput              coordinationInputY;
    private UIInput              coordinationInputZ;
    private Transform            currentDegreeBar_Tr;
    /// <summary>
    /// The default scales below are multiplied by the square root of the zoom factor, so the guides
    /// grow more slowly than the camera distance.
    /// </summary>
    private Vector3              defaultCenterCubeScale      = new Vector3(4f, 4f, 4f);
    private Vector3              defaultCircleScale          = new Vector3(8f, 8f, 8f);
    private int                  defaultConfirmDistance      = 24;
    private Vector3              defaultCurrentDegreeBarScale = new Vector3(0.1f, 0.5f, 3.75f);
    private Vector3              defaultRotateArrowScale = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// Divided by the zoom factor in repositionTranslationGuide, so this part of the slider offset
    /// shrinks as the camera moves away.
    /// </summary>
    private int                  defaultSliderDistance       = 1;
    private Vector3              defaultSliderScale          = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// Angle of the last rotation step applied during the current ring drag, already snapped to the
    /// drag unit. It is reset to 0 when a drag starts and when it ends.
    /// </summary>
    private float                                 draggingDegree = 0.0f;
    private UnityEngine.Transform draggingRegionForRotation_Tr;
    private UnityEngine.Transform draggingRegionForRotation5_Tr;
    private UnityEngine.Transform draggingRegionForRotation45_Tr;
    private Transform             flexMode_Tr;
    /// <summary>
    /// Captured on press, so that during a drag the ring keeps the orientation it had when the drag
    /// began.
    /// </summary>
    public  Quaternion            initialRotation;
    private bool                 isInitialized      = false;
    public  string                                mActionPaletteControlPrefabName;
    public  Transform             mActionPaletteControlTr;
    private Transform            manualMode_Tr;
    private Material              mCenterCubeDefaultMaterial;
    private Material              mCenterCubeHoverMaterial;
    private Material              mCircleDefaultMaterial;
    private Material              mCircleHoverMaterial;
    /// <summary>
    /// World point where the press hit a palette collider. Ring drags measure their angle from this
    /// point.
    /// </summary>
    private Vector3               mHitPoint;
    /// <summary>
    /// Palette control hit on press. OnClick, OnDragStart, OnDrag and OnDragEnd compare it against
    /// the slider and ring transforms to route the gesture.
    /// </summary>
    private Transform             mHittedTransform;
    private Material              mInnerCircleDefaultMaterial;
    private Material              mInnerCircleHoverMaterial;
    private bool                 mIsOnDrag          = false;
    private Material              mRotateArrowBorderDefaultMaterial;
    private Material              mRotateArrowBorderHoverMaterial;
    private Material              mRotateArrowDefaultMaterial;
    private Material              mRotateArrowHoverMaterial;
    private Material              mSliderDefaultMaterial;
    private Material              mSliderHoverMaterial;
    private Material              mSliderYDefaultMaterial;
    private Material              mSliderYHoverMaterial;
    public  Viewport              parentViewport;
    /// <summary>
    /// Last hovered control. OnMouseMove uses it to restore its default material when the hover
    /// moves elsewhere.
    /// </summary>
    private Transform             prevHoveredTransform;
    /// <summary>
    /// Accumulated angle correction from collision recovery, kept in (-180, 180].
    /// calculateDegreePointPosition adds it to the measured mouse angle.
    /// </summary>
    private float                 recoverOffset           = 0.0f;
    /// <summary>
    /// Snap step in degrees for ring drags. OnMouseMove sets it from whichever ring region is under
    /// the cursor.
    /// </summary>
    private float                 rotationUnitByDragging  = 1f;
    private Transform            scaleMode_Tr;
    private Transform            sliderX_Tr;
    private Transform            sliderY_Tr;
    private Transform            sliderZ_Tr;
    private Transform            circle_Tr;
    private Transform            innerCircle_Tr;
    /// <summary>
    /// Slider-projected position from the previous drag step. OnDragSlider moves the bricks by the
    /// difference from this value, so any constant offset in the projection cancels out.
    /// </summary>
    private Vector3               startDragPos;
    private Vector3               startHitPoint;
    private ActionPaletteStateT   state                   = ActionPaletteStateT.None;
    private Transform            subMeuButtons_Tr;
    private Camera                targetCamera;
    /// <summary>
    /// Anchor point for the guides and the coordinate fields. It is refreshed from the selection by
    /// UpdateReferenceTransform, and drags and keyboard nudges set it before calling
    /// moveTargetBricks.
    /// </summary>
    public  Vector3               targetPosition;
    public  Quaternion            targetRotation;
    private Camera                uiCamera;
    private UIPanel              uiPanel;
    public static bool           IsInstantiated
    {
        get { return current != null; }
    }

    /// <summary>
    /// True only when a palette exists and it is in a state other than None.
    /// </summary>
    public static bool           IsOnControlling
    {
        get
        {
            if (current == null)
                return false;

            if (current.state == ActionPaletteStateT.None)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Creates the palette on first use, inside the current viewport, and returns the same instance
    /// until the static Destroy clears it.
    /// </summary>
    public static ActionPalette Instace
    {
        get
        {
            if (current == null)
            {
                // The panel prefab root carries the UIPanel and is parented and anchored to the
                // current viewport.
                GameObject actionPaletteObj = Instantiate(Resources.Load("ActionPalette/Action Palette Panel")) as GameObject;
                UIPanel uiPanel = actionPaletteObj.GetComponent<UIPanel>();
                uiPanel.transform.SetParent(ViewportsManager.Instance.CurrentViewport.transform);
                uiPanel.SetAnchor(ViewportsManager.Instance.CurrentViewport.transform);
                actionPaletteObj.transform.localScale = Vector3.one;
                actionPaletteObj.transform.position = ViewportsManager.Instance.CurrentViewport.transform.position * 1f;

                // The ActionPalette component sits on the panel's first child and not on its root.
                // This is why Destroy and Update remove transform.parent to take the whole panel
                // down.
                ActionPalette actionPalette = actionPaletteObj.transform.GetChild(0).GetComponent<ActionPalette>();

                actionPalette.parentViewport = ViewportsManager.Instance.CurrentViewport;
                actionPalette.collisionPreventerTranslation = actionPaletteObj.transform.GetChild(0).GetComponent<CollisionPreventerTranslation>();
                // The collision preventers call these handlers to push the bricks back to a
                // position or angle they accept.
                actionPalette.collisionPreventerTranslation.onRecover += actionPalette.recoverTargetBricksToPosition;
                actionPalette.collisionPreventerRotation = actionPaletteObj.transform.GetChild(0).GetComponent<CollisionPreventerRotation>();
                actionPalette.collisionPreventerRotation.onRecover += actionPalette.recoverTargetBricksToAngle;

                // control transform 생성 및 부착
                actionPaletteObj = (GameObject)Instantiate(Resources.Load("ActionPalette/Action Palette Control"));
                // The 3D control object is left at scene root so it lives in world space.
                // updateLayout places its children, and OnDestroy removes it separately because it
                // is not under the panel.
                actionPaletteObj.transform.SetParent(null);
                actionPaletteObj.transform.position = Vector3.one;
                actionPalette.mActionPaletteControlTr = actionPaletteObj.transform;
                uiPanel.UpdateAnchors();

                // Assigned here so later calls reuse this instance. Start assigns current again
                // for palettes that were created another way.
                current = actionPalette;
            }

            return current;
        }
    }

    public   bool                IsOnDrag       { get { return mIsOnDrag; } }
    /// <summary>
    /// Set by the static Destroy before the panel is torn down, so Update and updateLayout stop
    /// touching it.
    /// </summary>
    private  bool                IsDestroyed    { get; set; }
    /// <summary>
    /// Toggled by clicking the center cube. When true, targetRotation is identity, so the sliders
    /// and rings follow the world axes instead of the selection's rotation.
    /// </summary>
    private  bool                IsUsingGlobalTranslation    { get; set; }

    /// <summary>
    /// Setting the value the state already has does nothing and raises no event.
    /// </summary>
    public ActionPaletteStateT State
    {
        get { return state; }
        set
        {
            if (state != value)
            {
                state = value;

                // Both keyboard handlers are removed before one is re-added, so a handler is never
                // subscribed twice. Only Translation and Rotation get a keyboard handler; the
                // per-axis rotation states and None get none.
                KeyboardShortCutManager.onKey    -= HandleNavigationForTranslation;
                KeyboardShortCutManager.onKey    -= HandleNavigationForRotation;
                if (state == ActionPaletteStateT.Translation)
                {
                    KeyboardShortCutManager.onKey += HandleNavigationForTranslation;

                }
                else if (state == ActionPaletteStateT.Rotation)
                {
                    KeyboardShortCutManager.onKey += HandleNavigationForRotation;
                }
                
                if (onStateChanged != null)
                    onStateChanged();
            }

        }
    }

    /// <summary>
    /// Each material property below loads its asset from Resources on first access and caches it.
    /// If the asset is missing or is not a Material, the property returns null and the load is
    /// tried again on the next access.
    /// </summary>
    private Material CircleDefaultMaterial
    {
        get
        {
            if (mCircleDefaultMaterial == null)
                mCircleDefaultMaterial = Resources.Load("ActionPalette/CircleMaterial") as Material;

            return mCircleDefaultMaterial;
        }
    }

    private Material CircleHoverMaterial
    {
        get
        {
            if (mCircleHoverMaterial == null)
                mCircleHoverMaterial = Resources.Load("ActionPalette/CircleMaterial_Hover") as Material;

            return mCircleHoverMaterial;
        }
    }

    private Material InnerCircleDefaultMaterial
    {
        get
        {
            if (mInnerCircleDefaultMaterial == null)
                mInnerCircleDefaultMaterial = Resources.Load("ActionPalette/InnerCircleMaterial") as Material;

            return mInnerCircleDefaultMaterial;
        }
    }

    private Material InnerCircleHoverMaterial
    {
        get
        {
            if (mInnerCircleHoverMaterial == null)
                mInnerCircleHoverMaterial = Resources.Load("ActionPalette/InnerCircleMaterial_Hover") as Material;

            return mInnerCircleHoverMaterial;
        }
    }

    private Material RotateArrowDefaultMaterial
    {
        get
        {
            if (mRotateArrowDefaultMaterial == null)
                mRotateArrowDefaultMaterial = Resources.Load("ActionPalette/RotateArrowMaterial") as Material;

            return mRotateArrowDefaultMaterial;
        }
    }

    private Material RotateArrowHoverMaterial
    {
        get
        {
            if (mRotateArrowHoverMaterial == null)
                mRotateArrowHoverMaterial = Resources.Load("ActionPalette/RotateArrowMaterial_Hover") as Material;

            return mRotateArrowHoverMaterial;
        }
    }

    private Material RotateArrowBorderDefaultMaterial
    {
        get
        {
            if (mRotateArrowBorderDefaultMaterial == null)
                mRotateArrowBorderDefaultMaterial = Resources.Load("ActionPalette/RotateArrowBorderMaterial") as Material;

            return mRotateArrowBorderDefaultMaterial;
        }
    }

    private Material RotateArrowBorderHoverMaterial
    {
        get
        {
            if (mRotateArrowBorderHoverMaterial == null)
                mRotateArrowBorderHoverMaterial = Resources.Load("ActionPalette/RotateArrowBorderMaterial_Hover") as Material;

            return mRotateArrowBorderHoverMaterial;
        }
    }

    private Material SliderDefaultMaterial
    {
        get
        {
            if (mSliderDefaultMaterial == null)
                mSliderDefaultMaterial = Resources.Load("ActionPalette/SliderMaterial") as Material;

            return mSliderDefaultMaterial;
        }
    }

    private Material SliderHoverMaterial
    {
        get
        {
            if (mSliderHoverMaterial == null)
                mSliderHoverMaterial = Resources.Load("ActionPalette/SliderHoverMaterial") as Material;

            return mSliderHoverMaterial;
        }
    }

    /// <summary>
    /// The Y slider uses its own pair of materials. Hover handling picks them whenever the
    /// transform is sliderY_Tr.
    /// </summary>
    private Material SliderYDefaultMaterial
    {
        get
        {
            if (mSliderYDefaultMaterial == null)
                mSliderYDefaultMaterial = Resources.Load("ActionPalette/SliderYMaterial") as Material;

            return mSliderYDefaultMaterial;
        }
    }

    private Material SliderYHoverMaterial
    {
        get
        {
            if (mSliderYHoverMaterial == null)
                mSliderYHoverMaterial = Resources.Load("ActionPalette/SliderYHoverMaterial") as Material;

            return mSliderYHoverMaterial;
        }
    }

    private Material CenterCubeDefaultMaterial
    {
        get
        {
            if (mCenterCubeDefaultMaterial == null)
                mCenterCubeDefaultMaterial = Resources.Load("ActionPalette/CenterCubeMaterial") as Material;

            return mCenterCubeDefaultMaterial;
        }
    }

    private Material CenterCubeHoverMaterial
    {
        get
        {
            if (mCenterCubeHoverMaterial == null)
                mCenterCubeHoverMaterial = Resources.Load("ActionPalette/CenterCubeMaterial_Hover") as Material;

            return mCenterCubeHoverMaterial;
        }
    }

    /// <summary>
    /// Read by Update on the next frame. It opens rotation or translation mode with force set, then
    /// resets to None, so each request is acted on only once.
    /// </summary>
    public ActionPaletteStateT ForceManualModeOnStart { get; set; } = ActionPaletteStateT.None;

    /// <summary>
    /// zoomDistance is at least 1, as clamped by updateLayout. Example: with zoomDistance 4, the
    /// cube scale is 4*sqrt(4)=8, and size is 1/4 + 1*4 = 4.25. The X, Y and Z sliders are then
    /// placed 4.25 units from the target along targetRotation's -X, -Y and +Z directions.
    /// </summary>
    public void repositionTranslationGuide(float zoomDistance)
    {
        var correctedSlideScale = defaultSliderScale * zoomDistance;

        centerCube_Tr.localScale = defaultCenterCubeScale * Mathf.Sqrt(zoomDistance);
        centerCube_Tr.position   = targetPosition;
        centerCube_Tr.localRotation   = targetRotation;

        var size = defaultSliderDistance / zoomDistance + correctedSlideScale.y;
        // Each slider is turned from its own mesh orientation onto its axis, and that turn is
        // composed after targetRotation, so global mode gives world-aligned sliders.
        sliderX_Tr.localRotation = targetRotation * Quaternion.Euler(90f * Vector3.forward);
        sliderX_Tr.position      = targetPosition + targetRotation * Vector3.left * size;
        sliderX_Tr.localScale    = defaultSliderScale * Mathf.Sqrt(zoomDistance);

        sliderY_Tr.localRotation = targetRotation * Quaternion.Euler(180f * Vector3.left);
        sliderY_Tr.position      = targetPosition + targetRotation * Vector3.down * size;
        sliderY_Tr.localScale    = defaultSliderScale * Mathf.Sqrt(zoomDistance);

        sliderZ_Tr.localRotation = targetRotation * Quaternion.Euler(90f * Vector3.right);
        sliderZ_Tr.position      = targetPosition + targetRotation * Vector3.forward * size;
        sliderZ_Tr.localScale    = defaultSliderScale * Mathf.Sqrt(zoomDistance);

        draggingRegionForRotation_Tr.position   = targetPosition;
        draggingRegionForRotation_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);

        // The coordinate box sits 80 pixels right and 20 pixels up from the target's screen
        // position, converted into the UI camera's world space.
        coordination_Tr.position = uiCamera.ScreenToWorldPoint(targetCamera.WorldToScreenPoint(targetPosition) + new Vector3(80, 20, 0));
    }

    /// <summary>
    /// The circle uses initialRotation while a drag is in progress, so the ring stays put while the
    /// bricks turn. The degree bar always follows targetRotation. In the plain Rotation state none
    /// of the axis branches run, and only the shared transforms are placed.
    /// </summary>
    public void repositionRotationGuide(float zoomDistance)
    {
        centerCube_Tr.localScale = defaultCenterCubeScale * Mathf.Sqrt(zoomDistance);
        centerCube_Tr.position   = targetPosition;
        centerCube_Tr.localRotation  = targetRotation;

        circle_Tr.position   = targetPosition;
        circle_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);

        draggingRegionForRotation_Tr.position   = targetPosition;
        draggingRegionForRotation_Tr.localScale = defaultCircleScale * Mathf.Sqrt(zoomDistance);

        var rotation = IsOnDrag ? initialRotation : targetRotation;

        // Example: with zoomDistance 4, the bar's z scale is 3.75*2 = 7.5, so each axis branch
        // below places it 7.5*5 = 37.5 units from the target along its own forward direction.
        currentDegreeBar_Tr.localScale = defaultCurrentDegreeBarScale * Mathf.Sqrt(zoomDistance);
        if (state == ActionPaletteStateT.RotationX)
        {
            circle_Tr.localRotation      = rotation * Quaternion.Euler(-90f * Vector3.forward);
            currentDegreeBar_Tr.localRotation  = targetRotation * Quaternion.Euler(-90f * Vector3.forward);
            currentDegreeBar_Tr.position       = targetPosition + currentDegreeBar_Tr.localRotation * Vector3.forward * currentDegreeBar_Tr.localScale.z * 5.0f;
        }
        else if (state == ActionPaletteStateT.RotationY)
        {
            circle_Tr.localRotation      = rotation * Quaternion.Euler(-90f * Vector3.up);
            currentDegreeBar_Tr.localRotation  = targetRotation * Quaternion.Euler(-90f * Vector3.up);
            currentDegreeBar_Tr.position       = targetPosition + currentDegreeBar_Tr.localRotation * Vector3.forward * currentDegreeBar_Tr.localScale.z * 5.0f;
        }
        else if (state == ActionPaletteStateT.RotationZ)
        {
            circle_Tr.localRotation      = rotation * Quaternion.Euler(-90f * Vector3.left);
            currentDegreeBar_Tr.localRotation  = targetRotation * Quaternion.Euler(-90f * Vector3.left);
            currentDegreeBar_Tr.position       = targetPosition + currentDegreeBar_Tr.localRotation * Vector3.forward * currentDegreeBar_Tr.localScale.z * 5.0f;
        }

        // The invisible drag region copies the ring's rotation, so its colliders lie in the same
        // plane as the drawn ring.
        draggingRegionForRotation_Tr.localRotation = circle_Tr.localRotation;
    }

    /// <summary>
    /// Zeroes all four absolute anchor offsets so the panel exactly covers the parent viewport. It
    /// does nothing when no viewport is set.
    /// </summary>
    void UpdateAnchors()
    {
        if (parentViewport == null)
            return;

        uiPanel.bottomAnchor.absolute = uiPanel.topAnchor.absolute = 0;
        uiPanel.leftAnchor.absolute = uiPanel.rightAnchor.absolute = 0;
        uiPanel.UpdateAnchors();
    }

    /// <summary>
    /// In global translation mode the given rotation is discarded and identity is stored, matching
    /// what GetReferenceTransform does in that mode.
    /// </summary>
    public void setTargetTransform(Vector3 pos, Quaternion rotation)
    {
        targetPosition = pos;

        if(IsUsingGlobalTranslation)
        {
            targetRotation = Quaternion.identity;
            return;
        }

        targetRotation = rotation;
    }

    void updateLayout()
    {
        // In perspective, the zoom factor is the target's screen depth divided by 550; in
        // orthographic, it is orthographicSize divided by 100. Example: a depth of 1100 gives 2,
        // while an orthographic size of 50 gives 0.5, which is raised to 1 below.
        float zoomDistance = targetCamera.WorldToScreenPoint(targetPosition).z      / 550f;
        if (targetCamera.orthographic)
        {
            zoomDistance = targetCamera.orthographicSize / 100f;
        }

        if (zoomDistance < 1f)
            zoomDistance = 1f;

        if (IsDestroyed)
            return;

        // The panel root follows the target's screen position. The menu anchor then uses a world
        // offset of (15,-15,0) times sqrt(zoom), projected back to the UI.
        var screenPosition = targetCamera.WorldToScreenPoint(targetPosition);
        transform.position = uiCamera.ScreenToWorldPoint(screenPosition);
        screenPosition = targetCamera.WorldToScreenPoint(targetPosition + new Vector3(15, -15, 0) * Mathf.Sqrt(zoomDistance));
        manualMode_Tr.position = uiCamera.ScreenToWorldPoint(screenPosition);

        // The flex button sits 26 UI units below the manual-mode button.
        flexMode_Tr.localPosition = manualMode_Tr.localPosition + new Vector3(0f, -26f, 0f);

        // The flex button appears only in the None state, with exactly one brick selected, no
        // flexible brick already active, and a part marked flexible. The assembly test below
        // follows the same pattern for assembly parts.
        if (state == ActionPaletteStateT.None && SelectionManager.Instance.SelectingCount == 1 && FlexibleBrickManager.Instance.ActiveFlexibleBrick == null && SelectionManager.Instance.SelectingList[0].Model.PartInfo != null && SelectionManager.Instance.SelectingList[0].Model.PartInfo.isFlexible)
            flexMode_Tr.gameObject.SetActive(true);
        else
            flexMode_Tr.gameObject.SetActive(false);
        if (state == ActionPaletteStateT.None && SelectionManager.Instance.SelectingCount == 1 && AssemblyManager.Instance.EditingPart == null && SelectionManager.Instance.SelectingList[0].Model.PartInfo != null && SelectionManager.Instance.SelectingList[0].Model.PartInfo.isAssembly)
            assemblyMode_Tr.gameObject.SetActive(true);
        else
            assemblyMode_Tr.gameObject.SetActive(false);

        // The scale and lock buttons need exactly one non-brick selectable and no selected bricks.
        bool show = state == ActionPaletteStateT.None && SelectionManager.Instance.SelectingListSelectables.Count == 1 && SelectionManager.Instance.SelectingCount == 0;
        scaleMode_Tr.gameObject.SetActive(show);
        _lockButton.gameObject.SetActive(show);
        subMeuButtons_Tr.localPosition = new Vector3(manualMode_Tr.localPosition.x + 24f, manualMode_Tr.localPosition.y, manualMode_Tr.localPosition.z);

        // The guides are repositioned only while a manipulation state is active. The plain
        // Rotation state is sent to repositionRotationGuide along with the per-axis states.
        if (state != ActionPaletteStateT.None && targetCamera != null)
        {
            if (state == ActionPaletteStateT.Translation)
            {
                repositionTranslationGuide(zoomDistance);
            }

            if (state == ActionPaletteStateT.Rotation || state == ActionPaletteStateT.RotationX || state == ActionPaletteStateT.RotationY || state == ActionPaletteStateT.RotationZ)
            {
                repositionRotationGuide(zoomDistance);
            }
        }

        // Non-brick selectables are re-read every frame. Brick selections are refreshed through
        // the onTransformPrimitive and onChangeHeaderBrick events instead.
        if (SelectionManager.Instance.SelectingListSelectables.Count > 0)
            UpdateReferenceTransform();

    }

    /// <summary>
    /// Can run before Start, for example from a forced mode switch, so it fetches the child
    /// components on demand. A field the user is editing is left alone. Values use one decimal
    /// place, so 12.345 shows as "12.3".
    /// </summary>
    void updateCoordinationText()
    {
        if (coordinationInputX == null)
            getChildComponents();

        if (!coordinationInputX.isSelected)
            coordinationInputX.Set(string.Format("{0:f1}", targetPosition.x), false);
        if (!coordinationInputY.isSelected)
            coordinationInputY.Set(string.Format("{0:f1}", targetPosition.y), false);
        if (!coordinationInputZ.isSelected)
            coordinationInputZ.Set(string.Format("{0:f1}", targetPosition.z), false);
    }

    /// <summary>
    /// Hides the submenu when the pointer leaves it.
    /// </summary>
    void OnHoverSubMenuButtons(bool isHover)
    {
        if (!isHover)
            subMeuButtons_Tr.gameObject.SetActive(false);
    }


    /// <summary>
    /// The submenu opens on hover only in the None state. The SBActiveTween flag is cleared while
    /// it is shown that way and set in every other case.
    /// </summary>
    void OnHoverManualMode(bool isHover)
    {
        if (isHover && state == ActionPaletteStateT.None)
        {
            subMeuButtons_Tr.gameObject.SetActive(true);
            subMeuButtons_Tr.GetComponent<SBActiveTween>().IsSetToTween = false;
        }
        else
        {
            subMeuButtons_Tr.GetComponent<SBActiveTween>().IsSetToTween = true;
        }
    }

    /// <summary>
    /// Acts only in a manipulation state. It resets the state and visuals and then closes the whole
    /// palette, so confirming also ends the session.
    /// </summary>
    void OnClickConfirmButton()
    {
        if (state != ActionPaletteStateT.None)
        {
            State = ActionPaletteStateT.None;
            manualMode_Tr.GetComponent<UISprite>().spriteName = "manual-regular-hover 24";
            updateChildGameObjectState();
            OnHoverManualMode(true);
            Destroy();
        }
    }

    /// <summary>
    /// Hands the first selected brick to flexible-brick editing and closes the palette. The button
    /// is shown only when exactly one flexible brick is selected.
    /// </summary>
    void OnClickFlexButton()
    {
        BelleMexWrapper.Instance.ActivateFlexibleBrick(SelectionManager.Instance.SelectingList[0], true);
        Destroy();
    }

    /// <summary>
    /// Hands the first selected brick to assembly editing and closes the palette.
    /// </summary>
    void OnClickAssemblyButton()
    {
        BelleMexWrapper.Instance.EditAssemblyBrick(SelectionManager.Instance.SelectingList[0], true);
        Destroy();
    }

    /// <summary>
    /// Hinged bricks go to the hinge toolbar's rotation, using the connectivities it reports.
    /// Otherwise the first non-brick selectable gets a RotationToolSelectable with two rotation
    /// axes. Every path ends by closing the palette.
    /// </summary>
    public void OnClickRotationMode(bool force = false)
    {
        ICollection<IConnectivity> outConnectivities;
        if (SelectionManager.Instance.SelectingCount > 0 && ToolBar_Hinge.Current.isRotatible(out outConnectivities))
        {
            SelectionManager.Instance.ClearSelectionOnlySelectables();
            ToolBar_Hinge.Current.OnClickRotation(true, outConnectivities);
            Destroy();
        }
        else if (SelectionManager.Instance.SelectingListSelectables.Count > 0)
        {
            RotationToolSelectable rotationToolSelectable = RotationToolSelectable.Instantiate();
            rotationToolSelectable.TargetObject = SelectionManager.Instance.SelectingListSelectables[0];
            rotationToolSelectable.AddRotationAxis(Quaternion.Euler(90f, 180f, 0));
            rotationToolSelectable.AddRotationAxis(Quaternion.Euler(0f, 0f, 90f));
            rotationToolSelectable.UpdateTargetPositionNRotation();
            Destroy();
        }
        else
            Destroy();
    }

    public void OnClickSlidingMode(bool force = false)
    {
        // Unless forced, this reacts only when NGUI's current touch id is -1, the left mouse
        // button.
        if (!force && UICamera.currentTouchID != -1)
            return;
        State = ActionPaletteStateT.Translation;
        manualMode_Tr.GetComponent<UISprite>().spriteName = "confirm-hover 24";

        // State has just been set to Translation, so the first branch is the one taken here.
        if (state != ActionPaletteStateT.None)
        {
            isInitialized = true;
        }
        else
        {
            isInitialized = false;
        }

        updateChildGameObjectState();
    }


    /// <summary>
    /// Passes the first non-brick selectable to ScaleTool and closes the palette. With no
    /// selectables it does nothing and the palette stays open.
    /// </summary>
    public void OnClickScaleMode(bool force = false)
    {
        if (!force && UICamera.currentTouchID != -1)
            return;
        if (SelectionManager.Instance.SelectingListSelectables.Count > 0)
        {
            ScaleTool.Instance.TargetObject = SelectionManager.Instance.SelectingListSelectables[0];
            Destroy();
        }
    }

    private void OnClickLockButton()
    {
        // When the explanation preference is on, the dialog receives the selectables. Otherwise
        // they are locked right away as a new undo action. The palette closes in both cases.
        if (_referenceImagePreferences.ShowLockExplanation.Value)
        {
            _lockReferenceImageDialogFactory.Create(SelectionManager.Instance.SelectingListSelectables);
        }
        else
        {
            SelectableHidingService.Instance.SetSelectablesLocked(SelectionManager.Instance.SelectingListSelectables, true, UndoType.NewAction);
        }
        
        Destroy();
    }

    /// <summary>
    /// The submenu is always hidden first. The switch covers None, Rotation and Translation; the
    /// per-axis rotation states are not cases there and are handled by the block after it.
    /// </summary>
    void updateChildGameObjectState()
    {
        subMeuButtons_Tr.gameObject.SetActive(false);

        switch (state)
        {
            case ActionPaletteStateT.None:
                centerCube_Tr.gameObject.SetActive(false);
                coordination_Tr.gameObject.SetActive(false);

                centerCube_Tr.gameObject.SetActive(false);
                sliderX_Tr.gameObject.SetActive(false);
                sliderY_Tr.gameObject.SetActive(false);
                sliderZ_Tr.gameObject.SetActive(false);

                circle_Tr.gameObject.SetActive(false);
                currentDegreeBar_Tr.gameObject.SetActive(false);
                draggingRegionForRotation_Tr.gameObject.SetActive(false);
                break;
            case ActionPaletteStateT.Rotation:
                centerCube_Tr.gameObject.SetActive(true);
                sliderX_Tr.gameObject.SetActive(false);
                sliderY_Tr.gameObject.SetActive(false);
                sliderZ_Tr.gameObject.SetActive(false);
                // Rotation hides the X coordinate field, and Translation shows it again.
                coordinationInputFieldX_Tr.gameObject.SetActive(false);

                circle_Tr.gameObject.SetActive(false);
                currentDegreeBar_Tr.gameObject.SetActive(false);
                draggingRegionForRotation_Tr.gameObject.SetActive(false);
                break;
            case ActionPaletteStateT.Translation:
                coordinationInputFieldX_Tr.gameObject.SetActive(true);
                coordination_Tr.gameObject.SetActive(true);
                centerCube_Tr.gameObject.SetActive(true);
                sliderX_Tr.gameObject.SetActive(true);
                sliderY_Tr.gameObject.SetActive(true);
                sliderZ_Tr.gameObject.SetActive(true);

                circle_Tr.gameObject.SetActive(false);
                currentDegreeBar_Tr.gameObject.SetActive(false);
                draggingRegionForRotation_Tr.gameObject.SetActive(false);
                break;
        }

        // For a single-axis rotation, the ring, its drag region and the degree bar are shown,
        // while the cube and sliders are hidden.
        if (state == ActionPaletteStateT.RotationX || state == ActionPaletteStateT.RotationY || state == ActionPaletteStateT.RotationZ)
        {
            circle_Tr.gameObject.SetActive(true);
            draggingRegionForRotation_Tr.gameObject.SetActive(true);
            currentDegreeBar_Tr.gameObject.SetActive(true);
            centerCube_Tr.gameObject.SetActive(false);
            sliderX_Tr.gameObject.SetActive(false);
            sliderY_Tr.gameObject.SetActive(false);
            sliderZ_Tr.gameObject.SetActive(false);
        }

        updateCoordinationText();
    }

    /// <summary>
    /// Solves t = -n·(lineFrom - pOrigin) / n·(lineTo - lineFrom) and returns lineFrom + t*(lineTo
    /// - lineFrom). Example: plane through the origin with normal (0,0,1), from (0,0,-10), to
    /// (0,0,-5): t = 10/5 = 2, which gives (0,0,0).
    /// </summary>
    Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
    {
        Vector3 diffAlongLine    = lineTo - lineFrom;
        Vector3 diffFromPlane    = lineFrom - pOrigin;
        float   dotN_diffAlongLine = Vector3.Dot(pn, diffAlongLine);
        float   dotN_diffFromPlane = -Vector3.Dot(pn, diffFromPlane);

        // A line nearly parallel to the plane, or one whose crossing lies behind lineFrom (t < 0),
        // returns lineTo unchanged.
        if (Mathf.Abs(dotN_diffAlongLine) < 0.0001f)
        {
            return lineTo;
        }

        float t = dotN_diffFromPlane/dotN_diffAlongLine;
        if (t < 0)
        {
            return lineTo;
        }

        return lineFrom + t*diffAlongLine;
    }

    /// <summary>
    /// The first non-brick selectable takes priority. Otherwise the header brick's center and
    /// rotation are converted to world space through the parent's combined matrix. With neither,
    /// the result is the zero position and false. In global mode, the rotation stays identity.
    /// </summary>
    bool GetReferenceTransform(out Vector3 position, out Quaternion rotation)
    {
        rotation = Quaternion.identity;

        if (SelectionManager.Instance.SelectingListSelectables.Count > 0)
        {
            ISelectable selectable = SelectionManager.Instance.SelectingListSelectables[0];
            position = selectable.Position;

            if (!IsUsingGlobalTranslation)
            {
                rotation = selectable.Rotation;
            }

            return true;
        }

        LDrawPart lDrawPart = SelectionManager.Instance.HeaderBrick;
        if(lDrawPart != null)
        {
            position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(lDrawPart.getCenter());
            if(!IsUsingGlobalTranslation)
            {
                rotation = Matrix4x4Utility.GetQuaternionFromTransformMatrix(SubModelEditingManager.Instance.ParentCombinedTransformMatrix) * lDrawPart.Rotation;
            }
            return true;
        }

        position = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Called by the translation collision preventer to put the bricks at a position it accepts.
    /// </summary>
    void recoverTargetBricksToPosition(Vector3 position)
    {
        targetPosition = position;
        moveTargetBricks();
    }

    /// <summary>
    /// Moves the selection by the difference between targetPosition and the current reference
    /// position. Example: reference (10,0,0) and target (12,0,0) give diff (2,0,0). With nothing
    /// selected, there is no header brick and no selectable, so nothing moves.
    /// </summary>
    void moveTargetBricks()
    {
        Vector3 refPosition;
        Quaternion refRotation;

        GetReferenceTransform(out refPosition, out refRotation);

        Vector3 diff = targetPosition - refPosition;

        LDrawPart lDrawPart = SelectionManager.Instance.HeaderBrick;
        if(lDrawPart != null)
        {
            // The header brick's position is offset in world space and then mapped back into the
            // parent's local space before translateSelectingBricks is called with false.
            Vector3 targetPositioForHeader = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(lDrawPart.Position) + diff;
            Vector3 posision = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(targetPositioForHeader);
            
            BelleMexWrapper.Instance.translateSelectingBricks(lDrawPart,
                posision,
                false);
        }
        if (SelectionManager.Instance.SelectingListSelectables.Count > 0)
        {
            // Every non-brick selectable is shifted by the same world-space diff, and only this
            // path marks the loaded file as modified.
            foreach (var selectable in SelectionManager.Instance.SelectingListSelectables)
            {
                selectable.Position += diff;
            }

            _loadedFileService.LoadedFile.IsModified = true;
        }
    }

    /// <summary>
    /// Converts the accepted angle into a forward step in [0,360). Example: angle 10 with
    /// draggingDegree 30 gives -20, which becomes 340 and turns the bricks the same way as -20.
    /// </summary>
    void recoverTargetBricksToAngle(float angle, float recoverOffsetToAdd)
    {
        float rotationDegree = angle - draggingDegree;
        if (rotationDegree < 0)
            rotationDegree += 360f;

        // The recovery correction accumulates and is wrapped into (-180, 180], so later mouse
        // angles are measured from the recovered pose.
        recoverOffset += recoverOffsetToAdd;
        while (recoverOffset > 180f) recoverOffset -= 360f;
        while (recoverOffset <= -180f) recoverOffset += 360f;

        draggingDegree = angle;

        rotateTargetBricks(rotationDegree);
    }

    /// <summary>
    /// Without a header brick nothing rotates. The axis is the negated local X, Y or Z of
    /// targetRotation, chosen by state. In the plain Rotation state it stays zero.
    /// </summary>
    void rotateTargetBricks(float degree)
    {
        LDrawPart lDrawPart = SelectionManager.Instance.HeaderBrick;
        if(lDrawPart == null)
        {
            return;
        }

        Vector3 rotationAxis = Vector3.zero;
        if (state == ActionPaletteStateT.RotationX)
            rotationAxis = targetRotation * Vector3.left;
        else if (state == ActionPaletteStateT.RotationY)
            rotationAxis = targetRotation * Vector3.down;
        else if (state == ActionPaletteStateT.RotationZ)
            rotationAxis = targetRotation * Vector3.back;

        // The world axis is converted into the parent's local space. The pivot is the header
        // brick's center, and the degree is the positive step in [0,360).
        BelleMexWrapper.Instance.rotateBricks(SelectionManager.Instance.SelectingList,
            SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(rotationAxis),
            degree,
            lDrawPart.getCenter(),
            false);

        updateCoordinationText();
    }

    /// <summary>
    /// Casts a ray from the mouse through the viewport camera against the ActionPalette layer only.
    /// It returns the transform of the collider that was hit, or null with a zero point when
    /// nothing is hit or there is no camera.
    /// </summary>
    Transform hittest(out Vector3 hitPoint)
    {
        if (targetCamera == null)
        {
            hitPoint = Vector3.zero;
            return null;
        }

        RaycastHit hit;
        if (Physics.Raycast(targetCamera.ScreenPointToRay(Input.mousePosition), out hit,
            Mathf.Infinity, 1 << LayerMask.NameToLayer("ActionPalette")))
        {
            Transform hittedTransform = hit.collider.transform;
            hitPoint = hit.point;

            return hittedTransform;
        }

        hitPoint = Vector3.zero;
        return null;
    }


    /// <summary>
    /// Commits the header brick's current matrix with the final flag set and refreshes the
    /// selection's initial transforms. It returns false when there is no header brick, and
    /// OnDragEnd uses that result to pick the undo type.
    /// </summary>
    bool confirmUpdateTargetBricks()
    {
        startDragPos.Set(0f, 0f, 0f);

        LDrawPart lDrawPart = SelectionManager.Instance.HeaderBrick;
        if (lDrawPart == null)
        {
            return false;
        }

        BelleMexWrapper.Instance.translateSelectingBricks(lDrawPart, lDrawPart.TransformMatrix, true);

        SelectionManager.Instance.updateInitialTransform();
        return true;
    }
    
    /// <summary>
    /// Intersects the mouse ray with a plane facing along the camera's forward direction that
    /// passes through (0,0,z).
    /// </summary>
    Vector3 getWorldPositionOnPlane(Vector3 screenPosition, float z)
    {
        Ray              ray   = targetCamera.ScreenPointToRay(screenPosition);
        Plane            xy    = new Plane(targetCamera.transform.forward, new Vector3(0.0f, 0.0f, z));
        float            distance;
        xy.Raycast(ray, out distance);

        return ray.GetPoint(distance);
    }

    /// <summary>
    /// Projects both the mouse and the slider onto the plane through the target that faces the
    /// camera. It then takes the mouse vector's length along the slider direction (|v1|·cos θ),
    /// measured from the slider's own offset, snaps it to the grid, and steps along the slider's
    /// world direction.
    /// </summary>
    Vector3 getTargetPositionByDrag(Transform sliderTr)
    {
        var origin = targetPosition;

        var cameraPosition = targetCamera.transform.position;
        // Only the z of this point, 10000 units ahead of the target along the view direction, is
        // used, as the depth of the plane.
        var cameraForward = (targetPosition + targetCamera.transform.forward * 10000f) ;
        var planeZ         = cameraForward.z;
        var worldPosition  = getWorldPositionOnPlane(Input.mousePosition, planeZ);
        var pmouse         = lineToPlaneIntersection(origin, targetCamera.transform.forward, cameraPosition, worldPosition);
        var pslider        = lineToPlaneIntersection(origin, targetCamera.transform.forward, cameraPosition, sliderTr.position);
        Vector3 v1          = pmouse - origin;
        Vector3 v2          = pslider - origin;
        float radian       = Mathf.Acos( Vector3.Dot(v1, v2) / v1.magnitude / v2.magnitude );
        // Example: |v1| = 10, angle 0 and |v2| = 4 give a length of 6 before grid rounding. Y and
        // the other axes use different grid rounding.
        float magnitude    = v1.magnitude * Mathf.Cos(radian);
        Vector3 baseVector  = (sliderTr.position - origin).normalized;
    
        magnitude = magnitude - v2.magnitude;
        if (sliderTr == sliderY_Tr)
            magnitude = Extenstions.RoundToGridUnitY(Preferences.Instance.BelleMexConfig.GridType, magnitude);
        else
            magnitude = Extenstions.RoundToGridUnit(Preferences.Instance.BelleMexConfig.GridType, magnitude);

        var position      = targetPosition + baseVector * magnitude;
        // A degenerate projection, such as zero-length vectors, makes the angle NaN. In that case
        // the slider's position is returned, and because the drag step is based on differences,
        // this produces little movement.
        if (float.IsNaN(position.x) || float.IsNaN(position.y) || float.IsNaN(position.z))
            position = sliderTr.position;

        return position;
    }

    /// <summary>
    /// Moves by the change since the previous step. A jump of more than 1000 units counts as no
    /// movement. startDragPos advances even when the collision check rejects the step, so a
    /// rejected step is not retried.
    /// </summary>
    void OnDragSlider(Transform targetSlider)
    {
        var newPosition = getTargetPositionByDrag(targetSlider);
        if ((newPosition - startDragPos).magnitude > 1000)
        {
            newPosition = startDragPos;
        }

        var newTargetPosition = targetPosition + (newPosition - startDragPos);
        startDragPos         = newPosition;

        if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
        {
            if (collisionPreventerTranslation.dragProcess(newTargetPosition))
            {
                targetPosition = newTargetPosition;
                moveTargetBricks();
            }
        }
        else
        {
            targetPosition = newTargetPosition;
            moveTargetBricks();
        }
    }

    /// <summary>
    /// A ring drag starts from angle 0 with no recovery correction.
    /// </summary>
    void OnDragStartCurrentDegreePoint()
    {
        draggingDegree = 0f;
        recoverOffset = 0f;
    }

    /// <summary>
    /// Ends a ring drag by resetting the angle and committing the bricks' final transform.
    /// </summary>
    void OnDragEndCurrentDegreePoint()
    {
        draggingDegree = 0f;
        updateCoordinationText();

        confirmUpdateTargetBricks();
    }

    void OnDragCurrentDegreePoint(Vector2 delta)
    {
        calculateDegreePointPosition();
    }

    /// <summary>
    /// Measures the signed angle, in the ring's plane, between the pressed point and the mouse. It
    /// adds the recovery correction, wraps the result into (-180, 180], snaps it to
    /// rotationUnitByDragging, and rotates the bricks by the step since the last applied angle.
    /// </summary>
    bool calculateDegreePointPosition()
    {
        var origin = targetPosition;
        var tmpNormal = circle_Tr.up;

        var zz            = origin.z;
        var worldPosition = getWorldPositionOnPlane(Input.mousePosition, zz);
        
        var prevCameraPosition = targetCamera.ScreenPointToRay(worldPosition).origin;
        var pmouse             = lineToPlaneIntersection(origin, tmpNormal, prevCameraPosition, worldPosition);
        var pslider            = lineToPlaneIntersection(origin, tmpNormal, targetCamera.ScreenPointToRay(mHitPoint).origin,  mHitPoint);

        Vector3 v1         = (pmouse - origin);
        Vector3 v2         = (pslider - origin);
        v1.Normalize();
        v2.Normalize();
        float   radian     = Mathf.Acos(Vector3.Dot(v1, v2));
        float   degree     = Mathf.Rad2Deg * radian;

        // Acos gives only the size of the angle. The cross product against the ring normal
        // supplies the sign.
        if (Vector3.Dot(Vector3.Cross(v1, v2), tmpNormal) < 0)
            degree *= -1;

        degree += recoverOffset;

        for (; degree > 180f;  degree -= 360.0f) ;
        for (; degree <= -180f; degree += 360.0f) ;

        if (float.IsNaN(degree))
            return false;

        // Example with a 5 degree unit: 47.3 rounds to 45 (degreeToAdd is -2.3). With
        // draggingDegree 30 the step is 15. Going back from 45 to 40 gives -5, which becomes 355.
        var degreeToAdd = Mathf.Round(degree / rotationUnitByDragging) * rotationUnitByDragging - degree;
        var newDegree = degree + degreeToAdd;
        var dif = (degree - draggingDegree + degreeToAdd); if (dif < 0) dif += 360.0f;

        // With collision checking on, the step is applied and recorded only when the preventer
        // accepts the new angle.
        if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
        {
            if (collisionPreventerRotation.dragProcess(newDegree))
            {
                rotateTargetBricks(dif);
                draggingDegree = newDegree;
            }
        }
        else
        {
            rotateTargetBricks(dif);
            draggingDegree = newDegree;
        }

        updateCoordinationText();
        return true;
    }

    /// <summary>
    /// Finds how far targetRotation has turned about the chosen axis. It first removes the tilt
    /// that carries the reference axis onto the rotated axis, then reads the remaining twist of a
    /// perpendicular vector. The twist is flipped to 360 minus its value when its axis points
    /// against the rotated axis, so the result lies in [0,360).
    /// </summary>
    float extractDegree()
    {
        var fromDegree = 0f;
        Vector3 normal;
        Quaternion rotation = Quaternion.identity;
        if (state == ActionPaletteStateT.RotationX)
        {
            rotation = Quaternion.FromToRotation(Quaternion.FromToRotation(Vector3.left, targetRotation * Vector3.left) * Vector3.up, targetRotation * Vector3.up);
            rotation.ToAngleAxis(out fromDegree, out normal);
            if (Vector3.Dot(normal, targetRotation * Vector3.left) < 0)
                fromDegree = 360 - fromDegree;
        }
        else if (state == ActionPaletteStateT.RotationY)
        {
            rotation = Quaternion.FromToRotation(Quaternion.FromToRotation(Vector3.up, targetRotation * Vector3.up) * Vector3.forward, targetRotation * Vector3.forward);
            rotation.ToAngleAxis(out fromDegree, out normal);
            if (Vector3.Dot(normal, targetRotation * Vector3.up) < 0)
                fromDegree = 360 - fromDegree;
        }
        else if (state == ActionPaletteStateT.RotationZ)
        {
            rotation = Quaternion.FromToRotation(Quaternion.FromToRotation(Vector3.back, targetRotation * Vector3.back) * Vector3.left, targetRotation * Vector3.left);
            rotation.ToAngleAxis(out fromDegree, out normal);
            if (Vector3.Dot(normal, targetRotation * Vector3.back) < 0)
                fromDegree = 360 - fromDegree;
        }

        return fromDegree;
    }

    private void OnUpdateLDrawPrimitiveTransform(LDrawPrimitive primitive)
    {
        UpdateReferenceTransform();
    }

    /// <summary>
    /// Writes the reference transform straight into targetPosition and targetRotation and refreshes
    /// the fields. With nothing selected, the position becomes zero.
    /// </summary>
    void UpdateReferenceTransform()
    {
        GetReferenceTransform(out targetPosition, out targetRotation);
        updateCoordinationText();
    }

    #region Public Mouse Events
    /// <summary>
    /// Only a click on the center cube does something: it toggles global translation and re-reads
    /// the reference transform. Clicks on sliders or rings are consumed without action. The result
    /// is true whenever the press hit any palette control.
    /// </summary>
    public bool OnClick()
    {
        if (mHittedTransform == null)
            return false;

        if(mHittedTransform == sliderX_Tr ||
            mHittedTransform == sliderY_Tr ||
            mHittedTransform == sliderZ_Tr ||
            mHittedTransform == draggingRegionForRotation_Tr ||
            mHittedTransform == draggingRegionForRotation5_Tr ||
            mHittedTransform == draggingRegionForRotation45_Tr)
        {
        }
        else if (mHittedTransform == centerCube_Tr)
        {
            IsUsingGlobalTranslation = !IsUsingGlobalTranslation; // Toggle
            UpdateReferenceTransform();
        }
        
        return true;
    }

    /// <summary>
    /// A press on a palette control returns true so the caller treats the press as handled, and it
    /// records the rotation the ring keeps during the drag. A release clears the drag flag and
    /// returns false.
    /// </summary>
    public bool OnPress(bool isDown)
    {
        if (isDown)
        {
            mHittedTransform = hittest(out mHitPoint);

            if (mHittedTransform != null)
            {
                mIsOnDrag = true;
                initialRotation = targetRotation;
                return true;
            }
        }
        else
        {
            mIsOnDrag = false;
        }

        return false;
    }

    public bool OnDragStart()
    {
        if (mIsOnDrag)
        {
            // Slider drags seed startDragPos from the current projection, so the first OnDrag step
            // is measured from where the press began. They also open a transform session for the
            // non-brick selectables.
            if (mHittedTransform == sliderX_Tr ||
                mHittedTransform == sliderY_Tr ||
                mHittedTransform == sliderZ_Tr)
            {
                startDragPos = getTargetPositionByDrag(mHittedTransform);

                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    collisionPreventerTranslation.dragStart(targetPosition);
                }

                SelectableTransformService.Instance.BeginTransformingSelectables(SelectionManager.Instance.SelectingListSelectables);
            }
            else if (mHittedTransform == draggingRegionForRotation_Tr ||
                mHittedTransform == draggingRegionForRotation5_Tr ||
                mHittedTransform == draggingRegionForRotation45_Tr)
            {
                OnDragStartCurrentDegreePoint();

                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    collisionPreventerRotation.dragStart(draggingDegree, targetPosition);
                }
            }
            // Returns true for any hit control, the center cube included, even when no drag setup
            // applies.
            return true;
        }

        return false;
    }

    public bool OnDrag(Vector2 delta)
    {
        if (mIsOnDrag)
        {
            if (mHittedTransform == sliderX_Tr ||
                mHittedTransform == sliderY_Tr ||
                mHittedTransform == sliderZ_Tr)
                OnDragSlider(mHittedTransform);
            else if (mHittedTransform == draggingRegionForRotation_Tr ||
                mHittedTransform == draggingRegionForRotation5_Tr ||
                mHittedTransform == draggingRegionForRotation45_Tr)
                OnDragCurrentDegreePoint(delta);
            return true;
        }


        return false;
    }

    public bool OnDragEnd()
    {
        if (mIsOnDrag)
        {
            if (mHittedTransform == sliderX_Tr ||
                mHittedTransform == sliderY_Tr ||
                mHittedTransform == sliderZ_Tr)
            {
                // Commits the bricks first. The selectable session then ends as a SubAction when
                // that commit happened, and as a NewAction otherwise.
                bool confirmedTransform = confirmUpdateTargetBricks();

                SelectableTransformService.Instance.EndTransformingSelectables(confirmedTransform
                    ? UndoType.SubAction
                    : UndoType.NewAction);

                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    collisionPreventerTranslation.dragEnd();
                }
            }
            else if (mHittedTransform == draggingRegionForRotation_Tr ||
                mHittedTransform == draggingRegionForRotation5_Tr ||
                mHittedTransform == draggingRegionForRotation45_Tr)
            {
                OnDragEndCurrentDegreePoint();

                if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                {
                    collisionPreventerRotation.dragEnd();
                }
            }
            mIsOnDrag = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The snap step is chosen from the hovered region: 1 degree for the outer drag region, 5 for
    /// the 5-degree region, 90 for the other inner region, and 0.1 when no region is hovered.
    /// </summary>
    public bool OnMouseMove()
    {
        Vector3 hitPoint;
        Transform hittedTransform = hittest(out hitPoint);

        rotationUnitByDragging = 0.1f;
        if (hittedTransform == draggingRegionForRotation_Tr) rotationUnitByDragging = 1.0f;
        else if (hittedTransform == draggingRegionForRotation5_Tr) rotationUnitByDragging = 5.0f;
        else if (hittedTransform == draggingRegionForRotation45_Tr) rotationUnitByDragging = 90f;

        // During a drag only the ring highlight changes, following the region under the cursor,
        // and the method returns before the hover and cursor logic.
        if (mIsOnDrag)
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

        if (hittedTransform == draggingRegionForRotation_Tr ||
            hittedTransform == draggingRegionForRotation5_Tr ||
            hittedTransform == draggingRegionForRotation45_Tr)
        {
            if (MouseCursorManager.Current != null)
                MouseCursorManager.Current.UpdateDesiredCursor(MouseCursorManager.MouseState.RotatingBrick);
        }
        else
        {
            if (MouseCursorManager.Current != null)
                MouseCursorManager.Current.UpdateDesiredCursor(MouseCursorManager.MouseState.Normal);
        }

        // Hovering the same control again skips the material swap.
        if (hittedTransform != null && hittedTransform == prevHoveredTransform)
            return true;

        // The previously hovered slider or cube gets its default material back before the new one
        // is highlighted.
        if (prevHoveredTransform != null)
        {
            if (prevHoveredTransform == sliderX_Tr ||
                prevHoveredTransform == sliderY_Tr ||
                prevHoveredTransform == sliderZ_Tr )
                prevHoveredTransform.GetComponent<MeshRenderer>().material = prevHoveredTransform == sliderY_Tr ? SliderYDefaultMaterial : SliderDefaultMaterial;
            else if (prevHoveredTransform == centerCube_Tr)
                prevHoveredTransform.GetComponent<MeshRenderer>().material = CenterCubeDefaultMaterial;
        }

        prevHoveredTransform = hittedTransform;
        if (hittedTransform == null)
            return false;

        if ( hittedTransform == sliderX_Tr ||
            hittedTransform == sliderY_Tr ||
            hittedTransform == sliderZ_Tr)
            hittedTransform.GetComponent<MeshRenderer>().material = hittedTransform == sliderY_Tr ? SliderYHoverMaterial : SliderHoverMaterial;
        else if (hittedTransform == centerCube_Tr)
            hittedTransform.GetComponent<MeshRenderer>().material = CenterCubeHoverMaterial;

        return true;
    }
    #endregion

    #region
    void handleChangeSnapInUse()
    {
    }
    #endregion


    #region UI Events Response
    /// <summary>
    /// Runs when a coordinate field loses focus. A field that does not parse keeps its old
    /// coordinate, and the bricks move only if some coordinate changed. Example: typing "abc" into
    /// X leaves X unchanged, and the text is rewritten to the current value.
    /// </summary>
    void OnChangeCoordination()
    {
        var prevPosition = targetPosition;
        // The coordinate box is dimmed when editing ends and brought back to full opacity by
        // OnSelecteCoordinationField.
        coordination_Tr.GetComponent<UIWidget>().alpha = 0.6f;

        float newPositionX;
        if (float.TryParse(coordinationInputX.value, out newPositionX))
            targetPosition.x = newPositionX;

        float newPositionY;
        if (float.TryParse(coordinationInputY.value, out newPositionY))
            targetPosition.y = newPositionY;

        float newPositionZ;
        if (float.TryParse(coordinationInputZ.value, out newPositionZ))
            targetPosition.z = newPositionZ;

        if (targetPosition != prevPosition)
            moveTargetBricks();

        updateCoordinationText();
    }

    void OnSelecteCoordinationField()
    {
        coordination_Tr.GetComponent<UIWidget>().alpha = 1f;
    }

    #endregion

    /// <summary>
    /// Method injection through Zenject. It must run before the lock button or any move uses the
    /// injected services.
    /// </summary>
    [Inject]
    public void Init(
        LockReferenceImageDialog.Factory lockReferenceImageDialogFactory,
        IReferenceImagePreferences referenceImagePreferences,
        ILoadedFileService loadedFileService)
    {
        _lockReferenceImageDialogFactory = lockReferenceImageDialogFactory;
        _referenceImagePreferences = referenceImagePreferences;
        _loadedFileService = loadedFileService;
    }

    /// <summary>
    /// Pressing Enter only removes focus, and the resulting deselect runs OnChangeCoordination, so
    /// both Enter and clicking away apply the typed value.
    /// </summary>
    void initEventListener()
    {
        EventDelegate.Add(coordinationInputX.onSubmit, coordinationInputX.RemoveFocus);
        EventDelegate.Add(coordinationInputY.onSubmit, coordinationInputY.RemoveFocus);
        EventDelegate.Add(coordinationInputZ.onSubmit, coordinationInputZ.RemoveFocus);
        EventDelegate.Add(coordinationInputX.onDeselected, OnChangeCoordination);
        EventDelegate.Add(coordinationInputY.onDeselected, OnChangeCoordination);
        EventDelegate.Add(coordinationInputZ.onDeselected, OnChangeCoordination);
        EventDelegate.Add(coordinationInputX.onSelected, OnSelecteCoordinationField);
        EventDelegate.Add(coordinationInputY.onSelected, OnSelecteCoordinationField);
        EventDelegate.Add(coordinationInputZ.onSelected, OnSelecteCoordinationField);

        manualMode_Tr.GetComponent<UIEventListener>().onHover += (obj, isOver) => OnHoverManualMode(isOver);
        manualMode_Tr.GetComponent<UIEventListener>().onClick += obj => OnClickConfirmButton();

        flexMode_Tr.GetComponent<UIEventListener>().onClick += obj => OnClickFlexButton();

        assemblyMode_Tr.GetComponent<UIEventListener>().onClick += obj => OnClickAssemblyButton();

        // Hovering any of these buttons calls OnHoverManualMode, which keeps the submenu open in
        // the None state.
        assemblyMode_Tr.GetComponent<UIEventListener>().onHover += (obj, isOver) => OnHoverManualMode(isOver);

        subMeuButtons_Tr.Find("RotateModeButton").GetComponent<UIEventListener>().onHover += (obj, isOver) => OnHoverManualMode(isOver);
        subMeuButtons_Tr.Find("RotateModeButton").GetComponent<UIEventListener>().onClick += obj => OnClickRotationMode(false);

        subMeuButtons_Tr.Find("SlideModeButton").GetComponent<UIEventListener>().onHover += (obj, isOver) => OnHoverManualMode(isOver);
        subMeuButtons_Tr.Find("SlideModeButton").GetComponent<UIEventListener>().onClick += obj => OnClickSlidingMode(false);

        scaleMode_Tr.GetComponent<UIEventListener>().onHover += (obj, isOver) => OnHoverManualMode(isOver);
        scaleMode_Tr.GetComponent<UIEventListener>().onClick += obj => OnClickScaleMode(false);

        _lockButton.GetComponent<UIEventListener>().onClick += _ => OnClickLockButton();
        // These three manager subscriptions are the ones removed in OnDestroy.
        BelleMex.Instance.onTransformPrimitive += OnUpdateLDrawPrimitiveTransform;
        SelectionManager.Instance.onChangeHeaderBrick += UpdateReferenceTransform;

        Preferences.Instance.BelleMexConfig.onChangedSnapIn += handleChangeSnapInUse;
    }

    /// <summary>
    /// Requires parentViewport and mActionPaletteControlTr, both set by Instace. The submenu is
    /// found before the assembly and scale buttons because those buttons are its children. The UI
    /// camera is the first one in NGUI's camera list.
    /// </summary>
    void getChildComponents()
    {
        uiPanel = transform.parent.GetComponent<UIPanel>();

        manualMode_Tr   = transform.Find("ManualModeButton");
        flexMode_Tr   = transform.Find("FlexModeButton");
        subMeuButtons_Tr     = transform.Find("SubmenuButtons");
        assemblyMode_Tr = subMeuButtons_Tr.Find("AssemblyModeButton");
        scaleMode_Tr          = subMeuButtons_Tr.Find("ScaleModeButton");
        coordination_Tr      = transform.Find("Coordination");
        coordinationInputFieldX_Tr = coordination_Tr.Find("InputTextField_X");
        coordinationInputFieldY_Tr = coordination_Tr.Find("InputTextField_Y");
        coordinationInputFieldZ_Tr = coordination_Tr.Find("InputTextField_Z");

        uiCamera     = UICamera.list.buffer[0].GetComponent<Camera>();    

        // Hit tests and projections use the viewport rig's RaycastCamera.
        ViewportCameraRig viewportCamera = parentViewport.transform.Find("ViewportCamera").GetComponent<ViewportCameraRig>();

        targetCamera = viewportCamera.RaycastCamera;

        coordinationInputX = coordinationInputFieldX_Tr.GetComponent<UIInput>();
        coordinationInputY = coordinationInputFieldY_Tr.GetComponent<UIInput>();
        coordinationInputZ = coordinationInputFieldZ_Tr.GetComponent<UIInput>();
        centerCube_Tr   = mActionPaletteControlTr.Find("CenterCube");
        sliderX_Tr      = mActionPaletteControlTr.Find("Slider_X");
        sliderY_Tr      = mActionPaletteControlTr.Find("Slider_Y");
        sliderZ_Tr      = mActionPaletteControlTr.Find("Slider_Z");
        circle_Tr       = mActionPaletteControlTr.Find("Circle");
        innerCircle_Tr  = circle_Tr.Find("InnerCircle");

        currentDegreeBar_Tr = mActionPaletteControlTr.Find("CurrentDegree_Bar");

        draggingRegionForRotation_Tr = mActionPaletteControlTr.Find("DraggingRegionForRotation");
        // Both inner drag regions are children of the outer region, so they share its rotation and
        // are shown or hidden with it.
        draggingRegionForRotation5_Tr = draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 5");
        draggingRegionForRotation45_Tr = draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 22.5");
    }

    /// <summary>
    /// In the Rotation state, Escape closes the palette and marks the key as handled. Keys pressed
    /// while a text box has focus are ignored.
    /// </summary>
    private void HandleNavigationForRotation(KeyCode keyCode)
    {
        if (KeyboardShortCutManager.IsFocusInTextBox())
            return;

        if (keyCode == KeyCode.Escape)
        {
            KeyboardShortCutManager.current.IsKeyHandled = true;
            Destroy();
        }
    }

    /// <summary>
    /// Arrow keys move the target along whichever slider axis lines up best with the camera's up or
    /// right direction. Nudges are ignored while any coordinate field or text box has focus.
    /// </summary>
    private void HandleNavigationForTranslation(KeyCode keyCode)
    {
        if (KeyboardShortCutManager.IsFocusInTextBox())
            return;

        if (coordinationInputX.isSelected || coordinationInputY.isSelected || coordinationInputZ.isSelected)
            return;
        
        var motion      = Vector3.zero;
        var degree      = 4.0f;
        // The camera is taken from the current viewport at the moment of the key press, not from
        // the cached targetCamera.
        var cameraTr    = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera.transform;
        if (keyCode == KeyCode.Escape)
        {
            KeyboardShortCutManager.current.IsKeyHandled = true;
            Destroy();
            return;
        }

        if (keyCode == KeyCode.UpArrow || keyCode == KeyCode.DownArrow)
        {
            var CosUpX = Vector3.Dot(cameraTr.transform.up, sliderX_Tr.up);
            var CosUpY = Vector3.Dot(cameraTr.up, sliderY_Tr.up);
            var CosUpZ = Vector3.Dot(cameraTr.up, sliderZ_Tr.up);
            // Picks the axis with the largest |cos|, with X winning ties over Y and Y over Z.
            // Dividing by |cos| leaves a unit step whose sign points toward screen up. Example: a
            // cos of -0.9 on Y gives motion = -sliderY.up.
            if (Mathf.Abs(CosUpX) >= Mathf.Abs(CosUpY) && Mathf.Abs(CosUpX) >= Mathf.Abs(CosUpZ))
                motion = sliderX_Tr.up*CosUpX/Mathf.Abs(CosUpX);
            else if (Mathf.Abs(CosUpY) >=Mathf.Abs(CosUpX) && Mathf.Abs(CosUpY) >=Mathf.Abs(CosUpZ) )
                motion = sliderY_Tr.up*CosUpY / Mathf.Abs(CosUpY);
            else
                motion = sliderZ_Tr.up*CosUpZ / Mathf.Abs(CosUpZ);

            motion = motion * (keyCode == KeyCode.UpArrow ? 1 : -1);
        }
        else if (keyCode == KeyCode.RightArrow || keyCode == KeyCode.LeftArrow)
        {
            var CosRightX = Vector3.Dot(cameraTr.right, sliderX_Tr.up);
            var CosRightY = Vector3.Dot(cameraTr.right, sliderY_Tr.up);
            var CosRightZ = Vector3.Dot(cameraTr.right, sliderZ_Tr.up);
            if (Mathf.Abs(CosRightX) >= Mathf.Abs(CosRightY) && Mathf.Abs(CosRightX) >= Mathf.Abs(CosRightZ))
                motion = sliderX_Tr.up * CosRightX / Mathf.Abs(CosRightX);
            else if (Mathf.Abs(CosRightY) >= Mathf.Abs(CosRightX) && Mathf.Abs(CosRightY) >= Mathf.Abs(CosRightZ))
                motion = sliderY_Tr.up * CosRightY / Mathf.Abs(CosRightY);
            else
                motion = sliderZ_Tr.up * CosRightZ / Mathf.Abs(CosRightZ);

            motion = motion * (keyCode == KeyCode.RightArrow ? 1 : -1);
        }

        // Alt is checked first and gives a step of 1. Shift gives 20, Ctrl or Command gives 8, and
        // the default is 4. Example: Shift with Up moves 20 units.
        if (KeyboardShortCutManager.IsAlt)
            degree = 1f;
        else if (KeyboardShortCutManager.IsShift)
            degree = 20f;
        else if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
            degree = 8f;
        

        // Keys other than the arrows leave motion at zero, so they are neither applied nor marked
        // as handled.
        if (motion != Vector3.zero)
        {
            targetPosition += motion * degree;

            moveTargetBricks();
            KeyboardShortCutManager.current.IsKeyHandled = true;
        }
    }

    /// <summary>
    /// Components must be found before listeners are wired, because the listeners use those
    /// transforms. The reference transform must be read before updateLayout places the guides.
    /// </summary>
    void Start()
    {
        getChildComponents();
        initEventListener();

        updateChildGameObjectState();
        UpdateAnchors();
        
        // With nothing selected, the error is logged and setup continues with a zero target.
        // Update then closes the palette because the selection is empty.
        if (!GetReferenceTransform(out targetPosition, out targetRotation))
        {
            Debug.LogError("ActionPalette created without anything selected.");
        }

        updateLayout();

        updateCoordinationText();

        current = this;

    }

    /// <summary>
    /// Does nothing once destroyed. A forced mode is applied a single time, and an empty selection
    /// destroys the panel root, which in turn runs OnDestroy.
    /// </summary>
    void Update()
    {
        if (IsDestroyed)
            return;

        if (ForceManualModeOnStart == ActionPaletteStateT.Rotation)
        {
            OnClickRotationMode(force: true);
            ForceManualModeOnStart = ActionPaletteStateT.None;
        }
        else if (ForceManualModeOnStart == ActionPaletteStateT.Translation)
        {
            OnClickSlidingMode(force: true);
            ForceManualModeOnStart = ActionPaletteStateT.None;
        }
        
        if (SelectionManager.Instance.SelectingCount == 0 && SelectionManager.Instance.SelectingListSelectables.Count == 0)
        {
            Destroy(gameObject.transform.parent.gameObject);
            return;
        }

        updateLayout();
    }

    /// <summary>
    /// Setting None unsubscribes the keyboard handlers and, if the state was active, raises
    /// onStateChanged. The control object is destroyed here because it sits at scene root and is
    /// not under the panel.
    /// </summary>
    void OnDestroy()
    {
        State = ActionPaletteStateT.None;
        
        MouseCursorManager.Current.UpdateDesiredCursor(MouseCursorManager.MouseState.Normal);
        
        BelleMex.Instance.onTransformPrimitive -= OnUpdateLDrawPrimitiveTransform;
        SelectionManager.Instance.onChangeHeaderBrick -= UpdateReferenceTransform;

        if (mActionPaletteControlTr != null)
            Destroy(mActionPaletteControlTr.gameObject);

        Preferences.Instance.BelleMexConfig.onChangedSnapIn -= handleChangeSnapInUse;
    }

    /// <summary>
    /// Marks the instance as destroyed before DestroyImmediate removes the panel right away.
    /// current is cleared even when no palette exists.
    /// </summary>
    public static void Destroy()
    {
        if (IsInstantiated)
        {
            current.IsDestroyed = true;
            DestroyImmediate(current.transform.parent.gameObject);
        }
        current = null;
    }
}
