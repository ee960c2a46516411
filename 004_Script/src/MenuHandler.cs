using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using LEGOModelImporter;
using Zenject;
using Script.LDrawFiles;
using Script.Preference;
using Script.Services;
using Script.Services.WantedList;
using Script.UI_Script.PopUpDialog;
using Script.UI_Script.RecentWidget;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;

/// <summary>
/// The build mode's menu commands, from the menu bar, the tool bar, the shortcuts and the
/// viewport menus. Each command hands its work to the service that does it.
/// </summary>
public class MenuHandler : MonoBehaviour
{
    public delegate void VoidDelegator();

    /// <summary>
    /// Set in Start, so MenuHandler.Current is null until this object's first frame.
    /// </summary>
    public static MenuHandler Current;
    public bool IgnoreEvent { get; set; }

    private AssemblyManager _assemblyManager;
    private BelleMex _belleMex;
    private BelleMexWrapper _belleMexWrapper;
    private ILoadedFileService _loadedFileService;
    private Preferences _preferences;
    private IBasePlatePreferences _basePlatePreferences;
    private IPriviNexLoginDialogService _loginDialogService;
    private IPriviNexLoginService _loginService;
    private WantedListService _wantedListService;
    private List<ILDrawConverter> _ldrawConverters;
    private IViewStack _viewStack;
    private IHomeScreenController.Factory _homeScreenFactory;
    private ExportLxfmlPopupView.Factory _exportLxfmlPopupViewFactory;
    private PovExporter_Factory _povExporterFactory;
    private RecentWidget_Factory _recentWidgetFactory;
    private PreferencesWindow_Factory _preferencesWindowFactory;
    private SetImportWindow_Factory _setImportWindowFactory;
    private Import3DModelDialog_Factory _import3DModelDialogFactory;
    private UploadToMyModelsDialog_Factory _uploadToMyModelsDialogFactory;
    private AddToWantedListDialog_Factory _addToWantedListDialogFactory;
    private ILDrawFileForImport.Factory _ldrawFileForImportFactory;
    private SketchfabManager _sketchfabManager;

    [Inject]
    public void Init(BelleMex belleMex, BelleMexWrapper belleMexWrapper, ILoadedFileService loadedFileService, AssemblyManager assemblyManager,
        Preferences preferences, IBasePlatePreferences basePlatePreferences, IPriviNexLoginDialogService loginDialogService,
        IPriviNexLoginService loginService, WantedListService wantedListService, List<ILDrawConverter> ldrawConverters,
        IViewStack viewStack, IHomeScreenController.Factory homeScreenFactory, ExportLxfmlPopupView.Factory exportLxfmlPopupViewFactory,
        PovExporter_Factory povExporterFactory, RecentWidget_Factory recentWidgetFactory, PreferencesWindow_Factory preferencesWindowFactory,
        SetImportWindow_Factory setImportWindowFactory, Import3DModelDialog_Factory import3DModelDialogFactory,
        UploadToMyModelsDialog_Factory uploadToMyModelsDialogFactory, AddToWantedListDialog_Factory addToWantedListDialogFactory,
        ILDrawFileForImport.Factory ldrawFileForImportFactory, SketchfabManager sketchfabManager)
    {
        _belleMex = belleMex;
        _belleMexWrapper = belleMexWrapper;
        _loadedFileService = loadedFileService;
        _assemblyManager = assemblyManager;
        _preferences = preferences;
        _basePlatePreferences = basePlatePreferences;
        _loginDialogService = loginDialogService;
        _loginService = loginService;
        _wantedListService = wantedListService;
        _ldrawConverters = ldrawConverters;
        _viewStack = viewStack;
        _homeScreenFactory = homeScreenFactory;
        _exportLxfmlPopupViewFactory = exportLxfmlPopupViewFactory;
        _povExporterFactory = povExporterFactory;
        _recentWidgetFactory = recentWidgetFactory;
        _preferencesWindowFactory = preferencesWindowFactory;
        _setImportWindowFactory = setImportWindowFactory;
        _import3DModelDialogFactory = import3DModelDialogFactory;
        _uploadToMyModelsDialogFactory = uploadToMyModelsDialogFactory;
        _addToWantedListDialogFactory = addToWantedListDialogFactory;
        _ldrawFileForImportFactory = ldrawFileForImportFactory;
        _sketchfabManager = sketchfabManager;
    }

    /// <summary>
    /// Read from the service on each use, so it always follows the currently loaded file.
    /// </summary>
    private LDrawFile LoadedFile => _loadedFileService.LoadedFile;

