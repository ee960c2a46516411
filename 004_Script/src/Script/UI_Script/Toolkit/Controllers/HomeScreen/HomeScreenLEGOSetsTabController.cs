/*
 * Drives the home screen tab that lists LEGO sets by category, with sort, completeness and text
 * filters. The view's filter controls write into the search preferences, and preference changes
 * reported through FiltersChanged trigger Refresh. Refresh cancels in-flight work, clears the
 * paged list, resolves the selected category by name and asks the PagedModelHandler to reload. The
 * handler then calls RequestModels, which gets set numbers from the category and then full set
 * info from the info service. Categories are loaded once, after the list service initializes, on
 * the first Activate. Activate and Deactivate are meant to be called in pairs because they add and
 * remove the preferences subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.NorveVik.Enums.Gallery;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenLEGOSetsTabController : IHomeScreenLEGOSetsTabController, ITabListener
    {
        /// <summary>
        /// Maps each category's Name to its instance. It stays null until LoadCategoriesAsync fills
        /// it, and Activate uses that null to decide whether categories still need loading.
        /// </summary>
        private Dictionary<string, ILEGOSetCategory> _categoriesByName;
        private readonly IHomeScreenController _homeScreenController;
        private readonly IHomeScreenLEGOSetsTabViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly ILEGOSetListService _setListService;
        private readonly ILEGOSetInfoService _setInfoService;
        private readonly ILEGOSetSearchPreferences _searchPreferences;
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly IPriviNexLoginService _loginService;
        private readonly ILEGOSetItemController.Factory _itemControllerFactory;

        /// <summary>
        /// Replaced on every Refresh. Item controllers take its token when they are created, so
        /// cancelling it stops their pending info updates.
        /// </summary>
        private CancellationTokenSource _currentRequestCancellationTokenSource;
        private readonly PagedModelHandler<LEGOSetInfo, ILEGOSetItemViewComponent, ILEGOSetItemController> _modelHandler;
        /// <summary>
        /// Hash of the five search parameters as of the last Refresh that reached the model
        /// handler. A different hash forces the list to restart at the first page.
        /// </summary>
        private int _savedSearchParamHash;
        /// <summary>
        /// Becomes true at the first Refresh. Until then, preference and category-refresh events
        /// are ignored, because categories may not be loaded yet.
        /// </summary>
        private bool _hasLoaded;

        private ILEGOSetCategory CurrentCategory
        {
            get { return _currentCategory; }
            // Moves the Refreshed subscription to the new category so that only the displayed
            // category can trigger reloads. Setting the same instance returns early, which avoids
            // subscribing twice.
            set
            {
                if(ReferenceEquals(_currentCategory, value))
                    return;
                
                // Unsubscribe from current category
                if(_currentCategory != null)
                    _currentCategory.Refreshed -= HandleCurrentCategoryRefreshed;

                _currentCategory = value;
                _viewComponent.ShowRefreshButton = _currentCategory is { RequiresRefresh: true };

                // Subscribe to new category
                if(_currentCategory != null)
                    _currentCategory.Refreshed += HandleCurrentCategoryRefreshed;
            }
        }
        private ILEGOSetCategory _currentCategory;

        public HomeScreenLEGOSetsTabController(IHomeScreenController homeScreenController, IHomeScreenLEGOSetsTabViewComponent viewComponent, IWebCache<Texture2D> textureCache, ILEGOSetListService setListService, ILEGOSetInfoService setInfoService, ILEGOSetSearchPreferences searchPreferences, IPriviNexLoginDialogService loginDialogService, IPriviNexLoginService loginService, ILEGOSetItemController.Factory itemControllerFactory)
        {
            _homeScreenController = homeScreenController;
            _viewComponent = viewComponent;
            _textureCache = textureCache;
            _setListService = setListService;
            _setInfoService = setInfoService;
            _searchPreferences = searchPreferences;
            _loginDialogService = loginDialogService;
            _loginService = loginService;
            _itemControllerFactory = itemControllerFactory;

            // Init helpers
            _modelHandler = new(CreateItemController, viewComponent.LEGOSetItems, val => _viewComponent.IsLoadingResults = val, model => _homeScreenController.GoToLEGOSetDetails(model), val => _viewComponent.TotalResultCount = val, RequestModels, model => model.SetNumber, 10, 3, 3);

            // Listeners
            viewComponent.SelectedCategoryFilter.ValueChanged += HandleSelectedCategoryFilterOnValueChanged;
            // These handlers only copy view selections into the search preferences; reloading
            // happens when the preferences report FiltersChanged.
            viewComponent.SelectedSortType.ValueChanged += HandleSelectedSortTypeOnValueChanged;
            viewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderOnValueChanged;
            viewComponent.SelectedCompleteFilter.ValueChanged += HandleSelectedCompleteFilterOnValueChanged;
            viewComponent.SearchText.ValueChanged += HandleSelectedSearchTextChanged;
            viewComponent.LoadMoreResultsRequested += HandleViewComponentLoadMoreModelsRequested;
            viewComponent.ResetFiltersRequested += HandleViewComponentResetFiltersRequested;
            viewComponent.SignInRequested += HandleViewComponentSignInRequested;
            viewComponent.RefreshRequested += HandleViewComponentRefreshRequested;
        }

        /// <summary>
        /// The view values are copied from the preferences before FiltersChanged is subscribed. Any
        /// handler echo that writes those values back therefore happens while no Refresh can be
        /// triggered.
        /// </summary>
        public void Activate()
        {
            // Set all filters
            _viewComponent.SelectedCategoryFilter.Value = _searchPreferences.CategoryFilter.Value;
            _viewComponent.SelectedSortType.Value = _searchPreferences.SortType.Value;
            _viewComponent.SelectedSortOrder.Value = _searchPreferences.SortOrder.Value;
            _viewComponent.SelectedCompleteFilter.Value = _searchPreferences.CompleteSetFilter.Value;
            _viewComponent.SearchText.Value = _searchPreferences.SearchText.Value;

            // Event listeners
            _searchPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;

            // Load categories (if needed)
            if(_categoriesByName == null)
            {
                // On first activation the categories load asynchronously, and that load ends with
                // its own Refresh.
                LoadCategoriesAsync().Forget();
            }
            else
            {
                // On later activations the cached categories are reused and the saved list
                // position is restored if the search parameters are unchanged.
                Refresh(loadSavedPosition: true);
            }
        }

        /// <summary>
        /// The token source is cancelled here but not disposed; the next Refresh disposes it and
        /// creates a new one.
        /// </summary>
        public void Deactivate()
        {
            _searchPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;
            _modelHandler.Deactivate();
            _currentRequestCancellationTokenSource?.Cancel();
        }

        private ILEGOSetItemController CreateItemController(LEGOSetInfo setInfo)
        {
            // Each new item starts updating its info using the current request token, so a later
            // Refresh or Deactivate cancels that update.
            var controller = _itemControllerFactory.Create(setInfo, _textureCache);

            // Fire off async update of the item info
            controller.UpdateInfo(_currentRequestCancellationTokenSource.Token).Forget();

            return controller;
        }

        private void HandleCurrentCategoryRefreshed()
        {
            if(!_hasLoaded)
                return;
            
            Refresh(loadSavedPosition: false);
        }

        /// <summary>
        /// Cancels and replaces the request token before clearing the list, so results from the
        /// previous search can't fill the new one.
        /// </summary>
        private void Refresh(bool loadSavedPosition)
        {
            // Canceling requests (without immediately starting a new request)
            _currentRequestCancellationTokenSource?.Cancel();
            _currentRequestCancellationTokenSource?.Dispose();
            _currentRequestCancellationTokenSource = new();
            // This is set before the category lookup, so event-driven refreshes work even after a
            // failed lookup.
            _hasLoaded = true;

            _modelHandler.Clear();

            // Restart from first page when new search parameters are used
            var searchParamHash = HashCode.Combine(
                _searchPreferences.SortType.Value,
                _searchPreferences.SortOrder.Value,
                _searchPreferences.CompleteSetFilter.Value,
                _searchPreferences.CategoryFilter.Value,
                _searchPreferences.SearchText.Value);
            // For example, if the sort order differs from the one hashed at the last Refresh, even
            // a call from Activate with loadSavedPosition true starts at the first page.
            if(searchParamHash != _savedSearchParamHash)
                loadSavedPosition = false;

            // Set new category
            if(_categoriesByName.TryGetValue(_searchPreferences.CategoryFilter.Value, out var category))
            {
                CurrentCategory = category;
            }
            else
            {
                // With an unknown name, the category is cleared, which also unsubscribes and hides
                // the refresh button. The method then returns without reloading or updating the
                // saved hash, leaving the list empty.
                Debug.LogError($"Category not found: {_searchPreferences.CategoryFilter.Value}");
                CurrentCategory = null;
                return;
            }

            // Update login pane
            bool login = ReferenceEquals(CurrentCategory, _setListService.WantedListCategory) || ReferenceEquals(CurrentCategory, _setListService.MyCollectionCategory);
            // The wanted list and collection categories are matched by instance identity with the
            // service's categories, and only these two show the login pane when no one is logged
            // in.
            _viewComponent.IsMissingLogin = login && !_loginService.IsLoggedIn;

            // Refresh models
            _modelHandler.Refresh(loadSavedPosition);

            // The hash is stored only after a reload was started, so a failed category lookup
            // never counts as the last used search.
            _savedSearchParamHash = searchParamHash;
        }

        /// <summary>
        /// Fetches the requested pages one after another; for example, pages [2, 3] with pageSize
        /// 10 make two category queries and store results under keys 2 and 3. TotalCount comes from
        /// the first page queried only. With no current category it returns default. The info
        /// request uses CancellationToken.None, so Refresh doesn't cancel it.
        /// </summary>
        private async UniTask<ModelResult<LEGOSetInfo>> RequestModels(List<int> pages, int pageSize)
        {
            // First: Fetch set IDs from the current category
            if(CurrentCategory == null)
                return default;

            var res = new ModelResult<LEGOSetInfo>
            {
                ModelPages = new()
            };

            // Fetch set iD from categories
            LEGOSetQueryParameters param = new()
            {
                SortType = _searchPreferences.SortType.Value,
                SortOrder = _searchPreferences.SortOrder.Value,
                CompleteFilter = _searchPreferences.CompleteSetFilter.Value,
                TextFilter = _searchPreferences.SearchText.Value
            };
            bool setTotalCount = false;
            foreach(var page in pages)
            {
                var queryResult = await CurrentCategory.GetSetsAsync(page, pageSize, param);
                if(!setTotalCount)
                {
                    res.TotalCount = queryResult.TotalResults;
                    setTotalCount = true;
                }

                // A null Results list becomes an empty array, so the page is still stored, with no
                // sets.
                var setIDs = queryResult.Results?.Select(item => item.SetNumber).ToArray() ?? Array.Empty<string>();

                // Second: Fetch set info
                var setInfos = await _setInfoService.GetSetInfoAsync(setIDs, CancellationToken.None);

                // Save page
                res.ModelPages.Add(page, setInfos);
            }

            return res;
        }

        /// <summary>
        /// Keeps the loading indicator on while waiting for the list service. Dictionary.Add throws
        /// if two categories share a name.
        /// </summary>
        private async UniTaskVoid LoadCategoriesAsync()
        {
            // Set loading state
            _viewComponent.IsLoadingResults = true;

            // Wait for initialization
            await _setListService.WaitUntilInitializedAsync();

            // Read categories
            _categoriesByName = new();

            List<string> mainCategories = new();
            List<string> extraCategories = new();
            void AddCategory(ILEGOSetCategory category, List<string> nameList)
            {
                var name = category.Name;
                _categoriesByName.Add(name, category);
                nameList.Add(name);
            }
            // The five fixed categories go to the main list in this order, and each theme category
            // goes to the extra list.
            AddCategory(_setListService.AllSetsCategory, mainCategories);
            AddCategory(_setListService.PopularCategory, mainCategories);
            AddCategory(_setListService.RecentSetsCategory, mainCategories);
            AddCategory(_setListService.WantedListCategory, mainCategories);
            AddCategory(_setListService.MyCollectionCategory, mainCategories);
            foreach(var category in _setListService.ThemeCategories)
            {
                AddCategory(category, extraCategories);
            }

            // Add all known options to the list in the view component
            _viewComponent.MainCategories = mainCategories.ToArray();
            _viewComponent.ExtraCategories = extraCategories.ToArray();

            // Make sure the current selection is valid
            var selectedCategory = _searchPreferences.CategoryFilter.Value;
            // An empty or unknown saved category falls back to all sets. Any FiltersChanged raised
            // here is ignored, because _hasLoaded is still false on this first load.
            if(string.IsNullOrEmpty(selectedCategory) || !_categoriesByName.ContainsKey(selectedCategory))
            {
                _searchPreferences.CategoryFilter.SetValueWithoutNotify(_setListService.AllSetsCategory.Name);
                _viewComponent.SelectedCategoryFilter.Value = _setListService.AllSetsCategory.Name;
            }

            // Start refresh
            Refresh(loadSavedPosition: true);
        }

        private void HandleViewComponentLoadMoreModelsRequested()
        {
            _modelHandler.FetchMoreModels();
        }

        /// <summary>
        /// Wrapping the writes in Deactivate and Activate stops each write from triggering its own
        /// Refresh, so Activate resyncs the view and reloads once. Only the completeness filter and
        /// category are reset; sort and search text are kept.
        /// </summary>
        private void HandleViewComponentResetFiltersRequested()
        {
            Deactivate();

            _searchPreferences.CompleteSetFilter.Value = _searchPreferences.CompleteSetFilter.DefaultValue;
            _searchPreferences.CategoryFilter.Value = _setListService.AllSetsCategory.Name;

            Activate();
        }

        private void HandleViewComponentSignInRequested()
        {
            _loginDialogService.ShowLogin(null, null, true);
        }

        private void HandleViewComponentRefreshRequested()
        {
            // Only categories that report RequiresRefresh can be refreshed this way.
            if(CurrentCategory is not { RequiresRefresh: true })
                return;

            RefreshCategoriesAsync().Forget();
        }
        
        private async UniTask RefreshCategoriesAsync()
        {
            // The button is hidden while the refresh runs so it can't be pressed again. Afterwards
            // it is re-evaluated, because the current category may have changed meanwhile.
            _viewComponent.ShowRefreshButton = false;
            await _setListService.RefreshCategoriesAsync();
            _viewComponent.ShowRefreshButton = _currentCategory is { RequiresRefresh: true };
        }

        /// <summary>
        /// The handlers below take only newValue and write it to the matching preference.
        /// </summary>
        private void HandleSelectedSortOrderOnValueChanged(SortOrder oldValue, SortOrder newValue)
        {
            _searchPreferences.SortOrder.Value = newValue;
        }

        private void HandleSelectedSortTypeOnValueChanged(LEGOSetSortType oldValue, LEGOSetSortType newValue)
        {
            _searchPreferences.SortType.Value = newValue;
        }

        private void HandleSelectedCompleteFilterOnValueChanged(bool oldValue, bool newValue)
        {
            _searchPreferences.CompleteSetFilter.Value = newValue;
        }

        private void HandleSelectedCategoryFilterOnValueChanged(string oldValue, string newValue)
        {
            _searchPreferences.CategoryFilter.Value = newValue;
        }

        private void HandleSelectedSearchTextChanged(string oldValue, string newValue)
        {
            _searchPreferences.SearchText.Value = newValue;
        }

        private void HandleGalleryPreferencesFiltersChanged()
        {
            // Ignores filter changes until categories exist and the first Refresh has run.
            if(!_hasLoaded)
                return;
            
            Refresh(loadSavedPosition: false);
        }
    }
}
