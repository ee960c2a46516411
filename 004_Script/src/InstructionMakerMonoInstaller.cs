/*
 * Sets up the container for instruction mode. It installs InstructionMakerInstaller first, then
 * binds the mode context and marks StudioMode as Instruction. It also binds FPS reporting, a
 * keyboard shortcut map chosen by platform, and the cursor manager taken from the scene.
 */
using Script.Services;
using Script.Services.ApplicationContextService;
using Script.Services.FPSReportingService;
using Script.StudioZenject;
using UnityEngine;
using Zenject;

public class InstructionMakerMonoInstaller : MonoInstaller
{
    [Tooltip("Mouse Cursor Manager instance")]
    [SerializeField]
    private MouseCursorManager _mouseCursorManager;
    [Tooltip("Static Keyboard Shortcuts for Mac")]
    public StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsForMac;
    [Tooltip("Static Keyboard Shortcuts for Windows")]
    public StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsForWindows;


    public override void InstallBindings()
    {
        Container.Install<InstructionMakerInstaller>();
        Container.BindInterfacesTo<InstructionModeContextService>().AsSingle();
        
        Container.Bind<StudioMode>().FromInstance(StudioMode.Instruction);

        // NonLazy creates the FPS reporting service when the container starts instead of on first
        // resolve.
        Container.BindInterfacesTo<InstructionModeFPSReportingService>().AsSingle().NonLazy();

        // Only the macOS editor and player get the Mac shortcut table; every other platform falls
        // back to the Windows one.
        if(Application.platform == RuntimePlatform.OSXEditor
        || Application.platform == RuntimePlatform.OSXPlayer) {
            Container.BindInterfacesTo<KeyboardShortcutsMapService>().AsSingle().WithArguments(staticKeyboardShortcutsForMac);
        }
        else {
            Container.BindInterfacesTo<KeyboardShortcutsMapService>().AsSingle().WithArguments(staticKeyboardShortcutsForWindows);
        }

        // Binds the scene object assigned in the inspector rather than creating a new cursor
        // manager.
        Container.BindInterfacesTo<MouseCursorManager>().FromInstance(_mouseCursorManager).AsSingle();
    }
}