    /// <summary>
    /// While IgnoreEvent is set (the tutorial), commands are dropped unless useIgnoreFlag is false.
    /// A trailing "..." is stripped, so "Save As..." reaches "Save As".
    /// </summary>
    public void handleMenuSelection(string menuName, VoidDelegator callback = null, bool useIgnoreFlag = true)
    {
        if (useIgnoreFlag && this.IgnoreEvent) return;

        if (menuName.EndsWith("..."))
        {
            menuName = menuName.Substring(0, menuName.Length - 3);
        }
        switch (menuName)
        {
            // The home screen is created only if none is on the view stack.
            case "Welcome to Studio": if (!_viewStack.GetView<IHomeScreenView>(out _)) _homeScreenFactory.Create(); break;
            case "New": this.HandleNew(); callback?.Invoke(); break;
            case "Open":
            case "Open File": this.HandleOpen(callback); break;
            case "Open IO File": FileBrowserHelper.Current.OpenModelIO(() => callback?.Invoke()); break;
            case "Open LDD File": FileBrowserHelper.Current.OpenModelLDD(() => callback?.Invoke()); break;
            case "Open LDraw File": FileBrowserHelper.Current.OpenModelLDraw(() => callback?.Invoke()); break;
            case "Save": this.HandleSaveModel(); break;
            case "Save As": this.HandleSaveAsModel(); break;
            case "Import Model": this.HandleImportModel(callback); break;
            case "Import LEGO Set": this.HandleImportLEGOSet(callback); break;
            case "Import 3D Model": this.HandleImport3DModel(callback); break;
            case "Import Mosaic": this.HandleImportMosaic(callback); break;
            case "Export As LDraw": this.HandleExportAsLDraw(callback); break;
            case "Export As LXF": this.HandleExportAsLxf(callback); break;
            case "Export As Collada": this.HandleExportAsCollada(callback); break;
            case "Export As POV-Ray": this.HandleExportAsPovRay(callback); break;
            case "Export As Mosaic": this.HandleExportAsMosick(callback); break;
            case "Export to Sketchfab": this.HandleExportToSketchFab(callback); break;
            case "Export Parts List as CSV": this.HandleExportAsCSV(callback); break;
            case "Export Parts List as Wanted List XML": this.HandleExportAsWantedListXML(callback); break;
            case "Exit":
            case "Exit Studio":
            case "Quit Studio": this.HandleExit(callback); break;
            case "Undo": this.HandleUndo(callback); break;
            case "Redo": this.HandleRedo(callback); break;
            case "Copy": this.HandleCopy(callback); break;
            case "Cut": this.HandleCut(callback); break;
            case "Paste": this.HandlePaste(callback); break;
            case "Delete": this.HandleDelete(callback); break;
            case "Invert Selection": this.InvertSelection(); break;
            case "Preferences": this.HandlePreferences(callback); break;
            case "Zoom In": this.HandleZoomIn(callback); break;
            case "Zoom Out": this.HandleZoomOut(callback); break;
            case "Zoom to Fit": this.HandleZoomToFit(callback); break;
            case "Perspective": this.HandlePerspective(callback); break;
            case "Front":
            case "Back":
            case "Left":
            case "Right":
            case "Top":
            case "Bottom":
            case "Orthogonal": this.HandleSetCameraOrientation(menuName, callback); break;
            case "Add Viewport": this.HandleAddViewport(callback); break;
            case "Delete Viewport": this.HandleDeleteViewport(callback); break;
            case "Hide All Panels": this.HandleHideAllPanels(callback); break;
            case "Show All Panels": this.HandleShowAllPanels(callback); break;
            case "Hide Side Panel":
            // Both labels toggle. The current minimized state is passed and flipped, so the label
            // chosen does not decide the result.
            case "Show Side Panel": this.HandleShowHideSidePanelPanels(_preferences.LayoutInfo.IsRightPanelMinimized); break;
            case "Expand Building Palette":
            // Both labels call the same toggle.
            case "Collapse Building Palette": BuildingPalettePanel.Current?.ExpandOrCollapse(); break;
            case "Show Recently Used Parts":
            // Both labels toggle by whether the widget exists; the name only decides the menu
            // text.
            case "Hide Recently Used Parts": this.HandleSetRecentWidget(RecentWidget.Current == null); break;
            case "Hide Ground": this.HandleHideGround(callback); break;
            case "Show Ground": this.HandleShowGround(callback); break;
            case "Enter Full Screen": this.HandleEnterFullScreen(callback); break;
            case "Exit Full Screen": this.HandleExitFullScreen(callback); break;
            case "View Submodel": this.HandleViewSubmodel(callback); break;
            case "Create into Submodel": this.HandleCreateIntoSubmodel(callback); break;
            case "Edit Submodel": this.HandleEditSubmodel(callback); break;
            // Holding Shift releases nested submodels too.
            case "Release Submodel": this.HandleReleaseSubmodel(callback, KeyboardShortCutManager.IsShift); break;
            case "Unlink Submodel": this.HandleUnlinkSubmodel(callback); break;
            case "Return to Main Model": this.HandleReturnToMainModel(callback); break;
            case "Return to Upper Model": this.HandleReturnToUpperModel(callback); break;
            case "Add Step": this.HandleAddStep(callback); break;
            case "Remove Step(s)": this.HandleRemoveStep(callback); break;
            case "Merge Steps": this.HandleMergeStep(callback); break;
            case "Flip Steps": this.HandleFlipSteps(callback); break;
            case "Hide":
            case "Show": this.HandleHideOrShow(callback); break;
            case "Show Only Selected Bricks": this.HandleShowOnlySelectedBricks(callback); break;
            case "Show All": this.HandleShowAll(callback); break;
            case "Model Info": this.HandleModelInfo(callback); break;
            // The menu always uses test index 0, or ends a result that is already shown.
            case "Stability Test": this.HandleStabilityTest(0); break;
            case "Render Image": this.HandleRenderImage_Eyesight(callback); break;
            case "Instruction Maker": this.HandleInstMaker(); break;
            case "Sign in": this.HandleLogIn(callback); break;
            case "Sign Out": this.HandleLogOut(callback); break;
            case "Upload to My Studio": this.HandleUploadToMyBaseplate(callback); break;
            case "Go to My Studio": this.HandleGotoMyBaseplate(callback); break;
            case "Build Together": this.HandleBuildTogether(callback); break;
            case "Add to Wanted List": this.HandleAddToWantedList(callback); break;
            case "About Studio": AboutDialog.Instantiate(); break;
        }
    }

