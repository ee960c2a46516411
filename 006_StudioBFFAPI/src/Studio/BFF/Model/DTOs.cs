/*
 * Declares the data shapes exchanged with the BFF service: request bodies such as the wanted-list
 * upload and the batch queries, and response wrappers holding lists of notifications, feedback
 * prompts, gallery models, inventories, sets and links. Most are property bags with public getters
 * and setters; the two list types with constructors take their values as arguments. Smaller types
 * are shared: MediaFileDTO sits inside notifications, content items, feedback prompts and gallery
 * models. GalleryModelDetailsDTO extends GalleryModelDTO with counts, images and description
 * contents.
 */
namespace Studio.BFF.Model
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// The bodies the BFF service sends and takes, as JSON with camelCase names. Types that nothing
  /// here reads yet carry no members.
  /// </summary>
  public class APIStatusResponseDTO { }

  public class BLMembershipAuthorizeResponseDTO { }

  public class FeaturedItemsResponseDTO { }

  public class GalleryActivityListResponseDTO { }

  public class ItemIDsBatchQueryDTO { }

  public class LEGOSetCategoryListResponseDTO { }

  public class MetaInfoBatchResponseDTO { }

  public class PriceGuideBatchQueryDTO { }

  public class PriceGuideBatchResponseDTO { }

  public class SimilarItemsBatchResponseDTO { }

  public class MediaFileDTO
  {
      public string Name { get; set; }
      public string Extension { get; set; }
      public int Width { get; set; }
      public int Height { get; set; }
      public int Size { get; set; }
      public string Url { get; set; }
  }

  public class MediaFileWithThumbnailDTO
  {
      /// <summary>
      /// The full file and its preview are separate objects; either stays null when the body leaves
      /// it out.
      /// </summary>
      public MediaFileDTO MediaFile { get; set; }
      public MediaFileDTO Thumbnail { get; set; }
  }

  public class ButtonDTO
  {
      public bool Enabled { get; set; }
      public string Text { get; set; }
  }

  public class LinkDTO
  {
      public string Text { get; set; }
      public string Href { get; set; }
  }

  public class ContentItemDTO
  {
      /// <summary>
      /// Nullable, so a body without a content type leaves this null rather than the enum's zero
      /// member.
      /// </summary>
      public ContentItemTypeDTO? ContentType { get; set; }
      public string HtmlText { get; set; }
      public MediaFileDTO MediaFile { get; set; }
      public string ExternalLinkUrl { get; set; }
  }

  public class AppNotificationDTO
  {
      public string Id { get; set; }
      public string Title { get; set; }
      public string Content { get; set; }
      public MediaFileDTO Image { get; set; }
      public ButtonDTO ConfirmButton { get; set; }
      public ButtonDTO DismissToggle { get; set; }
      public ButtonDTO UpdateButton { get; set; }
      public LinkDTO LearnMoreLink { get; set; }
  }

  public class NotificationsResponseDTO
  {
      /// <summary>
      /// No list in this file is initialized, so when the body lacks the field the property is
      /// null, not an empty list.
      /// </summary>
      public List<AppNotificationDTO> Notifications { get; set; }
  }

  public class ExternalLinksResponseDTO
  {
      public List<LinkDTO> Links { get; set; }
  }

  public class FeedbackNotificationDTO
  {
      public string Id { get; set; }
      public string Title { get; set; }
      public string FeatureTag { get; set; }
      public int MinUses { get; set; }
      public int MaxAppearances { get; set; }
      public int ShowDelay { get; set; }
      /// <summary>
      /// In seconds.
      /// </summary>
      public int ActivationCooldown { get; set; }
      public string Prompt { get; set; }
      public string ConfirmText { get; set; }
      public string DismissText { get; set; }
      public string ConfirmationTitle { get; set; }
      public string ConfirmationText { get; set; }
      /// <summary>
      /// Shares MediaFileDTO with notifications and gallery models, so the image carries the same
      /// name, size, dimensions and URL fields.
      /// </summary>
      public MediaFileDTO ConfirmationImage { get; set; }
  }

  public class FeedbackNotificationsResponseDTO
  {
      public List<FeedbackNotificationDTO> FeedbackNotifications { get; set; }
  }

  public class PriviNexUserDTO
  {
      public int UserId { get; set; }
      public string Username { get; set; }
      public string AvatarUrl { get; set; }
  }

  public class GalleryModelDTO
  {
      /// <summary>
      /// Nullable for the same reason as ContentType: an absent category stays null instead of
      /// becoming the enum's zero member.
      /// </summary>
      public GalleryCategoryDTO? Category { get; set; }
      public int ModelId { get; set; }
      public string ModelName { get; set; }
      public PriviNexUserDTO Creator { get; set; }
      public int ViewCount { get; set; }
      public int DownloadCount { get; set; }
      public int LikeCount { get; set; }
      public int CommentCount { get; set; }
      /// <summary>
      /// CreationDate and ModifiedDate are not nullable, so if absent they hold DateTime.MinValue;
      /// PublishDate is nullable and stays null when absent.
      /// </summary>
      public DateTime CreationDate { get; set; }
      public DateTime? PublishDate { get; set; }
      public DateTime ModifiedDate { get; set; }
      public MediaFileDTO MainImage { get; set; }
      public MediaFileDTO MainThumbnail { get; set; }
      public bool IsDownloadable { get; set; }
      public bool IsPartsListAvailable { get; set; }
      public bool IsForcedPrivate { get; set; }
      public bool IsPublished { get; set; }
  }

  /// <summary>
  /// Inherits every GalleryModelDTO property, so a details body carries the list item's fields plus
  /// part, lot and color counts, images and description contents.
  /// </summary>
  public class GalleryModelDetailsDTO : GalleryModelDTO
  {
      public int PartCount { get; set; }
      public int LotCount { get; set; }
      public int ColorCount { get; set; }
      public bool HasCustomParts { get; set; }
      public List<MediaFileWithThumbnailDTO> Images { get; set; }
      public List<ContentItemDTO> DescriptionContents { get; set; }
  }

  public class GalleryModelListResponseDTO
  {
      public int PageNumber { get; set; }
      public int TotalCount { get; set; }
      /// <summary>
      /// Each entry is the base GalleryModelDTO, without the details-only fields such as Images or
      /// PartCount.
      /// </summary>
      public List<GalleryModelDTO> Models { get; set; }
  }

  public class GalleryModelDetailsResponseDTO
  {
      public GalleryModelDetailsDTO Model { get; set; }
  }

  public class ModelFileResponseDTO
  {
      public string DownloadUrl { get; set; }
  }

  public class ModelLikedResponseDTO
  {
      public int ModelId { get; set; }
      public bool IsLiked { get; set; }
  }

  public class ModelsLikedResponseDTO
  {
      public List<ModelLikedResponseDTO> ModelsLiked { get; set; }
  }

  public class ItemInventoryEntryVariantDTO
  {
      public string ItemNumber { get; set; }
      /// <summary>
      /// Nullable here, while WantedItemDTO's ItemType is not.
      /// </summary>
      public ItemTypeDTO? ItemType { get; set; }
      public string Name { get; set; }
      public int ColorId { get; set; }
      public int Quantity { get; set; }
      public int ExtraQuantity { get; set; }
  }

  public class ItemInventoryEntryDTO
  {
      public ItemInventoryEntryVariantDTO Item { get; set; }
      /// <summary>
      /// Sticker variants use the same shape as the main item, with their own number, color and
      /// quantities.
      /// </summary>
      public List<ItemInventoryEntryVariantDTO> StickerVariants { get; set; }
  }

  public class ItemInventoryDTO
  {
      public string ItemNumber { get; set; }
      public ItemTypeDTO? ItemType { get; set; }
      public string Name { get; set; }
      public List<ItemInventoryEntryDTO> Entries { get; set; }
  }

  public class InventoriesResponseDTO
  {
      public List<ItemInventoryDTO> Items { get; set; }
  }

  public class LEGOSetInfoDTO
  {
      public string SetNumber { get; set; }
      public string SetName { get; set; }
      public string CategoryName { get; set; }
      public int ReleaseYear { get; set; }
      public int PartCount { get; set; }
      public int LotCount { get; set; }
  }

  public class LEGOSetListResponseDTO
  {
      /// <summary>
      /// There is no parameterless constructor; values arrive through these arguments, and the list
      /// reference is stored as given, not copied.
      /// </summary>
      public LEGOSetListResponseDTO(int pageNumber, int totalCount, List<LEGOSetInfoDTO> sets)
      {
          PageNumber = pageNumber;
          TotalCount = totalCount;
          Sets = sets;
      }

      public int PageNumber { get; set; }
      public int TotalCount { get; set; }
      public List<LEGOSetInfoDTO> Sets { get; set; }
  }

  public class WantedItemDTO
  {
      public string ItemNumber { get; set; }
      /// <summary>
      /// Not nullable, so an omitted type becomes the enum's zero member rather than null.
      /// </summary>
      public ItemTypeDTO ItemType { get; set; }
      public int ColorId { get; set; }
      public int Quantity { get; set; }
  }

  public class UploadWantedListRequestDTO
  {
      /// <summary>
      /// As with LEGOSetListResponseDTO, the items list is stored by reference, so later changes to
      /// the caller's list show up here.
      /// </summary>
      public UploadWantedListRequestDTO(string name, List<WantedItemDTO> items)
      {
          Name = name;
          Items = items;
      }

      public string Name { get; set; }
      public List<WantedItemDTO> Items { get; set; }
  }

  public class UploadWantedListResponseDTO
  {
      public string CompleteUploadUrl { get; set; }
  }

  public class ThirdPartyServicesStatusResponseDTO
  {
      public bool IsPriviNexOnline { get; set; }
  }
}
