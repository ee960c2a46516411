/*
 * Runs the my-likes tab. While active, it mirrors the saved sort and filter preferences into the
 * parent view's selectors, writes selector changes back to the preferences, and reloads the list
 * when the filters or the login state change. Paging, item controllers and the loading state are
 * delegated to a PagedGalleryModelHandler, which calls RequestModels to fetch the user's liked
 * models for the pages it needs. Activate and Deactivate attach and detach the same set of
 * handlers, while the load-more event stays hooked from construction.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.DataModels;
using Script.Preference;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.NorveVik;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenMyLikesTabController : IHomeScreenMyLikesTabController, ITabListener
    {
        private readonly SignalBus _signalBus;
        private readonly IHomeScreenGalleryPreferences _galleryPreferences;
        private readonly IGalleryAPI _galleryAPI;
        private readonly IPriviNexLoginService _loginService;
        private readonly IHomeScreenController _homeScreenController;
        private readonly IHomeScreenMyLikesTabViewComponent _viewComponent;
        private readonly IHomeScreenMyStudioAndMyLikesTabViewComponent _parentViewComponent;
        private readonly PagedGalleryModelHandler _modelHandler;

        public HomeScreenMyLikesTabController(
            IHomeScreenController homeScreenController,
            IHomeScreenMyStudioAndMyLikesTabViewComponent parentViewComponent,
            IHomeScreenMyLikesTabViewComponent viewComponent, 
            IWebCache<Texture2D> textureCache, 
            IPriviNexLoginService loginService,
            IPriviNexLoginDialogService loginDialogService,
            IGalleryItemController.Factory galleryItemControllerFactory, 
            SignalBus signalBus,
            IGalleryAPI galleryAPI,
            IHomeScreenGalleryPreferences galleryPreferences
        )
        {
            _signalBus = signalBus;
            _galleryPreferences = galleryPreferences;
            _galleryAPI = galleryAPI;
            _loginService = loginService;
            _homeScreenController = homeScreenController;
            _viewComponent = viewComponent;
            _parentViewComponent = parentViewComponent;

            // The handler gets setters for the parent's loading flag and the total count, the
            // navigation to model details, and RequestModels as its page source.
            _modelHandler = new PagedGalleryModelHandler(
                loginService,
                loginDialogService,
                galleryItemControllerFactory,
                galleryAPI,
                _viewComponent.GalleryItems,
                textureCache,
                val => _parentViewComponent.IsLoadingModels = val,
                homeScreenController.GoToModelDetails,
                val => _viewComponent.TotalModelCount.Value = val,
                RequestModels
            );

            _viewComponent.LoadMoreModelsRequested += HandleViewComponentLoadMoreModelsRequested;
        }

        /// <summary>
        /// Requests every page at once and waits for all of them. Results are keyed by page number,
        /// so completion order does not matter, and a null response leaves its page out of the
        /// dictionary. The total count comes from whichever response finished last. Pages must be
        /// distinct, because Add throws on a repeated key.
        /// </summary>
        private async UniTask<ModelResult<UserModel>> RequestModels(List<int> pages, int pageSize)
        {
            var modelPages = new Dictionary<int, UserModel[]>();
            var requestTasks = new List<UniTask>();
            var totalCount = 0;
            foreach (var page in pages)
            {
                // The category is fixed to all; only the sort and filter preferences vary between
                // requests.
                requestTasks.Add(_galleryAPI.GetUsersLikedModelListAsync(
                    page,
                    pageSize,
                    _galleryPreferences.SortType.Value,
                    _galleryPreferences.SortOrder.Value,
                    _galleryPreferences.PublishDateFilter.Value,
                    _galleryPreferences.VisibilityFilter.Value,
                    CategoryFilter.All
                ).ContinueWith(modelList =>
                {
                    if (modelList == null)
                    {
                        return;
                    }
                    // The lock guards the shared dictionary and count in case continuations run
                    // concurrently.
                    lock (modelPages)
                    {
                        totalCount = modelList.TotalCount;
                        modelPages.Add(page, modelList.Models);
                    }
                }));
            }

            await UniTask.WhenAll(requestTasks);
            return new ModelResult<UserModel>()
            {
                TotalCount = totalCount,
                ModelPages = modelPages,
            };
        }

        public void Activate()
        {
            // Selectors are set from the preferences before their ValueChanged handlers are
            // attached, so this initial sync does not write back to the preferences.
            _parentViewComponent.SelectedSortType.Value = _galleryPreferences.SortType.Value;
            _parentViewComponent.SelectedSortOrder.Value = _galleryPreferences.SortOrder.Value;
            _parentViewComponent.SelectedVisibilityFilter.Value = _galleryPreferences.VisibilityFilter.Value;
            _parentViewComponent.SelectedPublishedFilter.Value = _galleryPreferences.PublishDateFilter.Value;
            
            _galleryPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;
            _parentViewComponent.ResetFiltersRequested += HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested += HandleParentViewComponentNoResultsActionButtonPressed;
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);

            _parentViewComponent.SelectedSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedVisibilityFilter.ValueChanged += HandleSelectedVisibilityFilterValueChanged;
            _parentViewComponent.SelectedPublishedFilter.ValueChanged += HandleSelectedPublishedFilterValueChanged;

            // Passing true lets the handler restore the saved position; reloads after filter or
            // login changes pass false.
            Refresh(true);
        }

        public void Deactivate()
        {
            _galleryPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;
            _parentViewComponent.ResetFiltersRequested -= HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested -= HandleParentViewComponentNoResultsActionButtonPressed;
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
            _parentViewComponent.SelectedSortType.ValueChanged -= HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged -= HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedVisibilityFilter.ValueChanged -= HandleSelectedVisibilityFilterValueChanged;
            _parentViewComponent.SelectedPublishedFilter.ValueChanged -= HandleSelectedPublishedFilterValueChanged;
            // The paged handler is deactivated after every event link of this tab has been
            // removed.
            _modelHandler.Deactivate();
        }

        private void Refresh(bool loadSavedPosition)
        {
            // The list is cleared before the login check, so a logged-out user sees an empty tab
            // and no request is made.
            _modelHandler.Clear();
            if (!_loginService.IsLoggedIn)
            {
                return;
            }
            _modelHandler.Refresh(loadSavedPosition);
        }

        private void HandleViewComponentLoadMoreModelsRequested()
        {
            _modelHandler.FetchMoreModels();
        }

        /// <summary>
        /// Selector changes only update the preferences; any reload comes through the
        /// FiltersChanged handler.
        /// </summary>
        private void HandleSelectedPublishedFilterValueChanged(PublishedFilter _, PublishedFilter newValue)
        {
            _galleryPreferences.PublishDateFilter.Value = newValue;
        }
        
        private void HandleSelectedSortOrderValueChanged(SortOrder _, SortOrder newValue)
        {
            _galleryPreferences.SortOrder.Value = newValue;
        }

        private void HandleSelectedSortTypeValueChanged(SortType _, SortType newValue)
        {
            _galleryPreferences.SortType.Value = newValue;
        }
        
        private void HandleSelectedVisibilityFilterValueChanged(VisibilityFilter _, VisibilityFilter newValue)
        {
            _galleryPreferences.VisibilityFilter.Value = newValue;
        }
        
        private void HandleParentViewComponentResetFiltersRequested()
        {
            // Restores the default preferences, then copies them into the selectors. Each selector
            // whose value changes runs its ValueChanged handler, which writes the same default
            // back into the preferences.
            _galleryPreferences.Data = _galleryPreferences.DefaultData;
            _parentViewComponent.SelectedSortType.Value = _galleryPreferences.SortType.Value;
            _parentViewComponent.SelectedSortOrder.Value = _galleryPreferences.SortOrder.Value;
            _parentViewComponent.SelectedVisibilityFilter.Value = _galleryPreferences.VisibilityFilter.Value;
            _parentViewComponent.SelectedPublishedFilter.Value = _galleryPreferences.PublishDateFilter.Value;
        }

        private void HandleParentViewComponentNoResultsActionButtonPressed()
        {
            // The no-results action sends the user to the gallery to find models to like.
            _homeScreenController.GoToGallery();
        }

        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            // Reloading after a login change skips the saved position, and a logout leaves the tab
            // empty through Refresh.
            Refresh(false);
        }
        
        private void HandleGalleryPreferencesFiltersChanged()
        {
            Refresh(false);
        }
    }
}
