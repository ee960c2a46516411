/*
 * Sizes and places a ground plane under the loaded model and tiles its texture to match. Change
 * events from model loading, part add and remove, preferences, dragging state and the signal bus
 * only set a dirty flag. Update recomputes once per frame from that flag, and waits while a
 * sub-model part is being edited or a rotate or move drag is running. OnNeedUpdate either fits the
 * bounds of the visible parts, widened to a minimum footprint and snapped to the grid, or uses the
 * manual stud sizes. It then writes the position, scale and texture tiling. Start subscribes
 * through the injected services, so Init must have set them first.
 */
using UnityEngine;
using Zenject;
using Script.Preference;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.ActionPalette;
using Script.UI_Script.RotationTool;
using Script.UI_Script.MoveTool;

public class Ground : MonoBehaviour
{
    /// <summary>
    /// Static, so other code can read the snapped top height of the parts. It is written only in
    /// auto-sized mode, and it is forced to 0 when auto ground elevation is turned off.
    /// </summary>
    public static int GroundYForDraggingBrick;

    private MeshRenderer _meshRenderer;
    /// <summary>
    /// Dirty flag. Several events arriving in one frame collapse into a single recompute in Update.
    /// </summary>
    private bool mNeedUpdate;
    private BelleMex _belleMex;
    private GameWorld _gameWorld;
    private ILoadedFileService _loadedFileService;
    private SubModelEditingManager _submodelEditingManager;
    private IBasePlatePreferences _basePlatePreferences;
    private IActionPaletteService _actionPaletteService;
    private SignalBus _signalBus;

    /// <summary>
    /// Uses the fields set by Init, so it is only called from Start.
    /// </summary>
    void initEventHandler()
    {
        _belleMex.onCompleteOpenModel += HandleSetNeedUpdate;
        _gameWorld.onRemovedPart += (step, part) => { mNeedUpdate = true; };
        _gameWorld.onAddedPart += part => { mNeedUpdate = true; };
        Preferences.Instance.Appearance.DuplexGround.ValueChanged += OnDuplexGroundChanged;
        Preferences.Instance.BelleMexConfig.onChangedGroundElevation += HandleSetNeedUpdate;
        SelectionManager.Instance.onPostChangeDraggingState += HandleSetNeedUpdate;
        FlexibleBrickManager.Instance.onDeactivate += HandleSetNeedUpdate;

        _basePlatePreferences.IsAutoSized.ValueChanged += BasePlatePreferences_ValueChanged;
        _basePlatePreferences.ManualStudSizeX.ValueChanged += BasePlatePreferences_ValueChanged;
        _basePlatePreferences.ManualStudSizeZ.ValueChanged += BasePlatePreferences_ValueChanged;
        _basePlatePreferences.IsHidden.ValueChanged += BasePlatePreferences_IsHiddenChanged;

        _signalBus.Subscribe<PrimitivesTransformChangedSignal>(HandleSetNeedUpdate);
    }

