/*
 * Registers the core Zenject bindings: managers, services, factories, analytics and connectivity.
 * It then runs the common, connectivity and signal bus installers on the same container. Bindings
 * that use IfNotBound or the IfNotBound helpers defer to anything already registered, so
 * installers run earlier can replace them.
 */
using Script;
using Script.Bucket;
using Script.LDrawFiles;
using Script.Services;
using Script.Services.Info;
using Script.Services.ModelContextService;
using Script.Services.Mapping;
using Script.StudioZenject;
using Script.Supports;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Viewport;
using Script.Physics;

using Studio.NorveVik.API;
using Studio.NorveVik.Settings;
using Studio.Common;
using Studio.Connectivity;
using Studio.LEGOAPI;
using UnityEngine;
using Zenject;
using Unity.Services.Analytics;


public class StudioInstaller : Installer<StudioInstaller>
{
    public override void InstallBindings()
    {
        // ColorLibrary is bound lazily as a single shared instance for both its interfaces and its
        // concrete type.
        Container.BindInterfacesAndSelfTo<ColorLibrary>().AsSingle();
        // The loaded-file bindings are installed before ModelContextService and BelleMex, which
        // are bound right after.
        LoadedFileServiceInstaller.Install(Container);
        Container.BindInterfacesToIfNotBound<IModelContextService, ModelContextService>()?.AsSingle();
        // BelleMex is created at container start, as are the NonLazy managers that follow.
        Container.BindInterfacesAndSelfTo<BelleMex>().AsSingle().NonLazy();

        // Sets the late-dispose order for BelleMex to 10, relative to other late disposables.
        Container.BindLateDisposableExecutionOrder<BelleMex>(10);

        Container.BindInterfacesAndSelfTo<SelectionManager>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<BelleMexWrapper>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<BOMManager>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<Ins_FontManager>().AsSingle().NonLazy();

        // Transient factory bindings: each factory creates a new Bucket or BrickPalette per Create
        // call. A palette needs a bucket and its initialization data.
        Container.BindFactory<Bucket, Bucket_Factory>().AsTransient();
        Container.BindFactory<Bucket, BrickPaletteInitializationData, BrickPalette, BrickPalette_Factory>().AsTransient();
        // Skipped entirely if SubModelEditingManager or its interfaces were already bound by an
        // earlier installer.
        Container.BindInterfacesAndSelfTo<SubModelEditingManager>().AsSingle().NonLazy().IfNotBound();

        Container.BindInterfacesAndSelfTo<AssemblyManager>().AsSingle();
        Container.BindInterfacesAndSelfTo<TabbarManager>().AsSingle();
        Container.BindInterfacesTo<FileSystemService>().AsSingle().NonLazy();

        Container.BindInterfacesToIfNotBound<ISaveLoginInfoService, SaveLoginInfoService>()?.AsSingle();

        Container.BindInterfacesToIfNotBound<INewPartsUpdatePathList, NewPartsUpdatePathList>()?.AsSingle().NonLazy();

        Container.BindInterfacesToIfNotBound<IViewStack, ViewStack>()?.AsSingle();
        Container.BindInterfacesAndSelfTo<TitlebarService>().AsSingle();
        Container.BindInterfacesToIfNotBound<IAppLaunchIDService, AppLaunchIDService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IAppVersionService, AppVersionService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IStudioFileInfoService, StudioFileInfoService>()?.AsSingle();

        Container.BindInterfacesAndSelfTo<StudioPartRevisionInfoService>().AsSingle();

        // Each Create call takes the loader's InitializationData and returns an LDrawFileLoader.
        Container.BindFactory<ILDrawFileLoader.InitializationData, ILDrawFileLoader, ILDrawFileLoader.Factory>().To<LDrawFileLoader>().AsSingle();
        Container.BindInterfacesToIfNotBound<IURLOpener, URLOpener>()?.AsSingle();

        // Unless another installer supplied one, IAnalyticsService resolves through this lambda to
        // the Unity Analytics singleton instance.
        if (!Container.HasBinding<IAnalyticsService>())
        {
            Container.Bind<IAnalyticsService>().FromMethod(() => AnalyticsService
                .Instance);
        }

        // Unlike the guarded bindings, this one is registered unconditionally.
        Container.BindInterfacesTo<UnityAnalyticsService>().AsSingle();


        // The connectivity and collider databases, physics, keyboard input and preferences are all
        // NonLazy, so they exist as soon as the container starts.
        Container.BindInterfacesToIfNotBound<IConnectivityDatabaseService, ConnectivityDatabaseService>()?.AsSingle()
            .NonLazy();
        Container.BindInterfacesToIfNotBound<IColliderDatabaseService, ColliderDatabaseService>()?.AsSingle()
            .NonLazy();
        Container.BindInterfacesAndSelfTo<TemporaryPhysicsService>().AsSingle().NonLazy();
        Container.BindInterfacesToIfNotBound<IConnectivityInput, KeyboardInputService>()?.AsSingle().NonLazy();
        Container.BindInterfacesToIfNotBound<IConnectivityPreferences, ConnectivityPreferencesService>()?.AsSingle()
            .NonLazy();

        Container.BindInterfacesAndSelfTo<LoadedModelPartManager>().AsSingle();
        Container.BindInterfacesToIfNotBound<IModelLibrary, ModelLibrary>()?.AsSingle().NonLazy();

        // These nested installers run last, after every binding above is in place.
        StudioCommonInstaller.Install(Container);
        ConnectivityInstaller.Install(Container);
        StudioSignalBusInstaller.Install(Container);
    }
}
