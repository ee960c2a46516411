/*
 * Combined tab that holds the My Studio and My Likes subviews behind a TabView keyed by
 * HomeScreenMyStudioAndMyLikesTab. It exposes observable publish, visibility, sort and
 * published-filter selections, login and loading flags, and events for login, the no-results
 * action and resetting filters.
 */
using System;
using Studio.NorveVik.Enums.Gallery;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public enum HomeScreenMyStudioAndMyLikesTab { MyStudio, MyLikes }

    public interface IHomeScreenMyStudioAndMyLikesTabViewComponent
    {
        IObservableValue<PublishStatus> SelectedPublishStatus { get; }
        IObservableValue<VisibilityFilter> SelectedVisibilityFilter { get; }
        /// <summary>
        /// There are two separate sort-type observables, one of MyModelsSortType and one of
        /// SortType.
        /// </summary>
        IObservableValue<MyModelsSortType> SelectedMyModelsSortType { get; }
        IObservableValue<SortType> SelectedSortType { get; }
        IObservableValue<SortOrder> SelectedSortOrder { get; }
        IObservableValue<PublishedFilter> SelectedPublishedFilter { get; }

        ITabViewComponent<HomeScreenMyStudioAndMyLikesTab> TabView { get; }
        IHomeScreenMyLikesTabViewComponent MyLikesTab { get; }
        IHomeScreenMyStudioTabViewComponent MyStudioTab { get; }

        bool IsLoggedIn { get; set; }
        bool IsLoadingModels { get; set; }

        event Action LoginButtonPressed;
        event Action NoResultsActionRequested;
        event Action ResetFiltersRequested;
    }
}