    public void CloseHomeScreen()
    {
        if (_viewStack.GetView<IHomeScreenView>(out var homeScreenView)) homeScreenView.Close();
        if (HomeScreen.Current != null) HomeScreen.Current.HandleClose(false);
    }

    #region File

    public void HandleNew()
    {
        this._belleMexWrapper.newEmptyModel();
    }

    public void HandleOpen(VoidDelegator callback = null)
    {
        FileBrowserHelper.Current.OpenModel(() => callback?.Invoke());
    }

    /// <summary>
    /// Saves straight to disk only when the loaded file has an existing ".io" path; otherwise the
    /// save dialog is shown. Hidden bricks are shown first, so the model is saved with all of them.
    /// </summary>
    public void HandleSaveModel()
    {
        this._belleMexWrapper.showAllBricks();
        var filePath = LoadedFile.FilePath;
        // The extension check ignores case. A path that no longer exists on disk falls back to the
        // save dialog instead of writing to it.
        if (!string.IsNullOrWhiteSpace(filePath) && filePath.ToLower().EndsWith(".io") && File.Exists(filePath))
        {
            this._belleMexWrapper.saveModelToLocalFileSystem();
        }
        else
        {
            FileBrowserHelper.Current.SaveModel();
        }
    }

    public void HandleSaveAsModel()
    {
        this._belleMexWrapper.showAllBricks();
        FileBrowserHelper.Current.SaveModel();
    }

    /// <summary>
    /// The chosen file's new submodels join the loaded file and its main model's parts go into a
    /// new step of the active model.
    /// </summary>
    public void HandleImportModel(VoidDelegator callback = null)
    {
        FileBrowserHelper.Current.ImportModel(path =>
        {
            var importFile = _ldrawFileForImportFactory.Create(path);
            this._belleMex.ApplyPartRevisionHistory(importFile);
            // Submodel 0 is the imported main model, whose parts are added below. Only file names
            // the loaded file does not have are added, so existing submodels keep their current
            // contents.
            foreach (var model in importFile.SubModels.Skip(1))
            {
                if (LoadedFile.IsNewSubModelFileName(model.FileName)) LoadedFile.AddSubModel(model);
            }
            var parts = importFile.SubModels[0].Steps.SelectMany(step => step.SubParts).ToList();
            // addEmptyStep returns the new step, and the imported main model's parts go into it as
            // one group.
            this._belleMexWrapper.addBricks(this._belleMexWrapper.addEmptyStep(), parts);
            callback?.Invoke();
        });
    }

    /// <summary>
    /// Field-injected by Zenject, next to the services passed to Init.
    /// </summary>
    [Inject] private Script.Services.LEGOSetImport.ILEGOSetInfoService _setInfoService;
    [Inject] private Script.Services.LEGOSetImport.ILEGOSetImportService _setImportService;

    /// <summary>
    /// The window's Import fetches the set typed in ("set-seq") and imports it into the model as
    /// parts, or as a palette; the window closes once the import has started.
    /// </summary>
    public void HandleImportLEGOSet(VoidDelegator callback = null)
    {
        var window = this._setImportWindowFactory.Create();
        window.onClickImport = () => ImportLEGOSetAsync(window, callback).Forget();
    }

