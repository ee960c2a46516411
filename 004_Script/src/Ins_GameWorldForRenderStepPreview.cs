/*
 * Keeps the scene's part objects in line with the loaded file's active model, and runs start-up,
 * window focus and the quit sequence. File, model and quality events mostly reset state and set
 * flags. Update then clears the scene, queues every LDrawPart of the active model and builds up to
 * 100 per frame through addPart. It also updates the progress box and raises onCompleteOpenModel
 * once the queue is empty. Parts that are not ready go back into the same queue, so a load spans
 * several frames. Quitting is held back by WantsToQuit until ApplicationExitRoutine has offered to
 * save each modified open file.
 */
using PriviNex;
using Script.Preference;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.StudioZenject.Signals.Model;
using Script.PriviNex.Analytics;
using Script.Render;
using Script.Supports;
using Script.UI_Script.Viewport;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text;
using UnityEngine;
using Zenject;


/// <summary>
/// A scene component whose children are the part objects; Zenject supplies its services through
/// Init, and Awake publishes it as Current.
/// </summary>
public class Ins_GameWorldForRenderStepPreview : MonoBehaviour
{
    #region Ins_GameWorldForRenderStepPreview : Variables

    /// <summary>
    /// Set in Awake, so it holds the instance that woke last.
    /// </summary>
    public static Ins_GameWorldForRenderStepPreview Current;
    
    /// <summary>
    /// Objects destroyed when a load is aborted from the progress box; the list is emptied after
    /// that.
    /// </summary>
    public List<GameObject> abortGameObjectList = new List<GameObject>();
    
    /// <summary>
    /// Filled with the quoted values of each socket message by the receive callback, which runs on
    /// a thread-pool thread rather than the main thread.
    /// </summary>
    private List<string> filesFromMessage = new List<string>();
    private List<string> filesToOpen = new List<string>();
    /// <summary>
    /// Static and nullable; null and false both block quitting in WantsToQuit and
    /// OnApplicationQuit, and only ApplicationExitRoutine sets it to true.
    /// </summary>
    private static bool? isAllowQuit;
    /// <summary>
    /// True while no socket message is pending. The socket coroutine starts an accept only when it
    /// is true and then clears it, and the receive callback sets it again. It starts true so the
    /// first accept begins at once.
    /// </summary>
    private bool isFileOpenMessageDone = true;
    private bool isHideGround = false;
    /// <summary>
    /// Cleared when Update starts building the active model and set again when the queue drains or
    /// the load is aborted; addPart raises onAddedPart only while it is true, so bulk loading
    /// raises no per-part events.
    /// </summary>
    private bool m_isOpenOrLoadModelIsCompleted = true;
    
    
    
    /// <summary>
    /// Set by a rendering-quality change and by Start; Update consumes it on its next frame that
    /// has a loaded file and rebuilds the whole active model.
    /// </summary>
    private bool m_isNeedReLoad = false;
    private bool waitToOpenFile;
    private BelleMex _belleMex;
    private BelleMexWrapper _belleMexWrapper;
    private IStudioAnalyticsService _studioAnalyticsService;
    private TabbarManager _tabbarManager;
    private LocalRepository _localRepository;
    private IColorLibrary _colorLibrary;
    private ILoadedFileService _loadedFileService;
    private string _povRayRenderCachedDataPath;
    private SignalBus _signalBus;
    private IAppearancePreferences _appearancePreferences;
    /// <summary>
    /// Buffer that holds the batch taken from the queue in the current frame; it is cleared at the
    /// start of each batch.
    /// </summary>
    private List<LDrawPart> tempList = new List<LDrawPart>();


    /// <summary>
    /// Running sum of TotalBricks over parts added in the current load. It seeds the progress
    /// counters and is reset when a progress box is created, when the queue empties, on close-all
    /// and on abort.
    /// </summary>
    private int m_loadCompletedPartsCount = 0;
    /// <summary>
    /// A size.x of zero marks the bounds as empty, so the first added part replaces them instead of
    /// being merged with the default box at the origin.
    /// </summary>
    private Bounds m_modelBounds = new Bounds();

    
    /// <summary>
    /// Raised for each part added after loading has completed, and for submodel parts while a
    /// submodel or assembly is edited.
    /// </summary>
    public LDrawPartDelegate onAddedPart = null;
    public LDrawStepLDrawPartDelegate onRemovedPart = null;
    /// <summary>
    /// Set by OnFileChanged; Update clears it and rebuilds the active model.
    /// </summary>
    public bool m_isNeedOpenOrReLoadActiveModel = false;
    /// <summary>
    /// While true, Update does not declare the load complete, even when the queue is empty.
    /// </summary>
    public bool m_isOnPreparingOpenLDrawFile = false;
    
    public GameObject partPrefab;
    /// <summary>
    /// Parts waiting to be instantiated. AddPrimitives and addPart append to it, and Update takes
    /// up to 100 per frame.
    /// </summary>
    public List<LDrawPart> waitingPartToAddList = new List<LDrawPart>();
    
    
    /// <summary>
    /// Listening socket on macOS; OnDestroy and the exit routine close it and set it to null.
    /// </summary>
    private Socket socketForFileOpen;

    /*
     * Constructor
     */
    Ins_GameWorldForRenderStepPreview()
    {
        // Both fields start out as the same dictionary. The public property can point the working
        // map elsewhere, and HandlePrepareOpenLDrawFile, HandleCloseAll and OnFileChanged clear
        // this one and point it back.
        ldrawPartToDrawableElementDicForFile = new Dictionary<LDrawPart, Ins_DrawableElement>();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_modelBounds.size = Vector3.zero;
    }
    #endregion Ins_GameWorldForRenderStepPreview : Variables
    
    /// <summary>
    /// Working map from part to its drawable element, used by add, remove, step changes and colour
    /// refreshes.
    /// </summary>
    private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDic;
    private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDicForFile;

    #region Ins_GameWorldForRenderStepPreview : Properties
    public Dictionary<LDrawPart, Ins_DrawableElement> LDrawPartToDrawableElementDic
    {
        get { return this.ldrawPartToDrawableElementDic; }
        set { this.ldrawPartToDrawableElementDic = value; }
    }

