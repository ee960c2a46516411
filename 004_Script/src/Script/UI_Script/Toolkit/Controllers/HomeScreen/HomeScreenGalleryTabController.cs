/*
 * Drives the home screen's gallery tab. It mirrors the stored gallery preferences into the tab's
 * filter controls, loads the category list once, and has a PagedGalleryModelHandler page models
 * for the selected category and filters. Filter edits in the view are written to the preferences.
 * The preferences' FiltersChanged event, like search text edits, leads to Refresh, which picks the
 * category, decides whether a saved scroll position still applies and restarts paging. Activate
 * and Deactivate bracket the subscriptions, _hasLoaded keeps edits from refreshing outside a
 * loaded session, and login changes only re-check liked flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.NorveVik;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services;
using Script.Services.GalleryCategoryService;
using Script.StudioZenject.Signals;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenGalleryTabController : IHomeScreenGalleryTabController
    {
        /// <summary>
        /// Null until LoadCategoriesAsync finishes; Activate uses this to choose between loading
        /// categories and refreshing. Keys are category names.
        /// </summary>
        private Dictionary<string, IGalleryCategory> _categoriesByName;

        private readonly IGalleryCategoryService _galleryCategoryService;

        private readonly SignalBus _signalBus;

        private readonly IHomeScreenGalleryTabViewComponent _viewComponent;

        private readonly IHomeScreenGalleryPreferences _galleryPreferences;

        /// <summary>
        /// Owns the item list, paging and like status, and calls back into RequestModels to fetch
        /// pages.
        /// </summary>
        private readonly PagedGalleryModelHandler _modelHandler;

        /// <summary>
        /// Hash of the sort, filters, category and search text at the last Refresh. A saved
        /// position is restored only while the hash still matches. It starts at 0.
        /// </summary>
        private int _savedSearchParamHash;

        private IGalleryCategory CurrentCategory
        {
            get => _currentCategory;
            set
            {
                if (_currentCategory == value)
                    return;

                _currentCategory = value;
            }
        }

        private IGalleryCategory _currentCategory;
        /// <summary>
        /// True from the first Refresh until Deactivate; the change handlers ignore edits while it
        /// is false.
        /// </summary>
        private bool _hasLoaded;
        /// <summary>
        /// Names of the activity categories; the visibility filter is hidden for these.
        /// </summary>
        private List<string> _activityNames;

        public HomeScreenGalleryTabController(
            IPriviNexLoginService loginService,
            IPriviNexLoginDialogService loginDialogService,
            IGalleryItemController.Factory galleryItemControllerFactory,
            IGalleryCategoryService galleryCategoryService,
            SignalBus signalBus,
            IGalleryAPI galleryAPI,
            IHomeScreenGalleryPreferences galleryPreferences,
            IHomeScreenController homeScreenController,
            IHomeScreenGalleryTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache)
        {
            _signalBus = signalBus;
            _galleryPreferences = galleryPreferences;
            _viewComponent = viewComponent;
            _galleryCategoryService = galleryCategoryService;

            // The lambdas forward the loading state and total count into the view. Item presses
            // open model details, and RequestModels serves the handler's page requests.
            _modelHandler = new PagedGalleryModelHandler(
                loginService,
                loginDialogService,
                galleryItemControllerFactory,
                galleryAPI,
                viewComponent.GalleryItems,
                textureCache,
                val => viewComponent.IsLoadingModels = val,
                homeScreenController.GoToModelDetails,
                val => viewComponent.TotalModelCount = val,
                RequestModels);

            // Each selector change is only stored in the preferences; refreshes come from
            // FiltersChanged, not from these handlers.
            viewComponent.SelectedCategoryNameFilter.ValueChanged += HandleSelectedCategoryNameFilterOnValueChanged;
            viewComponent.SelectedVisibilityFilter.ValueChanged += HandleSelectedVisibilityFilterOnValueChanged;
            viewComponent.SelectedSortType.ValueChanged += HandleSelectedSortTypeOnValueChanged;
            viewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderOnValueChanged;
            viewComponent.SelectedPublishedFilter.ValueChanged += HandleSelectedPublishedFilterOnValueChanged;
            viewComponent.SearchText.ValueChanged += HandleSelectedSearchTextChanged;

            viewComponent.ResetFiltersRequested += HandleViewComponentResetFiltersRequested;

            viewComponent.LoadMoreModelsRequested += HandleViewComponentLoadMoreModelsRequested;
        }

        private async UniTask<ModelResult<UserModel>> RequestModels(List<int> pages, int pageSize)
        {
            // With no category yet, for example while categories are still loading, this returns
            // default and sends no request.
            if (CurrentCategory == null)
                return default;

            ModelResult<UserModel> result = new ModelResult<UserModel>()
            {
                ModelPages = new()
            };

            // Filters come from the preferences, while the search text is read straight from the
            // view.
            GalleryModelQueryParameters param = new GalleryModelQueryParameters()
            {
                PublishDateFilter = _galleryPreferences.PublishDateFilter.Value,
                VisibilityFilter = _galleryPreferences.VisibilityFilter.Value,
                SortType = _galleryPreferences.SortType.Value,
                SortOrder = _galleryPreferences.SortOrder.Value,
                TextFilter = _viewComponent.SearchText.Value
            };

            var setTotalCount = false;
            // Pages are fetched one after another, and TotalCount comes from the first page
            // answered. Example: pages [2, 3] with pageSize 20 make two calls, and a page whose
            // Results is null is stored as an empty array.
            foreach (var page in pages)
            {
                var categoryResult = await CurrentCategory.GetModelsAsync(page, pageSize, param);

                if (!setTotalCount)
                {
                    result.TotalCount = categoryResult.TotalResults;
                    setTotalCount = true;
                }

                result.ModelPages.Add(page, categoryResult.Results?.ToArray() ?? Array.Empty<UserModel>());
            }

            return result;
        }

        private void HandleSelectedPublishedFilterOnValueChanged(PublishedFilter arg1, PublishedFilter newValue)
        {
            _galleryPreferences.PublishDateFilter.Value = newValue;
        }

        private void HandleSelectedSortOrderOnValueChanged(SortOrder arg1, SortOrder newValue)
        {
            _galleryPreferences.SortOrder.Value = newValue;
        }

        private void HandleSelectedSortTypeOnValueChanged(SortType arg1, SortType newValue)
        {
            _galleryPreferences.SortType.Value = newValue;
        }

        private void HandleSelectedVisibilityFilterOnValueChanged(VisibilityFilter arg1, VisibilityFilter newValue)
        {
            _galleryPreferences.VisibilityFilter.Value = newValue;
        }

        private void HandleSelectedCategoryNameFilterOnValueChanged(string arg1, string newValue)
        {
            _galleryPreferences.CategoryFilter.Value = newValue;
        }

        private void HandleSelectedSearchTextChanged(string oldValue, string newValue)
        {
            // Search edits refresh directly, because the search text is not one of the
            // preferences.
            if (!_hasLoaded)
                return;

            Refresh(false);
        }

        private void HandleGalleryPreferencesFiltersChanged()
        {
            if (!_hasLoaded)
                return;

            Refresh(false);
        }

        public void Activate()
        {
            // Fills the view from the preferences, and the view's handlers write the same values
            // back. FiltersChanged is subscribed only afterwards, so those writes cannot start a
            // Refresh.
            _viewComponent.SelectedCategoryNameFilter.Value = _galleryPreferences.CategoryFilter.Value;
            _viewComponent.SelectedVisibilityFilter.Value = _galleryPreferences.VisibilityFilter.Value;
            _viewComponent.SelectedSortType.Value = _galleryPreferences.SortType.Value;
            _viewComponent.SelectedSortOrder.Value = _galleryPreferences.SortOrder.Value;
            _viewComponent.SelectedPublishedFilter.Value = _galleryPreferences.PublishDateFilter.Value;

            _galleryPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;
            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);

            // The first activation loads categories, which ends in Refresh(true); later
            // activations refresh at once.
            if (_categoriesByName == null)
            {
                LoadCategoriesAsync().Forget();
            }
            else
            {
                Refresh(true);
            }
        }

        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _galleryPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;
            _modelHandler.Deactivate();
            // Any later search or filter change waits until the next Refresh.
            _hasLoaded = false;
        }

        private void Refresh(bool loadSavedPosition)
        {
            _hasLoaded = true;

            _modelHandler.Clear();

            // Hash over every query input, category included. Example: changing only the sort
            // order gives a new hash, so the list starts from the top even when a saved position
            // was requested.
            var newSearchParamHash = HashCode.Combine(
                _galleryPreferences.SortType.Value,
                _galleryPreferences.SortOrder.Value,
                _galleryPreferences.PublishDateFilter.Value,
                _galleryPreferences.VisibilityFilter.Value,
                _galleryPreferences.CategoryFilter.Value,
                _viewComponent.SearchText.Value);

            if (newSearchParamHash != _savedSearchParamHash)
            {
                loadSavedPosition = false;
            }

            // An unknown stored category falls back to Popular and logs an error.
            // SetValueWithoutNotify keeps that preference write from raising FiltersChanged and
            // re-entering Refresh, while the view selector is still updated. The indexer requires
            // Popular to be in the dictionary.
            if (_categoriesByName.TryGetValue(_galleryPreferences.CategoryFilter.Value, out var category))
            {
                CurrentCategory = category;
            }
            else
            {
                Debug.LogError("Category not found: " + _galleryPreferences.CategoryFilter.Value);
                _galleryPreferences.CategoryFilter.SetValueWithoutNotify(_galleryCategoryService.PopularCategory.Name);
                _viewComponent.SelectedCategoryNameFilter.Value = _galleryCategoryService.PopularCategory.Name;
                CurrentCategory = _categoriesByName[_galleryCategoryService.PopularCategory.Name];
            }

            ConfigureVisibilityFilter(CurrentCategory);

            _modelHandler.Refresh(loadSavedPosition);

            // Stored after the handler refresh so that the next call compares against this query.
            _savedSearchParamHash = newSearchParamHash;
        }

        private void ConfigureVisibilityFilter(IGalleryCategory category)
        {
            // Activity categories hide the visibility filter; main categories show it.
            var isStaffPicks = _activityNames.Contains(category.Name);
            _viewComponent.ShowVisibilityFilter = !isStaffPicks;
        }

        /// <summary>
        /// Sets the filters for the gallery tab state to display the staff picks.
        /// </summary>
        public void SetFiltersForStaffPicks()
        {
            // Writes only the preferences. Activate copies them into the view selectors, and while
            // the tab is active FiltersChanged can refresh it.
            _galleryPreferences.CategoryFilter.Value = CategoryFilter.StaffPicks.GetDisplayName();
            _galleryPreferences.VisibilityFilter.Value = VisibilityFilter.All;
            _galleryPreferences.SortType.Value = SortType.Likes;
            _galleryPreferences.SortOrder.Value = SortOrder.Decending;
            _galleryPreferences.PublishDateFilter.Value = PublishedFilter.All;
        }

        private void HandleViewComponentResetFiltersRequested()
        {
            // Deactivating first unhooks FiltersChanged, so the three preference writes below do
            // not each trigger a Refresh. Activate then re-syncs the view and refreshes once. Sort
            // type and order keep their current values.
            Deactivate();

            // An empty default category name falls back to Popular.
            var category = !string.IsNullOrEmpty(_galleryPreferences.CategoryFilter.DefaultValue)
                ? _galleryPreferences.CategoryFilter.DefaultValue
                : _galleryCategoryService.PopularCategory.Name;

            _galleryPreferences.CategoryFilter.Value = category;
            _galleryPreferences.VisibilityFilter.Value = _galleryPreferences.VisibilityFilter.DefaultValue;
            _galleryPreferences.PublishDateFilter.Value = _galleryPreferences.PublishDateFilter.DefaultValue;

            Activate();
        }

        private async UniTaskVoid LoadCategoriesAsync()
        {
            // Shows the loading state while the categories are fetched.
            _viewComponent.IsLoadingModels = true;

            IReadOnlyList<IGalleryCategory> activityCategories;

            try
            {
                await _galleryCategoryService.WaitUntilInitializedAsync();

                activityCategories = _galleryCategoryService.ActivityCategories;
            }
            catch (OperationCanceledException)
            {
                // If waiting for the category service is cancelled, the tab is still built, with
                // only the main categories.
                activityCategories = new List<IGalleryCategory>();
            }

            _categoriesByName = new Dictionary<string, IGalleryCategory>();

            List<string> mainCategoryNames = new List<string>();
            _activityNames = new List<string>();

            // Main categories always come first, in this fixed order of eleven. AddCategory uses
            // Dictionary.Add, so a repeated name throws.
            AddCategory(_galleryCategoryService.StaffPicksCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.PopularCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.VehiclesCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.SpaceCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.MechaCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.BuildingCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.AnimalCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.CharacterCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.SeasonalCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.LifeCategory, mainCategoryNames);
            AddCategory(_galleryCategoryService.MiscCategory, mainCategoryNames);

            foreach (var activityCategory in activityCategories)
            {
                AddCategory(activityCategory, _activityNames);
            }

            _viewComponent.MainCategories = mainCategoryNames.ToArray();
            _viewComponent.GalleryActivities = _activityNames.ToArray();

            var categoryName = _galleryPreferences.CategoryFilter.Value;

            // A missing or unknown stored category becomes Popular without notifying, as in
            // Refresh.
            if (string.IsNullOrEmpty(categoryName) || !_categoriesByName.ContainsKey(categoryName))
            {
                _galleryPreferences.CategoryFilter.SetValueWithoutNotify(_galleryCategoryService.PopularCategory.Name);
                _viewComponent.SelectedCategoryNameFilter.Value = _galleryCategoryService.PopularCategory.Name;
            }

            // Asks to restore the saved position; Refresh drops that request unless the query hash
            // matches the stored one.
            Refresh(true);
        }

        private void AddCategory(IGalleryCategory category, List<string> nameList)
        {
            var name = category.Name;
            _categoriesByName.Add(name, category);
            nameList.Add(name);
        }

        private void HandleViewComponentLoadMoreModelsRequested()
        {
            // The handler fetches further pages in response to the view's load-more request.
            _modelHandler.FetchMoreModels();
        }

        private void OnLoginStateChanged(LoginStateChangedSignal evt)
        {
            // Only liked flags depend on login state, so the loaded list is kept and its like
            // status is re-checked.
            _modelHandler.UpdateLikedStatus();
        }
    }
}
