/*
 * A gallery model as the backend sends it: creator, category, counts, dates, images and publish
 * status. StringEnumConverter writes both enums to JSON by member name. Renaming a member
 * therefore changes the wire format, while the numbers assigned below matter only in code.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Studio.Backend.Model
{
    /// <summary>
    /// A model published to the gallery.
    /// </summary>
    public class GalleryModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum CategoryEnum
        {
            Vehicle = 1,
            Space = 2,
            Mecha = 3,
            Building = 4,
            Animal = 5,
            Character = 6,
            Seasonal = 7,
            Life = 8,
            Misc = 9,
            Unknown = 10
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum PublishStatusEnum
        {
            Private = 0,
            Publish = 1
        }

        public int ModelId { get; set; }

        public string ModelName { get; set; }

        public PriviNexUser Creator { get; set; }

        /// <summary>
        /// Nullable, so an absent category stays null; a plain enum would default to 0, which no
        /// member here has.
        /// </summary>
        public CategoryEnum? Category { get; set; }

        public int ViewCount { get; set; }

        public int DownloadCount { get; set; }

        public int LikeCount { get; set; }

        public int CommentCount { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime PublishDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public ImageFile MainImage { get; set; }

        public ImageFile MainThumbnail { get; set; }

        public bool IsDownloadable { get; set; }

        public bool IsPartsListAvailable { get; set; }

        public bool IsForcedPrivate { get; set; }

        public PublishStatusEnum PublishStatus { get; set; }
    }
}