    /// <summary>
    /// True from the frame Update starts a build until the queue drains or the load is aborted.
    /// </summary>
    public bool IsOnOpenOrLoadingModel
    {
        get { return !this.m_isOpenOrLoadModelIsCompleted; }
    }

    public bool IsHidedGround
    {
        get { return isHideGround; }
        set
        {
            // hideGround runs only on an actual change, so setting the same value does no scene
            // lookup.
            if (this.isHideGround != value)
            {
                this.isHideGround = value;
                hideGround();
            }
        }
    }

    public bool IsOnExitRoutine { get; set; }

    public bool IsFocused { get; set; }

    #endregion Ins_GameWorldForRenderStepPreview : Properties

    #region Ins_GameWorldForRenderStepPreview : Methods

    /// <summary>
    /// Passes the new current step to every element built so far; parts still in the queue are not
    /// notified.
    /// </summary>
    public void HandleCurrentStepChanged(LDrawStep currentStep)
    {
        foreach (Ins_DrawableElement element in ldrawPartToDrawableElementDic.Values)
        {
            element.HandleCurrentStepChanged(currentStep, true);
        }
    }
    
    /// <summary>
    /// Only LDrawPart items are kept; they are instantiated later by Update, not here.
    /// </summary>
    private void AddPrimitives(IReadOnlyCollection<LDrawPrimitive> primitiveList)
    {
        this.waitingPartToAddList.AddRange(primitiveList.OfType<LDrawPart>());
    }
    
