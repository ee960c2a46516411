/*
 * Builds the main build-mode container. It installs StudioForAllInstaller, validates that the
 * required inspector fields are set, and then binds API clients, palette and parts services,
 * filter configs, the shortcut map, the cursor manager and the window factories. The serialized
 * fields are settings assets, paths and prefabs that flow into those bindings as constructor
 * arguments or bound instances. Many API bindings go through IfNotBound helpers, so a binding that
 * is already present is kept rather than replaced.
 */
using System.Text;
using Script.Services;
using Script.Services.GalleryCategoryService;
using Script.StudioZenject;
using Script.UI_Script.PopUpDialog;
using Script.UI_Script.RecentWidget;
using Studio.NorveVik;
using Studio.NorveVik.API;
using Studio.Common.Path;
using UnityEngine;
using Zenject;

public class StudioForAllMonoInstaller : MonoInstaller
{
    [Tooltip("Mouse Cursor Manager instance")]
    [SerializeField]
    private MouseCursorManager _mouseCursorManager;

    #region PriviNex API Related
    [Header("API Settings")]
    [Tooltip("Settings object for Affiliate API")]
    public AffiliateAPISettings affiliateAPISettings;


    /// <summary>
    /// Passed as the DynamicPathBase object itself, unlike the other paths, whose Path string is
    /// passed.
    /// </summary>
    [Tooltip("Path to locally cached Sketchfab Data Path")]
    public DynamicPathBase cachedSketchfabDataPath;

    [Tooltip("ColorPalette Filter Config scriptable object")]
    public Script.UI_Script.RightPanel.ColorPalette.ColorPaletteFilterConfig colorPaletteFilterConfigScriptableObject;

    /// <summary>
    /// Its Path, together with myCollectionPaletteFile's, becomes a constructor argument for
    /// PaletteDataBase.
    /// </summary>
    [Tooltip("Path where contest building palettes are downloaded.")]
    [SerializeField]
    private DynamicPathBase contestBuildingPaletteDirectory;

    [Tooltip("Settings object for MyCollection API")]
    public MyCollectionAPISettings myCollectionAPISettings;

    [Tooltip("Path to My Collection Palette File")]
    [SerializeField]
    private DynamicPathBase myCollectionPaletteFile;
    [Tooltip("My collection palette LearnMore URL scriptable object")] 
    public DynamicPathBase myCollectionPaletteLearnMoreURL;

    [Tooltip("Static Keyboard Shortcuts for Mac")]
    public StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsForMac;
    [Tooltip("Static Keyboard Shortcuts for Windows")]
    public StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsForWindows;

    [Tooltip("StepList Filter Config scriptable object")]
    public Script.UI_Script.RightPanel.StepList.StepListFilterConfig stepListFilterConfigScriptableObject;

    [Tooltip("BDP Config scriptable object")]
    public Script.BDP.BDPConfig bdpConfig;

    [Tooltip("Settings object for StudioServerStatus API")]
    public StudioServerStatusAPISettings serverStatusAPISettings;

    #endregion

    #region Window Prefabs
    /// <summary>
    /// Each prefab is the source for the matching factory bound at the end of InstallBindings.
    /// </summary>
    [Header("Window Prefabs")]
    [SerializeField] private SetImportWindow setImportWindowPrefab;
    [SerializeField] private RecentWidget recentWidgetPrefab;
    [SerializeField] private PreferencesWindow preferencesWindowPrefab;
    [SerializeField] private Import3DModelDialog import3DModelDialogPrefab;
    [SerializeField] private UploadToMyModelsDialog uploadToMyModelsDialogPrefab;
    [SerializeField] private AddToWantedListDialog addToWantedListDialogPrefab;
    #endregion

