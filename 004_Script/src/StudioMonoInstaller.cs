/*
 * A scene MonoInstaller that takes API settings, settings assets and cache paths assigned in the
 * Unity inspector. It first validates that all of them are assigned, then binds them as instances
 * together with the API clients and managers that use them. Finally it runs StudioInstaller on the
 * same container. Most bindings use IfNotBound, so bindings from other installers take precedence.
 */
using Infohazard.Core;
using LEGOModelImporter;
using Script;
using Script.PriviNex.Analytics;
using Script.LDrawFiles;
using Script.Services;
using Script.Services.Mapping;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Viewport;
using Script.Services.FPSReportingService;
using Script.StudioZenject;
using Script.Supports;
using Studio.NorveVik;
using Studio.NorveVik.API;
using Studio.NorveVik.Interfaces;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;
using Studio.Common;
using Script.Services.ModelContextService;
using Studio.Connectivity;
using Studio.LEGOAPI;
using System;
using System.Reflection;
using System.Text;
using UnityEngine;
using Zenject;
using Studio.Common.Path;
using UnityEngine.Analytics;
using Unity.Services.Analytics;
using Script.Physics;

public class StudioMonoInstaller : MonoInstaller
{

    /// <summary>
    /// Kept as a plain ScriptableObject and cast to its settings interface at bind time. An asset
    /// that does not implement that interface makes the cast throw InvalidCastException.
    /// </summary>
    [SerializeField, Expandable(false, null, true, false, new Type[] { typeof(IRecommendationAPISettings) })]
    private ScriptableObject _recommendationAPISettings;
    [SerializeField, Expandable(false, null, true, false, new Type[] { typeof(IItemRelationshipAPISettings) })]
    private ScriptableObject _relationshipAPISettings;
    [SerializeField, Expandable(false, null, true, false, new Type[] { typeof(INorveVikSharedSettings) })]
    private ScriptableObject _sharedSettings;


    /// <summary>
    /// The settings and path fields below are inspector-assigned. Validate requires every one of
    /// them, public or private.
    /// </summary>
    [SerializeField]
    private AccountAPISettings accountAPISettings;
    [Header("API Settings"), Tooltip("Settings object for Affiliate API")]
    public AffiliateAPISettings affiliateAPISettings;
    [SerializeField]
    private AnalyticsAPISettings analyticsAPISettings;
    [Tooltip("Path to locally cached Banner Info Data")]
    public DynamicPathBase cachedBannerInfoPath;
    [SerializeField]
    private GalleryAPISettings galleryAPISettings;
    [SerializeField]
    private DynamicPathBase localVersionInfoPath;
    [Tooltip("Settings object for StudioServerStatus API")]
    public StudioServerStatusAPISettings serverStatusAPISettings;
    [SerializeField]
    private SessionSettings sessionSettings;
    [SerializeField]
    private WantedListAPISettings wantedListAPISettings;

