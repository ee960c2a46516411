/*
 * Acts as the central editing and file service for the one loaded LDraw file, which it always
 * reads through _loadedFileService rather than caching. The constructor stores the core services,
 * subscribes to transform signals and publishes the static Instance. Zenject then calls Init with
 * the remaining services, and Initialize reads the palette colour from preferences; LateDispose
 * clears Instance again. Opening, creating, saving and exporting all follow the same pattern:
 * pause or prepare listeners, install or read the file, then write zip archives or text files.
 * Brick, step, colour, visibility and sub-model edits mutate models, mark the file modified, and
 * fire SignalBus signals only when the edited file is the loaded one. Selection and sub-model
 * editing singletons decide which parts and which model an edit reaches.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Infohazard.Core;
using LEGOModelImporter;
using Studio.Backend;
using Ionic.Zip;
using Serilog;
using Serilog.Events;
using Unity.Profiling;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenject;
using Script.FlexibleElement;
using Script.LDrawFiles;
using Script.Patcher;
using Script.Physics;
using Script.Services;
using Script.Services.ColladaExport;
using Script.StudioZenject.Signals.Model;
using Script.Supports;
using Script.PriviNex.Analytics;
using Script.UI_Script.Exporter;
using Studio.Connectivity;
using Debug = UnityEngine.Debug;
using Math = System.Math;

/// <summary>
/// Dependencies arrive in two stages: readonly services through the constructor, and the rest
/// through the [Inject] Init method. Fields filled by Init are null between construction and
/// injection, so code reaching Instance in that window must not touch them.
/// </summary>
public class BelleMex : IInitializable, ILateDisposable, Script.Services.IModelLoaderService
{
    /// <summary>
    /// Measures only the matrix overload of translateSelectingBricks, which opens an Auto scope on
    /// this marker for the rest of the method.
    /// </summary>
    static readonly ProfilerMarker s_TranslateSelectingBricksMarker = new ProfilerMarker("BelleMex.translateSelectingBricks");
    /// <summary>
    /// Static initializers run once, so this keeps the DPI seen when the class was first used and
    /// does not follow later display changes.
    /// </summary>
    public static float ScreenDpi = Screen.dpi;
    /// <summary>
    /// Selects the shell-script route in GetPovrayProcess and KillPovExportProcess; it is true for
    /// both the macOS player and the macOS editor.
    /// </summary>
    public static bool IsMac = Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;

    #region Delegates
    public delegate void VoidDelegate();
    public delegate void LDrawPrimitiveDelegate(LDrawPrimitive part);
    public delegate void LDrawPrimitivesDelegate(ICollection<LDrawPrimitive> parts);
    public delegate void LDrawPartListDelegate(ICollection<LDrawPart> parts);
    public delegate void LDrawStepDelegate(LDrawStep step);
    public delegate void LDrawStepPrimitiveDelegate(LDrawStep step, LDrawPrimitive part);
    public delegate void LDrawFileDelegate(LDrawFile ldrawFile);
    public delegate void BoundsDelegate(Bounds bounds);
    public delegate void BytesDelegate(byte[] bytes);
    /// <summary>
    /// The parameter is named colorCode but the delegate type carries any int; both colour events
    /// pass an LDraw colour code through it.
    /// </summary>
    public delegate void IntDelegate(int colorCode);
    /// <summary>
    /// Used for onProgressChanged, which passes through the text and the two counters exactly as
    /// the file loader reports them.
    /// </summary>
    public delegate void StringLongLongDelegate(string text, long a, long b);
    #endregion

    /// <summary>
    /// Left, Top and Far align to the smallest x, y or z of the parts' bounds; Right, Bottom and
    /// Near align to the largest.
    /// </summary>
    public enum AlignDirectionT { Left, Right, Top, Bottom, Near, Far };

    #region Fields
    /// <summary>
    /// Holds every exporter registered by the POV or image export methods until finalizePovExport
    /// removes it; existPovExporter reports whether it is non-empty.
    /// </summary>
    public List<PovExporter> povExporters = new List<PovExporter>();
    /// <summary>
    /// Processes here are killed by KillAllPovExportProcess and KillPovExportProcess and looked up
    /// by GetPovrayProcess; entries are removed when killed.
    /// </summary>
    public Dictionary<PovExporter, Process> povExportProcess = new Dictionary<PovExporter, Process>();
    /// <summary>
    /// Records conf.filePath as it was when the exporter registered; finalizePovExport removes the
    /// entry together with the list entry.
    /// </summary>
    public Dictionary<PovExporter, string> povExportTargetFiles = new Dictionary<PovExporter, string>();
    private readonly IColorLibrary _colorLibrary;
    private readonly IColladaExportService _colladaExportService;
    private Preferences _preferences;
    private readonly ILoadedFileService _loadedFileService;
    private readonly ILoadedFileServiceSetter _loadedFileServiceSetter;
    private readonly PhysicsWriterMap _physicsWriterMap;
    /// <summary>
    /// A new loader is created for each openModelByPath call, so no state carries over between
    /// opens.
    /// </summary>
    private readonly ILDrawFileLoader.Factory _ldrawFileLoaderFactory;
    private readonly SignalBus _signalBus;
    private IPriviNexLoginService _loginService;
    private IAssemblyManager _assemblyManager;
    private IColliderDatabaseService _colliderDatabaseService;
    private IConnectivityDatabaseService _connectivityDatabaseService;
    private IStudioAnalyticsService _studioAnalyticsService;
    private TabbarManager _tabbarManager;
    private RenderManager _renderManager;
    private StudioPathInfoManager _studioPathInfoManager;
    /// <summary>
    /// GetZipFileForLDrawFile takes the first converter whose LXFMLVersion is Version7_0; First
    /// throws InvalidOperationException if the injected list has none.
    /// </summary>
    private List<ILDrawConverter> _ldrawConverters;
    private IStudioFileInfoService _studioFileInfoService;
    private IStudioPartRevisionInfoService _studioPartRevisionInfoService;
    private IStudioVersionInfoService _studioVersionInfoService;

    /// <summary>
    /// Defaulted lazily to colour 15 by CurrentLDrawColor and replaced by setCurrentColor only when
    /// nothing is selected.
    /// </summary>
    StudioColor currentColor;
    /// <summary>
    /// Filled in Initialize from the saved palette code and replaced by setBuildingPaletteColor,
    /// which also writes the code back to preferences.
    /// </summary>
    StudioColor m_BuildingPaletteColor;

    /// <summary>
    /// Holds the most recently created loader so CancelFileOpen can terminate it; each
    /// openModelByPath replaces it.
    /// </summary>
    ILDrawFileLoader m_fileLoader;

    #endregion

    #region Events

    /// <summary>
    /// Raised only through OnCloseAll.
    /// </summary>
    public VoidDelegate onCloseAll;
    /// <summary>
    /// Raised once per primitive for every PrimitivesTransformChangedSignal, by the subscription
    /// made in the constructor.
    /// </summary>
    public LDrawPrimitiveDelegate onTransformPrimitive;
    /// <summary>
    /// Raised by NotifyCompleteOpenModel; the task returned by newEmptyModel completes on the next
    /// raise.
    /// </summary>
    public VoidDelegate onCompleteOpenModel;
    /// <summary>
    /// Raised before the loaded file is replaced in newEmptyModel, openModelByPath and
    /// openModelByLDrawFile, so listeners still see the old file.
    /// </summary>
    public VoidDelegate onPrepareOpenLDrawFile;
    /// <summary>
    /// Fed by the loader's ProgressChanged handler installed in openModelByPath, with the same text
    /// and counters.
    /// </summary>
    public StringLongLongDelegate onProgressChanged;
    public BoundsDelegate onLoadingModelBoundsUpdated;

    /// <summary>
    /// Raised by setCurrentColor with the requested code when no parts are selected.
    /// </summary>
    public IntDelegate onChangedCurrentColor;
    /// <summary>
    /// Raised by setBuildingPaletteColor after the colour and preference have been updated.
    /// </summary>
    public IntDelegate onChangedBuildingPaletteColor;
    #endregion

    /// <summary>
    /// Set by the POV and image export methods when isImmediate is true, and set to null by
    /// cancelPovCreating.
    /// </summary>
    public PovExporter PovCreating { get; set; }

    /// <summary>
    /// Picks the step that receives new bricks in a fixed order: the step list's current step, else
    /// the last step of the assembly editing part's model, else the last step of the sub-model
    /// editing part's model, else the last step of the active model. The final fallback reads
    /// LoadedFile.ActiveModel, so a file must be loaded by then.
    /// </summary>
    public LDrawStep CurrentStep
    {
        get
        {
            LDrawStep current = null;
            if (StepList.current != null)
            {
                current = StepList.current.CurrentStep;
            }
            if (current == null)
            {
                if (_assemblyManager.EditingPart != null)
                {
                    current = _assemblyManager.EditingPart.Model.LastStep;
                }
                else
                {
                    if (SubModelEditingManager.Instance.EditingPart != null)
                    {
                        current = SubModelEditingManager.Instance.EditingPart.Model.LastStep;
                    }
                    else
                    {
                        current = LoadedFile.ActiveModel.LastStep;
                    }
                }
            }
            return current;
        }
    }

    /// <summary>
    /// Assigned in the constructor and cleared in LateDispose; it is null before construction and
    /// after disposal.
    /// </summary>
    public static BelleMex Instance { get; private set; }

    /// <summary>
    /// Read through the service on every access, so it reflects SetLoadedFile immediately,
    /// including inside the loader callback.
    /// </summary>
    private LDrawFile LoadedFile => _loadedFileService.LoadedFile;

    /// <summary>
    /// Reading this when no palette colour is set calls setBuildingPaletteColor(15), so the getter
    /// can write colour 15 to preferences and raise onChangedBuildingPaletteColor.
    /// </summary>
    public StudioColor BuildingPaletteColor
    {
        get 
        {
            if (m_BuildingPaletteColor == null)
            {
                setBuildingPaletteColor(15);
            }
            return m_BuildingPaletteColor;
        }
    }

    /// <summary>
    /// Lazily defaults to colour code 15, set directly so that reading it leaves the selection's
    /// colours alone.
    /// </summary>
    public StudioColor CurrentLDrawColor
    {
        get 
        {
            if (currentColor == null)
            {
                currentColor = _colorLibrary.GetStudioColorForLDrawCode(15); 
            }
            return currentColor; 
        }
    }

    /// <summary>
    /// Finishes an open: logs the action, clears the open directory that openModelByPath set, and
    /// raises onCompleteOpenModel, which also completes a pending newEmptyModel task.
    /// </summary>
    public void NotifyCompleteOpenModel()
    {
        if (LoadedFile != null && LoadedFile.ActiveModel != null)
        {
            // GetCurrentMethod().Name yields this method's own name, so a model with 120 bricks
            // logs "NotifyCompleteOpenModel: 120".
            _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name
                      + ": " + LoadedFile.ActiveModel.TotalBricks);
        }
        else
        {
            _studioAnalyticsService.LogAction(MethodBase.GetCurrentMethod().Name);
        }
        LDrawPathLibrary.Instance.CurrentOpenDirectoryPath = null;
        if (onCompleteOpenModel != null)
        {
            onCompleteOpenModel();
        }
    }

    #region Constructors
    public BelleMex(
        IColorLibrary colorLibrary,
        IColladaExportService colladaExportService,
        ILoadedFileService loadedFileService,
        ILoadedFileServiceSetter loadedFileServiceSetter,
        PhysicsWriterMap physicsWriterMap,
        ILDrawFileLoader.Factory ldrawFileLoaderFactory,
        SignalBus signalBus)
    {
        _colorLibrary = colorLibrary;
        _colladaExportService = colladaExportService;
        _loadedFileService = loadedFileService;
        _loadedFileServiceSetter = loadedFileServiceSetter;
        _physicsWriterMap = physicsWriterMap;
        _ldrawFileLoaderFactory = ldrawFileLoaderFactory;
        _signalBus = signalBus;
        // Listeners of single primitives hear of every transform change the signal reports.
        _signalBus.Subscribe<PrimitivesTransformChangedSignal>(signal =>
        {
            foreach (var primitive in signal.Items)
                onTransformPrimitive?.Invoke(primitive);
        });
        // Published at construction, before Init runs, so static callers can reach the instance
        // while injected fields are still null.
        BelleMex.Instance = this;
    }

    /// <summary>
    /// Zenject calls this after construction; almost every editing, saving and export method
    /// depends on the services stored here.
    /// </summary>
    [Inject]
    public void Init(Preferences preferences,
        IPriviNexLoginService loginService,
        IAssemblyManager assemblyManager,
        IColliderDatabaseService colliderDatabaseService,
        IConnectivityDatabaseService connectivityDatabaseService,
        IStudioAnalyticsService studioAnalyticsService,
        TabbarManager tabbarManager,
        RenderManager renderManager,
        StudioPathInfoManager studioPathInfoManager,
        List<ILDrawConverter> ldrawConverters,
        IStudioFileInfoService studioFileInfoService,
        IStudioVersionInfoService studioVersionInfoService,
        IStudioPartRevisionInfoService studioPartRevisionInfoService)
    {
        _preferences = preferences;
        _loginService = loginService;
        _colliderDatabaseService = colliderDatabaseService;
        _connectivityDatabaseService = connectivityDatabaseService;
        _assemblyManager = assemblyManager;
        _studioAnalyticsService = studioAnalyticsService;
        _tabbarManager = tabbarManager;
        _renderManager = renderManager;
        _studioPathInfoManager = studioPathInfoManager;
        _ldrawConverters = ldrawConverters;
        _studioFileInfoService = studioFileInfoService;
        _studioVersionInfoService = studioVersionInfoService;
        _studioPartRevisionInfoService = studioPartRevisionInfoService;
    }

    #endregion

    /// <summary>
    /// Runs through IInitializable after injection, so _preferences is already set; the palette
    /// colour comes from the saved code without raising the change event.
    /// </summary>
    public void Initialize()
    {
        int targetColorCode = _preferences.BelleMexConfig.PaletteColorCode;
        m_BuildingPaletteColor = _colorLibrary.GetStudioColorForLDrawCode(targetColorCode);
    }

    /// <summary>
    /// Clears the static handle so code after disposal finds no instance rather than a disposed
    /// one.
    /// </summary>
    public void LateDispose()
    {
        BelleMex.Instance = null;
    }
    /// <summary>
    /// Creates a new LDrawFile.
    /// </summary>
    public UniTask newEmptyModel()
    {
        // Leaving assembly editing first keeps CurrentStep and later edits from resolving to a
        // part of the previous file.
        _assemblyManager.EditingPart = null;
        if (onPrepareOpenLDrawFile != null)
        {
            onPrepareOpenLDrawFile();
        }
        // The library of sub-models belongs to the previous file and is emptied before the new
        // file is built.
        ModelLibrary.Instance.clearSubModelLibrary();
        LDrawFile newFile = new LDrawFile();
        LDrawModel newModel = new LDrawModel();
        newModel.IsParsed = true;
        // The main model is flagged as a sub-model, as saving also does before writing the
        // archive.
        newModel.IsSubModel = true;
        newModel.ModelName = "UntitledModel";
        newModel.FileName = "UntitledModel.io";
        newFile.ActiveModel = newModel;
        // Besides being active, the model is registered in the file's sub-model list, which the
        // save and sweep methods read.
        newFile.AddSubModel(newModel, false);
#pragma warning disable CS0618 // 형식 또는 멤버는 사용되지 않습니다.
        newModel.addStep(new LDrawStep());
#pragma warning restore CS0618 // 형식 또는 멤버는 사용되지 않습니다.

        // Installing comes before the library updates below because they read LoadedFile, which
        // must already be the new file.
        _loadedFileServiceSetter.SetLoadedFile(newFile);

        // The global part, connectivity, collider and path libraries are pointed at this file's
        // own custom dictionaries so lookups resolve against it.
        ModelLibrary.Instance.LoadedCustomLDrawModels = LoadedFile.CustomModelDic;
        _connectivityDatabaseService.UpdateLoadedFileCustomPhysics(LoadedFile.CustomConnectivityDic);
        _colliderDatabaseService.UpdateLoadedFileCustomPhysics(LoadedFile.CustomColliderDic);

        LDrawPathLibrary.Instance.customNameToPathTypeMap = LoadedFile.CustomNameToPathTypeMap;

        _loadedFileService.ActiveModelChanged?.Invoke();

#pragma warning disable CS0618 // 형식 또는 멤버는 사용되지 않습니다.
        // The new file starts clean, so an untouched empty model is not reported as modified.
        _loadedFileServiceSetter.SetLoadedFileDirty(false);
#pragma warning restore CS0618 // 형식 또는 멤버는 사용되지 않습니다.

        // The returned task does not complete here; it waits for the next NotifyCompleteOpenModel
        // call, and stays pending until one occurs.
        var tasks = new UniTaskCompletionSource();

        // The handler removes itself before completing, so it runs once; TrySetResult ignores a
        // second completion instead of throwing.
        void Callback() { this.onCompleteOpenModel -= Callback; tasks.TrySetResult(); }
        onCompleteOpenModel += Callback;

        return tasks.Task;
    }

    public void OnCloseAll()
    {
        if (onCloseAll != null)
        {
            onCloseAll();
        }
    }

    /// <summary>
    /// Affects only the loader from the latest openModelByPath; if no open has happened, nothing is
    /// done.
    /// </summary>
    public void CancelFileOpen()
    {
        if (m_fileLoader != null)
        {
            m_fileLoader.Terminate();
        }
    }

    /// <summary>
    /// Open LDraw file.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="defaultFilePath">Mainly used for Recently-opend items</param>
    public void openModelByPath(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true)
    {
        // Leaving assembly editing before anything else keeps the old editing part from being used
        // against the incoming file.
        _assemblyManager.EditingPart = null;
        // Set before the access check and cleared again by NotifyCompleteOpenModel; a missing file
        // still leaves it set here.
        LDrawPathLibrary.Instance.CurrentOpenDirectoryPath = Path.GetDirectoryName(path);
        // A missing file falls back to a fresh empty model; the task that newEmptyModel returns is
        // not awaited here.
        if (!FileAccessCheck(path))
        {
            newEmptyModel();
            return;
        }

        // The render queue is paused for the load only if a previous file load has not already
        // paused it, so pauses are not stacked.
        if (!_renderManager.IsQueuePausedByFileLoad)
        {
            _renderManager.PauseQueueByFileLoad();
        }

        ModelLibrary.Instance.clearSubModelLibrary();

        if (onPrepareOpenLDrawFile != null)
        {
            onPrepareOpenLDrawFile();
        }

        if (addToRecentlyOpenedModels)
        {
            // The path is recorded in the recently opened list before loading starts, so it
            // appears there even when the load later yields no model.
            _preferences.RecentlyOpenedModels.addModel(path, false);
        }

        // The callback installs the result only when the loader returns a file with an active
        // model; otherwise the previously loaded file stays in place.
        m_fileLoader = _ldrawFileLoaderFactory.Create(new ILDrawFileLoader.InitializationData()
        {
            Path = path, Callback = ldrawFile =>
            {
                if (ldrawFile != null && ldrawFile.ActiveModel != null)
                {
#pragma warning disable CS0618 // 형식 또는 멤버는 사용되지 않습니다.
                    _loadedFileServiceSetter.SetLoadedFile(ldrawFile);
                    // A non-empty defaultFilePath replaces the path the file was read from, for
                    // example when reopening from the recently opened list.
                    if (!String.IsNullOrEmpty(defaultFilePath))
                    {
                        LoadedFile.FilePath = defaultFilePath;
                    }
                    // The dirty state comes from setToModified, so callers can open a file that is
                    // already marked as changed.
                    _loadedFileServiceSetter.SetLoadedFileDirty(setToModified);
#pragma warning restore CS0618 // 형식 또는 멤버는 사용되지 않습니다.
                    // Revision corrections are applied to the installed file, after which every
                    // matching part carries its corrected transform.
                    ApplyPartRevisionHistory(LoadedFile);
                }
            }
        });
        // Progress reported by the loader is forwarded unchanged to onProgressChanged.
        m_fileLoader.ProgressChanged += (text, c, t) =>
        {
            if (onProgressChanged != null)
            {
                onProgressChanged(text, c, t);
            }
        };
        // DoWork runs on a dedicated thread, so this method returns before loading finishes;
        // completion arrives through the callback above.
        Thread loaderThread = new Thread(m_fileLoader.DoWork);
        loaderThread.Start();
    }

    /// <summary>
    /// Opens for reading, shared with other programs, and immediately closes the file to test
    /// access. Only FileNotFoundException is turned into a dialog and a false result. A missing
    /// directory or a file that cannot be read propagates as an exception.
    /// </summary>
    public static bool FileAccessCheck(string path)
    {
        try
        {
            // The empty using block opens and at once disposes the stream; only the opening
            // matters.
            using (var stream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)) { }
            return true;
        }
        catch (FileNotFoundException)
        {
            OkayWindow.Instantiate($"Can not open file \"{path}\". The filepath does not exist.", "Open File");
        }

        return false;
    }

    /// <summary>
    /// Notice: This method is destructive into the given file.
    /// Do not call in editing mode.
    /// </summary>
    public void ApplyPartRevisionHistory(LDrawFile targetFile)
    {
        ApplyPartRevisionHistory(targetFile.StudioFileInfo, targetFile.SubModels);
    }

    public void ApplyPartRevisionHistory(ILDrawFileForImport targetFile)
    {
        ApplyPartRevisionHistory(targetFile.StudioFileInfo, targetFile.SubModels);
    }

    /// <summary>
    /// Gets corrections keyed by part name for the file's parts database version and
    /// post-multiplies each matching part's transform, so a correction acts in the part's own
    /// frame. Running it twice on the same file applies each correction twice.
    /// </summary>
    private void ApplyPartRevisionHistory(StudioFileInfo studioFileInfo, List<LDrawModel> subModels)
    {
        var transformDictionary = _studioPartRevisionInfoService.GetTransformDictionary(studioFileInfo.PartsDBVersion);

        // An empty correction table skips the walk over every sub-model, step and primitive.
        if (transformDictionary.Count > 0)
        {
            foreach (var subModel in subModels)
            {
                foreach (var step in subModel.Steps)
                {
                    foreach (var primitive in step.SubPrimitives)
                    {
                        if (primitive is LDrawPart)
                        {
                            var part = primitive as LDrawPart;

                            if (transformDictionary.TryGetValue(part.PartName, out var transformMatrix))
                            {
                                part.TransformMatrix = part.TransformMatrix * transformMatrix;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Installs an already parsed file at once: no loader thread, no access check, no revision
    /// history and no NotifyCompleteOpenModel call.
    /// </summary>
    public void openModelByLDrawFile(LDrawFile ldrawFile)
    {
        _assemblyManager.EditingPart = null;
        if (!_renderManager.IsQueuePausedByFileLoad)
        {
            _renderManager.PauseQueueByFileLoad();
        }
        ModelLibrary.Instance.clearSubModelLibrary();

        if (onPrepareOpenLDrawFile != null)
        {
            onPrepareOpenLDrawFile();
        }

        _loadedFileServiceSetter.SetLoadedFile(ldrawFile);

        // Starts at index 1 so SubModels[0], the main model, is not registered in the sub-model
        // library; all others are.
        for (int i = 1; i < LoadedFile.SubModels.Count; ++i)
        {
            ModelLibrary.Instance.addSubModel(LoadedFile.SubModels[i], false);
        }

        ModelLibrary.Instance.LoadedCustomLDrawModels = LoadedFile.CustomModelDic;
        _connectivityDatabaseService.UpdateLoadedFileCustomPhysics(LoadedFile.CustomConnectivityDic);
        _colliderDatabaseService.UpdateLoadedFileCustomPhysics(LoadedFile.CustomColliderDic);

        LDrawPathLibrary.Instance.customNameToPathTypeMap = LoadedFile.CustomNameToPathTypeMap;
    }

    /// <summary>
    /// Saves to the file's current FilePath; a null path takes the Untitled naming route of the
    /// overload.
    /// </summary>
    public void saveModelToLocalFileSystem()
    {
        if (LoadedFile != null)
        {
            saveModelToLocalFileSystem(LoadedFile.FilePath);
        }
    }

    /// <summary>
    /// Saves as a zip archive with an .io extension. A null path picks the first free name of the
    /// form Untitled.io, Untitled_1.io, Untitled_2.io and so on in the user home directory. The old
    /// file is kept as a .backup copy until the new archive has been written, and is moved back to
    /// its own name when the write fails.
    /// </summary>
    public void saveModelToLocalFileSystem(string newFilePath, LDrawFile targetFile = null)
    {
        if (targetFile == null)
        {
            targetFile = LoadedFile;
        }
        if (targetFile != null)
        {
            // The sweep runs only for the loaded file because removeGabageSubModels always works
            // on LoadedFile, not on targetFile.
            if (ReferenceEquals(targetFile, LoadedFile) && targetFile.SubModels.Count > 0)
            {
                removeGabageSubModels();
            }

            if (newFilePath == null)
            {
                newFilePath = _studioPathInfoManager.DefaultUserHomeDirectory + "Untitled.io";
                int untitledCount = 0;
                while (File.Exists(newFilePath))
                {
                    untitledCount++;
                    newFilePath = _studioPathInfoManager.DefaultUserHomeDirectory + "Untitled_" + untitledCount + ".io";
                }
            }

            // The extension test ignores case, so "car.IO" is kept as is and "car.txt" becomes
            // "car.txt.io".
            if (!newFilePath.ToLower().EndsWith(".io"))
            {
                newFilePath += ".io";
            }
            
            // FilePath is changed before any writing, so it keeps the new path even if the write
            // below fails.
            targetFile.FilePath = newFilePath;

            // Only update when the targetFile is the current one.
            if (GameWorld.Current != null && ReferenceEquals(targetFile, LoadedFile))
            {
                Camera originCamera = null;
                if (ViewportsManager.Instance.CurrentViewport != null)
                {
                    originCamera = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
                    // The bounding box drawer is switched off so it is not captured in the
                    // thumbnail, and switched back on after rendering.
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = false;

                }

                // The thumbnail render target matches the current screen size.
                RenderTexture targetRT = RenderTextureGenerator.generateRenderTexture(Screen.width, Screen.height, 8, 24, FilterMode.Trilinear);
                
                targetFile.ActiveModel.IsSubModel = true;

                CameraControlInfo ldrawFileCameraControlInfo = null;
                if (ViewportsManager.Instance.CurrentViewport != null)
                {
                    ldrawFileCameraControlInfo = new CameraControlInfo();
                    // The orbit camera state is copied so the thumbnail is taken from the current
                    // view; with no viewport the info stays null.
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(ldrawFileCameraControlInfo);
                }
                byte[] bytes = RenderTextureWorld.Current.RenderToByte(targetFile.ActiveModel, targetRT, false, ldrawFileCameraControlInfo, originCamera);
                targetFile.ThumbnailBytes = bytes;

                // The render texture is released as soon as the bytes are read out.
                targetRT.Release();

                if (ViewportsManager.Instance.CurrentViewport != null)
                {
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = true;
                }

            }

            try
            {
                // A stale backup is removed first, then the existing file is renamed to the
                // backup; a permission error here stops the save before anything is written.
                if (File.Exists(newFilePath + ".backup"))
                {
                    File.Delete(newFilePath + ".backup");
                }
                if (File.Exists(newFilePath))
                {
                    File.Move(newFilePath, newFilePath + ".backup");
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                HandleUnauthorizedException(ex);
                return;
            }

            try
            {
                // If zip.Save throws anything other than UnauthorizedAccessException, the
                // exception propagates, and the zip is not disposed.
                var zip = GetZipFileForLDrawFile(targetFile);
                zip.Save(newFilePath);
                zip.Dispose();

                // The saved path goes to the top of the recent list on success only.
                _preferences.RecentlyOpenedModels.addModel(targetFile.FilePath, true);
                // The file ends marked unmodified; the intermediate true assignment runs the
                // setter with each value in turn.
                targetFile.IsModified = true;
                targetFile.IsModified = false;

                // Deleting the backup on success means the finally block below finds none and
                // leaves the new file in place.
                if (File.Exists(newFilePath + ".backup"))
                {
                    File.Delete(newFilePath + ".backup");
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                HandleUnauthorizedException(ex);
            }
            finally
            {
                // The backup is left only when the new archive was not saved; the old file goes
                // back to its own name.
                if (File.Exists(newFilePath + ".backup"))
                {
                    File.Move(newFilePath + ".backup", newFilePath, true);
                }
            }
        }
    }


    /// <summary>
    /// Logs the exception and shows the permission dialog; callers return or stop after calling it.
    /// </summary>
    private void HandleUnauthorizedException(UnauthorizedAccessException ex)
    {
        Debug.LogError(ex);
        OkayWindow.Instantiate("Fail to save this model. \nYou need administrator permission to save model to this folder.", "Save");
    }

    private void HandleUnknownSaveException(Exception ex)
    {
        Debug.LogException(ex);
        OkayWindow.Instantiate("Fail to save this model due to unknown error. \nPlease report a bug if the problem persists.", "Save");
    }

    /// <summary>
    /// Writes a .mo zip of the loaded file with two LDraw texts, a 1024 by 768 thumbnail, an error
    /// part list and file info. It also points LoadedFile.FilePath at the .mo path and adds it to
    /// the recent list.
    /// </summary>
    public void exportModelToLocalFileSystemAsMosaic(string newFilePath)
    {
        if (LoadedFile != null)
        {
            if (LoadedFile.SubModels.Count > 0)
            {
                removeGabageSubModels();
            }

            if (newFilePath == null)
            {
                // A null path saves to Untitled.mo in the home directory, replacing any file of
                // that name via the backup step.
                newFilePath = _studioPathInfoManager.DefaultUserHomeDirectory + "Untitled.mo";
            }

            if (!newFilePath.ToLower().EndsWith(".mo"))
            {
                newFilePath += ".mo";
            }
            LoadedFile.FilePath = newFilePath;
            LoadedFile.ActiveModel.IsSubModel = true;

            // Any exception while preparing the backup, not only a permission error, shows the
            // permission dialog and ends the export.
            try
            {
                if (File.Exists(newFilePath + ".backup"))
                {
                    File.Delete(newFilePath + ".backup");
                }
                if (File.Exists(newFilePath))
                {
                    File.Move(newFilePath, newFilePath + ".backup");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                OkayWindow.Instantiate("Fail to save this model. \nYou need administrator permission to save model to this folder.", "Save");
                return;
            }

            // The thumbnail size is fixed rather than taken from the screen.
            RenderTexture targetRT = RenderTextureGenerator.generateRenderTexture(1024, 768, 8, 24, FilterMode.Trilinear);
            CameraControlInfo ldrawFileCameraControlInfo = new CameraControlInfo();
            // The current viewport is read without a null check, so a viewport must exist when
            // this export runs.
            ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(ldrawFileCameraControlInfo);
            byte[] bytes = RenderTextureWorld.Current.RenderToByte(LoadedFile.ActiveModel,
                targetRT,
                false,
                ldrawFileCameraControlInfo,
                null);

            try
            {
                using (ZipFile zip = new ZipFile(newFilePath))
                {
                    bool embedCustomLDrawParts = false;
                    zip.AlternateEncoding = Encoding.UTF8;
                    // model.ldr holds the plain text without embedded custom parts.
                    zip.AddEntry("model.ldr", LoadedFile.Write(embedCustomLDrawParts, true)
                        , Encoding.UTF8);

                    embedCustomLDrawParts = true;
                    // model2.ldr comes from a copy of the loaded file so embedding the parts
                    // library does not change the loaded file.
                    LDrawFile file = new LDrawFile(LoadedFile);
                    zip.AddEntry("model2.ldr",
                    file.writeWithEmbeddingPartsLibrary(embedCustomLDrawParts)
                    , Encoding.UTF8);

                    zip.AddEntry("thumbnail.png", bytes);

                    // Each part name whose model resolves to a null model is listed once with code
                    // -1; two instances of an unresolved "abc.dat" give one entry for "abc.dat".
                    List<LDrawPart> partsListOut = ModelInfoWindow.partsoutModel(LoadedFile.ActiveModel);
                    Dictionary<string, int> errorDict = new Dictionary<string, int>();
                    foreach (LDrawPart part in partsListOut)
                    {
                        if (part.Model.isNullModel)
                        {
                            if (!errorDict.ContainsKey(part.PartName))
                            {
                                errorDict.Add(part.PartName, -1);
                            }
                        }
                    }
                    List<ErrorDataDT> errorList = new List<ErrorDataDT>();
                    foreach (string blItemNo in errorDict.Keys)
                    {
                        ErrorDataDT errorData = new ErrorDataDT();
                        errorData.blItemNo = blItemNo;
                        errorData.errorCode = errorDict[blItemNo];
                        errorList.Add(errorData);
                    }
                    zip.AddEntry("errorPartList.err", JsonConvert.SerializeObject(errorList));

                    zip.AddEntry(".info", GenerateFileInfoString(LoadedFile));

                    zip.Save(newFilePath);
                }
                _preferences.RecentlyOpenedModels.addModel(LoadedFile.FilePath, true);

                // The dirty flag is set and then cleared, so the file ends marked clean after
                // passing through the modified state.
                _loadedFileServiceSetter.SetLoadedFileDirty(true);
                _loadedFileServiceSetter.SetLoadedFileDirty(false);
                if (File.Exists(newFilePath + ".backup"))
                {
                    File.Delete(newFilePath + ".backup");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                try
                {
                    // On failure the backup is moved back only when no new file exists at the
                    // path; a partly written file is left and the backup stays beside it.
                    if (!File.Exists(newFilePath))
                    {
                        File.Move(newFilePath + ".backup", newFilePath);
                    }

                }

                catch (Exception ex2)
                {
                    Debug.LogException(ex2);
                }
            }

            targetRT.Release();
        }
    }

    /// <summary>
    /// Records the client version, the parts database version and the active model's brick count,
    /// or 0 when the file has no active model.
    /// </summary>
    public string GenerateFileInfoString(LDrawFile ldrawFile)
    {
        var studioFileInfo = new StudioFileInfo
        {
            Version = _studioVersionInfoService.ClientVersionInfo,
            PartsDBVersion = _studioVersionInfoService.PartsDBVersion,
            PartCount = ldrawFile.ActiveModel?.TotalBricks ?? 0
        };

        return _studioFileInfoService.WriteFileInfoToString(studioFileInfo);
    }

    /// <summary>
    /// Renders a thumbnail into file.ThumbnailBytes, builds the same archive as a save, and returns
    /// it as a memory stream at position 0. Any exception is logged and Stream.Null is returned
    /// instead.
    /// </summary>
    public Stream GetStreamForLDrawFile(LDrawFile file)
    {
        try
        {
            var ms = new MemoryStream();
            Camera originCamera = null;
            if (ViewportsManager.Instance.CurrentViewport != null)
            {
                originCamera = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
                ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = false;
            }
            RenderTexture targetRT = RenderTextureGenerator.generateRenderTexture(Screen.width, Screen.height, 8, 24, FilterMode.Trilinear);
            CameraControlInfo ldrawFileCameraControlInfo = null;
            if (ViewportsManager.Instance.CurrentViewport != null)
            {
                ldrawFileCameraControlInfo = new CameraControlInfo();
                ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(ldrawFileCameraControlInfo);
            }
            byte[] bytes = RenderTextureWorld.Current.RenderToByte(file.ActiveModel, targetRT, false, ldrawFileCameraControlInfo, originCamera);
            file.ThumbnailBytes = bytes;
            targetRT.Release();
            if (ViewportsManager.Instance.CurrentViewport != null)
            {
                originCamera = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
                ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = true;
            }

            // The zip is disposed when the method leaves, after saving into the memory stream; the
            // stream itself is not disposed and belongs to the caller.
            using var zip = GetZipFileForLDrawFile(file);
            zip.Save(ms);
            // Rewinding lets the caller read the archive from its start.
            ms.Position = 0;
            return ms;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            return Stream.Null;
        }
    }

    /// <summary>
    /// Builds the .io archive in memory: LDraw texts, an LXFML export, instruction data, reference
    /// images, custom parts with their physics files, the thumbnail, an error list and file info.
    /// The returned ZipFile belongs to the caller, who must save and dispose it.
    /// </summary>
    public ZipFile GetZipFileForLDrawFile(LDrawFile targetFile)
    {
        var zip = new ZipFile();
        bool embedCustomLDrawParts = false;

        // model.ldr and modelv2.ldr differ only in the second argument to Write.
        zip.AddEntry("model.ldr", targetFile.Write(embedCustomLDrawParts, true), Encoding.UTF8);
        using var ms = new MemoryStream();
        // The LXFML document is saved into a memory stream whose bytes become model.lxfml.
        _ldrawConverters.First(c => c.LXFMLVersion == LXFMLVersion.Version7_0).ConvertLDrawToLXFML(targetFile, targetFile.ActiveModel.ModelName).Save(ms);
        zip.AddEntry("model.lxfml", ms.ToArray());
        ms.Close();

        zip.AddEntry("modelv2.ldr", targetFile.Write(embedCustomLDrawParts, false), Encoding.UTF8);

        embedCustomLDrawParts = true;
        // Embedding the parts library works on a copy, so targetFile itself is not changed by
        // model2.ldr.
        LDrawFile file = new LDrawFile(targetFile);
        zip.AddEntry("model2.ldr",
        file.writeWithEmbeddingPartsLibrary(embedCustomLDrawParts), Encoding.UTF8);

        if (targetFile.InsData != null)
        {
            // For a file other than the loaded one, the step item manager is rebuilt for that file
            // before UpdateFromLDrawStep and rebuilt again for the loaded file afterwards, so the
            // update reads the right file's steps.
            if (!ReferenceEquals(targetFile, LoadedFile))
            {
                Ins_StepItemDataManager.Instance.RebuildOnModelOpen(targetFile);
            }
            targetFile.InsData.UpdateFromLDrawStep(targetFile);
            if (!ReferenceEquals(targetFile, LoadedFile))
            {
                Ins_StepItemDataManager.Instance.RebuildOnModelOpen();
            }
            targetFile.InsData.ReBuildImageResources();

            // Null image data is skipped; an entry that fails to add, such as one with a duplicate
            // name, has its key and value logged and is left out.
            foreach (var kv in targetFile.InsData.ImageResources.ImageIdToDataDic)
            {
                try
                {
                    if (kv.Value != null)
                        zip.AddEntry(kv.Key, kv.Value);
                }
                catch
                {
                    Debug.Log(kv.Key);
                    Debug.Log(kv.Value);
                }
            }
            zip.AddEntry("model.ins", targetFile.InsData.write());
        }

        //references.
        if (targetFile.ReferenceImages.Count > 0)
        {
            JArray referenceArray = new JArray();

            // Image bytes are stored once per distinct ImageName, but every reference gets its own
            // JSON entry; two references to "a.png" give one image file and two JSON items.
            HashSet<string> usedImageNames = new HashSet<string>();

            foreach (var refImage in targetFile.ReferenceImages)
            {
                if (usedImageNames.Add(refImage.ImageName))
                {
                    zip.AddEntry($"ReferenceImages/{refImage.ImageName}", refImage.TextureData);
                }
                JToken jtoken = JToken.FromObject(refImage);
                referenceArray.Add(jtoken);
            }
            zip.AddEntry("referenceImages.json", referenceArray.ToString());
        }

        // Parts from the top-level expansion of SubModels[0] whose models are neither saved
        // sub-models nor mapped LDraw parts are custom models; each distinct model is queued once.
        List<LDrawPart> partsListOut = ModelInfoWindow.partsoutModel(targetFile.SubModels[0]);
        Queue<LDrawModel> customSubModelQueue = new Queue<LDrawModel>();
        for (int i = 0; i < partsListOut.Count; ++i)
        {
            LDrawPart part = partsListOut[i];
            if (!part.Model.IsSavedAsSubModel && PartIdInfoManager.Instance.GetMappingInfoFromLDraw(part.PartName) == null)
            {
                if (!customSubModelQueue.Contains(part.Model))
                    customSubModelQueue.Enqueue(part.Model);
            }
        }

        // Add submodels of inserted submodels.
        if (customSubModelQueue.Count != 0)
        {
            var allSubModels = new HashSet<LDrawModel>();

            // Breadth-first walk: each dequeued custom model is recorded, and its parts' custom
            // models are queued unless already queued or recorded, so shared and nested models are
            // written once.
            while (customSubModelQueue.Count != 0)
            {
                LDrawModel customModel = customSubModelQueue.Dequeue();

                // When the library holds a model of the same file name, that library instance
                // replaces the one referenced by the part.
                if (ModelLibrary.Instance.isModelLoaded(customModel.FileName, false))
                {
                    customModel = ModelLibrary.Instance.getModelForFileName(customModel.FileName, false);
                }

                if (!allSubModels.Contains(customModel))
                {
                    allSubModels.Add(customModel);
                }

                foreach (LDrawStep step in customModel.Steps)
                {
                    foreach (LDrawPrimitive prim in step.SubPrimitives)
                    {
                        if (prim is LDrawPart)
                        {
                            LDrawPart part = prim as LDrawPart;
                            if (!part.Model.IsSavedAsSubModel && !customSubModelQueue.Contains(part.Model)
                                && !allSubModels.Contains(part.Model))
                                customSubModelQueue.Enqueue(part.Model);
                        }
                    }
                }
            }

            foreach (var cm in allSubModels)
            {
                // Parts and unknown types go to CustomParts/, P to CustomParts/p/ and Parts_S to
                // CustomParts/s/; an entry already present skips this model, including its physics
                // files.
                switch (cm.ModelType)
                {
                    case LDrawPathLibrary.PathType.Parts:
                        if (zip.ContainsEntry("CustomParts/" + cm.FileName))
                            continue;
                        zip.AddEntry("CustomParts/" + cm.FileName, cm.write(false));
                        break;
                    case LDrawPathLibrary.PathType.P:
                        if (zip.ContainsEntry("CustomParts/p/" + cm.FileName))
                            continue;
                        zip.AddEntry("CustomParts/p/" + cm.FileName, cm.write(false));
                        break;
                    case LDrawPathLibrary.PathType.Parts_S:
                        if (zip.ContainsEntry("CustomParts/s/" + cm.FileName))
                            continue;
                        zip.AddEntry("CustomParts/s/" + cm.FileName, cm.write(false));
                        break;
                    default:
                        if (zip.ContainsEntry("CustomParts/" + cm.FileName))
                            continue;
                        zip.AddEntry("CustomParts/" + cm.FileName, cm.write(false));
                        break;
                }

                MemoryStream connectivityMemoryStream = null;
                BinaryWriter connectivityBinaryWriter = null;
                var connList = cm.ConnectivityList;
                // Connectivity is written in binary by the writer registered for ConnectivityFile;
                // "3001.dat" becomes "CustomParts/connectivity/3001.conn". Replace changes every
                // ".dat" in the name, not only a trailing one.
                if (connList != null)
                {
                    var connFile = new ConnectivityFile
                    {
                        ConnectivityList = connList
                    };
                    connectivityMemoryStream = new MemoryStream();
                    connectivityBinaryWriter = new BinaryWriter(connectivityMemoryStream);
                    _physicsWriterMap.TryGetWriter(typeof(ConnectivityFile),
                        out var writer);
                    writer.WriteToBinary(connFile, connectivityBinaryWriter);
                    connectivityBinaryWriter.Flush();

                    zip.AddEntry("CustomParts/connectivity/" + cm.FileName.Replace(".dat", ".conn"),
                    connectivityMemoryStream.ToArray());
                    connectivityBinaryWriter.Close();
                    connectivityMemoryStream.Close();
                }

                var colliderList = cm.ColliderList;
                // Colliders are written as UTF-8 text by the writer registered for ColliderFile,
                // under the same name with ".dat" replaced by ".col".
                if (colliderList != null)
                {
                    var colliderFile = new ColliderFile
                    {
                        ColliderList = colliderList
                    };
                    var sb = new StringBuilder();
                    _physicsWriterMap.TryGetWriter(typeof(ColliderFile),
                        out var writer);
                    writer.WriteToString(colliderFile, sb);
                    connectivityBinaryWriter?.Flush();

                    zip.AddEntry("CustomParts/collider/" + cm.FileName.Replace(".dat", ".col"),
                    Encoding.UTF8.GetBytes(sb.ToString()));
                    connectivityBinaryWriter?.Close();
                }
            }
        }


        // The thumbnail is added only when one was rendered before, as the save and stream methods
        // do.
        if (targetFile.ThumbnailBytes != null)
        {
            zip.AddEntry("thumbnail.png", targetFile.ThumbnailBytes);
        }

        // Same error list rule as the mosaic export: each unresolved part name appears once with
        // code -1.
        Dictionary<string, int> errorDict = new Dictionary<string, int>();
        foreach (LDrawPart part in partsListOut)
        {
            if (part.Model.isNullModel)
            {
                if (!errorDict.ContainsKey(part.PartName))
                {
                    errorDict.Add(part.PartName, -1);
                }
            }
        }
        List<ErrorDataDT> errorList = new List<ErrorDataDT>();
        foreach (string blItemNo in errorDict.Keys)
        {
            ErrorDataDT errorData = new ErrorDataDT();
            errorData.blItemNo = blItemNo;
            errorData.errorCode = errorDict[blItemNo];
            errorList.Add(errorData);
        }
        zip.AddEntry("errorPartList.err", JsonConvert.SerializeObject(errorList));

        zip.AddEntry(".info", GenerateFileInfoString(targetFile));

        return zip;
    }

    /// <summary>
    /// An .ldr target gets the whole file as one text; an .mpd target writes the main model to the
    /// chosen path and every other sub-model to its own file in the same folder. Errors are only
    /// logged.
    /// </summary>
    public void exportModelToLocalFileSystemAsLDraw(string newFilePath)
    {
        if (LoadedFile != null)
        {
            if (LoadedFile.SubModels.Count > 0)
            {
                removeGabageSubModels();
            }

            if (newFilePath == null)
            {
                newFilePath = _studioPathInfoManager.DefaultUserHomeDirectory + "Untitled.ldr";
            }

            // Names ending in .ldr or .mpd are kept; anything else gets .ldr appended.
            if (!newFilePath.ToLower().EndsWith(".ldr") && !newFilePath.ToLower().EndsWith(".mpd"))
            {
                newFilePath += ".ldr";
            }

            try
            {
                LDrawFile modelForSaving = new LDrawFile(LoadedFile);
                bool embedCustomLDrawParts = false;
                if (newFilePath.ToLower().EndsWith(".mpd"))
                {
                    Dictionary<string, string> oldFileNameByNewFileName = new Dictionary<string, string>();
                    List<LDrawModel> renamedModels = new List<LDrawModel>();
                    renamedModels.AddRange(LoadedFile.SubModels);
                    // Sub-models from index 1 whose names lack .ldr are renamed with .ldr
                    // appended, for example "wing" to "wing.ldr", and the old name is remembered
                    // so it can be restored after writing.
                    for (int i = 1; i < renamedModels.Count; ++i)
                    {
                        if (!renamedModels[i].FileName.EndsWith(".ldr"))
                        {
                            string newFileName = renamedModels[i].FileName + ".ldr";
                            oldFileNameByNewFileName.Add(newFileName, renamedModels[i].FileName);
                            renameModel(renamedModels[i], newFileName);
                        }
                    }
                    for (int i = 0; i < LoadedFile.SubModels.Count; ++i)
                    {
                        if (i == 0)
                        {
                            File.WriteAllText(newFilePath, LoadedFile.SubModels[0].write(embedCustomLDrawParts));
                        }
                        else
                        {
                            // Each extra sub-model's path is formed by replacing the chosen file
                            // name within the target path with the sub-model's file name.
                            File.WriteAllText(newFilePath.Replace(LDrawPathLibrary.extractFileNameFromPath(newFilePath),
                                LoadedFile.SubModels[i].FileName), LoadedFile.SubModels[i].write(embedCustomLDrawParts));
                        }
                    }

                    // restore renamed model name
                    for (int i = 1; i < renamedModels.Count; ++i)
                    {
                        if (oldFileNameByNewFileName.TryGetValue(renamedModels[i].FileName, out string oldFileName))
                        {
                            renameModel(renamedModels[i], oldFileName);
                        }
                    }
                }
                else
                {
                    File.WriteAllText(newFilePath, modelForSaving.Write(embedCustomLDrawParts, true));
                }
                _preferences.RecentlyOpenedModels.addModel(newFilePath, true);
            }

            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }

    public void ClearLoadedFile()
    {
#pragma warning disable CS0618 // 형식 또는 멤버는 사용되지 않습니다.
        _loadedFileServiceSetter.ClearLoadedFile();
#pragma warning restore CS0618 // 형식 또는 멤버는 사용되지 않습니다.
    }

    /// <summary>
    /// Writes a parts list as comma-separated, or tab-separated for a .tsv name, with one row per
    /// distinct part, then a blank row and a totals row. targetModel defaults to the active model.
    /// </summary>
    public void exportPartsListToLocalFileSystemAsCSV(string newFilePath, LDrawModel targetModel = null)
    {
        if (LoadedFile == null)
            return;

        if (newFilePath == null)
        {
            newFilePath = _studioPathInfoManager.DefaultUserHomeDirectory + "Untitled.csv";
        }
        if (!newFilePath.ToLower().EndsWith(".csv") && !newFilePath.ToLower().EndsWith(".tsv"))
        {
            newFilePath += ".csv";
        }

        // The separator is chosen from the extension after any .csv has been appended, so only an
        // explicit .tsv name gives tabs.
        string seperator = ",";

        if (newFilePath.ToLower().EndsWith(".tsv"))
        {
            seperator = "\t";
        }

        List<LDrawPart> rawPartsList = ModelInfoWindow.partsoutModel(targetModel == null ? LoadedFile.ActiveModel : targetModel);

        // Quantities come from calculateQtyOfPart keyed by part; the HashSet below then reduces
        // the raw list to one entry per part as LDrawPart equality defines it.
        Dictionary<LDrawPart, int> quantityDictofParts = ModelInfoWindow.calculateQtyOfPart(rawPartsList);

        List<LDrawPart> actualList = new List<LDrawPart>(new HashSet<LDrawPart>(rawPartsList));
        // Rows are ordered by PartName using String.Compare, which is culture-sensitive.
        actualList.Sort(delegate (LDrawPart x, LDrawPart y) { return String.Compare(x.PartName, y.PartName); });

        StringBuilder sbuilder = new StringBuilder();
        if (seperator == ",")
        {
            sbuilder.Append("BLItemNo,ElementId,LdrawId,PartName,BLColorId,LDrawColorId,ColorName,ColorCategory,Qty,Weight\n");
        }
        else
        {
            sbuilder.Append("BLItemNo\tElementId\tLdrawId\tPartName\tBLColorId\tLDrawColorId\tColorName\tColorCategory\tQty\tWeight\n");
        }

        float totalWeight = 0;
        bool isTotalWeightContainsNullInfo = false;
        int totalQty = 0;
        foreach (LDrawPart part in actualList)
        {
            int curQty = 0;
            if (quantityDictofParts.TryGetValue(part, out curQty))
            {
                if (part.Model.IsBLItem)
                {
                    // The lookup key joins model name and BrickLink colour id, for example
                    // "3001_11".
                    string key = $"{part.Model.ModelName}_{part.LDrawColor.BLColorID}";
                    ElementInfo elementInfo = null;
                    // Without element info, a new record gets its weight from the meta info
                    // manager; a weight of 0 marks the total weight as incomplete.
                    if (!PartIdInfoManager.Instance.blItemToElementInfoDic.TryGetValue(key, out elementInfo))
                    {
                        double weight = BLBrickMetaInfoManager.Instance.GetWeightInfo(part.Model.ModelName);
                        elementInfo = new ElementInfo();
                        elementInfo.weight = weight.ToString() ?? "";

                        if (weight == 0)
                        {
                            isTotalWeightContainsNullInfo = true;
                        }

                    }

                    string description = part.Model.Description;

                    // Only comma-separated output quotes a description that contains a comma;
                    // tab-separated output writes it unchanged.
                    if (seperator == "," && description.Contains(","))
                    {
                        description = "\"" + description + "\"";
                    }

                    sbuilder.Append($"{part.Model.ModelName}{seperator}" +
                        $"{elementInfo.elementId}{seperator}" +
                        $"{part.Model.OriginalFilenameIfExist}{seperator}" +
                        $"{description}{seperator}" +
                        $"{part.LDrawColor.BLColorID}{seperator}" +
                        $"{part.ColorCode}{seperator}" +
                        $"{part.LDrawColor.ColorName}{seperator}" +
                        $"{part.LDrawColor.CategoryName}{seperator}" +
                        $"{curQty}{seperator}" +
                        $"{elementInfo.weight}");


                    // The weight text is parsed and multiplied by the quantity, so weight "2.5"
                    // with quantity 4 adds 10 to the total.
                    if (elementInfo.weight != null)
                    {
                        totalWeight += float.Parse(elementInfo.weight) * curQty;
                    }
                    else
                    {
                        isTotalWeightContainsNullInfo = true;
                    }

                    // Only BrickLink item rows add to the total quantity.
                    totalQty += curQty;
                }
                else
                {
                    // Non-BL rows leave the item number, element id, BL colour and weight columns
                    // empty, and quote a description as BL rows do. They mark the total weight as
                    // incomplete.
                    sbuilder.Append($"{ seperator}{seperator}{part.Model.OriginalFilenameIfExist}{seperator}" +
                        $"{(seperator == "," && part.Model.Description.Contains(",") ? "\"" + part.Model.Description + "\"" : part.Model.Description)}{seperator}{seperator}" +
                        $"{part.ColorCode}{seperator}" +
                        $"{part.LDrawColor.ColorName}{seperator}" +
                        $"{part.LDrawColor.CategoryName}{ seperator}" +
                        $"{curQty}{ seperator}");
                    isTotalWeightContainsNullInfo = true;
                }

                sbuilder.Append("\n");
            }
        }

        // Footer: a blank row, a label row and a value row; " +a" follows the weight when any
        // weight was missing, as in "12,30.5 +a".
        if (seperator == ",")
        {
            sbuilder.Append(",,,,,,,,,\n");
            sbuilder.Append($"Total qty,Total Weight,,,,,,,,\n");
            sbuilder.Append($"{totalQty},{totalWeight}{(isTotalWeightContainsNullInfo ? " +a" : "")},,,,,,,,\n");
        }
        else
        {
            // Tab output builds the same three rows with every comma turned into the separator.
            sbuilder.Append($",,,,,,,,,\n".Replace(",", seperator));
            sbuilder.Append($"Total qty,Total Weight,,,,,,,,\n".Replace(",", seperator));
            sbuilder.Append($"{totalQty},{totalWeight}{(isTotalWeightContainsNullInfo ? " +a" : "")},,,,,,,,\n".Replace(",", seperator));
        }

        try
        {
            // A write failure is logged only; the caller gets no error.
            File.WriteAllText(newFilePath, sbuilder.ToString());
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// A null path becomes Untitled.dae in the home directory and .dae is appended when missing;
    /// both change config.filePath. The current viewport's raycast camera supplies the camera
    /// information, so a viewport must exist.
    /// </summary>
    public async UniTask ExportModelToLocalFileSystemAsCollada(ColladaExportConfig config)
    {
        if (LoadedFile == null)
        {
            Debug.LogException(new Exception("File was not loaded when trying to Export to Collada file."));

            return;
        }

        if (LoadedFile.SubModels.Count > 0)
        {
            removeGabageSubModels();
        }

        if (config.filePath == null)
        {
            config.filePath = _studioPathInfoManager.DefaultUserHomeDirectory + "Untitled.dae";
        }

        if (!config.filePath.ToLower().EndsWith(".dae"))
        {
            config.filePath += ".dae";
        }

        var cameraInfo = new CameraInformation(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera);

        await _colladaExportService.ExportColladaAsync(config.filePath, LoadedFile, cameraInfo, config.CW, config.rightHanded, config.includeStudLogo);
    }

    /// <summary>
    /// With no config passed, the preferences' renderer config is used after the render preferences
    /// are flushed into it, which changes that shared object.
    /// </summary>
    public async UniTask ExportModelAsColladaForEyesightAsync(string daeFilePath, LDrawFile ldrawFile, KOGRendererConfig kogConfig, CameraInformation cameraInformation, bool reportProgress = true)
    {
        if (kogConfig == null)
        {
            kogConfig = _preferences.KOGRendererConfig;
            _preferences.RenderPref.FlushToKOGConfig(kogConfig);
        }
        await _colladaExportService.ExportColladaForRenderAsync(daeFilePath, ldrawFile, cameraInformation, kogConfig, reportProgress);
    }

    /// <summary>
    /// Marks the exporter as POV, registers it in the list and the target map, appends .pov to
    /// povPath, then steps the exporter's enumerator. Dictionary.Add throws if this exporter is
    /// already registered. A null file registers nothing but still sets isPov.
    /// </summary>
    public IEnumerator exportPOVModelToLocalFileSystem(PovExporter povExporter, LDrawFile ldrawFile, bool isImmediate)
    {
        povExporter.povStat.isPov = true;
        PovConfig conf = povExporter.conf;

        if (ldrawFile != null)
        {
            string ext = ".pov";
            if (ldrawFile.SubModels.Count > 0)
            {
                removeGabageSubModels();
            }

            if (isImmediate)
            {
                PovCreating = povExporter;
            }
            povExporters.Add(povExporter);
            povExportTargetFiles.Add(povExporter, conf.filePath);
            PovExporter.log(PovExporter.LogType.Test, "new pov exporter added = " + povExporters.Count);
            if (!conf.povPath.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
            {
                conf.povPath += ext;
            }

            IEnumerator doPovProcess = povExporter.doPovExport(ldrawFile);
            // Each value the inner enumerator yields is passed on, so a coroutine runner driving
            // this method drives the export too.
            while (doPovProcess.MoveNext())
            {
                yield return doPovProcess.Current;
            }
        }
    }

    /// <summary>
    /// Same registration as the POV export, but the extension comes from conf.ImageFormat and is
    /// appended to filePath. The target map receives filePath before that extension is added.
    /// </summary>
    public IEnumerator exportImageToLocalFileSystem(PovExporter povExporter, LDrawFile ldrawFile, bool isImmediate)
    {
        povExporter.povStat.isPov = false;
        PovConfig conf = povExporter.conf;

        if (ldrawFile != null)
        {
            string ext = conf.ImageFormat;
            if (ldrawFile.SubModels.Count > 0)
            {
                removeGabageSubModels();
            }

            if (isImmediate)
            {
                PovCreating = povExporter;
            }
            povExporters.Add(povExporter);
            povExportTargetFiles.Add(povExporter, conf.filePath);
            PovExporter.log(PovExporter.LogType.Test, "new pov exporter added = " + povExporters.Count);
            if (!conf.filePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
            {
                conf.filePath += ext;
            }

            IEnumerator doImageProcess = povExporter.doImageExport(ldrawFile);

            while (doImageProcess.MoveNext())
            {
                yield return doImageProcess.Current;
            }
        }
    }

    /// <summary>
    /// Keeps only sub-models reachable from SubModels[0] through parts whose models are saved as
    /// sub-models; the list is rebuilt from the reached set. If main uses A, A uses B and C is
    /// unused, C is dropped.
    /// </summary>
    public void removeGabageSubModels()
    {
        // Sweep out garbage sub-models with breadth-first search
        if (LoadedFile == null)
            return;
        if (LoadedFile.SubModels.Count == 0)
            return;

        Queue<LDrawModel> processQueue = new Queue<LDrawModel>();
        HashSet<LDrawModel> retSet = new HashSet<LDrawModel>();

        processQueue.Enqueue(LoadedFile.SubModels[0]);
        while (processQueue.Count != 0)
        {
            LDrawModel curModel = processQueue.Dequeue();
            retSet.Add(curModel);
            if (curModel.SubLDrawPartsList != null)
            {
                foreach (LDrawPart subPart in curModel.SubLDrawPartsList)
                {
                    // A model already reached or waiting in the queue is not queued again, so
                    // cycles and shared sub-models end the walk.
                    if (subPart.Model.IsSavedAsSubModel && !retSet.Contains(subPart.Model)
                        && !processQueue.Contains(subPart.Model))
                    {
                        processQueue.Enqueue(subPart.Model);
                    }
                }
            }
        }
        LoadedFile.SubModels.Clear();
        LoadedFile.SubModels.AddRange(retSet);
    }

    /// <summary>
    /// Gives the part a copy of its model, registers the copy with the file and returns it, so
    /// later edits to the copy do not reach other instances of the original.
    /// </summary>
    public LDrawModel unlinkFromSubModel(LDrawFile targetFile, LDrawPart part)
    {
        LDrawModel unlinkedModel = new LDrawModel(targetFile, part.Model, false, true);
        linkAPartToSubModel(part, unlinkedModel);
        targetFile.AddSubModel(unlinkedModel, true);
        unlinkedModel.notifyModified();
        return unlinkedModel;
    }

    /// <summary>
    /// For each listed part whose model is not mainModel, finds a transform that lays its model's
    /// parts onto mainModel's, then relinks the part to mainModel and corrects its transform so its
    /// content keeps its place. Unlike linkSubModels it never refuses: without a full position
    /// match it falls back to aligning one part.
    /// </summary>
    public void forceLinkSubModels(LDrawFile targetFile, LDrawModel mainModel, List<LDrawPart> partList)
    {
        Dictionary<LDrawPart, Matrix4x4> linkableTransformMatrixDict = new Dictionary<LDrawPart, Matrix4x4>();
        Dictionary<string, List<LDrawPart>> subModelPartListByKey = new Dictionary<string, List<LDrawPart>>();
        Dictionary<string, List<LDrawPart>> mainModelPartListByKey = new Dictionary<string, List<LDrawPart>>();
        List<LDrawPart> virtualPartList = new List<LDrawPart>();
        List<LDrawPart> sortedMainModelPartList = new List<LDrawPart>();

        List<LDrawPart> partListInDict;

        // Parts of the main model are grouped by generateKey so groups can be matched to the other
        // model's groups.
        foreach (var mainPart in mainModel.SubLDrawPartsList)
        {
            string key = mainPart.generateKey();
            if (!mainModelPartListByKey.TryGetValue(key, out partListInDict))
            {
                partListInDict = new List<LDrawPart>();
                mainModelPartListByKey.Add(key, partListInDict);
            }

            partListInDict.Add(mainPart);
        }

        sortedMainModelPartList.AddRange(mainModel.SubLDrawPartsList);
        // Sorting by x, y and z within a 0.01 tolerance, then by name, gives a canonical order so
        // matching parts of two models sit at the same index.
        sortedMainModelPartList.Sort((x, y) =>
       {
           int comparedInt = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);

           if (comparedInt != 0)
           {
               return comparedInt;
           }
           comparedInt = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
           if (comparedInt != 0)
           {
               return comparedInt;
           }
           comparedInt = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);

           if (comparedInt != 0)
           {
               return comparedInt;
           }

           return x.PartName.CompareTo(y.PartName);
       });

        foreach (LDrawPart subModelPart in partList)
        {
            if (subModelPart.Model == mainModel)
                continue;
            subModelPartListByKey.Clear();

            foreach (var subPart in subModelPart.Model.SubLDrawPartsList)
            {
                string key = subPart.generateKey();
                if (!subModelPartListByKey.TryGetValue(key, out partListInDict))
                {
                    partListInDict = new List<LDrawPart>();
                    subModelPartListByKey.Add(key, partListInDict);
                }

                partListInDict.Add(subPart);
            }
            string mostPartKey = null;
            string secondMostPartKey = null;
            int partCountOfMostPartKey = Int32.MaxValue;

            // Chooses the key with the fewest parts; because of >=, the last of equal counts wins,
            // and the key it replaces becomes secondMostPartKey. With counts A:3, B:1, C:1 in that
            // order, mostPartKey ends as C and secondMostPartKey as B.
            foreach (var pair in subModelPartListByKey)
            {
                if (partCountOfMostPartKey >= pair.Value.Count)
                {
                    secondMostPartKey = mostPartKey;
                    partCountOfMostPartKey = pair.Value.Count;
                    mostPartKey = pair.Key;
                }
            }

            // mainModel must contain a part with the chosen key, otherwise the indexer throws.
            LDrawPart referencePart = mainModelPartListByKey[mostPartKey][0];
            LDrawPart secondReferencePart = null;
            partListInDict = mainModelPartListByKey[mostPartKey];
            // A second reference is a main part more than 1 unit away from the first, searched
            // first in the same key group and then in the second key's group.
            for (int i = 1; i < partListInDict.Count; ++i)
            {
                if ((partListInDict[i].Position - referencePart.Position).magnitude > 1.0f)
                {
                    secondReferencePart = partListInDict[i];
                    secondMostPartKey = mostPartKey;
                    break;
                }
            }
            if (secondReferencePart == null && secondMostPartKey != null)
            {
                partListInDict = mainModelPartListByKey[secondMostPartKey];
                for (int i = 0; i < partListInDict.Count; ++i)
                {
                    if ((partListInDict[i].Position - referencePart.Position).magnitude > 1.0f)
                    {
                        secondReferencePart = partListInDict[i];
                        break;
                    }
                }
            }

            bool isPositionMatched = true;
            Matrix4x4 displacementMatrix = Matrix4x4.identity;

            // Tries pairs of the other model's parts more than 1 unit apart: align one to the
            // reference, turn about the vertical so the pair's direction matches the main pair,
            // then shift so that part lands exactly on the reference.
            if (secondReferencePart != null)
            {
                foreach (var mostPart in subModelPartListByKey[mostPartKey])
                {
                    foreach (var secondMostPart in subModelPartListByKey[secondMostPartKey])
                    {
                        if (ReferenceEquals(mostPart, secondMostPart))
                        {
                            continue;
                        }

                        if ((secondMostPart.Position - mostPart.Position).magnitude <= 1.0f)
                        {
                            continue;
                        }

                        virtualPartList.Clear();
                        isPositionMatched = true;
                        displacementMatrix = referencePart.TransformMatrix * mostPart.TransformMatrix.inverse;

                        // displace by translation vector between two main parts
                        Vector3 mainModelDisplacementVector = referencePart.Position - secondReferencePart.Position;
                        // Zeroing y keeps the correction to a turn about the vertical axis; if the
                        // main pair points along (20,0,0) and the mapped pair along (0,0,20),
                        // FromToRotation yields 90 degrees about y.
                        mainModelDisplacementVector.y = 0;
                        Vector3 submodelDisplacementVector = displacementMatrix.MultiplyVector(mostPart.Position - secondMostPart.Position);
                        submodelDisplacementVector.y = 0;

                        displacementMatrix = Matrix4x4.TRS(displacementMatrix.GetColumn(3),
                            Quaternion.FromToRotation(submodelDisplacementVector, mainModelDisplacementVector) * displacementMatrix.rotation, Vector3.one);

                        // After the turn, the translation is corrected by the remaining gap
                        // between the reference part and the mapped first part.
                        displacementMatrix = Matrix4x4.TRS(((Vector3)displacementMatrix.GetColumn(3)) + (referencePart.Position - displacementMatrix.MultiplyPoint3x4(mostPart.Position)),
                            displacementMatrix.rotation, Vector3.one);

                        foreach (var virtualPart in subModelPart.Model.SubLDrawPartsList)
                        {
                            // Copies are transformed instead of the originals, so a failed try
                            // leaves the model untouched.
                            LDrawPart newVirtualPart = new LDrawPart(virtualPart, false, null, true);
                            newVirtualPart.TransformMatrix = displacementMatrix * newVirtualPart.TransformMatrix;
                            virtualPartList.Add(newVirtualPart);
                        }

                        virtualPartList.Sort((x, y) =>
                       {
                           int comparedInt = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);

                           if (comparedInt != 0)
                           {
                               return comparedInt;
                           }
                           comparedInt = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
                           if (comparedInt != 0)
                           {
                               return comparedInt;
                           }
                           comparedInt = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);

                           if (comparedInt != 0)
                           {
                               return comparedInt;
                           }

                           return x.PartName.CompareTo(y.PartName);
                       });

                        for (int i = 0; i < virtualPartList.Count && i < sortedMainModelPartList.Count; ++i)
                        {
                            string vKey = virtualPartList[i].generateKey();
                            string mKey = sortedMainModelPartList[i].generateKey();

                            // Only positions are compared here, not keys or models, and only as
                            // many parts as both models have, so submodels with different
                            // contents can still match.
                            if ((virtualPartList[i].Position - sortedMainModelPartList[i].Position).magnitude > 1.0f)
                            {
                                Debug.Log("Position is different: " + virtualPartList[i].Position + ", " + sortedMainModelPartList[i].Position);
                                isPositionMatched = false;
                                break;
                            }
                        }

                        if (isPositionMatched)
                        {
                            linkableTransformMatrixDict.Add(subModelPart, displacementMatrix);
                            break;
                        }
                    }
                    if (isPositionMatched)
                    {
                        break;
                    }
                }
            }

            // The fallback aligns the first part of the least frequent key group with the
            // reference part, ignoring all other parts.
            if (!linkableTransformMatrixDict.ContainsKey(subModelPart))
            {
                displacementMatrix = referencePart.TransformMatrix * subModelPartListByKey[mostPartKey][0].TransformMatrix.inverse;
                linkableTransformMatrixDict.Add(subModelPart, displacementMatrix);
            }
        }

        // With D mapping this model's parts onto mainModel's, the new transform T times D inverse
        // keeps every child's world place, since T·child = T·D⁻¹·(D·child).
        foreach (var pair in linkableTransformMatrixDict)
        {
            linkAPartToSubModel(pair.Key, mainModel);
            pair.Key.TransformMatrix = pair.Key.TransformMatrix * pair.Value.inverse;
        }
        _loadedFileServiceSetter.SetLoadedFileDirty(true);
    }

    /// <returns>
    /// 1 : success
    /// 0 : inconsistency for same mutation vector for all submodels to the main model.
    /// -1 : only one brick selected
    /// -2 : same brick selected
    /// -3 : same type of bricks in a specific location was changed.
    /// </returns>
    public int linkSubModels(LDrawFile targetFile, List<LDrawPart> partList)
    {
        if (partList.Count < 2)
        {
            return -1;
        }

        // The target is the model with the most subscribed parts; on equal counts the earlier part
        // in the list is kept.
        LDrawPart mostReferencedPart = partList[0];
        bool isAllSameModel = true;
        for (int i = 1; i < partList.Count; ++i)
        {
            if (!ReferenceEquals(mostReferencedPart.Model, partList[i].Model))
            {
                isAllSameModel = false;
            }
            if (mostReferencedPart.Model.SubscribedPartsSetForSubModel.Count < partList[i].Model.SubscribedPartsSetForSubModel.Count)
            {
                mostReferencedPart = partList[i];
            }
        }

        if (isAllSameModel)
        {
            return -2;
        }

        Dictionary<LDrawPart, Matrix4x4> linkableTransformMatrixDict = new Dictionary<LDrawPart, Matrix4x4>();
        Dictionary<string, List<LDrawPart>> subModelPartListByKey = new Dictionary<string, List<LDrawPart>>();
        Dictionary<string, List<LDrawPart>> mainModelPartListByKey = new Dictionary<string, List<LDrawPart>>();
        List<LDrawPart> virtualPartList = new List<LDrawPart>();
        List<LDrawPart> sortedMainModelPartList = new List<LDrawPart>();
        List<LDrawPart> partListInDict;

        foreach (var mainPart in mostReferencedPart.Model.SubLDrawPartsList)
        {
            string key = mainPart.generateKey();
            if (!mainModelPartListByKey.TryGetValue(key, out partListInDict))
            {
                partListInDict = new List<LDrawPart>();
                mainModelPartListByKey.Add(key, partListInDict);
            }

            partListInDict.Add(mainPart);
        }

        sortedMainModelPartList.AddRange(mostReferencedPart.Model.SubLDrawPartsList);
        sortedMainModelPartList.Sort((x, y) =>
        {
            int comparedInt = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);

            if (comparedInt != 0)
            {
                return comparedInt;
            }
            comparedInt = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
            if (comparedInt != 0)
            {
                return comparedInt;
            }
            comparedInt = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);

            if (comparedInt != 0)
            {
                return comparedInt;
            }

            return x.PartName.CompareTo(y.PartName);
        });

        bool isValidToLink = true;

        foreach (LDrawPart subModelPart in partList)
        {
            if (ReferenceEquals(subModelPart.Model, mostReferencedPart.Model))
                continue;
            subModelPartListByKey.Clear();

            foreach (var subPart in subModelPart.Model.SubLDrawPartsList)
            {
                string key = subPart.generateKey();
                if (!subModelPartListByKey.TryGetValue(key, out partListInDict))
                {
                    partListInDict = new List<LDrawPart>();
                    subModelPartListByKey.Add(key, partListInDict);
                }

                partListInDict.Add(subPart);
            }

            // Both models must have the same set of keys with the same count per key, or the
            // result is -3 before any transform is tried.
            if (subModelPartListByKey.Count != mainModelPartListByKey.Count)
            {
                return -3;
            }

            string mostPartKey = null;
            int partCountOfMostPartKey = Int32.MaxValue;

            foreach (var pair in subModelPartListByKey)
            {
                if (!mainModelPartListByKey.TryGetValue(pair.Key, out partListInDict))
                {
                    return -3;
                }
                if (pair.Value.Count != partListInDict.Count)
                {
                    return -3;
                }
                // Among the matching groups, the key with the fewest parts is the anchor; with
                // strict >, the first such key in enumeration order wins.
                if (partCountOfMostPartKey > pair.Value.Count)
                {
                    partCountOfMostPartKey = pair.Value.Count;
                    mostPartKey = pair.Key;
                }
            }

            bool isPositionMatched = true;
            Matrix4x4 displacementMatrix = Matrix4x4.identity;

            LDrawPart mostPart = subModelPartListByKey[mostPartKey][0];

            // The first part of the anchor group is tried against each main part of the same key
            // until one placement matches every part.
            foreach (var secondMostPart in mainModelPartListByKey[mostPartKey])
            {
                virtualPartList.Clear();
                isPositionMatched = true;
                displacementMatrix = secondMostPart.TransformMatrix * mostPart.TransformMatrix.inverse;

                foreach (var virtualPart in subModelPart.Model.SubLDrawPartsList)
                {
                    LDrawPart newVirtualPart = new LDrawPart(virtualPart, false, null, true);
                    newVirtualPart.TransformMatrix = displacementMatrix * newVirtualPart.TransformMatrix;
                    virtualPartList.Add(newVirtualPart);
                }

                virtualPartList.Sort((x, y) =>
                {
                    int comparedInt = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);

                    if (comparedInt != 0)
                    {
                        return comparedInt;
                    }
                    comparedInt = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
                    if (comparedInt != 0)
                    {
                        return comparedInt;
                    }
                    comparedInt = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);

                    if (comparedInt != 0)
                    {
                        return comparedInt;
                    }

                    return x.PartName.CompareTo(y.PartName);
                });

                // Because the group sizes agree, both sorted lists have the same length here; each
                // index must match in key, model, position within 1 unit and Euler angles within
                // 0.1.
                for (int i = 0; i < virtualPartList.Count; ++i)
                {
                    string vKey = virtualPartList[i].generateKey();
                    string mKey = sortedMainModelPartList[i].generateKey();

                    if (!vKey.Equals(mKey))
                    {
                        isPositionMatched = false;
                        break;
                    }

                    if (!ReferenceEquals(virtualPartList[i].Model, sortedMainModelPartList[i].Model))
                    {
                        isPositionMatched = false;
                        break;
                    }

                    if ((virtualPartList[i].Position - sortedMainModelPartList[i].Position).magnitude > 1.0f)
                    {
                        isPositionMatched = false;
                        break;
                    }

                    if ((virtualPartList[i].Rotation.eulerAngles - sortedMainModelPartList[i].Rotation.eulerAngles).magnitude > 0.1f)
                    {
                        isPositionMatched = false;
                        break;
                    }
                }

                if (isPositionMatched)
                {
                    linkableTransformMatrixDict.Add(subModelPart, displacementMatrix);
                    break;
                }
            }

            // The first model without a match stops the loop, and 0 is returned without relinking
            // any part, so linking is all or nothing.
            if (!isPositionMatched)
            {
                Debug.Log("Selected submodels are not identical: " + subModelPart.PartName + "<>" + mostReferencedPart.PartName);
                isValidToLink = false;
                break;
            }
        }

        if (isValidToLink)
        {
            foreach (var pair in linkableTransformMatrixDict)
            {
                linkAPartToSubModel(pair.Key, mostReferencedPart.Model);
                pair.Key.TransformMatrix = pair.Key.TransformMatrix * pair.Value.inverse;
            }
            _loadedFileServiceSetter.SetLoadedFileDirty(true);
        }
        else
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Unsubscribes the part from its old model, renames it after the new model's file name, and
    /// fires PartsModelChangedSignal whichever file the part belongs to.
    /// </summary>
    public void linkAPartToSubModel(LDrawPart part, LDrawModel newSubModel)
    {
        if (part.Model != null)
        {
            part.Model.UnsubscribeSubModel(part);
        }
        part.PartName = newSubModel.FileName;

        part.Model = newSubModel;
        newSubModel.notifyModified();

        newSubModel.notifyRenamed();
        _signalBus.Fire(new PartsModelChangedSignal(new[] { part }));
    }

    /// <summary>
    /// Cut selecting parts from a source model and replace them as an anonymous model.
    /// </summary>
    /// <returns>A part that is mapped to new model.</returns>
    public LDrawPart CreateSubmodel(List<LDrawPart> partList, out ICollection<LDrawStep> emptyStepList)
    {
        LDrawStep currentStep = null;
        int currentStepIndex = -1;

        // Picks the parent step with the lowest index among the parts' steps; on equal indices the
        // first part's step is kept.
        foreach (LDrawPart part in partList)
        {
            if (currentStepIndex == -1)
            {
                currentStep = part.ParentStep;
                currentStepIndex = currentStep.ParentModel.Steps.IndexOf(currentStep);
            }
            else
            {
                int tempStepIndex = part.ParentStep.ParentModel.Steps.IndexOf(part.ParentStep);
                if (tempStepIndex < currentStepIndex)
                {
                    currentStep = part.ParentStep;
                    currentStepIndex = tempStepIndex;
                }
            }
        }

        // The new part is made in the loaded file and becomes the only selected part.
        LDrawPart newPart = CreateSubmodel(LoadedFile, currentStep, LoadedFile.NewSubModelName(), partList, out emptyStepList);
        SelectionManager.Instance.clearSelection();
        SelectionManager.Instance.addToSelection(newPart, false);
        return newPart;
    }

    public LDrawPart CreateSubmodel(LDrawFile targetFile, LDrawStep parentStep, string newSubModelName, List<LDrawPart> partList, out ICollection<LDrawStep> emptySteps)
    {
        // The out set is created before the early null returns, so callers always receive a set,
        // possibly empty.
        emptySteps = new HashSet<LDrawStep>();
        if (targetFile == null)
        {
            return null;
        }

        if (targetFile.ActiveModel == null)
        {
            return null;
        }

        if (partList == null)
            return null;

        if (partList.Count == 0)
        {
            return null;
        }

        // Special cases: parts could be hidden.
        showBricks(partList);

        Dictionary<LDrawStep, List<LDrawPart>> stepToPartListDict = new Dictionary<LDrawStep, List<LDrawPart>>();
        List<LDrawStep> orderedSteps = new List<LDrawStep>();// explicitly show that step appear order is sorted.

        // Source steps keep the order in which they first appear in partList, and each maps to its
        // parts in list order.
        foreach (LDrawPart part in partList)
        {
            if (!orderedSteps.Contains(part.ParentStep))
            {
                orderedSteps.Add(part.ParentStep);
                stepToPartListDict.Add(part.ParentStep, new List<LDrawPart>());
            }
            stepToPartListDict[part.ParentStep].Add(part);
        }

        LDrawPart newPart = new LDrawPart();

        newPart.PartName = newSubModelName;
        LDrawModel submodel = new LDrawModel();
        submodel.ModelName = newSubModelName;
        submodel.ldrawModelName = newSubModelName;
        submodel.Description = newSubModelName;
        submodel.FileName = newSubModelName;
        submodel.ModelNameWOExt = newSubModelName;
        submodel.IsSubModel = true;
        submodel.IsParsed = true;


        // The origin starts at the mean position of the parts, with y set to the largest y of
        // their right-bottom-far corners.
        Vector3 center = Vector3.zero;
        float maxDepth = float.MinValue;
        foreach (LDrawPart part in partList)
        {
            if (part.getRightBottomFarCorner().y > maxDepth)
            {
                maxDepth = part.getRightBottomFarCorner().y;
            }
            center += part.Position;
        }

        Quaternion rotationForBrick = Quaternion.identity;
        if (partList.Count > 0)
        {
            // Snaps the first part's up vector, then its right vector, to the nearest signed world
            // axis. For a part turned 30 degrees about y, up needs no change and right is turned
            // back by 30 degrees, so the new part carries the 30 degree turn and the parts inside
            // become axis-aligned.
            Quaternion currentQuanternion = partList[0].Rotation;
            Vector3 upVector = currentQuanternion * Vector3.up;
            Vector3 dirVector = upVector;
            float highest = -1;
            float dotProduct = 0;
            Vector3[] vectors = { Vector3.up, Vector3.right, Vector3.forward };
            for (int i = 0; i < vectors.Length; ++i)
            {
                dotProduct = Vector3.Dot(upVector, vectors[i]);
                if (Mathf.Abs(dotProduct) > highest)
                {
                    highest = Mathf.Abs(dotProduct);
                    if (dotProduct > 0)
                    {
                        dirVector = vectors[i];
                    }
                    else
                    {
                        dirVector = vectors[i] * -1;
                    }

                }
            }
            rotationForBrick = Quaternion.FromToRotation(upVector, dirVector);

            upVector = rotationForBrick * currentQuanternion * Vector3.right;
            highest = -1;
            for (int i = 0; i < vectors.Length; ++i)
            {
                dotProduct = Vector3.Dot(upVector, vectors[i]);
                if (Mathf.Abs(dotProduct) > highest)
                {
                    highest = Mathf.Abs(dotProduct);
                    if (dotProduct > 0)
                    {
                        dirVector = vectors[i];
                    }
                    else
                    {
                        dirVector = vectors[i] * -1;
                    }

                }
            }

            rotationForBrick = Quaternion.FromToRotation(upVector, dirVector) * rotationForBrick;
        }

        center /= partList.Count;
        center.y = maxDepth;

        // calibration of a center.
        Dictionary<int, int> xOccMap = new Dictionary<int, int>();
        Dictionary<int, int> zOccMap = new Dictionary<int, int>();
        int posUnitValue = Extenstions.UnitValueXZ(GridType.Coarse);
        foreach (LDrawPart part in partList)
        {
            int newCount = 0;
            Vector3 partPosition = part.Position - center;

            int localPos = Mathf.RoundToInt(partPosition.x) % posUnitValue;

            if (!xOccMap.TryGetValue(localPos, out newCount))
            {
                newCount = 0;
            }
            xOccMap[localPos] = newCount + 1;

            localPos = Mathf.RoundToInt(partPosition.z) % posUnitValue;

            if (!zOccMap.TryGetValue(localPos, out newCount))
            {
                newCount = 0;
            }
            zOccMap[localPos] = newCount + 1;
        }

        int highestOcc = 0;
        int wValue = 0;
        int hValue = 0;
        foreach (var pair in xOccMap)
        {
            if (pair.Value > highestOcc)
            {
                highestOcc = pair.Value;
                wValue = pair.Key;
            }
        }

        highestOcc = 0;
        foreach (var pair in zOccMap)
        {
            if (pair.Value > highestOcc)
            {
                highestOcc = pair.Value;
                hValue = pair.Key;
            }
        }
        center = new Vector3(center.x - wValue, center.y, center.z - hValue);
        // end of calibration.

        Matrix4x4 transform = Matrix4x4.TRS(center, Quaternion.Inverse(rotationForBrick), Vector3.one);
        Matrix4x4 invertTransform = transform.inverse;

        // Removal is done without unlinking so sub-model entries stay in the file; parentStep is
        // kept out of the empty set because the new part goes into it.
        foreach (LDrawStep step in removeBricks(targetFile, partList, false))
        {
            emptySteps.Add(step);
        }
        if (emptySteps.Contains(parentStep))
        {
            emptySteps.Remove(parentStep);
        }

        // Each source step becomes a step of the new model with the same description, and each
        // part's transform is re-expressed relative to the new part; transform times its inverse
        // times T equals T, so nothing moves in the world.
        foreach (var key in orderedSteps)
        {
            LDrawStep newStep = new LDrawStep();
            newStep.Desc = key.Desc;

            foreach (LDrawPart part in stepToPartListDict[key])
            {
                newStep.addSubPrimitive(part);
                part.TransformMatrix = invertTransform * part.TransformMatrix;
            }

            submodel.addStep(newStep);
        }
        newPart.Model = submodel;
        newPart.TransformMatrix = transform;
        addBrick(targetFile, parentStep, newPart);
        targetFile.IsModified = true;

        return newPart;
    }

    public List<LDrawStep> partsOutSubmodel(LDrawPart originalPart, bool preserveSteps = true, bool clearSelection = true, bool recursivePartsout = false)
    {
        // With recursive expansion the returned steps are sorted by their Index before the parts
        // they contain are selected.
        var op = partsOutSubmodel(LoadedFile, originalPart, preserveSteps, recursivePartsout);

        if (recursivePartsout)
        {
            op.Sort((x, y) => x.Index - y.Index);
        }

        if (clearSelection)
        {
            SelectionManager.Instance.clearSelection();
        }
        var newList = new List<LDrawPart>(originalPart.Model.SubLDrawPartsList.Count);
        foreach(var step in op)
        {
            foreach(var prim in step.SubPrimitives)
            {
                if(prim is LDrawPart)
                {
                    newList.Add(prim as LDrawPart);
                }
            }
        }
        SelectionManager.Instance.addToSelection(newList, false);
        return op;
    }

    /// <summary>
    /// Replace part with a sub model's steps.
    /// </summary>
    public List<LDrawStep> partsOutSubmodel(LDrawFile targetFile, LDrawPart originalPart, bool preserveSteps = true, bool recursivePartsout = false)
    {
        var steps = originalPart.ParentStep.ParentModel.Steps;
        LDrawStep currentStep = originalPart.ParentStep;

        // Inserted steps go right after the step that held the original part.
        int currentStepIndex = steps.IndexOf(currentStep) + 1;

        // The part is removed with unlinking, so its sub-model entry leaves the file when no other
        // placed instance uses it.
        removeBrick(targetFile, originalPart, true);

        List<LDrawStep> modifiedStepList = new List<LDrawStep>(steps.Count);

        if (preserveSteps)
        {
            foreach (var step in originalPart.Model.Steps)
            {
                var newStep = new LDrawStep(step, false, true);
                modifiedStepList.Add(newStep);
                foreach (var prim in newStep.SubPrimitives)
                {
                    if (prim is LDrawPart)
                    {
                        (prim as LDrawPart).TransformMatrix = originalPart.TransformMatrix * (prim as LDrawPart).TransformMatrix;
                        (prim as LDrawPart).IsRemoved = false;
                        // Colour 16 is the LDraw inherited colour, so such a child takes the
                        // original part's colour; under a red part with code 4 it becomes 4.
                        if (prim.ColorCode == 16)
                        {
                            prim.ColorCode = originalPart.ColorCode;
                        }
                    }
                }
            }
            insertStep(targetFile, currentStep.ParentModel, currentStepIndex, modifiedStepList);
        }
        else
        {
            foreach (var step in originalPart.Model.Steps)
            {
                var newStep = new LDrawStep(step, false, true);
                modifiedStepList.Add(newStep);
                foreach (var prim in newStep.SubPrimitives)
                {
                    if (prim is LDrawPart)
                    {
                        (prim as LDrawPart).TransformMatrix = originalPart.TransformMatrix * (prim as LDrawPart).TransformMatrix;
                        (prim as LDrawPart).IsRemoved = false;
                        if (prim.ColorCode == 16)
                        {
                            prim.ColorCode = originalPart.ColorCode;
                        }
                        // Without preserving steps, all parts go into the original step, and the
                        // copied steps are only returned.
                        addBrick(currentStep, prim as LDrawPart);
                    }
                }
            }
        }

        // Every resulting part whose model is a user-level sub-model is expanded again, and the
        // steps of those expansions are appended to the result.
        if (recursivePartsout)
        {
            var newList = new List<LDrawPart>(originalPart.Model.SubLDrawPartsList.Count);
            foreach(var step in modifiedStepList)
            {
                foreach(var prim in step.SubPrimitives)
                {
                    if(prim is LDrawPart)
                    {
                        newList.Add(prim as LDrawPart);
                    }
                }
            }
            foreach (LDrawPart subModelPart in newList)
            {
                if (subModelPart.Model.IsUserLevelSubModel)
                {
                    modifiedStepList.AddRange(partsOutSubmodel(targetFile, subModelPart, preserveSteps, recursivePartsout));
                }
            }

        }

        return modifiedStepList;
    }

    // Data handle for UI
    public void addBrick(LDrawPart part)
    {
        if (LoadedFile == null)
        {
            return;
        }

        if (LoadedFile.ActiveModel == null)
        {
            return;
        }

        addBrick(CurrentStep, part);
    }

    // Data handle for submodels.
    public void addBrick(LDrawStep step, LDrawPart part)
    {
        addBrick(LoadedFile, step, part);
    }

    /// <summary>
    /// The part is made visible and marked as present even when step is null; all other work,
    /// including the signal, needs a step.
    /// </summary>
    public void addBrick(LDrawFile targetFile, LDrawStep step, LDrawPart part)
    {
        showBrick(part);
        part.IsRemoved = false;
        if (step != null)
        {

            // A part whose model is saved as a sub-model also registers that model with the file.
            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                targetFile.AddSubModel(part);
            }

            step.addSubPrimitive(part);
            if (part.IsHided)
            {
                _tabbarManager.registerHiddePartOnCurrentLDrawFile(part);
            }

            // Only a parent model that is saved as a sub-model is told it changed.
            if (step.ParentModel.IsSavedAsSubModel)
            {
                step.ParentModel.notifyModified();
            }

            if (ReferenceEquals(targetFile, LoadedFile))
            {
                _signalBus.Fire(new PrimitivesAddedSignal(new[] { part }));
            }
            targetFile.IsModified = true;
        }
    }

    public void addBricks(LDrawStep step, List<LDrawPart> partList)
    {
        foreach (LDrawPart part in partList)
        {
            addBrick(step, part);
        }
    }

    public void addBricks(List<LDrawPart> partList)
    {
        foreach (LDrawPart part in partList)
        {
            addBrick(part);
        }
    }

    // Data handle for submodels.
    public void insertBrick(LDrawStep step, LDrawPart part, int index, bool notifyModified = true)
    {
        insertBrick(LoadedFile, step, part, index, notifyModified);
    }

    /// <summary>
    /// Like addBrick, but the part is inserted at index, visibility is not touched, and notifying
    /// the parent model can be turned off.
    /// </summary>
    public void insertBrick(LDrawFile targetFile, LDrawStep step, LDrawPart part, int index, bool notifyModified = true)
    {
        if (step != null)
        {
            part.IsRemoved = false;
            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                targetFile.AddSubModel(part);
            }

            step.insertSubPrimitive(index, part);
            if (part.IsHided)
            {
                _tabbarManager.registerHiddePartOnCurrentLDrawFile(part);
            }

            if (ReferenceEquals(targetFile, LoadedFile))
            {
                _signalBus.Fire(new PrimitivesAddedSignal(new[] { part }));
            }

            if (notifyModified && step.ParentModel.IsSavedAsSubModel)
            {
                step.ParentModel.notifyModified();
            }
            targetFile.IsModified = true;
        }
    }

    public LDrawStep removeBrick(LDrawPart part)
    {
        return removeBrick(LoadedFile, part);
    }

    /// <summary>
    /// Makes the part visible, marks it removed, detaches it from its step and unregisters its
    /// hidden entries, including every sub-brick of a user-level sub-model. It returns the step
    /// when that step is now empty and is not CurrentStep, so the caller can delete it; otherwise
    /// it returns null.
    /// </summary>
    public LDrawStep removeBrick(LDrawFile targetFile, LDrawPart part, bool unlink = true)
    {
        showBrick(part);

        part.IsRemoved = true;
        if (part.ParentStep != null)
        {
            var tempStep = part.ParentStep;
            var tempModel = tempStep.ParentModel;
            if(ReferenceEquals(LoadedFile, targetFile))
            {
                SelectionManager.Instance.removeFromSelection(part, false);
            }

            tempStep.removeSubPrimitive(part);
            _tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(part);

            if (part.Model.IsUserLevelSubModel)
            {
                _tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(part.AllSubBricks);
            }

            if (ReferenceEquals(LoadedFile, targetFile))
            {
                _signalBus.Fire(new PrimitivesRemovedSignal(tempStep, new[] { part }));
            }

            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                // The sub-model entry is removed only when unlinking is asked and no other placed
                // part still uses the model.
                if (unlink && !part.Model.IsHaveAssignedPartInWorld)
                {
                    targetFile.RemoveSubModel(part.Model, ReferenceEquals(targetFile, LoadedFile));
                }
            }

            if (tempModel != null)
            {
                tempModel.notifyModified();
            }

            targetFile.IsModified = true;
            return tempStep.SubPrimitives.Count == 0 && tempStep != CurrentStep ? tempStep : null;
        }
        return null;
    }

    public HashSet<LDrawStep> removeBricks(List<LDrawPart> partList)
    {
        return removeBricks(LoadedFile, partList);
    }

    /// <summary>
    /// Removes every listed part in one pass and returns all steps left empty, excluding
    /// CurrentStep. Each affected model is notified once after the loop rather than once per part.
    /// </summary>
    public HashSet<LDrawStep> removeBricks(LDrawFile targetFile, List<LDrawPart> partList, bool unlink = true)
    {
        // Iteration runs over a copy, so changes to the passed list during removal, such as by
        // removeFromSelection, do not disturb the loop.
        List<LDrawPart> editablePartList = new List<LDrawPart>(partList);
        var retSet = new HashSet<LDrawStep>();
        var retModelSet = new HashSet<LDrawModel>();

        showBricks(editablePartList);

        foreach (var part in editablePartList)
        {
            part.IsRemoved = true;
            if (part.ParentStep != null)
            {
                var tempStep = part.ParentStep;
                var tempModel = tempStep.ParentModel;

                if (ReferenceEquals(LoadedFile, targetFile))
                {
                    SelectionManager.Instance.removeFromSelection(part, false);
                }

                tempStep.removeSubPrimitive(part);
                _tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(part);

                if (part.Model.IsUserLevelSubModel)
                {
                    _tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(part.AllSubBricks);
                }

                if (ReferenceEquals(LoadedFile, targetFile))
                {
                    _signalBus.Fire(new PrimitivesRemovedSignal(tempStep, new[] { part }));
                }

                if (part.Model != null && part.Model.IsSavedAsSubModel)
                {
                    if (unlink && !part.Model.IsHaveAssignedPartInWorld)
                    {
                        targetFile.RemoveSubModel(part.Model, ReferenceEquals(targetFile, LoadedFile));
                    }
                }

                if (tempModel != null)
                {
                    retModelSet.Add(tempModel);
                }

                if (tempStep.SubPrimitives.Count == 0 && tempStep != CurrentStep)
                    retSet.Add(tempStep);
            }
        }

        foreach (var model in retModelSet)
        {
            model.notifyModified();
        }

        targetFile.IsModified = true;
        return retSet;
    }

    /// <summary>
    /// The new step goes to the sub-model editing part's model when there is one, otherwise to the
    /// active model; the assembly editing part is not consulted here.
    /// </summary>
    public LDrawStep addEmptyStep()
    {
        LDrawStep tempStep = new LDrawStep();
        if (SubModelEditingManager.Instance.EditingPart != null)
        {
            SubModelEditingManager.Instance.EditingPart.Model.addStep(tempStep);
            SubModelEditingManager.Instance.EditingPart.Model.notifyModified();
        }
        else
        {
            LoadedFile.ActiveModel.addStep(tempStep);
            LoadedFile.ActiveModel.notifyModified();
        }
        _loadedFileServiceSetter.SetLoadedFileDirty(true);
        _signalBus.Fire(new StepsAddedSignal(new [] { tempStep }));
        return tempStep;
    }

    public void addStep(LDrawStep step)
    {
        addStep(LoadedFile, step);
    }

    /// <summary>
    /// For a file other than the loaded one the step is not added to any model; the file is only
    /// marked modified.
    /// </summary>
    public void addStep(LDrawFile targetFile, LDrawStep step)
    {
        if (ReferenceEquals(targetFile, LoadedFile))
        {
            if (SubModelEditingManager.Instance.EditingPart != null)
            {
                SubModelEditingManager.Instance.EditingPart.Model.addStep(step);
            }
            else
            {
                LoadedFile.ActiveModel.addStep(step);
            }
        }
        targetFile.IsModified = true;
        if (ReferenceEquals(targetFile, LoadedFile))
        {
            _signalBus.Fire(new StepsAddedSignal(new [] { step }));
            if (step.SubPrimitives.Count > 0)
            {
                _signalBus.Fire(new PrimitivesAddedSignal(step.SubPrimitives));
            }
        }
    }

    public void insertStep(int index, LDrawStep step)
    {
        insertStep(LoadedFile, LoadedFile.ActiveModel, index, step);
    }

    /// <summary>
    /// The parent model is notified only when the file is the loaded one and the model is saved as
    /// a sub-model.
    /// </summary>
    public void insertStep(LDrawFile targetFile, LDrawModel model, int index, LDrawStep step)
    {
        model.insertStep(index, step);
        if (ReferenceEquals(targetFile, LoadedFile))
        {
            _signalBus.Fire(new StepsAddedSignal(new[] { step }));

            if (step.SubPrimitives.Count > 0)
            {
                _signalBus.Fire(new PrimitivesAddedSignal(step.SubPrimitives));
            }

            if (model.IsSavedAsSubModel)
            {
                model.notifyModified();
            }
        }
    }
    /// <summary>
    /// Steps are inserted at consecutive indices, so [a, b] at index 2 puts a at 2 and b at 3. Here
    /// the model is notified whichever file it belongs to.
    /// </summary>
    public void insertStep(LDrawFile targetFile, LDrawModel model, int index, List<LDrawStep> steps)
    {
        int tempIndex = 0;
        foreach (var step in steps)
        {
            model.insertStep(index + tempIndex, step);
            ++tempIndex;
        }
        if (ReferenceEquals(targetFile, LoadedFile))
        {
            _signalBus.Fire(new StepsAddedSignal(steps));
            foreach (var step in steps)
            {
                if (step.SubPrimitives.Count > 0)
                {
                    _signalBus.Fire(new PrimitivesAddedSignal(step.SubPrimitives));
                }
            }
        }

        if (model.IsSavedAsSubModel)
        {
            model.notifyModified();
        }
    }

    /*
     * Data handle for drag bricks up and down.
     */
    public void changeBrickIndex(LDrawStep step, LDrawPrimitive primitive, int index)
    {
        step.removeSubPrimitive(primitive);
        step.insertSubPrimitive(index, primitive);
        LoadedFile.IsModified = true;
    }

    public void changeStepIndex(LDrawStep step, int index)
    {
        // As in addEmptyStep, the sub-model editing part's model wins over the active model; index
        // counts positions after the removal.
        if (SubModelEditingManager.Instance.EditingPart != null)
        {
            SubModelEditingManager.Instance.EditingPart.Model.removeStep(step);
            SubModelEditingManager.Instance.EditingPart.Model.insertStep(index, step);
        }
        else
        {
            LoadedFile.ActiveModel.removeStep(step);
            LoadedFile.ActiveModel.insertStep(index, step);
        }
        _loadedFileServiceSetter.SetLoadedFileDirty(true);
        _signalBus.Fire(new StepsReorderedSignal(new [] { step }));
    }

    /// <summary>
    /// The steps must come from one model and be sorted by Index; each step's Index is read before
    /// any removal.
    /// </summary>
    public void changeStepsIndex(List<LDrawStep> sortedStepList, int index)
    {
        if (sortedStepList.Count == 0)
            return;
        LDrawModel ldrawModel = sortedStepList[0].ParentModel;
        int insertIdx = -1;

        //NOTICE: Here, Insertion index is relative index to input steps.
        if (index <= 0)
        {
            insertIdx = 0;
        }
        else if (index >= ldrawModel.Steps.Count)
        {
            insertIdx = ldrawModel.Steps.Count;
        }
        else
        {
            // A target before the first moved step needs no correction. Otherwise one is
            // subtracted per moved step at or before the target: steps 0 to 5, moving [1, 2] to 4
            // gives 5 - 2 = 3, and inserting into [0, 3, 4, 5] yields [0, 3, 4, 1, 2, 5].
            if (index < sortedStepList[0].Index)
            {
                insertIdx = index;
            }
            else
            {
                insertIdx = index + 1;
                for (int i = 0; i < sortedStepList.Count; ++i)
                {
                    if (sortedStepList[i].Index > index)
                        break;
                    --insertIdx;
                }
            }
        }

        for (int i = 0; i < sortedStepList.Count; ++i)
        {
            ldrawModel.removeStep(sortedStepList[i]);
        }
        for (int i = 0; i < sortedStepList.Count; ++i)
        {
            ldrawModel.insertStep(insertIdx + i, sortedStepList[i]);
        }
        _loadedFileServiceSetter.SetLoadedFileDirty(true);
        _signalBus.Fire(new StepsReorderedSignal(sortedStepList));
    }

    public void removeStep(LDrawStep step)
    {
        removeStep(LoadedFile, step);
    }

    /// <summary>
    /// Does nothing when the step has no model, is the model's only step, or is not in its list;
    /// otherwise its primitives move to a neighbour before the step is removed.
    /// </summary>
    public void removeStep(LDrawFile targetFile, LDrawStep step)
    {
        if (step.ParentModel == null)
            return;

        List<LDrawStep> stepList = step.ParentModel.Steps;

        if (stepList.Count <= 1)
            return;

        int index = stepList.IndexOf(step);
        if (index == -1)
            return;

        if (ReferenceEquals(targetFile, LoadedFile))
        {
            SelectionManager.Instance.clearSelection();
        }

        LDrawStep prevStep;
        if (index == 0)
        {
            prevStep = stepList[index + 1];
        }
        else
        {
            prevStep = stepList[index - 1];
        }

        // A first step's primitives are inserted at the front of the next step in their order, so
        // [a, b] into [c] gives [a, b, c]; any other step's primitives are appended to the step
        // before it.
        if (index == 0)
        {
            for (int i = 0; i < step.SubPrimitives.Count; ++i)
            {
                LDrawPrimitive prim = step.SubPrimitives[i];
                prim.ParentStep = prevStep;
                prevStep.insertSubPrimitive(i, prim);
            }
        }
        else
        {
            foreach (LDrawPrimitive prim in step.SubPrimitives)
            {
                prim.ParentStep = prevStep;
                prevStep.addSubPrimitive(prim);
            }
        }

        step.clearSubPrimitives();

        step.ParentModel.removeStep(step);

        targetFile.IsModified = true;

        if (ReferenceEquals(targetFile, LoadedFile))
        {
            _signalBus.Fire(new StepsRemovedSignal(new[] { step }));
        }
    }

    public void removeSteps(ICollection<LDrawStep> stepList)
    {
        removeSteps(LoadedFile, stepList);
    }

    /// <summary>
    /// Each step goes through removeStep, so removal stops at the last remaining step of a model.
    /// </summary>
    public void removeSteps(LDrawFile targetFile, ICollection<LDrawStep> stepList)
    {
        foreach (var step in stepList)
        {
            removeStep(targetFile, step);
        }
    }

    public void mergeSteps(List<LDrawStep> stepList)
    {
        mergeSteps(LoadedFile, stepList);
    }

    /// <summary>
    /// All primitives from later steps are appended to the first step and the later steps are
    /// removed; the first step's removal and addition signals make listeners rebuild it.
    /// </summary>
    public void mergeSteps(LDrawFile targetFile, List<LDrawStep> stepList)
    {
        if (stepList.Count == 0)
            return;

        if (ReferenceEquals(targetFile, LoadedFile))
            SelectionManager.Instance.clearSelection();

        LDrawStep newStep = stepList[0];

        for (int i = 1; i < stepList.Count; ++i)
        {
            foreach (var primitive in stepList[i].SubPrimitives)
            {
                newStep.addSubPrimitive(primitive);
            }

            stepList[i].clearSubPrimitives();
            stepList[i].ParentModel.removeStep(stepList[i]);
        }

        if (ReferenceEquals(LoadedFile, targetFile))
        {
            _signalBus.Fire(new StepsRemovedSignal(
                stepList.GetRange(1, stepList.Count - 1)));
        }

        targetFile.IsModified = true;

        if (ReferenceEquals(targetFile, LoadedFile))
        {
            _signalBus.Fire(new StepsRemovedSignal(new[] { stepList[0] }));
            _signalBus.Fire(new StepsAddedSignal(new[] { stepList[0] }));
        }
    }

    /// <summary>
    /// The steps, in model order, take each other's places end for end.
    /// </summary>
    public void flipSteps(List<LDrawStep> stepList)
    {
        // Positions are taken from the list as given; for [A, B, C] at 1, 3 and 6, position 1 gets
        // C, 3 gets B and 6 gets A.
        if (stepList.Count == 0)
            return;
        var steps = stepList[0].ParentModel.Steps;
        var indices = stepList.Select(step => steps.IndexOf(step)).ToList();
        for (int i = 0; i < indices.Count; i++)
            steps[indices[i]] = stepList[stepList.Count - 1 - i];
        _loadedFileServiceSetter.SetLoadedFileDirty(true);
        _signalBus.Fire(new StepsReorderedSignal(stepList));
    }

    /*
     * Data handle for position, transform
     */
    public void translateABrick(LDrawPart part, Vector3 newPos)
    {
        Matrix4x4 transform = part.TransformMatrix;
        transform.m03 = newPos.x;
        transform.m13 = newPos.y;
        transform.m23 = newPos.z;
        translateABrick(part, transform);
    }

    public void translateABrick(LDrawPart part, Matrix4x4 newTransform)
    {
        translateABrick(LoadedFile, part, newTransform);
    }

    /// <summary>
    /// An unchanged matrix returns at once, with no dirty flag and no signal.
    /// </summary>
    public void translateABrick(LDrawFile targetFile, LDrawPart part, Matrix4x4 newTransform)
    {
        if (part.TransformMatrix == newTransform)
            return;

        part.TransformMatrix = newTransform;
        targetFile.IsModified = true;
        if (ReferenceEquals(targetFile, LoadedFile))
        {
            _signalBus.Fire(new PrimitivesTransformChangedSignal(new[] { part }));
        }

        // The parent model is notified unless it is the loaded file's first sub-model; this
        // compares with LoadedFile even when targetFile is another file.
        if(part.ParentStep != null && !ReferenceEquals(part.ParentStep.ParentModel, LoadedFile.SubModels[0]))
        {
            part.ParentStep.ParentModel.notifyModified();
        }
    }

    /// <summary>
    /// Moves the pointing part to newPos and every other selected part by the same offset: from
    /// (0,0,0) to (20,0,0), a part at (40,-24,0) goes to (60,-24,0).
    /// </summary>
    public void translateSelectingBricks(LDrawPart pointingPart, Vector3 newPos)
    {
        Vector3 diff = pointingPart.Position;
        pointingPart.Position = newPos;

        diff = newPos - diff;
        foreach (var part in SelectionManager.Instance.SelectingList)
        {
            if (!ReferenceEquals(part, pointingPart))
            {
                part.Position += diff;
            }
        }
        // The signal list includes the pointing part; if it is not selected, a copy with it added
        // is used so the selection list is not changed.
        var partList = SelectionManager.Instance.SelectingList;
        if (!partList.Contains(pointingPart))
            partList = new List<LDrawPart>(partList) { pointingPart };
        _signalBus.Fire(new PrimitivesTransformChangedSignal(partList));
        if (pointingPart.ParentStep != null && !ReferenceEquals(pointingPart.ParentStep.ParentModel, LoadedFile.SubModels[0]))
        {
            pointingPart.ParentStep.ParentModel.notifyModified();
        }

        _loadedFileServiceSetter.SetLoadedFileDirty(true);
    }

    public void translateSelectingBricks(LDrawPart pointingPart, Matrix4x4 newTransform)
    {
        using var profilerScope = s_TranslateSelectingBricksMarker.Auto();
        Matrix4x4 originalMatrix = pointingPart.TransformMatrix;
        pointingPart.TransformMatrix = newTransform;
        // The change is newTransform times the old inverse, applied on the left to the others, so
        // they move rigidly with the pointing part, turning about the same world pivot.
        Matrix4x4 diff = newTransform * originalMatrix.inverse;

        foreach (var part in SelectionManager.Instance.SelectingList)
        {
            if (!ReferenceEquals(part, pointingPart))
            {
                part.TransformMatrix = diff * part.TransformMatrix;
            }
        }
        var partList = SelectionManager.Instance.SelectingList;
        if (!partList.Contains(pointingPart))
            partList = new List<LDrawPart>(partList) { pointingPart };
        _signalBus.Fire(new PrimitivesTransformChangedSignal(partList));
        _loadedFileServiceSetter.SetLoadedFileDirty(true);
        if (pointingPart.ParentStep != null && !ReferenceEquals(pointingPart.ParentStep.ParentModel, LoadedFile.SubModels[0]))
        {
            pointingPart.ParentStep.ParentModel.notifyModified();
        }
    }

    /// <summary>
    /// Positions are rounded to the grid type in preferences; this method does not mark the file
    /// dirty.
    /// </summary>
    public void snapInSelectedBricks()
    {
        foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
        {
            Vector3 roundedPosition = Extenstions.RoundToGridUnit(_preferences.BelleMexConfig.GridType, part.Position);
            Debug.Log(part.Position + ": " + roundedPosition);
            part.Position = roundedPosition;
        }
        _signalBus.Fire(new PrimitivesTransformChangedSignal(SelectionManager.Instance.SelectingList));
    }

    /// <summary>
    /// If the built rotation has NaN in w, nothing moves and no signal is fired.
    /// </summary>
    public void rotateBricks(List<LDrawPart> partList, Vector3 axis, float degree, Vector3 center)
    {
        Matrix4x4 resultTransformMatrix;
        Quaternion rotation = Quaternion.AngleAxis(degree, axis.normalized);
        if (float.IsNaN(rotation.w))
        {
            return;
        }
        Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);

        // Each part is shifted so center is the origin, rotated, then shifted back: a part at
        // (20,0,0) turned 90 degrees about y around (10,0,0) ends at (10,0,-10).
        foreach (var part in partList)
        {
            part.Position -= center;
            resultTransformMatrix = rotationMatrix * part.TransformMatrix;
            resultTransformMatrix.m03 += center.x;
            resultTransformMatrix.m13 += center.y;
            resultTransformMatrix.m23 += center.z;
            part.TransformMatrix = resultTransformMatrix;
        }

        _signalBus.Fire(new PrimitivesTransformChangedSignal(partList));
        _loadedFileServiceSetter.SetLoadedFileDirty(true);
    }

    public void updateStepInfo(LDrawStep step, List<LDrawPart> primitiveList)
    {
        updateStepInfo(LoadedFile, step, primitiveList);
    }

    /// <summary>
    /// After this call the step holds exactly primitiveList in that order; primitives are taken
    /// from their old steps without per-call notification, and each affected step is notified once
    /// at the end.
    /// </summary>
    public void updateStepInfo(LDrawFile targetFile, LDrawStep step, List<LDrawPart> primitiveList)
    {
        HashSet<LDrawStep> modifiedStepSet = new HashSet<LDrawStep>();

        modifiedStepSet.Add(step);
        step.clearSubPrimitives();

        for (int i = 0; i < primitiveList.Count; ++i)
        {
            LDrawPrimitive primitive = primitiveList[i];
            modifiedStepSet.Add(primitive.ParentStep);
            primitive.ParentStep.removeSubPrimitive(primitive, false);
            step.addSubPrimitive(primitive, false);
        }

        foreach (var compileStep in modifiedStepSet)
        {
            compileStep.NotifyChangedSubPrimitive(null);
        }
        modifiedStepSet.Clear();

        if (step.ParentModel != null)
            step.ParentModel.notifyModified();

        targetFile.IsModified = true;
    }

    /// <summary>
    /// Stores the code in preferences, replaces the palette colour, then raises
    /// onChangedBuildingPaletteColor.
    /// </summary>
    public void setBuildingPaletteColor(int colorCode)
    {
        _preferences.BelleMexConfig.PaletteColorCode = colorCode;
        m_BuildingPaletteColor = _colorLibrary.GetStudioColorForLDrawCode(colorCode);
        if (onChangedBuildingPaletteColor != null)
        {
            onChangedBuildingPaletteColor(colorCode);
        }
    }

    public void setCurrentColor(int colorCode)
    {
        // With a selection, the colour goes to the selected parts, and only when at least one
        // differs; the current colour and its event are left alone in that case.
        if (SelectionManager.Instance.SelectingCount != 0)
        {
            bool needLoadedFileDirtySet = false;
            foreach (var part in SelectionManager.Instance.SelectingList)
            {
                if (part.ColorCode != colorCode)
                {
                    needLoadedFileDirtySet = true;
                    break;
                }
            }

            if (needLoadedFileDirtySet)
            {
                BelleMexWrapper.Instance.changeBricksColor(SelectionManager.Instance.SelectingList, colorCode);
            }
            return;
        }

        // The library is asked for a colour only when none is set or the code differs from the
        // current one.
        if (currentColor == null)
        {
            currentColor = _colorLibrary.GetStudioColorForLDrawCode(colorCode);
        }
        else if (currentColor != null)
        {
            if (currentColor.LDrawColorCode != colorCode)
            {
                currentColor = _colorLibrary.GetStudioColorForLDrawCode(colorCode);
            }
        }


        if (onChangedCurrentColor != null)
        {
            onChangedCurrentColor(colorCode);
        }

        if (SelectionManager.Instance.SelectingCount != 0)
        {
#pragma warning disable CS0618 // 형식 또는 멤버는 사용되지 않습니다.
            _loadedFileServiceSetter.SetLoadedFileDirty(true);
#pragma warning restore CS0618 // 형식 또는 멤버는 사용되지 않습니다.
        }
    }

    /// <summary>
    /// A user-level sub-model part recolours its sub-parts; other parts change their own code. A
    /// primitive that is not a part keeps its colour, though the signal still fires.
    /// </summary>
    public void changeBrickColor(LDrawPrimitive primitive, int colorCode)
    {
        if (primitive is LDrawPart)
        {
            var part = primitive as LDrawPart;
            if (part.Model?.IsUserLevelSubModel == true)
            {
                part.forceUpdateSubPartsColor(colorCode);
            }
            else
            {
                primitive.ColorCode = colorCode;
            }
        }
        _signalBus.Fire(new PrimitivesColorChangedSignal(new[] { primitive }));
        if(primitive is LDrawPart && (primitive as LDrawPart).Model != null && (primitive as LDrawPart).Model.IsUserLevelSubModel)
        {
            (primitive as LDrawPart).Model.notifyModified();
        }
        _loadedFileServiceSetter.SetLoadedFileDirty(true);
    }

    public void changeBricksColor(List<LDrawPart> partList, int colorCode)
    {
        foreach (LDrawPart part in partList)
        {
            changeBrickColor(part, colorCode);
        }
    }


    public int getNumberOfHiddenParts()
    {
        return _tabbarManager.getNumberOfHiddenParts();
    }

    public void hideBrick(LDrawPart part)
    {
        if (part.IsHided)
            return;

        part.IsHided = true;

        _tabbarManager.registerHiddePartOnCurrentLDrawFile(part);
        _signalBus.Fire(new PrimitivesVisibilityChangedSignal(new[] { part }));
    }

    /// <summary>
    /// With force, parts already hidden are set again; the whole list is registered and signalled
    /// either way.
    /// </summary>
    public void hideBricks(List<LDrawPart> partList, bool force = false)
    {
        foreach (LDrawPart part in partList)
        {
            if (!force)
                if (part.IsHided)
                    continue;

            part.IsHided = true;
        }
        _tabbarManager.registerHiddePartOnCurrentLDrawFile(partList);
        _signalBus.Fire(new PrimitivesVisibilityChangedSignal(partList));
    }

    public void showBrick(LDrawPart part)
    {
        if (!part.IsHided)
            return;

        part.IsHided = false;
        _tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(part);
        _signalBus.Fire(new PrimitivesVisibilityChangedSignal(new[] { part }));
    }

    /// <summary>
    /// Recover parts which are previously hided and then make parts visible.
    /// </summary>
    public void showBricks(List<LDrawPart> partList)
    {
        // Parts rendered as sub-models are also set visible; every listed part is unregistered and
        // signalled, hidden or not.
        foreach (LDrawPart part in partList)
        {
            if (part.IsHided || part.Model.IsRenderedAsSubModel)
            {
                part.IsHided = false;
            }
        }
        _tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(partList);
        _signalBus.Fire(new PrimitivesVisibilityChangedSignal(partList));
    }

    /// <summary>
    /// Recover parts which are previously hided and then make parts visible.
    /// </summary>
    public List<LDrawPart> showAllBricks()
    {
        // A copy is shown and returned, so unregistering does not change the list being walked.
        List<LDrawPart> hiddenList = new List<LDrawPart>(_tabbarManager.getHiddenListOfCurrentLDrawFile());
        showBricks(hiddenList);
        return hiddenList;
    }

    /// <summary>
    /// Returns false when nothing is hidden anywhere or the model is null or not rendered as a
    /// sub-model; otherwise shows its hidden parts at every level and returns whether any were
    /// found.
    /// </summary>
    public bool showAllBricksInSubModel(LDrawModel model)
    {
        if (_tabbarManager.getNumberOfHiddenParts() == 0)
            return false;

        if (model == null || !model.IsRenderedAsSubModel)
            return false;

        HashSet<LDrawPart> recursiveList = model.RecursiveSubLDrawPartsInUserLevelSubModelSet;
        List<LDrawPart> partList = new List<LDrawPart>();

        foreach (LDrawPart part in recursiveList)
        {
            if (part.IsHided)
            {
                partList.Add(part);
            }
        }

        showBricks(partList);

        return partList.Count > 0;
    }

    public void renameModel(LDrawModel model, string newName)
    {
        renameModel(LoadedFile, model, newName);
    }

    /// <summary>
    /// The model is removed, renamed and added back so the file's registration follows the new
    /// name. The name without extension cuts at the last dot: "wing.ldr" gives "wing", "a.b.ldr"
    /// gives "a.b", and a name without a dot is kept.
    /// </summary>
    public void renameModel(LDrawFile targetFile, LDrawModel model, string newName)
    {
        targetFile.RemoveSubModel(model, ReferenceEquals(targetFile, LoadedFile));
        model.FileName = newName;
        model.ModelName = newName;
        model.ModelNameWOExt = newName.Contains(".") ? newName.Substring(0, newName.LastIndexOf(".")) : newName;
        model.Description = newName;
        model.ldrawModelName = newName;
        targetFile.AddSubModel(model, ReferenceEquals(targetFile, LoadedFile));
        model.notifyRenamed();
        _loadedFileServiceSetter.SetLoadedFileDirty(true);
    }

    /// <summary>
    /// Collects parts only from the active model's own steps, without entering sub-models;
    /// ignoreHidden leaves hidden parts out.
    /// </summary>
    public List<LDrawPart> getAllBricks(bool ignoreHidden = false)
    {
        List<LDrawPart> partList = new List<LDrawPart>();
        foreach (LDrawStep step in LoadedFile.ActiveModel.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (!ignoreHidden || !primitive.IsHided)
                {
                    if (primitive is LDrawPart)
                    {
                        partList.Add((LDrawPart)primitive);
                    }
                }
            }
        }

        return partList;
    }

    public bool existPovExporter()
    {
        return povExporters.Count > 0;
    }

    /// <summary>
    /// The three out lists are parallel: entry i of each describes the same canceled exporter.
    /// Finished exporters are finalized silently and are not listed.
    /// </summary>
    public void checkPovExport(out List<PovExporter.PovError> errors, out List<string> errorLogFiles, out List<bool> isQueueItem)
    {
        errors = new List<PovExporter.PovError>();
        errorLogFiles = new List<string>();
        isQueueItem = new List<bool>();

        // A copy is walked because finalizePovExport removes exporters from povExporters.
        foreach (PovExporter key in new List<PovExporter>(povExporters))
        {
            PovExporter.PovStatus status = key.Status;
            if (status == PovExporter.PovStatus.Finished)
            {
                // Finished image renders are reported to analytics; finished POV exports are not.
                finalizePovExport(key, !key.povStat.isPov);
            }
            else if (status == PovExporter.PovStatus.Canceled)
            {
                errors.Add(key.Error);
                errorLogFiles.Add(key.ErrorLogFileName);
                isQueueItem.Add(key.conf.IsQueueItem);
                PovExporter.log(PovExporter.LogType.Test, "status canceled, error = " + key.Error);
                finalizePovExport(key, false);
            }
        }
    }

    void cancelPovCreating()
    {
        PovCreating = null;
    }

    /// <summary>
    /// The list and map entries are removed, with an optional analytics report, only if the
    /// exporter is still registered. The target file name leaves the render manager unless this is
    /// a queue item that did not finish.
    /// </summary>
    public void finalizePovExport(PovExporter key, bool report = true)
    {
        if (povExporters.IndexOf(key) >= 0)
        {
            if (report)
            {
                string[] infoStr = key.povStat.GetInfoStr();
                _studioAnalyticsService.ReportRenderImage(infoStr[0], infoStr[1], null);
            }
            povExporters.Remove(key);
            povExportTargetFiles.Remove(key);
        }
        if (!key.conf.IsQueueItem || key.Status == PovExporter.PovStatus.Finished)
        {
            if (_renderManager.TargetFileNames.Contains(key.conf.filePath))
            {
                _renderManager.TargetFileNames.Remove(key.conf.filePath);
            }
        }
        PovExporter.log(PovExporter.LogType.Test, "num pov exporters = " + povExporters.Count);
    }

    /// <summary>
    /// On macOS this returns at once without killing anything; elsewhere each process is killed and
    /// finalized, errors are logged per process, and the map is cleared.
    /// </summary>
    public void KillAllPovExportProcess()
    {
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            return;
        }
        foreach (KeyValuePair<PovExporter, Process> processPair in povExportProcess)
        {
            try
            {
                processPair.Value.Kill();
                finalizePovExport(processPair.Key, false);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        povExportProcess.Clear();
    }

    /// <summary>
    /// Escapes backslashes and double quotes for the awk string, and turns a single quote into '\''
    /// to close and reopen the shell's single-quoted text, so "a'b" becomes "a'\''b". Backslashes
    /// go first so the added ones are not doubled. Null gives null.
    /// </summary>
    private static string EscapeForShellAwkString(string value)
    {
        return value?.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "'\\''");
    }

    /// <summary>
    /// Returns null when the exporter has no process; off macOS it returns the stored process. On
    /// macOS a script finds the bash process whose first argument is the exporter's .sh path and
    /// returns the process with that id; a failure is logged and yields null.
    /// </summary>
    public Process GetPovrayProcess(PovExporter povExporter)
    {
        Process process;
        if (povExportProcess.TryGetValue(povExporter, out process) == false)
        {
            return null;
        }

        if (BelleMex.IsMac)
        {
            string povrayShellFile = Path.Combine(_renderManager.RenderQueueCachedDataDirectory, "getpovpid.sh");
            // Shellfile 작성 시작
            using (StreamWriter sw = new StreamWriter(povrayShellFile, false))
            {
                sw.WriteLine("#!/bin/bash");
                // With ps printing the id and command line, $3 is the script path passed to
                // /bin/bash; the bracket in [/]bin/bash keeps the grep line itself out of the
                // results.
                sw.WriteLine("ps x -o pid,command | grep [/]bin/bash | awk '$3 == \"" + EscapeForShellAwkString(Path.ChangeExtension(povExporter.conf.povPath, ".sh")) + "\"' | awk '{print $1}'");
                Debug.Log("ps x -o pid,command | grep [/]bin/bash | awk '$3 == \"" + EscapeForShellAwkString(Path.ChangeExtension(povExporter.conf.povPath, ".sh")) + "\"' | awk '{print $1}'");
                sw.Flush();
            }
            // Shellfile 작성 완료
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "/bin/bash",
                    ArgumentList = { povrayShellFile }
                };

                Process shellProcess = new Process()
                {
                    StartInfo = startInfo
                };

                // These flags are set on the same StartInfo object before Start, so output is
                // redirected and can be read after the process exits.
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;

                shellProcess.Start();
                shellProcess.WaitForExit();

                File.Delete(povrayShellFile);
                return System.Diagnostics.Process.GetProcessById(int.Parse(shellProcess.StandardOutput.ReadToEnd().Trim()));
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        else
        {
            return process;
        }

        return null;
    }

    /// <summary>
    /// On macOS a script first kills the children of the bash process running the exporter's .sh
    /// file, then the stored process is killed. Temporary files are deleted and the exporter
    /// finalized without a report even when no process was recorded.
    /// </summary>
    public void KillPovExportProcess(PovExporter povExporter)
    {
        Process process;
        if (povExportProcess.TryGetValue(povExporter, out process))
        {
            try
            {
                if (BelleMex.IsMac)
                {
                    string shellFile = Path.Combine(_renderManager.RenderQueueCachedDataDirectory, "killpov.sh");
                    // PID 확인 Shellfile 작성 시작
                    using (StreamWriter sw = new StreamWriter(shellFile, false))
                    {
                        sw.WriteLine("#!/bin/bash");
                        sw.WriteLine("pkill -P $(ps x -o pid,command | grep [/]bin/bash | awk '$3 == \"" + EscapeForShellAwkString(Path.ChangeExtension(povExporter.conf.povPath, ".sh")) + "\"' | awk '{print $1}')");
                        sw.Flush();
                    }
                    // PID 확인 Shellfile 작성 완료
                    ProcessStartInfo startInfo = new ProcessStartInfo()
                    {
                        FileName = "/bin/bash",
                        ArgumentList = { shellFile }
                    };
                    Process shellProcess = new Process()
                    {
                        StartInfo = startInfo
                    };
                    shellProcess.Start();
                    shellProcess.WaitForExit();
                    File.Delete(shellFile);
                }
                process.Kill();
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }
            povExportProcess.Remove(povExporter);
        }
        try
        {
            // Shell 혹은 POV에서 생성한 임시파일 삭제
            foreach (var tmpFile in povExporter.GetTempFileList())
            {
                try
                {
                    if (File.Exists(tmpFile))
                    {
                        File.Delete(tmpFile);
                    }
                }
                catch { }
            }
            finalizePovExport(povExporter, false);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }


    /// <returns>True if the bricks can be pasted into current editing model.</returns>
    public bool isPossibleToPaste(List<LDrawPrimitive> primitiveList)
    {
        if (!SubModelEditingManager.Instance.IsEditingPart)
        {
            return true;
        }
        HashSet<LDrawModel> submodelSet = new HashSet<LDrawModel>();

        foreach (var prim in primitiveList)
        {
            if (prim is LDrawPart)
            {
                LDrawPart part = prim as LDrawPart;
                if (part.Model != null && part.Model.IsUserLevelSubModel)
                {
                    extractSubmodels(submodelSet, part.Model);
                }
            }
        }

        if (_assemblyManager.EditingPart != null && submodelSet.Contains(_assemblyManager.EditingPart.Model))
        {
            return false;
        }

        foreach (LDrawPart part in SubModelEditingManager.Instance.EditingPartHList)
        {
            if (part.Model.IsUserLevelSubModel && submodelSet.Contains(part.Model))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Depth-first collection; a model already in the set is not entered again, so cycles end.
    /// </summary>
    void extractSubmodels(HashSet<LDrawModel> retSet, LDrawModel model)
    {
        retSet.Add(model);
        foreach (var part in model.SubLDrawPartsList)
        {
            if (part.Model != null && part.Model.IsUserLevelSubModel
                && !retSet.Contains(part.Model))
            {
                extractSubmodels(retSet, part.Model);
            }
        }
    }

    /// <summary>
    /// For each selected part, the smallest or largest bound along the axis is found, then every
    /// part is shifted by its gap to the extreme over all parts. With smallest x bounds of 10 and
    /// 30 under Left, the second part moves by -20.
    /// </summary>
    public void alignSelectingBricks(AlignDirectionT direction)
    {
        List<LDrawPart> selectedList = SelectionManager.Instance.SelectingList;
        Dictionary<LDrawPart, float> partToDisplacementDictionary = new Dictionary<LDrawPart, float>();

        switch (direction)
        {
            case AlignDirectionT.Left:
                {
                    float maximumValue = float.MaxValue;
                    float tempFloat;
                    foreach (LDrawPart part in selectedList)
                    {
                        Vector3[] positions = part.getBoundsVertices();
                        tempFloat = float.MaxValue;
                        // When editing a sub-model or assembly, bounds are measured after the
                        // parent combined transform so alignment follows the view of the whole
                        // model.
                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                var t = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(positions[i]).x;
                                if (t < tempFloat)
                                    tempFloat = t;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = positions[i].x;
                                if (t < tempFloat)
                                    tempFloat = t;
                            }
                        }

                        if (tempFloat < maximumValue)
                        {
                            maximumValue = tempFloat;
                        }
                        partToDisplacementDictionary.Add(part, tempFloat);
                    }

                    foreach (KeyValuePair<LDrawPart, float> pair in partToDisplacementDictionary)
                    {
                        Vector3 newDirection = new Vector3(maximumValue - pair.Value, 0, 0);
                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            // The position is carried into the parent's space, shifted there, and
                            // carried back through the inverse, so the move follows that space's
                            // axes.
                            pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(
                                SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + newDirection);
                        }
                        else
                        {
                            pair.Key.Position += newDirection;
                        }
                    }
                }
                break;
            case AlignDirectionT.Right:
                {
                    // For Right, Bottom and Near the variable named maximumValue holds the largest
                    // bound; for Left, Top and Far it holds the smallest.
                    float maximumValue = float.MinValue;
                    float tempFloat;
                    foreach (LDrawPart part in selectedList)
                    {
                        Vector3[] positions = part.getBoundsVertices();
                        tempFloat = float.MinValue;

                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(positions[i]).x;
                                if (t > tempFloat)
                                    tempFloat = t;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = positions[i].x;
                                if (t > tempFloat)
                                    tempFloat = t;
                            }
                        }

                        if (tempFloat > maximumValue)
                        {
                            maximumValue = tempFloat;
                        }
                        partToDisplacementDictionary.Add(part, tempFloat);
                    }

                    foreach (KeyValuePair<LDrawPart, float> pair in partToDisplacementDictionary)
                    {
                        Vector3 newDirection = new Vector3(maximumValue - pair.Value, 0, 0);

                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(
                                SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + newDirection);
                        }
                        else
                        {
                            pair.Key.Position += newDirection;
                        }
                    }
                }
                break;
            case AlignDirectionT.Top:
                {
                    float maximumValue = float.MaxValue;
                    float tempFloat;
                    foreach (LDrawPart part in selectedList)
                    {
                        Vector3[] positions = part.getBoundsVertices();
                        tempFloat = float.MaxValue;

                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(positions[i]).y;
                                if (t < tempFloat)
                                    tempFloat = t;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = positions[i].y;
                                if (t < tempFloat)
                                    tempFloat = t;
                            }
                        }

                        if (tempFloat < maximumValue)
                        {
                            maximumValue = tempFloat;
                        }
                        partToDisplacementDictionary.Add(part, tempFloat);
                    }

                    foreach (KeyValuePair<LDrawPart, float> pair in partToDisplacementDictionary)
                    {
                        Vector3 newDirection = new Vector3(0, maximumValue - pair.Value, 0);
                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(
                                SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + newDirection);
                        }
                        else
                        {
                            pair.Key.Position += newDirection;
                        }
                    }
                }
                break;
            case AlignDirectionT.Bottom:
                {
                    float maximumValue = float.MinValue;
                    float tempFloat;
                    foreach (LDrawPart part in selectedList)
                    {
                        Vector3[] positions = part.getBoundsVertices();
                        tempFloat = float.MinValue;

                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(positions[i]).y;
                                if (t > tempFloat)
                                    tempFloat = t;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = positions[i].y;
                                if (t > tempFloat)
                                    tempFloat = t;
                            }
                        }

                        if (tempFloat > maximumValue)
                        {
                            maximumValue = tempFloat;
                        }
                        partToDisplacementDictionary.Add(part, tempFloat);
                    }

                    foreach (KeyValuePair<LDrawPart, float> pair in partToDisplacementDictionary)
                    {
                        Vector3 newDirection = new Vector3(0, maximumValue - pair.Value, 0);
                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(
                                SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + newDirection);
                        }
                        else
                        {
                            pair.Key.Position += newDirection;
                        }
                    }
                }
                break;
            case AlignDirectionT.Far:
                {
                    float maximumValue = float.MaxValue;
                    float tempFloat;
                    foreach (LDrawPart part in selectedList)
                    {
                        Vector3[] positions = part.getBoundsVertices();
                        tempFloat = float.MaxValue;

                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(positions[i]).z;
                                if (t < tempFloat)
                                    tempFloat = t;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = positions[i].z;
                                if (t < tempFloat)
                                    tempFloat = t;
                            }
                        }

                        if (tempFloat < maximumValue)
                        {
                            maximumValue = tempFloat;
                        }
                        partToDisplacementDictionary.Add(part, tempFloat);
                    }

                    foreach (KeyValuePair<LDrawPart, float> pair in partToDisplacementDictionary)
                    {
                        Vector3 newDirection = new Vector3(0, 0, maximumValue - pair.Value);
                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(
                                SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + newDirection);
                        }
                        else
                        {
                            pair.Key.Position += newDirection;
                        }
                    }
                }
                break;
            case AlignDirectionT.Near:
                {
                    float maximumValue = float.MinValue;
                    float tempFloat;
                    foreach (LDrawPart part in selectedList)
                    {
                        Vector3[] positions = part.getBoundsVertices();
                        tempFloat = float.MinValue;

                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(positions[i]).z;
                                if (t > tempFloat)
                                    tempFloat = t;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < positions.Length; ++i)
                            {
                                float t = positions[i].z;
                                if (t > tempFloat)
                                    tempFloat = t;
                            }
                        }

                        if (tempFloat > maximumValue)
                        {
                            maximumValue = tempFloat;
                        }
                        partToDisplacementDictionary.Add(part, tempFloat);
                    }

                    foreach (KeyValuePair<LDrawPart, float> pair in partToDisplacementDictionary)
                    {
                        Vector3 newDirection = new Vector3(0, 0, maximumValue - pair.Value);
                        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                        {
                            pair.Key.Position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(
                                SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(pair.Key.Position) + newDirection);
                        }
                        else
                        {
                            pair.Key.Position += newDirection;
                        }
                    }
                }
                break;
        }
        // One signal covers all moved parts, since every selected part has a dictionary entry.
        _signalBus.Fire(new PrimitivesTransformChangedSignal(partToDisplacementDictionary.Keys));
        _loadedFileServiceSetter.SetLoadedFileDirty(true);
    }

    /// <summary>
    /// Turns the model's content 90 degrees about z for up or down, or about x for left or right,
    /// while every placed instance gets the inverse so nothing moves in the world. Any other
    /// direction leaves the identity, and translateABrick then changes nothing.
    /// </summary>
    public void RotateModelOrientation(LDrawFile targetFile, LDrawModel targetModel, Vector3 direction)
    {
        Matrix4x4 rotationMatrix = Matrix4x4.identity;
        if (direction == Vector3.up)
        {
            // The translation is minus the rotated point at the bounds centre plus extents.x along
            // x, so that point of the old bounds lands at the model's origin after the turn.
            rotationMatrix = Matrix4x4.TRS(Quaternion.Euler(0, 0, 90) * (targetModel.Bounds.center + Vector3.right * targetModel.Bounds.extents.x) * -1f, Quaternion.Euler(0, 0, 90), Vector3.one);
        }
        else if (direction == Vector3.down)
        {
            rotationMatrix = Matrix4x4.TRS(Quaternion.Euler(0, 0, -90) * (targetModel.Bounds.center + Vector3.left * targetModel.Bounds.extents.x) * -1f, Quaternion.Euler(0, 0, -90), Vector3.one);
        }
        else if (direction == Vector3.left)
        {
            rotationMatrix = Matrix4x4.TRS(Quaternion.Euler(-90, 0, 0) * (targetModel.Bounds.center + Vector3.forward * targetModel.Bounds.extents.z) * -1f, Quaternion.Euler(-90, 0, 0), Vector3.one);
        }
        else if (direction == Vector3.right)
        {
            rotationMatrix = Matrix4x4.TRS(Quaternion.Euler(90, 0, 0) * (targetModel.Bounds.center + Vector3.back * targetModel.Bounds.extents.z) * -1f, Quaternion.Euler(90, 0, 0), Vector3.one);
        }

        Matrix4x4 invertedRotationMatrix = rotationMatrix.inverse;

        foreach (var part in targetModel.SubLDrawPartsList)
        {
            // Inner parts get the turn on the left, in the model's own space.
            translateABrick(part, rotationMatrix * part.TransformMatrix);
        }

        foreach (var part in targetModel.SubscribedPartsSetForSubModel)
        {
            // Each placed instance gets the inverse on the right, so T·M⁻¹·(M·child) equals
            // T·child and its content keeps its world place.
            translateABrick(part, part.TransformMatrix * invertedRotationMatrix);
        }

        targetModel.notifyModified();
    }
};
