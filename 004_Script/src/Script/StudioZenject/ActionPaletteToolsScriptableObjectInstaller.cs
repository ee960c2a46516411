/*
 * Registers with Zenject an action palette service and five factories. Each factory instantiates
 * one serialized prefab through the container and returns the component that implements the
 * requested interface, so that component also gets its dependencies injected. The prefab fields
 * must be assigned in the asset, because each factory reads its field only when Create is called.
 */
using Script.UI_Script.ActionPalette;
using Script.UI_Script.MoveTool;
using Script.UI_Script.RotationTool;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "ActionPaletteToolsScriptableObjectInstaller",
        menuName = "Installers/ActionPaletteToolsScriptableObjectInstaller")]
    public class ActionPaletteToolsScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField] private GameObject _rotationToolPrefab;
        [SerializeField] private GameObject _rotationToolSelectablePrefab;
        [SerializeField] private GameObject _translationToolPrefab;
        [SerializeField] private GameObject _actionPaletteForReferneceImagePrefab;
        [SerializeField] private GameObject _actionPaletteForAssemblyAndFlexibleElementPrefab;

        public override void InstallBindings()
        {
            // The ?. chain applies AsSingle and NonLazy only when the helper returns a binder; on
            // a null result nothing more is configured here. NonLazy builds the service when the
            // container starts instead of on first request.
            Container.BindInterfacesAndSelfToIfNotBound<IActionPaletteService, ActionPaletteService>()
                ?.AsSingle()
                .NonLazy();
            // The FromMethod lambda runs on every Create call, so each call spawns a fresh prefab
            // instance; the same holds for the four factories below.
            Container.BindFactory<IRotationTool, IRotationTool.Factory>()
                .FromMethod(container => container.InstantiatePrefabForComponent<IRotationTool>(_rotationToolPrefab));
            Container.BindFactory<IRotationToolSelectable, IRotationToolSelectable.Factory>()
                .FromMethod(container => container.InstantiatePrefabForComponent<IRotationToolSelectable>(_rotationToolSelectablePrefab));
            Container.BindFactory<IMoveTool, IMoveTool.Factory>()
                .FromMethod(container => container.InstantiatePrefabForComponent<IMoveTool>(_translationToolPrefab));
            Container.BindFactory<IActionPaletteForReferenceImage, IActionPaletteForReferenceImage.Factory>()
                .FromMethod(container => container.InstantiatePrefabForComponent<IActionPaletteForReferenceImage>(_actionPaletteForReferneceImagePrefab));
            Container.BindFactory<IActionPaletteForAssemblyAndFlexibleElement, IActionPaletteForAssemblyAndFlexibleElement.Factory>()
                .FromMethod(container => container.InstantiatePrefabForComponent<IActionPaletteForAssemblyAndFlexibleElement>(_actionPaletteForAssemblyAndFlexibleElementPrefab));
        }
    }
}