    private async UniTaskVoid ImportLEGOSetAsync(SetImportWindow window, VoidDelegator callback)
    {
        // Joined with a dash: set number "10220" and sequence "1" give "10220-1".
        string setNumber = window.SetNumber + "-" + window.SeqNumber;
        try
        {
            // One set number is asked for, so the first and only result is read; an empty result
            // throws and is caught below.
            var setInfo = (await _setInfoService.GetSetInfoAsync(new[] { setNumber }, System.Threading.CancellationToken.None))[0];
            var desiredImporter = window.IsImportToScene ? typeof(Script.Services.LEGOSetImport.LEGOSetImportMethodLooseParts) : typeof(Script.Services.LEGOSetImport.LEGOSetImportMethodPalette);
            // Scene import takes the loose-parts method, otherwise the palette method; First
            // throws when the set offers no method of that type.
            var importer = (await _setImportService.GetImportMethodsAsync(setInfo)).First(m => desiredImporter.IsInstanceOfType(m));
            var options = Script.Services.LEGOSetImport.LEGOSetImportService.DefaultSetPartOutOptions;
            if (!window.IsImportMinifigParts) options.MinifigHandling = Script.Services.LEGOSetImport.LEGOSetPartOutHandling.Exclude;
            // The window closes and the callback runs only when the import reports success;
            // otherwise the window stays open with its entries.
            if (await _setImportService.ImportInteractivelyAsync(setInfo, importer, options))
            {
                // The window may be destroyed while the import is awaited; Unity's null check on a
                // destroyed object skips the Destroy then.
                if (window != null) Destroy(window.gameObject);
                callback?.Invoke();
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to import LEGO Set: " + setNumber);
            Debug.LogException(ex);
        }
    }

    public void HandleImport3DModel(VoidDelegator callback = null)
    {
        this._import3DModelDialogFactory.Create();
    }

    /// <summary>
    /// The tool bar passes isFromMenu false; the dialog is the same either way.
    /// </summary>
    public void HandleImportMosaic(VoidDelegator callback = null, bool isFromMenu = true)
    {
        // The callback runs only when the dialog reports an import.
        TestMosaicDialog.Instantiate().onSubmit += isImported => { if (isImported) callback?.Invoke(); };
    }

    public void HandleExportAsLDraw(VoidDelegator callback = null)
    {
        FileBrowserHelper.Current.ExportAsLDraw(path => this._belleMex.exportModelToLocalFileSystemAsLDraw(path));
    }

    public void HandleExportAsMosick(VoidDelegator callback = null)
    {
        FileBrowserHelper.Current.ExportAsMosaic(path => this._belleMex.exportModelToLocalFileSystemAsMosaic(path));
    }

    /// <summary>
    /// The chosen format version picks the converter; parts it could not map are listed in the
    /// result window.
    /// </summary>
    public void HandleExportAsLxf(VoidDelegator callback = null)
    {
        var popup = this._exportLxfmlPopupViewFactory.Create();
        popup.Confirmed += settings => FileBrowserHelper.Current.ExportAsLxf(path =>
        {
            // The first converter with the chosen version is used; none matching throws.
            var converter = this._ldrawConverters.First(c => c.LXFMLVersion == settings.Version);
            // The model inside the LXF is named after the chosen file, without its extension.
            converter.ConvertLDrawToLXFML(LoadedFile, Path.GetFileNameWithoutExtension(path)).Save(path);
            converter.GetMissingPartsInfoFromLastConversion(out var nonExisting, out var missing, out var missingAssemblies,
                out var missingDecorations, out var missingStickers);
            // The result window appears only when at least one part could not be converted.
            if (nonExisting.Count + missing.Count + missingAssemblies.Count + missingDecorations.Count + missingStickers.Count > 0)
            {
                ExportAsLxfResultWindow.Instantiate().initContents(nonExisting, missing, missingAssemblies, missingDecorations, missingStickers);
            }
        });
    }

    public void HandleExportAsCollada(VoidDelegator callback = null)
    {
        ColladaExportDialog.Instantiate().onSubmit = (export, config) =>
        {
            if (!export) return;
            FileBrowserHelper.Current.ExportAsCollada(path =>
            {
                // The chosen path is written into the dialog's settings before the export starts.
                config.filePath = path;
                this._belleMex.ExportModelToLocalFileSystemAsCollada(config).Forget();
            });
        };
    }

    public void HandleExportAsPovRay(VoidDelegator callback = null)
    {
        FileBrowserHelper.Current.ExportAsPovRay(conf =>
            StartCoroutine(this._belleMex.exportPOVModelToLocalFileSystem(this._povExporterFactory.Create(conf), LoadedFile, false)));
    }

    /// <summary>
    /// Exports the scene and renders it with POV-Ray into conf.filePath.
    /// </summary>
    public void OnHandleRenderByPov(PovConfig conf)
    {
        StartCoroutine(this._belleMex.exportImageToLocalFileSystem(this._povExporterFactory.Create(conf), LoadedFile, false));
    }

    /// <summary>
    /// The model is exported as COLLADA, the format the upload takes, into the Sketchfab data
    /// folder and uploaded from there.
    /// </summary>
    public void HandleExportToSketchFab(VoidDelegator callback = null)
    {
        ColladaExportDialog.Instantiate().onSubmit = async (export, config) =>
        {
            if (!export) return;
            string modelName = LoadedFile.ActiveModel.ModelNameWOExt;
            // The file goes into the cached data folder. For example, model "Car" becomes Car.dae
            // there, and the upload starts only after the export has finished.
            config.filePath = Path.Combine(this._sketchfabManager.CachedDataPath, modelName + ".dae");
            await this._belleMex.ExportModelToLocalFileSystemAsCollada(config);
            await this._sketchfabManager.UploadAsync(config.filePath, modelName);
        };
    }

    public void HandleExportAsCSV(VoidDelegator callback = null)
    {
        FileBrowserHelper.Current.ExportAsCSV(path => this._belleMex.exportPartsListToLocalFileSystemAsCSV(path));
    }

    public void HandleExportAsWantedListXML(VoidDelegator callback = null)
    {
        FileBrowserHelper.Current.ExportAsXML(path =>
            this._wantedListService.ExportPartsListToLocalFileSystemAsWantedListXMLAsync(LoadedFile.ActiveModel, path).Forget());
    }

    /// <summary>
    /// If POV exports are running, the user must confirm, and the exports are killed first.
    /// </summary>
    public void HandleExit(VoidDelegator callback = null)
    {
        // With no POV export running, Studio exits without asking.
        if (this._belleMex.povExportProcess.Count == 0)
        {
            GameWorld.Current.ExitStudio();
            return;
        }
        YesNoWindow window = YesNoWindow.Instantiate("Render image is in progress. Are you sure you want to quit? All unfinished progress will be lost.", "Warning");
        window.OnSubmit += isYes =>
        {
            if (!isYes) return;
            // The running exports are killed before exit is requested.
            this._belleMex.KillAllPovExportProcess();
            GameWorld.Current.ExitStudio();
        };
    }

    #endregion

    #region Edit

    public void HandleUndo(VoidDelegator callback = null)
    {
        UndoRedoManager.Instance.Undo();
    }

    public void HandleRedo(VoidDelegator callback = null)
    {
        UndoRedoManager.Instance.Redo();
    }

    public void HandleCopy(VoidDelegator callback = null)
    {
        // A focused text field keeps the keystroke for its own copy, cut, paste or delete.
        if (IsLastSelectedObjectTextBox()) return;
        CopyNPasteManager.Instance.Copy();
    }

    public void HandleCut(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox()) return;
        CopyNPasteManager.Instance.Cut();
    }

