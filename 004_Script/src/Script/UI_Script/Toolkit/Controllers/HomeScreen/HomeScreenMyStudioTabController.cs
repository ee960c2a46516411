/*
 * Drives the list of the signed-in user's own models. It asks the gallery API for the whole list
 * using the sort and publish-status choices held in gallery preferences, and hands the results to
 * a paged handler that fills the virtual list. Sort and filter selectors on the parent view are
 * kept in step with the preferences both ways: selector changes write preferences, and a
 * preferences FiltersChanged event reloads the list. Activate pushes preferences into the
 * selectors, attaches every handler and loads; Deactivate detaches the same handlers and stops the
 * paged handler. Nothing is loaded while logged out.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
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
using UserModel = Studio.NorveVik.Models.Gallery.UserModel;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenMyStudioTabController : IHomeScreenMyStudioTabController
    {
        private readonly SignalBus                          _signalBus;
        private readonly IHomeScreenGalleryPreferences      _galleryPreferences;
        private readonly IGalleryAPI                        _galleryAPI;
        private readonly IPriviNexLoginService             _loginService;
        private readonly PagedMyStudioModelHandler          _modelHandler;
        private readonly IHomeScreenController              _homeScreenController;
        private readonly IHomeScreenMyStudioAndMyLikesTabViewComponent _parentViewComponent;

        public HomeScreenMyStudioTabController(
            IHomeScreenController homeScreenController,
            IHomeScreenMyStudioAndMyLikesTabViewComponent parentViewComponent,
            IHomeScreenMyStudioTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache,
            SignalBus signalBus,
            IPriviNexLoginService loginService,
            IGalleryAPI galleryAPI,
            IMyStudioItemController.Factory myStudioItemControllerFactory,
            IHomeScreenGalleryPreferences galleryPreferences)
        {
            _homeScreenController = homeScreenController;
            _parentViewComponent = parentViewComponent;
            _signalBus = signalBus;
            _loginService = loginService;
            _galleryAPI = galleryAPI;
            _galleryPreferences = galleryPreferences;
            // The loading callback drives the parent view's IsLoadingModels, selecting an item
            // goes to the home screen's model details, and the int callback is ignored.
            _modelHandler = new PagedMyStudioModelHandler(
                myStudioItemControllerFactory,
                viewComponent.MyStudioItems,
                textureCache,
                val => parentViewComponent.IsLoadingModels = val,
                homeScreenController.GoToModelDetails,
                val => {},
                RequestModels
            );
        }

        /// <summary>
        /// Ignores pageSize and every page index but the first: one request returns the full list,
        /// filed entirely under pages[0]. For pages [0, 1, 2], a reply of 25 models becomes { 0:
        /// those 25 }, with TotalCount taken from the reply. A null reply gives null ModelPages and
        /// TotalCount 0. Whenever a reply arrives, pages must hold at least one index.
        /// </summary>
        private UniTask<ModelResult<UserModel>> RequestModels(List<int> pages, int pageSize)
        {
            return _galleryAPI.GetMyModelListAsync(_galleryPreferences.MyModelsSortType.Value, _galleryPreferences.SortOrder.Value, _galleryPreferences.MyModelsPublishStatusFilter.Value).ContinueWith(modelList => new ModelResult<UserModel>
            {
                ModelPages = modelList == null ? null : new() { { pages[0], modelList.Models } },
                TotalCount = modelList?.TotalCount ?? 0
            });
        }

        public void Activate()
        {
            // Selectors are set before the ValueChanged handlers are attached, so this initial
            // copy does not write back into preferences.
            _parentViewComponent.SelectedMyModelsSortType.Value = _galleryPreferences.MyModelsSortType.Value;
            _parentViewComponent.SelectedSortOrder.Value = _galleryPreferences.SortOrder.Value;
            _parentViewComponent.SelectedPublishStatus.Value = _galleryPreferences.MyModelsPublishStatusFilter.Value;
            _galleryPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;
            _parentViewComponent.ResetFiltersRequested += HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested += HandleParentViewComponentNoResultsActionRequested;
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
            _parentViewComponent.SelectedMyModelsSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedPublishStatus.ValueChanged += HandleSelectedPublishStatusValueChanged;
            // True only here, so a fresh activation may restore the saved position; login and
            // filter changes reload without it.
            Refresh(true);
        }

        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
            _galleryPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;
            _parentViewComponent.ResetFiltersRequested -= HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested -= HandleParentViewComponentNoResultsActionRequested;
            _parentViewComponent.SelectedMyModelsSortType.ValueChanged -= HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged -= HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedPublishStatus.ValueChanged -= HandleSelectedPublishStatusValueChanged;
            _modelHandler.Deactivate();
        }

        private void Refresh(bool loadSavedPosition)
        {
            // Clearing first means a logged-out user sees an empty list rather than stale models.
            _modelHandler.Clear();

            if (!_loginService.IsLoggedIn)
            {
                return;
            }

            _modelHandler.Refresh(loadSavedPosition);
        }

        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            Refresh(false);
        }

        private void HandleGalleryPreferencesFiltersChanged()
        {
            Refresh(false);
        }

        private void HandleParentViewComponentResetFiltersRequested()
        {
            // Restores the default preference data, then copies it into the selectors. With the
            // ValueChanged handlers attached, those writes flow back into preferences with the
            // same values. No Refresh is called here directly.
            _galleryPreferences.Data = _galleryPreferences.DefaultData;
            _parentViewComponent.SelectedMyModelsSortType.Value = _galleryPreferences.MyModelsSortType.Value;
            _parentViewComponent.SelectedSortOrder.Value = _galleryPreferences.SortOrder.Value;
            _parentViewComponent.SelectedPublishStatus.Value = _galleryPreferences.MyModelsPublishStatusFilter.Value;
        }

        private void HandleParentViewComponentNoResultsActionRequested()
        {
            // Starts creating a new file without awaiting it.
            _homeScreenController.CreateNewFile().Forget();
        }

        private void HandleSelectedSortTypeValueChanged(MyModelsSortType oldValue, MyModelsSortType newValue)
        {
            // Each selector handler copies only the new value into the matching preference;
            // oldValue is unused.
            _galleryPreferences.MyModelsSortType.Value = newValue;
        }

        private void HandleSelectedSortOrderValueChanged(SortOrder oldValue, SortOrder newValue)
        {
            _galleryPreferences.SortOrder.Value = newValue;
        }

        private void HandleSelectedPublishStatusValueChanged(PublishStatus oldValue, PublishStatus newValue)
        {
            _galleryPreferences.MyModelsPublishStatusFilter.Value = newValue;
        }
    }
}
