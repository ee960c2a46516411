/*
 * Builds local gallery model objects from backend DTOs. GalleryModel.Map copies the summary
 * fields. GalleryModelDetails.Map repeats the same assignments, then adds part, lot and color
 * counts, image pairs and description contents, so a field added to the base type must be mapped
 * in both places. Images and content entries are converted one by one through
 * ImageFileWithThumbnail.Map and ContentItem.Map.
 */
using System;
using Studio.BFF.Model;

namespace Script.DataModels
{
    public class GalleryModel
    {
        public GalleryCategory Category { get; set; }
        public int ModelId { get; set; }
        public string ModelName { get; set; }
        public User Creator { get; set; }
        public int ViewCount { get; set; }
        public int DownloadCount { get; set; }
        public int LikeCount { get; set; }
        public int CommentCount { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// Stays null for unpublished models, because both Map methods drop the DTO's publish date
        /// unless IsPublished is true.
        /// </summary>
        public DateTime? PublishDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public ImageFile MainImage { get; set; }
        public ImageFile MainThumbnail { get; set; }
        public bool IsDownloadable { get; set; }
        public bool IsPartsListAvailable { get; set; }
        public bool IsForcedPrivate { get; set; }
        public bool IsPublished { get; set; }
        /// <summary>
        /// GalleryModel.Map never sets this, so it stays false after mapping;
        /// GalleryModelDetails.Map sets it to false explicitly.
        /// </summary>
        public bool IsModelLiked { get; set; }

        public static GalleryModel Map(GalleryModelDTO dto) {
            // The category goes through ToStudioCategory, so an unlisted or missing DTO category
            // becomes Unknown. For example, a DTO with IsPublished false and a publish date
            // present maps to a PublishDate of null.
            var result = new GalleryModel {
                Category = dto.Category.ToStudioCategory()
                , ModelId = dto.ModelId
                , ModelName = dto.ModelName
                , Creator = User.Map(dto.Creator)
                , ViewCount = dto.ViewCount
                , DownloadCount = dto.DownloadCount
                , LikeCount = dto.LikeCount
                , CommentCount = dto.CommentCount
                , CreationDate = dto.CreationDate
                , PublishDate = dto.IsPublished ? dto.PublishDate : null
                , ModifiedDate = dto.ModifiedDate
                , MainImage = ImageFile.Map(dto.MainImage)
                , MainThumbnail = ImageFile.Map(dto.MainThumbnail)
                , IsDownloadable = dto.IsDownloadable
                , IsPartsListAvailable = dto.IsPartsListAvailable
                , IsForcedPrivate = dto.IsForcedPrivate
                , IsPublished = dto.IsPublished
            };
            return result;
        }
    }
    
    public class GalleryModelDetails : GalleryModel {
        public int PartCount { get; set; }
        public int LotCount { get; set; }
        public int ColorCount { get; set; }
        public bool HasCustomParts { get; set; }
        public System.Collections.Generic.List<ImageFileWithThumbnail> Images { get; set; }
        public System.Collections.Generic.List<ContentItem> DescriptionContents { get; set; }
        
        public static GalleryModelDetails Map(GalleryModelDetailsDTO dto) {
            // Does not call GalleryModel.Map, so each base field is assigned here again.
            // ConvertAll throws if Images or DescriptionContents is null, and a description entry
            // with an unlisted content type throws from ContentItem.Map.
            var result = new GalleryModelDetails {
                Category = dto.Category.ToStudioCategory(),
                ModelId = dto.ModelId,
                ModelName = dto.ModelName,
                Creator = User.Map(dto.Creator),
                ViewCount = dto.ViewCount,
                DownloadCount = dto.DownloadCount,
                LikeCount = dto.LikeCount,
                CommentCount = dto.CommentCount,
                CreationDate = dto.CreationDate,
                PublishDate = dto.IsPublished ? dto.PublishDate : null,
                ModifiedDate = dto.ModifiedDate,
                MainImage = ImageFile.Map(dto.MainImage),
                MainThumbnail = ImageFile.Map(dto.MainThumbnail),
                IsDownloadable = dto.IsDownloadable,
                IsPartsListAvailable = dto.IsPartsListAvailable,
                IsForcedPrivate = dto.IsForcedPrivate,
                IsPublished = dto.IsPublished,
                IsModelLiked = false,
                PartCount = dto.PartCount,
                LotCount = dto.LotCount,
                ColorCount = dto.ColorCount,
                HasCustomParts = dto.HasCustomParts,
                Images = dto.Images.ConvertAll(ImageFileWithThumbnail.Map),
                DescriptionContents = dto.DescriptionContents.ConvertAll(ContentItem.Map)
            };
            return result;
        }
    }
    
    public class ImageFileWithThumbnail
    {
        public ImageFile Image { get; set; }
        public ImageFile Thumbnail { get; set; }
        
        /// <summary>
        /// Converts the media file and its thumbnail separately through ImageFile.Map.
        /// </summary>
        public static ImageFileWithThumbnail Map(MediaFileWithThumbnailDTO dto) {
            return new ImageFileWithThumbnail {
                Image = ImageFile.Map(dto.MediaFile),
                Thumbnail = ImageFile.Map(dto.Thumbnail)
            };
        }
    }
}