    public void HandlePaste(VoidDelegator callback = null)
    {
        // An empty clipboard makes Paste do nothing.
        if (IsLastSelectedObjectTextBox() || CopyNPasteManager.Instance.IsEmpty) return;
        CopyNPasteManager.Instance.Paste();
    }

    public void HandleDelete(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox()) return;
        // The parts and images are taken out before the selection is cleared, and the removal
        // works on these copies.
        var parts = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        var images = SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>().ToList();
        SelectionManager.Instance.clearSelection();
        // The selected reference images go in the same undo step, as the viewport's Delete takes them.
        bool removedAnyBricks = this._belleMexWrapper.removeBricks(parts);
        // If no brick was removed, the images open an undo step of their own.
        ReferenceImageService.Instance.RemoveReferenceImages(images, removedAnyBricks ? Script.UndoRedo.UndoType.SubAction : Script.UndoRedo.UndoType.NewAction);
    }

    /// <summary>
    /// The parts that count follow the editing context: the assembly being edited, else the
    /// submodel being edited, else the active model.
    /// </summary>
    public void InvertSelection()
    {
        // A set gives quick lookups against the old selection. For example, 10 parts with 3
        // selected leave the other 7 selected.
        var selected = new HashSet<LDrawPart>(SelectionManager.Instance.SelectingList);
        SelectionManager.Instance.clearSelection();
        IEnumerable<LDrawPart> allParts;
        if (_assemblyManager.EditingPart != null) allParts = _assemblyManager.EditingPart.AllSubBricks;
        else if (SubModelEditingManager.Instance.EditingPart != null) allParts = SubModelEditingManager.Instance.AllSubBricks;
        else allParts = LoadedFile.ActiveModel.Steps.SelectMany(step => step.SubParts);
        SelectionManager.Instance.addToSelection(allParts.Where(part => !selected.Contains(part)).ToList(), false);
    }

    public void HandlePreferences(VoidDelegator callback = null)
    {
        this._preferencesWindowFactory.Create();
    }

    #endregion

    #region View

    public void HandleZoomIn(VoidDelegator callback = null)
    {
        ViewportsManager.Instance.CurrentViewport?.zoomIn();
    }

    public void HandleZoomOut(VoidDelegator callback = null)
    {
        ViewportsManager.Instance.CurrentViewport?.zoomOut();
    }

    public void HandleZoomToFit(VoidDelegator callback = null, bool onlySelectedBricks = false)
    {
        ViewportsManager.Instance.CurrentViewport?.zoomToFit(onlySelectedBricks);
    }

    public void HandleSetAsOrigin(OrbitControl orbitControl, Vector3 targetPos, VoidDelegator callback = null)
    {
        orbitControl.TargetPos = targetPos;
        orbitControl.IsNeedToSetTransform = true;
    }

    /// <summary>
    /// The name must match a CameraOrientationT member. With no current viewport, the orientation
    /// is stored in preferences, and only for a single-viewport layout.
    /// </summary>
    public void HandleSetCameraOrientation(string str, VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox()) return;

        // Enum.Parse throws for a name that is not a member, so every menu name routed here must
        // match one exactly.
        var orientation = (CameraOrientationT)Enum.Parse(typeof(CameraOrientationT), str);
        var layoutInfo = _preferences.ViewportsLayoutInfo;
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(orientation);
        }
        else if (layoutInfo.NumOfViewport == 1)
        {
            // The stored orientation is that of the only viewport. The layout is assigned back so
            // the preference setter stores the change.
            layoutInfo.CameraOrientations[0] = orientation;
            _preferences.ViewportsLayoutInfo = layoutInfo;
        }
    }

    public void HandlePerspective(VoidDelegator callback = null)
    {
        this.HandleSetCameraOrientation(CameraOrientationT.Free.ToString());
    }

    public void HandleAddViewport(VoidDelegator callback = null)
    {
        var current = ViewportsManager.Instance.CurrentViewport;
        // With no current viewport, the new one goes after the last: with 3 viewports, the index
        // passed is 2.
        ViewportsManager.Instance.AddNewViewport(current != null ? current.LocalIndex : _preferences.ViewportsLayoutInfo.NumOfViewport - 1);
    }

    public void HandleDeleteViewport(VoidDelegator callback = null)
    {
        var current = ViewportsManager.Instance.CurrentViewport;
        if (current != null) ViewportsManager.Instance.removeViewport(current.LocalIndex);
    }

    public void HandleHideAllPanels(VoidDelegator callback = null)
    {
        _preferences.LayoutInfo.IsBuildingPalettePanelMinimized = true;
        _preferences.LayoutInfo.IsRightPanelMinimized = true;
    }

    public void HandleShowAllPanels(VoidDelegator callback = null)
    {
        _preferences.LayoutInfo.IsBuildingPalettePanelMinimized = false;
        _preferences.LayoutInfo.IsRightPanelMinimized = false;
    }

    /// <summary>
    /// Takes the side panel's present minimized state and flips it.
    /// </summary>
    public void HandleShowHideSidePanelPanels(bool isMinimized)
    {
        _preferences.LayoutInfo.IsRightPanelMinimized = !isMinimized;
    }

    /// <summary>
    /// Takes the widget's present hidden state: a hidden widget is opened, a shown one closed.
    /// </summary>
    public void HandleSetRecentWidget(bool isHidden)
    {
        if (!isHidden) RecentWidget.Current?.Close();
        else if (RecentWidget.Current == null) this._recentWidgetFactory.Create();
    }

    public void HandleHideGround(VoidDelegator callback = null)
    {
        _basePlatePreferences.IsHidden.Value = true;
    }

    public void HandleShowGround(VoidDelegator callback = null)
    {
        _basePlatePreferences.IsHidden.Value = false;
    }

    public void HandleEnterFullScreen(VoidDelegator callback = null)
    {
        Screen.fullScreen = true;
    }

    public void HandleExitFullScreen(VoidDelegator callback = null)
    {
        Screen.fullScreen = false;
    }

    #endregion

    #region Model

    /// <summary>
    /// View, edit and unlink need exactly one selected part; creating a submodel needs two.
    /// </summary>
    public void HandleViewSubmodel(VoidDelegator callback = null)
    {
        if (SelectionManager.Instance.SelectingCount == 1)
        {
            // The active model is pushed into the view history before switching, so Return to
            // Upper Model can come back to it.
            var submodel = SelectionManager.Instance.SelectingList[0].Model;
            SubModelViewHistoryManager.Instance.ViewSubModel(LoadedFile.ActiveModel);
            LoadedFile.ActiveModel = submodel;
        }
    }

    public void HandleCreateIntoSubmodel(VoidDelegator callback = null)
    {
        if (SelectionManager.Instance.SelectingCount > 1)
        {
            this._belleMexWrapper.createSubmodel(SelectionManager.Instance.SortedSelectingList);
        }
    }

    public void HandleEditSubmodel(VoidDelegator callback = null)
    {
        // Only user-level submodels can be edited; any other single selection is ignored.
        if (SelectionManager.Instance.SelectingCount == 1 && SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel)
        {
            SubModelEditingManager.Instance.EditingPart = SelectionManager.Instance.SelectingList[0];
        }
    }

    /// <summary>
    /// A single selected user-level submodel or assembly is released by its header brick;
    /// otherwise the selection is released only if it holds nothing but submodels.
    /// </summary>
    public void HandleReleaseSubmodel(VoidDelegator callback = null, bool isRecursiveRelease = false)
    {
        if (SelectionManager.Instance.SelectingCount == 1 && SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModelOrAssembly())
        {
            this._belleMexWrapper.partsOutSubmodel(SelectionManager.Instance.HeaderBrick, true, isRecursiveRelease);
        }
        else if (BrickInfoWidget.containsOnlySubmodels(SelectionManager.Instance.SelectingList))
        {
            this._belleMexWrapper.partsOutSubmodels(SelectionManager.Instance.SortedSelectingList, true, isRecursiveRelease);
        }
    }

    public void HandleUnlinkSubmodel(VoidDelegator callback = null)
    {
        if (SelectionManager.Instance.SelectingCount == 1)
        {
            this._belleMexWrapper.unlinkSubModel(SelectionManager.Instance.SelectingList[0]);
        }
    }

    public void HandleReturnToMainModel(VoidDelegator callback = null)
    {
        // Unwound in order: the assembly edit, then the submodel edit, then every viewed submodel
        // back to the main model.
        if (_assemblyManager.EditingPart != null) _assemblyManager.EditingPart = null;
        SubModelEditingManager.Instance.EditingPart = null;
        while (SubModelViewHistoryManager.Instance.HasHistory) SubModelViewHistoryManager.Instance.BackToParent();
    }

    /// <summary>
    /// Leaves the innermost edited assembly or submodel: the edit chain is entered again without
    /// its last part. With no edit, the viewed submodel goes back to its parent.
    /// </summary>
    public void HandleReturnToUpperModel(VoidDelegator callback = null)
    {
        if (_assemblyManager.EditingPart != null)
        {
            _assemblyManager.EditingPart = null;
            return;
        }
        var chain = SubModelEditingManager.Instance.EditingPartHList;
        if (chain != null && chain.Count > 0)
        {
            // Only the chain's last part is dropped. Setting null clears the whole chain, and the
            // parents are then entered again in order, outermost first. For example, the chain A,
            // B, C becomes null, then A, then B.
            var parents = chain.Take(chain.Count - 1).ToList();
            SubModelEditingManager.Instance.EditingPart = null;
            foreach (var part in parents) SubModelEditingManager.Instance.EditingPart = part;
        }
        else if (SubModelViewHistoryManager.Instance.HasHistory)
        {
            SubModelViewHistoryManager.Instance.BackToParent();
        }
    }

    public void HandleAddStep(VoidDelegator callback = null)
    {
        this._belleMexWrapper.addEmptyStep();
    }

    public void HandleRemoveStep(VoidDelegator callback = null)
    {
        this._belleMexWrapper.removeSteps(StepList.current.SelectedStepItemSet);
    }

    public void HandleMergeStep(VoidDelegator callback = null)
    {
        this._belleMexWrapper.mergeSteps(SelectedStepsInModelOrder());
    }

    public void HandleFlipSteps(VoidDelegator callback = null)
    {
        this._belleMexWrapper.flipSteps(SelectedStepsInModelOrder());
    }

    private List<LDrawStep> SelectedStepsInModelOrder()
    {
        var steps = new List<LDrawStep>(StepList.current.SelectedStepItemSet);
        // Steps are ordered by their index within their own parent model. For example, selected
        // steps at 5 and 2 come out as 2, 5, however the selection set held them.
        steps.Sort((x, y) => x.ParentModel.Steps.IndexOf(x) - y.ParentModel.Steps.IndexOf(y));
        return steps;
    }

    /// <summary>
    /// A mixed selection is hidden; it is shown only when every selected part is hidden.
    /// </summary>
    public void HandleHideOrShow(VoidDelegator callback = null)
    {
        // An empty selection does nothing.
        if (SelectionManager.Instance.SelectingCount == 0) return;

        var partsToHide = SelectionManager.Instance.SelectingList.Where(part => !part.IsHided).ToList();
        if (partsToHide.Count == 0)
        {
            // A copy of the selection is passed, not the live list.
            this._belleMexWrapper.showBricks(new List<LDrawPart>(SelectionManager.Instance.SelectingList));
        }
        else
        {
            this._belleMexWrapper.hideBricks(partsToHide);
        }
    }

    public void HandleShowOnlySelectedBricks(VoidDelegator callback = null)
    {
        this._belleMexWrapper.showOnlySelectedBricks(SelectionManager.Instance.SelectingList);
    }

    /// <summary>
    /// Shows the bricks of the context being edited, or of the whole file at the main model.
    /// </summary>
    public void HandleShowAll(VoidDelegator callback = null)
    {
        if (_assemblyManager.EditingPart != null)
        {
            this._belleMexWrapper.showAllBricksInSubModel(_assemblyManager.EditingPart.Model);
        }
        else if (SubModelEditingManager.Instance.EditingPart != null)
        {
            this._belleMexWrapper.showAllBricksInSubModel(SubModelEditingManager.Instance.EditingPart.Model);
        }
        else if (LoadedFile.ActiveModel == LoadedFile.SubModels[0])
        {
            this._belleMexWrapper.showAllBricks();
        }
        else
        {
            this._belleMexWrapper.showAllBricksInSubModel(LoadedFile.ActiveModel);
        }
    }

    public void HandleModelInfo(VoidDelegator callback = null)
    {
        ModelInfoWindow.Instantiate();
    }

    /// <summary>
    /// Ends a shown stability result, or runs the test of the given index.
    /// </summary>
    public void HandleStabilityTest(int index)
    {
        if (StabilitySimulator.Instance.IsSimulationOn) StabilitySimulator.Instance.TerminateSimulation();
        else RunStabilityTest(index);
    }

    public void RunStabilityTest(int index)
    {
        StabilitySimulator.Instance.SimulateStability(index).Forget();
    }

    /// <summary>
    /// Adds the selected parts to a palette; without keepColor, or in a palette without colors,
    /// they are stored as color 16.
    /// </summary>
    public static void HandleAddSelectedBricksToFolder(BrickPalette palette, bool keepColor = true)
    {
        foreach (var part in SelectionManager.Instance.SelectingList)
        {
            palette.AddItem(NewBucketItem(part, keepColor && palette.IsHavingColoredBricks ? part.ColorCode : LDrawTable.MAIN_COLOR), true, true);
        }
    }

    public static void HandleAddSelectedBricksToRecent()
    {
        foreach (var part in SelectionManager.Instance.SelectingList)
        {
            PaletteDataBase.Instance.Recent.AddItemToFirst(NewBucketItem(part, part.ColorCode));
        }
    }

    public void HandleAddSelectedBricksToSubmodelFolder(BrickPalette palette)
    {
        // Only parts that are user-level submodels are added, each stored with color 16 and marked
        // as a submodel item.
        foreach (var part in SelectionManager.Instance.SelectingList.Where(part => part.Model.IsUserLevelSubModel))
        {
            var item = NewBucketItem(part, LDrawTable.MAIN_COLOR);
            item.IsASubmodelItem = true;
            palette.AddItem(item, true, true);
        }
    }

    private static BucketItem NewBucketItem(LDrawPart part, int colorCode)
    {
        return new BucketItem { ModelFileName = part.PartName, ModelName = part.Model.ModelName, Description = part.Model.Description, ColorCode = colorCode };
    }

    #endregion

    #region Tools and account

    public void HandleRenderImage_Eyesight(VoidDelegator callback = null)
    {
        RenderImageWindow.Instantiate();
    }

    /// <summary>
    /// The render queue waits while the instruction maker is open; it resumes when the maker is
    /// left (Ins_MenuHandler.HandleExitInstMaker).
    /// </summary>
    public void HandleInstMaker()
    {
        // With no loaded file, the instruction maker is not opened.
        if (LoadedFile == null) return;
        SelectionManager.Instance.clearSelection();
        SubModelEditingManager.Instance.EditingPart = null;
        // The queue is paused only once, so repeated entries do not pause it twice.
        if (!RenderManager.Instance.IsQueuePausedByInsMode) RenderManager.Instance.PauseQueueByInsMode();
        // The undo history is cleared, since the build scene is left.
        UndoRedoManager.Instance.clear();
        // The index is of the scene in the build's scene list.
        SceneManager.LoadScene(InstructionMakerSceneIndex);
    }

    public const int InstructionMakerSceneIndex = 2;

    public void HandleLogIn(VoidDelegator callback = null)
    {
        this._loginDialogService.ShowLogin(() => callback?.Invoke());
    }

    public async void HandleLogOut(VoidDelegator callback = null)
    {
        // The callback runs only after the logout has completed.
        await this._loginService.Logout();
        callback?.Invoke();
    }

    public void HandleUploadToMyBaseplate(VoidDelegator callback = null)
    {
        // The upload dialog opens only once the user is signed in.
        this._loginDialogService.DoLoggedInAction(() => this._uploadToMyModelsDialogFactory.Create());
    }

    public void HandleGotoMyBaseplate(VoidDelegator callback = null)
    {
        Application.OpenURL("https://www.privinex.com/v2/build/baseplate.page");
    }

    /// <summary>
    /// A signed-in user gets the Build Together window, to host, join or leave a session.
    /// </summary>
    public void HandleBuildTogether(VoidDelegator callback = null)
    {
        this._loginDialogService.DoLoggedInAction(() => BuildTogetherWindow.Instantiate());
    }

    /// <summary>
    /// The whole model, or the selected parts, go to the wanted list; a failed upload offers a retry.
    /// </summary>
    public void HandleAddToWantedList(VoidDelegator callback = null)
    {
        this._addToWantedListDialogFactory.Create().OnProceed = option =>
        {
            // Selected Parts Only sends the current selection under the active model's name; any
            // other option sends the whole active model.
            if (option == AddToWantedListDialog.OptionT.SelectedPartsOnly)
                this._wantedListService.UploadWantedListAndOpenAsync(LoadedFile.ActiveModel.ModelName, SelectionManager.Instance.SelectingList).Forget();
            else
                this._wantedListService.UploadWantedListAndOpenAsync(LoadedFile.ActiveModel).Forget();
        };
    }

    #endregion

    /// <summary>
    /// True when the UI camera's selected object carries a UIInput: the key belongs to a text field.
    /// </summary>
    private bool IsLastSelectedObjectTextBox()
    {
        return UICamera.selectedObject != null && UICamera.selectedObject.transform.GetComponent<UIInput>() != null;
    }

    void Start()
    {
        MenuHandler.Current = this;
    }

    void OnDestroy()
    {
        // Cleared only if still this instance, so a newer handler is not unset.
        if (MenuHandler.Current == this) MenuHandler.Current = null;
    }
}