    /// <summary>
    /// Instantiates the Part prefab for one part and registers its element. It returns null when
    /// the part has no step, when it was re-queued because its mesh is not ready, or when it
    /// belongs to a submodel drawn as a unit that is not the active model.
    /// </summary>
    public GameObject addPart(LDrawPart part)
    {

        if (part.ParentStep == null)
        {
            return null;
        }

        // The mesh is not ready yet, so the part is queued and tried again by Update. A part with
        // no model yet passes on to the null check further down.
        if (!ModelLibrary.Instance.IsModelOptimized(part.PartName) || part.Model?.IsFullyLoadedWithPhysicalInfo == false)
        {
            waitingPartToAddList.Add(part);
            return null;
        }
        
        // A part whose model has an original file name also waits until that name is optimized in
        // the library.
        if(!String.IsNullOrEmpty(part.Model?.OriginalFilename) &&
            !ModelLibrary.Instance.IsModelOptimized(part.Model.OriginalFilename))
        {
            waitingPartToAddList.Add(part);
            return null;
        }


        // Parts of a submodel drawn as a unit get no object here. After loading, while a submodel
        // or assembly is being edited, onAddedPart is still raised for them.
        if (part.ParentStep.ParentModel.IsRenderedAsSubModel &&
            part.ParentStep.ParentModel != this._loadedFileService.LoadedFile.ActiveModel)
        {
            if (this.onAddedPart != null && this.m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
            {
                this.onAddedPart(part);
            }
            return null;
        }

        // A part with no model gets an empty one marked as parsed, so the bounds code below has a
        // Model to read.
        if (part.Model == null)
        {
            part.Model = new LDrawModel();
            part.Model.IsParsed = true;
        }
        
        GameObject obj = null;
        // The prefab is loaded from Resources the first time and then cached in the field.
        if (partPrefab == null)
        {
            partPrefab = Resources.Load("Part") as GameObject;
        }
        obj = UnityEngine.Object.Instantiate(partPrefab);
        obj.name = part.PartName + "_" + part.ColorCode;
        obj.transform.SetParent(this.transform);

        var script = (Ins_DrawableElement) obj.GetComponent(typeof(Ins_DrawableElement));
        script.IsForStepEditor = false;
        // The prefab must have children named face, coloredFace and edge; Transform.Find returns
        // null for a child that is missing.
        script.draw(part, part.ColorCode, 
            obj.transform.Find("face"), 
            obj.transform.Find("coloredFace"), 
            obj.transform.Find("edge"), 
            true, false);
        script.OnUpdatePartTransform();
        
        // Dictionary.Add throws on a duplicate key, so a part can be added only once until the map
        // is cleared.
        this.ldrawPartToDrawableElementDic.Add(part, script);
        
        if (this.onAddedPart != null && this.m_isOpenOrLoadModelIsCompleted)
        {
            this.onAddedPart(part);
        }
       
        // A part that was already selected before its object existed raises its selection callback
        // again once the object is built.
        if (part.IsSelected && part.onSelectionStateChanged != null)
        {
            part.onSelectionStateChanged(part);
        }
        
        var partBounds = part.Model.Bounds;
        // Only the min and max corners are transformed. For example, with an identity matrix, min
        // (-1,0,-1) and max (1,2,1) give a box with centre (0,1,0) and size (2,2,2).
        Bounds partBoundsWorld = new Bounds(part.TransformMatrix.MultiplyPoint(partBounds.min), Vector3.zero);
        partBoundsWorld.Encapsulate(part.TransformMatrix.MultiplyPoint(partBounds.max));

        // The first part replaces the empty bounds; later parts grow them with Encapsulate.
        if (this.m_modelBounds.size.x == 0)
        {
            this.m_modelBounds = partBoundsWorld;
        }
        else
        {
            this.m_modelBounds.Encapsulate(partBoundsWorld);
        }
        
        return obj;
    }

    /// <summary>
    /// Runs before a file is parsed. It empties the part map and sets the preparing flag, which
    /// stops Update from reporting the load as complete until Update starts the real build.
    /// </summary>
    private void HandlePrepareOpenLDrawFile()
    {
        this.ldrawPartToDrawableElementDicForFile.Clear();
        this.ldrawPartToDrawableElementDic = this.ldrawPartToDrawableElementDicForFile;
        
        this.m_isOnPreparingOpenLDrawFile = true;
        
        ProgressBox.Instance(!m_isNeedReLoad, true);
        ProgressBox.current.Text = "Parsing a file...";
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount stays the same while the loop
    /// runs and each child is reached.
    /// </summary>
    private void HandleCloseAll()
    {
        if (this.transform.childCount != 0)
        {
            for (int i = 0; i < this.transform.childCount; i++)
            {
                Destroy(this.transform.GetChild(i).gameObject);
            }
            this.LDrawPartToDrawableElementDic.Clear();
        }
        
        this.ldrawPartToDrawableElementDicForFile.Clear();
        this.ldrawPartToDrawableElementDic = this.ldrawPartToDrawableElementDicForFile;
        this.m_loadCompletedPartsCount = 0;
        this.m_isOnPreparingOpenLDrawFile = false;
    }

    /// <summary>
    /// Each subscription made here is removed in OnDestroy.
    /// </summary>
    private void initEventHandler()
    {
        _appearancePreferences.BackGroundColor.ValueChanged += OnViewportBackgroundColorChanged;
        _appearancePreferences.RenderingQuality.ValueChanged += OnRenderingQualityChanged;
        _loadedFileService.FileChanged += OnFileChanged;
        _loadedFileService.ActiveModelChanged += OnActiveModelChanged;
        _belleMex.onPrepareOpenLDrawFile += HandlePrepareOpenLDrawFile;
        _belleMex.onCloseAll += HandleCloseAll;
        _belleMex.onProgressChanged += OnSutdioProgressChanged;
    }

    /// <summary>
    /// Removes the handlers added in initEventHandler and Init and the quit hook added in Awake,
    /// and closes the file-open socket.
    /// </summary>
    private void OnDestroy()
    {
        Application.wantsToQuit -= WantsToQuit;

        // Undoes the ambient intensity set in Start.
        RenderSettings.ambientIntensity = 0f;

        _appearancePreferences.BackGroundColor.ValueChanged -= OnViewportBackgroundColorChanged;
        _appearancePreferences.RenderingQuality.ValueChanged -= OnRenderingQualityChanged;
        _loadedFileService.FileChanged -= OnFileChanged;
        _loadedFileService.ActiveModelChanged -= OnActiveModelChanged;
        _belleMex.onPrepareOpenLDrawFile -= HandlePrepareOpenLDrawFile;
        _belleMex.onCloseAll -= HandleCloseAll;
        _belleMex.onProgressChanged -= OnSutdioProgressChanged;
        _signalBus.TryUnsubscribe<ColorMapChangedSignal>(OnColorMapChanged);
        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(this.HandlePrimitivesAdded);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(this.HandlePrimitivesRemoved);

        if (this.socketForFileOpen != null)
        {
            this.socketForFileOpen.Close();
            this.socketForFileOpen = null;
        }
    }

    /// <summary>
    /// Copies the parser's progress into the open progress box; nothing happens when no box is
    /// showing.
    /// </summary>
    private void OnSutdioProgressChanged(String text, long currentCount, long totalCount)
    {
        if (ProgressBox.current != null)
        {
            ProgressBox.current.CurrentCount = currentCount;
            ProgressBox.current.TotalCount = totalCount;
            ProgressBox.current.Text = text;
        }
    }

    /// <summary>
    /// Rebuilds the scene in this same call, unlike OnFileChanged, which only sets a flag for
    /// Update. Parts whose mesh is not ready are queued by addPart, and Update drains them
    /// afterwards.
    /// </summary>
    private void OnActiveModelChanged()
    {
        Ins_InsData insData = _loadedFileService?.LoadedFile?.InsData;
        
        if (insData != null)
        {
            Ins_DrawableElement.UseCMYKColor = insData.PageSetupData.UseCMYKColorTable;
        }
        
        
        SelectionManager.Instance.clearSelection();
        
        if (this.transform.childCount != 0)
        {
            foreach (var partElementPair in LDrawPartToDrawableElementDic)
            {
                // DestroyImmediate removes the objects before the new parts are added later in
                // this same call.
                DestroyImmediate(partElementPair.Value.gameObject);
            }
            this.LDrawPartToDrawableElementDic.Clear();
        }
        
        // Runs after the old objects are gone, so their assets can be unloaded before the new
        // model is built.
        Resources.UnloadUnusedAssets();
        GC.Collect();
        
        this.m_isNeedOpenOrReLoadActiveModel = false;
        this.waitingPartToAddList.Clear();
        this.m_modelBounds.size = Vector3.zero;

        // m_isOpenOrLoadModelIsCompleted is not changed here, so onAddedPart fires for each part
        // when no load is in progress.
        foreach (var step in _loadedFileService.LoadedFile.ActiveModel.Steps)
        {
            foreach (var primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    this.addPart(primitive as LDrawPart);
                }
            }
        }
    }

    /*
     * eventMethod
     */
    private void OnFileChanged()
    {
        Ins_InsData insData = _loadedFileService?.LoadedFile?.InsData;
        
        if (insData != null)
        {
            Ins_DrawableElement.UseCMYKColor = insData.PageSetupData.UseCMYKColorTable;
        }

        this.ldrawPartToDrawableElementDicForFile.Clear();
        this.LDrawPartToDrawableElementDic = this.ldrawPartToDrawableElementDicForFile;

        this.m_isNeedOpenOrReLoadActiveModel = true;
        this.waitingPartToAddList.Clear();
        this.m_modelBounds.size = Vector3.zero;

        LDrawFile openingLDrawFile = _loadedFileService.LoadedFile;

        // Adds the file to the tab list only once; a file that is already tabbed keeps the current
        // tab selection.
        if (!this._tabbarManager.tabbedLDrawFileList.Contains(openingLDrawFile))
        {
            this._tabbarManager.tabbedLDrawFileList.Add(openingLDrawFile);
            this._tabbarManager.currentOpeningLDrawFile = openingLDrawFile;
        }
    }

    /// <summary>
    /// Applies the new quality level and library mode, then empties the model library. It flags a
    /// reload so Update rebuilds the scene with the new meshes.
    /// </summary>
    public void OnRenderingQualityChanged(int prevQuality, int newQuality)
    {
        QualitySettings.SetQualityLevel(newQuality);
        LDrawPathLibrary.Instance.LibraryMode = newQuality;
        ModelLibrary.Instance.clearModelLibrary();
        this.m_isNeedReLoad = true;
        
        if (this._loadedFileService.LoadedFile == null)
        {
            return;
        }
        
        // Each submodel invalidates its sub-part models so that they are resolved again against
        // the cleared library.
        foreach (var subModel in this._loadedFileService.LoadedFile.SubModels)
        {
            subModel.InvalidateSubPartsModel();
        }
    }

    /// <summary>
    /// Sets the edge colours: black, light grey for black parts, and black at 0.6 alpha for
    /// transparent parts. It then pushes them into the shared edge materials.
    /// </summary>
    private void OnOutlineEdgeChanged()
    {
        this._colorLibrary.DefaultEdgeColor = Color.black;
        _colorLibrary.DefaultEdgeColorForBlack = new Color(0.7f, 0.7f, 0.7f, 1f);

        _colorLibrary.DefaultInsTransparentEdgeColor = new Color(0f, 0f, 0f, 0.6f);

        Ins_DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 3);
        Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHABLEND_ON");
        Ins_DrawableElement.TransparentEdgeMaterial.color = _colorLibrary.DefaultInsTransparentEdgeColor;
        Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");

        Ins_DrawableElement.EdgeMaterial.SetColor("_TintColor", _colorLibrary.DefaultEdgeColor);
        Ins_DrawableElement.EdgeMaterialForBlack.SetColor("_TintColor", _colorLibrary.DefaultEdgeColorForBlack);
    }

