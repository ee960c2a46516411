/*
 * Converts between local enums and the backend DTO enums as extension methods. The gallery query
 * mappings for category, visibility, publish date, sort type, sort order, my-models sort and
 * publish status go one way, and each falls back to a default for an unlisted value, so they never
 * throw. The item type and content item type conversions throw ArgumentOutOfRangeException on an
 * unlisted value instead, so a new enum member must get an arm in every switch that handles that
 * enum. The DTO category conversion takes a nullable value and turns null into Unknown.
 */
using System;
using Studio.NorveVik.Enums.Gallery;

namespace Script.DataModels
{
    /// <summary>
    /// Only static extension methods live here, so callers write, for example,
    /// sortType.ToBFFSortType() or dto.Category.ToStudioCategory().
    /// </summary>
    public static class BFFEnumMapping
    {
        /// <summary>
        /// Takes the nullable DTO category so a missing value needs no check at the call site; both
        /// GalleryModel.Map and GalleryModelDetails.Map pass the DTO's category straight in.
        /// </summary>
        public static GalleryCategory ToStudioCategory(this Studio.BFF.Model.GalleryCategoryDTO? categoryEnum)
        {
            // The explicit Unknown arm, the null arm and the discard arm all give Unknown, so a
            // null, an Unknown or any DTO value not listed here all read the same to the rest of
            // the program.
            return categoryEnum switch
            {
                Studio.BFF.Model.GalleryCategoryDTO.Vehicle => GalleryCategory.Vehicle,
                Studio.BFF.Model.GalleryCategoryDTO.Space => GalleryCategory.Space,
                Studio.BFF.Model.GalleryCategoryDTO.Mecha => GalleryCategory.Mecha,
                Studio.BFF.Model.GalleryCategoryDTO.Building => GalleryCategory.Building,
                Studio.BFF.Model.GalleryCategoryDTO.Animal => GalleryCategory.Animal,
                Studio.BFF.Model.GalleryCategoryDTO.Character => GalleryCategory.Character,
                Studio.BFF.Model.GalleryCategoryDTO.Seasonal => GalleryCategory.Seasonal,
                Studio.BFF.Model.GalleryCategoryDTO.Life => GalleryCategory.Life,
                Studio.BFF.Model.GalleryCategoryDTO.Misc => GalleryCategory.Misc,
                Studio.BFF.Model.GalleryCategoryDTO.Unknown => GalleryCategory.Unknown,
                null => GalleryCategory.Unknown,
                _ => GalleryCategory.Unknown
            };
        }
        
        
        /// <summary>
        /// All and unlisted values map to Popular, the unfiltered listing, so an unmapped filter
        /// widens the query rather than failing; Featured is the staff picks.
        /// </summary>
        public static Studio.BFF.Model.BLGalleryCategoryDTO ToBFFGalleryCategory(this CategoryFilter categoryFilter)
        {
            // Apart from All and Featured, each arm keeps the same name on both sides. A
            // CategoryFilter member added without an arm here does not throw; it queries Popular.
            return categoryFilter switch
            {
                CategoryFilter.All => Studio.BFF.Model.BLGalleryCategoryDTO.Popular,
                CategoryFilter.Vehicle => Studio.BFF.Model.BLGalleryCategoryDTO.Vehicle,
                CategoryFilter.Mecha => Studio.BFF.Model.BLGalleryCategoryDTO.Mecha,
                CategoryFilter.Building => Studio.BFF.Model.BLGalleryCategoryDTO.Building,
                CategoryFilter.Animal => Studio.BFF.Model.BLGalleryCategoryDTO.Animal,
                CategoryFilter.Character => Studio.BFF.Model.BLGalleryCategoryDTO.Character,
                CategoryFilter.Seasonal => Studio.BFF.Model.BLGalleryCategoryDTO.Seasonal,
                CategoryFilter.Life => Studio.BFF.Model.BLGalleryCategoryDTO.Life,
                CategoryFilter.Space => Studio.BFF.Model.BLGalleryCategoryDTO.Space,
                CategoryFilter.Misc => Studio.BFF.Model.BLGalleryCategoryDTO.Misc,
                CategoryFilter.Featured => Studio.BFF.Model.BLGalleryCategoryDTO.StaffPicks,
                _ => Studio.BFF.Model.BLGalleryCategoryDTO.Popular
            };
        }
        
