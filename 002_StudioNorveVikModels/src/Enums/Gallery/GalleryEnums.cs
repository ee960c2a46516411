/*
 * Filter and sort choices for gallery and my-models listings. Several enums give more than one
 * name for near-identical ideas, each with its own number, so Descending is 0 and DESC is 3 and
 * they never compare equal.
 */
namespace Studio.NorveVik.Enums.Gallery
{
    public enum SortOrder
    {
        Descending, Ascending, Decending, DESC
    }

    public enum SortType
    {
        MostRecent, LastUpdatedDate, ModifiedDate, CreatedDate, PublishDate, Date, ModelName, Name,
        Views, Downloads, Likes, TotalLikes, RecentlyLiked, Top, StaffPick
    }

    public enum PublishedFilter
    {
        All, Any, AnyTime, NotSet, NonDirect, Public, Day, Week, Month, Last24h, LastWeek, LastMonth,
        Past24Hours, PastWeek, PastMonth
    }

    public enum VisibilityFilter
    {
        All, AllDesigns, NotSet, Public, PublicOnly, PrivateOnly, Downloadable, ForDisplay, ForDisplayOnly
    }

    public enum CategoryFilter
    {
        /// <summary>
        /// Invalid is -1, so numbering goes on from All = 0 and Everything = 1 up to Military = 23.
        /// </summary>
        Invalid = -1, All, Everything, Unfiltered, Featured, FeatureDesign, StaffPicks, Popular, TotalPopular, Daily,
        OfficialDesigner, LEGOModel, Vehicle, Vehicles, Space, Mecha, Building, Animal, Character, Seasonal, Life,
        Misc, Scene, Machine, Military
    }

    [System.Flags]
    public enum PublishStatus
    {
        /// <summary>
        /// As flags, All and AllValidFilters are both 1 | 2 = 3, so a value of 3 shows under either
        /// name and a bit test for Unpublished or StudioGallery on it succeeds.
        /// </summary>
        Unpublished = 1, StudioGallery = 2, All = Unpublished | StudioGallery, AllValidFilters = All
    }

    public enum MyModelsSortType
    {
        CreationDate, ModelName, ModifiedDate
    }
}
