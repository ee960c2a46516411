/*
 * Renders the active model's parts as scene objects and runs the application's startup,
 * file-opening and shutdown sequences. Parts come from primitive-added signals or from a full
 * reload, wait in waitingPartToAddList, and Update drains up to 200 of them per frame through
 * addPart. addPart instantiates the part prefab and records the part-to-element pair in the
 * current part map. Once the queue is empty and no file is being prepared, the load is marked
 * complete and enable states are applied. Awake reads the injected _loadedFileService, so it
 * depends on Init having run first. Quitting is cancelled once so ApplicationExitRoutine can close
 * modified tabs.
 */
using Script.Preference.Framework;
using Script.Physics;
using Script.Services.LEGOSetImport;
using Script.StudioZenject.Signals.Model;
using Script.StudioZenject.Signals;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Unity.Profiling;
using UnityEngine;
using Zenject;
using Script.PriviNex.Analytics;
using Script.Preference;
using Script.Services;
using Script.Supports;
using Script.Supports.StudioPath;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.RecentWidget;
using Script.UI_Script.Viewport;

public class GameWorld : MonoBehaviour
{
	/// <summary>
	/// Set by Init and Awake. TimeFromStart returns 0 while it is still null.
	/// </summary>
	public static GameWorld Current;

	/// <summary>
	/// Destroyed and cleared in Update when the progress box is aborted during a load.
	/// </summary>
	public List<GameObject> abortGameObjectList = new List<GameObject>();
	/// <summary>
	/// Filled by callback_ReceiveFileOpenMessage from the socket's async callback.
	/// openFileFromMessageCoroutine moves its entries into filesToOpen on the main thread.
	/// </summary>
	private List<string> filesFromMessage = new List<string>();
	/// <summary>
	/// Seeded from the "files" launch argument in Awake and extended with socket messages.
	/// openFileCoroutine opens the entries one at a time and removes each entry after starting its
	/// open.
	/// </summary>
	private List<string> filesToOpen = new List<string>();
	/// <summary>
	/// Autosaved .ldr paths the user accepted in StartStudio. openFileCoroutine opens them before
	/// filesToOpen.
	/// </summary>
	private List<string> filesToRecovery = new List<string>();
	/// <summary>
	/// Volatile because the receive callback writes it and coroutineForFileOpen polls it. True
	/// means the listener may start its next BeginAccept. Its initial value of true lets the first
	/// accept start at once.
	/// </summary>
	private volatile bool isFileOpenMessageDone = true;
	private bool m_isFirstUpdate = true;
	/// <summary>
	/// False from the start of a reload in Update until the queue drains. While false, addPart and
	/// RemovePrimitive hold back their notifications for submodel parts.
	/// </summary>
	private bool m_isOpenOrLoadModelIsCompleted = true;
	/// <summary>
	/// Batch buffer reused every frame so Update does not allocate a new list for each slice of the
	/// queue.
	/// </summary>
	private List<LDrawPart> tempList = new List<LDrawPart>();
	/// <summary>
	/// Parts waiting to be instantiated. addPart appends a part here again when its model is not
	/// ready, so one part can pass through several frames before it is drawn.
	/// </summary>
	public List<LDrawPart> waitingPartToAddList = new List<LDrawPart>();

	/// <summary>
	/// Set when the brick count loaded in the last completed load differs from
	/// GetTotalBricksIncludingAssemblies, and reset to null at the start of every reload.
	/// </summary>
	internal Exception LastCompletedModelPartsCountException { get; private set; }

	/// <summary>
	/// Stays null until SetToEnableParts is first called. _OnEditingSubModelChanged treats an empty
	/// set like null, meaning no restriction.
	/// </summary>
	private HashSet<LDrawPart> _enabledPartsSet;
	/// <summary>
	/// Snapshot of m_loadCompletedPartsCount taken when the queue empties, compared against the
	/// model's total when the load completes.
	/// </summary>
	private int _lastCompletedModelLoadedPartsCount;

	[SerializeField]
	private ReferenceImageRoot _referenceImageRoot;

	/// <summary>
	/// Points either at ldrawPartToDrawableElementDicForFile or, while a submodel or assembly is
	/// being edited, at a DrawableElement's subPartToDEMap. Code that reads it sees the map of the
	/// level currently being edited.
	/// </summary>
	public Dictionary<LDrawPart, DrawableElement> LDrawPartToDrawableElementDic
	{
		get
		{
			return ldrawPartToDrawableElementDic;
		}

		set
		{
			ldrawPartToDrawableElementDic = value;
		}
	}

	/// <summary>
	/// mainThread is captured in Awake. Before Awake runs it is null, so this returns false on
	/// every thread.
	/// </summary>
	public static bool IsMainThread
	{
		get
		{
			return mainThread == Thread.CurrentThread;
		}
	}

	public bool IsOnOpenOrLoadingModel
	{
		get
		{
			return !m_isOpenOrLoadModelIsCompleted;
		}
	}

	public delegate void VoidDelegate();

	public bool IsOnExitRoutine { get; set; }

	private static Thread mainThread = null;

	private static readonly ProfilerMarker s_TempListLoopMarker = new ProfilerMarker("GameWorld.Update TempList Loop");
	private static readonly ProfilerMarker s_AddPartMarker = new ProfilerMarker("GameWorld.AddPart");

	/// <summary>
	/// Returns the Time.time value that Update caches each frame, or 0 when no instance has been
	/// registered.
	/// </summary>
	public static float TimeFromStart
	{
		get
		{
			if (Current == null)
				return 0;
			return Current.m_timeFromStart;
		}
	}

	#region Event Handlers

	private void HandlePrimitivesAdded(PrimitivesAddedSignal signal)
	{
		AddPrimitives(signal.Items);
	}
	
	/// <summary>
	/// Each removed item is passed along with the step carried by the signal, because
	/// RemovePrimitive needs the step's parent model.
	/// </summary>
	private void HandlePrimitivesRemoved(PrimitivesRemovedSignal signal)
	{
		foreach (var item in signal.Items)
		{
			RemovePrimitive(signal.Step, item);
		}
	}

	#endregion
	
	/// <summary>
	/// Only LDrawPart items are queued and other primitive kinds are skipped. Nothing is
	/// instantiated here; Update picks the queued parts up on later frames.
	/// </summary>
	private void AddPrimitives(IReadOnlyCollection<LDrawPrimitive> primitiveList)
	{
		foreach (var primitive in primitiveList)
		{
			var part = primitive as LDrawPart;
			if (part == null)
				continue;

			ModelLibrary.Instance.IsModelOptimized(part.PartName);

			waitingPartToAddList.Add(part);
		}
	}

	public GameObject partPrefab;
	private Dictionary<LDrawPart, DrawableElement> ldrawPartToDrawableElementDic; // all rendered parts are stored here
	private Dictionary<LDrawPart, DrawableElement> ldrawPartToDrawableElementDicForFile;
	public delegate void LDrawPartDelegate(LDrawPart part);

	public delegate void LDrawStepLDrawPartDelegate(LDrawStep step, LDrawPart part);

	public LDrawPartDelegate onAddedPart;
	public LDrawStepLDrawPartDelegate onRemovedPart;

	private bool m_isModeChange;
	public bool m_isNeedOpenOrReLoadActiveModel;
	private bool m_isNeedReLoad;
	public bool m_isOnPreparingOpenLDrawFile;
	private int m_loadCompletedPartsCount;
	private Bounds m_modelBounds;
	private float m_timeFromStart;

	private bool isReadyToShowWelcomeScreen;
	private Socket socketForFileOpen;

