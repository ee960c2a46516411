/*
 * Hosts a two-tab panel that switches between the user's own models and liked models, creating
 * both child tab controllers and registering them with the shared tab view. Activate and
 * Deactivate bracket its visible lifetime: Deactivate remembers the selected tab and clears it,
 * and Activate restores it and resynchronizes the logged-in flag. While the panel is active, a
 * login state signal keeps that flag current, and the view's login button opens the login dialog.
 */
using System;
using Studio.NorveVik;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using UnityEngine;
using Script.Preference;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenMyStudioAndMyLikesTabController : IHomeScreenMyStudioAndMyLikesTabController
    {
        private readonly IPriviNexLoginService           _loginService;
        private readonly IPriviNexLoginDialogService     _loginDialogService;
        private readonly IHomeScreenMyStudioTabController _myStudioTabController;
        private readonly IHomeScreenMyLikesTabController  _myLikesTabController;
        private readonly SignalBus                        _signalBus;
        private readonly IHomeScreenController            _homeScreenController;
        private readonly IHomeScreenMyStudioAndMyLikesTabViewComponent _viewComponent;
        /// <summary>
        /// Null until the first Deactivate; holds the tab that was showing when the panel was last
        /// hidden.
        /// </summary>
        private          HomeScreenMyStudioAndMyLikesTab?              _savedTab;

        public HomeScreenMyStudioAndMyLikesTabController(
            IPriviNexLoginService loginService,
            IPriviNexLoginDialogService loginDialogService,
            IHomeScreenMyStudioTabController.Factory myStudioTabControllerFactory,
            IHomeScreenMyLikesTabController.Factory myLikesTabControllerFactory,
            SignalBus signalBus,
            IHomeScreenController homeScreenController,
            IHomeScreenMyStudioAndMyLikesTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache)
        {
            _loginService = loginService;
            _loginDialogService = loginDialogService;
            _homeScreenController = homeScreenController;
            _viewComponent = viewComponent;
            _signalBus = signalBus;
            // Both children receive the same parent view component plus their own sub-tab view, so
            // they can read and write the shared selectors and loading state.
            _myStudioTabController = myStudioTabControllerFactory.Create(homeScreenController, viewComponent, viewComponent.MyStudioTab, textureCache);
            _myLikesTabController = myLikesTabControllerFactory.Create(homeScreenController, viewComponent, viewComponent.MyLikesTab, textureCache);

            // Starting with no current tab means neither child is selected until Activate picks
            // one.
            _viewComponent.TabView.CurrentTab = null;
            _viewComponent.TabView.SetListenerForTab(_myStudioTabController, HomeScreenMyStudioAndMyLikesTab.MyStudio);
            _viewComponent.TabView.SetListenerForTab(_myLikesTabController, HomeScreenMyStudioAndMyLikesTab.MyLikes);
            viewComponent.LoginButtonPressed += HandleViewComponentLoginButtonPressed;
        }

        public void Activate()
        {
            _viewComponent.IsLoggedIn = _loginService.IsLoggedIn;
            // Only fills an empty tab; with nothing saved, GetValueOrDefault yields the enum's
            // zero value.
            _viewComponent.TabView.CurrentTab ??= _savedTab.GetValueOrDefault();

            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
        }

        public void Deactivate()
        {
            // Saving must come before clearing CurrentTab, otherwise the saved value would always
            // be null.
            _savedTab = _viewComponent.TabView.CurrentTab;
            _viewComponent.IsLoadingModels = false;
            _viewComponent.TabView.CurrentTab = null;

            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
        }

        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            // Reads the service rather than the signal, so the flag matches whatever the service
            // reports at this moment.
            _viewComponent.IsLoggedIn = _loginService.IsLoggedIn;
        }

        private void HandleViewComponentLoginButtonPressed()
        {
            _loginDialogService.ShowLogin();
        }
    }
}