    public override void InstallBindings()
    {
        // Runs before any binding, so a missing asset stops installation with a single exception
        // instead of failing later on resolve.
        Validate();
        // SessionSettings is bound unconditionally, and only through its interfaces.
        Container.BindInterfacesTo<SessionSettings>().FromInstance(sessionSettings).AsSingle();
        // The assigned asset instances themselves are injected; IfNotBound lets a binding made
        // elsewhere take priority.
        Container.Bind<IGalleryAPISettings>().FromInstance(galleryAPISettings).AsSingle().IfNotBound();
        Container.Bind<IAccountAPISettings>().FromInstance(accountAPISettings).AsSingle().IfNotBound();
        Container.Bind<IAnalyticsAPISettings>().FromInstance(analyticsAPISettings).AsSingle().IfNotBound();
        Container.Bind<IWantedListAPISettings>().FromInstance(wantedListAPISettings).AsSingle().IfNotBound();
        Container.Bind<INorveVikSharedSettings>().FromInstance((INorveVikSharedSettings)_sharedSettings).AsSingle().IfNotBound();

        Container.Bind<IRecommendationAPISettings>().FromInstance((IRecommendationAPISettings)_recommendationAPISettings).AsSingle().IfNotBound();
        Container.Bind<IItemRelationshipAPISettings>().FromInstance((IItemRelationshipAPISettings)_relationshipAPISettings).AsSingle().IfNotBound();

        Container.BindInterfacesAndSelfTo<GalleryAPI>().AsSingle().NonLazy().IfNotBound();
        Container.BindInterfacesAndSelfTo<AccountAPI>().AsSingle().NonLazy();
        Container.BindInterfacesToIfNotBound<IPriviNexLoginService, PriviNexLoginService>()?.AsSingle();
        Container.BindInterfacesToIfNotBound<IAnalyticsAPI, AnalyticsAPI>()?.AsSingle();
        
        Container.BindInterfacesAndSelfTo<StudioPathInfoManager>().AsSingle().NonLazy().IfNotBound();

        Container.Bind<IStudioServerStatusAPISettings>().FromInstance(serverStatusAPISettings).AsSingle()
            .IfNotBound();
        Container.BindInterfacesTo<StudioServerStatusAPI>().AsSingle().IfNotBound();

        // WithArguments passes the inspector-assigned settings to the AffiliateAPI constructor.
        Container.Bind<IAffiliateAPI>().To<AffiliateAPI>()
            .AsSingle().WithArguments(affiliateAPISettings).IfNotBound();


        // The null-conditional skips AsSingle and NonLazy when the helper returns no binding
        // because the contract was already bound.
        Container.BindInterfacesAndSelfToIfNotBound<IBrickMetaInfoManager, BLBrickMetaInfoManager>()
            ?.AsSingle()
            .NonLazy();

        Container.BindInterfacesAndSelfTo<PartIdInfoManager>()
            .AsSingle()
            .NonLazy();

        Container.BindInterfacesToIfNotBound<IStudioAnalyticsService, EventTrackingHelper>()?.AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<PriviNexManager>().AsSingle().NonLazy();
        // LocalRepository and BannerInfoManager each receive their inspector-assigned path as a
        // constructor argument. LocalRepository is also created at container start.
        Container.BindInterfacesAndSelfTo<LocalRepository>().AsSingle().WithArguments(localVersionInfoPath).NonLazy();
        Container.BindInterfacesAndSelfTo<BannerInfoManager>().AsSingle().WithArguments(cachedBannerInfoPath);

        Container.Bind<SubModelViewHistoryManager>().AsSingle().NonLazy();

        Container.BindInterfacesTo<LDrawConverter_V70>().AsSingle();
        Container.BindInterfacesTo<LDrawConverter>().AsSingle();

        // Each Create call on the stopwatch factory returns a StudioStopwatch.
        Container.BindFactory<IStopwatch, IStopwatch.Factory>().To<StudioStopwatch>();

        // keep this line the last so it can be overriden by the other installers.
        StudioInstaller.Install(Container);
    }

    private void Validate()
    {
        var errorFieldFound = false;
        var errorFieldBuilder = new StringBuilder();
        // The non-short-circuit | makes every check run, so the message lists all missing settings
        // at once and not only the first.
        errorFieldFound = errorFieldFound
            | IsMissingReference(affiliateAPISettings, typeof(AffiliateAPISettings), errorFieldBuilder)
            | IsMissingReference(serverStatusAPISettings, typeof(StudioServerStatusAPISettings), errorFieldBuilder)
            | IsMissingReference(sessionSettings, typeof(SessionSettings), errorFieldBuilder)
            | IsMissingReference(galleryAPISettings, typeof(GalleryAPISettings), errorFieldBuilder)
            | IsMissingReference(accountAPISettings, typeof(AccountAPISettings), errorFieldBuilder)
            | IsMissingReference(analyticsAPISettings, typeof(AnalyticsAPISettings), errorFieldBuilder)
            | IsMissingReference(wantedListAPISettings, typeof(WantedListAPISettings), errorFieldBuilder)
            | IsMissingReference(_sharedSettings, typeof(INorveVikSharedSettings), errorFieldBuilder)
            | IsMissingReference(_recommendationAPISettings, typeof(IRecommendationAPISettings), errorFieldBuilder)
            | IsMissingReference(_relationshipAPISettings, typeof(IItemRelationshipAPISettings), errorFieldBuilder)
            | IsMissingReference(cachedBannerInfoPath, typeof(DynamicPathBase), errorFieldBuilder)
            | IsMissingReference(localVersionInfoPath, typeof(DynamicPathBase), errorFieldBuilder);

        if (errorFieldFound)
        {
            // The list keeps a trailing ", " after the last type name, for example
            // "SessionSettings, GalleryAPISettings, ".
            throw new ZenjectException($"The following settings have not been configured in the MonoInstaller. \n Missing Settings: {errorFieldBuilder}");
        }
    }

    private bool IsMissingReference(object fieldReference, Type type, StringBuilder sb)
    {
        // A plain null check alone is not enough for Unity objects. Unity's overloaded == also
        // reports a destroyed or missing asset as null, so that case counts as missing too.
        if (fieldReference != null && !(fieldReference is UnityEngine.Object unityObject && unityObject == null))
        {
            return false;
        }

        // Records the expected type name, not the field name, so both DynamicPathBase fields
        // appear under the same name.
        sb.Append(type.Name + ", ");
        return true;
    }
}
