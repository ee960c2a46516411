// The program's start: does a Unity player's part for the stand-ins: the project context, the scenes by build index, the frame loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Script.Backend;
using Script.Services.FeaturedItems;
using Script.StudioZenject;
using Script.StudioZenject.MonoInstallers;
using Script.StudioZenject.UIInstallers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

// A context's installers and a scene's roots get the serialized values a scene would give them from
// Resources/Scenes/<type>.json; a ScriptableObjectInstaller is the asset Resources/Installers/<type>.json.
static class Program
{
    static void Main()
    {
        Debug.Log($"Start: command line '{string.Join(" ", Environment.GetCommandLineArgs().Skip(1))}', data in {Application.persistentDataPath}");
        Context<ProjectContext>(new Type[] {
            typeof(StudioMonoInstaller),
            typeof(NetworkingMonoInstaller),
            typeof(StudioPathMonoInstaller),
            typeof(RenderManagerMonoInstaller),
        }, new Type[] {
            typeof(PreferencesScriptableObjectInstaller),
            typeof(BuildModePreferencesScriptableObjectInstaller),
            typeof(LoggerInstaller),
            typeof(BackendAPIInstaller),
            typeof(CustomColorPathScriptableObjectInstaller),
            typeof(ColladaExporterPathsScriptableObjectInstaller),
            typeof(PovRayRendererScriptableObjectInstaller),
            typeof(PhotorealisticRendererPathScriptableObjectInstaller),
            typeof(PartDesignerScriptableObjectInstaller),
            typeof(FPSMonitoringServiceScriptableObjectInstaller),
            typeof(FeaturedItemServiceScriptableObjectInstaller),
        }).Run();
        Debug.Log("Start: project context installed");

        // A scene's NGUI root (Resources/Scenes/UI Root.prefab) is there before its installers run; its other prefabs (Resources/Scenes/)
        // hold the roots that need a hierarchy.
        SceneManager.Register(0, "Initialization", () => Scene(new Type[] {
            typeof(StudioForAllInitializationMonoInstaller),
        }, new Type[] {
            typeof(OverlayShadowPanelRoot_ScriptableObjectInstaller),
            typeof(ToolkitPopupScriptableObjectInstaller),
            typeof(InitializationModeToolkitPopupInstaller),
        }, new Type[] {
            typeof(UnityConfiguration),
        }, "UI Root"));
        SceneManager.Register(1, "BuildMode", () => Scene(new Type[] {
            typeof(StudioForAllMonoInstaller),
            typeof(ReferenceImageMonoInstaller),
        }, new Type[] {
            typeof(OverlayShadowPanelRoot_ScriptableObjectInstaller),
            typeof(ToolkitPopupScriptableObjectInstaller),
            typeof(StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller),
            typeof(BuildModeToolkitPopupScriptableObjectInstaller),
            typeof(HomeScreenScriptableObjectInstaller),
            typeof(ActionPaletteToolsScriptableObjectInstaller),
            typeof(StepListUIScriptableObjectInstaller),
            typeof(LEGOSetImportInstaller),
            typeof(OriginIndicatorScriptableObjectInstaller),
        }, new Type[] {
            typeof(GameWorld),
            typeof(ReferenceImageRoot),
            typeof(MouseCursorManager),
            typeof(MenuHandler),
            typeof(FileBrowserHelper),
            typeof(KeyboardShortCutManager),
            typeof(RenderTextureWorld),
            typeof(StepList),
            typeof(StepList_SearchBox),
            typeof(CollaborationManager),
            typeof(InstructionModeUIManager),
            typeof(StablityTestResultIndicator),
            typeof(ConnectToolInfoWorld),
        }, "UI Root", "Viewports", "Tabbar", "ToolBar", "Ground", "BrickInfo", "StepListButtons", "BuildingPalette", "ColorPalette", "ColorFinder"));
        SceneManager.Register(MenuHandler.InstructionMakerSceneIndex, "InstructionMaker", () => Scene(new Type[] {
            typeof(InstructionMakerMonoInstaller),
        }, new Type[] {
            typeof(OverlayShadowPanelRoot_ScriptableObjectInstaller),
            typeof(ToolkitPopupScriptableObjectInstaller),
            typeof(StudioInsModeStepEditor_PopUpDialogScriptableObjectInstaller),
            typeof(PageDesign_Dialog_ScriptableObjectInstaller),
        }, new Type[] {
            typeof(Ins_MenuHandler),
            typeof(MouseCursorManager),
            typeof(FileBrowserHelper),
            typeof(Ins_GameWorldForStepEditor),
            typeof(Ins_GameWorldForRenderStepPreview),
            typeof(Ins_KeyboardShortCutManager),
            typeof(Ins_MainMenu_Toolbar),
            typeof(Script.InstructionMaker.StepEditor.Ins_StepEditor_StepCardList),
            typeof(Ins_PageDesign_Navigator),
            typeof(Ins_PageDesign_Properties),
        }, "UI Root", "InstructionMaker"));

        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Close);
        using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Close);
        SceneManager.LoadScene(0);
        var frame = Stopwatch.StartNew();
        while (EngineLoop.RunFrame()) {
            double wait = 1000.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60) - frame.Elapsed.TotalMilliseconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromMilliseconds(wait));
            frame.Restart();
        }
        // As the player does on quitting: the scenes' objects are destroyed, the project context's last.
        foreach (Transform root in Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null).OrderBy(t => t.GetComponent<ProjectContext>() != null)) {
            Object.DestroyImmediate(root.gameObject);
        }
        Debug.Log($"Start: the program quit ({Environment.ExitCode})");
        // The player's process ends here, whatever threads the program left running.
        Environment.Exit(Environment.ExitCode);
    }

    // A signal to end asks the program to quit as closing its window does; the program may keep running (e.g. to ask about unsaved changes).
    static void Close(PosixSignalContext signal)
    {
        signal.Cancel = true;
        Debug.Log($"Start: {signal.Signal}, closing the window");
        EngineLoop.Post(Application.Quit);
    }

    // The roots are made inactive, the scene's context injects them, then they wake up.
    static void Scene(Type[] monoInstallers, Type[] assetInstallers, Type[] roots, params string[] prefabs)
    {
        // The first prefab, the NGUI root, is awake before the installers run; the others wake with the roots.
        List<GameObject> wakeLater = prefabs.Select((prefab, i) => {
            GameObject asset = Resources.Load<GameObject>("Scenes/" + prefab);
            asset.SetActive(i == 0);
            GameObject instance = Object.Instantiate(asset);
            instance.name = prefab;
            asset.SetActive(true);
            return instance;
        }).Skip(1).ToList();
        // The reference images' root is on the game world's object: its children are the drawn parts and the images.
        List<Component> objects = new List<Component>();
        foreach (Type type in roots) objects.Add(Make(type == typeof(ReferenceImageRoot) ? objects.OfType<GameWorld>().Single().gameObject : new GameObject(type.Name), type, false));
        SceneContext context = Context<SceneContext>(monoInstallers, assetInstallers);
        foreach (Component component in context.Installers.Concat(objects)) {
            Link(component, objects);
        }
        context.Run();
        objects.ForEach(o => o.gameObject.SetActive(true));
        wakeLater.ForEach(o => o.SetActive(true));
        Debug.Log($"Start: scene {SceneManager.GetActiveScene().buildIndex} ({SceneManager.GetActiveScene().name}) loaded: {string.Join(", ", roots.Select(t => t.Name))}");
    }

    static T Context<T>(Type[] monoInstallers, Type[] assetInstallers) where T : Context
    {
        T context = new GameObject(typeof(T).Name).AddComponent<T>();
        context.Installers.AddRange(monoInstallers.Select(type => (MonoInstaller)Make(context.gameObject, type, true)));
        context.ScriptableObjectInstallers.AddRange(assetInstallers.Select(type =>
            (ScriptableObjectInstaller)(Resources.Load("Installers/" + type.Name, type) ?? ScriptableObject.CreateInstance(type))));
        return context;
    }

    static Component Make(GameObject gameObject, Type type, bool active)
    {
        gameObject.SetActive(active);
        Component component = gameObject.AddComponent(type);
        TextAsset values = Resources.Load<TextAsset>("Scenes/" + type.Name);
        if (values != null) JsonUtility.FromJsonOverwrite(values.text, component);
        return component;
    }

    // A serialized field left empty refers, as a reference within a scene does, to the root of its type, or, for a GameObject or
    // a root's component, to a blank child (with that component) standing for the scene object that is not written.
    static void Link(Component component, List<Component> roots)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
            if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(component) != null) continue;
            if (roots.FirstOrDefault(field.FieldType.IsInstanceOfType) is Component root) field.SetValue(component, root);
            else if (field.FieldType == typeof(GameObject)) field.SetValue(component, Blank(component, field.Name));
            else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && !(component is MonoInstaller)) field.SetValue(component, Blank(component, field.Name).AddComponent(field.FieldType));
        }
    }

    // A blank object standing for a widget or object of the scene that is not written; a root's are its children.
    static GameObject Blank(Component owner, string name)
    {
        var blank = new GameObject(name);
        if (!(owner is MonoInstaller)) blank.transform.SetParent(owner.transform, false);
        return blank;
    }
}
