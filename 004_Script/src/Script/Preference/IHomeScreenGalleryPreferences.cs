/*
 * Home screen gallery preferences with one IPreference each for category filter, sort type and
 * order, publish date filter, visibility filter, and the my models status filter and sort type;
 * FiltersChanged is a separate parameterless event.
 */
using System;
using Script.Preference.Framework;
using Script.Services;
using Studio.NorveVik.Enums.Gallery;

namespace Script.Preference
{
    public interface IHomeScreenGalleryPreferences : IPreferences<HomeScreenGalleryPreferencesData>
    {
        IPreference<string> CategoryFilter { get; }
        IPreference<SortType> SortType { get; }
        IPreference<SortOrder> SortOrder { get; }
        IPreference<PublishedFilter> PublishDateFilter { get; }
        IPreference<VisibilityFilter> VisibilityFilter { get; }
        IPreference<PublishStatus> MyModelsPublishStatusFilter { get; }
        IPreference<MyModelsSortType> MyModelsSortType { get; }
        event Action FiltersChanged;
    }
}
