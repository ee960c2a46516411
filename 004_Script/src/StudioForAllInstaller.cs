/*
 * Registers scene-level Zenject bindings: factories that build components from prefabs, objects
 * found in the scene hierarchy, and a set of singleton services. Many services use the IfNotBound
 * helpers, so a binding already made by an earlier installer wins over the default given here.
 */
using Script;
using Script.Bucket;
using Script.LDrawFiles;
using Script.Services;
using Script.Services.Mapping;
using Script.UI_Script.RecentWidget;
using Script.UI_Script.Viewport;
using Script.Services.FPSReportingService;
using Script.StudioZenject;
using Script.Supports;
using Studio.Connectivity;
using Studio.LEGOAPI;
using UnityEngine;
using Zenject;
using Unity.Services.Analytics;

public class StudioForAllInstaller : Installer<StudioForAllInstaller>
{
    public override void InstallBindings()
    {
        // Each PrefabFactory binding builds the component from the GameObject prefab passed to the
        // factory's Create call.
        Container.BindFactory<GameObject, BrickTexture_Replace, BrickTexture_Replace_Factory>()
            .FromFactory<PrefabFactory<BrickTexture_Replace>>();
        Container.BindFactory<GameObject, BrickTexture_Recent, BrickTexture_Recent_Factory>()
            .FromFactory<PrefabFactory<BrickTexture_Recent>>();
        // Only the factory is single; each Create call gets a string and returns an
        // LDrawFileForImport built from it.
        Container.BindFactory<string, ILDrawFileForImport, ILDrawFileForImport.Factory>().To<LDrawFileForImport>().AsSingle();
        Container.BindFactory<GameObject, Viewport, Viewport_Factory>().FromFactory<PrefabFactory<Viewport>>();
        Container.BindFactory<GameObject, SBPopUpList, SBPopUpList_Factory>().FromFactory<PrefabFactory<SBPopUpList>>();

        // These resolve to components already in the scene. The true flag also searches inactive
        // objects, and AsCached returns the same found instance on every resolve.
        Container.BindInterfacesAndSelfTo<GameWorld>().FromComponentInHierarchy(true).AsCached();
        Container.BindInterfacesAndSelfTo<Ground>().FromComponentInHierarchy(true).AsCached();
        // NonLazy creates these managers when the container starts, not on first injection.
        Container.BindInterfacesAndSelfTo<TutorialManager>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<ReplaceManager>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<GlobalConnectivityManager>().AsSingle().NonLazy();
        Container.BindInterfacesTo<TooltipService>().AsSingle();

        // The null-conditional means AsSingle is applied only when the helper returns a binding,
        // that is, when the contract was not yet bound.
        Container.BindInterfacesToIfNotBound<ILoginStartupService, LoginStartupService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IBuildingInstructionAPI, BuildingInstructionAPI>()?.AsSingle();
        Container.BindInterfacesTo<ReferenceImageService>().AsSingle();
        Container.BindInterfacesTo<SelectableTransformService>().AsSingle().NonLazy();
        Container.BindInterfacesTo<SelectableHidingService>().AsSingle().NonLazy();

        Container.BindInterfacesToIfNotBound<ICheapestColorBrickService, CheapestColorBrickService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<ISubmodelService, SubmodelService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IRenameableService, RenameableService>()?.AsSingle();

        Container.BindInterfacesTo<FloatingTooltipForGrabbingPart>().AsSingle();
        // IfNotBound additionally makes Zenject skip this binding if the contract gets bound
        // elsewhere.
        Container.BindInterfacesToIfNotBound<IThumbnailGenerator, ThumbnailGenerator>()?.AsSingle().IfNotBound();
        Container.BindInterfacesToIfNotBound<IOutdatedLDrawPartsUpdateService, OutdatedLDrawPartsUpdateService>()?.AsSingle()
            .IfNotBound();

        Container.BindInterfacesTo<BuildModeFPSReportingService>().AsSingle().NonLazy();

        Container.BindInterfacesToIfNotBound<IWebCache<Texture2D>, WebTextureCache>()?.AsSingle();
        // The texture cache factory is guarded separately, so a factory registered by another
        // installer is kept.
        if (!Container.HasBinding<IWebCache<Texture2D>.Factory>())
        {
            Container.BindFactory<IWebCache<Texture2D>, IWebCache<Texture2D>.Factory>()
                .To<WebTextureCache>().AsSingle();
        }
    }
}