        /// <summary>
        /// The names differ across the boundary: PublicOnly asks the backend for Downloadable
        /// designs and PrivateOnly for ForDisplayOnly ones. All and any unlisted value map to
        /// AllDesigns, the unfiltered choice.
        /// </summary>
        public static Studio.BFF.Model.BLGalleryVisibilityFilterDTO ToBFFVisibilityFilter(this VisibilityFilter visibilityFilter)
        {
            return visibilityFilter switch
            {
                VisibilityFilter.All => Studio.BFF.Model.BLGalleryVisibilityFilterDTO.AllDesigns,
                VisibilityFilter.PublicOnly => Studio.BFF.Model.BLGalleryVisibilityFilterDTO.Downloadable,
                VisibilityFilter.PrivateOnly => Studio.BFF.Model.BLGalleryVisibilityFilterDTO.ForDisplayOnly,
                _ => Studio.BFF.Model.BLGalleryVisibilityFilterDTO.AllDesigns
            };
        }
        
        /// <summary>
        /// All and unlisted values map to AnyTime, so no date limit applies. The other three narrow
        /// the listing to the past 24 hours, week or month.
        /// </summary>
        public static Studio.BFF.Model.BLGalleryPublishDateFilterDTO ToBFFPublishDateFilter(this PublishedFilter publishedFilter)
        {
            return publishedFilter switch
            {
                PublishedFilter.All => Studio.BFF.Model.BLGalleryPublishDateFilterDTO.AnyTime,
                PublishedFilter.Last24h => Studio.BFF.Model.BLGalleryPublishDateFilterDTO.Past24Hours,
                PublishedFilter.LastWeek => Studio.BFF.Model.BLGalleryPublishDateFilterDTO.PastWeek,
                PublishedFilter.LastMonth => Studio.BFF.Model.BLGalleryPublishDateFilterDTO.PastMonth,
                _ => Studio.BFF.Model.BLGalleryPublishDateFilterDTO.AnyTime
            };
        }
        
        /// <summary>
        /// Local and backend names differ here: Top maps to Likes and Date maps to PublishDate. The
        /// backend has no name order, so Name and unmapped values sort by Likes.
        /// </summary>
        public static Studio.BFF.Model.BLGalleryModelSortTypeDTO ToBFFSortType(this SortType sortType)
        {
            // Example: both SortType.Top and SortType.Name produce Likes, so switching between
            // those two sends an identical request.
            return sortType switch
            {
                SortType.Top => Studio.BFF.Model.BLGalleryModelSortTypeDTO.Likes,
                SortType.Name => Studio.BFF.Model.BLGalleryModelSortTypeDTO.Likes,
                SortType.Views => Studio.BFF.Model.BLGalleryModelSortTypeDTO.Views,
                SortType.Downloads => Studio.BFF.Model.BLGalleryModelSortTypeDTO.Downloads,
                SortType.Date => Studio.BFF.Model.BLGalleryModelSortTypeDTO.PublishDate,
                _ => Studio.BFF.Model.BLGalleryModelSortTypeDTO.Likes
            };
        }
        
        
        
        /// <summary>
        /// Descending and Ascending pass through by name. Any unlisted value falls back to
        /// Ascending.
        /// </summary>
        public static Studio.BFF.Model.BLSortOrderDTO ToBFFSortOrder(this SortOrder sortOrder)
        {
            return sortOrder switch
            {
                SortOrder.Descending => Studio.BFF.Model.BLSortOrderDTO.Descending,
                SortOrder.Ascending => Studio.BFF.Model.BLSortOrderDTO.Ascending,
                _ => Studio.BFF.Model.BLSortOrderDTO.Ascending
            };
        }
        
        /// <summary>
        /// Unmapped values sort by ModifiedDate.
        /// </summary>
        public static Studio.BFF.Model.MyGalleryModelSortTypeDTO ToBFFMyGalleryModelSortType(this MyModelsSortType sortType)
        {
            // CreationDate and ModelName pass through unchanged.
            return sortType switch
            {
                MyModelsSortType.CreationDate => Studio.BFF.Model.MyGalleryModelSortTypeDTO.CreationDate,
                MyModelsSortType.ModelName => Studio.BFF.Model.MyGalleryModelSortTypeDTO.ModelName,
                MyModelsSortType.ModifiedDate => Studio.BFF.Model.MyGalleryModelSortTypeDTO.ModifiedDate,
                _ => Studio.BFF.Model.MyGalleryModelSortTypeDTO.ModifiedDate
            };
        }
        
        /// <summary>
        /// All and unlisted values request All, so an unmapped status lists every model instead of
        /// filtering any out.
        /// </summary>
        public static Studio.BFF.Model.MyGalleryModelPublishStatusDTO ToBFFMyGalleryModelPublishStatus(this MyModelPublishStatus publishStatus)
        {
            return publishStatus switch
            {
                MyModelPublishStatus.All => Studio.BFF.Model.MyGalleryModelPublishStatusDTO.All,
                MyModelPublishStatus.Private => Studio.BFF.Model.MyGalleryModelPublishStatusDTO.Private,
                MyModelPublishStatus.Published => Studio.BFF.Model.MyGalleryModelPublishStatusDTO.Published,
                _ => Studio.BFF.Model.MyGalleryModelPublishStatusDTO.All
            };
        }
        
