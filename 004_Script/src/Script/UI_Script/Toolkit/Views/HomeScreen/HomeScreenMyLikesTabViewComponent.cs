/*
 * Shows the current user's liked models as a virtualized, wrapping grid of gallery items, with a
 * button to load more. The owner drives it through TotalModelCount and IsLoading, and it raises
 * LoadMoreModelsRequested when the button is pressed. The load-more button is shown only while the
 * total is known, fewer items are loaded than that total, and no load is in progress.
 */
using System;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class HomeScreenMyLikesTabViewComponent : IHomeScreenMyLikesTabViewComponent
    {
        readonly GalleryItemViewComponent.Factory _galleryItemFactory;

        /// <summary>
        /// Backing flag for IsLoading; while true, the load-more button stays hidden so only one
        /// request runs at a time.
        /// </summary>
        bool _isLoading;

        public VisualElement RootElement { get; }

        // Visual Element References
        [VisualElementReference]
        public VisualElement MyLikedModelList { get; private set; }

        [VisualElementReference]
        public Button LoadMoreModelsButton { get; private set; }

        // Public Fields
        public IObservableValue<int?> TotalModelCount { get; }

        IVirtualListViewComponent<IGalleryItemViewComponent> IHomeScreenMyLikesTabViewComponent.GalleryItems =>
            GalleryItems;

        public WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent> GalleryItems { get; }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Ignores repeated assignments, so visibility is recomputed only on a real change.
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                UpdateLoadingState();
            }
        }

        // Events
        public event Action LoadMoreModelsRequested;

        /// <summary>
        /// The element references must be resolved before the grid is built, because the grid
        /// attaches to MyLikedModelList. Item size and spacing come from HomeScreenView's shared
        /// values.
        /// </summary>
        public HomeScreenMyLikesTabViewComponent(VisualElement rootElement, ScrollView scrollView,
            GalleryItemViewComponent.Factory galleryItemFactory)
        {
            // Store references
            RootElement = rootElement;

            // Get Visual Element References
            VisualElementUtility.GetVisualElementReferences(this, rootElement);

            // Initialize Visual Elements
            TotalModelCount = new ObservableValue<int?>();

            _galleryItemFactory = galleryItemFactory;
            
            // Initialize Components
            GalleryItems = new WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent>(
                scrollView, MyLikedModelList, HomeScreenView.GalleryItemSizing,
                HomeScreenView.GalleryItemSpacingVector, CreateListViewItem);

            // Wire-up Events
            LoadMoreModelsButton.clicked += HandleLoadMoreModelsButtonPressed;
            TotalModelCount.ValueChanged += HandleTotalModelCountChanged;
        }

        /// <summary>
        /// Called by the virtual list whenever it needs a new item view. It passes the default
        /// value as the factory parameter.
        /// </summary>
        GalleryItemViewComponent CreateListViewItem()
        {
            return _galleryItemFactory.Create(default);
        }
        
        void HandleLoadMoreModelsButtonPressed()
        {
            LoadMoreModelsRequested?.Invoke();
        }

        void HandleTotalModelCountChanged(int? oldValue, int? newValue)
        {
            UpdateLoadingState();
        }

        void UpdateLoadingState()
        {
            // With a total of 40 and 20 items loaded, the button shows when not loading. It hides
            // when the total is null or at least 40 items are loaded. Within this class the check
            // reruns only when IsLoading or TotalModelCount changes, not when the item count
            // changes alone.
            var displayLoadMoreButton = TotalModelCount.Value.HasValue &&
                                        GalleryItems.ItemCount < TotalModelCount.Value.Value && !IsLoading;
            LoadMoreModelsButton.style.display =
                new StyleEnum<DisplayStyle>(displayLoadMoreButton ? DisplayStyle.Flex : DisplayStyle.None);
        }
    }
}
