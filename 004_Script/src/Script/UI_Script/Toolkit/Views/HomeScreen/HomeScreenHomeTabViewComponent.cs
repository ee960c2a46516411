/*
 * Wraps an already-built UI Toolkit tree for the home tab, finding every named element once in the
 * constructor and exposing them as typed components. Five content sections (recent files, likes,
 * staff picks, featured, LEGO sets) each get a list component and a horizontal scroll-buttons
 * component, built by the two static helpers from sub-elements with the same names inside each
 * section root. The visibility properties switch a section's display between Flex and None, and
 * showing or hiding LEGO sets also resets that header's tooltip from the login state at that
 * moment. Clicks on the staff-pick, liked and LEGO-set "more" buttons are re-raised as events, and
 * ScrollPosition reads and writes the vertical offset of the outer scroll view.
 */
using System;
using Script.Services;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class HomeScreenHomeTabViewComponent : IHomeScreenHomeTabViewComponent
    {
        /// <summary>
        /// Looked up directly under the root element and handed to the tutorial banner component.
        /// </summary>
        private const string k_TutorialBannerRootName = "HomeScreen_TutorialSection";

        /// <summary>
        /// Section roots are queried from the tab's root element; the sub-element names further
        /// down are then searched only inside one section, so every section can reuse them.
        /// </summary>
        private const string k_RecentFileRootName = "HomeScreen_RecentSection";
        private const string k_LikeRootName = "HomeScreen_LikesSection";
        private const string k_StaffPickRootName = "HomeScreen_StaffPicksSection";
        private const string k_FeaturedRootName = "HomeScreen_FeaturedSection";
        private const string k_LEGOSetRootName = "HomeScreen_LEGOSetSection";
        /// <summary>
        /// Searched only inside the LEGO set section, not the whole tab.
        /// </summary>
        private const string k_LEGOSet_HeaderRootName = "Header";

        private const string k_HomeTabScrollViewName = "HomeTabScrollView";

        /// <summary>
        /// Shared by every section: Q returns the first descendant with the name, so each section
        /// root must hold its own copy of these elements.
        /// </summary>
        private const string k_ContentListName = "ContentList";
        private const string k_ScrollRightButtonName = "ScrollRightButton";
        private const string k_ScrollRightHideElementName = "ScrollRight";
        private const string k_ScrollLeftButtonName = "ScrollLeftButton";
        private const string k_ScrollLeftHideElementName = "ScrollLeft";
        private const string k_InnerScrollViewName = "ScrollView";
        private const string k_MoreButtonName = "MoreButton";

        /// <summary>
        /// Read only when ShowLEGOSetItems is assigned, to choose the header tooltip text.
        /// </summary>
        private readonly IPriviNexLoginService _loginService;

        public VisualElement RootElement { get; }

        public Button MoreStaffPicksButton { get; }
        public Button MoreLikedItemsButton { get; }
        public Button MoreLEGOSetsButton { get; }

        public ScrollView HomeTabScrollView { get; }

        public VisualElement LikedItemsRootElement { get; }
        public VisualElement StaffPicksRootElement { get; }
        public VisualElement FeaturedItemsRootElement { get; }
        public VisualElement LEGOSetItemsRootElement { get; }
        public VisualElement LEGOSetHeaderRootElement { get; }

        public ITutorialBannerViewComponent TutorialBannerViewComponent { get; }

        /// <summary>
        /// Explicit interface members hand out the concrete list components through the interface's
        /// list type, while the public properties below keep the concrete ListViewComponent type
        /// for callers in this assembly.
        /// </summary>
        IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent> IHomeScreenHomeTabViewComponent.StaffPickItems => StaffPickItems;
        IListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent>
            IHomeScreenHomeTabViewComponent.RecentFileItems => RecentFileItems;

        IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent> IHomeScreenHomeTabViewComponent.LikedItems => LikedItems;
        IListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent> IHomeScreenHomeTabViewComponent.FeaturedItems => FeaturedItems;
        IListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent> IHomeScreenHomeTabViewComponent.LEGOSetItems => LEGOSetItems;

        /// <summary>
        /// Setting always resets the horizontal offset to 0; for example, assigning 250 gives
        /// scrollOffset (0, 250), and reading then returns 250.
        /// </summary>
        public float ScrollPosition
        {
            get => HomeTabScrollView.scrollOffset.y;
            set => HomeTabScrollView.scrollOffset = new Vector2(0, value);
        }

        /// <summary>
        /// The getter returns the last assigned value, not the element's real display style, so
        /// before the first assignment it reads false whatever the UXML shows.
        /// </summary>
        private bool _showLikedItems;
        public bool ShowLikedItems
        {
            get => _showLikedItems;
            set
            {
                _showLikedItems = value;
                LikedItemsRootElement.style.display = new StyleEnum<DisplayStyle>(_showLikedItems ? DisplayStyle.Flex : DisplayStyle.None);
            }
        }

        private bool _showStaffPicks;
        public bool ShowStaffPicks
        {
            get => _showStaffPicks;
            set
            {
                _showStaffPicks = value;
                StaffPicksRootElement.style.display = new StyleEnum<DisplayStyle>(_showStaffPicks ? DisplayStyle.Flex : DisplayStyle.None);
            }
        }

        private bool _showFeaturedItems;
        public bool ShowFeaturedItems
        {
            get => _showFeaturedItems;
            set
            {
                _showFeaturedItems = value;
                FeaturedItemsRootElement.style.display = new StyleEnum<DisplayStyle>(_showFeaturedItems ? DisplayStyle.Flex : DisplayStyle.None);
            }
        }

        private bool _showLEGOSetItems;

        /// <summary>
        /// Unlike the other section toggles, this also refreshes the header tooltip, so the text
        /// matches the login state at each assignment; a later login or logout does not change it
        /// until the property is set again.
        /// </summary>
        public bool ShowLEGOSetItems
        {
            get => _showLEGOSetItems;
            set
            {
                _showLEGOSetItems = value;

                // Runs before the display change, so the tooltip is already correct when the
                // section becomes visible.
                UpdateBuildLEGOSetHeaderTooltip();

                LEGOSetItemsRootElement.style.display = new StyleEnum<DisplayStyle>(_showLEGOSetItems ? DisplayStyle.Flex : DisplayStyle.None);
            }
        }

        public ListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent, GalleryItemViewComponent> StaffPickItems { get; }
        public ListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent, RecentFileItemViewComponent> RecentFileItems { get; }

        public ListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent, GalleryItemViewComponent> LikedItems { get; }
        public ListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent, FeaturedItemViewComponent> FeaturedItems { get; }
        public ListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent, LEGOSetItemViewComponent> LEGOSetItems { get; }

        /// <summary>
        /// One component per section, each bound to that section's inner ScrollView, ContentList
        /// and left/right buttons.
        /// </summary>
        public ScrollButtonsViewComponent RecentFilesScrollButtons { get; }
        public ScrollButtonsViewComponent LikesScrollButtons { get; }
        public ScrollButtonsViewComponent FeaturedScrollButtons { get; }
        public ScrollButtonsViewComponent LEGOSetScrollButtons { get; }
        public ScrollButtonsViewComponent StaffPicksScrollButtons { get; }

        public event Action ViewMoreStaffPicksButtonPressed;
        public event Action ViewMoreLikedItemsButtonPressed;
        public event Action ViewMoreLEGOSetsButtonPressed;

        /// <summary>
        /// All element lookups happen here; a name absent from the tree makes Q return null, and
        /// the first member access on it (such as AddManipulator or clicked +=) throws.
        /// </summary>
        public HomeScreenHomeTabViewComponent(VisualElement rootElement,
            GalleryItemViewComponent.Factory galleryItemFactory,
            RecentFileItemViewComponent.Factory recentItemFactory,
            FeaturedItemViewComponent.Factory featuredItemFactory,
            LEGOSetItemViewComponent.Factory legoSetItemFactory,
            IScrollSettings scrollSettings,
            IPriviNexLoginService loginService,
            ITooltipService tooltipService)
        {
            _loginService = loginService;

            RootElement = rootElement;

            // LEGOSetItemsRootElement has to be assigned before the header query below, which
            // searches inside it.
            StaffPicksRootElement = rootElement.Q<VisualElement>(k_StaffPickRootName);
            LikedItemsRootElement = rootElement.Q<VisualElement>(k_LikeRootName);
            var recentFilesRootElement = rootElement.Q<VisualElement>(k_RecentFileRootName);
            FeaturedItemsRootElement = rootElement.Q<VisualElement>(k_FeaturedRootName);
            LEGOSetItemsRootElement = rootElement.Q<VisualElement>(k_LEGOSetRootName);
            LEGOSetHeaderRootElement = LEGOSetItemsRootElement.Q<VisualElement>(k_LEGOSet_HeaderRootName);
            // The manipulator only gets the tooltip service; the tooltip text itself is set by
            // UpdateBuildLEGOSetHeaderTooltip.
            LEGOSetHeaderRootElement.AddManipulator(new TooltipManipulator(tooltipService));

            // Staff picks and liked items use the same gallery item factory and item types, so
            // both sections build identical item views.
            StaffPickItems = CreateListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent, GalleryItemViewComponent>
                (StaffPicksRootElement, galleryItemFactory);
            RecentFileItems = CreateListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent, RecentFileItemViewComponent>
                (recentFilesRootElement, recentItemFactory);
            LikedItems = CreateListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent, GalleryItemViewComponent>
                (LikedItemsRootElement, galleryItemFactory);
            FeaturedItems = CreateListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent, FeaturedItemViewComponent>
                (FeaturedItemsRootElement, featuredItemFactory);
            LEGOSetItems = CreateListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent, LEGOSetItemViewComponent>
                (LEGOSetItemsRootElement, legoSetItemFactory);

            // The recent-files root is kept only as a local because no other member of this class
            // uses it after construction.
            RecentFilesScrollButtons = CreateScrollButtonsViewComponent(recentFilesRootElement);
            LikesScrollButtons = CreateScrollButtonsViewComponent(LikedItemsRootElement);
            FeaturedScrollButtons = CreateScrollButtonsViewComponent(FeaturedItemsRootElement);
            LEGOSetScrollButtons = CreateScrollButtonsViewComponent(LEGOSetItemsRootElement);
            StaffPicksScrollButtons = CreateScrollButtonsViewComponent(StaffPicksRootElement);

            var tutorialBannerRootElement = rootElement.Q<VisualElement>(k_TutorialBannerRootName);
            TutorialBannerViewComponent = new TutorialBannerViewComponent(tutorialBannerRootElement);

            HomeTabScrollView = rootElement.Q<ScrollView>(k_HomeTabScrollViewName);
            HomeTabScrollView.DisallowChildScrolling();
            // Scroll speed is read once; later changes to the settings object do not reach this
            // scroll view.
            HomeTabScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;

            // Each More button is found inside its own section root; the recent-files and featured
            // sections get no More button or event here.
            MoreStaffPicksButton = StaffPicksRootElement.Q<Button>(k_MoreButtonName);
            MoreStaffPicksButton.clicked += HandleMoreStaffPicksButtonClicked;
            MoreStaffPicksButton.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link));

            MoreLikedItemsButton = LikedItemsRootElement.Q<Button>(k_MoreButtonName);
            MoreLikedItemsButton.clicked += HandleMoreLikedItemsButtonClicked;
            MoreLikedItemsButton.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link));

            MoreLEGOSetsButton = LEGOSetItemsRootElement.Q<Button>(k_MoreButtonName);
            MoreLEGOSetsButton.clicked += HandleMoreLEGOSetsButtonClicked;
            MoreLEGOSetsButton.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link));
        }

        /// <summary>
        /// Finds the section's ContentList and builds a list component over it with the given
        /// factory; the constraints require item data that supports equality and a concrete item
        /// class that implements the abstract item interface plus the toolkit and data view
        /// interfaces.
        /// </summary>
        private static ListViewComponent<TItemData, TItemAbstract, TItemConcrete> CreateListViewComponent<TItemData, TItemAbstract, TItemConcrete>(
            VisualElement rootElement, IFactory<TItemData, TItemConcrete> itemFactory) where TItemData : IEquatable<TItemData> where TItemConcrete : class, TItemAbstract, IToolkitViewComponent, IDataViewComponent<TItemData>
        {
            var contentListRootElement = rootElement.Q<VisualElement>(k_ContentListName);
            var listViewComponent = new ListViewComponent<TItemData, TItemAbstract, TItemConcrete>(contentListRootElement, itemFactory);
            return listViewComponent;
        }

        /// <summary>
        /// Collects the section's inner ScrollView, both scroll buttons, both hide elements and the
        /// ContentList, then builds a horizontal scroll-buttons component with a fixed 0.1f
        /// argument; the ContentList is the same element the list component fills.
        /// </summary>
        private static ScrollButtonsViewComponent CreateScrollButtonsViewComponent(VisualElement rootElement)
        {
            var innerScrollView = rootElement.Q<ScrollView>(k_InnerScrollViewName);
            var scrollLeftButton = rootElement.Q<Button>(k_ScrollLeftButtonName);
            var scrollLeftHideElement = rootElement.Q<VisualElement>(k_ScrollLeftHideElementName);
            var scrollRightButton = rootElement.Q<Button>(k_ScrollRightButtonName);
            var scrollRightHideElement = rootElement.Q<VisualElement>(k_ScrollRightHideElementName);
            var contentListRootElement = rootElement.Q<VisualElement>(k_ContentListName);

            // The arguments are positional, so the left/right order of buttons and hide elements
            // must match the ScrollButtonsViewComponent constructor.
            var viewComponent = new ScrollButtonsViewComponent
                (innerScrollView, contentListRootElement, scrollLeftButton, scrollRightButton, scrollLeftHideElement, scrollRightHideElement,
                0.1f, ScrollButtonsViewComponent.ScrollType.Horizontal);
            return viewComponent;
        }

        /// <summary>
        /// The null-conditional invoke makes a click with no subscribers do nothing.
        /// </summary>
        private void HandleMoreStaffPicksButtonClicked()
        {
            ViewMoreStaffPicksButtonPressed?.Invoke();
        }

        private void HandleMoreLikedItemsButtonClicked()
        {
            ViewMoreLikedItemsButtonPressed?.Invoke();
        }

        private void HandleMoreLEGOSetsButtonClicked()
        {
            ViewMoreLEGOSetsButtonPressed?.Invoke();
        }

        /// <summary>
        /// The strings carry rich-text size and sup tags around the registered mark, so they are
        /// meant for a tooltip renderer that handles such markup.
        /// </summary>
        public const string k_BuildLEGOSetHeaderTooltip =
            "Displayed LEGO<size=150%><sup>®</sup></size> sets are based on popular sets.";
        public const string k_BuildLEGOSetHeaderTooltip_LoggedIn =
            "Displayed LEGO<size=150%><sup>®</sup></size> sets are based on popular sets, My Collection, and My Wanted List.";

        /// <summary>
        /// Chooses the longer text when logged in and the popular-sets-only text otherwise.
        /// </summary>
        private void UpdateBuildLEGOSetHeaderTooltip()
        {
            LEGOSetHeaderRootElement.tooltip = _loginService.IsLoggedIn ? k_BuildLEGOSetHeaderTooltip_LoggedIn : k_BuildLEGOSetHeaderTooltip;
        }

        /// <summary>
        /// Zenject placeholder factory: callers pass only the root element, and the container
        /// supplies the other constructor arguments.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenHomeTabViewComponent>
        {
        }
    }
}