	/// <summary>
	/// Returns the new GameObject only when the part was instantiated. It returns null when the
	/// part has no parent step, when its model is not ready (the part is queued again), or when the
	/// part belongs to a submodel rendered separately. Update counts progress from that
	/// distinction.
	/// </summary>
	public GameObject addPart(LDrawPart part)
	{
		using var _ = s_AddPartMarker.Auto();
		
		if (part.ParentStep == null)
			return null;
		// A part waits if its own model is not optimized, if its model is loaded without physical
		// info, or if it is a modified flexible or assembly brick whose original file is not
		// optimized. A null Model passes the middle and last tests, because a null result compared
		// with false or true is false.
		if (!ModelLibrary.Instance.IsModelOptimized(part.PartName)
		   ||part.Model?.IsFullyLoadedWithPhysicalInfo == false
		   ||(part.Model?.IsModifiedFlexibleOrAssemblyBrick == true && !ModelLibrary.Instance.IsModelOptimized(part.Model.OriginalFilename)))
		{
			waitingPartToAddList.Add(part);
			return null;
		}

		// Parts of a submodel drawn as a submodel, other than the active model, get no GameObject
		// of their own. Only after a load has completed and while a submodel or assembly is being
		// edited are listeners told, and the parent model is marked as having a modified mesh.
		if (part.ParentStep.ParentModel.IsRenderedAsSubModel && part.ParentStep.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
		{
			if (m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
			{
				onAddedPart?.Invoke(part);
				part.ParentStep.ParentModel.notifyMeshModified();
			}

			return null;
		}

		// Gives a part without a model an empty parsed model, so the Bounds and TotalBricks reads
		// below and in Update have an object to read.
		if (part.Model == null)
		{
			part.Model = new LDrawModel();
			part.Model.IsParsed = true;
		}

		// The prefab is loaded from Resources under the name "Part" on first use and kept in the
		// public field afterwards.
		if (partPrefab == null)
			partPrefab = Resources.Load("Part") as GameObject;

		GameObject partGameObject = Instantiate(partPrefab, transform) as GameObject;
		// Object names combine part name and color code, for example "3001_4", which keeps copies
		// of a part in different colors apart in the hierarchy.
		partGameObject.transform.name = part.PartName + "_" + part.ColorCode.ToString();
		partGameObject.transform.localScale = part.Scale;
		partGameObject.transform.SetLocalPositionAndRotation(part.Position, part.Rotation);

		var drawableElement = partGameObject.GetComponent(typeof(DrawableElement)) as DrawableElement;
		drawableElement.draw(part, colorCode: part.ColorCode);
		
		if (_loadedFileService?.LoadedFile?.ActiveModel != part.ParentStep.ParentModel)
			drawableElement.OnUpdatePartTransform();

		// Dictionary.Add throws on a key that is already present, so each part may be added to the
		// current map only once until the map is cleared.
		ldrawPartToDrawableElementDic.Add(part, drawableElement);

		// During a bulk load onAddedPart stays silent and is only called for parts added after the
		// load has completed.
		if (null != onAddedPart && m_isOpenOrLoadModelIsCompleted)
		{
			onAddedPart(part);
		}

		if (part.IsSelected && null != part.onSelectionStateChanged)
			part.onSelectionStateChanged(part);

		// The model's bounds corners are moved into model space by the part's matrix. For example,
		// a model box from (0,0,0) to (20,24,20) with a translation of (100,0,0) gives a box from
		// (100,0,0) to (120,24,20).
		var bounds = part.Model.Bounds;
		var newBounds = new Bounds(part.TransformMatrix.MultiplyPoint(bounds.min), Vector3.zero);
		newBounds.Encapsulate(part.TransformMatrix.MultiplyPoint(bounds.max));

		// A zero x size marks empty bounds: Awake and OnActiveModelModified reset the size to
		// zero, and the first part then replaces the bounds instead of encapsulating into the
		// origin.
		if (m_modelBounds.size.x == 0)
			m_modelBounds = newBounds;
		else
			m_modelBounds.Encapsulate(newBounds);

		return partGameObject;
	}

	/// <summary>
	/// Every subscription made here is paired with an unsubscription in OnDestroy. Start calls this
	/// before applying the stored preferences.
	/// </summary>
	private void initEventHandler()
	{
		_preferences.Appearance.BackGroundColor.ValueChanged += OnViewportBackgroundColorChanged;
		_preferences.Appearance.OutlineEdge.ValueChanged += OnOutlineEdgeChanged;
		_preferences.Appearance.RenderingQuality.ValueChanged += OnRenderingQualityChanged;
		_preferences.LayoutInfo.onBuildingPalettePanelStyleChanged += OnHandleBuildingPaletteStyleChanged;
		
		_loadedFileService.FileChanged += OnActiveModelModified;
		_loadedFileService.ActiveModelChanged += OnActiveModelModified;
		_belleMex.onPrepareOpenLDrawFile += HandleOnPrepareOpenLDrawFile;
		_belleMex.onCloseAll += HandleOnCloseAll;
		_belleMex.onProgressChanged += OnSutdioProgressChanged;
		SubModelEditingManager.Instance.onEditingSubModelChanged += OnEditingSubModelChanged;
		
		// The recent widget is created only when the preference does not hide it and no instance
		// exists yet.
		if (_recentWidgetPreferences.IsHidden.Value == false && RecentWidget.Current == null)
			_recentWidgetFactory.Create();
		
		_preferences.Appearance.UseMaxFrameRate60.ValueChanged += HandleMaxFrameRateChanged;

		_signalBus.Subscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
		_signalBus.Subscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);
	}
	
	/// <summary>
	/// Points the current map back at the file-level map. The preparing flag stops Update from
	/// declaring the load complete until the file has been parsed and its parts have been queued
	/// and drained.
	/// </summary>
	private void HandleOnPrepareOpenLDrawFile()
	{
		ldrawPartToDrawableElementDicForFile.Clear();
		ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

		m_isOnPreparingOpenLDrawFile = true;
		ProgressBox.Instance(!m_isNeedReLoad, true, 13);
		ProgressBox.current.Text = "Parsing a file...";
	}

	/// <summary>
	/// Unity's Destroy takes effect at the end of the frame, so childCount does not change inside
	/// the loop and indexing by i reaches every child.
	/// </summary>
	private void HandleOnCloseAll()
	{
		if (transform.childCount != 0)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				Destroy(transform.GetChild(i).gameObject);
			}

			Current.LDrawPartToDrawableElementDic.Clear();
		}
		