    void Awake()
    {
        // Cached in Awake because Start calls the duplex and hidden handlers, and both use the
        // renderer.
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    void Start()
    {
        gameObject.layer = LayerMask.NameToLayer("GameWorld");
        initEventHandler();
        // Applies the current preference values directly, so the renderer matches them before any
        // change event arrives.
        OnDuplexGroundChanged(false, Preferences.Instance.Appearance.DuplexGround.Value);
        BasePlatePreferences_IsHiddenChanged(false, _basePlatePreferences.IsHidden.Value);
    }

    void OnDestroy()
    {
        _belleMex.onCompleteOpenModel -= HandleSetNeedUpdate;
        Preferences.Instance.Appearance.DuplexGround.ValueChanged -= OnDuplexGroundChanged;
        Preferences.Instance.BelleMexConfig.onChangedGroundElevation -= HandleSetNeedUpdate;
        SelectionManager.Instance.onPostChangeDraggingState -= HandleSetNeedUpdate;
        FlexibleBrickManager.Instance.onDeactivate -= HandleSetNeedUpdate;

        _basePlatePreferences.IsAutoSized.ValueChanged -= BasePlatePreferences_ValueChanged;
        _basePlatePreferences.ManualStudSizeX.ValueChanged -= BasePlatePreferences_ValueChanged;
        _basePlatePreferences.ManualStudSizeZ.ValueChanged -= BasePlatePreferences_ValueChanged;
        _basePlatePreferences.IsHidden.ValueChanged -= BasePlatePreferences_IsHiddenChanged;

        // TryUnsubscribe does not throw if the handler is not subscribed.
        _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(HandleSetNeedUpdate);
    }

    private void OnDuplexGroundChanged(bool oldValue, bool newValue)
    {
        // Reading .material gives this renderer its own material instance. The int written is 0
        // when duplex ground is on and 1 otherwise.
        _meshRenderer.material.SetInt("_CULL", newValue ? 0 : 1);
    }

    private void BasePlatePreferences_IsHiddenChanged(bool oldValue, bool newValue)
    {
        _meshRenderer.enabled = !newValue;
    }

    /// <summary>
    /// Generic, so one handler serves the auto-size flag and both manual stud size preferences.
    /// </summary>
    private void BasePlatePreferences_ValueChanged<T>(T oldValue, T newValue)
    {
        mNeedUpdate = true;
    }

    private void HandleSetNeedUpdate()
    {
        mNeedUpdate = true;
    }

    void Update()
    {
        // The flag stays set while editing or dragging, so the recompute runs on the first frame
        // after these stop.
        if (mNeedUpdate && !_submodelEditingManager.IsEditingPart)
        {
            if (_actionPaletteService.IsRotationToolActive && Script.UI_Script.RotationTool.RotationTool.IsOnDragging)
            {
                return;
            }

            if (_actionPaletteService.IsMoveToolActive && MoveTool.IsOnDragging)
            {
                return;
            }

            // Passes true when the raycast camera is above y = 0, which keeps the current ground
            // height. Otherwise the height is taken from GroundYForDraggingBrick.
            OnNeedUpdate(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera.transform.position.y > 0);
            // Also cleared when OnNeedUpdate returns early because no file is loaded.
            mNeedUpdate = false;
        }
    }

    void OnNeedUpdate(bool ignoreGroundElevation = false)
    {
        // The part bounds start at zero. If no part supplies bounds, the footprint falls back to
        // the minimum square around the origin.
        Vector3 minPartsBound = Vector3.zero,
                maxPartsBound = Vector3.zero,
                minGroundBound, maxGroundBound, plateGridMin, plateGridMax, baseplateSize, inGroundElevation,
                textureScale;

        if (_basePlatePreferences.IsAutoSized.Value)
        {
            if (_loadedFileService.LoadedFile == null)
            {
                // With no loaded file, the transform and texture are left unchanged.
                return;
            }
            bool isFirst = true;
            // float.MinValue marks that no height has been taken yet. It stays there if no part
            // supplies bounds, or if only dragged bricks do.
            float maxYOfPart = float.MinValue;
            bool isDraggingBrick = false;
            foreach (LDrawPart subPart in _loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList)
            {
                if (!subPart.IsHided)
                {
                    // A selected brick being dragged still widens the footprint, but it is kept
                    // out of maxYOfPart, so the ground height does not follow the brick.
                    isDraggingBrick = SelectionManager.Instance.IsOnDraggingBrick && subPart.IsSelected;
                    Vector3[] bound = subPart.getBoundsVertices();
                    if (bound != null)
                    {
                        for (int i = 0; i < 8; ++i)
                        {
                            // The very first corner seeds both the min and max bounds. Every later
                            // corner goes through the comparisons below.
                            if (isFirst)
                            {
                                minPartsBound = bound[0];
                                maxPartsBound = bound[0];
                                if (!isDraggingBrick)
                                {
                                    maxYOfPart = bound[0].y;
                                }
                                isFirst = false;
                            }
                            else
                            {
                                if (bound[i].x < minPartsBound.x)
                                {
                                    minPartsBound.x = bound[i].x;
                                }
                                if (bound[i].y < minPartsBound.y)
                                {
                                    minPartsBound.y = bound[i].y;
                                }
                                if (bound[i].z < minPartsBound.z)
                                {
                                    minPartsBound.z = bound[i].z;
                                }
                                if (bound[i].x > maxPartsBound.x)
                                {
                                    maxPartsBound.x = bound[i].x;
                                }
                                if (bound[i].y > maxPartsBound.y)
                                {
                                    maxPartsBound.y = bound[i].y;
                                }
                                if (bound[i].z > maxPartsBound.z)
                                {
                                    maxPartsBound.z = bound[i].z;
                                }
                                if (!isDraggingBrick && bound[i].y > maxYOfPart)
                                {
                                    maxYOfPart = bound[i].y;
                                }
                            }
                        }
                    }
                }
            }
            if (maxYOfPart == float.MinValue)
            {
                //avoid maxYofPart initialize fail in some cases and make plane is too high
                maxYOfPart = 0;
            }
            //if the size is small
            int additionalUnit = Extenstions.UnitValueXZ(GridType.Coarse) * 5;
            // Forces the footprint to reach at least 5 Coarse units on each side of the origin in
            // X and Z. For example, with a unit u, a model spanning x from 0 to 2u gets min x =
            // -5u and max x = 5u.
            if (minPartsBound.x > -additionalUnit)
            {
                minPartsBound.x = -additionalUnit;
            }
            if (minPartsBound.z > -additionalUnit)
            {
                minPartsBound.z = -additionalUnit;
            }
            if (maxPartsBound.x < additionalUnit)
            {
                maxPartsBound.x = additionalUnit;
            }
            if (maxPartsBound.z < additionalUnit)
            {
                maxPartsBound.z = additionalUnit;
            }
            // The top height is rounded to the Fine grid, then ceiled up to the next Medium_Plate
            // level.
            GroundYForDraggingBrick = Extenstions.CeilToGridUnitY(GridType.Medium_Plate, Extenstions.RoundToGridUnitY(GridType.Fine, maxYOfPart));

            if (!Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation)
            {
                GroundYForDraggingBrick = 0;
            }
            // The X/Z extent is floored and ceiled outward to the CoarseX2 grid, so the plane
            // edges line up with whole texture cells.
            minGroundBound = Extenstions.FloorToGridUnit(GridType.CoarseX2, minPartsBound);
            maxGroundBound = Extenstions.CeilToGridUnit(GridType.CoarseX2, maxPartsBound);

            // Y is cleared because the plane's height is set separately below.
            minGroundBound.y = maxGroundBound.y = 0.0f;

            plateGridMin = minGroundBound;
            plateGridMax = maxGroundBound;
            // Dividing by the CoarseX2 unit turns the bounds into cell counts. Their difference
            // later becomes the texture tiling.
            plateGridMin.x /= Extenstions.UnitValueXZ(GridType.CoarseX2);
            plateGridMin.z /= Extenstions.UnitValueXZ(GridType.CoarseX2);
            plateGridMax.x /= Extenstions.UnitValueXZ(GridType.CoarseX2);
            plateGridMax.z /= Extenstions.UnitValueXZ(GridType.CoarseX2);
        }
        else
        {
            // A manual plate is centred on the origin, with half the stud count in Coarse units on
            // each side.
            minGroundBound = new Vector3(-_basePlatePreferences.ManualStudSizeX.Value / 2 * Extenstions.UnitValueXZ(GridType.Coarse), 0,
                                 -_basePlatePreferences.ManualStudSizeZ.Value / 2 * Extenstions.UnitValueXZ(GridType.Coarse));
            maxGroundBound = minGroundBound * -1.0f;
            plateGridMin = minGroundBound;
            plateGridMax = maxGroundBound;
            plateGridMin.x /= Extenstions.UnitValueXZ(GridType.CoarseX2);
            plateGridMin.z /= Extenstions.UnitValueXZ(GridType.CoarseX2);
            plateGridMax.x /= Extenstions.UnitValueXZ(GridType.CoarseX2);
            plateGridMax.z /= Extenstions.UnitValueXZ(GridType.CoarseX2);
        }

        // Despite its name, this holds the centre of the bounds, which becomes the local position.
        baseplateSize = (minGroundBound + maxGroundBound) / 2;
        // X/Z scale is one tenth of the extent, with Y fixed at 1. For example, an extent of 400
        // gives a scale of 40.
        inGroundElevation = (maxGroundBound - minGroundBound) / 10;
        inGroundElevation.y = 1;
        // By default the current height is kept.
        baseplateSize.y = transform.localPosition.y;
        if (!ignoreGroundElevation)
        {
            // Raised 0.1 above the snapped height.
            baseplateSize.y = GroundYForDraggingBrick + 0.1f;
        }

        transform.localPosition = baseplateSize;
        transform.localScale = inGroundElevation;

        // One texture repeat per CoarseX2 cell. For example, bounds from -3 to 3 cells give a
        // tiling of 6.
        textureScale = plateGridMax - plateGridMin;

        //set plate texture
        gameObject.GetComponent<Renderer>().material.SetTextureScale("_Texture1",
                                    new Vector2(textureScale.x, textureScale.z));
    }

    /// <summary>
    /// Zenject method injection. Start depends on these fields being set.
    /// </summary>
    [Inject]
    public void Init(BelleMex belleMex, ILoadedFileService loadedFileService, GameWorld gameWorld,
                     SubModelEditingManager submodelEditingManager, IBasePlatePreferences basePlatePreferences,
                     IActionPaletteService actionPaletteService, SignalBus signalBus)
    {
        _belleMex = belleMex;
        _loadedFileService = loadedFileService;
        _gameWorld = gameWorld;
        _submodelEditingManager = submodelEditingManager;
        _basePlatePreferences = basePlatePreferences;
        _actionPaletteService = actionPaletteService;
        _signalBus = signalBus;
    }
}
