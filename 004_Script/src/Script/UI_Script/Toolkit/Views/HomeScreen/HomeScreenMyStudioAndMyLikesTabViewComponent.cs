/*
 * Drives a UI Toolkit panel with two tabs, one for the user's own models and one for liked models,
 * which share a single scroll view, one count label, one set of overlays and one row of filter
 * dropdowns. The constructor resolves element references, creates six observable filter values and
 * the two child tab components, and registers both tabs with a tab view. Picking a dropdown entry
 * sets an observable value, and its ValueChanged handler rewrites the dropdown text. Loading,
 * sign-in and per-tab model counts all feed UpdateResultDisplay, which toggles the overlays.
 * Switching tabs also runs UpdateTabDependentElements, and the sign-in, no-results and reset
 * actions are only raised as events for subscribers.
 */
using System;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Script.UI_Script.Toolkit.Controls;
using Script.UI_Script.Toolkit.Utility;
using Script.UI_Script.Toolkit.Views.Dropdown;
using Studio.NorveVik.Enums.Gallery;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class HomeScreenMyStudioAndMyLikesTabViewComponent : IHomeScreenMyStudioAndMyLikesTabViewComponent
    {
        /// <summary>
        /// Disabled first entry of the publish status menu; the display names below are chosen by
        /// PublishStatusValueToDisplayName.
        /// </summary>
        public const string PublishStatusHeader = "PUBLISH STATUS";
        public const string PublishStatusAllDisplayName = "All designs";
        public const string PublishStatusUnpublishedDisplayName = "Private";
        public const string PublishStatusStudioGalleryDisplayName = "Published";

        /// <summary>
        /// Used as the disabled header of the sort menu on both tabs, not only for the My Studio
        /// sort types.
        /// </summary>
        public const string MyModelsSortTypeHeader = "SORT BY";
        public const string MyModelsSortTypeCreationDateDisplayName = "Creation date";
        public const string MyModelsSortTypeModelNameDisplayName = "Model name";
        public const string MyModelsSortTypeModifiedDateDisplayName = "Modified date";

        /// <summary>
        /// Sets which publish statuses appear in the menu and in what order; an enum value missing
        /// here can still be set in code, but then shows as an empty string.
        /// </summary>
        public static readonly PublishStatus[] PublishStatusOrder =
        {
            PublishStatus.All,
            PublishStatus.Unpublished,
            PublishStatus.StudioGallery,
        };

        /// <summary>
        /// Sort choices offered only on the My Studio tab; the My Likes tab offers the gallery's
        /// SortTypeOrder instead.
        /// </summary>
        public static readonly MyModelsSortType[] MyModelsSortTypeOrder =
        {
            MyModelsSortType.CreationDate,
            MyModelsSortType.ModelName,
            MyModelsSortType.ModifiedDate,
        };

        /// <summary>
        /// The no-results, sign-in and action texts below are picked per tab in
        /// UpdateTabDependentElements.
        /// </summary>
        public const string NoResultsTextMyStudio = "You currently do not have any creations.";
        public const string NoResultsTextMyLikes = "You currently do not have any liked creations.";

        public const string SignInTextMyStudio = "To view your creations, sign in using your PriviNex account.";
        public const string SignInTextMyLikes = "To view your liked creations, sign in using your PriviNex account.";

        public const string NoResultsActionTextMyStudio = "Start building";
        public const string NoResultsActionTextMyLikes = "Browse Studio Gallery";

        public VisualElement RootElement { get; }

        /// <summary>
        /// These properties are filled by GetVisualElementReferences in the constructor and are
        /// then used without null checks. The publish status dropdown is shown only on My Studio,
        /// while visibility and publish date are shown only on My Likes.
        /// </summary>
        [VisualElementReference] public DropdownMenuButton PublishStatusDropdown { get; private set; }
        [VisualElementReference] public DropdownMenuButton VisibilityDropdown { get; private set; }
        [VisualElementReference] public DropdownMenuButton SortDropdown { get; private set; }
        [VisualElementReference] public DropdownMenuButton PublishDateDropdown { get; private set; }
        [VisualElementReference] public Label ModelCountLabel { get; private set; }
        [VisualElementReference] public Button MyStudioSignInButton { get; private set; }

        [VisualElementReference] public VisualElement NoResultsDisplay { get; private set; }
        [VisualElementReference] public Label NoResultsLabel { get; private set; }
        [VisualElementReference] public Button NoResultsActionButton { get; private set; }
        [VisualElementReference] public Button ResetFiltersButton { get; private set; }

        [VisualElementReference] public VisualElement NotLoggedInDisplay { get; private set; }
        [VisualElementReference] public Label NotLoggedInLabel { get; private set; }
        [VisualElementReference] public VisualElement LoadingDisplay { get; private set; }

        /// <summary>
        /// A single scroll view passed to both child tabs, so their items share one list area that
        /// is hidden while signed out.
        /// </summary>
        [VisualElementReference] public ScrollView MyStudioModelScrollView { get; private set; }

        [VisualElementReference]
        public Button MyStudioModelsTabButton { get; private set; }

        [VisualElementReference]
        public Button MyLikedModelsTabButton { get; private set; }

        [VisualElementReference]
        public VisualElement MyStudioModelsTabRoot { get; private set; }

        [VisualElementReference]
        public VisualElement MyLikedModelsTabRoot { get; private set; }

        /// <summary>
        /// New values start at each enum's default. PublishStatus and MyModelsSortType serve My
        /// Studio, while Visibility, SortType and PublishedFilter serve My Likes. SortOrder is
        /// shared by both tabs and has no handler here, so changing it does not alter any dropdown
        /// text.
        /// </summary>
        public IObservableValue<PublishStatus> SelectedPublishStatus { get; }
        public IObservableValue<VisibilityFilter> SelectedVisibilityFilter { get; }
        public IObservableValue<MyModelsSortType> SelectedMyModelsSortType { get; }
        public IObservableValue<SortType> SelectedSortType { get; }
        public IObservableValue<SortOrder> SelectedSortOrder { get; }
        public IObservableValue<PublishedFilter> SelectedPublishedFilter { get; }

        public HomeScreenMyStudioTabViewComponent MyStudioTab { get; }
        public HomeScreenMyLikesTabViewComponent MyLikesTab { get; }

        public TabViewComponent<HomeScreenMyStudioAndMyLikesTab> TabView { get; }
        /// <summary>
        /// Explicit interface members hand out the concrete children and tab view under their
        /// interface types.
        /// </summary>
        IHomeScreenMyStudioTabViewComponent IHomeScreenMyStudioAndMyLikesTabViewComponent.MyStudioTab => MyStudioTab;
        IHomeScreenMyLikesTabViewComponent IHomeScreenMyStudioAndMyLikesTabViewComponent.MyLikesTab => MyLikesTab;
        ITabViewComponent<HomeScreenMyStudioAndMyLikesTab> IHomeScreenMyStudioAndMyLikesTabViewComponent.TabView => TabView;

        /// <summary>
        /// Passed to the tab view as the class for the active tab button, with "tab--inactive" used
        /// for the others.
        /// </summary>
        public const string ActiveTabButtonClass = "gallery-category-button--active";

        private bool _isLoadingModels;

        /// <summary>
        /// The equality guard skips redundant refreshes. A real change recomputes the overlays and
        /// is forwarded only to the My Likes tab, not the My Studio tab.
        /// </summary>
        public bool IsLoadingModels
        {
            get => _isLoadingModels;
            set
            {
                if (_isLoadingModels == value)
                {
                    return;
                }

                _isLoadingModels = value;
                UpdateResultDisplay();
                MyLikesTab.IsLoading = value;
            }
        }

        private bool _isLoggedIn;

        /// <summary>
        /// A change refreshes only the overlays and count label; the tab-dependent texts do not
        /// depend on sign-in state.
        /// </summary>
        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set
            {
                if (_isLoggedIn == value)
                {
                    return;
                }

                _isLoggedIn = value;
                UpdateResultDisplay();
            }
        }

        /// <summary>
        /// Raised by the matching button handlers; this class does nothing else in response.
        /// </summary>
        public event Action LoginButtonPressed;
        public event Action NoResultsActionRequested;
        public event Action ResetFiltersRequested;

        /// <summary>
        /// Steps run in dependency order: element references first, then the observables and child
        /// tabs, then the tab view, initial texts, handlers and a first refresh. If no tab is
        /// current yet, UpdateResultDisplay returns early and the tab-dependent texts become empty
        /// strings.
        /// </summary>
        public HomeScreenMyStudioAndMyLikesTabViewComponent(
            VisualElement rootElement,
            MyStudioItemViewComponent.Factory myStudioItemFactory,
            GalleryItemViewComponent.Factory galleryItemFactory,
            IScrollSettings scrollSettings
        )
        {
            RootElement = rootElement;
            // Must come before every later step, since they all read the referenced properties.
            this.GetVisualElementReferences(rootElement);

            SelectedPublishStatus = new ObservableValue<PublishStatus>();
            SelectedVisibilityFilter = new ObservableValue<VisibilityFilter>();
            SelectedMyModelsSortType = new ObservableValue<MyModelsSortType>();
            SelectedSortType = new ObservableValue<SortType>();
            SelectedSortOrder = new ObservableValue<SortOrder>();
            SelectedPublishedFilter = new ObservableValue<PublishedFilter>();

            // Both children receive the same scroll view; each also gets its own tab root and item
            // factory.
            MyStudioTab = new HomeScreenMyStudioTabViewComponent(MyStudioModelsTabRoot,
                MyStudioModelScrollView,
                myStudioItemFactory);

            MyLikesTab = new HomeScreenMyLikesTabViewComponent(MyLikedModelsTabRoot,
                MyStudioModelScrollView,
                galleryItemFactory);

            // Tabs must be added before CurrentTabChanged is subscribed below, and before the
            // final refresh reads CurrentTab.
            TabView = new TabViewComponent<HomeScreenMyStudioAndMyLikesTab>(
                null,
                "tab--inactive",
                ActiveTabButtonClass
            );
            TabView.AddTab(HomeScreenMyStudioAndMyLikesTab.MyStudio,
                MyStudioModelsTabButton,
                MyStudioModelsTabRoot);
            TabView.AddTab(HomeScreenMyStudioAndMyLikesTab.MyLikes,
                MyLikedModelsTabButton,
                MyLikedModelsTabRoot);
            // Switching tabs swaps the dropdowns and texts for the new tab, and refreshes counts
            // and overlays from the new tab's count source.
            TabView.CurrentTabChanged += _ => { UpdateTabDependentElements(); UpdateResultDisplay(); };

            // Initial dropdown texts are set directly from the default values, because the
            // ValueChanged handlers are subscribed only afterwards.
            PublishStatusDropdown.Text = PublishStatusValueToDisplayName(SelectedPublishStatus.Value);
            VisibilityDropdown.Text = HomeScreenGalleryTabViewComponent.VisibilityFilterValueToDisplayName(SelectedVisibilityFilter.Value);
            SortDropdown.Text = MyModelsSortTypeValueToDisplayName(SelectedMyModelsSortType.Value);
            PublishDateDropdown.Text = HomeScreenGalleryTabViewComponent.PublishedFilterValueToDisplayName(SelectedPublishedFilter.Value);

            // Each callback builds a fresh wrapper per call, so the sort menu reflects whichever
            // tab is current when it opens.
            PublishStatusDropdown.CreateMenuCallback = CreatePublishStatusMenuCallback;
            VisibilityDropdown.CreateMenuCallback = CreateVisibilityMenuCallback;
            SortDropdown.CreateMenuCallback = CreateSortMenuCallback;
            PublishDateDropdown.CreateMenuCallback = CreatePublishedMenuCallback;

            MyStudioSignInButton.clicked += HandleClickSignInButton;
            SelectedPublishStatus.ValueChanged += HandleSelectedPublishStatusValueChanged;
            SelectedVisibilityFilter.ValueChanged += HandleSelectedVisibilityFilterValueChanged;
            SelectedMyModelsSortType.ValueChanged += HandleSelectedMyModelsSortTypeValueChanged;
            SelectedSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            SelectedPublishedFilter.ValueChanged += HandleSelectedPublishedFilterValueChanged;

            // The two count sources differ in type: My Studio reports a plain int item count,
            // while My Likes holds a nullable total in which null means not yet known.
            MyStudioTab.MyStudioItems.ItemCountChanged += HandleMyStudioItemsItemCountChanged;
            MyLikesTab.TotalModelCount.ValueChanged += HandleMyLikesTabTotalModelCountValueChanged;

            NoResultsActionButton.clicked += HandleClickNoResultsActionButton;
            ResetFiltersButton.clicked += HandleClickResetFiltersButton;

            // Sets the shared list's wheel step from the injected settings.
            MyStudioModelScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;

            // Handled once: the handler unregisters itself on the first geometry event, when the
            // tab labels first have a computed layout.
            rootElement.RegisterCallback<GeometryChangedEvent>(OnRootElementGeometryChanged);

            UpdateResultDisplay();
            UpdateTabDependentElements();
        }

        /// <summary>
        /// Unregistering first keeps later layout changes from fixing the label widths again at
        /// their current weight.
        /// </summary>
        private void OnRootElementGeometryChanged(GeometryChangedEvent _)
        {
            RootElement.UnregisterCallback<GeometryChangedEvent>(OnRootElementGeometryChanged);
            FixTabButtonSize().Forget();
        }

        /// <summary>
        /// Temporarily makes both tab labels bold, waits a frame so layout measures them, then pins
        /// each label's width to that bold width. Clearing the inline font style afterwards lets
        /// the stylesheet decide the weight while the width stays as wide as the bold rendering.
        /// </summary>
        private async UniTask FixTabButtonSize()
        {
            Label myStudioModelsLabel = MyStudioModelsTabButton.Q<Label>();
            Label myLikedModelsLabel = MyLikedModelsTabButton.Q<Label>();

            myStudioModelsLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
            myLikedModelsLabel.style.unityFontStyleAndWeight = FontStyle.Bold;

            // Without this yield, layout.width would still hold the width measured before the bold
            // style was applied.
            await UniTask.Yield();

            myStudioModelsLabel.style.width = myStudioModelsLabel.layout.width;
            // StyleKeyword.Null removes the inline value instead of setting a new one.
            myStudioModelsLabel.style.unityFontStyleAndWeight = StyleKeyword.Null;
            myLikedModelsLabel.style.width = myLikedModelsLabel.layout.width;
            myLikedModelsLabel.style.unityFontStyleAndWeight = StyleKeyword.Null;
        }

        /// <summary>
        /// Shows only the current tab's dropdowns and fills the shared label, button and sort
        /// dropdown with that tab's texts. A null tab yields empty strings, and any other tab value
        /// throws.
        /// </summary>
        private void UpdateTabDependentElements()
        {
            var publicStatusDropdownVisible =
                TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyStudio;
            var showDropdownVisible =
                TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyLikes;
            var timeframeDropdownVisible =
                TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyLikes;

            PublishStatusDropdown.style.display = publicStatusDropdownVisible
                ? DisplayStyle.Flex
                : DisplayStyle.None;
            VisibilityDropdown.style.display = showDropdownVisible
                ? DisplayStyle.Flex
                : DisplayStyle.None;
            PublishDateDropdown.style.display = timeframeDropdownVisible
                ? DisplayStyle.Flex
                : DisplayStyle.None;

            NoResultsLabel.text = TabView.CurrentTab switch
            {
                HomeScreenMyStudioAndMyLikesTab.MyStudio => NoResultsTextMyStudio,
                HomeScreenMyStudioAndMyLikesTab.MyLikes => NoResultsTextMyLikes,
                null => string.Empty,
                _ => throw new ArgumentOutOfRangeException()
            };

            NoResultsActionButton.text = TabView.CurrentTab switch
            {
                HomeScreenMyStudioAndMyLikesTab.MyStudio => NoResultsActionTextMyStudio,
                HomeScreenMyStudioAndMyLikesTab.MyLikes => NoResultsActionTextMyLikes,
                null => string.Empty,
                _ => throw new ArgumentOutOfRangeException()
            };

            NotLoggedInLabel.text = TabView.CurrentTab switch
            {
                HomeScreenMyStudioAndMyLikesTab.MyStudio => SignInTextMyStudio,
                HomeScreenMyStudioAndMyLikesTab.MyLikes => SignInTextMyLikes,
                null => string.Empty,
                _ => throw new ArgumentOutOfRangeException()
            };

            // Both tabs share one sort dropdown, so its text is taken from the current tab's own
            // sort value: a My Models sort type or a gallery sort type.
            SortDropdown.Text = TabView.CurrentTab switch
            {
                HomeScreenMyStudioAndMyLikesTab.MyStudio =>
                    MyModelsSortTypeValueToDisplayName(SelectedMyModelsSortType.Value),
                HomeScreenMyStudioAndMyLikesTab.MyLikes =>
                    HomeScreenGalleryTabViewComponent.SortTypeValueToDisplayName(SelectedSortType.Value),
                null => string.Empty,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Does nothing until a tab is current. For example, when signed in, not loading and My
        /// Likes reports 0, the label reads "0 creations" in bold, the no-results overlay shows and
        /// loading is hidden. A total of 1234 shows as "1,234 creations" under a culture with comma
        /// grouping.
        /// </summary>
        private void UpdateResultDisplay()
        {
            if (TabView.CurrentTab == null)
            {
                return;
            }

            int? modelCount = TabView.CurrentTab switch
            {
                HomeScreenMyStudioAndMyLikesTab.MyStudio => MyStudioTab.MyStudioItems.ItemCount,
                HomeScreenMyStudioAndMyLikesTab.MyLikes => MyLikesTab.TotalModelCount.Value,
                _ => throw new ArgumentOutOfRangeException()
            };
            // An unknown count counts as loading, even when IsLoadingModels is false.
            bool loadingNow = IsLoadingModels || modelCount == null;
            ModelCountLabel.text = loadingNow
                ? "Fetching creations..."
                : $"<b>{modelCount:N0} creations</b>";

            // When signed out, all four checks leave only the not-logged-in overlay visible, with
            // the loading, no-results and list areas hidden. The count label is still updated.
            LoadingDisplay.style.display = _isLoggedIn && loadingNow
                ? DisplayStyle.Flex
                : DisplayStyle.None;
            // `is 0` is false for null, so an unknown count never shows the no-results overlay.
            NoResultsDisplay.style.display = _isLoggedIn && modelCount is 0 && !loadingNow
                ? DisplayStyle.Flex
                : DisplayStyle.None;
            NotLoggedInDisplay.style.display = _isLoggedIn
                ? DisplayStyle.None
                : DisplayStyle.Flex;
            MyStudioModelScrollView.style.display = _isLoggedIn
                ? DisplayStyle.Flex
                : DisplayStyle.None;
        }

        private void HandleClickNoResultsActionButton()
        {
            NoResultsActionRequested?.Invoke();
        }

        private void HandleClickResetFiltersButton()
        {
            ResetFiltersRequested?.Invoke();
        }

        /// <summary>
        /// The old and new values are ignored; the display is recomputed from the current tab's
        /// source, whichever tab raised the change.
        /// </summary>
        private void HandleMyStudioItemsItemCountChanged(int oldValue, int newValue)
        {
            UpdateResultDisplay();
        }

        private void HandleMyLikesTabTotalModelCountValueChanged(int? oldValue, int? newValue)
        {
            UpdateResultDisplay();
        }

        /// <summary>
        /// Updated regardless of tab, because this dropdown's text never depends on the tab, only
        /// its visibility does.
        /// </summary>
        private void HandleSelectedPublishStatusValueChanged(PublishStatus _, PublishStatus newValue)
        {
            PublishStatusDropdown.Text = PublishStatusValueToDisplayName(newValue);
        }

        private void HandleSelectedVisibilityFilterValueChanged(VisibilityFilter _, VisibilityFilter newValue)
        {
            VisibilityDropdown.Text = HomeScreenGalleryTabViewComponent.VisibilityFilterValueToDisplayName(newValue);
        }

        /// <summary>
        /// Skipped on My Likes, where the shared dropdown shows the gallery sort. The next switch
        /// to My Studio sets the text through UpdateTabDependentElements.
        /// </summary>
        private void HandleSelectedMyModelsSortTypeValueChanged(MyModelsSortType _, MyModelsSortType newValue)
        {
            if (TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyStudio)
            {
                SortDropdown.Text = MyModelsSortTypeValueToDisplayName(newValue);
            }
        }

        /// <summary>
        /// Mirror of the handler above for the My Likes tab.
        /// </summary>
        private void HandleSelectedSortTypeValueChanged(SortType _, SortType newValue)
        {
            if (TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyLikes)
            {
                SortDropdown.Text = HomeScreenGalleryTabViewComponent.SortTypeValueToDisplayName(newValue);
            }
        }

        private void HandleSelectedPublishedFilterValueChanged(PublishedFilter _, PublishedFilter newValue)
        {
            PublishDateDropdown.Text = HomeScreenGalleryTabViewComponent.PublishedFilterValueToDisplayName(newValue);
        }

        /// <summary>
        /// Builds the menu as a disabled header followed by one item per value in
        /// PublishStatusOrder, bound to SelectedPublishStatus.
        /// </summary>
        private IDropdown CreatePublishStatusMenuCallback()
        {
            var wrapper = new GenericDropdownMenuWrapper(PublishStatusDropdown);
            wrapper.AddDisabledItem(PublishStatusHeader);
            wrapper.AddMenuItems(SelectedPublishStatus, PublishStatusOrder, PublishStatusValueToDisplayName);
            return wrapper;
        }

        /// <summary>
        /// Uses the gallery tab's visibility order and names, so both screens list the same
        /// choices.
        /// </summary>
        private IDropdown CreateVisibilityMenuCallback()
        {
            var visibilityMenuWrapper = new GenericDropdownMenuWrapper(VisibilityDropdown);
            visibilityMenuWrapper.AddDisabledItem("SHOW");
            visibilityMenuWrapper.AddMenuItems(SelectedVisibilityFilter,
                HomeScreenGalleryTabViewComponent.VisibilityFilterOrder,
                HomeScreenGalleryTabViewComponent.VisibilityFilterValueToDisplayName);
            return visibilityMenuWrapper;
        }

        /// <summary>
        /// The else branch covers both My Likes and a null tab. Either way, the sort section is
        /// followed by a separator and an ORDER section bound to the shared SelectedSortOrder.
        /// </summary>
        private IDropdown CreateSortMenuCallback()
        {
            var wrapper = new GenericDropdownMenuWrapper(SortDropdown);
            if (TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyStudio)
            {
                wrapper.AddDisabledItem(MyModelsSortTypeHeader);
                wrapper.AddMenuItems(SelectedMyModelsSortType,
                    MyModelsSortTypeOrder,
                    MyModelsSortTypeValueToDisplayName);
            }
            else
            {
                wrapper.AddDisabledItem(MyModelsSortTypeHeader);
                wrapper.AddMenuItems(SelectedSortType,
                    HomeScreenGalleryTabViewComponent.SortTypeOrder,
                    HomeScreenGalleryTabViewComponent.SortTypeValueToDisplayName);
            }

            wrapper.AddSeparator();
            wrapper.AddDisabledItem("ORDER");
            wrapper.AddMenuItems(SelectedSortOrder,
                HomeScreenGalleryTabViewComponent.SortOrderOrder,
                HomeScreenGalleryTabViewComponent.SortOrderValueToDisplayName);
            return wrapper;
        }

        /// <summary>
        /// The publish date dropdown lists the gallery's published-filter choices under a TIMEFRAME
        /// header.
        /// </summary>
        private IDropdown CreatePublishedMenuCallback()
        {
            var wrapper = new GenericDropdownMenuWrapper(PublishDateDropdown);
            wrapper.AddDisabledItem("TIMEFRAME");
            wrapper.AddMenuItems(SelectedPublishedFilter,
                HomeScreenGalleryTabViewComponent.PublishedFilterOrder,
                HomeScreenGalleryTabViewComponent.PublishedFilterValueToDisplayName);
            return wrapper;
        }

        private void HandleClickSignInButton()
        {
            LoginButtonPressed?.Invoke();
        }

        /// <summary>
        /// Unknown values map to an empty string rather than throwing, unlike the tab switches
        /// above.
        /// </summary>
        public static string PublishStatusValueToDisplayName(PublishStatus value)
        {
            return value switch
            {
                PublishStatus.All => PublishStatusAllDisplayName,
                PublishStatus.Unpublished => PublishStatusUnpublishedDisplayName,
                PublishStatus.StudioGallery => PublishStatusStudioGalleryDisplayName,

                _ => string.Empty,
            };
        }

        /// <summary>
        /// Same mapping scheme as PublishStatusValueToDisplayName, with an empty string for values
        /// not listed.
        /// </summary>
        public static string MyModelsSortTypeValueToDisplayName(MyModelsSortType value)
        {
            return value switch
            {
                MyModelsSortType.CreationDate => MyModelsSortTypeCreationDateDisplayName,
                MyModelsSortType.ModelName => MyModelsSortTypeModelNameDisplayName,
                MyModelsSortType.ModifiedDate => MyModelsSortTypeModifiedDateDisplayName,

                _ => string.Empty
            };
        }

        /// <summary>
        /// Zenject factory whose Create takes the root VisualElement; the other constructor
        /// parameters are resolved from the container.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenMyStudioAndMyLikesTabViewComponent>
        {
        }
    }
}
