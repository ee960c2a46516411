/*
 * Renders LDraw models and instruction pages off-screen into textures, and exports pages as a PDF
 * or as PNG files. Start publishes the component as the static Current, which the static
 * camera-info helpers use to fit views to steps. The geometry helpers and the model renderer share
 * two objects: the preview world's transform and the render-world camera. Each of them first
 * resets the world to identity, then poses the world so the camera can stay unrotated on the -z
 * axis. Page requests go through two parallel queues that a single coroutine drains, one page and
 * callback at a time. The export coroutines draw each page as a density-by-density grid of tile
 * renders and stitch the tiles into one texture.
 */
using cakeslice;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Zenject;

/// <summary>
/// Needs a scene holding a RenderTextureWorld, an instruction camera and the image effects wired in
/// the inspector, and needs Zenject to inject its services.
/// </summary>
public class Ins_RenderTextureWorldExtension : MonoBehaviour
{
    /// <summary>
    /// Receives the page meta that was rendered and the new texture read back from the render
    /// texture; the callee owns the texture from then on.
    /// </summary>
    public delegate void TextureDelegate(Ins_PageDesign_PageItemMeta pageItemMeta, Texture texture);

    /// <summary>
    /// Kept in lockstep with _waitingQueueCallBack: RenderInsPage enqueues one item on each queue
    /// and the coroutine dequeues one from each, so the meta and callback at the same position
    /// belong together.
    /// </summary>
    private readonly Queue<Ins_PageDesign_PageItemMeta> _waitingQueuePageItemMeta = new Queue<Ins_PageDesign_PageItemMeta>();
    /// <summary>
    /// Holds no meta of its own, so a duplicate meta rejected in RenderInsPage also drops that
    /// caller's callback.
    /// </summary>
    private readonly Queue<TextureDelegate> _waitingQueueCallBack = new Queue<TextureDelegate>();
    /// <summary>
    /// Added both to the instruction camera in SetupCamera and to each page item's position, so the
    /// camera and the page item move by the same amount and stay aligned.
    /// </summary>
    private readonly Vector3 _diffForInstruction = new Vector3(-200, 0, 0);

    [SerializeField] private RenderTextureWorld _renderTextureWorld;
    [SerializeField]
    [Tooltip("UI Prefab for items to be displayed on page view for rendering only")]
    private GameObject _pageItemForRenderPrefab;

    [SerializeField] private ThickEdgeEffect _thickEdgeEffect;
    [SerializeField] private Antialiasing _antialiasingEffect;
    [SerializeField] private Material _materialForSelectingBricks;
    [SerializeField] private Material _materialForPointingBricks;
    [SerializeField] private Camera _cameraForInstruction;

    private ColorLibrary _colorLibrary;
    private Ins_PageDesign_PageItem_Factory _pageItemPrefabFactory;
    private BelleMex _belleMex;
    private Preferences _preferences;

    /// <summary>
    /// Set true for the whole run of either export coroutine and reset to false after the page
    /// loop, including after an abort.
    /// </summary>
    public static bool IsOnRendering { get; set; }
    /// <summary>
    /// Assigned in Start; GetCameraControlInfo checks it for null and falls back to an unfitted
    /// default view.
    /// </summary>
    public static Ins_RenderTextureWorldExtension Current { get; private set; }
    /// <summary>
    /// Reset to 0 at the start of each export and incremented once per finished page; read by
    /// callers to show progress.
    /// </summary>
    public int InstructionRenderingProgress { get; private set; }
    public int InstructionRenderingTotal { get; private set; }

    /// <summary>
    /// Set when RenderInsPage starts the draining coroutine and cleared by that coroutine when it
    /// ends, so only one drain runs at a time.
    /// </summary>
    private bool _isAlreadyStarted;
    /// <summary>
    /// Copies made by Instantiate, so changing their color does not touch the shared material
    /// assets; only their colors are read, for the selection borders.
    /// </summary>
    private Material _materialInstanceForSelectingBricks;
    private Material _materialInstanceForPointingBricks;
    private Script.Services.ILoadedFileService _loadedFileService;

    /// <summary>
    /// Start uses _preferences and _colorLibrary, so this injection must run before Start.
    /// </summary>
    [Inject]
    public void Init(ColorLibrary colorLibrary, BelleMex belleMex, Script.Services.ILoadedFileService loadedFileService,
        Ins_PageDesign_PageItem_Factory pageItemPrefabFactory, Preferences preferences)
    {
        _colorLibrary = colorLibrary;
        _belleMex = belleMex;
        _loadedFileService = loadedFileService;
        _pageItemPrefabFactory = pageItemPrefabFactory;
        _preferences = preferences;
    }

    void Start()
    {
        Current = this;
        // Unsubscribed in OnDestroy, so a destroyed component is not called back after a resize.
        _preferences.onScreenSizeChanged += HandleScreenSizeChanged;
        SetupCamera();
        InstantiateMaterials();
    }

    private void OnDestroy()
    {
        _preferences.onScreenSizeChanged -= HandleScreenSizeChanged;
    }

    private void HandleScreenSizeChanged()
    {
        // ResetAspect returns the camera's aspect to the screen's ratio after the window size
        // changes.
        _cameraForInstruction.ResetAspect();
    }

    private void SetupCamera()
    {
        // Disabled so the camera draws only when the coroutines call Render on it explicitly.
        _cameraForInstruction.enabled = false;
        // Moves the camera by the same offset later added to the page item, so the page sits in
        // the camera's view.
        _cameraForInstruction.transform.position += _diffForInstruction;
    }

    private void InstantiateMaterials()
    {
        _materialInstanceForSelectingBricks = Instantiate(_materialForSelectingBricks);
        _materialInstanceForSelectingBricks.color = Color.cyan;
        _materialInstanceForPointingBricks = Instantiate(_materialForPointingBricks);
        // The pointing color comes from the injected color library, while the selecting color is
        // fixed to cyan.
        _materialInstanceForPointingBricks.color = _colorLibrary.LightCyan;
    }

    /// <summary>
    /// Resolves a step's view in order. First it uses the info the step data reports as used. With
    /// no Current it builds an unfitted default. For index 0, or an index past the list, it builds
    /// a fitted view with no predecessor. Otherwise it recurses on the previous serialized step and
    /// either reuses that view or builds a fitted one from it. The recursion walks back until a
    /// step reports stored info or index 0 is reached.
    /// </summary>
    public static CameraControlInfo GetCameraControlInfo(Ins_SerializedLDrawStep serializedStep, int canvasWidth, int canvasHeight, int componentScale,
        bool adjustCameraToShowAllNewBricks, bool useCrop)
    {
        var stepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedStep);
        if (stepItemData != null)
        {
            var info = stepItemData.GetUsedCameraControlInfo();
            if (info != null)
            {
                return info;
            }
        }

        if (Current == null)
        {
            // No component exists to project bounds, so the view is aimed at the step's parts
            // without any fitting.
            return GenerateCameraControlInfoForStep(serializedStep.LDrawStep);
        }

