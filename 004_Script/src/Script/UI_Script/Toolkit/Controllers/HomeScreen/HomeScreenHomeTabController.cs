/*
 * Runs the home tab of the home screen. On activation it shows the tutorial banner and the
 * recently opened files at once, checks whether the server is online, refreshes the staff-pick,
 * liked, featured and set-suggestion sections in parallel, and restores the saved scroll position
 * one frame later. Each section has a Clear method that cancels and disposes its
 * CancellationTokenSource, empties its view list and drops its controllers. Its Refresh or Load
 * method clears first, makes a fresh source, fetches, aborts if its source was cancelled during
 * the await, then builds one view item and one controller per entry. Deactivate clears every
 * section, and login changes re-run the sections that depend on the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.NorveVik;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using Script.Services;
using Script.Services.Info;
using Script.Services.FeaturedItems;
using Script.Services.LEGOSetImport;
using Script.Supports.StudioPath;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Cysharp.Threading.Tasks;
using Script.StudioZenject.Signals;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenHomeTabController : IHomeScreenHomeTabController, ITabListener
    {
        /// <summary>
        /// Ten models are fetched but only nine are shown, so after the shuffle below one randomly
        /// chosen fetched model is left out.
        /// </summary>
        const int k_StaffPickFetchCount  = 10;
        const int k_StaffPickDisplayCount = 9;
        /// <summary>
        /// The display counts cap each section; the liked count is also the page size requested
        /// from the server.
        /// </summary>
        const int k_RecentFileDisplayCount = 6;
        const int k_LikedModelDisplayCount = 6;
        const int k_FeaturedItemDisplayCount = 6;

        readonly IStudioServerStatusAPI     _studioServerStatusAPI;
        readonly IPriviNexLoginService     _loginService;
        readonly IAppLaunchIDService        _launchIDService;
        readonly SignalBus                  _signalBus;
        readonly IGalleryAPI                _galleryAPI;
        readonly IHomeScreenController      _homeScreenController;
        readonly IHomeScreenHomeTabViewComponent _viewComponent;
        readonly IWebCache<Texture2D>       _textureCache;

        readonly IGalleryItemController.Factory           _galleryItemControllerFactory;
        readonly IRecentFileItemController.Factory        _recentFileItemControllerFactory;
        readonly IFeaturedItemController.Factory          _featuredItemControllerFactory;
        readonly ILEGOSetItemController.Factory           _LEGOSetItemControllerFactory;
        readonly ITutorialBannerController                _tutorialBannerController;
        readonly RecentlyOpenedModels                     _recentlyOpenedModels;
        readonly IFeaturedItemService                     _featuredItemService;
        readonly ILEGOSetSuggestionService                _setSuggestionService;

        /// <summary>
        /// Controllers for each section, rebuilt on every refresh; the staff-pick list is also
        /// handed to the like-status updater when the login state changes.
        /// </summary>
        readonly List<IGalleryItemController> _staffPickModelControllers = new List<IGalleryItemController>();
        readonly List<IGalleryItemController> _likedModelControllers = new List<IGalleryItemController>();
        readonly List<IRecentFileItemController> _recentFileItemControllers = new List<IRecentFileItemController>();
        readonly List<IFeaturedItemController>   _featuredItemControllers = new List<IFeaturedItemController>();
        readonly List<ILEGOSetItemController>    _LEGOSetItemControllers = new List<ILEGOSetItemController>();

        /// <summary>
        /// One source per section; it is null while the section is cleared and is replaced on each
        /// refresh, so an in-flight load can tell its own source was cancelled.
        /// </summary>
        System.Threading.CancellationTokenSource _updateStaffPicksCancellationToken;
        System.Threading.CancellationTokenSource _updateLikedItemsCancellationToken;
        System.Threading.CancellationTokenSource _loadRecentFilesCancellationToken;
        System.Threading.CancellationTokenSource _loadFeaturedItemsCancellationToken;
        System.Threading.CancellationTokenSource _loadLEGOSetItemsCancellationToken;

        /// <summary>
        /// Captured in Deactivate and reapplied after the next load; zero means nothing to restore.
        /// </summary>
        float _savedScrollPosition;

        readonly GalleryModelLikeStatusUpdater _galleryModelLikeStatusUpdater;
        readonly string                        _sampleDirectory;
        /// <summary>
        /// Set once per LoadContent, before the remote sections load; refreshes triggered by login
        /// changes reuse the last value.
        /// </summary>
        bool                                   _isOnline;

        /// <summary>
        /// Injection entry point: it unwraps Preferences to its recently opened models list and
        /// delegates to the public constructor.
        /// </summary>
        [Inject]
        HomeScreenHomeTabController(IStudioServerStatusAPI studioServerStatusAPI,
                                    IPriviNexLoginService loginService,
                                    IPriviNexLoginDialogService loginDialogService,
                                    ITutorialBannerController.Factory tutorialBannerControllerFactory,
                                    IRecentFileItemController.Factory recentFileItemControllerFactory, 
                                    IGalleryItemController.Factory galleryItemControllerFactory,
                                    IFeaturedItemController.Factory featuredItemControllerFactory,
                                    ILEGOSetItemController.Factory LEGOSetItemControllerFactory,
                                    IAppLaunchIDService launchIDService,
                                    SignalBus signalBus,
                                    IGalleryAPI galleryAPI,
                                    AppDirectory appDirectory,
                                    Preferences preferences,
                                    IFeaturedItemService featuredItemService,
                                    ILEGOSetSuggestionService setSuggestionService,
                                    IHomeScreenController homeScreenController,
                                    IHomeScreenHomeTabViewComponent viewComponent,
                                    IWebCache<Texture2D> textureCache)
            : this(studioServerStatusAPI,
                   loginService,
                   loginDialogService,
                   tutorialBannerControllerFactory,
                   recentFileItemControllerFactory, 
                   galleryItemControllerFactory,
                   featuredItemControllerFactory,
                   LEGOSetItemControllerFactory,
                   launchIDService,
                   signalBus,
                   galleryAPI,
                   appDirectory,
                   preferences.RecentlyOpenedModels,
                   featuredItemService,
                   setSuggestionService,
                   homeScreenController,
                   viewComponent,
                   textureCache)
        {
        }

        /// <summary>
        /// Stores dependencies, builds the banner controller and the shared like-status updater,
        /// and hooks the view-more buttons; no content is loaded until Activate.
        /// </summary>
        public HomeScreenHomeTabController(IStudioServerStatusAPI studioServerStatusAPI,
                                           IPriviNexLoginService loginService,
                                           IPriviNexLoginDialogService loginDialogService,
                                           ITutorialBannerController.Factory tutorialBannerControllerFactory,
                                           IRecentFileItemController.Factory recentFileItemControllerFactory,
                                           IGalleryItemController.Factory galleryItemControllerFactory,
                                           IFeaturedItemController.Factory featuredItemControllerFactory,
                                           ILEGOSetItemController.Factory LEGOSetItemControllerFactory,
                                           IAppLaunchIDService launchIDService,
                                           SignalBus signalBus,
                                           IGalleryAPI galleryAPI,
                                           AppDirectory appDirectory,
                                           RecentlyOpenedModels recentlyOpenedModels,
                                           IFeaturedItemService featuredItemService,
                                           ILEGOSetSuggestionService setSuggestionService,
                                           IHomeScreenController homeScreenController,
                                           IHomeScreenHomeTabViewComponent viewComponent,
                                           IWebCache<Texture2D> textureCache)
        {
            _studioServerStatusAPI = studioServerStatusAPI;
            _loginService = loginService;
            // Created once and bound to the view's banner component; it is only activated and
            // deactivated with the tab afterwards.
            _tutorialBannerController = tutorialBannerControllerFactory.Create(viewComponent.TutorialBannerViewComponent);
            _recentFileItemControllerFactory = recentFileItemControllerFactory;
            _galleryItemControllerFactory = galleryItemControllerFactory;
            _featuredItemControllerFactory = featuredItemControllerFactory;
            _LEGOSetItemControllerFactory = LEGOSetItemControllerFactory;
            _launchIDService = launchIDService;
            _signalBus = signalBus;
            _galleryAPI = galleryAPI;
            _recentlyOpenedModels = recentlyOpenedModels;
            _featuredItemService = featuredItemService;
            _setSuggestionService = setSuggestionService;
            _homeScreenController = homeScreenController;
            _viewComponent = viewComponent;
            _textureCache = textureCache;
            // Absolute path of the bundled samples folder, used as a prefix test to flag recent
            // files that are samples.
            _sampleDirectory = System.IO.Path.GetFullPath(System.IO.Path.Combine(appDirectory.Path, "Sample"));
            // A single updater shared by all staff-pick and liked-item controllers, so their like
            // toggles go through the same login and gallery services.
            _galleryModelLikeStatusUpdater = new GalleryModelLikeStatusUpdater(loginService, loginDialogService, _galleryAPI);

            // These button handlers are attached once for the controller's lifetime, unlike the
            // login signal, which is tied to Activate and Deactivate.
            _viewComponent.ViewMoreStaffPicksButtonPressed += HandleViewComponentViewMoreStaffPicksButtonPressed;
            _viewComponent.ViewMoreLikedItemsButtonPressed += HandleViewComponentViewMoreLikedItemsButtonPressed;
            _viewComponent.ViewMoreLEGOSetsButtonPressed += HandleViewComponentViewMoreLEGOSetsButtonPressed;
        }

        /// <summary>
        /// Subscribes before loading so a login change during the load also refreshes sections;
        /// loading is fire-and-forget and Activate returns at once.
        /// </summary>
        public void Activate()
        {
            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            LoadContent().Forget();
        }

        async UniTaskVoid LoadContent()
        {
            // Local content goes first so it appears without waiting for the server check.
            ActivateTutorialBanner();
            LoadRecentFiles();

            // Every remote section reads this flag, so it must be set before any of them starts.
            _isOnline = await _studioServerStatusAPI.CheckOnlineStatusAsync();
            // The four sections load concurrently; the scroll restore waits for all of them so the
            // list has its full height.
            await UniTask.WhenAll(RefreshStaffPicksAsync(),
                                  RefreshLikedItemsAsync(),
                                  RefreshFeaturedItemsAsync(),
                                  RefreshLEGOSetItemsAsync());

            // The scroll position is applied a frame after the items are created.
            await UniTask.NextFrame();
            if (_savedScrollPosition > 0f) {
                _viewComponent.ScrollPosition = _savedScrollPosition;
            }
        }

        /// <summary>
        /// Undoes Activate: unsubscribes, stores the scroll position, then clears every section,
        /// which cancels any load still running.
        /// </summary>
        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            // Read before the sections are cleared, while the list still has its content.
            _savedScrollPosition = _viewComponent.ScrollPosition;
            DeactivateTutorialBanner();
            ClearStaffPicks();
            ClearLikedItems();
            ClearRecentFiles();
            ClearFeaturedItems();
            ClearLEGOSetItems();
        }

        void HandleViewComponentViewMoreStaffPicksButtonPressed()
        {
            _homeScreenController.GoToStaffPicks();
        }

        void HandleViewComponentViewMoreLikedItemsButtonPressed()
        {
            _homeScreenController.GoToLikedDesignsTab();
        }

        void HandleViewComponentViewMoreLEGOSetsButtonPressed()
        {
            _homeScreenController.GoToLEGOSetsTab();
        }

        /// <summary>
        /// Staff picks are not refetched; only their like flags are updated. A nonzero count
        /// implies the staff-pick source exists, because items are added only after it is created.
        /// Liked items and set suggestions are fully reloaded, and liked items hide when logged
        /// out.
        /// </summary>
        void OnLoginStateChanged(LoginStateChangedSignal evt)
        {
            if (_staffPickModelControllers.Count > 0)
                _galleryModelLikeStatusUpdater.UpdateModelsLikedStatus(_staffPickModelControllers,
                                                                      _updateStaffPicksCancellationToken.Token);
            RefreshLikedItemsAsync().Forget();
            RefreshLEGOSetItemsAsync().Forget();
        }

        void TutorialBannerController_Launched()
        {
            _homeScreenController.GoToTutorial();
        }

        /// <summary>
        /// The handler is attached here and detached in DeactivateTutorialBanner, so repeated
        /// activations do not stack subscriptions.
        /// </summary>
        void ActivateTutorialBanner()
        {
            _tutorialBannerController.LaunchTutorial += TutorialBannerController_Launched;
            _tutorialBannerController.Activate();
        }

        void DeactivateTutorialBanner()
        {
            _tutorialBannerController.LaunchTutorial -= TutorialBannerController_Launched;
            _tutorialBannerController.Deactivate();
        }

        

        /// <summary>
        /// Unlike staff picks and liked items, recent-file controllers are disposed here, and their
        /// pending info loads are cancelled through the token.
        /// </summary>
        void ClearRecentFiles()
        {
            _loadRecentFilesCancellationToken?.Cancel();
            _loadRecentFilesCancellationToken?.Dispose();
            _loadRecentFilesCancellationToken = null;

            _viewComponent.RecentFileItems.ClearItems();
            foreach (var fileItemController in _recentFileItemControllers)
                fileItemController.Dispose();
            _recentFileItemControllers.Clear();
        }

        /// <summary>
        /// The path list keeps the newest entry last, so the loop walks it from the end. With 8
        /// paths, indices 7 down to 2 are shown; with 3 paths, indices 2, 1 and 0.
        /// </summary>
        void LoadRecentFiles()
        {
            ClearRecentFiles();

            var token = (_loadRecentFilesCancellationToken = new System.Threading.CancellationTokenSource()).Token;
            List<string> recentFilePathList = _recentlyOpenedModels.RecentlyOpenedModelPathList;
            int thumbnailCount = Mathf.Min(k_RecentFileDisplayCount, recentFilePathList.Count);
            for (int i = 0; i < thumbnailCount; ++i) {
                string filePath = recentFilePathList[recentFilePathList.Count - 1 - i];
                string fileName = System.IO.Path.GetFileName(filePath);
                // Both paths go through GetFullPath, so relative or differently written paths into
                // the samples folder still match the prefix.
                bool isSample = System.IO.Path.GetFullPath(filePath).StartsWith(_sampleDirectory);

                // Items start with no thumbnail; the controller fills in file info asynchronously.
                var recentFileItemViewComponent = _viewComponent.RecentFileItems.CreateItem(new IRecentFileItemViewComponent.InitializationData {
                    IsSample = isSample,
                    Name = fileName,
                    Thumbnail = null
                });
                
                var recentFileItemController = _recentFileItemControllerFactory.Create(
                    recentFileItemViewComponent,
                    new IRecentFileItemController.InitializationData {
                        FilePath = filePath
                    },
                    _homeScreenController);

                // Uses the token from this load, so the next ClearRecentFiles cancels the pending
                // info update.
                recentFileItemController.UpdateFileInfoAsync(token).Forget();

                _recentFileItemControllers.Add(recentFileItemController);

            }
        }

        void ClearStaffPicks()
        {
            _updateStaffPicksCancellationToken?.Cancel();
            _updateStaffPicksCancellationToken?.Dispose();
            _updateStaffPicksCancellationToken = null;

            _viewComponent.StaffPickItems.ClearItems();
            _staffPickModelControllers.Clear();
        }

        async UniTask RefreshStaffPicksAsync()
        {
            ClearStaffPicks();

            // The section stays hidden when offline, when the request returns nothing, or when the
            // result lacks the requested key.
            _viewComponent.ShowStaffPicks = false;

            if (!_isOnline)
                return;

            // The source is kept in a local so the check after the await tests this call's source
            // even if the field has since been replaced or nulled.
            var cts = (_updateStaffPicksCancellationToken = new System.Threading.CancellationTokenSource());

            // The request asks for list id 1, and the result dictionary is read back with the same
            // key.
            Dictionary<int, UserModelList> models = await _galleryAPI.GetModelListAsync(
                new List<int> { 1 },
                k_StaffPickFetchCount, 
                SortType.ModifiedDate,
                SortOrder.Descending,
                PublishedFilter.Public,
                VisibilityFilter.Public,
                CategoryFilter.LEGOModel);

            // A clear during the await cancels this source, and throwing here stops items being
            // added to a view that was cleared or reused.
            if (cts.IsCancellationRequested)
                throw new System.Threading.Tasks.TaskCanceledException();

            if (!(models is not null && models.TryGetValue(1, out UserModelList modelList)))
                return;

            _viewComponent.ShowStaffPicks = true;

            var list = modelList.Models;
            // Fisher–Yates shuffle seeded from the hash of the current launch ID, so within one
            // launch the same fetched list gets the same order on each refresh.
            var randomGenerator = new System.Random(_launchIDService.CurrentAppLaunchID.GetHashCode());
            for (int i = 0 ; i < list.Length ; ++i) {
                // n falls in i to Length−1, so an element may stay in place. With 10 models,
                // position 0 swaps with any of 0 to 9, then position 1 with any of 1 to 9.
                int n = randomGenerator.Next(i, list.Length);
                (list[i], list[n]) = (list[n], list[i]);
            }

            // Shows the first nine of the shuffled list, or fewer if the server returned fewer.
            for (int i = 0; i < list.Length && i < k_StaffPickDisplayCount; ++i) {
                UserModel model = list[i];

                var galleryItemViewComponent = _viewComponent.StaffPickItems.CreateItem(new IGalleryItemViewComponent.InitializationData());
                var galleryItemController = _galleryItemControllerFactory.Create(model, _galleryModelLikeStatusUpdater, _textureCache);
                galleryItemController.ViewComponent = galleryItemViewComponent;
                galleryItemController.UpdateImage(cts.Token).Forget();
                // model is declared inside the loop, so each lambda captures its own model.
                galleryItemController.OpenDetailsRequested += () =>
                    _homeScreenController.GoToModelDetails(model);
                _staffPickModelControllers.Add(galleryItemController);
            }
        }

        void ClearLikedItems()
        {
            _updateLikedItemsCancellationToken?.Cancel();
            _updateLikedItemsCancellationToken?.Dispose();
            _updateLikedItemsCancellationToken = null;

            _viewComponent.LikedItems.ClearItems();
            _likedModelControllers.Clear();
        }

        /// <summary>
        /// Public so other code can reload it; it needs both the online flag and a logged-in user.
        /// It requests page 1 with no category filter, unlike staff picks, and shows every model
        /// returned.
        /// </summary>
        public async UniTask RefreshLikedItemsAsync()
        {
            ClearLikedItems();

            _viewComponent.ShowLikedItems = false;

            if (!_isOnline || !_loginService.IsLoggedIn)
                return;

            var cts = (_updateLikedItemsCancellationToken = new System.Threading.CancellationTokenSource());

            UserModelList models = await _galleryAPI.GetUsersLikedModelListAsync(
                1,
                k_LikedModelDisplayCount,
                SortType.ModifiedDate,
                SortOrder.Descending,
                PublishedFilter.Public,
                VisibilityFilter.Public,
                CategoryFilter.Unfiltered);

            if (cts.IsCancellationRequested)
                throw new System.Threading.Tasks.TaskCanceledException();

            // A null result leaves the section hidden; an empty list shows it with no items.
            if (models is null)
                return;

            _viewComponent.ShowLikedItems = true;

            foreach (var model in models.Models) {
                var galleryItemViewComponent = _viewComponent.LikedItems.CreateItem(new IGalleryItemViewComponent.InitializationData());
                var galleryItemController = _galleryItemControllerFactory.Create(model, _galleryModelLikeStatusUpdater, _textureCache);
                galleryItemController.ViewComponent = galleryItemViewComponent;
                galleryItemController.UpdateImage(cts.Token).Forget();
                galleryItemController.OpenDetailsRequested += () => _homeScreenController.GoToModelDetails(model);
                _likedModelControllers.Add(galleryItemController);
            }
        }

        void ClearFeaturedItems()
        {
            _loadFeaturedItemsCancellationToken?.Cancel();
            _loadFeaturedItemsCancellationToken?.Dispose();
            _loadFeaturedItemsCancellationToken = null;

            _viewComponent.FeaturedItems.ClearItems();
            foreach (var featuredItemController in _featuredItemControllers)
                featuredItemController.Dispose();
            _featuredItemControllers.Clear();
        }

        /// <summary>
        /// Visibility follows the online flag before the fetch, so the section is shown while
        /// loading and even if the service returns null.
        /// </summary>
        async UniTask RefreshFeaturedItemsAsync()
        {
            ClearFeaturedItems();

            _viewComponent.ShowFeaturedItems = _isOnline;

            if (!_isOnline)
                return;

            var cts = (_loadFeaturedItemsCancellationToken = new System.Threading.CancellationTokenSource());
            
            // The token is also given to the service, so a clear can cancel the request itself.
            IReadOnlyList<FeaturedItem> featuredItemList = await _featuredItemService.GetItemsAsync(cts.Token);

            if (cts.IsCancellationRequested)
                throw new System.Threading.Tasks.TaskCanceledException();

            if (featuredItemList is null)
                return;

            // Only the first six items are used; a shorter list shows fewer.
            foreach (var item in featuredItemList.Take(k_FeaturedItemDisplayCount)) {
                var featuredItemViewComponent = _viewComponent.FeaturedItems.CreateItem(new IFeaturedItemViewComponent.InitializationData());
                var controller = _featuredItemControllerFactory.Create(item, _textureCache);
                controller.ViewComponent = featuredItemViewComponent;
                controller.UpdateImageOrVideo(cts.Token).Forget();
                _featuredItemControllers.Add(controller);
                // Dismissing removes the item's view and drops its controller from the list, so a
                // later ClearFeaturedItems no longer disposes it.
                controller.Dismissed += () => {
                    _viewComponent.FeaturedItems.RemoveItem(featuredItemViewComponent);
                    _featuredItemControllers.Remove(controller);
                };
            }
        }

        void ClearLEGOSetItems()
        {
            _loadLEGOSetItemsCancellationToken?.Cancel();
            _loadLEGOSetItemsCancellationToken?.Dispose();
            _loadLEGOSetItemsCancellationToken = null;

            _viewComponent.LEGOSetItems.ClearItems();
            _LEGOSetItemControllers.Clear();
        }

        /// <summary>
        /// Placeholder views are created before the fetch, one per target suggestion, then filled
        /// in order, and any surplus is removed.
        /// </summary>
        async UniTask RefreshLEGOSetItemsAsync()
        {
            ClearLEGOSetItems();

            // Like featured items, the section is shown whenever online, even before data arrives.
            _viewComponent.ShowLEGOSetItems = _isOnline;

            if (!_isOnline)
                return;

            var cts = (_loadLEGOSetItemsCancellationToken = new System.Threading.CancellationTokenSource());
            
            int maxSuggestions = _setSuggestionService.TargetSuggestionCount;
            // With a target of 0 the array is empty and no items are ever shown.
            var views = new ILEGOSetItemViewComponent[maxSuggestions];
            for (int i = 0 ; i < views.Length ; ++i)
                views[i] = _viewComponent.LEGOSetItems.CreateItem(new ILEGOSetItemViewComponent.InitializationData());

            IReadOnlyList<LEGOSetInfo> suggestedLEGOSetList = await _setSuggestionService.GetSuggestedLEGOSetsAsync(cts.Token);

            if (cts.IsCancellationRequested)
                throw new System.Threading.Tasks.TaskCanceledException();

            // On a null result the placeholders stay in the view without controllers.
            if (suggestedLEGOSetList is null)
                return;

            // Results beyond the number of placeholders are ignored.
            for (int i = 0 ; i < suggestedLEGOSetList.Count && i < views.Length ; ++i) {
                var setInfo = suggestedLEGOSetList[i];
                var itemViewComponent = views[i];
                var controller = _LEGOSetItemControllerFactory.Create(setInfo, _textureCache);
                controller.ViewComponent = itemViewComponent;
                controller.UpdateInfo(cts.Token).Forget();
                controller.OpenDetailsRequested += () => _homeScreenController.GoToLEGOSetDetails(setInfo);
                _LEGOSetItemControllers.Add(controller);
            }

            // Trims unused placeholders: with a target of 6 and 4 results, views 0 to 3 get
            // controllers and RemoveRange(4, 2) removes the last two.
            if (suggestedLEGOSetList.Count < maxSuggestions) {
                _viewComponent.LEGOSetItems.RemoveRange(suggestedLEGOSetList.Count,
                                                        maxSuggestions - suggestedLEGOSetList.Count);
            }
        }
    }
}
