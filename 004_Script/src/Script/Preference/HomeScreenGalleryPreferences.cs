/*
 * Groups seven injected gallery filter and sort preferences under one storage key and one
 * FiltersChanged event. Zenject's Initialize subscribes a shared handler to every preference's
 * ValueChanged, and Dispose removes it. Between those calls, any single change raises
 * FiltersChanged. Assigning Data writes all seven values while _changingData suppresses the
 * per-value events, then raises FiltersChanged once. The key joins the full type name with a sub
 * key, so separate instances store their data apart.
 */
using System;
using Script.Preference.Framework;
using Studio.NorveVik.Enums.Gallery;
using Zenject;

namespace Script.Preference
{
    public class HomeScreenGalleryPreferences : IHomeScreenGalleryPreferences, IInitializable, IDisposable
    {
        /// <summary>
        /// Set to true only inside the Data setter; Property_ValueChanged checks it to drop events
        /// during a bulk write.
        /// </summary>
        private bool _changingData;
        /// <summary>
        /// Holds the category as a string name, not the CategoryFilter enum; it maps to
        /// CategoryNameFilter in the data struct.
        /// </summary>
        public IPreference<string> CategoryFilter { get; }
        public IPreference<SortType> SortType { get; }
        public IPreference<SortOrder> SortOrder { get; }
        public IPreference<PublishedFilter> PublishDateFilter { get; }
        public IPreference<VisibilityFilter> VisibilityFilter { get; }
        
        public IPreference<PublishStatus> MyModelsPublishStatusFilter { get; }
        public IPreference<MyModelsSortType> MyModelsSortType { get; }

        public event Action FiltersChanged;

        public HomeScreenGalleryPreferencesData Data
        {
            get
            {
                return new HomeScreenGalleryPreferencesData()
                {
                    CategoryNameFilter = CategoryFilter.Value,
                    SortType = SortType.Value,
                    SortOrder = SortOrder.Value,
                    PublishDateFilter = PublishDateFilter.Value,
                    VisibilityFilter = VisibilityFilter.Value,
                    MyModelsPublishStatusFilter = MyModelsPublishStatusFilter.Value,
                    MyModelsSortType = MyModelsSortType.Value,
                };
            }
            set
            {
                // Without this flag, loading data that changes three filters would raise
                // FiltersChanged three times, and listeners would see partly updated states.
                _changingData = true;
                
                CategoryFilter.Value = value.CategoryNameFilter;
                SortType.Value = value.SortType;
                SortOrder.Value = value.SortOrder;
                PublishDateFilter.Value = value.PublishDateFilter;
                VisibilityFilter.Value = value.VisibilityFilter;
                MyModelsPublishStatusFilter.Value = value.MyModelsPublishStatusFilter;
                MyModelsSortType.Value = value.MyModelsSortType;

                _changingData = false;
                // Raised once after all seven writes, even when no value actually changed.
                FiltersChanged?.Invoke();
            }
        }

        public HomeScreenGalleryPreferencesData DefaultData
        {
            get
            {
                return new HomeScreenGalleryPreferencesData()
                {
                    CategoryNameFilter = CategoryFilter.DefaultValue,
                    SortType = SortType.DefaultValue,
                    SortOrder = SortOrder.DefaultValue,
                    PublishDateFilter = PublishDateFilter.DefaultValue,
                    VisibilityFilter = VisibilityFilter.DefaultValue,
                    MyModelsPublishStatusFilter = MyModelsPublishStatusFilter.DefaultValue,
                    MyModelsSortType = MyModelsSortType.DefaultValue
                };
            }
        }

        public string Key { get; }

        /// <summary>
        /// The order of the preference parameters is what the injector must supply; subKey only
        /// affects Key.
        /// </summary>
        public HomeScreenGalleryPreferences(string subKey, IPreference<string> categoryFilter, IPreference<SortType> sortType, IPreference<SortOrder> sortOrder, IPreference<PublishedFilter> publishDateFilter, IPreference<VisibilityFilter> visibilityFilter, IPreference<PublishStatus> myModelsPublishStatusFilter, IPreference<MyModelsSortType> myModelsSortType)
        {
            CategoryFilter = categoryFilter;
            SortType = sortType;
            SortOrder = sortOrder;
            PublishDateFilter = publishDateFilter;
            VisibilityFilter = visibilityFilter;
            MyModelsPublishStatusFilter = myModelsPublishStatusFilter;
            MyModelsSortType = myModelsSortType;

            // Example: subKey "Home" gives "Script.Preference.HomeScreenGalleryPreferences.Home".
            Key = typeof(HomeScreenGalleryPreferences).FullName + "." + subKey;
        }

        /// <summary>
        /// No change is forwarded until this runs; Zenject calls it when the class is bound as
        /// IInitializable.
        /// </summary>
        public void Initialize()
        {
            CategoryFilter.ValueChanged += Property_ValueChanged;
            SortType.ValueChanged += Property_ValueChanged;
            SortOrder.ValueChanged += Property_ValueChanged;
            PublishDateFilter.ValueChanged += Property_ValueChanged;
            VisibilityFilter.ValueChanged += Property_ValueChanged;
            MyModelsPublishStatusFilter.ValueChanged += Property_ValueChanged;
            MyModelsSortType.ValueChanged += Property_ValueChanged;
        }
        
        /// <summary>
        /// Removal works because each -= builds a delegate to the same method and target as the
        /// matching += in Initialize.
        /// </summary>
        public void Dispose()
        {
            CategoryFilter.ValueChanged -= Property_ValueChanged;
            SortType.ValueChanged -= Property_ValueChanged;
            SortOrder.ValueChanged -= Property_ValueChanged;
            PublishDateFilter.ValueChanged -= Property_ValueChanged;
            VisibilityFilter.ValueChanged -= Property_ValueChanged;
            MyModelsPublishStatusFilter.ValueChanged -= Property_ValueChanged;
            MyModelsSortType.ValueChanged -= Property_ValueChanged;
        }
        
        
        /// <summary>
        /// Generic, so one method fits each preference's ValueChanged signature; the old and new
        /// values are ignored.
        /// </summary>
        private void Property_ValueChanged<T>(T oldValue, T newValue)
        {
            if (_changingData)
                return;
            
            FiltersChanged?.Invoke();
        }
    }
}
