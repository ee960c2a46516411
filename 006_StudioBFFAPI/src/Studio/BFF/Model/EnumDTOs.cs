/*
 * Defines the string-serialized enums for this model namespace, each marked so Newtonsoft.Json
 * writes the `EnumMember` text instead of the integer. Every `EnumMember` value matches its member
 * name, and every member has an explicit number starting at zero. Several enums share member names
 * but not numbers, so values must be mapped between them by name.
 */
namespace Studio.BFF.Model
{
  using Newtonsoft.Json;
  using Newtonsoft.Json.Converters;
  using System.Runtime.Serialization;

  /// <summary>
  /// The type-level attribute applies the converter wherever this enum is serialized with
  /// Newtonsoft.Json, so no per-property converter is needed.
  /// </summary>
  [JsonConverter(typeof(StringEnumConverter))]
  public enum APIStatusTypeDTO
  {
      /// <summary>
      /// The `EnumMember` value, not the C# identifier, is the JSON text. Renaming a member
      /// therefore leaves the wire format unchanged, while changing this string changes the
      /// contract.
      /// </summary>
      [EnumMember(Value = "Active")]
      Active = 0,
      [EnumMember(Value = "Deprecated")]
      Deprecated = 1,
      [EnumMember(Value = "Sunset")]
      Sunset = 2,
      /// <summary>
      /// Because `Active` is 0, an unset field of this type defaults to `Active`, not `Unknown`.
      /// </summary>
      [EnumMember(Value = "Unknown")]
      Unknown = 3,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum AppTypeDTO
  {
      /// <summary>
      /// An unset field of this type defaults to `EarlyAccess`, the zero member.
      /// </summary>
      [EnumMember(Value = "EarlyAccess")]
      EarlyAccess = 0,
      [EnumMember(Value = "Production")]
      Production = 1,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum BLGalleryCategoryDTO
  {
      /// <summary>
      /// This enum is `GalleryCategoryDTO` with `Popular` inserted at 0 and `StaffPicks` added, so
      /// every shared name is offset by one. Casting `Vehicle` (1) to `GalleryCategoryDTO` yields
      /// `Space`, so convert by name.
      /// </summary>
      [EnumMember(Value = "Popular")]
      Popular = 0,
      [EnumMember(Value = "Vehicle")]
      Vehicle = 1,
      [EnumMember(Value = "Space")]
      Space = 2,
      [EnumMember(Value = "Mecha")]
      Mecha = 3,
      [EnumMember(Value = "Building")]
      Building = 4,
      [EnumMember(Value = "Animal")]
      Animal = 5,
      [EnumMember(Value = "Character")]
      Character = 6,
      [EnumMember(Value = "Seasonal")]
      Seasonal = 7,
      [EnumMember(Value = "Life")]
      Life = 8,
      [EnumMember(Value = "Misc")]
      Misc = 9,
      [EnumMember(Value = "StaffPicks")]
      StaffPicks = 10,
      /// <summary>
      /// `Unknown` is 11 here but 9 in `GalleryCategoryDTO`.
      /// </summary>
      [EnumMember(Value = "Unknown")]
      Unknown = 11,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum BLGalleryModelSortTypeDTO
  {
      /// <summary>
      /// An unset sort field defaults to `Likes`.
      /// </summary>
      [EnumMember(Value = "Likes")]
      Likes = 0,
      [EnumMember(Value = "Views")]
      Views = 1,
      [EnumMember(Value = "Downloads")]
      Downloads = 2,
      [EnumMember(Value = "RecentlyLiked")]
      RecentlyLiked = 3,
      [EnumMember(Value = "PublishDate")]
      PublishDate = 4,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum BLGalleryPublishDateFilterDTO
  {
      /// <summary>
      /// The zero member, `AnyTime`, is the default, so an omitted value applies no date limit.
      /// </summary>
      [EnumMember(Value = "AnyTime")]
      AnyTime = 0,
      [EnumMember(Value = "Past24Hours")]
      Past24Hours = 1,
      [EnumMember(Value = "PastWeek")]
      PastWeek = 2,
      [EnumMember(Value = "PastMonth")]
      PastMonth = 3,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum BLGalleryVisibilityFilterDTO
  {
      /// <summary>
      /// An unset field of this type defaults to `AllDesigns`, the zero member.
      /// </summary>
      [EnumMember(Value = "AllDesigns")]
      AllDesigns = 0,
      [EnumMember(Value = "ForDisplayOnly")]
      ForDisplayOnly = 1,
      [EnumMember(Value = "Downloadable")]
      Downloadable = 2,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum BLSortOrderDTO
  {
      /// <summary>
      /// `Descending` is the zero member, so an unset sort order is descending.
      /// </summary>
      [EnumMember(Value = "Descending")]
      Descending = 0,
      [EnumMember(Value = "Ascending")]
      Ascending = 1,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum ContentItemTypeDTO
  {
      /// <summary>
      /// The numbers are explicit, so inserting a member must not shift the existing values.
      /// </summary>
      [EnumMember(Value = "HTMLText")]
      HTMLText = 0,
      [EnumMember(Value = "MediaFile")]
      MediaFile = 1,
      [EnumMember(Value = "ExternalLink")]
      ExternalLink = 2,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum FeaturedItemDisplayModeDTO
  {
      /// <summary>
      /// An unset field of this type defaults to `Default`, the zero member.
      /// </summary>
      [EnumMember(Value = "Default")]
      Default = 0,
      [EnumMember(Value = "Once")]
      Once = 1,
      [EnumMember(Value = "NPS")]
      NPS = 2,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum GalleryCategoryDTO
  {
      /// <summary>
      /// `Vehicle` is 0 here, unlike `BLGalleryCategoryDTO`, where it is 1.
      /// </summary>
      [EnumMember(Value = "Vehicle")]
      Vehicle = 0,
      [EnumMember(Value = "Space")]
      Space = 1,
      [EnumMember(Value = "Mecha")]
      Mecha = 2,
      [EnumMember(Value = "Building")]
      Building = 3,
      [EnumMember(Value = "Animal")]
      Animal = 4,
      [EnumMember(Value = "Character")]
      Character = 5,
      [EnumMember(Value = "Seasonal")]
      Seasonal = 6,
      [EnumMember(Value = "Life")]
      Life = 7,
      [EnumMember(Value = "Misc")]
      Misc = 8,
      [EnumMember(Value = "Unknown")]
      Unknown = 9,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum ItemTypeDTO
  {
      /// <summary>
      /// Numbering is fixed from `Minifig` (0) to `OriginalBox` (8). New members must take new
      /// numbers so stored integers keep their meaning.
      /// </summary>
      [EnumMember(Value = "Minifig")]
      Minifig = 0,
      [EnumMember(Value = "Part")]
      Part = 1,
      [EnumMember(Value = "Set")]
      Set = 2,
      [EnumMember(Value = "Book")]
      Book = 3,
      [EnumMember(Value = "Gear")]
      Gear = 4,
      [EnumMember(Value = "Catalog")]
      Catalog = 5,
      [EnumMember(Value = "Instruction")]
      Instruction = 6,
      [EnumMember(Value = "UnsortedLot")]
      UnsortedLot = 7,
      [EnumMember(Value = "OriginalBox")]
      OriginalBox = 8,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum LEGOSetSortTypeDTO
  {
      /// <summary>
      /// An unset sort field of this type defaults to `SetName`.
      /// </summary>
      [EnumMember(Value = "SetName")]
      SetName = 0,
      [EnumMember(Value = "ReleaseYear")]
      ReleaseYear = 1,
      [EnumMember(Value = "PartCount")]
      PartCount = 2,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum MediaTypeEnumDTO
  {
      /// <summary>
      /// An unset field of this type defaults to `Image`, the zero member.
      /// </summary>
      [EnumMember(Value = "Image")]
      Image = 0,
      [EnumMember(Value = "Video")]
      Video = 1,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum MyGalleryModelPublishStatusDTO
  {
      /// <summary>
      /// `All` is the zero member, so an unset filter includes both private and published models.
      /// </summary>
      [EnumMember(Value = "All")]
      All = 0,
      [EnumMember(Value = "Private")]
      Private = 1,
      [EnumMember(Value = "Published")]
      Published = 2,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum MyGalleryModelSortTypeDTO
  {
      /// <summary>
      /// An unset sort field of this type defaults to `CreationDate`.
      /// </summary>
      [EnumMember(Value = "CreationDate")]
      CreationDate = 0,
      [EnumMember(Value = "ModelName")]
      ModelName = 1,
      [EnumMember(Value = "ModifiedDate")]
      ModifiedDate = 2,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum OSTypeDTO
  {
      /// <summary>
      /// An unset field of this type defaults to `MacOS`, the zero member.
      /// </summary>
      [EnumMember(Value = "MacOS")]
      MacOS = 0,
      [EnumMember(Value = "Win32")]
      Win32 = 1,
      [EnumMember(Value = "Win64")]
      Win64 = 2,
  }

  [JsonConverter(typeof(StringEnumConverter))]
  public enum VATTypeDTO
  {
      /// <summary>
      /// `Default` is the zero member, so an unset value of this type serializes as "Default".
      /// </summary>
      [EnumMember(Value = "Default")]
      Default = 0,
      [EnumMember(Value = "EU")]
      EU = 1,
      [EnumMember(Value = "Norway")]
      Norway = 2,
      [EnumMember(Value = "UK")]
      UK = 3,
  }
}