        CameraControlInfo cameraInfo = null;
        if (serializedStep.Index == 0 || Ins_StepItemDataManager.Instance.SerializedStepList.Count <= serializedStep.Index)
        {
            // A null previous view makes GenerateCameraControlInfoForStep start from fresh default
            // angles.
            cameraInfo = Current.getNewCameraInfoForStep(serializedStep.LDrawStep, null, canvasWidth, canvasHeight, true, componentScale,
                adjustCameraToShowAllNewBricks);
        }
        else
        {
            // Gets the predecessor's view with the same canvas and scale arguments, so the two
            // steps' views are computed on the same terms.
            var prevCameraInfo = GetCameraControlInfo(Ins_StepItemDataManager.Instance.SerializedStepList[serializedStep.Index - 1], canvasWidth, canvasHeight,
                componentScale, adjustCameraToShowAllNewBricks, useCrop);
            // The previous view is kept when the step is not the first one in its parent model and
            // its new parts already fit that view (the adjusted info is null). The first step of a
            // model always gets a view built for its own parts.
            if (serializedStep.LDrawStep.ParentModel.Steps.IndexOf(serializedStep.LDrawStep) != 0 &&
                Current.getAdjustedCameraInfoForStep(serializedStep.LDrawStep, prevCameraInfo, canvasWidth, canvasHeight) == null)
            {
                cameraInfo = prevCameraInfo;
            }
            else
            {
                cameraInfo = Current.getNewCameraInfoForStep(serializedStep.LDrawStep, prevCameraInfo, canvasWidth, canvasHeight, true, componentScale,
                    adjustCameraToShowAllNewBricks);
            }
        }

        // Stores the result as the step's default when the step has data, so later calls return
        // early through the cached path.
        if (stepItemData != null)
        {
            stepItemData.DefaultCameraControlInfo = cameraInfo;
        }