		// Clears the reference images, the file map and the progress state, so the next open
		// starts with nothing on screen and no pending preparation.
		_referenceImageRoot.ClearAllReferenceImages();
		ldrawPartToDrawableElementDicForFile.Clear();
		ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
		m_loadCompletedPartsCount = 0;
		m_isOnPreparingOpenLDrawFile = false;
	}

	/// <summary>
	/// Clears both palettes' search keywords, then shows the vertical or the horizontal palette
	/// object according to the layout preference; the other one is hidden.
	/// </summary>
	private void OnHandleBuildingPaletteStyleChanged()
	{
		if (BuildingPalettePanel_Insert.Current != null)
			BuildingPalettePanel_Insert.Current.SearchKeyword = "";

		if (BuildingPalettePanel_Replace.Current != null)
			BuildingPalettePanel_Replace.Current.SearchKeyword = "";

		if (_preferences.LayoutInfo.IsUseVerticalBuildingPalette)
		{
			BuildingPalette_h.SetActive(false);
			BuildingPalette_v.SetActive(true);
		}
		else
		{
			BuildingPalette_v.SetActive(false);
			BuildingPalette_h.SetActive(true);
		}
	}

	/// <summary>
	/// Removes the handlers that initEventHandler registered, closes the file-open listener if it
	/// is still open, and writes the palette folder to local storage.
	/// </summary>
	private void OnDestroy()
	{
        _preferences.Appearance.BackGroundColor.ValueChanged -= OnViewportBackgroundColorChanged;
        _preferences.Appearance.OutlineEdge.ValueChanged -= OnOutlineEdgeChanged;
        _preferences.Appearance.RenderingQuality.ValueChanged -= OnRenderingQualityChanged;
        _preferences.LayoutInfo.onBuildingPalettePanelStyleChanged -= OnHandleBuildingPaletteStyleChanged;
        _loadedFileService.FileChanged -= OnActiveModelModified;
        _loadedFileService.ActiveModelChanged -= OnActiveModelModified;
        
		_belleMex.onProgressChanged -= OnSutdioProgressChanged;
        SubModelEditingManager.Instance.onEditingSubModelChanged -= OnEditingSubModelChanged;
        _belleMex.onPrepareOpenLDrawFile -= HandleOnPrepareOpenLDrawFile;
        _belleMex.onCloseAll -= HandleOnCloseAll;
        _belleMex.onProgressChanged -= OnSutdioProgressChanged;
        SubModelEditingManager.Instance.onEditingSubModelChanged -= OnEditingSubModelChanged;
        
        _preferences.Appearance.UseMaxFrameRate60.ValueChanged -= HandleMaxFrameRateChanged;

        // Zenject's TryUnsubscribe does not throw when the handler was never subscribed.
        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandlePrimitivesAdded);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandlePrimitivesRemoved);

		if (socketForFileOpen != null)
		{
			socketForFileOpen.Close();
			socketForFileOpen = null;
		}
		
		_paletteDatabase.writeFolderToLocal();
	}

	/// <summary>
	/// Forwards progress to the open progress box and does nothing when no box is shown.
	/// </summary>
	private void OnSutdioProgressChanged(string text, long currentCount, long totalCount)
	{
		if (ProgressBox.current != null)
		{
			ProgressBox.current.CurrentCount = currentCount;
			ProgressBox.current.TotalCount = totalCount;
			ProgressBox.current.Text = text;
		}
	}

	/// <summary>
	/// Empties the part map, the queue and the bounds, and sets the flag that makes the next Update
	/// destroy the scene parts and queue the active model again.
	/// </summary>
	private void OnActiveModelModified()
	{
		ldrawPartToDrawableElementDicForFile.Clear();
		LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
		m_isNeedOpenOrReLoadActiveModel = true;
		waitingPartToAddList.Clear();
		m_modelBounds.size = Vector3.zero;
	}

	/// <summary>
	/// Applies the quality level, switches the library mode, empties the model cache and
	/// invalidates the sub-part models of every opened file. m_isNeedReLoad then makes Update
	/// rebuild the scene. Start calls this with the stored value passed as both arguments to apply
	/// it at launch.
	/// </summary>
	private void OnRenderingQualityChanged(int prevValue, int newValue)
	{
		QualitySettings.SetQualityLevel(newValue);
		LDrawPathLibrary.Instance.LibraryMode = newValue;
		ModelLibrary.Instance.clearModelLibrary();
		m_isNeedReLoad = true;

		foreach (LDrawFile ldrawFile in _tabbarManager.OpenedLDrawFileList)
		{
			foreach (LDrawModel subModel in ldrawFile.SubModels)
			{
				subModel.InvalidateSubPartsModel();
			}
		}
	}

	/// <summary>
	/// Switches between two edge presets. With outlines off the edges are fainter and the
	/// transparent edge material uses alpha-blend keywords. The integer blend factors are
	/// UnityEngine.Rendering.BlendMode values, 5 SrcAlpha and 10 OneMinusSrcAlpha, with depth
	/// writes off. With outlines on it uses the premultiplied keyword instead. Both element classes
	/// receive identical settings.
	/// </summary>
	private void OnOutlineEdgeChanged(bool prevValue, bool newValue)
	{
		if (newValue == false)
		{
			_colorLibrary.DefaultEdgeColor = new Color(0.0f, 0.0f, 0.0f, 0.05f);
			_colorLibrary.DefaultEdgeColorForBlack = new Color(1.0f, 1.0f, 1.0f, 0.03f);
			_colorLibrary.DefaultTransparentEdgeColor = new Color(0.0f, 0.0f, 0.0f, 0.01f);

			DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 2.0f);
			DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
			DrawableElement.TransparentEdgeMaterial.SetInt("_SrcBlend", 5);
			DrawableElement.TransparentEdgeMaterial.SetInt("_DstBlend", 10);
			DrawableElement.TransparentEdgeMaterial.SetInt("_ZWrite", 0);
			DrawableElement.TransparentEdgeMaterial.color = _colorLibrary.DefaultTransparentEdgeColor;
			DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHABLEND_ON");

			Ins_DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 2.0f);
			Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
			Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_SrcBlend", 5);
			Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_DstBlend", 10);
			Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_ZWrite", 0);
			Ins_DrawableElement.TransparentEdgeMaterial.color = _colorLibrary.DefaultTransparentEdgeColor;
			Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHABLEND_ON");
		}
		else
		{
			_colorLibrary.DefaultEdgeColor = new Color(0.1f, 0.1f, 0.1f, 0.35f);
			_colorLibrary.DefaultEdgeColorForBlack = new Color(0.2f, 0.2f, 0.2f, 0.35f);
			_colorLibrary.DefaultTransparentEdgeColor = new Color(0.0f, 0.0f, 0.0f, 0.05f);

			DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 3.0f);
			DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHABLEND_ON");
			DrawableElement.TransparentEdgeMaterial.color = _colorLibrary.DefaultTransparentEdgeColor;
			DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");

			Ins_DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 3.0f);
			Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHABLEND_ON");
			Ins_DrawableElement.TransparentEdgeMaterial.color = _colorLibrary.DefaultTransparentEdgeColor;
			Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
		}

		// The tint colors are applied after either branch, so both element classes take whichever
		// default edge colors the branch chose.
		DrawableElement.EdgeMaterial.SetColor("_TintColor", _colorLibrary.DefaultEdgeColor);
		DrawableElement.EdgeMaterialForBlack.SetColor("_TintColor", _colorLibrary.DefaultEdgeColorForBlack);

		Ins_DrawableElement.EdgeMaterial.SetColor("_TintColor", _colorLibrary.DefaultEdgeColor);
		Ins_DrawableElement.EdgeMaterialForBlack.SetColor("_TintColor", _colorLibrary.DefaultEdgeColorForBlack);
	}

	/// <summary>
	/// Each viewport in the manager's list reapplies its background color.
	/// </summary>
	private void OnViewportBackgroundColorChanged(Color prevColor, Color newColor)
	{
		foreach (var viewport in ViewportsManager.Instance.ViewportList)
			viewport.reConfigureBackgroundColor();
	}

    /// <summary>
    /// Each step of the startup sequence sets a negative stage number in code. If a step throws,
    /// that number goes into the error dialog to show how far initialization got; 0 means the
    /// sequence finished.
    /// </summary>
    private void Start()
	{
		_studioAnalyticsService.LogAction(System.Reflection.MethodBase.GetCurrentMethod().Name);
		Debug.Log("Initializing... ");

		int code = -1;
		
		try
		{
		    Ins_DrawableElement.IsForInsMode = false;
		    code = -2;
		    code = -3;

		    // The discard assignments read properties only for what their getters do, and their
		    // order fixes when each getter first runs.
		    _ = _preferences.RecentlyOpenedModels;
		    code = -4;
		    GlobalConnectivityManager.Instance.initEventListenerForGameWorld();
		    _ = Ins_StepItemDataManager.Instance;
		    
		    initEventHandler();

		    OnHandleBuildingPaletteStyleChanged();
		    // Both handlers run directly with the stored value as both arguments, because no
		    // change event has been raised yet at launch.
		    OnRenderingQualityChanged(_preferences.Appearance.RenderingQuality.Value, _preferences.Appearance.RenderingQuality.Value);

		    code = -5;
		    // Awake sets m_isModeChange when a file was already loaded, and a reload then rebuilds
		    // that file's parts in the new scene.
		    if (m_isModeChange == true)
		        m_isNeedReLoad = true;
		    else
		        m_isNeedReLoad = false;

		    OnOutlineEdgeChanged(_preferences.Appearance.OutlineEdge.Value, _preferences.Appearance.OutlineEdge.Value);
		    code = -6;
		    _ = _paletteDatabase.ActiveBuildingPalette;
		    code = -7;
		    SecurityPlayerPrefs.init();
		    code = -8;
		    _ = PriviNexManager.Instance;
		    code = -9;
		    _ = PartIdInfoManager.Instance;
		    code = -10;
		    _ = CoupledBrickManager.Instacne;
		    code = -11;
		    _ = BLCurrencyInfoManager.Instacne;

		    code = -12;
		    _ = RenderManager.Instance;
		    code = -13;
		    _ = LDrawPathLibrary.Instance;
		    code = -14;

		    // On the first run the quality level is picked from hardware detection and stored. The
		    // preference handlers registered by initEventHandler above are already in place at
		    // this point.
		    if (_preferences.BelleMexConfig.IsTheFirstRun)
		    {
		        // Use hardware performance score

		        _preferences.BelleMexConfig.IsTheFirstRun = false;
		        _preferences.Appearance.RenderingQuality.Value = AutoDetectGraphicPerformance.getAutoChooseQualityLevel();
		    }

		    code = -19;
		    // The loopback file-open listener is started only on macOS player and editor.
		    if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		    {
		        StartCoroutine(coRoutineForFileOpen());
		    }

		    // Awake sets isReadyToShowWelcomeScreen only on the full startup path, so a mode
		    // change skips the recovery, license and home screen sequence.
		    if (isReadyToShowWelcomeScreen)
		        StartStudio();

		    code = 0;
		}
		catch (Exception ex)
		{
		    Debug.Log(ex.StackTrace);
		    Debug.LogException(ex);
		    string str = $"Failed to initialize Studio({code}). \nYou can close the app or start the troubleshooting process.";

		    Debug.LogError(str);
		    // Choosing Troubleshoot opens the troubleshooting window. Submitting there backs up
		    // the cache and relaunches through the patcher, while declining or cancelling anywhere
		    // quits via ExitWONPS.
		    YesNoWindow.Instantiate(str, "Failed to initialize Studio", "Troubleshoot", "Cancel").OnSubmit += (bool isYes) =>
		    {
		        if (isYes)
		        {
		            FailedToInitializeTroubleShootWindow troubleShootWindow = FailedToInitializeTroubleShootWindow.Instantiate();
		            troubleShootWindow.onMoreInfo += () =>
		            {
		                Application.OpenURL("https://help.brickapp.example/studio/fail_initialize.page");
		            };

		            troubleShootWindow.onSubmit += (bool b) =>
		            {
		                if (b == true)
		                    BackupAndCleanAppCachedDirectory();
		                else
		                    ExitWONPS();
		            };

		            troubleShootWindow.onCancel += () =>
		            {
		                ExitWONPS();
		            };
		        }
		        else
		        {
		            ExitWONPS();
		        }
		    };
		}
	}

    /// <summary>
    /// The backup folder name is built from year, month, day, hour, minute and second joined by
    /// underscores, without zero padding. Every subfolder of the cached data directory is moved
    /// into it before the patcher is launched and the app quits.
    /// </summary>
    private void BackupAndCleanAppCachedDirectory()
    {
        string backupDirectory = $"{_studioPathInfoManager.CachedAppDataBackupDirectory}{DateTime.Today.Year}_{DateTime.Today.Month}_{DateTime.Today.Day}_{DateTime.Now.Hour}_{DateTime.Now.Minute}_{DateTime.Now.Second}{Path.DirectorySeparatorChar}";
		if (Directory.Exists(backupDirectory) == false)
			Directory.CreateDirectory(backupDirectory);

        Studio.Supports.Utils.FileIOUtility.MoveSubFolders(_cachedApplicationDataDirectory, backupDirectory);

        launchPatcherAndExit();
    }

    /// <summary>
    /// Accepts one connection and starts a single receive into a new zero-filled buffer of 1024
    /// bytes. Only that first receive is parsed for the connection.
    /// </summary>
    private void callback_AcceptFileOpenMessage(IAsyncResult ar)
	{
		Socket listener = (Socket)ar.AsyncState;
		Socket handler = listener.EndAccept(ar);
		AsyncObject obj = new AsyncObject(1024);
		obj.WorkingSocket = handler;
		handler.BeginReceive(obj.Buffer, 0, obj.Buffer.Length, 0,
			new AsyncCallback(callback_ReceiveFileOpenMessage), obj);
	}

	/// <summary>
	/// The message ends at the first zero byte or at the buffer's end and is decoded as UTF-8. A
	/// quoted string is returned only when its closing quote is directly followed by a comma. For
	/// ["/a/b.io","2"] the result is just "/a/b.io", because the quote after 2 is followed by a
	/// bracket.
	/// </summary>
	private List<string> splitFileOpenMessage(byte[] buffer)
	{
		List<string> retVal = new List<string>();

		int length = 0;
		for (length = 0; length < buffer.Length; ++length)
		{
			if (buffer[length] == 0)
				break;
		}
		var msg = Encoding.UTF8.GetString(buffer, 0, length);

		//-----------------------------
		// ["Path","2"]
		//-----------------------------
		var readIndex = 0;
		bool isInLabelTextArray = false;
		for (int i = 0; i < msg.Length; i++)
		{
			if (isInLabelTextArray)
			{
				// A quote not followed by a comma is treated as part of the text, so the scan
				// stays inside the string and keeps readIndex at the opening quote.
				if (msg[i] == '\"')
				{
					if (msg.Length > i + 1)
					{
						if (msg[i + 1] == ',')
						{
							var retStr = msg.Substring(readIndex + 1, i - readIndex - 1);
							retVal.Add(retStr);
							isInLabelTextArray = false;
						}
					}
				}
			}
			else
			{
				if (msg[i] == '\"')
				{
					readIndex = i;
					isInLabelTextArray = true;
				}
			}
		}
		return retVal;
	}

	/// <summary>
	/// The done flag is set whether or not any bytes arrived, so coroutineForFileOpen always starts
	/// the next accept.
	/// </summary>
	private void callback_ReceiveFileOpenMessage(IAsyncResult ar)
	{
		AsyncObject obj = (AsyncObject)ar.AsyncState;
		if (obj.WorkingSocket.EndReceive(ar) > 0)
		{
			var list = splitFileOpenMessage(obj.Buffer);
			foreach (var inputFilePath in list)
			{
				filesFromMessage.Add(inputFilePath);
			}
		}
		isFileOpenMessageDone = true;
	}

	public class AsyncObject
	{
		public byte[] Buffer;
		public Socket WorkingSocket;

		public AsyncObject(int bufferSize)
		{
			Buffer = new byte[bufferSize];
		}
	}

	/// <summary>
	/// Binds a TCP listener to loopback on a port the OS picks, and writes that port as one UTF-8
	/// line to launcherPort.txt, overwriting any earlier file, so another process can find the
	/// port. It then loops for as long as the coroutine runs, starting a new accept only after the
	/// previous message has been handled and polling every 0.1 seconds in between.
	/// </summary>
	private IEnumerator coRoutineForFileOpen()
	{
		IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Loopback, 0); // 0: OS automatic assignment
		
		socketForFileOpen = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		socketForFileOpen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000);
		socketForFileOpen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 3000);
	    
		try
		{
			socketForFileOpen.Bind(localEndPoint);
			socketForFileOpen.Listen(100);
			
			var assignedPort = ((IPEndPoint)socketForFileOpen.LocalEndPoint).Port;
			string tempFolderPath = "/var/tmp/bellemex/";
			string fileName = tempFolderPath + "launcherPort.txt";
			
			// Create the directory if it doesn't exist
			if (!System.IO.Directory.Exists(tempFolderPath)) {
				System.IO.Directory.CreateDirectory(tempFolderPath);
			}

			// Create a StreamWriter object to write to the file
			var streamWriter = new System.IO.StreamWriter(
				fileName,
				false,                  // append mode (false = overwrite)
				System.Text.Encoding.UTF8,
				1024);

			// Write the assigned port number to the file
			streamWriter.WriteLine(assignedPort);

			// Close the stream writer
			streamWriter.Close();
		}
		catch (Exception ex)
		{
			// Closes and nulls the socket on failure so OnDestroy and the exit routine skip it.
			socketForFileOpen.Close();
			socketForFileOpen = null;

			Debug.LogException(ex);
			throw ex;
		}

		while (true)
		{
			
			if (isFileOpenMessageDone == false)
			{
				yield return new WaitForSeconds(0.1f);
				continue;
			}

			// Cleared before BeginAccept, so the next iteration waits until the receive callback
			// sets it again.
			isFileOpenMessageDone = false;
			
			socketForFileOpen.BeginAccept(
				new AsyncCallback(callback_AcceptFileOpenMessage),
				socketForFileOpen);
	        
			Debug.Log("Ready to get file open requests ...");
		}
	}

	/// <summary>
	/// Replaces the set of parts allowed to stay enabled and reapplies enable states straight away.
	/// </summary>
	public void SetToEnableParts(ICollection<LDrawPart> parts)
	{
		if (_enabledPartsSet != null)
			_enabledPartsSet.Clear();
		else
			_enabledPartsSet = new HashSet<LDrawPart>();

		foreach (var part in parts)
		{
			_enabledPartsSet.Add(part);
		}

		_OnEditingSubModelChanged();
	}

	/// <summary>
	/// Returns early when there is nothing to clear, which avoids a full enable-state pass over
	/// every element.
	/// </summary>
	public void ClearEnableParts()
	{
		if (_enabledPartsSet == null || _enabledPartsSet.Count == 0)
			return;

		_enabledPartsSet.Clear();
		_OnEditingSubModelChanged();
	}

	/// <summary>
	/// Called when the edited submodel changes and after a load completes. It drops any part
	/// restriction and then reapplies the states, so the pass may run twice when ClearEnableParts
	/// had something to clear.
	/// </summary>
	private void OnEditingSubModelChanged()
	{
		ClearEnableParts();
		_OnEditingSubModelChanged();
	}

	/// <summary>
	/// Picks the current part map and the enable state of every top-level element for three cases:
	/// nothing edited, an assembly edited at the top level, or a submodel chain being edited with
	/// or without an assembly inside it. It finishes by updating collision states globally.
	/// </summary>
	private void _OnEditingSubModelChanged()
	{
		var editingPartHList = SubModelEditingManager.Instance.EditingPartHList;
		HashSet<LDrawPart> enablePartList = _enabledPartsSet;

		// An empty set is passed on as null, which means no restriction.
		if (enablePartList != null && enablePartList.Count == 0)
			enablePartList = null;

		if (SubModelEditingManager.Instance.EditingPart == null)
		{
			LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

			if (_assemblyManager.EditingPart != null)
			{
				foreach (KeyValuePair<LDrawPart, DrawableElement> kv in ldrawPartToDrawableElementDicForFile)
				{
					DrawableElement de = kv.Value;
					if (de == null)
						continue;

					if (kv.Key == _assemblyManager.EditingPart)
					{
						de.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable);
						LDrawPartToDrawableElementDic = de.subPartToDEMap;
					}
					else
					{
						de.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable);
					}
				}
			}
			else
			{
				foreach (DrawableElement de in ldrawPartToDrawableElementDicForFile.Values)
				{
					de.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable, editingPartTree: null, enabledPartSet: enablePartList);
				}
			}
		}
		else if(editingPartHList != null)
		{
			// Walks the editing chain from the outermost part downwards, descending into each
			// found part's subPartToDEMap. For a chain [A, B] the map ends at B's sub-map inside
			// A's. If one level's part is missing, the map stays at the previous level for that
			// step.
			Dictionary<LDrawPart, DrawableElement> de2partMap = ldrawPartToDrawableElementDicForFile;
			for (int i = 0; i < editingPartHList.Count; i++)
			{
				foreach (LDrawPart part in de2partMap.Keys)
				{
					if (part == editingPartHList[i])
					{
						de2partMap = de2partMap[part].subPartToDEMap;
						break;
					}
				}
				LDrawPartToDrawableElementDic = de2partMap;
			}

			// Without an assembly, only the top-level element of the chain's root part is enabled,
			// and it receives the chain and the optional set. Every other top-level element is
			// disabled.
			if (_assemblyManager.EditingPart == null)
			{
				foreach (KeyValuePair<LDrawPart, DrawableElement> kv in ldrawPartToDrawableElementDicForFile)
				{
					DrawableElement de = kv.Value;
					if (de == null)
						continue;

					if (kv.Key == editingPartHList[0])
						de.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable, editingPartTree: editingPartHList, enabledPartSet: enablePartList);
					else
						de.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable);
				}
			}
			else
			{
				// With an assembly inside the submodel, all top-level elements are disabled first.
				// Then, inside the chain's map, only the assembly part is enabled and the current
				// map descends into its sub-map. Reassigning the property inside the loop does not
				// change the dictionary being enumerated.
				foreach (KeyValuePair<LDrawPart, DrawableElement> kv in ldrawPartToDrawableElementDicForFile)
				{
					DrawableElement de = kv.Value;
					if (de == null)
						continue;
					de.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable); // disable all
				}

				foreach (KeyValuePair<LDrawPart, DrawableElement> kv in LDrawPartToDrawableElementDic)
				{
					DrawableElement de = kv.Value;
					if (de == null)
						continue;

					if (kv.Key == _assemblyManager.EditingPart)
					{
						de.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable);
						LDrawPartToDrawableElementDic = de.subPartToDEMap;
					}
					else
					{
						de.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable);
					}
				}
			}
		}

		DrawableElement.UpdateCollisionStateGlobal();
	}

	/// <summary>
	/// Reapplies the frame-rate limit as if focused, without reloading custom parts.
	/// </summary>
	private void HandleMaxFrameRateChanged(bool prevValue, bool newValue)
	{
		OnApplicationFocus_static(true, false);
	}

	public void OnApplicationFocus(bool isFocused)
	{
		OnApplicationFocus_static(isFocused);
	}

	/// <summary>
	/// updateCustomParts &amp; isFocused is evaluated first, so IsCustomPartsUpdated is checked
	/// only when both are true. Custom parts then reload in this order: path library, palette,
	/// connectivity and colliders.
	/// </summary>
	public static void OnApplicationFocus_static(bool isFocused, bool updateCustomParts = true)
	{
		UICamera.ignoreAllEvents = !isFocused;
		Preferences.Instance.ConfigureTargetFrameRate(isFocused);

		if (updateCustomParts & isFocused && LDrawPathLibrary.Instance.IsCustomPartsUpdated())
		{
			LDrawPathLibrary.Instance.LoadCustomParts();
			PaletteDataBase.Instance.LoadCustomPartsPalette();
			s_ConnectivityDatabaseService.LoadCustomPhysics();
			s_ColliderDatabaseService.LoadCustomPhysics();
		}
	}

	#region Save & Reload Event
	private void Update()
	{
		m_timeFromStart = Time.time;

		if (m_isFirstUpdate == true)
		{
			m_isFirstUpdate = false;
			// Started by name so that StopCoroutine("openFileCoroutine") elsewhere can stop it;
			// Unity's string overload stops only coroutines started by string.
			StartCoroutine("openFileCoroutine");
		}

		_preferences.checkFullScreen();

		// _messageCoroutineStarted keeps Update from starting a second message coroutine while one
		// is still waiting.
		if (_messageCoroutineStarted == false)
		{
			if (filesFromMessage.Count > 0)
			{
				StartCoroutine("openFileFromMessageCoroutine");
			}
		}

		if (waitingPartToAddList.Count != 0)
		{
			if (ProgressBox.current == null)
			{
				ProgressBox.Instance(false, false, 13);
				m_loadCompletedPartsCount = 0;
			}

			// All four counters start from the bricks already completed in this load, so the
			// progress box keeps counting across frames.
			int partialTotalModelCount = m_loadCompletedPartsCount;
			int partialCompletedModelCount = m_loadCompletedPartsCount;
			int partialTotalRenderingCount = m_loadCompletedPartsCount;
			int partialCompletedRenderingCount = m_loadCompletedPartsCount;
			tempList.Clear();

			// At most 200 parts are taken per frame. For 450 queued parts the batches are 200, 200
			// and 50, plus any parts addPart queues again.
			if (waitingPartToAddList.Count > 200)
			{
				tempList.AddRange(waitingPartToAddList.GetRange(0, 200));
				waitingPartToAddList.RemoveRange(0, 200);
			}
			else
			{
				tempList.AddRange(waitingPartToAddList);
				waitingPartToAddList.Clear();
			}

			// Every part still waiting adds one to each total, so the bar does not reach its end
			// while parts remain.
			partialTotalModelCount += waitingPartToAddList.Count;
			partialTotalRenderingCount += waitingPartToAddList.Count;

			using var _ = s_TempListLoopMarker.Auto();
			
			for (int packedPartIndex = 0; packedPartIndex < tempList.Count; packedPartIndex++)
			{
				// A part that was drawn adds its model's TotalBricks both to the completed counts
				// and to the totals.
				if (addPart(tempList[packedPartIndex]) != null)
				{
					if (ProgressBox.current != null)
					{
						int totalBricksInTempPart = tempList[packedPartIndex].Model.TotalBricks;
						m_loadCompletedPartsCount += totalBricksInTempPart;
						partialCompletedModelCount += totalBricksInTempPart;
						partialTotalModelCount += totalBricksInTempPart;
						partialTotalRenderingCount += totalBricksInTempPart;
						partialCompletedRenderingCount += totalBricksInTempPart;
					}
				}
				else
				{
					// For an undrawn part whose model is loaded, the model's own load progress is
					// added. Otherwise the part counts as one pending unit.
					if (ProgressBox.current != null)
					{
						//     part count info is printed in when the model completes the load
						if (ModelLibrary.Instance.isModelLoaded(tempList[packedPartIndex].PartName))
						{
							tempList[packedPartIndex].Model.GetLoadProgress(out int completeCount, out int totalCount);

							partialTotalModelCount += totalCount;
							partialCompletedModelCount += completeCount;
							partialTotalRenderingCount += totalCount;
						}
						else
						{
							partialTotalModelCount += 1;
							partialTotalRenderingCount += 1;
						}
					}
				}
			}

			if (ProgressBox.current != null)
			{
				// The loading phase is shown while the model totals exceed the completed count,
				// and the rendering phase once they are equal. For example, 300 of 500 shows
				// "Loading parts..." at 300/500.
				if (partialTotalModelCount > partialCompletedModelCount)
				{
					ProgressBox.current.TotalCount = partialTotalModelCount;
					ProgressBox.current.CurrentCount = partialCompletedModelCount;
					ProgressBox.current.Text = "Loading parts...";
				}
				else
				{
					ProgressBox.current.TotalCount = partialTotalRenderingCount;
					ProgressBox.current.CurrentCount = partialCompletedRenderingCount;
					ProgressBox.current.Text = "Rendering parts...";
				}
			}

			// addPart appends parts that are not ready during the loop above, so the queue is
			// empty here only when every part of this batch was handled.
			if (waitingPartToAddList.Count == 0)
			{
				_lastCompletedModelLoadedPartsCount = m_loadCompletedPartsCount;
				m_loadCompletedPartsCount = 0;
				m_isOnPreparingOpenLDrawFile = false;

				if (ProgressBox.current != null)
				{
					ProgressBox.current.Complete();
				}
			}
			else if (m_isOpenOrLoadModelIsCompleted == false && m_modelBounds.size.x > 0)
			{
				_belleMex.onLoadingModelBoundsUpdated?.Invoke(m_modelBounds);
			}
		}

		// A load counts as complete only when nothing is queued and no file is still being
		// prepared. This block runs once per load because it sets the completed flag first.
		// Once the parts' data is loaded, parts whose number the part data renamed take their new
		// number, and the model is drawn again with them before the load completes.
		if (m_isOpenOrLoadModelIsCompleted == false && waitingPartToAddList.Count == 0 && m_isOnPreparingOpenLDrawFile == false
		    && _loadedFileService.LoadedFile != null
		    && _outdatedLDrawPartsUpdateService.ContainsOutdatedParts(_loadedFileService.LoadedFile, out var outdatedPartNames))
		{
			_outdatedLDrawPartsUpdateService.ReplaceOutdatedParts(_loadedFileService.LoadedFile, outdatedPartNames);
			m_isNeedOpenOrReLoadActiveModel = true;
		}
		else if (m_isOpenOrLoadModelIsCompleted == false && waitingPartToAddList.Count == 0 && m_isOnPreparingOpenLDrawFile == false)
		{
			// The completed flag is set before anything else in this block, so a later Update does
			// not run it again for the same load.
			m_isOpenOrLoadModelIsCompleted = true;
			m_loadCompletedPartsCount = 0;

			// The loaded brick count is compared with a recount of the model. For example, two
			// plain parts and one user-level submodel holding four parts give a total of 6.
			int totalBricksCount = _loadedFileService.LoadedFile?.ActiveModel != null ?
				GetTotalBricksIncludingAssemblies(_loadedFileService.LoadedFile.ActiveModel)
				: 0;

			if(_loadedFileService.LoadedFile?.ActiveModel != null && _lastCompletedModelLoadedPartsCount != totalBricksCount)
			{
				var exceptionBuilder = new StringBuilder();
				exceptionBuilder.AppendLine($"File {_loadedFileService.LoadedFile.ActiveModel.FileName} has loaded part count issue.");
				exceptionBuilder.AppendLine($"Loaded part count: {_lastCompletedModelLoadedPartsCount}.");
				exceptionBuilder.AppendLine($"Model total part count: {totalBricksCount}.");

				this.LastCompletedModelPartsCountException = new Exception(exceptionBuilder.ToString());
				Debug.LogException(this.LastCompletedModelPartsCountException);
			}

			if (ProgressBox.current != null)
			{
				ProgressBox.current.Complete();
			}

			// Enable states are applied only now, because the elements they act on exist only
			// after the queue has drained.
			OnEditingSubModelChanged();

			if (_loadedFileService.LoadedFile != null)
			{
				_belleMex.NotifyCompleteOpenModel();
			}

			// The collision check runs two frames later, in OnAfterCompleteOpenModelCo.
			StartCoroutine(OnAfterCompleteOpenModelCo());

			// Resumes the render queue that the reload block paused when it began queuing parts.
			if (RenderManager.Instance.IsQueuePausedByFileLoad == true)
			{
				RenderManager.Instance.IsQueuePausedByFileLoad = false;
				RenderManager.Instance.CheckAndResume_PauseQueueBy();
			}
		}

		// On abort, the queue is dropped, the extra objects are destroyed and the tab of the file
		// being opened is force-closed. Exceptions are logged, so the progress box still completes
		// and the open is still cancelled.
		if (ProgressBox.current != null && ProgressBox.current.IsAborted == true)
		{
			if (m_isOnPreparingOpenLDrawFile == true || m_isOpenOrLoadModelIsCompleted == false)
			{
				m_isOpenOrLoadModelIsCompleted = true;
				waitingPartToAddList.Clear();

				try
				{
					// Takes the last entry of the opened file list as the file being opened.
					Tabbar_TabItem tempItem = Tabbar.Current.OpenedTabMap[_tabbarManager.OpenedLDrawFileList[_tabbarManager.OpenedLDrawFileList.Count - 1]];

					for (int i = 0; i < abortGameObjectList.Count; i++)
					{
						Destroy(abortGameObjectList[i]);
					}

					abortGameObjectList.Clear();

					tempItem.close(isForced: true);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}

				ProgressBox.current.Complete();

				m_loadCompletedPartsCount = 0;
				m_isOnPreparingOpenLDrawFile = false;

				_belleMex.CancelFileOpen();
			}
		}

		// The rest of Update runs only when a reload or an open of the active model has been
		// requested.
		if (m_isNeedOpenOrReLoadActiveModel == false && m_isNeedReLoad == false)
			return;

		// Starts a new load: the completion flags and the part count check are reset before the
		// scene is cleared.
		m_isOpenOrLoadModelIsCompleted = false;
		m_isNeedOpenOrReLoadActiveModel = false;
		m_isOnPreparingOpenLDrawFile = false;
		_lastCompletedModelLoadedPartsCount = 0;
		LastCompletedModelPartsCountException = null;

		m_isNeedReLoad = false;
		ProgressBox.Instance(!m_isNeedReLoad, true, 13);

		if (m_isNeedReLoad)
		{
			ProgressBox.current.Text = "Adjusting polygons...";
		}
		else
		{
			ProgressBox.current.Text = "Parsing a file...";
		}

		// The selection is cleared before the elements of the selected parts are destroyed.
		SelectionManager.Instance.clearSelection();

		// Children are destroyed, the current map is emptied, and unused assets are unloaded with
		// a garbage collection, but only when the scene had parts.
		if (transform.childCount != 0)
		{
			NGUITools.DestroyChildren(transform);
			Current.LDrawPartToDrawableElementDic.Clear();
			Resources.UnloadUnusedAssets();
	        System.GC.Collect();
		}

		_referenceImageRoot.ClearAllReferenceImages();
		if (_loadedFileService.LoadedFile != null)
		{
			// The render queue stays paused while parts are queued, and the completion block
			// resumes it.
			if (RenderManager.Instance.IsQueuePausedByFileLoad == false)
			{
				RenderManager.Instance.PauseQueueByFileLoad();
			}

			// Queues every part of every step of the active model. Instantiation happens on later
			// frames, as the queue is drained in batches.
			foreach (LDrawStep step in _loadedFileService.LoadedFile.ActiveModel.Steps)
			{
				AddPrimitives(step.SubPrimitives);
			}
			
			_referenceImageRoot.LoadReferenceImagesFromOpenFile();
		}
	}

	/// <summary>
	/// Counts parts recursively. A part whose model is a user-level submodel adds that submodel's
	/// count, and every other part adds one. Steps with no parts add nothing, and a null model
	/// gives 0.
	/// </summary>
	private int GetTotalBricksIncludingAssemblies(LDrawModel model)
    {
		if (model == null)
			return 0;

        int totalPartCount = 0;
        foreach (LDrawStep step in model.Steps)
        {
            foreach (LDrawPart part in step.SubPrimitives.OfType<LDrawPart>())
            {
                LDrawModel subModel = part.Model;
                if (subModel != null && subModel.IsUserLevelSubModel)
                {
                    totalPartCount += GetTotalBricksIncludingAssemblies(part.Model);
                }
                else
                {
                    totalPartCount++;
                }
            }
        }
        return totalPartCount;
    }

	/// <summary>
	/// Waits two frames before checking collisions.
	/// </summary>
	private IEnumerator OnAfterCompleteOpenModelCo()
	{
		yield return null;
        yield return null;
        CheckUseCollision();
	}

	/// <summary>
	/// Iterates the current part map. Every element whose part is not selected gets
	/// SetUseCollisionRecursively(null), and the global collision state is then recomputed.
	/// </summary>
	public void CheckUseCollision()
	{
		foreach (var item in ldrawPartToDrawableElementDic)
		{
			if (!item.Key.IsSelected)
			{
				item.Value.SetUseCollisionRecursively(null);
			}
		}
		DrawableElement.UpdateCollisionStateGlobal();
	}