    /// <summary>
    /// Every viewport reads the new colour itself through reConfigureBackgroundColor; the colour
    /// arguments are not used.
    /// </summary>
    private void OnViewportBackgroundColorChanged(Color prevColor, Color newColor)
    {
        foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
        {
            viewport.reConfigureBackgroundColor();
        }
    }

    /*
     * Game Life Cycle
     */
    private void Start()
    {
        // Any exception during start-up shows an error window, and confirming that window quits
        // the application.
        try
        {
            var belleMex = this._belleMex;
            var recentlyOpenedModels = Preferences.Instance.RecentlyOpenedModels;
            
            this.initEventHandler();

            RenderSettings.ambientLight = Color.white * 1.45f;
            RenderSettings.ambientIntensity = 1.45f;

            Ins_DrawableElement.IsForInsMode = true;

            Ins_InsData insData = _loadedFileService?.LoadedFile?.InsData;
        
            if (insData != null)
            {
                Ins_DrawableElement.UseCMYKColor = insData.PageSetupData.UseCMYKColorTable;
            }
            
            // Passing the stored quality re-applies it and clears the model library.
            // m_isNeedReLoad then makes the first Update with a loaded file build the model.
            this.OnRenderingQualityChanged(0, _appearancePreferences.RenderingQuality.Value);
            this.m_isNeedReLoad = true;


            this.OnOutlineEdgeChanged();

            SecurityPlayerPrefs.init();

            Ins_StepItemDataManager stepItemDataManager = Ins_StepItemDataManager.Instance;

            var partIdInfoManager = PartIdInfoManager.Instance;
            var coupledBrickManager = CoupledBrickManager.Instacne;
            var blCurrencyInfoManager = BLCurrencyInfoManager.Instacne;

            // The socket that receives file-open requests is set up only on macOS.
            if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            {
                StartCoroutine(coRoutineForFileOpen());
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e);
            OkayWindow window = OkayWindow.Instantiate("Failed to initialize Studio.\r\nPlease reports to help@app-support.example");
            window.OnSubmit += isSuccess => { Application.Quit(); };
        }
    }

    /// <summary>
    /// Completes the accept on the connection and starts a single receive on it.
    /// </summary>
    private void callback_AcceptFileOpenMessage(IAsyncResult ar)
    {
        Socket listener = (Socket)ar.AsyncState;

        Socket workingSocket = listener.EndAccept(ar);

        // Each connection gets a new 1024-byte buffer and a single receive; bytes beyond that are
        // not read.
        AsyncObject obj = new AsyncObject(1024);
        obj.WorkingSocket = workingSocket;
        workingSocket.BeginReceive(obj.Buffer, 0, obj.Buffer.Length, SocketFlags.None, new AsyncCallback(callback_ReceiveFileOpenMessage), obj);
    }

    /// <summary>
    /// Splits a message into the values found between double quotes. A value counts only when its
    /// closing quote is directly followed by a comma.
    /// </summary>
    private List<string> splitFileOpenMessage(byte[] buffer)
    {
        List<string> result = new List<string>();

        // The text ends at the first zero byte, or at the end of the buffer if there is none, so
        // the unused tail of the buffer is not decoded.
        int len = 0;
        for (; len < buffer.Length; len++)
        {
            if (buffer[len] == 0)
            {
                break;
            }
        }
        string str = System.Text.Encoding.UTF8.GetString(buffer, 0, len);

        // For example, "a.io","b.io", gives a.io and b.io. Without the final comma, "a.io","b.io"
        // gives only a.io, because the last quote has no comma after it.
        int prevDqPos = 0;
        bool bOpenDq = false;
        for (int i = 0; i < str.Length; i++)
        {
            if (bOpenDq && str[i].Equals('\"'))
            {
                // A quote that is not followed by a comma is taken as part of the value. For
                // example, "x"y", gives x"y.
                if (str.Length > i + 1 && str[i + 1].Equals(','))
                {
                    string msgValue = str.Substring(prevDqPos + 1, i - prevDqPos - 1);
                    result.Add(msgValue);
                    bOpenDq = false;
                }
            }
            else if (str[i].Equals('\"'))
            {
                prevDqPos = i;
                bOpenDq = true;
            }
        }

        return result;
    }

    /// <summary>
    /// A zero-length read adds no files, but the done flag is still set, so the coroutine can
    /// accept the next connection.
    /// </summary>
    private void callback_ReceiveFileOpenMessage(IAsyncResult ar)
    {
        AsyncObject obj = (AsyncObject)ar.AsyncState;

        int len = obj.WorkingSocket.EndReceive(ar);
        if (len > 0)
        {
            List<string> tempFilesToOpen = splitFileOpenMessage(obj.Buffer);
            foreach(string file in tempFilesToOpen)
            {
                this.filesFromMessage.Add(file);
            }
        }
        isFileOpenMessageDone = true;
    }

    /// <summary>
    /// State passed from BeginReceive to its callback: the receive buffer and the socket it belongs
    /// to.
    /// </summary>
    public class AsyncObject
    {
        public Byte[] Buffer;
        public Socket WorkingSocket;
        public AsyncObject(Int32 bufferSize)
        {
            this.Buffer = new Byte[bufferSize];
        }
    }