        /// <summary>
        /// Together with ToBFFItemType below, this forms a round trip. The two switches list the
        /// same nine members, so a value converted one way converts back to itself. Any other
        /// value, such as an integer cast to the enum, throws ArgumentOutOfRangeException.
        /// </summary>
        public static ItemType ToItemType(this Studio.BFF.Model.ItemTypeDTO type) => type switch {
            Studio.BFF.Model.ItemTypeDTO.Part=>ItemType.Part,
            Studio.BFF.Model.ItemTypeDTO.Set=>ItemType.Set,
            Studio.BFF.Model.ItemTypeDTO.Minifig=>ItemType.Minifig,
            Studio.BFF.Model.ItemTypeDTO.Book=>ItemType.Book,
            Studio.BFF.Model.ItemTypeDTO.Gear=>ItemType.Gear,
            Studio.BFF.Model.ItemTypeDTO.Catalog=>ItemType.Catalog,
            Studio.BFF.Model.ItemTypeDTO.Instruction=>ItemType.Instruction,
            Studio.BFF.Model.ItemTypeDTO.UnsortedLot=>ItemType.UnsortedLot,
            Studio.BFF.Model.ItemTypeDTO.OriginalBox=>ItemType.OriginalBox,
            _=>throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
        
        /// <summary>
        /// Throwing instead of defaulting means an undefined item type never reaches the backend
        /// disguised as a valid one. WantedList.MapToBFFItems relies on this for each wanted item.
        /// </summary>
        public static Studio.BFF.Model.ItemTypeDTO ToBFFItemType(this ItemType type) => type switch {
            ItemType.Part=>Studio.BFF.Model.ItemTypeDTO.Part,
            ItemType.Set=>Studio.BFF.Model.ItemTypeDTO.Set,
            ItemType.Minifig=>Studio.BFF.Model.ItemTypeDTO.Minifig,
            ItemType.Book=>Studio.BFF.Model.ItemTypeDTO.Book,
            ItemType.Gear=>Studio.BFF.Model.ItemTypeDTO.Gear,
            ItemType.Catalog=>Studio.BFF.Model.ItemTypeDTO.Catalog,
            ItemType.Instruction=>Studio.BFF.Model.ItemTypeDTO.Instruction,
            ItemType.UnsortedLot=>Studio.BFF.Model.ItemTypeDTO.UnsortedLot,
            ItemType.OriginalBox=>Studio.BFF.Model.ItemTypeDTO.OriginalBox,
            _=>throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
        
        /// <summary>
        /// Targets the NorveVik BLItemType enum, a third item type enum besides the DTO one. It
        /// covers the same nine members and throws on anything else.
        /// </summary>
        public static Studio.NorveVik.Enums.BLItemType ToBLItemType(this ItemType itemType) => itemType switch {
            ItemType.Part=>Studio.NorveVik.Enums.BLItemType.Part,
            ItemType.Set=>Studio.NorveVik.Enums.BLItemType.Set,
            ItemType.Minifig=>Studio.NorveVik.Enums.BLItemType.Minifig,
            ItemType.Book=>Studio.NorveVik.Enums.BLItemType.Book,
            ItemType.Gear=>Studio.NorveVik.Enums.BLItemType.Gear,
            ItemType.Catalog=>Studio.NorveVik.Enums.BLItemType.Catalog,
            ItemType.Instruction=>Studio.NorveVik.Enums.BLItemType.Instruction,
            ItemType.UnsortedLot=>Studio.NorveVik.Enums.BLItemType.UnsortedLot,
            ItemType.OriginalBox=>Studio.NorveVik.Enums.BLItemType.OriginalBox,
            _=>throw new ArgumentOutOfRangeException(nameof(itemType), itemType, null)
        };
        
        /// <summary>
        /// Any DTO value not listed throws.
        /// </summary>
        public static ContentItemType ToContentItemType(this Studio.BFF.Model.ContentItemTypeDTO type) => type switch {
            Studio.BFF.Model.ContentItemTypeDTO.HTMLText=>ContentItemType.HTMLText,
            Studio.BFF.Model.ContentItemTypeDTO.MediaFile=>ContentItemType.MediaFile,
            Studio.BFF.Model.ContentItemTypeDTO.ExternalLink=>ContentItemType.ExternalLink,
            _=>throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }
}
