/*
 * Gallery tab view that exposes activity and main category lists and observable filters for
 * category, visibility, sort type, order, published state and search text. It also holds a virtual
 * list of gallery items, a nullable total count and flags for loading and for showing the
 * visibility filter.
 */
using System;
using Studio.NorveVik.Enums.Gallery;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenGalleryTabViewComponent
    {
        string[] GalleryActivities { get; set; }
        string[] MainCategories { get; set; }
        IObservableValue<string> SelectedCategoryNameFilter { get; }
        IObservableValue<VisibilityFilter> SelectedVisibilityFilter { get; }
        IObservableValue<SortType> SelectedSortType { get; }
        IObservableValue<SortOrder> SelectedSortOrder { get; }
        IObservableValue<PublishedFilter> SelectedPublishedFilter { get; }
        IObservableValue<string> SearchText { get; }
        IVirtualListViewComponent<IGalleryItemViewComponent> GalleryItems { get; }
        int? TotalModelCount { get; set; }
        bool IsLoadingModels { get; set; }
        bool ShowVisibilityFilter { get; set; }

        /// <summary>
        /// These events go from the view to its listener, asking it to reset filters or load more
        /// models.
        /// </summary>
        event Action ResetFiltersRequested;
        event Action LoadMoreModelsRequested;
    }
}
