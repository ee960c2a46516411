/*
 * Drives one home-screen tab that lists sets, on top of a UI Toolkit root element. The constructor
 * looks up the named child controls, builds category radio buttons, an extra-category dropdown, a
 * sort menu, a search field and a completeness toggle, and mirrors each filter into an observable
 * value. Filters flow both ways. UI events write the observable values, and ValueChanged handlers
 * write the values back into the controls, so a controller can also change filters from code. The
 * controller fills LEGOSetItems and sets TotalResultCount, IsLoadingResults and IsMissingLogin,
 * which recompute the result labels, the empty-state panel, the load-more button and the spinner.
 * Button clicks are only forwarded as events.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Controls;
using Script.UI_Script.Toolkit.Utility;
using Script.UI_Script.Toolkit.Views.Dropdown;
using Studio.NorveVik.Enums.Gallery;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// Built through the nested Factory from a root element. Every referenced child must exist in
    /// that element, because the constructor uses each one right away.
    /// </summary>
    public class HomeScreenLEGOSetsTabViewComponent : IHomeScreenLEGOSetsTabViewComponent
    {
        
        /// <summary>
        /// Set on every category radio button. RebuildMainCategories also adds a second class
        /// derived from each category name.
        /// </summary>
        public const string ClassNameCategoryRadioButton = "gallery-category-button";
        /// <summary>
        /// Present on the dropdown button only while the selected category is not one of the main
        /// radio-button categories.
        /// </summary>
        public const string ClassNameCategoryDropdownButtonActive = "gallery-category-button--active";
       
        /// <summary>
        /// The N0 format adds group separators and no decimals, so 12345 becomes "12,345 results"
        /// in a culture that uses commas.
        /// </summary>
        public const string TextTemplateResultCountHasResults = "<b>{0:N0} results</b>";
        public const string TextTemplateResultCountNoResultsNoSearch = "0 results";
        /// <summary>
        /// The placeholder is filled with SearchText.Value when a search returns nothing.
        /// </summary>
        public const string TextTemplateResultCountNoResultsWithSearch = "0 search results for \"<b>{0}</b>\"";
        public const string TextTemplateResultCountInProgress = "Fetching results...";
        
        public const string TextResultDescriptionNoResultsSuffix = "Try adjusting your search or filters to find what you're looking for.";
        /// <summary>
        /// Built from compile-time constants, so the shared suffix stays identical in both
        /// no-results descriptions.
        /// </summary>
        public const string TextTemplateResultDescriptionNoResultsNoSearch = "No results for given filters. " + TextResultDescriptionNoResultsSuffix;
        public const string TextTemplateResultDescriptionNoResultsWithSearch = "No results for \"<b>{0}</b>\". " + TextResultDescriptionNoResultsSuffix;
        public const string TextTemplateResultDescriptionNotLoggedIn = "Please sign into your PriviNex account to view this category.";

        /// <summary>
        /// Shown in the sort dropdown through SortTypeValueToDisplayName.
        /// </summary>
        public const string SortTypeSetNameDisplayName = "Set name";
        public const string SortTypePartCountDisplayName = "Part count";
        public const string SortTypeReleaseYearDisplayName = "Release year";

        /// <summary>
        /// Zenject factory that is given only the root element; the container supplies the
        /// remaining constructor arguments.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenLEGOSetsTabViewComponent>
        {
        }
        
        private readonly LEGOSetItemViewComponent.Factory _setItemFactory;
        private readonly ISearchableDropdownMenu.Factory _dropdownFactory;

        /// <summary>
        /// Keyed by category name. Its keys decide whether the current selection is a main category
        /// or belongs to the dropdown.
        /// </summary>
        private readonly Dictionary<string, RadioButton> _categoryRadioButtons = new();
        private string[] _mainCategories;
        private string[] _extraCategories;
        /// <summary>
        /// Captured from the authored button text before any selection changes it, and restored
        /// whenever a main category is selected.
        /// </summary>
        public readonly string DropdownButtonInitialText;

        /// <summary>
        /// Null means the count is not known yet and shows the in-progress text. Zero switches to
        /// the no-results panel.
        /// </summary>
        private int? _totalResultCount;
        private bool _isLoadingResults;
        private bool _isMissingLogin;
        private bool _showRefreshButton;

        public VisualElement RootElement { get; }

        [VisualElementReference]
        public ScrollView LEGOSetsScrollView { get; private set; }

        [VisualElementReference]
        public GroupBox CategoryGroupBox { get; private set; }

        [VisualElementReference]
        public DropdownMenuButton CategoryDropdownButton { get; private set; }

        [VisualElementReference]
        public DropdownMenuButton SortDropdown { get; private set; }

        [VisualElementReference]
        public Toggle CompleteSetsToggle { get; private set; }

        [VisualElementReference]
        public VisualElement MissingPartTooltipElement { get; private set; }

        [VisualElementReference]
        public TextField SearchField { get; private set; }

        [VisualElementReference]
        public Label ModelCountLabel { get; private set; }

        [VisualElementReference]
        public Label ResultDescriptionLabel { get; private set; }

        [VisualElementReference]
        public Button ClearSearchButton { get; private set; }

        [VisualElementReference]
        public Button ResetFiltersButton { get; set; }

        [VisualElementReference]
        public Button LEGOSetsTabSignInButton { get; set; }

        [VisualElementReference]
        public Button RefreshButton { get; set; }

        [VisualElementReference]
        public VisualElement LoadMoreResultsElement { get; private set; }

        [VisualElementReference]
        public Button LoadMoreResultsButton { get; private set; }

        [VisualElementReference]
        public VisualElement ResultsLoadingSpinner { get; private set; }

        [VisualElementReference]
        public VisualElement NoResultsDisplay { get; private set; }

        /// <summary>
        /// Setting this rebuilds all radio buttons and then the dropdown. The value must not be
        /// null, because RebuildMainCategories enumerates it.
        /// </summary>
        public string[] MainCategories
        {
            get => _mainCategories;
            set
            {
                _mainCategories = value;
                RebuildMainCategories();
            }
        }

        /// <summary>
        /// Null or an empty array takes the dropdown button out of the group box. Any other value
        /// puts it back in.
        /// </summary>
        public string[] ExtraCategories
        {
            get => _extraCategories;
            set
            {
                _extraCategories = value;
                UpdateCategoryDropdown();
            }
        }

        /// <summary>
        /// Each value is created in the constructor, and its handler keeps the matching control in
        /// sync.
        /// </summary>
        public IObservableValue<string> SelectedCategoryFilter { get; }
        public IObservableValue<LEGOSetSortType> SelectedSortType { get; }
        public IObservableValue<SortOrder> SelectedSortOrder { get; }
        public IObservableValue<bool> SelectedCompleteFilter { get; }
        public IObservableValue<string> SearchText { get; }

        /// <summary>
        /// Explicit interface member that exposes the concrete wrapping list through the
        /// interface's element type.
        /// </summary>
        IVirtualListViewComponent<ILEGOSetItemViewComponent> IHomeScreenLEGOSetsTabViewComponent.LEGOSetItems => LEGOSetItems;
        public WrappingVirtualListViewComponent<ILEGOSetItemViewComponent, LEGOSetItemViewComponent> LEGOSetItems { get; }
        
        /// <summary>
        /// The equality check skips redundant UI work. Under int? rules, null equals null, so
        /// repeated nulls do nothing.
        /// </summary>
        public int? TotalResultCount
        {
            get => _totalResultCount;
            set
            {
                if (_totalResultCount == value)
                {
                    return;
                }
                
                _totalResultCount = value;
                UpdateResultText();
                UpdateLoadingState();
            }
        }
        
        /// <summary>
        /// Unlike TotalResultCount, every assignment refreshes the loading state, even if the value
        /// is unchanged.
        /// </summary>
        public bool IsLoadingResults
        {
            get => _isLoadingResults;
            set
            {
                _isLoadingResults = value;
                UpdateLoadingState();
            }
        }
        
        /// <summary>
        /// Only affects the result text, and only in the zero-results case inside UpdateResultText.
        /// </summary>
        public bool IsMissingLogin
        {
            get => _isMissingLogin;
            set
            {
                _isMissingLogin = value;
                UpdateResultText();
            }
        }
        
        /// <summary>
        /// Changes the button's display directly; no other state reads this flag.
        /// </summary>
        public bool ShowRefreshButton
        {
            get => _showRefreshButton;
            set
            {
                _showRefreshButton = value;
                RefreshButton.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }
        
        public event Action ResetFiltersRequested;
        public event Action LoadMoreResultsRequested;
        public event Action SignInRequested;
        public event Action RefreshRequested;

        public HomeScreenLEGOSetsTabViewComponent(VisualElement rootElement, LEGOSetItemViewComponent.Factory setItemFactory, ISearchableDropdownMenu.Factory dropdownFactory, ITooltipService tooltipService, IScrollSettings scrollSettings)
        {
            RootElement = rootElement;
            // Fills every [VisualElementReference] property from the root element. Every later
            // line uses those references, so this call must come first.
            this.GetVisualElementReferences(rootElement);
            _setItemFactory = setItemFactory;
            _dropdownFactory = dropdownFactory;
            
            // Read before any selection logic overwrites the button text.
            DropdownButtonInitialText = CategoryDropdownButton.Text;
            
            // A virtual list that reuses item views made by CreateListViewItem, with the gallery
            // sizing and spacing shared with HomeScreenView.
            LEGOSetItems = new WrappingVirtualListViewComponent<ILEGOSetItemViewComponent, LEGOSetItemViewComponent>(
                LEGOSetsScrollView,
                LEGOSetsScrollView.contentContainer,
                HomeScreenView.GalleryItemSizing,
                HomeScreenView.GalleryItemSpacingVector,
                CreateListViewItem,
                80);
            LEGOSetItems.ScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            
            // An empty category matches no radio button, so at first the dropdown shows its
            // initial text.
            SelectedCategoryFilter = new ObservableValue<string>(string.Empty);
            SelectedSortType = new ObservableValue<LEGOSetSortType>(default);
            SelectedSortOrder = new ObservableValue<SortOrder>(default);
            SelectedCompleteFilter = new ObservableValue<bool>(default);
            SearchText = new ObservableValue<string>(string.Empty);
            
            // The controls are synced by hand here because the ValueChanged handlers are
            // subscribed only afterwards and would not see these initial values.
            SortDropdown.Text = SortTypeValueToDisplayName(SelectedSortType.Value);
            CompleteSetsToggle.value = SelectedCompleteFilter.Value;
            
            MissingPartTooltipElement.AddManipulator(new TooltipManipulator(tooltipService));

            SelectedCategoryFilter.ValueChanged += HandleSelectedCategoryFilterValueChanged;
            SelectedSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            SelectedCompleteFilter.ValueChanged += HandleSelectedCompleteFilterValueChanged;
            SearchText.ValueChanged += HandleSearchTextChanged;

            // Menus are built fresh each time they open, so they reflect the current selection and
            // category lists.
            CategoryDropdownButton.CreateMenuCallback = CreateCategoryDropdownMenu;
            SortDropdown.CreateMenuCallback = CreateSortDropdownMenu;
            
            SearchField.RegisterCallback<ChangeEvent<string>>(HandleSearchFieldChange);
            CompleteSetsToggle.RegisterCallback<ChangeEvent<bool>>(HandleCompleteSetsToggleChange);
            
            ClearSearchButton.clicked += HandleClickClearSearchButton;
            ResetFiltersButton.clicked += HandleClickResetFiltersButton;
            LoadMoreResultsButton.clicked += HandleClickLoadMoreResultsButton;
            LEGOSetsTabSignInButton.clicked += HandleSignInButtonClicked;
            RefreshButton.clicked += HandleClickRefreshButton;
            
            RefreshButton.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link));
            
            // View initializes with an example set-based category in case that takes a while to load
            // from the API and to help with layout. Clean up that placeholder here.
            CategoryGroupBox.Clear();

            // Used once, for the first layout pass, to run the radio button sizing fix.
            rootElement.RegisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);
            
            // With the count still null, this shows "Fetching results..." and keeps the load-more
            // area visible.
            UpdateResultText();
            UpdateLoadingState();
        }
        
        /// <summary>
        /// Unregisters itself, so the sizing fix runs only after the first geometry change. Forget
        /// starts the UniTask without awaiting it. Only the radio buttons that exist at that moment
        /// are affected.
        /// </summary>
        private void HandleRootElementGeometryChanged(GeometryChangedEvent _)
        {
            RootElement.UnregisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);
            FixRadioButtonSize().Forget();
        }
        
        // Workaround Unity bug where disabled+checked RadioButton size is not updated properly on arbitrary
        // changes (appears to be related to OnValueChanged druing styling)
        // This is the most reliable workaround so far; Attempting to only resize on toggle causes occasional
        // instances of incorrect sizign due to style updates happening after the toggle occurs.
        private async UniTask FixRadioButtonSize()
        {
            // Every label is made bold first, so the next layout pass measures the bold width.
            foreach(var kv in _categoryRadioButtons) 
            {
                kv.Value.Q<Label>().style.unityFontStyleAndWeight = FontStyle.Bold;
            }
            
            // Waits one frame so layout is recomputed with the bold font before layout.width is
            // read.
            await UniTask.Yield();
            
            foreach(var kv in _categoryRadioButtons) 
            {
                var label = kv.Value.Q<Label>();
                // Pins each label to its measured bold width, so later style changes cannot resize
                // it.
                label.style.width = label.layout.width;
                // StyleKeyword.Null removes the inline font style and lets the stylesheet decide
                // the weight again.
                label.style.unityFontStyleAndWeight = StyleKeyword.Null;
            }
        }

        /// <summary>
        /// Order of the items in the sort menu, which is independent of the enum's declaration
        /// order.
        /// </summary>
        public static readonly LEGOSetSortType[] SortTypeOrder =
        {
          LEGOSetSortType.SetName,
          LEGOSetSortType.ReleaseYear,
          LEGOSetSortType.PartCount
        };
        
        /// <summary>
        /// Any enum value not listed maps to an empty string, which leaves the sort button blank.
        /// </summary>
        public static string SortTypeValueToDisplayName(LEGOSetSortType value)
        {
            return value switch
            {
                LEGOSetSortType.SetName => SortTypeSetNameDisplayName,
                LEGOSetSortType.PartCount => SortTypePartCountDisplayName,
                LEGOSetSortType.ReleaseYear => SortTypeReleaseYearDisplayName,
                _ => string.Empty
            };
        }

        private LEGOSetItemViewComponent CreateListViewItem()
        {
            // New item views start from default initialization data.
            return _setItemFactory.Create(default(ILEGOSetItemViewComponent.InitializationData));
        }

        /// <summary>
        /// Each radio button starts checked only if it matches the current selection, so a rebuild
        /// keeps the checked state.
        /// </summary>
        private void RebuildMainCategories()
        {
            // Clear in case current children are from design-time usage for authoring purposes.
            CategoryGroupBox.Clear();
            _categoryRadioButtons.Clear();
            
            foreach (var filter in MainCategories)
            {
                var rbElement = new RadioButton
                {
                    value = SelectedCategoryFilter.Value == filter,
                    text = filter
                };
                rbElement.AddToClassList(ClassNameCategoryRadioButton);
                // Filter names contain spaces and are not valid custom style class names
                rbElement.AddToClassList("gallery-category-button--" + filter.ToLower().Replace(' ', '-'));

                // Copy captured by the click handler for this button.
                var constFilter = filter;
                // The click only sets the observable value.
                // HandleSelectedCategoryFilterValueChanged then checks this button and unchecks
                // the others.
                rbElement.RegisterCallback<ClickEvent>(_ =>
                {
                    SelectedCategoryFilter.Value = constFilter;
                });
                CategoryGroupBox.Add(rbElement);
                
                // With duplicate names, both buttons are added but only the last one stays in the
                // map, so only that one is synced later.
                _categoryRadioButtons[filter] = rbElement;
            }
            
            // Clear may have detached the dropdown button, so this re-adds it at the end of the
            // group box, after the radio buttons.
            UpdateCategoryDropdown();
        }

        private void UpdateCategoryDropdown()
        {
            var hasExtraCategories = ExtraCategories != null && ExtraCategories.Length > 0;
            // Add also moves the button here from any other parent.
            if (hasExtraCategories && CategoryDropdownButton.parent != CategoryGroupBox)
            {
                CategoryGroupBox.Add(CategoryDropdownButton);
            }
            else if (!hasExtraCategories && CategoryDropdownButton.parent != null)
            {
                CategoryDropdownButton.parent.Remove(CategoryDropdownButton);
            }
            
            // Same labeling rule as the ValueChanged handler. For example, a selection "Space"
            // with no radio button puts "Space" on the dropdown button and adds the active class.
            var isMainCategory = _categoryRadioButtons.ContainsKey(SelectedCategoryFilter.Value);
            CategoryDropdownButton.Text = isMainCategory ? DropdownButtonInitialText : SelectedCategoryFilter.Value;
            CategoryDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !isMainCategory);
        }
        
        private IDropdown CreateCategoryDropdownMenu()
        {
            // A new menu is made on every open. Only extra categories are listed, and the current
            // one is checked and scrolled into view.
            var menu = _dropdownFactory.Create();
            menu.SearchTextPlaceholder = "Search themes";
            menu.ScrollToFirstCheckedItem = true;

            // Main categories are already done as radio buttons
            if (ExtraCategories is not null)
            {
                foreach (var filter in ExtraCategories)
                {
                    // Each item's callback captures its own category name and writes it to
                    // SelectedCategoryFilter.
                    menu.AddItem(filter, SelectedCategoryFilter.Value == filter, () =>
                    {
                        SelectedCategoryFilter.Value = filter;
                    });
                }
            }

            return menu;
        }
        
        private IDropdown CreateSortDropdownMenu()
        {
            // Two groups, each under a disabled header item. The sort-order choices and names are
            // reused from the gallery tab component.
            var menu = new GenericDropdownMenuWrapper(SortDropdown);

            menu.AddDisabledItem("SORT BY");
            menu.AddMenuItems(SelectedSortType, SortTypeOrder, SortTypeValueToDisplayName);
            menu.AddSeparator();
            menu.AddDisabledItem("ORDER");
            menu.AddMenuItems(SelectedSortOrder, HomeScreenGalleryTabViewComponent.SortOrderOrder, HomeScreenGalleryTabViewComponent.SortOrderValueToDisplayName);
            
            return menu;
        }
        
        private void HandleSearchFieldChange(ChangeEvent<string> evt)
        {
            // The handler for SearchText writes the same string back to the field. UI Toolkit
            // fields raise ChangeEvent only when the value differs, so this does not loop.
            SearchText.Value = evt.newValue;
        }
        
        private void HandleCompleteSetsToggleChange(ChangeEvent<bool> evt)
        {
            SelectedCompleteFilter.Value = evt.newValue;
        }

        private void HandleClickClearSearchButton()
        {
            // Clears the observable value; its handler then empties the text field.
            SearchText.Value = string.Empty;
        }

        private void HandleClickResetFiltersButton()
        {
            ResetFiltersRequested?.Invoke();
        }

        private void HandleClickLoadMoreResultsButton()
        {
            LoadMoreResultsRequested?.Invoke();
        }

        private void HandleSignInButtonClicked()
        {
            SignInRequested?.Invoke();
        }
        
        private void HandleClickRefreshButton()
        {
            RefreshRequested?.Invoke();
        }
        
        private void HandleSelectedCategoryFilterValueChanged(string oldValue, string newValue)
        {
            // Checks the radio button that matches and unchecks all others. If none match, the new
            // value is treated as an extra category.
            var isMainCategory = false;
            foreach (var kv in _categoryRadioButtons)
            {
                var isCurrentFilter = kv.Key == newValue;
                kv.Value.value = isCurrentFilter;
                
                if (isCurrentFilter)
                {
                    isMainCategory = true;
                }
            }
            
            CategoryDropdownButton.Text = isMainCategory ? DropdownButtonInitialText : newValue;
            CategoryDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !isMainCategory);
        }
        
        private void HandleSelectedSortTypeValueChanged(LEGOSetSortType oldValue, LEGOSetSortType newValue)
        {
            SortDropdown.Text = SortTypeValueToDisplayName(newValue);
        }

        private void HandleSelectedCompleteFilterValueChanged(bool oldValue, bool newValue)
        {
            CompleteSetsToggle.value = newValue;
        }

        private void HandleSearchTextChanged(string oldValue, string newValue)
        {
            // Null is turned into an empty string before it reaches the text field.
            SearchField.value = newValue ?? string.Empty;
        }

        /// <summary>
        /// Cases are tried in order: unknown count, positive count, no login, active search, then
        /// filters only. The no-results labels and buttons change only in the zero cases.
        /// SearchText is read only when this runs, which happens when the count or the login flag
        /// is set.
        /// </summary>
        private void UpdateResultText()
        {
            // A null count keeps the list visible; only an exact zero shows the no-results panel.
            NoResultsDisplay.style.display = _totalResultCount == 0 ? DisplayStyle.Flex : DisplayStyle.None;
            LEGOSetItems.ScrollView.style.display = _totalResultCount == 0 ? DisplayStyle.None : DisplayStyle.Flex;

            if (!_totalResultCount.HasValue)
            {
                ModelCountLabel.text = TextTemplateResultCountInProgress;
            }
            else if (_totalResultCount > 0)
            {
                ModelCountLabel.text = string.Format(TextTemplateResultCountHasResults, _totalResultCount.Value);
            }
            else if (_isMissingLogin)
            {
                ModelCountLabel.text = TextTemplateResultCountNoResultsNoSearch;
                ResultDescriptionLabel.text = TextTemplateResultDescriptionNotLoggedIn;
                ClearSearchButton.style.display = DisplayStyle.None;
                ResetFiltersButton.style.display = DisplayStyle.None;
                LEGOSetsTabSignInButton.style.display = DisplayStyle.Flex;
            }
            else if (!string.IsNullOrEmpty(SearchText.Value))
            {
                // For example, count 0, signed in, search "castle" gives: 0 search results for
                // "castle", with both clear-search and reset-filters buttons shown.
                ModelCountLabel.text = string.Format(TextTemplateResultCountNoResultsWithSearch, SearchText.Value);
                ResultDescriptionLabel.text = string.Format(TextTemplateResultDescriptionNoResultsWithSearch, SearchText.Value);
                ClearSearchButton.style.display = DisplayStyle.Flex;
                ResetFiltersButton.style.display = DisplayStyle.Flex;
                LEGOSetsTabSignInButton.style.display = DisplayStyle.None;
            }
            else
            {
                ModelCountLabel.text = TextTemplateResultCountNoResultsNoSearch;
                ResultDescriptionLabel.text = TextTemplateResultDescriptionNoResultsNoSearch;
                ClearSearchButton.style.display = DisplayStyle.None;
                ResetFiltersButton.style.display = DisplayStyle.Flex;
                LEGOSetsTabSignInButton.style.display = DisplayStyle.None;
            }
        }
        
        private void UpdateLoadingState()
        {
            // Complete when either
            // - HTTP request has finished loading, and
            // - All items match search results
            var allLoaded = !_isLoadingResults && _totalResultCount.HasValue && LEGOSetItems.ItemCount >= _totalResultCount.Value;
            LoadMoreResultsElement.style.display = allLoaded ? DisplayStyle.None : DisplayStyle.Flex;
            // While loading, the area stays visible but the button is swapped for the spinner.
            LoadMoreResultsButton.style.display = _isLoadingResults ? DisplayStyle.None : DisplayStyle.Flex;
            ResultsLoadingSpinner.style.display = _isLoadingResults ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
}
