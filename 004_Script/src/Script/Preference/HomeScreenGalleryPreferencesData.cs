/*
 * A value snapshot of the seven gallery filter and sort settings, with field-by-field equality and
 * a JSON text form for logging or display.
 */
using System;
using Newtonsoft.Json;
using Studio.NorveVik.Enums.Gallery;

namespace Script.Preference
{
    public struct HomeScreenGalleryPreferencesData
    {
        public string CategoryNameFilter { get; set; }
        
        public SortType SortType { get; set; }
        public SortOrder SortOrder { get; set; }
        
        public PublishedFilter PublishDateFilter { get; set; }
        public VisibilityFilter VisibilityFilter { get; set; }
        
        public PublishStatus MyModelsPublishStatusFilter { get; set; }
        public MyModelsSortType MyModelsSortType { get; set; }
        
        /// <summary>
        /// Compares all seven fields; the string is compared with ==, which is ordinal and
        /// case-sensitive.
        /// </summary>
        public bool Equals(HomeScreenGalleryPreferencesData other)
        {
            return CategoryNameFilter == other.CategoryNameFilter && SortType == other.SortType && SortOrder == other.SortOrder && PublishDateFilter == other.PublishDateFilter && VisibilityFilter == other.VisibilityFilter && MyModelsPublishStatusFilter == other.MyModelsPublishStatusFilter && MyModelsSortType == other.MyModelsSortType;
        }

        public override bool Equals(object obj)
        {
            return obj is HomeScreenGalleryPreferencesData other && Equals(other);
        }
        
        public override int GetHashCode()
        {
            // Hashes the same seven fields that Equals compares, so equal values give equal
            // hashes; enums are cast to int first.
            return HashCode.Combine(CategoryNameFilter, (int)SortType, (int)SortOrder, (int)PublishDateFilter, (int)VisibilityFilter, (int)MyModelsPublishStatusFilter, (int)MyModelsSortType);
        }
        
        public override string ToString()
        {
            // Newtonsoft.Json writes the public properties, and by default writes enums as
            // numbers.
            return JsonConvert.SerializeObject(this);
        }
    }
}
