/*
 * Drives the home screen. The constructor wires view button events, file browser notifications and
 * signal-bus subscriptions to handlers. It builds six tab controllers that share one local texture
 * cache and get this object for navigation and file opening, then fires a signal saying the screen
 * is open. Navigation state is the last main tab plus a detail model or set remembered by the back
 * button, which lets back and forward step between a list tab and its detail tab. Most actions
 * that create or open a model, start the tutorial or quit end in Close, and the view's Closed
 * event then drops subscriptions and clears the local cache.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Gallery;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Preference;
using Script.Services;
using Script.Services.Info;
using Script.Services.LEGOSetImport;
using Script.StudioZenject.Signals;
using Script.Tutorial;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers
{
    public class HomeScreenController : IHomeScreenController, IFileOpener
    {
        private const string k_ForumURL = "https://forum.vendor.example/";
        private const string k_EarlyAccessFeedbackURL = "https://forum.vendor.example/posting.php?mode=post&f=12";
        private const string k_HelpURL = "https://help.vendor.example/hc/en-us";
        private const string k_StudioLandingPageURL = "https://www.vendor.example/v3/main.page";

        private readonly IHomeScreenView _homeScreenView;
        private readonly IModelLoaderService _modelLoaderService;
        private readonly ITutorialManager _tutorialManager;
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly IPriviNexLoginService _loginService;
        private readonly ILoadedFileService _loadedFileService;
        private readonly IStudioAnalyticsService _analyticsService;
        private readonly IHomeScreenPreferences _homeScreenPreferences;
        private readonly SignalBus _signalBus;
        /// <summary>
        /// Used here only for the signed-in user's avatar, and never cleared by this controller,
        /// unlike the local cache.
        /// </summary>
        private readonly IWebCache<Texture2D> _globalTextureCache;
        /// <summary>
        /// A per-screen cache created from the factory, handed to every tab controller and cleared
        /// when the view closes.
        /// </summary>
        private readonly IWebCache<Texture2D> _localTextureCache;
        private readonly IHomeScreenHomeTabController _homeTabController;
        private readonly IHomeScreenGalleryTabController _galleryTabController;
        private readonly IHomeScreenMyStudioAndMyLikesTabController _myStudioAndMyLikesTabController;
        private readonly IHomeScreenModelDetailsTabController _modelDetailsTabController;
        private readonly IHomeScreenLEGOSetDetailsTabController _legoSetDetailsTabController;
        private readonly IHomeScreenLEGOSetsTabController _legoSetsTabController;
        private readonly IAppVersionService _appVersionService;

        /// <summary>
        /// Replaced on each login refresh, so an avatar download that is still running from an
        /// earlier user is marked as cancelled and cannot overwrite newer account info.
        /// </summary>
        private CancellationTokenSource _updateLoggedInUserCancellationToken;
        /// <summary>
        /// The last of Home, Gallery, MyStudioAndMyLikes or LEGOSets that was shown, and the target
        /// of GoToLastMainTab; until the first such tab change it holds the enum's default value.
        /// </summary>
        private HomeScreenTab _lastMainTab;
        /// <summary>
        /// Set only by the back button and cleared on every tab change, so forward can reopen it
        /// only right after going back.
        /// </summary>
        private UserModel _lastModelDetailsModel;
        private LEGOSetInfo _lastLEGOSetDetailsSet;

        public const int PageSize = 10;
        public const int PagesPerLoad = 3;

        public HomeScreenController(
            IHomeScreenView homeScreenView,
            IModelLoaderService modelLoaderService,
            ITutorialManager tutorialManager,
            IPriviNexLoginDialogService loginDialogService,
            IPriviNexLoginService loginService,
            ILoadedFileService loadedFileService,
            IStudioAnalyticsService analyticsService,
            IAppVersionService appVersionService,
            IHomeScreenPreferences homeScreenPreferences,
            SignalBus signalBus,
            IWebCache<Texture2D> globalTextureCache,
            IWebCache<Texture2D>.Factory textureCacheFactory,
            IHomeScreenHomeTabController.Factory homeTabControllerFactory,
            IHomeScreenGalleryTabController.Factory galleryTabControllerFactory,
            IHomeScreenMyStudioAndMyLikesTabController.Factory myStudioTabControllerFactory,
            IHomeScreenModelDetailsTabController.Factory modelDetailsTabControllerFactory,
            IHomeScreenLEGOSetDetailsTabController.Factory legoSetDetailsTabControllerFactory,
            IHomeScreenLEGOSetsTabController.Factory legoSetsTabControllerFactory)
        {
            _homeScreenView = homeScreenView;
            _modelLoaderService = modelLoaderService;
            _tutorialManager = tutorialManager;
            _loginDialogService = loginDialogService;
            _loginService = loginService;
            _loadedFileService = loadedFileService;
            _analyticsService = analyticsService;
            _appVersionService = appVersionService;
            _homeScreenPreferences = homeScreenPreferences;
            _signalBus = signalBus;
            _globalTextureCache = globalTextureCache;
            // Each home screen gets its own cache instance, so clearing it on close does not touch
            // other screens.
            _localTextureCache = textureCacheFactory.Create();

            _homeScreenView.NewButtonPressed += HomeScreenView_NewButtonPressed;
            _homeScreenView.OpenButtonPressed += HomeScreenView_OpenButtonPressed;
            _homeScreenView.HelpButtonPressed += HomeScreenView_HelpButtonPressed;
            _homeScreenView.ForumButtonPressed += HomeScreenView_ForumButtonPressed;
            _homeScreenView.TutorialButtonPressed += HomeScreenView_TutorialButtonPressed;
            _homeScreenView.FeedbackButtonPressed += HomeScreenView_FeedbackButtonPressed;
            _homeScreenView.SignInButtonPressed += HomeScreenView_SignInButtonPressed;
            _homeScreenView.SignOutButtonPressed += HomeScreenView_SignOutButtonPressed;
            _homeScreenView.BackButtonPressed += HomeScreenView_BackButtonPressed;
            _homeScreenView.ForwardButtonPressed += HomeScreenView_ForwardButtonPressed;
            _homeScreenView.CloseButtonPressed += HomeScreenViewCloseButtonPressed;
            _homeScreenView.Closed += HomeScreenView_Closed;
            _homeScreenView.StudioLogoImagePressed += HomeScreenView_StudioLogoImagePressed;

            // These are static events, so they are removed again in HomeScreenView_Closed;
            // otherwise the helper would keep a reference to this controller and keep calling it.
            FileBrowserHelper.FileBrowserOpened += HandleFileBrowserOpened;
            FileBrowserHelper.FileBrowserClosed += HandleFileBrowserClosed;
            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Subscribe<TryingToQuitSignal>(OnTryingToQuit);
            _homeScreenView.IsEarlyAccess = _appVersionService.IsEarlyAccess;
            _homeScreenView.IsFirstLaunch = _homeScreenPreferences.IsFirstLaunch.Value;
            // Runs before the tab controllers exist; it reads only the view's current tab and the
            // loaded file.
            UpdateHomeTabBackButton();
            // Fire-and-forget: the username appears at once, and the avatar follows once its
            // download finishes.
            UpdateLoggedInUserAsync().Forget();

            // Each tab controller receives this object so it can switch tabs, open details or open
            // files through the methods below.
            _homeTabController =
                homeTabControllerFactory.Create(this, _homeScreenView.HomeTab, _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_homeTabController, HomeScreenTab.Home);

            _galleryTabController =
                galleryTabControllerFactory.Create(this, _homeScreenView.GalleryTab, _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_galleryTabController, HomeScreenTab.Gallery);

            _myStudioAndMyLikesTabController =
                myStudioTabControllerFactory.Create(this, _homeScreenView.MyStudioAndMyLikesTab,
                    _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_myStudioAndMyLikesTabController,
                HomeScreenTab.MyStudioAndMyLikes);

            _modelDetailsTabController = modelDetailsTabControllerFactory.Create(
                this,
                _homeScreenView.ModelDetailsTab,
                _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_modelDetailsTabController, HomeScreenTab.ModelDetails);

            _legoSetDetailsTabController = legoSetDetailsTabControllerFactory.Create(
                this,
                _homeScreenView.LEGOSetDetailsTab,
                _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_legoSetDetailsTabController, HomeScreenTab.LEGOSetDetails);

            _legoSetsTabController = legoSetsTabControllerFactory.Create(
                this,
                _homeScreenView.LEGOSetsTab,
                _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_legoSetsTabController, HomeScreenTab.LEGOSets);

            // The toggle starts from the stored preference, and the handler subscribed next writes
            // each change back.
            _homeScreenView.DisplayOnStart.Value = _homeScreenPreferences.ShowOnStart.Value;
            _homeScreenView.DisplayOnStart.ValueChanged += HandleHomeScreenViewDisplayOnStartValueChanged;

            // Every tab switch, including those made by the GoTo methods, updates the remembered
            // navigation and the back button mode.
            _homeScreenView.TabView.CurrentTabChanged += HandleTabViewCurrentTabChanged;

            _signalBus.Fire<HomeScreenOpenSignal>();
        }

        private void HandleHomeScreenViewDisplayOnStartValueChanged(bool oldValue, bool newValue)
        {
            _homeScreenPreferences.ShowOnStart.Value = newValue;
        }

        /// <summary>
        /// Detail tabs go back to the last main tab. Elsewhere the button closes the screen only
        /// when a file is already loaded, and otherwise its mode is None.
        /// </summary>
        private void UpdateHomeTabBackButton()
        {
            var currentTab = _homeScreenView.TabView.CurrentTab;
            if (currentTab is HomeScreenTab.ModelDetails or HomeScreenTab.LEGOSetDetails)
            {
                _homeScreenView.BackButtonMode = HomeScreenBackButtonMode.LastTab;
            }
            else if (_loadedFileService.LoadedFile != null)
            {
                _homeScreenView.BackButtonMode = HomeScreenBackButtonMode.CloseScreen;
            }
            else
            {
                _homeScreenView.BackButtonMode = HomeScreenBackButtonMode.None;
            }
        }

        /// <summary>
        /// Cancels and disposes the previous refresh's source before making a new one. With no
        /// logged-in user the view's user is cleared and the task completes at once; otherwise the
        /// username is shown immediately and the avatar task is returned.
        /// </summary>
        private UniTask UpdateLoggedInUserAsync()
        {
            _updateLoggedInUserCancellationToken?.Cancel();
            _updateLoggedInUserCancellationToken?.Dispose();
            var cts = _updateLoggedInUserCancellationToken = new CancellationTokenSource();

            var loggedInUser = _loginService.LoggedInUser;

            if (loggedInUser == null)
            {
                _homeScreenView.SignedInUser = null;
                return UniTask.CompletedTask;
            }

            var accountInfo = new IHomeScreenView.AccountInfo
            {
                Username = loggedInUser.UserId,
            };
            _homeScreenView.SignedInUser = accountInfo;
            return UpdateAvatarAsync(loggedInUser, accountInfo, cts);
        }

        /// <summary>
        /// Returns early with no profile URL. Otherwise it fetches the avatar through the global
        /// cache, prefixing "https:" to the stored profile URL, which is therefore treated as
        /// having no scheme.
        /// </summary>
        private async UniTask UpdateAvatarAsync(UserAccount loggedInUser,
            IHomeScreenView.AccountInfo accountInfo, CancellationTokenSource cts)
        {
            var url = loggedInUser.ProfileUrl;
            if (url == null)
            {
                return;
            }

            var texture = await _globalTextureCache.GetOrDownload("https:" + url);
            // A newer refresh cancelled this source during the await, so throwing here stops the
            // stale avatar from replacing the newer user's info.
            if (cts.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            if (texture == null)
            {
                return;
            }

            // The same AccountInfo object shown earlier is updated and assigned again, so the
            // view's setter sees the avatar.
            accountInfo.Avatar = texture;
            _homeScreenView.SignedInUser = accountInfo;
        }

        private void Close()
        {
            _homeScreenView.Close();
        }

        /// <summary>
        /// Only main tabs are recorded, so going back from a detail tab lands on the list it came
        /// from. For example, Gallery then ModelDetails then back leaves _lastMainTab as Gallery,
        /// and GoToLastMainTab returns there. Remembered detail items are cleared on every switch.
        /// </summary>
        private void HandleTabViewCurrentTabChanged(HomeScreenTab? obj)
        {
            if (obj is HomeScreenTab.Home or HomeScreenTab.Gallery or HomeScreenTab.MyStudioAndMyLikes
                or HomeScreenTab.LEGOSets)
            {
                _lastMainTab = obj.Value;
            }

            _lastModelDetailsModel = null;
            _lastLEGOSetDetailsSet = null;

            UpdateHomeTabBackButton();
        }

        private void OnLoginStateChanged(LoginStateChangedSignal evt)
        {
            UpdateLoggedInUserAsync().Forget();
        }

        private void OnTryingToQuit()
        {
            Close();
        }

        #region View events

        /// <summary>
        /// Announces the close, then undoes the constructor's signal and static file browser
        /// subscriptions and empties the local texture cache.
        /// </summary>
        private void HomeScreenView_Closed()
        {
            _signalBus.Fire<HomeScreenClosedSignal>();
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Unsubscribe<TryingToQuitSignal>(OnTryingToQuit);
            _localTextureCache.ClearCache();

            FileBrowserHelper.FileBrowserOpened -= HandleFileBrowserOpened;
            FileBrowserHelper.FileBrowserClosed -= HandleFileBrowserClosed;
        }

        private void HomeScreenView_StudioLogoImagePressed()
        {
            Application.OpenURL(k_StudioLandingPageURL);
        }

        private void HomeScreenView_SignInButtonPressed()
        {
            _loginDialogService.ShowLogin();
        }

        private void HomeScreenView_SignOutButtonPressed()
        {
            _loginService.Logout().Forget();
        }

        private void HomeScreenView_NewButtonPressed()
        {
            CreateNewFile().Forget();
        }

        private void HomeScreenView_OpenButtonPressed()
        {
            // Close is handed to the helper as the callback to run when a model is opened.
            FileBrowserHelper.Current.OpenModel(Close);
        }

        private void HomeScreenView_HelpButtonPressed()
        {
            Application.OpenURL(k_HelpURL);
        }

        private void HomeScreenView_ForumButtonPressed()
        {
            Application.OpenURL(k_ForumURL);
        }

        private void HomeScreenView_FeedbackButtonPressed()
        {
            // Outside early access builds the button does nothing, in line with the view's
            // IsEarlyAccess flag set in the constructor.
            if (_appVersionService.IsEarlyAccess)
            {
                Application.OpenURL(k_EarlyAccessFeedbackURL);
            }
        }

        private void HomeScreenView_TutorialButtonPressed()
        {
            GoToTutorial();
        }

        private void HomeScreenView_BackButtonPressed()
        {
            // CloseScreen closes the screen, None does nothing, and an unknown mode throws.
            switch (_homeScreenView.BackButtonMode)
            {
                case HomeScreenBackButtonMode.CloseScreen: Close(); break;
                case HomeScreenBackButtonMode.LastTab:
                    // The current detail item is read before switching tabs, because the switch
                    // runs HandleTabViewCurrentTabChanged, which clears both remembered fields.
                    LEGOSetInfo lastLEGOSetInfo = null;
                    UserModel lastModelInfo = null;

                    if (_homeScreenView.TabView.CurrentTab == HomeScreenTab.ModelDetails)
                    {
                        lastModelInfo = _modelDetailsTabController.ModelInfo;
                    }
                    else if (_homeScreenView.TabView.CurrentTab == HomeScreenTab.LEGOSetDetails)
                    {
                        lastLEGOSetInfo = _legoSetDetailsTabController.SetInfo;
                    }

                    // The captured item is stored only after the switch, so it survives the
                    // clearing and Forward can reopen it.
                    GoToLastMainTab();
                    if (lastModelInfo != null)
                    {
                        _lastModelDetailsModel = lastModelInfo;
                    }
                    else if (lastLEGOSetInfo != null)
                    {
                        _lastLEGOSetDetailsSet = lastLEGOSetInfo;
                    }

                    break;

                case HomeScreenBackButtonMode.None: break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        private void HomeScreenView_ForwardButtonPressed()
        {
            // Back stores only one of the two fields, so at most one is set and the model check
            // comes first.
            if (_lastModelDetailsModel != null)
            {
                // GoToModelDetails switches the tab, which clears both fields, and then reloads
                // the stored model.
                GoToModelDetails(_lastModelDetailsModel);
            }
            else if (_lastLEGOSetDetailsSet != null)
            {
                GoToLEGOSetDetails(_lastLEGOSetDetailsSet);
            }
        }

        private void HomeScreenViewCloseButtonPressed()
        {
            // With no file loaded, closing goes through CreateNewFile, which creates an empty
            // model and then closes.
            if (_loadedFileService.LoadedFile != null)
            {
                Close();
            }
            else
            {
                CreateNewFile().Forget();
            }
        }

        #endregion

        #region File Browser Events

        private void HandleFileBrowserOpened()
        {
            // Blocks home screen input while the file browser is open; the overlay is removed when
            // the browser closes.
            _homeScreenView.ShowBlockingOverlay = true;
        }

        private void HandleFileBrowserClosed()
        {
            _homeScreenView.ShowBlockingOverlay = false;
        }

        #endregion

        #region IHomeScreenController Methods

        /// <summary>
        /// Close runs only after the empty model is created; if the loader throws, the screen stays
        /// open.
        /// </summary>
        public async UniTask CreateNewFile()
        {
            await _modelLoaderService.newEmptyModel();
            Close();
        }

        public void GoToStaffPicks()
        {
            // The filters are set before the switch, so the gallery shows staff picks as soon as
            // it becomes current.
            _galleryTabController.SetFiltersForStaffPicks();
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.Gallery;
        }

        public void GoToGallery()
        {
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.Gallery;
        }

        public void GoToLikedDesignsTab()
        {
            // Selects the main tab first, then the inner My Likes tab of that view.
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.MyStudioAndMyLikes;
            _homeScreenView.MyStudioAndMyLikesTab.TabView.CurrentTab = HomeScreenMyStudioAndMyLikesTab.MyLikes;
        }

        public void GoToLEGOSetsTab()
        {
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.LEGOSets;
        }

        public void GoToTutorial()
        {
            _tutorialManager.StartTutorial();
            // Starts the tutorial and records that it was entered from the home screen before the
            // screen closes.
            _analyticsService.ReportFeatureUsage("Tutorial", "enter from home screen");
            Close();
        }

        #endregion

        #region IFileOpener methods

        public void OpenFile(string path, bool setToModified = false, string defaultFilePath = null,
            bool addToRecentlyOpenedModels = true)
        {
            // Close follows directly, and nothing here waits for or checks the outcome of the
            // load.
            _modelLoaderService.openModelByPath(path, setToModified, defaultFilePath, addToRecentlyOpenedModels);
            Close();
        }

        public void GoToModelDetails(UserModel model)
        {
            // The tab is switched before the load starts, so the tab-changed handler has already
            // cleared the remembered items.
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.ModelDetails;
            _modelDetailsTabController.LoadModelDetailsAsync(model).Forget();
        }

        public void GoToLEGOSetDetails(LEGOSetInfo set)
        {
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.LEGOSetDetails;
            _legoSetDetailsTabController.LoadLEGOSetDetailsAsync(set).Forget();
        }

        public void GoToLastMainTab()
        {
            _homeScreenView.TabView.CurrentTab = _lastMainTab;
        }

        #endregion
    }
}