#endregion

	/// <summary>
	/// Non-part primitives are ignored. Submodel parts rendered separately have no element of their
	/// own; listeners hear about them only after a load has completed and while a submodel or
	/// assembly is being edited.
	/// </summary>
	private void RemovePrimitive(LDrawStep step, LDrawPrimitive primitive)
	{
		if (!(primitive is LDrawPart))
			return;

		var part = primitive as LDrawPart;
		if (step.ParentModel.IsRenderedAsSubModel && step.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
		{
			if (null != onRemovedPart && m_isOpenOrLoadModelIsCompleted)
			{
				if (SubModelEditingManager.Instance.EditingPart != null || _assemblyManager.EditingPart != null)
				{
					onRemovedPart(step, primitive as LDrawPart);
				}
			}

			return;
		}

		DrawableElement de;

		// Unity destroys the GameObject at the end of the frame. The map entry is removed only
		// when no submodel is being edited, which leaves the sub-maps of an edited part untouched.
		if (ldrawPartToDrawableElementDic.TryGetValue(part, out de))
		{
			Destroy(de.gameObject);

			if (SubModelEditingManager.Instance.EditingPart == null)
				ldrawPartToDrawableElementDic.Remove(part);
		}

		// Listeners are notified even when the part had no element in the current map.
		if (onRemovedPart != null)
		{// we need this notification to update the part count in PartApplier laterally connected ones
			onRemovedPart(step, part);
		}
	}

	#region Exit part
	/// <summary>
	/// The first quit request is cancelled and handed to ExitStudio. ApplicationExitRoutine sets
	/// isAllowQuit and quits again, and on that second pass the shutdown work below runs.
	/// </summary>
	private void OnApplicationQuit()
	{
		_studioAnalyticsService.LogAction(System.Reflection.MethodBase.GetCurrentMethod().Name);

		if (isAllowQuit == false)
		{
			Application.CancelQuit();
			ExitStudio();
			return;
		}
		
		_studioAnalyticsService.ReportActivityTrackingLog();
		
		var version = _localRepository.getVersionInfo()?.version.ToString() ?? "null";
		_studioAnalyticsService.ReportLaunch("Quit: " + version);
		
		// Awake sets IsCrashed to true on player builds and a clean quit clears it here, so a true
		// value at the next launch means the previous run did not quit cleanly. The config is
		// written back through the setter, as in Awake.
		_preferences.BelleMexConfig.IsCrashed = false;
		_preferences.BelleMexConfig = _preferences.BelleMexConfig;
		
		_preferences.SaveAll();

  		_paletteDatabase.writeFolderToLocal();
		
		if (CollaborationManager.current != null)
			CollaborationManager.current.Close();

		ModelLibrary.Instance.terminate();
		
		_studioAnalyticsService.Terminate();
		RenderManager.Instance.terminate();
		
		Debug.Log("Quit");
    
		// Autosaved models are deleted on a clean quit. A failed deletion is logged and the
		// remaining files are still tried.
		if (Directory.Exists(_studioPathInfoManager.AutoSaveModelDirectory))
		{
			// Delete autosaved files in ApplicationData/AutoSaveModelDirectory path
			string[] autoSaveFilePaths = Directory.GetFiles(_studioPathInfoManager.AutoSaveModelDirectory, "*.ldr");
			foreach (var filePath in autoSaveFilePaths)
			{
				try
				{
					File.Delete(filePath);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
		
		Destroy(gameObject);
	}

	[DllImport("user32.dll")]
	private static extern IntPtr GetActiveWindow();

	[DllImport("user32.dll")]
	private static extern void SwitchToThisWindow(IntPtr hWnd,
		bool fAltTab);

	/// <summary>
	/// On macOS the app is brought to the front with an AppleScript run through osascript, and
	/// on Windows through user32.
	/// </summary>
	public static void SwitchToThisWindow()
	{
		if (UnityEngine.Application.platform == RuntimePlatform.OSXEditor || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
		{
			// The script raises the process named "Studio" through System Events and is passed to
			// osascript as a single-quoted -e argument.
			var appleScript =
				"tell application \"System Events\"\n" +
				"\t\t\t\t\t\t\t\t\ttell process \"Studio\"\n" +
				"\t\t\t\t\t\t\t\t\t\tset frontmost to true\n" +
				"\t\t\t\t\t\t\t\t\tend tell\n" +
				"\t\t\t\t\t\t\t\tend tell";
			var proc = new System.Diagnostics.Process
			{
				StartInfo =
				{
					FileName = "/usr/bin/osascript",
					Arguments = "-e '" + appleScript + "'",
				}
			};
			proc.Start();
		}
		else if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
		{
			// GetActiveWindow returns the active window attached to the calling thread's message
			// queue, and that window is brought forward.
			SwitchToThisWindow(GetActiveWindow(), true);
		}
	}
	#endregion



	/// <summary>
	/// Creates the file-level map and points the current map at it, clears the bounds and records
	/// the main thread. When a file is already loaded this is a mode change: preferences and launch
	/// arguments are skipped and Start schedules a reload.
	/// </summary>
	private void Awake()
	{
		ldrawPartToDrawableElementDicForFile = new Dictionary<LDrawPart, DrawableElement>();
		ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
		m_modelBounds.size = Vector3.zero;
		mainThread = Thread.CurrentThread;
		
		var loadedFileServiceIsAlreadyExists = _loadedFileService.LoadedFile != null;
		
		//Mode Change
		if (loadedFileServiceIsAlreadyExists)
		{
			Current = this;
			m_isModeChange = true;
			return;
		}

		//Mode Change end

		try
		{
			_preferences.LoadAll();
            if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)
                _preferences.BelleMexConfig.IsCrashed = true;

			_preferences.BelleMexConfig = _preferences.BelleMexConfig;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}

		Current = this;

		// Paths given as "files" launch arguments are added to filesToOpen, which
		// openFileCoroutine processes.
		var parsedArguments = StudioLauncherLib.parseArguments();
		if (parsedArguments.ContainsKey("files"))
		{
			filesToOpen.AddRange(parsedArguments["files"]);
			parsedArguments.Clear();
		}

		isReadyToShowWelcomeScreen = true;
	}

	public GameObject BuildingPalette_h;
	public GameObject BuildingPalette_v;

	/// <summary>
	/// When auto recovery is on and autosaved models exist, the user is asked before anything else.
	/// Accepting creates an empty model, queues the autosaves and restarts openFileCoroutine;
	/// declining continues with the license notice and the home screen.
	/// </summary>
	private void StartStudio()
	{
		UICamera.selectedObject = null;

		if (System.IO.Directory.Exists(_studioPathInfoManager.AutoSaveModelDirectory) && _preferences.BelleMexConfig.IsEnableAutoRecovery)
		{
			// Check if there are any files with the .ldr extension in the AutoSaveModelDirectory path
			string[] autoSaveFilePaths = Directory.GetFiles(_studioPathInfoManager.AutoSaveModelDirectory, "*.ldr");

			if (autoSaveFilePaths.Length > 0)
			{
				OkayWindow.Instantiate("Studio has recovered model file(s).\nClick \"Okay\" to load them.", "Auto Recovering").OnSubmit +=
					(bool isOkay) =>
					{
						if (isOkay == false)
						{
							_StartStudioPreparation();
							return;
						}

						_belleMex.newEmptyModel();
						filesToRecovery.AddRange(autoSaveFilePaths);

						StopCoroutine("openFileCoroutine");
						StartCoroutine("openFileCoroutine");
					};
				return;
			}
		}
		
		_StartStudioPreparation();
	}

	/// <summary>
	/// The license notice is shown until it has been acknowledged once. Either button marks it as
	/// shown and continues startup; Review Update also opens the bundled license text.
	/// </summary>
	private void _StartStudioPreparation()
	{
		if (_preferences.BelleMexConfig.DontShowAcceptNewSoftwareLicense_2_1_8 ==
		    false)
		{
			OkayWindow.Instantiate("Our Software License Agreement has been updated. We encourage you to take a few minutes to read and review this update. By continuing to use the software, you are confirming that you have read and accepted the changes.",
				"Update Notice of Software License Agreement",
				false,
				"Review Update",
				2).OnSubmit +=
				(isOkay) =>
				{
					if (isOkay == true)
					{
						var filePath = "file://" + _appFolderPath + "/Licenses/software license agreement.txt";
								
						// On macOS, spaces in the file URL are written as %20 before it is opened.
						if (UnityEngine.Application.platform == RuntimePlatform.OSXEditor || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
							filePath = filePath.Replace(" ", "%20");
						
						Application.OpenURL(filePath);
					}
							
					_preferences.BelleMexConfig.DontShowAcceptNewSoftwareLicense_2_1_8 = true;
					_StartStudio();
				};
			return;
		}
				
		_preferences.BelleMexConfig.DontShowAcceptNewSoftwareLicense_2_1_8 = true;
		_StartStudio();
	}
	
	/// <summary>
	/// The home screen replaces the empty model only when no files were passed at launch and the
	/// preference asks for it.
	/// </summary>
	private void _StartStudio()
	{
		// Show home screen on start
		if (filesToOpen.Count == 0 && _homeScreenPreferences.ShowOnStart.Value)
		{
			_homeScreenFactory.Create();
			return;
		}

		// Open empty model
		_belleMex.newEmptyModel();
	}

	/// <summary>
	/// Setting IsGoingToLaunchPather also keeps ApplicationExitRoutine from showing the survey
	/// invitation.
	/// </summary>
	private void ExitWONPS()
	{
		IsGoingToLaunchPather = true;
		Application.Quit();
	}

	private void launchPatcherAndExit()
	{
		StudioLauncherLib.LaunchPatcher();
		IsGoingToLaunchPather = true;
		Application.Quit();
	}

	private bool _messageCoroutineStarted = false;
	/// <summary>
	/// Waits until every file already queued has been opened, checking every half second, then
	/// moves the message paths into filesToOpen and restarts openFileCoroutine.
	/// </summary>
	private IEnumerator openFileFromMessageCoroutine()
	{
		_messageCoroutineStarted = true;

		while (filesToOpen.Count > 0)
		{
			yield return new WaitForSeconds(0.5f);
		}

		foreach (var item in filesFromMessage)
		{
			filesToOpen.Add(item);
		}
		filesFromMessage.Clear();
		StopCoroutine("openFileCoroutine");
		StartCoroutine("openFileCoroutine");

		_messageCoroutineStarted = false;
	}

	/// <summary>
	/// Opens the recovery files first and then the requested files, one at a time. Before each open
	/// it waits until a file is loaded and the previous open has reported completion through
	/// onCompleteOpenModel.
	/// </summary>
	private IEnumerator openFileCoroutine()
	{
		bool isReadyToOpenNextModel = true;

		void OnCompleteOpenModel()
		{
			isReadyToOpenNextModel = true;
		}

		_belleMex.onCompleteOpenModel -= OnCompleteOpenModel;
		_belleMex.onCompleteOpenModel += OnCompleteOpenModel;

		for (; filesToRecovery.Count > 0;)
		{
			while (_loadedFileService.LoadedFile == null || isReadyToOpenNextModel == false)
				yield return null;

			isReadyToOpenNextModel = false;
			yield return null;
			
			string path = filesToRecovery[0];
			
			// Recovery files are opened with doAutoSaveCloseTab set to true, unlike the files in
			// filesToOpen.
			_belleMexWrapper.openModelByPath(modelPath: path, doAutoSaveCloseTab: true);

			yield return null;
			
			filesToRecovery.RemoveAt(0);
		}

		// In the editor, files from the launch arguments are dropped and only recovery files are
		// opened.
		if (Application.platform == RuntimePlatform.OSXEditor || 
		    Application.platform == RuntimePlatform.WindowsEditor ||
		    Application.platform == RuntimePlatform.LinuxEditor)
		{
			filesToOpen.Clear();
		}

		isReadyToOpenNextModel = true;

		for (; filesToOpen.Count > 0;)
		{
			while (_loadedFileService.LoadedFile == null || isReadyToOpenNextModel == false)
				yield return null;

			isReadyToOpenNextModel = false;
			yield return null;
			
			string path = filesToOpen[0];
			Debug.Log(path);

			_belleMexWrapper.openModelByPath(modelPath: path, doAutoSaveCloseTab: false);
			
			yield return null;
			
			filesToOpen.RemoveAt(0);
		}
	}
	#region Monitering when app shutdown
	private bool isAllowQuit = false;
	private bool IsGoingToLaunchPather = false;

	/// <summary>
	/// IsOnExitRoutine keeps repeated quit requests from starting more than one exit routine.
	/// </summary>
	public void ExitStudio()
	{
		if (IsOnExitRoutine == false)
		{
			IsOnExitRoutine = true;
			StartCoroutine(ApplicationExitRoutine());
		}
	}


	private void Quit()
	{
		Application.Quit();
	}

	/// <summary>
	/// Fires TryingToQuitSignal, clears both overlay panels, then closes modified tabs from the
	/// last one back, giving each close a frame. The survey invitation may follow before the final
	/// quit. If something clears IsOnExitRoutine, the routine stops without quitting.
	/// </summary>
	private IEnumerator ApplicationExitRoutine()
	{
		_signalBus.Fire(new TryingToQuitSignal());

		GameObject tempPanelForOverlay = GameObject.Find("PanelForOverlay");
		if (tempPanelForOverlay != null){
			NGUITools.DestroyChildren(tempPanelForOverlay.transform);
		}

		tempPanelForOverlay = GameObject.Find("PanelForOverlayDepth1");
		if (tempPanelForOverlay != null){
			NGUITools.DestroyChildren(tempPanelForOverlay.transform);
		}

		if (Tabbar.Current == null)
		{
			IsOnExitRoutine = false;
			isAllowQuit = true;
			Quit();
			yield break;
		}

		var openedTabMap = Tabbar.Current.OpenedTabMap;
		var opendLDrawFileList = _tabbarManager.OpenedLDrawFileList;
		LDrawFile prevFile = null;
		
		while (opendLDrawFileList.Count != 0 && IsOnExitRoutine)
		{
			LDrawFile targetFile = opendLDrawFileList[opendLDrawFileList.Count - 1];

			// A single remaining unmodified file does not need closing, so the loop ends.
			if (opendLDrawFileList.Count == 1 && targetFile.IsModified == false)
			{
				break;
			}

			// When the same file is still last, its close has not finished yet, so the routine
			// waits a frame.
			if (prevFile != null && targetFile == prevFile)
			{
				yield return null;
				continue;
			}

			// An unmodified file is taken off the list directly, without closing its tab.
			if (targetFile.IsModified == false)
			{
				opendLDrawFileList.Remove(targetFile);

				prevFile = targetFile;
				yield return null;
				continue;
			}

			// A modified file's tab is selected first and then closed without forcing, which
			// leaves the close to the tab's own handling.
			openedTabMap[targetFile].OnClick();

			yield return null;

			openedTabMap[targetFile].close(isForced: false);

			prevFile = targetFile;

			yield return null;
		}


        if (IsOnExitRoutine == false)
            yield break;


        if (socketForFileOpen != null)
		{
			socketForFileOpen.Close();
			socketForFileOpen = null;
		}


        yield return null;

        // The survey invitation appears only when the config asks for it and the app is not
        // quitting to relaunch. Both of its buttons allow the quit.
        if (_preferences.NPSConfig.IsShowInvitationDialog &&
            false == IsGoingToLaunchPather)
        {
            NPSSurveyInvitationWindow window = NPSSurveyInvitationWindow.Instantiate();
            window.onSubmit += (isOkay) => 
            {
                if (isOkay == true)
                {
                    Application.OpenURL(_priviNexLoginService.IsLoggedIn ? _preferences.NPSConfig.URL_LogIn : _preferences.NPSConfig.URL_LogOut);
                    
                    _preferences.NPSConfig.UpdateSurveyingDateTime();
                }

                isAllowQuit = true;
                Quit();
            };

            window.onCancel += () => 
            {
                isAllowQuit = true;
                Quit();
            };

            yield break;
        }
		isAllowQuit = true;
		Quit();

	}
	#endregion Monitering when app shutdown
	#region Singleton scope
	private BrickPalette_Factory _brickPaletteFactory;
    private Bucket_Factory _bucketFactory;
    private BelleMex _belleMex;
	private BelleMexWrapper _belleMexWrapper;
	private PaletteDataBase _paletteDatabase;
	private IHomeScreenController.Factory _homeScreenFactory;
	private SetImportWindow_Factory _setImportWindowFactory;
	private IBrickMetaInfoManager _brickMetaInfoManager;
	private Preferences _preferences;
	private IRecentWidgetPreferences _recentWidgetPreferences;
    private IHomeScreenPreferences _homeScreenPreferences;
	private AssemblyManager _assemblyManager;
	/// <summary>
	/// Static because the static OnApplicationFocus_static uses it to reload custom physics.
	/// </summary>
	private static IConnectivityDatabaseService s_ConnectivityDatabaseService;
	private static IColliderDatabaseService s_ColliderDatabaseService;
	private IStudioAnalyticsService _studioAnalyticsService;
	private TabbarManager _tabbarManager;
	private LocalRepository _localRepository;
	private IColorLibrary _colorLibrary;
	private StudioPathInfoManager _studioPathInfoManager;
	private IPriviNexLoginService _priviNexLoginService;
	private string _appFolderPath;
	private string _cachedApplicationDataDirectory;
	private IMyCollectionPaletteService _myCollectionPaletteService;
	private RecentWidget_Factory _recentWidgetFactory;
	private ILoadedFileService _loadedFileService;
	private ILEGOSetImportService _setImportService;
	private ILEGOSetInfoService _setInfoService;
	private Script.Services.Mapping.IOutdatedLDrawPartsUpdateService _outdatedLDrawPartsUpdateService;
	private SignalBus _signalBus;
	
	/// <summary>
	/// Zenject calls this to inject dependencies. It registers the instance as Current and keeps
	/// only the path strings of the two directory wrappers.
	/// </summary>
	[Inject]
	public void Init(
		BrickPalette_Factory brickPaletteFactory,
		Bucket_Factory bucketFactory,
		BelleMex belleMex,
		BelleMexWrapper belleMexWrapper,
		PaletteDataBase paletteDatabase,
		IHomeScreenController.Factory homeScreenFactory,
		SetImportWindow_Factory setImportWindowFactory,
		IBrickMetaInfoManager brickMetaInfoManager,
		Preferences preferences,
		IRecentWidgetPreferences recentWidgetPreferences,
		IHomeScreenPreferences homeScreenPreferences,
		AssemblyManager assemblyManager,
		IColliderDatabaseService colliderDatabaseService,
		IConnectivityDatabaseService connectivityDatabaseService,
		IStudioAnalyticsService studioAnalyticsService,
		TabbarManager tabbarManager,
		LocalRepository localRepository,
		IColorLibrary colorLibrary,
		StudioPathInfoManager studioPathInfoManager,
		AppDirectory appDirectoryPath,
		CachedApplicationDataDirectory cachedApplicationDataDirectory,
		IPriviNexLoginService priviNexLoginService,
		IReferenceImageService referenceImageService,
		IMyCollectionPaletteService myCollectionPaletteService,
		RecentWidget_Factory recentWidgetFactory,
		ILoadedFileService loadedFileService,
		ILEGOSetImportService setImportService,
		ILEGOSetInfoService setInfoService,
		SignalBus signalBus,
		Script.Services.Mapping.IOutdatedLDrawPartsUpdateService outdatedLDrawPartsUpdateService)
	{
		Current = this;
		
		_brickPaletteFactory = brickPaletteFactory;
		_bucketFactory = bucketFactory;
        _belleMex = belleMex;
		_belleMexWrapper = belleMexWrapper;
		_paletteDatabase = paletteDatabase;
		_homeScreenFactory = homeScreenFactory;
		_setImportWindowFactory = setImportWindowFactory;
		_brickMetaInfoManager = brickMetaInfoManager;
		_preferences = preferences;
		_recentWidgetPreferences = recentWidgetPreferences;
		_homeScreenPreferences = homeScreenPreferences;
		_assemblyManager = assemblyManager;
		s_ColliderDatabaseService = colliderDatabaseService;
		s_ConnectivityDatabaseService = connectivityDatabaseService;
		_studioAnalyticsService = studioAnalyticsService;
		_tabbarManager = tabbarManager;
		_localRepository = localRepository;
		_colorLibrary = colorLibrary;
		_studioPathInfoManager = studioPathInfoManager;
		_appFolderPath = appDirectoryPath.Path;
		_cachedApplicationDataDirectory = cachedApplicationDataDirectory.Path;
		_priviNexLoginService = priviNexLoginService;
		_myCollectionPaletteService = myCollectionPaletteService;
		_recentWidgetFactory = recentWidgetFactory;
		_loadedFileService = loadedFileService;
		_setImportService = setImportService;
		_setInfoService = setInfoService;
		_signalBus = signalBus;
		_outdatedLDrawPartsUpdateService = outdatedLDrawPartsUpdateService;
	}
	#endregion Singleton scope
}