        return cameraInfo;
    }

    /// <summary>
    /// Builds a view aimed at the step's parts that keeps old's angles and other settings, then
    /// widens it when the new parts overflow. The unwidened view is returned when no adjustment is
    /// needed or when adjustment is turned off.
    /// </summary>
    public CameraControlInfo getNewCameraInfoForStep(LDrawStep step, CameraControlInfo old, int maxWidth, int maxHeight, bool fitCameraToStep = true,
        int componentScale = 1, bool adjustCameraToShowAllNewBricks = true)
    {
        // old may be null, in which case default angles are used.
        var cameraInfo = GenerateCameraControlInfoForStep(step, old);
        if (adjustCameraToShowAllNewBricks)
        {
            var newCameraInfo = getAdjustedCameraInfoForStep(step, cameraInfo, maxWidth, maxHeight, fitCameraToStep);
            if (newCameraInfo != null)
            {
                return newCameraInfo;
            }
        }

        return cameraInfo;
    }

    /// <summary>
    /// 시점을 조정해서 해당 스텝에 있는 모든 브릭이 보이도록 수정해 리턴합니다.
    /// 만약 수정필요 없으면 null 리턴합니다.
    /// </summary>
    /// <param name="step"></param>
    public CameraControlInfo getAdjustedCameraInfoForStep(LDrawStep step, CameraControlInfo cameraInfo, int textureWidth, int textureHeight, bool fitCameraToStep = true)
    {
        // A step with no sub-primitives has nothing to fit. A null step also ends up returning
        // null, because the screen rect for a null step is empty and lies inside the bounds.
        if (step != null && step.SubPrimitives.Count == 0)
        {
            return null;
        }
        CameraControlInfo newCameraInfo = null;
        // Comes back as screen pixels shifted so that (0,0) is the screen center, which is why it
        // is compared against symmetric limits below.
        var screenRect = GetScreenRectForNewPartsInStep(step, cameraInfo, textureWidth, textureHeight);
        // Half the width of a view that has the screen's height and the texture's aspect. Example:
        // Screen.height 1000 and texture 800x600 give (int)(1000*800/600) = 1333, halved to 666.
        var halfWidth = (int)(Screen.height * 1f * textureWidth / textureHeight) / 2;
        //화면에 다 안들어 왔으면...
        if (screenRect.max.x > halfWidth || screenRect.max.y > Screen.height / 2 || screenRect.min.x < -halfWidth ||
            screenRect.min.y < -Screen.height / 2)
        {
            // Works on a copy, so the caller's info is not changed. With fitCameraToStep false the
            // copy comes back unscaled but non-null, which still tells callers that the parts
            // overflow.
            newCameraInfo = new CameraControlInfo(cameraInfo);
            if (fitCameraToStep)
            {
                // The largest overflow ratio across both axes. Example: halfWidth 666,
                // Screen.height 1000, max.x 999, max.y 250 give max(999/666, 250/1000*2) =
                // max(1.5, 0.5) = 1.5, so the orthographic scale grows by 1.5 and the parts shrink
                // to fit.
                var factor = Mathf.Max(Mathf.Max(screenRect.max.x, -screenRect.min.x) / halfWidth, Mathf.Max(screenRect.max.y, -screenRect.min.y) / Screen.height * 2);
                newCameraInfo.orthographicScale *= factor;
            }
        }
        return newCameraInfo;
    }

    public Rect GetScreenRectForNewPartsInStep(LDrawStep currentStep, CameraControlInfo cameraInfo, int textureWidth, int textureHeight)
    {
        Rect rect = new Rect();
        if (currentStep == null || currentStep.SubPrimitives.Count == 0)
        {
            // Empty zero rect; callers treat this as fitting entirely on screen.
            return rect;
        }

        //temporal transform to avoid calc error at rotation (is reset in exit)
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        // Poses the world for cameraInfo with componentScale 1, leaving the world transform posed
        // for the projections below.
        SetCameraForStep(currentStep, cameraInfo, 1);
        Bounds bounds = new Bounds();
        // The Bounds starts at the origin, so the first projected point seeds the center instead
        // of being encapsulated; otherwise the screen origin would always lie inside the box.
        var isFirst = true;
        foreach (var prim in currentStep.SubPrimitives)
        {
            if (prim is LDrawPart)
            {
                var vs = (prim as LDrawPart).getBoundsVertices();
                for (var i = 0; i < vs.Length; i++)
                {
                    // Takes the vertex from the preview world's local space into world space with
                    // the current pose, then into pixel coordinates, with depth in z.
                    var v = _renderTextureWorld.Camera.WorldToScreenPoint(Ins_GameWorldForRenderStepPreview.Current.transform.localToWorldMatrix.MultiplyPoint3x4(vs[i]));
                    if (isFirst)
                    {
                        bounds.center = v;
                        isFirst = false;
                    }
                    else
                    {
                        bounds.Encapsulate(v);
                    }
                }
            }
        }

        // The Vector3 bounds convert to Vector2, dropping depth.
        rect = new Rect(bounds.min, bounds.size);
        // Re-centers on the screen middle. Example: on a 1920x1080 screen, a box centered at
        // (1000,600) ends up centered at (40,60).
        rect.center -= new Vector2(Screen.width / 2, Screen.height / 2);
        return rect;
    }


    /// <summary>
    /// part의 스크린상의 사각영역(0.0 ~ 1.0)을 리턴함
    /// </summary>
    /// <param name="part"></param>
    /// <returns></returns>
    public Rect GetScreenRectForPart(LDrawPart part, CameraControlInfo cameraInfo, int componentScale)
    {
        //temporal transform to avoid calc error at rotation (is reset in exit)
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        // A null step is allowed here; SetCameraForStep poses the world only from cameraInfo and
        // componentScale.
        SetCameraForStep(null, cameraInfo, componentScale);
        Bounds bounds = new Bounds();
        var isFirst = true;
        // Unlike the step-based helpers, passes an explicit identity matrix to the part's bounds
        // vertices.
        var vs = part.getBoundsVertices(Matrix4x4.identity);
        for (var i = 0; i < vs.Length; i++)
        {
            // Needs Ins_GameWorldForRenderStepPreview.Current to be non-null, since its transform
            // is read without a check.
            var v = _renderTextureWorld.Camera.WorldToScreenPoint(Ins_GameWorldForRenderStepPreview.Current.transform.localToWorldMatrix.MultiplyPoint3x4(vs[i]));
            if (isFirst)
            {
                bounds.center = v;
                isFirst = false;
            }
            else
            {
                bounds.Encapsulate(v);
            }
        }

        //좀 여백을 줌
        bounds.size += new Vector3(2, 2, 2);
        // Both position and size are divided by the screen height, so x and y share one unit.
        // Example: Screen.height 1000, min (400,300) and padded size (102,52) give Rect(0.4, 0.3,
        // 0.102, 0.052). The size padding above grows the box by one pixel on each side around its
        // center.
        return new Rect((Vector2)bounds.min / Screen.height, (Vector2)bounds.size / Screen.height);
    }

    //스텝에서 다음에 추가될 브릭이 들어 있는 박스영역을 전체 유닛에서 찾아 리턴함
    //다음에 추가될 브릭들이 모이는 박스영역의 스크린상의 중심 xy를 리턴
    public Rect GetScreenRectForStep(LDrawStep currentStep, CameraControlInfo cameraInfo, int componentScale, out Vector3 newTargetPosToSnapToCenter)
    {
        // Left as the current target when currentStep is null, so the caller can use it without
        // checking.
        newTargetPosToSnapToCenter = cameraInfo.targetPos;
        Rect rect = new Rect();
        if (currentStep == null)
        {
            return rect;
        }

        //temporal transform to avoid calc error at rotation (is reset in exit)
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        SetCameraForStep(currentStep, cameraInfo, componentScale);
        Bounds bounds = new Bounds();
        var isFirst = true;
        // Walks the parent model's steps in order and stops after processing currentStep, so the
        // box covers every part built so far. If currentStep is not in the list, every step is
        // included.
        foreach (var step in currentStep.ParentModel.Steps)
        {
            foreach (var prim in step.SubPrimitives)
            {
                if (prim is LDrawPart)
                {
                    var vs = (prim as LDrawPart).getBoundsVertices();
                    for (var i = 0; i < vs.Length; i++)
                    {
                        var v = _renderTextureWorld.Camera.WorldToScreenPoint(Ins_GameWorldForRenderStepPreview.Current.transform.localToWorldMatrix.MultiplyPoint3x4(vs[i]));
                        if (isFirst)
                        {
                            bounds.center = v;
                            isFirst = false;
                        }
                        else
                        {
                            bounds.Encapsulate(v);
                        }
                    }
                }
            }

            if (step == currentStep)
            {
                break;
            }
        }

        // Like the new-parts rect, this is centered on the screen middle. The out value is the
        // box's pixel center taken back through the camera into world space and then into the
        // preview world's local space, which gives the target that would center the box.
        rect = new Rect(bounds.min, bounds.size);
        rect.center -= new Vector2(Screen.width / 2, Screen.height / 2);

        //targetPos를 움직인다.
        newTargetPosToSnapToCenter = Ins_GameWorldForRenderStepPreview.Current.transform.worldToLocalMatrix
            .MultiplyPoint3x4(_renderTextureWorld.Camera.ScreenToWorldPoint(bounds.center));

        return rect;
    }


    /// <summary>
    /// 월드공간 포스로 부터 화면공간 포스로 바꿔줌
    /// </summary>
    /// <param name="cameraInfo"></param>
    /// <param name="worldPos"></param>
    /// <returns></returns>
    public Vector2 GetScreenSpacePosFromWorldPos(CameraControlInfo cameraInfo, Vector3 worldPos)
    {
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        // Places the camera for the view without posing the world; the model rotation is applied
        // to the point below.
        cameraInfo.updateCameraTransform(_renderTextureWorld.Camera.transform, 10000);
        // Not divided by a component scale and not clamped to 1, unlike SetCameraForStep.
        _renderTextureWorld.Camera.orthographicSize = cameraInfo.orthographicScale;
        var q = Quaternion.Euler(cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg);
        // Rotates the point about the target by the model rotation, the same turn the renderer
        // applies to the world. The angles are stored in radians and converted to degrees for
        // Quaternion.Euler.
        worldPos = q * (worldPos - cameraInfo.targetPos) + cameraInfo.targetPos;
        // The implicit Vector2 conversion drops the depth component.
        return _renderTextureWorld.Camera.WorldToScreenPoint(worldPos);
    }

    /// <summary>
    /// 화면공간안에서의 움직인 양을, 월드상에서의 움직인 양으로 바꿔줌.
    /// </summary>
    /// <param name="cameraInfo"></param>
    /// <param name="screenPosFrom"></param>
    /// <param name="screenPosTo"></param>
    /// <returns></returns>
    public Vector3 GetWorldPosDiffFromScreenPos(CameraControlInfo cameraInfo, Vector2 screenPosFrom, Vector2 screenPosTo)
    {
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        cameraInfo.updateCameraTransform(_renderTextureWorld.Camera.transform, 10000);
        _renderTextureWorld.Camera.orthographicSize = cameraInfo.orthographicScale;

        // Turns the camera into the same state as GetScreenSpacePosFromWorldPos, so the two
        // methods invert each other's model rotation.
        var rot = Quaternion.Euler(cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg);
        // The inverse of the model rotation. Because both points pass through it and are
        // subtracted, any shared translation cancels. Example: a drag of 10 world units along
        // camera x under a 90-degree model turn about y becomes a 10-unit move along the model's
        // own axis.
        var m = Matrix4x4.TRS(Vector3.zero, rot, Vector3.one).inverse;
        return m.MultiplyPoint3x4(_renderTextureWorld.Camera.ScreenToWorldPoint(screenPosTo)) -
               m.MultiplyPoint3x4(_renderTextureWorld.Camera.ScreenToWorldPoint(screenPosFrom));
    }

    /// <summary>
    /// step에 해당하는 브릭이 카메라에 다 들어오도록 카메라 조정.
    /// 근데 메소드 이름이 Set. 뭔가 좀 안맞지 않나..
    /// </summary>
    /// <param name="currentStep"></param>
    /// <param name="cameraInfo"></param>
    /// <param name="componentScale"></param>
    public void SetCameraForStep(LDrawStep currentStep, CameraControlInfo cameraInfo, int componentScale)
    {
        //temporal transform to avoid calc error at rotation (is reset in exit)
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        // The camera is placed at the distance passed as the second argument.
        cameraInfo.updateCameraTransform(_renderTextureWorld.Camera.transform, 10000);
        // Cleared right after updating the transform, so later reads of the info do not treat it
        // as needing another update.
        cameraInfo.isChanged = false;
        // componentScale shrinks the view for high-resolution tiles. Example: scale 20 with
        // componentScale 2 gives size 10.
        _renderTextureWorld.Camera.orthographicSize = cameraInfo.orthographicScale / componentScale;

        //하나의 브릭만 있는 스텝이면 문제가 됨. 최소사이즈를 하나 정해 둠.
        if (_renderTextureWorld.Camera.orthographicSize < 1f)
        {
            // Keeps a tiny step, such as a single brick, from being magnified without limit.
            _renderTextureWorld.Camera.orthographicSize = 1f;
        }

        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            // Moves the world so the target point lands on the origin, the pivot of both rotations
            // below.
            Ins_GameWorldForRenderStepPreview.Current.transform.position = (new Vector3(-cameraInfo.targetPos.x, -cameraInfo.targetPos.y, -cameraInfo.targetPos.z));
            Vector3 axis;
            float angle;
            var quaternion = Quaternion.Euler(cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg);
            quaternion.ToAngleAxis(out angle, out axis);
            // The rotation is skipped whenever the axis from ToAngleAxis has an infinite or NaN
            // component.
            if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) && !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, angle);
            // Turns the world by the inverse of the camera's rotation, so the camera can then be
            // set to identity while the view keeps its relative orientation.
            _renderTextureWorld.Camera.transform.rotation.ToAngleAxis(out angle, out axis);
            if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) && !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, -angle);
            _renderTextureWorld.Camera.transform.rotation = Quaternion.identity;
            // Keeps the camera's distance from the origin but puts it on the -z axis facing +z, so
            // all the posing is held by the world transform.
            _renderTextureWorld.Camera.transform.position = new Vector3(0, 0, -_renderTextureWorld.Camera.transform.position.magnitude);
        }
    }

    /// <summary>
    /// 카메라에서 뷰포트로 레이캐스팅함.
    /// </summary>
    /// <param name="cameraInfo"></param>
    /// <param name="mousePos"></param>
    /// <returns></returns>
    public Ray GetRayForCameraInfo(CameraControlInfo cameraInfo, Vector3 mousePos)
    {
        // Returned unchanged, as the default Ray, when no preview world exists.
        Ray r = new Ray();
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            cameraInfo.updateCameraTransform(_renderTextureWorld.Camera.transform, 10000);
            _renderTextureWorld.Camera.orthographicSize = cameraInfo.orthographicScale;

            //world origin vector should mult quaternion of camera.
            //(because camera view is looking at origin...)
            var q = Quaternion.Euler(cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg);

            Vector3 axis;
            float angle;
            q.ToAngleAxis(out angle, out axis);
            if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) && !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                _renderTextureWorld.Camera.transform.RotateAround(cameraInfo.targetPos, axis, -angle);

            // mousePos is in screen pixels.
            return _renderTextureWorld.Camera.ScreenPointToRay(mousePos);
        }
        else
        {
            return r;
        }
    }

    /// <summary>
    /// A new view replaces cameraInfo when none is given, or when currentStep's new parts overflow
    /// the given view. newCameraInfo is non-null only in that case, so callers can store the
    /// replacement. The returned texture is newly allocated at maxWidth x maxHeight and belongs to
    /// the caller.
    /// </summary>
    public Texture2D RenderGameWorldToRenderTexture(LDrawModel model, int maxWidth, int maxHeight, CameraControlInfo cameraInfo, out CameraControlInfo newCameraInfo, bool drawEdge, bool highlightBricksInStep = false, LDrawStep currentStep = null, bool fitCameraToStep = true, bool useCrop = true, int componentScale = 1, bool highlightSelectingBrick = false, bool adjustCameraToShowAllNewBricks = true)
    {
        newCameraInfo = null;
        if (cameraInfo == null || (currentStep != null && adjustCameraToShowAllNewBricks && getAdjustedCameraInfoForStep(currentStep, cameraInfo, maxWidth, maxHeight, fitCameraToStep) != null))
        {
            // With no step there is nothing to fit, so a whole-model default is used instead.
            if (currentStep == null)
                cameraInfo = GenerateCameraControlInfoForModel(model);
            else
                cameraInfo = getNewCameraInfoForStep(currentStep, cameraInfo, maxWidth, maxHeight, fitCameraToStep, componentScale, adjustCameraToShowAllNewBricks);
            newCameraInfo = cameraInfo;
        }

        var resultTexture = new Texture2D(maxWidth, maxHeight, TextureFormat.ARGB32, false);
        if (highlightBricksInStep)
        {
            // The view's target is passed as the render center, so the world is centered on it.
            RenderGameWorldToRenderTextureWithHighlightBricks(model, cameraInfo, resultTexture, drawEdge, cameraInfo.targetPos, currentStep, useCrop, componentScale, highlightSelectingBrick);
        }
        else
        {
            RenderGameWorldToRenderTexture(model, cameraInfo, resultTexture, drawEdge, cameraInfo.targetPos, currentStep, useCrop, componentScale, highlightSelectingBrick);
        }
        return resultTexture;
    }

    /// <summary>
    /// Without old, starts from default angles. With old, copies old and then replaces only the
    /// zoom and the target. Its theta default differs from the one in
    /// GenerateCameraControlInfoForStep.
    /// </summary>
    public static CameraControlInfo GenerateCameraControlInfoForModel(LDrawModel model, CameraControlInfo old = null)
    {
        CameraControlInfo newCameraInfo = null;
        if (old == null)
        {
            newCameraInfo = new CameraControlInfo();
            newCameraInfo.fai = -0.5235988f;
            newCameraInfo.theta = 0.5235988f;
        }
        else
        {
            newCameraInfo = new CameraControlInfo(old);
        }
        // At least 100, otherwise 4.2 times the bounds diagonal. Example: bounds size (30,40,0)
        // has magnitude 50, giving 210.
        newCameraInfo.zoomDistance = Mathf.Max(100, model.Bounds.size.magnitude * 4.2f);
        newCameraInfo.targetPos = model.Bounds.center;
        return newCameraInfo;
    }

    /// <summary>
    /// Marks the parts of currentStep for outline highlighting and the other parts as not
    /// highlighted, renders, then turns the outline effect off. Outline style comes from the loaded
    /// file only when a step is given and instruction data exists; otherwise the outline stays
    /// inactive.
    /// </summary>
    public CameraControlInfo RenderGameWorldToRenderTextureWithHighlightBricks(LDrawModel model, CameraControlInfo cameraInfo, Texture2D resultTexture, bool drawEdge, Vector3 renderTargetPos, LDrawStep currentStep = null, bool userCrop = false, int componentScale = 1, bool highlightSelectingBrick = false)
    {
        //temporal transform to avoid calc error at rotation (is reset in exit)
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        bool isActivatedCurrentStep = false;
        if (currentStep != null)
        {
            var insData = _loadedFileService.LoadedFile.InsData;
            if (insData != null)
            {
                isActivatedCurrentStep = insData.StyleData.IsHighlightNewPart;
                if (OutlineEffect.Instance != null)
                {
                    OutlineEffect.Instance.lineColor0 = insData.StyleData.HighlightNewPartColor;
                    // Example: style thickness 2 at componentScale 2 gives 4, which also turns on
                    // corner outlines.
                    OutlineEffect.Instance.lineThickness = insData.StyleData.HighlightNewPartThickness * componentScale;
                    OutlineEffect.Instance.cornerOutlines =
                        OutlineEffect.Instance.lineThickness >= 3;
                }
            }
        }

        if (OutlineEffect.Instance != null)
        {
            // Set even when no step is given, so a stale active outline from an earlier render is
            // turned off.
            OutlineEffect.Instance.IsActivated = isActivatedCurrentStep;
        }

        var outlineObjectList = new List<GameObject>();
        //아이템 제작모드에서 새로이 추가된 브릭 색 바꾸기 작업
        foreach (var step in model.Steps)
        {
            foreach (var prim in step.SubPrimitives)
            {
                if (prim is LDrawPart)
                {
                    var part = prim as LDrawPart;
                    // Hidden parts keep whatever highlight state they already had.
                    if (part.IsHided == true)
                        continue;

                    if (part.ParentStep == currentStep)
                    {
                        if (isActivatedCurrentStep)
                        {
                            // Every non-hidden part of the model must have an entry in the
                            // drawable-element dictionary; a missing key throws.
                            Ins_GameWorldForRenderStepPreview.Current.LDrawPartToDrawableElementDic[part].SetHighlight(true);
                        }
                    }
                    else
                    {
                        if (isActivatedCurrentStep)
                        {
                            Ins_GameWorldForRenderStepPreview.Current.LDrawPartToDrawableElementDic[part].SetHighlight(false);
                        }
                    }
                }
            }
        }

        // renderTargetPos becomes the center that the world is shifted to.
        var result = RenderGameWorldToRenderTexture(model, cameraInfo, resultTexture, drawEdge, renderTargetPos, currentStep, userCrop, componentScale , highlightSelectingBrick);

        foreach (var outlineObj in outlineObjectList)
        {
            DestroyImmediate(outlineObj);
        }
        outlineObjectList.Clear();

        if (OutlineEffect.Instance != null)
        {
            // Turned off after the render so later renders without highlighting draw no outlines.
            OutlineEffect.Instance.IsActivated = false;
        }

        return result;
    }

    /// <param name="model"></param>
    /// <param name="cameraInfo">대상 모델을 바라볼 카메라정보</param>
    /// <param name="resultTexture"></param>
    /// <param name="drawEdge"></param>
    /// <param name="center"></param>
    /// <param name="currentStep"></param>
    /// <returns>계산된 카메라 정보 리턴</returns>
    public CameraControlInfo RenderGameWorldToRenderTexture(LDrawModel model, CameraControlInfo cameraInfo, Texture2D resultTexture, bool drawEdge, Vector3 center, LDrawStep currentStep = null, bool useCrop = false, int componentScale = 1, bool highlightSelectingBrick = false)
    {
        // Returns without rendering or touching the camera.
        if (model == null)
            return null;

        //temporal transform to avoid calc error at rotation (is reset in exit)
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }

        // Enabled only for this call and disabled again before the lock is left.
        _renderTextureWorld.Camera.enabled = true;

        var borderGeneratorObjectList = new List<GameObject>();
        //블럭선택이 필요하면, 선택한 블럭을 테두리 강조함.
        if (highlightSelectingBrick)
        {
            // Each selected part, and the pointed brick if there is one, gets a temporary border
            // parented to the preview world, so the borders follow the world when it is posed.
            var list = SelectionManager.Instance.SelectingList;
            foreach (var part in list)
            {
                var borderGen = BorderGenerator.Instantiate();
                borderGen.transform.SetParent(Ins_GameWorldForRenderStepPreview.Current.transform);
                borderGeneratorObjectList.Add(borderGen.gameObject);
                borderGen.bounds = part.Model.Bounds;
                borderGen.transform.localRotation = part.Rotation;
                // Set in world space while the world is still at identity, so this equals the
                // part's local position inside the world.
                borderGen.transform.position = part.getCenter();
                borderGen.thickness = 1;
                borderGen.color = _materialInstanceForSelectingBricks.color;
                borderGen.Generate();
            }
            if (SelectionManager.Instance.PointingBrickInfo.PointingBrick != null)
            {
                var part = SelectionManager.Instance.PointingBrickInfo.PointingBrick;
                var borderGen = BorderGenerator.Instantiate();
                borderGen.transform.SetParent(Ins_GameWorldForRenderStepPreview.Current.transform);
                borderGeneratorObjectList.Add(borderGen.gameObject);
                borderGen.bounds = part.Model.Bounds;
                borderGen.transform.localRotation = part.Rotation;
                borderGen.transform.position = part.getCenter();
                borderGen.thickness = 1;
                borderGen.color = _materialInstanceForPointingBricks.color;
                borderGen.Generate();
            }
        }

        // Code that locks the same SyncRoot cannot run alongside the posing and rendering.
        lock (RenderTextureWorld.SyncRoot)
        {
            var size = model.Bounds.size;
            if (cameraInfo == null)
            {
                cameraInfo = new CameraControlInfo();
                cameraInfo.zoomDistance = Mathf.Max(100, size.magnitude * 4.2f);
                cameraInfo.fai = -0.5235988f;
                cameraInfo.theta = 0.7853982f;
            }

            // Always overwrites the zoom and target, even on a caller's info. Because the same
            // instance is returned, the caller's object carries these changes.
            cameraInfo.zoomDistance = Mathf.Max(100, size.magnitude * 4.2f);
            cameraInfo.targetPos = center;

            //카메라 쿼터니온 계산 
            cameraInfo.updateCameraTransform(_renderTextureWorld.Camera.transform, 10000);

            //Camera가 고정적으로 루트에 배치될 수 있도록 
            cameraInfo.isChanged = false;

            if (useCrop)
            {
                //시점조정중엔 사각형으로 나와야함.
                Debug.Log("Who use this param?");
                // Scales the view by the texture-to-screen height ratio. Example: scale 300,
                // texture height 500, screen height 1000 and componentScale 1 give 150.
                _renderTextureWorld.Camera.orthographicSize = cameraInfo.orthographicScale * resultTexture.height / Screen.height / componentScale;
            }
            else if (currentStep == null)
            {
                // Chooses the axis that fills more of the texture and then uses that axis's raw
                // size. Example: newSize (400,200) on an 800x800 texture gives gapX 0.5 and gapY
                // 0.25, so the size becomes 400/componentScale. On a tie, x wins.
                var newSize = Ins_StyleHelper.PreviewTexture.CalculateTextureSize(model.Bounds.size, 1);
                var gapX = newSize.x / resultTexture.width;
                var gapY = newSize.y / resultTexture.height;
                var gap = Mathf.Max(gapX, gapY);
                if (gap == gapX)
                {
                    gap = newSize.x;
                }
                else
                {
                    gap = newSize.y;
                }
                _renderTextureWorld.Camera.orthographicSize = gap / componentScale;
            }
            else
            {
                _renderTextureWorld.Camera.orthographicSize = cameraInfo.orthographicScale / componentScale;
            }

            //하나의 브릭만 있는 스텝이면 문제가 됨. 최소사이즈를 하나 정해 둠.
            if (_renderTextureWorld.Camera.orthographicSize < 1f)
            {
                // Same minimum as in SetCameraForStep, for the same single-brick reason.
                _renderTextureWorld.Camera.orthographicSize = 1f;
            }

            //월드의 포지션과 쿼터니온을 카메라랑 비슷한 각도로 세팅해준다.
            if (Ins_GameWorldForRenderStepPreview.Current != null)
            {
                // Poses the world just as SetCameraForStep does. Here center and
                // cameraInfo.targetPos are equal, because of the assignment above.
                Ins_GameWorldForRenderStepPreview.Current.transform.position = new Vector3(-center.x, -center.y, -center.z);
                Vector3 axis;
                float angle;
                var quaternion = Quaternion.Euler(cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg);
                quaternion.ToAngleAxis(out angle, out axis);
                if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) && !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                    Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, angle);
                _renderTextureWorld.Camera.transform.rotation.ToAngleAxis(out angle, out axis);
                if (!float.IsInfinity(axis.x) && !float.IsInfinity(axis.y) && !float.IsInfinity(axis.z) && !float.IsNaN(axis.x) && !float.IsNaN(axis.y) && !float.IsNaN(axis.z))
                    Ins_GameWorldForRenderStepPreview.Current.transform.RotateAround(Vector3.zero, axis, -angle);
                _renderTextureWorld.Camera.transform.rotation = Quaternion.identity;
                _renderTextureWorld.Camera.transform.position = new Vector3(0, 0, -_renderTextureWorld.Camera.transform.position.magnitude);
            }

            // Antialiasing is turned off only for scale-1 renders and turned back on after the
            // render for the same case; other scales leave it as it was.
            if (componentScale == 1 && _antialiasingEffect != null)
            {
                _antialiasingEffect.enabled = false;
            }

            // The callback does the actual drawing, and componentScale is passed along to
            // DivideAndMergeRender. The first pass clears to the solid color and draws everything.
            _renderTextureWorld.DivideAndMergeRender(_renderTextureWorld.Camera, resultTexture, () =>
            {
                _renderTextureWorld.Camera.clearFlags = CameraClearFlags.SolidColor;
                _renderTextureWorld.Camera.Render();

                //Render highlight bricks if needed
                if (highlightSelectingBrick)
                {
                    //don't render edges again.
                    var edgeEnable = false;
                    if (OutlineEffect.Instance != null)
                    {
                        edgeEnable = OutlineEffect.Instance.IsActivated;
                    }

                    _thickEdgeEffect.enabled = false;
                    if (OutlineEffect.Instance != null)
                    {
                        OutlineEffect.Instance.IsActivated = false;
                    }
                    var cullingMask = _renderTextureWorld.Camera.cullingMask;
                    // The second pass clears only depth and draws only the ActionPalette layer,
                    // with edge and outline effects off. Objects on that layer then appear over
                    // the first image without their edges being drawn again.
                    _renderTextureWorld.Camera.clearFlags = CameraClearFlags.Depth;
                    _renderTextureWorld.Camera.cullingMask = 1 << LayerMask.NameToLayer("ActionPalette");
                    _renderTextureWorld.Camera.Render();
                    _renderTextureWorld.Camera.clearFlags = CameraClearFlags.SolidColor;
                    // The saved mask and effect states are restored, so the next call to the
                    // callback starts from the first pass's settings.
                    _renderTextureWorld.Camera.cullingMask = cullingMask;
                    _thickEdgeEffect.enabled = true;
                    if (OutlineEffect.Instance != null)
                    {
                        OutlineEffect.Instance.IsActivated = edgeEnable;
                    }
                }
            }, componentScale);

            //should restore componentScaled
            if (componentScale == 1)
            {
                _antialiasingEffect.enabled = true;
            }

            foreach (var borderGeneratorObj in borderGeneratorObjectList)
            {
                // Removed right after the render, so the borders never show in another frame or
                // render.
                DestroyImmediate(borderGeneratorObj);
            }
            borderGeneratorObjectList.Clear();

            if (Ins_GameWorldForRenderStepPreview.Current != null)
            {
                // Leaves the world at identity, so the next caller starts from a neutral pose.
                Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
                Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
            }

            _renderTextureWorld.Camera.enabled = false;
        }

        // The same instance that was passed in, now updated, or a fresh one when none was passed.
        return cameraInfo;
    }

    /// <summary>
    /// 해당 스텝의 기본 시점을 바라볼 CameraControlInfo를 생성
    /// </summary>
    /// <param name="step"></param>
    /// <returns></returns>
    public static CameraControlInfo GenerateCameraControlInfoForStep(LDrawStep step, CameraControlInfo old = null, bool lookAtParentModelCenter = false)
    {
        // Without old, default angles are used; with old, the copy keeps old's angles and scale.
        CameraControlInfo newCameraInfo = null;
        if (old == null)
        {
            newCameraInfo = new CameraControlInfo();
            newCameraInfo.fai = -0.5235988f;
            newCameraInfo.theta = 0.7853982f;
        }
        else
        {
            newCameraInfo = new CameraControlInfo(old);
        }

        // With no parent model there are no bounds to read, so only the angles are set.
        if (step.ParentModel == null)
            return newCameraInfo;
        // Zoom follows the whole parent model even when the target is the step's own parts, so the
        // zoom stays the same across steps of one model.
        newCameraInfo.zoomDistance = Mathf.Max(100, step.ParentModel.Bounds.size.magnitude * 4.2f);
        if (lookAtParentModelCenter)
        {
            newCameraInfo.targetPos = step.ParentModel.Bounds.center;
        }
        else
        {
            // Only LDrawPart primitives count toward the target; other sub-primitive types are
            // ignored.
            var parts = new List<LDrawPart>();
            foreach (var prim in step.SubPrimitives)
            {
                if (prim is LDrawPart)
                    parts.Add(prim as LDrawPart);
            }
            newCameraInfo.targetPos = SelectionManager.getBoundsBricks(parts).center;
        }

        return newCameraInfo;
    }

    public void RenderInsPage(Ins_PageDesign_PageItemMeta pageItemMeta, TextureDelegate callback)
    {
        // Skips a meta that is still waiting in the queue. Once the meta has been dequeued, the
        // same meta can be queued again.
        if (_waitingQueuePageItemMeta.Contains(pageItemMeta))
        {
            return;
        }
        _waitingQueuePageItemMeta.Enqueue(pageItemMeta);
        _waitingQueueCallBack.Enqueue(callback);
        // Starts one drain coroutine; later requests join the queue and are served by the
        // coroutine that is already running.
        if (_isAlreadyStarted == false)
        {
            _isAlreadyStarted = true;
            StartCoroutine(RenderInsPage_CO());
        }
    }

    IEnumerator RenderInsPage_CO()
    {
        // The page item is created once per drain and reused for every queued meta, then destroyed
        // at the end.
        var go = _pageItemPrefabFactory.Create(_pageItemForRenderPrefab).gameObject;
        var go1 = GameObject.Find("PanelForOverlay");
        if (go1 != null)
        {
            // If no overlay panel is found, the page item stays unparented.
            go.transform.SetParent(go1.transform);
        }

        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        var pageItem = go.GetComponent<Ins_PageDesign_PageItem>();
        pageItem.transform.position = Vector3.zero;
        // Same offset as the instruction camera, so the page lies in that camera's view.
        pageItem.transform.position += _diffForInstruction;
        pageItem.IsForRendering = true;
        // Waits one frame so the new page item initializes before it is resized.
        yield return null;

        const int expansion = 1;
        var pageSetupData = _loadedFileService.LoadedFile.InsData.PageSetupData;
        var originalSize = pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels) * expansion;
        var margins = pageSetupData.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels) * expansion;

        // Every page in this drain shares one render texture, sized from the page card list's
        // static dimensions.
        var renderTexture = RenderTextureGenerator.generateRenderTexture(Ins_PageDesign_PageCardList.s_TextureWidth, Ins_PageDesign_PageCardList.s_TextureHeight);
        pageItem.AdjustPageSize(originalSize, margins);
        pageItem.SetComponentScale(expansion);
        // Start is called here directly, so the sizing and scale set above are in place when it
        // runs.
        pageItem.Start();

        while (true)
        {
            // Count is checked on each pass, so requests added during the yields below are served
            // in the same run.
            if (_waitingQueuePageItemMeta.Count == 0)
            {
                break;
            }
            pageItem.ItemMeta = _waitingQueuePageItemMeta.Dequeue();
            var callBack = _waitingQueueCallBack.Dequeue();
            pageItem.ForceToDraw();

            // Two frames let the forced redraw of the new meta settle before the camera is sized.
            yield return null;
            yield return null;

            // Example: a page height of 1123 and a camera pixel height of 1080 give an
            // orthographic size of about 1.04.
            _cameraForInstruction.orthographicSize = pageItem.PageHeight * 1f / _cameraForInstruction.pixelHeight;
            yield return null;
            _cameraForInstruction.targetTexture = renderTexture;
            _cameraForInstruction.Render();
            // Detached right after rendering, so the camera is not left drawing into the shared
            // texture.
            _cameraForInstruction.targetTexture = null;

            // A new texture per page, which the callback receives and keeps.
            var resultTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
            // ReadPixels reads from the active render texture, so the previous active one is saved
            // and restored afterwards.
            var currentActive = RenderTexture.active;
            RenderTexture.active = renderTexture;
            resultTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);
            resultTexture.Apply();
            resultTexture.wrapMode = TextureWrapMode.Clamp;
            resultTexture.filterMode = FilterMode.Point;
            RenderTexture.active = currentActive;

            callBack(pageItem.ItemMeta, resultTexture);
        }

        // No yield happens between the empty-queue check and clearing the flag, so a new request
        // either joins this run or starts a new coroutine.
        renderTexture.Release();
        Destroy(go);
        _isAlreadyStarted = false;
    }

    /// <summary>
    /// Density is twice sizeMultiplier; multiplier 1 means each page is drawn as a 2x2 grid of
    /// tiles. Pages go into a PDF written to path, which is skipped if the user aborts. The static
    /// edge thickness is scaled up for the run and divided back afterwards.
    /// </summary>
    public IEnumerator RenderInsPagesAsPdf_CO(string path, int sizeMultiplier, Ins_PageDesign_PageItem pageItem, List<Ins_PageDesign_PageItemMeta> pageMetas)
    {
        IsOnRendering = true;
        pageItem.transform.position = _diffForInstruction;
        var density = sizeMultiplier * 2;
        // Static, so it affects every edge effect until it is divided back after the loop, which
        // still happens after an abort.
        ThickEdgeEffect.lineThickness *= density;
        const string progressBoxKey = "Export the instruction";
        var pageSetupData = _loadedFileService.LoadedFile.InsData.PageSetupData;
        var originalSize = pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
        // The margins are scaled to the full resolution here, while the paper size is scaled after
        // the even-number rounding below.
        var margins = pageSetupData.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels) * density;

        //find even number for A4 size
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            // Adds 1 when the integer part is odd, keeping any fraction. Example: 595.3 becomes
            // 596.3.
            originalSize = new Vector2(originalSize.x + (int)originalSize.x % 2, originalSize.y + (int)originalSize.y % 2);
        }
        var size = originalSize * density;

        // Holds one tile at the unscaled paper size; each of the density-squared renders reuses
        // it.
        var renderTexture = RenderTextureGenerator.generateRenderTexture((int)originalSize.x, (int)originalSize.y);
        pageItem.gameObject.SetActive(true);
        // Waits a frame after activation so the page item is initialized before it is resized.
        yield return null;
        pageItem.AdjustPageSize(size, margins);
        pageItem.SetComponentScale(density);

        if (ProgressBox.current == null)
        {
            // A progress box created earlier is reused as is, without resetting its count.
            ProgressBox.Instance(true, true, 13, progressBoxKey);
            ProgressBox.current.Text = "Export the instruction...";
            ProgressBox.current.setProgressInfo(0, pageMetas.Count);
        }

        bool isAborted = false;
        bool isPaused = false;
        // Shows the confirmation and pauses the loop. Resume clears the pause; Confirm also clears
        // it but first passes a flag to the handler, and only a true value marks the export
        // aborted.
        ProgressBox.VoidDelegate onAbortHandler = () =>
        {
            ProgressBox.current.gameObject.SetActive(false);
            isPaused = true;
            var yesNoWindow = YesNoWindow.Instantiate("Export is still in progress. Do you really want to stop?", "Warning",
                "Confirm", "Resume");
            yesNoWindow.OnCancel += () =>
            {
                ProgressBox.current.gameObject.SetActive(true);
                isPaused = false;
            };
            yesNoWindow.OnSubmit += (isYes) =>
            {
                if (isYes == true)
                {
                    isAborted = true;  // abort only when user pressed "Yes"
                }

                ProgressBox.current.gameObject.SetActive(true);
                isPaused = false;
            };
            isPaused = true;
        };
        ProgressBox.current.onAbort += onAbortHandler;

        var total = pageMetas.Count;
        InstructionRenderingProgress = 0;
        InstructionRenderingTotal = total;
        var filename = "Untitled";
        if (string.IsNullOrEmpty(path) == false)
        {
            // Names the document after the target file without its extension; a null or empty path
            // keeps "Untitled".
            filename = System.IO.Path.GetFileNameWithoutExtension(path);
        }
        var myDoc = new sharpPDF.pdfDocument(filename, string.Empty, false);
        for (var i = 0; i < total; i++)
        {
            while (isPaused)
            {
                // Polls every 0.1 seconds while the confirmation is open; the abort is checked
                // only after the pause ends.
                yield return new WaitForSeconds(0.1f);
            }
            if (isAborted == true) break;
            // Run each page to free the textures left over from the previous page.
            Resources.UnloadUnusedAssets();
            GC.Collect();
            pageItem.ItemMeta = pageMetas[i];
            pageItem.ForceToDraw();

            // Three frames let the forced redraw settle before any tile is rendered.
            yield return null;
            yield return null;
            yield return null;

            var originalCameraPosition = _cameraForInstruction.transform.position;
            // Sized so one tile of the paper size fills the camera's pixel height.
            _cameraForInstruction.orthographicSize = originalSize.y / _cameraForInstruction.pixelHeight;

            //draw texture
            var resultTexture = new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false);
            var currentActive = RenderTexture.active;

            for (var x = 0; x < density; x++)
            {
                for (var y = 0; y < density; y++)
                {
                    // The position is reset first, so every ScreenToWorldPoint works from the
                    // original camera place and the offsets do not add up.
                    _cameraForInstruction.transform.position = originalCameraPosition;

                    // Moves the camera center to the tile center. Example: paper width 600 at
                    // density 2 gives a full width of 1200, so tile x=0 is at -600+300+0 = -300
                    // and x=1 at +300 page pixels, divided by the orthographic size to get screen
                    // pixels.
                    _cameraForInstruction.transform.position = _cameraForInstruction.ScreenToWorldPoint(new Vector3(Screen.width / 2f + (-size.x / 2 + originalSize.x / 2 + originalSize.x * x) / _cameraForInstruction.orthographicSize,
                        Screen.height / 2f + (-size.y / 2 + originalSize.y / 2 + originalSize.y * y) / _cameraForInstruction.orthographicSize, 0));

                    _cameraForInstruction.targetTexture = renderTexture;
                    _cameraForInstruction.Render();

                    RenderTexture.active = renderTexture;
                    // Copies the tile to its grid slot, counted from the texture's bottom-left.
                    // Example: width 600 puts x=0 at 0 and x=1 at 600.
                    resultTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), (int)(originalSize.x * x), (int)(originalSize.y * y), false);

                    _cameraForInstruction.targetTexture = null;
                }
            }
            // Restored so the next page, and later single-page renders, start from the original
            // camera place.
            _cameraForInstruction.transform.position = originalCameraPosition;

            // Uploaded once, after all the tiles have been copied.
            resultTexture.Apply();
            RenderTexture.active = currentActive;
            InstructionRenderingProgress++;
            var encodedJpg = resultTexture.EncodeToJPG();
            // The page size is the unscaled paper size rounded up, so density raises the image's
            // pixel count but not the page's size.
            myDoc.addPage((int)(Mathf.Ceil(originalSize.y)), (int)(Mathf.Ceil(originalSize.x))).addImage(encodedJpg, 0, 0, resultTexture.height, resultTexture.width, (int)(Mathf.Ceil(originalSize.y)), (int)(Mathf.Ceil(originalSize.x)));

            if (ProgressBox.current != null)
            {
                ProgressBox.current.setProgressInfo(InstructionRenderingProgress, InstructionRenderingTotal);
            }
        }

        renderTexture.Release();

        if (isAborted == false)
        {

            // An aborted export never writes the file, even though some pages were already added.
            myDoc.createPDF(path);
        }

        pageItem.gameObject.SetActive(false);
        // Undoes the multiplication from the start, so later renders use the normal thickness.
        ThickEdgeEffect.lineThickness /= density;
        Resources.UnloadUnusedAssets();
        GC.Collect();
        IsOnRendering = false;
        if (ProgressBox.current != null)
        {
            ProgressBox.current.Complete(progressBoxKey);
        }
        if (isAborted == false)
        {
            // On confirmation, opens the folder that holds the PDF if that folder exists.
            var exportingSuccessWindow = Ins_ExportingSuccessWindow.Instantiate();
            exportingSuccessWindow.onSubmit += (isOkay) =>
            {
                if (isOkay && System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
                {
                    System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(path));
                }
            };
            
        }
    }

    /// <summary>
    /// Same tiled pipeline as the PDF export. Each page is written to its own PNG in directory, and
    /// the page item is told to use a transparent background for the whole run.
    /// </summary>
    public IEnumerator RenderInsPagesAsPng_CO(string directory, int sizeMultiplier, bool isTransBg, Ins_PageDesign_PageItem pageItem, List<Ins_PageDesign_PageItemMeta> pageMetas)
    {
        IsOnRendering = true;
        pageItem.transform.position = _diffForInstruction;
        var density = sizeMultiplier * 2;
        ThickEdgeEffect.lineThickness *= density;
        const string progressBoxKey = "Export the instruction";
        var pageSetupData = _loadedFileService.LoadedFile.InsData.PageSetupData;
        var originalSize = pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
        // The margins are scaled for full resolution; the paper size is scaled after the
        // even-number rounding below.
        var margins = pageSetupData.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels) * density;

        //find even number for A4 size
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            // Adds 1 when the integer part is odd, keeping any fraction, as in the PDF export.
            originalSize = new Vector2(originalSize.x + (int)originalSize.x % 2, originalSize.y + (int)originalSize.y % 2);
        }

        var actualSize = originalSize * density;

        var renderTexture = RenderTextureGenerator.generateRenderTexture((int)originalSize.x, (int)originalSize.y);
        pageItem.gameObject.SetActive(true);
        yield return null;
        // Cleared again after the loop, so normal page rendering keeps its background.
        pageItem.IsTransBgForExport = isTransBg;
        pageItem.AdjustPageSize(actualSize, margins);
        pageItem.SetComponentScale(density);

        if (ProgressBox.current == null)
        {
            ProgressBox.Instance(true, true, 13, progressBoxKey);
            ProgressBox.current.Text = "Export the instruction...";
            ProgressBox.current.setProgressInfo(0, pageMetas.Count);
        }

        bool isAborted = false;
        bool isPaused = false;
        ProgressBox.VoidDelegate onAbortHandler = () =>
        {
            ProgressBox.current.gameObject.SetActive(false);
            isPaused = true;
            var yesNoWindow = YesNoWindow.Instantiate("Export is still in progress. Do you really want to stop?", "Warning",
                "Confirm", "Resume");
            yesNoWindow.OnCancel += () =>
            {
                ProgressBox.current.gameObject.SetActive(true);
                isPaused = false;
            };
            yesNoWindow.OnSubmit += (isYes) =>
            {
                if (isYes == true)
                {
                    isAborted = true;  // abort only when user pressed "Yes"
                }

                ProgressBox.current.gameObject.SetActive(true);
                isPaused = false;
            };
            isPaused = true;

        };
        ProgressBox.current.onAbort += onAbortHandler;

        var total = pageMetas.Count;
        InstructionRenderingProgress = 0;
        InstructionRenderingTotal = total;

        for (var i = 0; i < total; i++)
        {
            while (isPaused)
            {
                yield return new WaitForSeconds(0.1f);
            }
            if (isAborted == true) break;
            Resources.UnloadUnusedAssets();
            GC.Collect();
            pageItem.ItemMeta = pageMetas[i];
            pageItem.ForceToDraw();

            yield return null;
            yield return null;
            yield return null;

            var originalCameraPosition = _cameraForInstruction.transform.position;
            _cameraForInstruction.orthographicSize = originalSize.y / _cameraForInstruction.pixelHeight;


            //draw texture
            var resultTexture = new Texture2D((int)actualSize.x, (int)actualSize.y, TextureFormat.ARGB32, false);
            var currentActive = RenderTexture.active;

            for (var x = 0; x < density; x++)
            {
                for (var y = 0; y < density; y++)
                {
                    _cameraForInstruction.transform.position = originalCameraPosition;
                    // Same tile-centering as the PDF export, but using integer halves of the
                    // screen size.
                    _cameraForInstruction.transform.position = _cameraForInstruction.ScreenToWorldPoint(new Vector3(Screen.width / 2 + (-actualSize.x / 2 + originalSize.x / 2 + originalSize.x * x) / _cameraForInstruction.orthographicSize,
                        Screen.height / 2 + (-actualSize.y / 2 + originalSize.y / 2 + originalSize.y * y) / _cameraForInstruction.orthographicSize, 0));
                    _cameraForInstruction.targetTexture = renderTexture;
                    _cameraForInstruction.Render();

                    RenderTexture.active = renderTexture;
                    // Copies each tile to its grid slot from the bottom-left corner of the
                    // full-size texture.
                    resultTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), (int)(originalSize.x * x), (int)(originalSize.y * y), false);
                    _cameraForInstruction.targetTexture = null;
                }
            }
            _cameraForInstruction.transform.position = originalCameraPosition;
            resultTexture.Apply();
            RenderTexture.active = currentActive;

            var pngbits = resultTexture.EncodeToPNG();
            // The number comes from the page's place in the card list plus one. A meta that is not
            // in the list gets 0.
            var pageNumber = Ins_PageDesign_PageCardList.Current.PageItemMetaList.IndexOf(pageMetas[i]) + 1;
            // Example: the third page at multiplier 2 (density 4) is written as "3_2x.png".
            // FileMode.Create overwrites any existing file with that name.
            var stream = new System.IO.FileStream(System.IO.Path.Combine(directory, pageNumber + "_" + density / 2 + "x.png"), System.IO.FileMode.Create);
            stream.Write(pngbits, 0, pngbits.Length);
            stream.Close();

            InstructionRenderingProgress++;

            if (ProgressBox.current != null)
            {
                ProgressBox.current.setProgressInfo(InstructionRenderingProgress, InstructionRenderingTotal);
            }
        }

        renderTexture.Release();
        // The page item is hidden again whether the loop finished or was aborted.
        pageItem.gameObject.SetActive(false);
        pageItem.IsTransBgForExport = false;
        // Undoes the thickness multiplication from the start of the export.
        ThickEdgeEffect.lineThickness /= density;
        Resources.UnloadUnusedAssets();
        GC.Collect();
        IsOnRendering = false;
        if (ProgressBox.current != null)
        {
            ProgressBox.current.Complete(progressBoxKey);
        }
        if (isAborted == false)
        {
            var exportingSuccessWindow = Ins_ExportingSuccessWindow.Instantiate();
            exportingSuccessWindow.onSubmit += (isOkay) =>
            {
                if (isOkay && System.IO.Directory.Exists(directory))
                {
                    // Opens the output folder only after confirmation and only if the folder
                    // exists.
                    System.Diagnostics.Process.Start(directory);
                }
            };
        }
    }
}
