/*
 * Value type describing one featured entry as read from JSON: a name, link, image and video
 * addresses with the video size, button and label text, and a display mode. Equality compares all
 * nine properties, and the hash combines the same nine values, so equal items hash alike. ToString
 * returns the item's JSON form.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Script.Services.FeaturedItems
{
    public struct FeaturedItem : IEquatable<FeaturedItem>
    {
        public string Name { get; set; }
        public string LinkUrl { get; set; }
        public string ImageUrl { get; set; }
        public string VideoUrl { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public string ButtonText { get; set; }
        public string LabelText { get; set; }
        
        /// <summary>
        /// StringEnumConverter reads and writes DisplayMode by its name, such as "Once", instead of
        /// a number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public FeaturedItemDisplayMode DisplayMode { get; set; }

        public bool Equals(FeaturedItem other)
        {
            // Strings are compared with ==, which is ordinal and case-sensitive, so names that
            // differ only in case make the items unequal.
            return Name == other.Name && LinkUrl == other.LinkUrl && ImageUrl == other.ImageUrl && VideoUrl == other.VideoUrl && VideoWidth == other.VideoWidth && VideoHeight == other.VideoHeight &&ButtonText == other.ButtonText && LabelText == other.LabelText && DisplayMode == other.DisplayMode;
        }

        public override bool Equals(object obj)
        {
            return obj is FeaturedItem other && Equals(other);
        }

        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            hash.Add(Name);
            hash.Add(LinkUrl);
            hash.Add(ImageUrl);
            hash.Add(VideoUrl);
            hash.Add(VideoWidth);
            hash.Add(VideoHeight);
            hash.Add(ButtonText);
            hash.Add(LabelText);
            hash.Add((int)DisplayMode);
            return hash.ToHashCode();
        }

        public static bool operator==(FeaturedItem left, FeaturedItem right) => left.Equals(right);

        public static bool operator!=(FeaturedItem left, FeaturedItem right) => !left.Equals(right);

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