    public override void InstallBindings()
    {
        // Installed first, so its bindings are registered before the IfNotBound checks below run.
        Container.Install<StudioForAllInstaller>();
        // Throws a ZenjectException listing every missing field type, stopping installation before
        // later bindings read .Path from a null field.
        Validate();

        Container.BindInterfacesTo<Script.Services.ApplicationContextService.BuildModeContextService>().AsSingle();
        // Marks this container as build mode; InstructionMakerMonoInstaller binds Instruction
        // instead.
        Container.Bind<StudioMode>().FromInstance(StudioMode.Build);

        Container.BindInterfacesTo<GalleryCategoryService>().AsSingle();

        Container.BindInterfacesAndSelfTo<Script.Services.WantedList.WantedListService>().AsSingle();
        
        // Binds the inspector asset as the settings instance; the ?. skips FromInstance and
        // AsSingle when the helper returns nothing.
        ZenjectUtility.BindInterfacesToIfNotBound<IStudioServerStatusAPISettings, StudioServerStatusAPISettings>(Container)?.FromInstance(serverStatusAPISettings).AsSingle();
        ZenjectUtility.BindInterfacesToIfNotBound<IStudioServerStatusAPI, StudioServerStatusAPI>(Container)?.AsSingle();
        // The settings asset is passed to the API constructor through WithArguments rather than
        // resolved from the container.
        ZenjectUtility.BindInterfacesToIfNotBound<IAffiliateAPI, AffiliateAPI>(Container)?.AsSingle().WithArguments(affiliateAPISettings);
        Container.BindInterfacesAndSelfTo<MyCollectionAPI>().AsSingle().WithArguments(myCollectionAPISettings).IfNotBound();

        ZenjectUtility.BindInterfacesToIfNotBound<IRecommendationAPI, RecommendationAPI>(Container)?.AsSingle();
        ZenjectUtility.BindInterfacesToIfNotBound<IWantedListAPI, WantedListAPI>(Container)?.AsSingle();

        // NonLazy creates the manager when the container starts instead of on first resolve.
        Container.BindInterfacesAndSelfTo<SketchfabManager>().AsSingle().WithArguments(cachedSketchfabDataPath).NonLazy();

        // The palette database gets both paths as strings read now; a null field would throw here,
        // which is why Validate checks both.
        Container.BindInterfacesAndSelfTo<PaletteDataBase>().AsSingle().
        WithArguments(contestBuildingPaletteDirectory.Path, myCollectionPaletteFile.Path);

        Container.BindInterfacesAndSelfTo<Script.Services.PriviNexLoginDialogService>().AsSingle();


        Container.BindInterfacesAndSelfTo<Script.UI_Script.RightPanel.ColorPalette.ColorPaletteFilterConfig>()
                 .FromInstance(colorPaletteFilterConfigScriptableObject).AsSingle();

        // Objects bound FromInstance are not injected by the container on their own;
        // QueueForInject fills the filter config's injected members during container
        // initialization.
        Container.QueueForInject(colorPaletteFilterConfigScriptableObject);

        Container.BindInterfacesAndSelfTo<Script.UI_Script.RightPanel.StepList.StepListFilterConfig>()
            .FromInstance(stepListFilterConfigScriptableObject).AsSingle();
        // BindInstance registers bdpConfig under its concrete type only, with no interface
        // bindings.
        Container.BindInstance(bdpConfig);

        // Receives the learn-more URL string read from the DynamicPathBase at install time.
        Container.BindInterfacesAndSelfTo<MyCollectionPaletteService>().AsSingle().WithArguments(myCollectionPaletteLearnMoreURL.Path).NonLazy();
        Container.BindInterfacesAndSelfTo<FlexibleBrickManager>().AsSingle().NonLazy();
        // Reuses the existing CustomPartsManager.Instance instead of creating a new one and
        // exposes only its interfaces.
        Container.BindInterfacesTo<CustomPartsManager>().FromInstance(CustomPartsManager.Instance).AsSingle().IfNotBound();

        ZenjectUtility.BindInterfacesToIfNotBound<Script.Services.VideoPlayback.IPlayingVideoFactory<RenderTexture>, Script.Services.VideoPlayback.VideoOnRenderTextureFactory>(Container)?.AsSingle();

        // Here the Windows editor and player get the Windows table and every other platform gets
        // the Mac one, the reverse default of the instruction-mode installer.
        if (Application.platform == RuntimePlatform.WindowsEditor
        || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            Container.BindInterfacesTo<KeyboardShortcutsMapService>().AsSingle().WithArguments(staticKeyboardShortcutsForWindows);
        }
        else
        {
            Container.BindInterfacesTo<KeyboardShortcutsMapService>().AsSingle().WithArguments(staticKeyboardShortcutsForMac);
        }

        // Binds the scene object assigned in the inspector rather than creating a new cursor
        // manager.
        Container.BindInterfacesTo<MouseCursorManager>().FromInstance(_mouseCursorManager).AsSingle();

        // Each Create instantiates a new copy of the window prefab.
        Container.BindFactory<SetImportWindow, SetImportWindow_Factory>().FromComponentInNewPrefab(setImportWindowPrefab);
        Container.BindFactory<RecentWidget, RecentWidget_Factory>().FromComponentInNewPrefab(recentWidgetPrefab);
        Container.BindFactory<PreferencesWindow, PreferencesWindow_Factory>().FromComponentInNewPrefab(preferencesWindowPrefab);
        Container.BindFactory<Import3DModelDialog, Import3DModelDialog_Factory>().FromComponentInNewPrefab(import3DModelDialogPrefab);
        Container.BindFactory<UploadToMyModelsDialog, UploadToMyModelsDialog_Factory>().FromComponentInNewPrefab(uploadToMyModelsDialogPrefab);
        Container.BindFactory<AddToWantedListDialog, AddToWantedListDialog_Factory>().FromComponentInNewPrefab(addToWantedListDialogPrefab);
    }

    /// <summary>
    /// Checks six inspector fields, and every null one is appended to the message by its type name.
    /// </summary>
    private void Validate() {
        StringBuilder sb = new StringBuilder();
        bool hasMissingSettings = false;
        // Using |= keeps each check running, so the message lists all missing fields and not just
        // the first.
        hasMissingSettings |= IsMissingReference(cachedSketchfabDataPath, typeof(DynamicPathBase), sb);
        hasMissingSettings |= IsMissingReference(colorPaletteFilterConfigScriptableObject, typeof(Script.UI_Script.RightPanel.ColorPalette.ColorPaletteFilterConfig), sb);
        hasMissingSettings |= IsMissingReference(stepListFilterConfigScriptableObject, typeof(Script.UI_Script.RightPanel.StepList.StepListFilterConfig), sb);
        hasMissingSettings |= IsMissingReference(myCollectionAPISettings, typeof(MyCollectionAPISettings), sb);
        hasMissingSettings |= IsMissingReference(myCollectionPaletteFile, typeof(DynamicPathBase), sb);
        hasMissingSettings |= IsMissingReference(contestBuildingPaletteDirectory, typeof(DynamicPathBase), sb);

        if (hasMissingSettings) {
            throw new ZenjectException($"The following settings have not been configured in the MonoInstaller. \n Missing Settings: {sb}");
        }
    }


    /// <summary>
    /// For a null reference, appends the type name plus ", " and returns true; for example, one
    /// missing path yields "DynamicPathBase, ".
    /// </summary>
    bool IsMissingReference(object fieldReference, System.Type type, StringBuilder sb) {
        if (fieldReference == null) {
            sb.Append(type.Name + ", ");
            return true;
        }
        return false;
    }
}
