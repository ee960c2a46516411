using Script.Services;
using Script.Services.Info;
using Script.StudioZenject;
using Script.UI_Script.Toolkit;
using Studio.BFF.API;
using Studio.Common.Client;
using Studio.Common.Path;
using Studio.UI.Utility;
using UnityEngine;
using Zenject;

/// <summary>
/// Binds the shared services the other installers leave out: the BFF API client with its
/// configuration (the asset "StudioBFFAPIConfiguration" in Resources), the optional file of endpoint redirects
/// (the path "Paths/ExternalEndPointsMap"), the APIs and services the
/// application's classes inject, and the HTML formatter of the toolkit views.
/// </summary>
public class StudioCommonInstaller : Installer<StudioCommonInstaller>
{
    private const string k_BFFAPIConfigurationResourcePath = "StudioBFFAPIConfiguration";
    private const string k_ExternalEndPointsMapPathResourcePath = "Paths/ExternalEndPointsMap";

    public override void InstallBindings()
    {
        Container.BindInterfacesToIfNotBound<IAPIClient, APIClient>()?.AsSingle();

        if (!Container.HasBinding<IStudioBFFAPIConfiguration>())
        {
            var configuration = Resources.Load<StudioBFFAPIConfigurationWithSessionID>(k_BFFAPIConfigurationResourcePath);
            if (configuration != null)
                Container.QueueForInject(configuration);
            Container.Bind<IStudioBFFAPIConfiguration>().FromInstance(configuration).AsSingle();
        }

        Container.BindInterfacesToIfNotBound<IExternalEndPointsMapService, ExternalEndPointsMapService>()?.AsSingle()
            .WithArguments(Resources.Load<DynamicPathBase>(k_ExternalEndPointsMapPathResourcePath)).NonLazy();
        // The redirects are registered before any other service sends its first request.
        Container.BindInitializableExecutionOrder<ExternalEndPointsMapService>(-100);
        Container.BindInterfacesToIfNotBound<IContentAPI, ContentAPI>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<ILEGOSetsAPI, LEGOSetsAPI>()?.AsSingle();

        Container.BindInterfacesToIfNotBound<ISystemInfoService, SystemInfoService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IExternalLinksService, ExternalLinksService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<ICriticalNotificationService, CriticalNotificationService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IHTMLToVisualElementFormatter, StudioHTMLFormatter>()?.AsSingle();
    }
}