    /// <summary>
    /// Listens on a loopback TCP port and publishes the port number in a file, so that another
    /// local process can send file-open messages to it.
    /// </summary>
    IEnumerator coRoutineForFileOpen()
    {
        // Port 0 lets the operating system choose a free port; the chosen port is read back from
        // LocalEndPoint below.
        IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Loopback, 0);

        socketForFileOpen = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socketForFileOpen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000);
        socketForFileOpen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 3000);

        try
        {
            socketForFileOpen.Bind(localEndPoint);
            socketForFileOpen.Listen(100);

            int localPort = ((IPEndPoint)socketForFileOpen.LocalEndPoint).Port;

            string path = "/var/tmp/bellemex/";
            string filePath = path + "launcherPort.txt";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // The file holds only the port number as ASCII text and is overwritten on each start.
            var writer = new StreamWriter(filePath, false, System.Text.Encoding.ASCII, 1024);
            writer.WriteLine(localPort);
            writer.Close();
        }
        catch (Exception e)
        {
            // If setup fails, the socket is closed and the exception is logged and rethrown, which
            // ends the coroutine.
            socketForFileOpen.Close();
            socketForFileOpen = null;

            UnityEngine.Debug.Log(e);
            throw e;
        }

        // Accepts one connection at a time. After BeginAccept clears the flag, the loop polls
        // every 0.1 seconds until the receive callback sets the flag again.
        while (true)
        {
            if (isFileOpenMessageDone == false)
            {
                yield return new WaitForSeconds(0.1f);
                continue;
            }
            else
            {
                isFileOpenMessageDone = false;
            }

            socketForFileOpen.BeginAccept(new AsyncCallback(callback_AcceptFileOpenMessage), socketForFileOpen);

            UnityEngine.Debug.Log("Ready to get file open requests ...");
        }
    }

    /// <summary>
    /// Each frame it drains a batch of queued parts and updates the progress box. It then reports
    /// completion or handles an abort, and finally starts a rebuild if one was requested. The
    /// rebuild only queues parts, which the next frames then build.
    /// </summary>
    private void Update()
    {
        // With no loaded file the whole update is skipped, including a pending reload, which stays
        // set until a file is loaded.
        if(_loadedFileService.LoadedFile == null)
        {
            return;
        }
        
        if (waitingPartToAddList.Count != 0)
        {
            // A load started by queued parts alone gets its own progress box, and the running
            // count starts from zero.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(false);
                this.m_loadCompletedPartsCount = 0;
            }

            // All four counters start from the bricks already completed in this load. They are
            // then raised by the remaining queue and by the current batch.
            int totalParts = this.m_loadCompletedPartsCount;
            int totalParts2 = this.m_loadCompletedPartsCount;
            int totalSteps = this.m_loadCompletedPartsCount;
            int completeSteps = this.m_loadCompletedPartsCount;

            this.tempList.Clear();
            // At most 100 parts are taken per frame. For example, 250 queued parts take three
            // frames (100, 100, then 50), plus more frames for any parts that addPart puts back.
            if (this.waitingPartToAddList.Count > 100)
            {
                this.tempList.AddRange(this.waitingPartToAddList.GetRange(0, 100));
                this.waitingPartToAddList.RemoveRange(0, 100);
            }
            else
            {
                this.tempList.AddRange(this.waitingPartToAddList);
                this.waitingPartToAddList.Clear();
            }

            // Counts the parts still queued after the batch was removed. A part whose model is
            // loaded adds its GetLoadProgress counts, and any other part adds one.
            for (int i = 0; i < this.waitingPartToAddList.Count; i++)
            {
                if (ModelLibrary.Instance.isModelLoaded(this.waitingPartToAddList[i].PartName, false))
                {
                    if (ProgressBox.current != null)
                    {
                        if (ModelLibrary.Instance.isModelLoaded(this.waitingPartToAddList[i].PartName, false))
                        {
                            int complete = 0;
                            int all = 0;
                            this.waitingPartToAddList[i].Model.GetLoadProgress(out complete, out all);
                            totalParts += complete;
                            totalParts2 += all;
                            totalSteps += complete;
                        }
                        else
                        {
                            totalParts++;
                            totalSteps++;
                        }
                    }
                }
                else
                {
                    totalParts++;
                    totalSteps++;
                }
            }

            // Builds the batch. A part that addPart puts back on the queue will be tried again in
            // a later frame.
            for (int i = 0; i < this.tempList.Count; i++)
            {
                var result = this.addPart(this.tempList[i]);
                if (result != null)
                {
                    if (ProgressBox.current != null)
                    {
                        // A built part adds its TotalBricks both to the running count and to every
                        // counter, including the completed-steps counter.
                        this.m_loadCompletedPartsCount += this.tempList[i].Model.TotalBricks;
                        totalParts2 += this.tempList[i].Model.TotalBricks;
                        totalParts += this.tempList[i].Model.TotalBricks;
                        totalSteps += this.tempList[i].Model.TotalBricks;
                        completeSteps += this.tempList[i].Model.TotalBricks;
                    }
                }
                else
                {
                    if (ProgressBox.current != null)
                    {
                        if (ModelLibrary.Instance.isModelLoaded(this.tempList[i].PartName, false))
                        {
                            int complete = 0;
                            int all = 0;
                            this.tempList[i].Model.GetLoadProgress(out complete, out all);
                            totalParts += complete;
                            totalParts2 += all;
                            totalSteps += complete;
                        }
                        else
                        {
                            totalParts++;
                            totalSteps++;
                        }
                    }
                }
            }

            // Shows "Loading parts" when totalParts is larger than totalParts2, and "Rendering
            // parts" otherwise. For example, one built part of 5 bricks from a zero start makes
            // both counters 5, so the box shows rendering, 5 of 5.
            if (ProgressBox.current != null)
            {
                if (totalParts > totalParts2)
                {
                    ProgressBox.current.TotalCount = totalParts;
                    ProgressBox.current.CurrentCount = totalParts2;

                    ProgressBox.current.Text = "Loading parts...";
                }
                else
                {
                    ProgressBox.current.TotalCount = totalSteps;
                    ProgressBox.current.CurrentCount = completeSteps;

                    ProgressBox.current.Text = "Rendering parts...";
                }
            }

            // When the queue is empty the progress box is completed and the preparing flag is
            // cleared, so the completion check below can run on this same frame.
            if (this.waitingPartToAddList.Count == 0)
            {
                this.m_loadCompletedPartsCount = 0;
                this.m_isOnPreparingOpenLDrawFile = false;
                if (ProgressBox.current != null)
                {
                    ProgressBox.current.Complete();
                }
            }
            else
            {
                // While a build is in progress, the bounds collected so far are reported after
                // each batch, once they have a non-zero width.
                if (!this.m_isOpenOrLoadModelIsCompleted)
                {
                    if (this.m_modelBounds.size.x > 0)
                    {
                        if (this._belleMex.onLoadingModelBoundsUpdated != null)
                        {
                            this._belleMex.onLoadingModelBoundsUpdated(this.m_modelBounds);
                        }
                    }
                }
            }
        }

        // Marks the load as complete only once. This needs an empty queue and no file still being
        // prepared, and it raises onCompleteOpenModel.
        if (!this.m_isOpenOrLoadModelIsCompleted &&
            this.waitingPartToAddList.Count == 0 &&
            !this.m_isOnPreparingOpenLDrawFile)
        {
            this.m_isOpenOrLoadModelIsCompleted = true;

            this.m_loadCompletedPartsCount = 0;
            if (ProgressBox.current != null)
            {
                ProgressBox.current.Complete();
            }

            if (this._belleMex.onCompleteOpenModel != null)
            {
                this._belleMex.onCompleteOpenModel();
            }
            
            StartCoroutine(OnAfterCompleteOpenModelCo());
        }

        // An abort during preparing or loading drops the queue, closes the most recently opened
        // tab and cancels the file open.
        if (ProgressBox.current != null && ProgressBox.current.IsAborted)
        {
            if (this.m_isOnPreparingOpenLDrawFile || !this.m_isOpenOrLoadModelIsCompleted)
            {
                this.m_isOpenOrLoadModelIsCompleted = true;

                this.waitingPartToAddList.Clear();

                try
                {
                    // The tab of the last opened file is taken as the one being loaded. Any
                    // exception while looking it up or closing it is ignored, so the rest of the
                    // abort still runs.
                    Tabbar_TabItem tab = Tabbar.Current.OpenedTabMap[this._tabbarManager.OpenedLDrawFileList[this._tabbarManager.OpenedLDrawFileList.Count - 1]];

                    for (int i = 0; i < this.abortGameObjectList.Count; i++)
                    {
                        Destroy(this.abortGameObjectList[i]);
                    }
                    this.abortGameObjectList.Clear();

                    tab.close(true);
                }
                catch
                {

                }

                ProgressBox.current.Complete();
                this.m_loadCompletedPartsCount = 0;
                this.m_isOnPreparingOpenLDrawFile = false;

                this._belleMex.CancelFileOpen();
            }
        }

        // A rebuild runs only when a new file or a reload was requested. A reload request takes
        // the "Adjusting polygons" text.
        if (!this.m_isNeedOpenOrReLoadActiveModel && !this.m_isNeedReLoad)
        {
            return;
        }
        
        // The reload flag is read before all the request flags are cleared, so the progress text
        // matches the kind of request.
        bool isReLoad = this.m_isNeedReLoad;
        this.m_isOpenOrLoadModelIsCompleted = false;

        this.m_isNeedOpenOrReLoadActiveModel = false;
        this.m_isOnPreparingOpenLDrawFile = false;
        this.m_isNeedReLoad = false;

        ProgressBox.Instance(!isReLoad, true);
        if (isReLoad)
        {
            ProgressBox.current.Text = "Adjusting polygons...";
        }
        else
        {
            ProgressBox.current.Text = "Parsing a file...";
        }

        SelectionManager.Instance.clearSelection();

        // The old objects are destroyed at the end of the frame; the new parts are only queued
        // here and are built from the next frame on.
        if (this.transform.childCount != 0)
        {
            for (int i = 0; i < this.transform.childCount; i++)
            {
                Destroy(this.transform.GetChild(i).gameObject);
            }
            this.LDrawPartToDrawableElementDic.Clear();
        }

        foreach (var step in _loadedFileService.LoadedFile.ActiveModel.Steps)
        {
            this.AddPrimitives(step.SubPrimitives);
        }
    }

    private IEnumerator OnAfterCompleteOpenModelCo()
    {
        yield return null;

        yield return null;
    }

    /// <summary>
    /// Removes each primitive of the signal in turn, all from the same step.
    /// </summary>
    private void HandlePrimitivesRemoved(PrimitivesRemovedSignal signal)
    {
        foreach (var primitive in signal.Items)
        {
            RemovePrimitive(signal.Step, primitive);
        }
    }

    /// <summary>
    /// Ignores anything that is not an LDrawPart. It destroys the part's object right away and
    /// raises onRemovedPart.
    /// </summary>
    private void RemovePrimitive(LDrawStep step, LDrawPrimitive primitive)
    {
        if (primitive is not LDrawPart)
        {
            return;
        }
        
        LDrawPart part = primitive as LDrawPart;
        
        // Parts of a submodel drawn as a unit have no object of their own. Their removal is only
        // passed on, after loading, while a submodel or assembly is being edited.
        if (step.ParentModel.IsRenderedAsSubModel &&
            step.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
        {
            if(this.onRemovedPart != null && this.m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
            {
                this.onRemovedPart(step, primitive as LDrawPart);
            }
            return;
        }
        
        if (this.ldrawPartToDrawableElementDic.TryGetValue(part, out var deElement))
        {
            DestroyImmediate(deElement.gameObject);
            // While a submodel or assembly is being edited, the map entry stays even though its
            // object is destroyed.
            if (!SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
            {
                this.ldrawPartToDrawableElementDic.Remove(part);
            }
        }

        if (this.onRemovedPart != null)
        {
            this.onRemovedPart(step, part);
        }
    }

    /// <summary>
    /// Looks up BasePlatePlane by name on each call and turns its renderer on or off.
    /// </summary>
    private void hideGround()
    {
        if (isHideGround)
        {
            GameObject.Find("BasePlatePlane").GetComponent<MeshRenderer>().enabled = false;
        }
        else
        {
            GameObject.Find("BasePlatePlane").GetComponent<MeshRenderer>().enabled = true;
        }
    }

    /// <summary>
    /// Runs the final save and cleanup only after quitting is allowed. Before that, it starts the
    /// exit routine and returns.
    /// </summary>
    private void OnApplicationQuit()
    {
        string methodName = MethodBase.GetCurrentMethod().Name;
        _studioAnalyticsService.LogAction(methodName);

        if (!isAllowQuit.HasValue || isAllowQuit == false)
        {
            handApplicationExit();
            return;
        }

        _studioAnalyticsService.ReportActivityTrackingLog();
        string studioVersion = _localRepository.getVersionInfo()?.version.ToString() ?? "null";
        _studioAnalyticsService.ReportLaunch("Quit: " + studioVersion);

        // Clearing the crash flag that Awake set marks this run as having ended through this path.
        // The property is assigned to itself so that its setter runs with the changed value.
        Preferences.Instance.BelleMexConfig.IsCrashed = false;
        Preferences.Instance.BelleMexConfig = Preferences.Instance.BelleMexConfig;

        if (InstructionModeUIManager.Current != null)
        {
            // Writes the build-mode outline choice back into the preferences before they are
            // saved.
            _appearancePreferences.OutlineEdge.Value = InstructionModeUIManager.Current.m_useOutlineEdgeOnBuildMode;
        }

        Preferences.Instance.SaveAll();

        if (CollaborationManager.current != null)
        {
            CollaborationManager.current.Close();
        }

        ModelLibrary.Instance.terminate();

        _studioAnalyticsService.Terminate();

        // Removes the render temp files after the library and analytics have shut down.
        this.DeleteRenderTempFiles();

        if (Ins_GameWorldForStepEditor.Current != null)
        {
            Destroy(Ins_GameWorldForStepEditor.Current.gameObject);
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Vetoes quitting, and starts the exit routine, until ApplicationExitRoutine has set
    /// isAllowQuit to true.
    /// </summary>
    private bool WantsToQuit()
    {
        if (!isAllowQuit.HasValue || isAllowQuit == false)
        {
            handApplicationExit();
        }
        
        return isAllowQuit.HasValue && isAllowQuit == true;
    }

    /// <summary>
    /// Registers the quit hook, loads the preferences and brings the application window to the
    /// front.
    /// </summary>
    void Awake()
    {
        Application.wantsToQuit += WantsToQuit;

        try
        {
            Preferences.Instance.LoadAll();

            // Player builds set the crash flag at launch, and OnApplicationQuit clears it. A flag
            // that is still set at the next launch therefore means the last run did not end
            // through OnApplicationQuit.
            if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)
            {
                Preferences.Instance.BelleMexConfig.IsCrashed = true;
            }
            Preferences.Instance.BelleMexConfig = Preferences.Instance.BelleMexConfig;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        Ins_GameWorldForRenderStepPreview.Current = this;

        if(Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            // Runs osascript to make the application's process frontmost on macOS.
            string script = "tell application \"System Events\"\n" +
                                "\t\t\t\t\t\t\t\t\ttell process \"Studio\"\n" +
                                "\t\t\t\t\t\t\t\t\t\tset frontmost to true\n" +
                                "\t\t\t\t\t\t\t\t\tend tell\n" +
                                "\t\t\t\t\t\t\t\tend tell";

            Process process = new Process()
            {
                StartInfo =
                {
                    FileName = "/usr/bin/osascript",
                    Arguments = "-e '" + script + "'"
                }
            };

            process.Start();

        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            // On Windows, switches to the window that is currently active for this thread.
            Ins_GameWorldForRenderStepPreview.SwitchToThisWindow(Ins_GameWorldForRenderStepPreview.GetActiveWindow(), true);
        }

        // Editor runs return here and do not register the launcher.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            return;
        }

        StudioLauncherLib.RegisterStudioLauncherOnOSX();
    }

    private void launchPatcherAndExit()
    {
        StudioLauncherLib.LaunchPatcher();
        Application.Quit();
    }

    /// <summary>
    /// Returns the current working directory as a full path that ends with a separator.
    /// </summary>
    private static string getAppFolderPath()
    {
        string packageParentDirectoryPath;

        packageParentDirectoryPath = Environment.CurrentDirectory;

        return Path.GetFullPath(packageParentDirectoryPath + "/");
    }


    [DllImport("user32.dll")]
    static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

    /// <summary>
    /// Starts the exit routine only once. The routine clears IsOnExitRoutine when the user cancels,
    /// and another exit attempt can then start it again.
    /// </summary>
    public void handApplicationExit()
    {
        if (!this.IsOnExitRoutine)
        {
            this.IsOnExitRoutine = true;
            StartCoroutine(ApplicationExitRoutine());
        }
    }

    /// <summary>
    /// Clears the overlay panels, then walks the open files from the last one. It prompts to save
    /// each modified file and, unless cancelled, allows quitting and quits again.
    /// </summary>
    private IEnumerator ApplicationExitRoutine()
    {
        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");

        if (panelForOverlay != null)
        {
            for (int i = 0; i < panelForOverlay.transform.childCount; i++)
            {
                Destroy(panelForOverlay.transform.GetChild(i).gameObject);
            }
        }
        
        panelForOverlay = GameObject.Find("PanelForOverlayDepth1");

        if (panelForOverlay != null)
        {
            for (int i = 0; i < panelForOverlay.transform.childCount; i++)
            {
                Destroy(panelForOverlay.transform.GetChild(i).gameObject);
            }
        }
        
        List<LDrawFile> opendLDrawFileList = this._tabbarManager.OpenedLDrawFileList;

        LDrawFile prevFile = null;
        LDrawFile targetFile = null;

        // The loop ends when the list is empty, when the user cancels, or when only one file is
        // left and that file is unmodified.
        while(opendLDrawFileList.Count != 0 && this.IsOnExitRoutine)
        {
            targetFile = opendLDrawFileList[opendLDrawFileList.Count - 1];

            if (opendLDrawFileList.Count == 1)
            {
                if (!targetFile.IsModified)
                {
                    break;
                }
            }

            // The same file still being last means its save dialog is still open, so the loop
            // waits a frame. The dialog's submit removes the file.
            if (prevFile != null && targetFile == prevFile)
            {
                yield return null;
                continue;
            }

            // The modified file is opened first, and the dialog appears one frame later.
            if (targetFile.IsModified)
            {
                this._belleMex.openModelByLDrawFile(targetFile);
                _tabbarManager.currentOpeningLDrawFile = targetFile;
                
                yield return null;

                SaveNoCancelMessageDialog dialog = SaveNoCancelMessageDialog.Instantiate();
                dialog.Text = "Save changes of this model before closing?";
                dialog.onSubmit += (isYes) =>
                {
                    opendLDrawFileList.Remove(targetFile);
                    
                    if (isYes)
                    {
                        // Asks for a file path when the file has no path, does not end in .io, or
                        // does not exist. Otherwise it saves to the file's own path.
                        if (String.IsNullOrEmpty(targetFile.FilePath) ||
                            !targetFile.FilePath.ToLower().EndsWith(".io") ||
                            !File.Exists(targetFile.FilePath))
                        {
                            FileBrowserHelper.Current.SaveModel(
                                filePath =>
                                {
                                    _belleMexWrapper.saveModelToLocalFileSystem(filePath);
                                });
                        }
                        else
                        {
                            _belleMexWrapper.saveModelToLocalFileSystem();
                        }
                    }
                };
                
                // Cancelling clears IsOnExitRoutine, which ends the loop and stops the routine
                // before quitting.
                dialog.onCancel += (flag) =>
                {
                    IsOnExitRoutine = false;
                };
            }
            else
            {
                opendLDrawFileList.Remove(targetFile);
            }

            prevFile = targetFile;

            yield return null;
        }

        if (IsOnExitRoutine == false) 
        {
            yield break;
        }

        if (this.socketForFileOpen != null)
        {
            this.socketForFileOpen.Close();
            this.socketForFileOpen = null;
        }

        yield return null;

        // With isAllowQuit set, WantsToQuit now lets Application.Quit through, and
        // OnApplicationQuit does the final cleanup.
        isAllowQuit = true;
        Application.Quit();
    }

    /// <summary>
    /// Ignores UI input while the window has no focus.
    /// </summary>
    void OnApplicationFocus(bool isFocused)
    {
        UICamera.ignoreAllEvents = !isFocused;
        IsFocused = isFocused;

        QualitySettings.vSyncCount = 0;

        // In the macOS editor the frame rate always follows the 60/30 preference.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            Application.targetFrameRate = _appearancePreferences.UseMaxFrameRate60.Value ? 60 : 30;
            return;
        }

        // Without focus, the frame rate drops to 8 unless a collaboration session is connected.
        if (isFocused == false)
        {
            if(CollaborationManager.current == null || !CollaborationManager.current.isConnected)
            { 
                Application.targetFrameRate = 8;
                return;
            }
        }

        Application.targetFrameRate = _appearancePreferences.UseMaxFrameRate60.Value ? 60 : 30;
    }

    /// <summary>
    /// Deletes the files directly inside the render temp directory. Subdirectories are left, and
    /// the first delete that fails ends the loop, leaving the files after it.
    /// </summary>
    private void DeleteRenderTempFiles()
    {
        string path = _povRayRenderCachedDataPath;

        if (Directory.Exists(path) == false)
        {
            return;
        }

        string[] files = Directory.GetFiles(path);

        try
        {
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e);
            UnityEngine.Debug.Log(e.StackTrace);
        }
    }
    #endregion Ins_GameWorldForRenderStepPreview : Methods

    #region Ins_GameWorldForRenderStepPreview : delegate

    public delegate void LDrawPartDelegate(LDrawPart part);
    public delegate void LDrawStepLDrawPartDelegate(LDrawStep step, LDrawPart part);
    public delegate void VoidDelegate();

    #endregion Ins_GameWorldForRenderStepPreview : delegate

    /// <summary>
    /// Called by Zenject with the services; the signal subscriptions made here are removed in
    /// OnDestroy.
    /// </summary>
    [Inject]
    public void Init(
        BelleMex belleMex,
        BelleMexWrapper belleMexWrapper,
        IStudioAnalyticsService studioAnalyticsService,
        TabbarManager tabbarManager,
        LocalRepository localRepository,
        IColorLibrary colorLibrary, 
        IPovRayApplicationPaths povRayApplicationPaths,
        ILoadedFileService loadedFileService, 
        SignalBus signalBus,
        IAppearancePreferences appearancePreferences)
    {
        _belleMex = belleMex;
        _belleMexWrapper = belleMexWrapper;
        _studioAnalyticsService = studioAnalyticsService;
        _tabbarManager = tabbarManager;
        _localRepository = localRepository;
        _colorLibrary = colorLibrary;
        // Only the temp render path is kept from the paths service; DeleteRenderTempFiles uses it
        // at quit.
        _povRayRenderCachedDataPath = povRayApplicationPaths.TempRenderDataPath;
        _loadedFileService = loadedFileService;
        _signalBus = signalBus;
        _appearancePreferences = appearancePreferences;
        
        _signalBus.Subscribe<ColorMapChangedSignal>(OnColorMapChanged);
        _signalBus.Subscribe<PrimitivesAddedSignal>(this.HandlePrimitivesAdded);
        _signalBus.Subscribe<PrimitivesRemovedSignal>(this.HandlePrimitivesRemoved);

    }

    /// <summary>
    /// Switching each active element to Disable and back to its saved state makes it apply its
    /// colours again. Inactive elements are skipped.
    /// </summary>
    private void OnColorMapChanged(ColorMapChangedSignal signal)
    {
        foreach (var pair in this.LDrawPartToDrawableElementDic)
        {
            if (pair.Value.gameObject.activeSelf)
            {
                DrawableElement.DrawableElementStateT state = pair.Value.State;
                pair.Value.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable, null);
                pair.Value.UpdateEnableState(state, null);
            }
        }
    }

    /// <summary>
    /// Added primitives are only queued; Update instantiates them in batches.
    /// </summary>
    private void HandlePrimitivesAdded(PrimitivesAddedSignal signal)
    {
        this.AddPrimitives(signal.Items);
    }
}
