/*
 * LEGO sets tab view that exposes main and extra category lists and observable filters for
 * category, sort type, order, completeness and search text. It also holds a virtual list of set
 * items, loading and missing-login state, and events to reset filters, load more, sign in and
 * refresh.
 */
using System;
using Script.Services.LEGOSetImport;
using Studio.NorveVik.Enums.Gallery;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenLEGOSetsTabViewComponent
    {
        string[] MainCategories { get; set; }
        string[] ExtraCategories { get; set; }
        IObservableValue<string> SelectedCategoryFilter { get; }
        IObservableValue<LEGOSetSortType> SelectedSortType { get; }
        IObservableValue<SortOrder> SelectedSortOrder { get; }
        IObservableValue<bool> SelectedCompleteFilter { get; }
        IObservableValue<string> SearchText { get; }
        IVirtualListViewComponent<ILEGOSetItemViewComponent> LEGOSetItems { get; }
        int? TotalResultCount { get; set; }
        bool IsLoadingResults { get; set; }
        bool IsMissingLogin { get; set; }

        /// <summary>
        /// This flag pairs with the RefreshRequested event below.
        /// </summary>
        bool ShowRefreshButton { get; set; }

        event Action ResetFiltersRequested;
        event Action LoadMoreResultsRequested;

        event Action SignInRequested;
        event Action RefreshRequested;
    }
}
