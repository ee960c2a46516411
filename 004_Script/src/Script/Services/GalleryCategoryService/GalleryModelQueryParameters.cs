/*
 * Value type bundling the visibility, publish-date, sort and text options of a gallery query,
 * compared by value so two parameter sets can be checked for sameness.
 */
using System;
using Studio.NorveVik.Enums.Gallery;

namespace Script.Services.GalleryCategoryService
{
    public struct GalleryModelQueryParameters : IEquatable<GalleryModelQueryParameters>
    {
        public VisibilityFilter VisibilityFilter;
        public PublishedFilter PublishDateFilter;
        public SortType SortType;
        public SortOrder SortOrder;
        public string TextFilter;

        public bool Equals(GalleryModelQueryParameters other)
        {
            return VisibilityFilter == other.VisibilityFilter && PublishDateFilter == other.PublishDateFilter && SortType == other.SortType && SortOrder == other.SortOrder && TextFilter == other.TextFilter;
        }

        public override bool Equals(object obj)
        {
            return obj is GalleryModelQueryParameters other && Equals(other);
        }

        public override int GetHashCode()
        {
            // The hash uses only SortType, SortOrder and TextFilter. Sets that are equal still
            // hash alike, while sets that differ only in the visibility or publish filters share a
            // hash.
            return HashCode.Combine((int)SortType, (int)SortOrder, TextFilter);
        }
    }
}
