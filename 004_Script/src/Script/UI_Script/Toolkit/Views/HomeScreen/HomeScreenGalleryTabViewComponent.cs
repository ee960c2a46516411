/*
 * Builds and drives the gallery tab of the home screen from a UXML tree. The constructor looks up
 * named elements and exposes the user's category, visibility, sort, order, timeframe and search
 * choices as observable values, and handlers copy changes of those values back into radio buttons,
 * dropdown labels and the search field. Outside code supplies category lists, the total result
 * count and a loading flag, and their setters immediately rebuild buttons or refresh the result
 * text and load-more area. Dropdown menus are created through callbacks that list enum values in
 * the fixed order arrays. Reset and load-more clicks are only forwarded as events.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Enums.Gallery;
using Script.UI_Script.Toolkit.Controls;
using Script.UI_Script.Toolkit.Utility;
using Script.UI_Script.Toolkit.Views.Dropdown;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using Task = Cysharp.Threading.Tasks.UniTask;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// Gallery tab item in Home screen e.g. displaying a list of categories of user creations that users can pick from to view more information about those creations
    /// </summary>
    public class HomeScreenGalleryTabViewComponent : IHomeScreenGalleryTabViewComponent
    {
        /// <summary>
        /// Zenject placeholder factory: callers pass the root VisualElement, and Zenject supplies
        /// the remaining constructor arguments from the container.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenGalleryTabViewComponent>
        {
            
        }
        
        public VisualElement RootElement { get; }
        
        #region Constants

        /// <summary>
        /// USS class put on the activity dropdown button whenever the selected category name is not
        /// one of the main category radio buttons, which marks an activity as the current
        /// selection.
        /// </summary>
        public const string ClassNameCategoryDropdownButtonActive = "gallery-category-button--active";

        public const string CategoryFilterActivitiesDisplayName = "Activities";
        
        /// <summary>
        /// Headers are added as disabled items at the top of their menu section, so they label the
        /// options but cannot be picked.
        /// </summary>
        public const string VisibilityFilterHeader = "SHOW";
        public const string VisibilityFilterAllDesignsDisplayName = "All creations";
        public const string VisibilityFilterForDisplayOnlyDisplayName = "For display only";
        public const string VisibilityFilterDownloadableDisplayName = "Downloadable";

        public const string SortTypeHeader = "SORT BY";
        public const string SortTypeLikesDisplayName = "Total likes";
        public const string SortTypeViewsDisplayName = "Views";
        public const string SortTypeDownloadsDisplayName = "Downloads";
        public const string SortTypeRecentlyLikedDisplayName = "Recently liked";
        public const string SortTypePublishDateDisplayName = "Publish date";
        
        public const string SortOrderHeader = "ORDER";
        public const string SortOrderAscendingDisplayName = "Ascending";
        public const string SortOrderDescendingDisplayName = "Descending";
        
        public const string PublishedFilterHeader = "TIMEFRAME";
        public const string PublishedFilterAnyTimeDisplayName = "Any time";
        public const string PublishedFilterPast24HoursDisplayName = "Past 24 hours";
        public const string PublishedFilterPastWeekDisplayName = "Past week";
        public const string PublishedFilterPastMonthDisplayName = "Past month";
        
        /// <summary>
        /// {0:N0} prints the count with group separators and no decimals, e.g. 12345 becomes
        /// "12,345 creations" under an English culture, wrapped in bold tags.
        /// </summary>
        public const string TextTemplateResultCountHasResults = "<b>{0:N0} creations</b>";
        public const string TextTemplateResultCountNoResultsNoSearch = "0 results";
        /// <summary>
        /// {0} receives the raw search text exactly as the user committed it.
        /// </summary>
        public const string TextTemplateResultCountNoResultsWithSearch = "0 search results for \"<b>{0}</b>\"";
        public const string TextTemplateResultCountInProgress = "Fetching creations...";

        public const string TextResultDescriptionNoResultsSuffix = "Try adjusting your search or filters to find what you're looking for.";
        /// <summary>
        /// Both operands are constants, so the full sentence is joined at compile time; the search
        /// variant below shares the same suffix.
        /// </summary>
        public const string TextTemplateResultDescriptionNoResultsNoSearch = "No results for given filters. " + TextResultDescriptionNoResultsSuffix;
        public const string TextTemplateResultDescriptionNoResultsWithSearch = "No results for \"<b>{0}</b>\". " + TextResultDescriptionNoResultsSuffix;
        
        /// <summary>
        /// Sets the order in which visibility options appear in the dropdown; a value left out of
        /// this array is not offered in the menu.
        /// </summary>
        public static readonly VisibilityFilter[] VisibilityFilterOrder =
        {
            VisibilityFilter.AllDesigns,
            VisibilityFilter.ForDisplayOnly,
            VisibilityFilter.Downloadable,
        };
        
        /// <summary>
        /// Menu order of the sort type section; the sort order section follows it in the same
        /// dropdown.
        /// </summary>
        public static readonly SortType[] SortTypeOrder =
        {
            SortType.Likes,
            SortType.Views,
            SortType.Downloads,
            SortType.RecentlyLiked,
            SortType.PublishDate,
        };
        
        /// <summary>
        /// Menu order of the ascending or descending choice, shown below a separator in the sort
        /// dropdown.
        /// </summary>
        public static readonly SortOrder[] SortOrderOrder =
        {
            SortOrder.Ascending,
            SortOrder.Descending,
        };

        /// <summary>
        /// Menu order of the timeframe options in the date dropdown.
        /// </summary>
        public static readonly PublishedFilter[] PublishedFilterOrder =
        {
            PublishedFilter.AnyTime,
            PublishedFilter.Past24Hours,
            PublishedFilter.PastWeek,
            PublishedFilter.PastMonth,
        };
        
        /// <summary>
        /// Passed to the wrapping virtual list as its trailing size argument when GalleryItems is
        /// constructed.
        /// </summary>
        public const int GalleryListTrailingSize = 80;
        
        /// <summary>
        /// Base USS class of every category radio button; RebuildMainCategories also adds a
        /// per-category modifier class derived from it.
        /// </summary>
        private const string k_ClassNameCategoryRadioButton = "gallery-category-button";
        /// <summary>
        /// Element names resolved with Q in the constructor; each must match a name in the UXML,
        /// since a failed Q returns null and the constructor dereferences these elements right
        /// away.
        /// </summary>
        private const string k_VisibilityFilterDropdownName = "VisibilityDropdown";
        private const string k_PublishedFilterDropdownName = "DateDropdown";
        private const string k_GalleryScrollViewName = "GalleryScrollView";
        private const string k_ModelCountLabelName = "ModelCountLabel";
        private const string k_ResultDescriptionLabelName = "ResultDescriptionLabel";
        private const string k_ClearSearchButtonName = "ClearSearchButton";
        private const string k_ResetFiltersButtonName = "ResetFiltersButton";
        private const string k_SearchFieldName = "SearchField";
        private const string k_NoResultsDisplayName = "NoResultsDisplay";

        #endregion
        
        #region Fields
        
        /// <summary>
        /// Reference to the root element CategoryGroupBox within the UXML.
        /// </summary>
        [VisualElementReference]
        public GroupBox CategoryGroupBox { get; private set; }
        
        /// <summary>
        /// Reference to the root element ActivityDropdownButton within the UXML.
        /// </summary>
        [VisualElementReference]
        public DropdownMenuButton ActivityDropdownButton { get; private set; }

        /// <summary>
        /// Resolved by name in the constructor instead of through the reference attribute, hence no
        /// private setter.
        /// </summary>
        public DropdownMenuButton VisibilityFilterDropdown { get; }

        /// <summary>
        /// Reference to the root element SortDropdown within the UXML.
        /// </summary>
        [VisualElementReference]
        public DropdownMenuButton SortDropdown { get; private set; }

        public DropdownMenuButton PublishedFilterDropdown { get; }
        public Label ModelCountLabel { get; }
        public Label ResultDescriptionLabel { get; }
        public Button ClearSearchButton { get; }
        public Button ResetFiltersButton { get; }
        public VisualElement NoResultsDisplay { get; }
        public TextField SearchField { get; }

        /// <summary>
        /// Reference to the root element LoadMoreResultsElement within the UXML.
        /// </summary>
        [VisualElementReference]
        public VisualElement LoadMoreResultsElement { get; private set; }
        
        /// <summary>
        /// Reference to the root Button element LoadMoreResultsButton within the UXML.
        /// </summary>
        [VisualElementReference]
        public Button LoadMoreResultsButton { get; private set; }
        
        /// <summary>
        /// Reference to the root LoadingSpinner element ResultsLoadingSpinner within the UXML.
        /// </summary>
        [VisualElementReference]
        public LoadingSpinner ResultsLoadingSpinner { get; private set; }
        
        #endregion

        #region Runtime Fields
        
        /// <summary>
        /// Maps each main category name to its radio button. It is rebuilt by RebuildMainCategories
        /// and decides whether a selected name is a main category or an activity; a duplicate name
        /// adds two buttons but only the last stays in the map.
        /// </summary>
        private readonly Dictionary<string, RadioButton> _categoryRadioButtons = new();

        private GalleryItemViewComponent.Factory _galleryItemFactory;
        /// <summary>
        /// Null means the count is not known yet and is shown as fetching; zero means the query
        /// returned no results.
        /// </summary>
        private int? _totalModelCount;
        private bool _isLoadingModels;
        private bool _showVisibilityFilter;
        /// <summary>
        /// Null or empty removes the activity dropdown from the category row.
        /// </summary>
        private string[] _galleryActivities;
        private string[] _mainGalleryCategoryFilters;
        
        #endregion

        #region Properties

        public IReadOnlyDictionary<string,RadioButton> CategoryRadioButtons => _categoryRadioButtons;
        
        /// <summary>
        /// Holds either a main category name or an activity name; it starts as an empty string.
        /// </summary>
        public IObservableValue<string> SelectedCategoryNameFilter { get; }
        
        public IObservableValue<VisibilityFilter> SelectedVisibilityFilter { get; }
        
        public IObservableValue<SortType> SelectedSortType { get; }
        
        public IObservableValue<SortOrder> SelectedSortOrder { get; }
        
        public IObservableValue<PublishedFilter> SelectedPublishedFilter { get; }

        public IObservableValue<string> SearchText { get; }
        
        public WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent> GalleryItems { get; }

        /// <summary>
        /// Text the activity dropdown has in the UXML, captured in the constructor before any
        /// handler changes it, and shown again whenever a main category is selected.
        /// </summary>
        public readonly string DropdownButtonInitialText;
        
        /// <summary>
        /// Explicit interface implementation that hands out the concrete list through the narrower
        /// interface type.
        /// </summary>
        IVirtualListViewComponent<IGalleryItemViewComponent> IHomeScreenGalleryTabViewComponent.GalleryItems => GalleryItems;

        /// <summary>
        /// Setting a new count refreshes both the result text and the load-more area, because the
        /// load-more decision compares loaded items against this total.
        /// </summary>
        public int? TotalModelCount
        {
            get => _totalModelCount;
            set
            {
                // Lifted nullable equality, so null equals null; an unchanged value returns before
                // any UI work.
                if (_totalModelCount == value) return;
                _totalModelCount = value;
                UpdateResultText();
                UpdateLoadingState();
            }
        }

        /// <summary>
        /// Unlike TotalModelCount, this setter refreshes the loading UI even when the value has not
        /// changed.
        /// </summary>
        public bool IsLoadingModels
        {
            get => _isLoadingModels;
            set
            {
                _isLoadingModels = value; 
                UpdateLoadingState();
            }
        }

        /// <summary>
        /// DisplayStyle.None removes the dropdown from layout entirely rather than just making it
        /// invisible.
        /// </summary>
        public bool ShowVisibilityFilter
        {
            get => _showVisibilityFilter;
            set
            {
                _showVisibilityFilter = value;
                VisibilityFilterDropdown.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        /// <summary>
        /// Assigning moves the activity dropdown in or out of the category row and refreshes its
        /// label for the current selection.
        /// </summary>
        public string[] GalleryActivities
        {
            get => _galleryActivities;
            set
            {
                _galleryActivities = value;
                UpdateActivityDropdown();
            }
        }

        /// <summary>
        /// Assigning rebuilds every category radio button; the array must not be null, because
        /// RebuildMainCategories iterates it directly.
        /// </summary>
        public string[] MainCategories
        {
            get => _mainGalleryCategoryFilters;
            set
            {
                _mainGalleryCategoryFilters = value;
                RebuildMainCategories();
            }
        }
        
        #endregion

        #region Events

        /// <summary>
        /// Raised by the reset button; clearing the observable filters is left to subscribers.
        /// </summary>
        public event Action ResetFiltersRequested;
        public event Action LoadMoreModelsRequested;

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: named lookups and attribute references must be filled before the dropdown
        /// text is set, observables must exist before handlers subscribe, and GalleryItems must
        /// exist before UpdateResultText and UpdateLoadingState run at the end, since both read it.
        /// </summary>
        public HomeScreenGalleryTabViewComponent(
            VisualElement rootElement, 
            GalleryItemViewComponent.Factory galleryItemFactory,
            IScrollSettings scrollSettings)
        {
            RootElement = rootElement;
            ModelCountLabel = rootElement.Q<Label>(k_ModelCountLabelName);
            ResultDescriptionLabel = rootElement.Q<Label>(k_ResultDescriptionLabelName);
            ClearSearchButton = rootElement.Q<Button>(k_ClearSearchButtonName);
            ResetFiltersButton = rootElement.Q<Button>(k_ResetFiltersButtonName);
            VisibilityFilterDropdown = rootElement.Q<DropdownMenuButton>(k_VisibilityFilterDropdownName);
            PublishedFilterDropdown = rootElement.Q<DropdownMenuButton>(k_PublishedFilterDropdownName);
            NoResultsDisplay = rootElement.Q<VisualElement>(k_NoResultsDisplayName);
            SearchField = rootElement.Q<TextField>(k_SearchFieldName);
            // Used only to build the virtual list below; the list keeps its own reference to it.
            var galleryScrollView = rootElement.Q<ScrollView>(k_GalleryScrollViewName);

            // Populated the VisualElement variables by using attribute [VisualElementReferenceAttribute]
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
            
            // Setup observables
            SelectedCategoryNameFilter = new ObservableValue<string>(string.Empty);
            // Enums start at default, i.e. value 0, and the text lines below show its display
            // name; if 0 is not one of the mapped members the dropdown text is empty.
            SelectedVisibilityFilter = new ObservableValue<VisibilityFilter>();
            SelectedSortType = new ObservableValue<SortType>();
            SelectedSortOrder = new ObservableValue<SortOrder>();
            SelectedPublishedFilter = new ObservableValue<PublishedFilter>();
            SearchText = new ObservableValue<string>(string.Empty);
            
            // Setup initial state
            VisibilityFilterDropdown.Text = VisibilityFilterValueToDisplayName(SelectedVisibilityFilter.Value);
            SortDropdown.Text = SortTypeValueToDisplayName(SelectedSortType.Value);
            PublishedFilterDropdown.Text = PublishedFilterValueToDisplayName(SelectedPublishedFilter.Value);
            // Read before the dropdown callbacks and handlers are wired, so it holds the text
            // authored in the UXML.
            DropdownButtonInitialText = ActivityDropdownButton.Text;
            
            // Setup dropdowns
            ActivityDropdownButton.CreateMenuCallback = CreateActivityDropdownMenu;
            // Each callback builds a fresh menu from current state whenever its dropdown asks for
            // one.
            VisibilityFilterDropdown.CreateMenuCallback = CreateVisibilityFilterMenuCallback;
            SortDropdown.CreateMenuCallback = CreateSortMenuCallback;
            PublishedFilterDropdown.CreateMenuCallback = CreatePublishedFilterMenuCallback;
            
            // Register events
            SearchField.isDelayed = true;
            // With isDelayed set, UI Toolkit raises ChangeEvent only when the text is committed,
            // by Enter or losing focus, so SearchText changes once per query rather than on every
            // keystroke.
            SearchField.RegisterCallback<ChangeEvent<string>>(HandleSearchFieldValueChanged);
            ClearSearchButton.clicked += HandleClickClearSearchButton;
            ResetFiltersButton.clicked += HandleClickResetFiltersButton;
            LoadMoreResultsButton.clicked += HandleClickLoadMoreResultsButton;
            SelectedCategoryNameFilter.ValueChanged += HandleSelectedCategoryFilterValueChanged;
            SelectedVisibilityFilter.ValueChanged += HandleSelectedVisibilityFilterValueChanged;
            SelectedSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            SelectedPublishedFilter.ValueChanged += HandleSelectedPublishedFilterValueChanged;
            // SearchField and SearchText update each other; UI Toolkit fields send ChangeEvent
            // only when the new value differs, which stops the two from echoing back and forth.
            SearchText.ValueChanged += HandleSearchTextValueChanged;

            // Initialize the tab content
            _galleryItemFactory = galleryItemFactory;
            
            // The list creates item views on demand through CreateListViewItem and lays them out
            // with the sizing and spacing defined on HomeScreenView.
            GalleryItems = new WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent>(
                galleryScrollView,
                galleryScrollView.contentContainer,
                HomeScreenView.GalleryItemSizing,
                HomeScreenView.GalleryItemSpacingVector,
                CreateListViewItem,
                GalleryListTrailingSize);
            // Mouse wheel scroll distance comes from the injected scroll settings.
            GalleryItems.ScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            
            // Clear any contents in the scene
            CategoryGroupBox.Clear();

            // Waits for the first layout pass, since label widths are unknown until the tree has
            // been laid out.
            rootElement.RegisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);
            // Set up the text
            UpdateResultText();
            // Runs with the count still null, so the tab starts in the fetching state with the
            // load-more area visible.
            UpdateLoadingState();
        }
        
        #endregion
        
        #region Events

        private void HandleClickLoadMoreResultsButton()
        {
            // Only forwards the request; fetching more items and updating TotalModelCount or
            // IsLoadingModels is left to subscribers.
            LoadMoreModelsRequested?.Invoke();
        }

        private void HandleRootElementGeometryChanged(GeometryChangedEvent evt)
        {
            // Unregisters first so later resizes do not repeat the measurement; only radio buttons
            // present at the first layout get a fixed width.
            RootElement.UnregisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);
            // Forget starts the UniTask without awaiting it, since an event handler cannot be
            // async.
            FixRadioButtonSize().Forget();
        }
        /// <summary>
        /// Gives each category label a fixed width equal to its bold width, so a label keeps the
        /// same width whether or not a style later renders it bold and neighbouring buttons do not
        /// shift.
        /// </summary>
        private async Task FixRadioButtonSize()
        {
            // 1) Prepare: apply bold style to all RadioButton labels
            foreach (KeyValuePair<string, RadioButton> categoryRadioButton in _categoryRadioButtons)
            {
                // Q<Label>() with no name returns the first Label inside the radio button, which
                // holds its text.
                var label = categoryRadioButton.Value.Q<Label>();
                label.style.unityFontStyleAndWeight = FontStyle.Bold;
            }

            // Yields so layout can run with the bold font before widths are read; without it
            // label.layout would still report the regular width.
            await Task.Yield();

            // 2) Measure + restore per-button
            foreach (KeyValuePair<string, RadioButton> categoryRadioButton in _categoryRadioButtons)
            {
                var radioButton = categoryRadioButton.Value;
                var label = radioButton.Q<Label>();

                // capture bold-width
                label.style.width = label.layout.width;

                // restore native (unset) font style
                label.style.unityFontStyleAndWeight = StyleKeyword.Null;
            }
        }


        #endregion

        #region State Management

        /// <summary>
        /// Chooses text by state: null shows the fetching text, a positive count shows e.g.
        /// "&lt;b&gt;42 creations&lt;/b&gt;", and zero splits on whether a search is active. The
        /// description and clear-search button are only set in the zero branches, the one state
        /// where NoResultsDisplay is shown.
        /// </summary>
        private void UpdateResultText()
        {
            // For a null count, null == 0 is false, so while fetching the no-results panel stays
            // hidden and the scroll view stays visible.
            NoResultsDisplay.style.display = _totalModelCount == 0 ? DisplayStyle.Flex : DisplayStyle.None;
            GalleryItems.ScrollView.style.display = _totalModelCount == 0 ? DisplayStyle.None : DisplayStyle.Flex;

            if (!_totalModelCount.HasValue)
            {
                ModelCountLabel.text = TextTemplateResultCountInProgress;
            }
            else if (_totalModelCount > 0)
            {
                ModelCountLabel.text = string.Format(TextTemplateResultCountHasResults, _totalModelCount.Value);
            }
            else if (!string.IsNullOrEmpty(SearchText.Value))
            {
                // E.g. with search text "boat" the label reads 0 search results for "boat", and
                // the clear button appears because clearing the search is the likely way out.
                ModelCountLabel.text = string.Format(TextTemplateResultCountNoResultsWithSearch, SearchText.Value);
                ResultDescriptionLabel.text = string.Format(TextTemplateResultDescriptionNoResultsWithSearch, SearchText.Value);
                ClearSearchButton.style.display = DisplayStyle.Flex; 
            }
            else
            {
                // No search is active here, so the clear button is hidden and only the
                // reset-filters path remains.
                ModelCountLabel.text = TextTemplateResultCountNoResultsNoSearch;
                ResultDescriptionLabel.text = TextTemplateResultDescriptionNoResultsNoSearch;
                ClearSearchButton.style.display = DisplayStyle.None; 
            }
        }

        /// <summary>
        /// Examples: loading shows the area with the spinner and hides the button; not loading with
        /// a total of 100 and 40 items shows the button; 100 of 100 hides the whole area; a null
        /// total while not loading shows the button with no spinner.
        /// </summary>
        private void UpdateLoadingState()
        {
            // Parses as (loading or unknown total) ? true : comparison; the comparison is a lifted
            // nullable compare against the known total.
            bool showLoadMoreResults = _isLoadingModels || !_totalModelCount.HasValue
                ? true
                : GalleryItems.ItemCount < _totalModelCount;
            LoadMoreResultsElement.style.display = showLoadMoreResults
                ? DisplayStyle.Flex
                : DisplayStyle.None;
            LoadMoreResultsButton.style.display = _isLoadingModels
                ? DisplayStyle.None
                : DisplayStyle.Flex;
            
            ResultsLoadingSpinner.style.display = _isLoadingModels
                ? DisplayStyle.Flex
                : DisplayStyle.None;
        }

        #endregion

        #region Handlers

        private GalleryItemViewComponent CreateListViewItem()
        {
            // Called by the virtual list whenever it needs another item view; the factory's single
            // argument is passed as default.
            return _galleryItemFactory.Create(default);
        }
        
        /// <summary>
        /// Checks exactly the radio button whose name equals the new value and unchecks the rest. A
        /// name that matches none is treated as an activity: the dropdown shows it and gets the
        /// active class, e.g. "Racing" unchecks all main buttons and labels the dropdown "Racing".
        /// </summary>
        private void HandleSelectedCategoryFilterValueChanged(string oldValue, string newValue)
        {
            bool isMainCategory = false;
            foreach ((string categoryName, RadioButton radioButton) in _categoryRadioButtons)
            {
                bool isButtonMainCategory = categoryName == newValue;
                radioButton.value = isButtonMainCategory;
                if (isButtonMainCategory)
                {
                    isMainCategory = true;
                }
            }
            
            // Same rule as in UpdateActivityDropdown, applied here on each selection change.
            ActivityDropdownButton.Text = isMainCategory ? DropdownButtonInitialText : newValue;
            ActivityDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !isMainCategory);
        }

        private void HandleSelectedVisibilityFilterValueChanged(VisibilityFilter oldValue, VisibilityFilter newValue)
        {
            // Keeps the button text in step with the selection however it was changed, from the
            // menu or from outside code.
            VisibilityFilterDropdown.Text = VisibilityFilterValueToDisplayName(newValue);
        }
        
        private void HandleSelectedSortTypeValueChanged(SortType oldValue, SortType newValue)
        {
            SortDropdown.Text = SortTypeValueToDisplayName(newValue);
        }
        
        private void HandleSelectedPublishedFilterValueChanged(PublishedFilter oldValue, PublishedFilter newValue)
        {
            PublishedFilterDropdown.Text = PublishedFilterValueToDisplayName(newValue);
        }

        /// <summary>
        /// The text field cannot show null, so a null search maps to an empty field.
        /// </summary>
        private void HandleSearchTextValueChanged(string oldValue, string newValue)
        {
            SearchField.value = newValue ?? string.Empty;
        }

        private void HandleSearchFieldValueChanged(ChangeEvent<string> evt)
        {
            // Fires only for committed text because the field is delayed.
            SearchText.Value = evt.newValue;
        }

        private void HandleClickClearSearchButton()
        {
            // Setting the observable also empties the field through HandleSearchTextValueChanged.
            SearchText.Value = string.Empty;
        }
        
        private void HandleClickResetFiltersButton()
        {
            // Only forwards the click; resetting the observable filters is done by subscribers.
            ResetFiltersRequested?.Invoke();
        }

        #endregion
        
        #region Utility

        public static string VisibilityFilterValueToDisplayName(VisibilityFilter value)
        {
            // Any value not listed, including an undefined cast number, maps to an empty string;
            // the other mappings below follow the same rule.
            return value switch
            {
                VisibilityFilter.AllDesigns => VisibilityFilterAllDesignsDisplayName,
                VisibilityFilter.ForDisplayOnly => VisibilityFilterForDisplayOnlyDisplayName,
                VisibilityFilter.Downloadable => VisibilityFilterDownloadableDisplayName,
                _ => string.Empty,
            };
        }

        public static string SortTypeValueToDisplayName(SortType value)
        {
            return value switch
            {
                SortType.Likes => SortTypeLikesDisplayName,
                SortType.Views => SortTypeViewsDisplayName,
                SortType.Downloads => SortTypeDownloadsDisplayName,
                SortType.RecentlyLiked => SortTypeRecentlyLikedDisplayName,
                SortType.PublishDate => SortTypePublishDateDisplayName,
                _ => string.Empty,
            };
        }
        
        public static string SortOrderValueToDisplayName(SortOrder value)
        {
            return value switch
            {
                SortOrder.Ascending => SortOrderAscendingDisplayName,
                SortOrder.Descending => SortOrderDescendingDisplayName,
                _ => string.Empty,
            };
        }
        
        public static string PublishedFilterValueToDisplayName(PublishedFilter value)
        {
            return value switch
            {
                PublishedFilter.AnyTime => PublishedFilterAnyTimeDisplayName,
                PublishedFilter.Past24Hours => PublishedFilterPast24HoursDisplayName,
                PublishedFilter.PastWeek => PublishedFilterPastWeekDisplayName,
                PublishedFilter.PastMonth => PublishedFilterPastMonthDisplayName,
                _ => string.Empty,
            };
        }

        #endregion
        
        #region Category Dropdown Menu

        /// <summary>
        /// Clearing CategoryGroupBox also detaches the activity dropdown if it was a child, so the
        /// UpdateActivityDropdown call at the end re-adds it after the new buttons, keeping it last
        /// in the row.
        /// </summary>
        private void RebuildMainCategories()
        {
            // Clear previous children
            CategoryGroupBox.Clear();
            _categoryRadioButtons.Clear();

            foreach (string filterCategory in MainCategories)
            {
                // Create new button for each main category
                var categoryRadioButton = new RadioButton();
                // Starts checked if this category is already the selection, so a rebuild keeps the
                // current choice visible.
                categoryRadioButton.value = SelectedCategoryNameFilter.Value == filterCategory;
                categoryRadioButton.text = filterCategory;

                categoryRadioButton.AddToClassList(k_ClassNameCategoryRadioButton);
                // Lowercases the name and replaces only spaces, e.g. "Most Popular" gives
                // gallery-category-button--most-popular for per-category styling.
                categoryRadioButton.AddToClassList(k_ClassNameCategoryRadioButton + "--" + filterCategory.ToLower().Replace(' ', '-'));
                // Uses ClickEvent rather than value changes; since C# 5 each foreach iteration has
                // its own filterCategory, so every button sets its own name.
                categoryRadioButton.RegisterCallback<ClickEvent>(_ =>
                {
                    SelectedCategoryNameFilter.Value = filterCategory;
                });

                // Add category to the list for easy tracking
                CategoryGroupBox.Add(categoryRadioButton);
                // Indexer assignment, so a duplicate name replaces the earlier entry instead of
                // throwing.
                _categoryRadioButtons[filterCategory] = categoryRadioButton;
            }

            UpdateActivityDropdown();
        }

        /// <summary>
        /// Ensures the activity dropdown is in the category row only when activities exist, then
        /// refreshes its label and active class for the current selection.
        /// </summary>
        private void UpdateActivityDropdown()
        {
            // Show/hide Activities dropdown
            bool hasActivities = GalleryActivities != null && GalleryActivities.Length > 0;
            // Add reparents the button if it sits elsewhere; the parent check stops it being added
            // again when already in place.
            if (hasActivities && ActivityDropdownButton.parent != CategoryGroupBox)
            {
                CategoryGroupBox.Add(ActivityDropdownButton);
            }
            else if (!hasActivities && ActivityDropdownButton.parent != null)
            {
                // Removes it from whatever parent holds it, not only from CategoryGroupBox.
                ActivityDropdownButton.parent.Remove(ActivityDropdownButton);
            }
            
            // Set activity category dropdown name according to selected activity
            bool isMainCategory = _categoryRadioButtons.ContainsKey(SelectedCategoryNameFilter.Value);
            // An empty or unknown selection counts as not a main category, so the dropdown then
            // shows the selection itself as its text.
            ActivityDropdownButton.Text = isMainCategory ? DropdownButtonInitialText : SelectedCategoryNameFilter.Value;
            ActivityDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !isMainCategory);
        }

        #endregion

        #region Dropdown Menus

        /// <summary>
        /// With null activities the menu is returned empty; each item is checked when it equals the
        /// current selection.
        /// </summary>
        private IDropdown CreateActivityDropdownMenu()
        {
            var wrapper = new GenericDropdownMenuWrapper(ActivityDropdownButton, false);
            if (GalleryActivities != null)
            {
                foreach (string activity in GalleryActivities)
                {
                    // Picking an item writes the activity name into the shared category
                    // observable, which then unchecks the radio buttons through its change
                    // handler.
                    wrapper.AddItem(activity, SelectedCategoryNameFilter.Value == activity, () => SelectedCategoryNameFilter.Value = activity);
                }
            }
            
            return wrapper;
        }

        private IDropdown CreateVisibilityFilterMenuCallback()
        {
            // Choosing an entry goes through AddMenuItems with the observable it is given, and the
            // observable's ValueChanged handler updates the button text.
            var wrapper = new GenericDropdownMenuWrapper(VisibilityFilterDropdown, false);
            
            wrapper.AddDisabledItem(VisibilityFilterHeader);

            wrapper.AddMenuItems(
                SelectedVisibilityFilter,
                VisibilityFilterOrder, 
                VisibilityFilterValueToDisplayName);

            return wrapper;
        }

        /// <summary>
        /// One dropdown holds two sections, sort type and sort order, split by a separator; the
        /// button text shows only the sort type.
        /// </summary>
        private IDropdown CreateSortMenuCallback()
        {
            var wrapper = new GenericDropdownMenuWrapper(SortDropdown, false);

            wrapper.AddDisabledItem(SortTypeHeader);
            
            wrapper.AddMenuItems(
                SelectedSortType,
                SortTypeOrder, 
                SortTypeValueToDisplayName);
            
            wrapper.AddSeparator();
            
            wrapper.AddDisabledItem(SortOrderHeader);

            wrapper.AddMenuItems(
                SelectedSortOrder,
                SortOrderOrder, 
                SortOrderValueToDisplayName);

            return wrapper;
        }

        private IDropdown CreatePublishedFilterMenuCallback()
        {
            // Same pattern as the visibility menu, with the timeframe header and
            // PublishedFilterOrder.
            var wrapper = new GenericDropdownMenuWrapper(PublishedFilterDropdown, false);
            
            wrapper.AddDisabledItem(PublishedFilterHeader);

            wrapper.AddMenuItems(
                SelectedPublishedFilter,
                PublishedFilterOrder, 
                PublishedFilterValueToDisplayName);

            return wrapper;
        }

        #endregion
    }
}
