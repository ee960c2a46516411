/*
 * Describes a gallery entry view that raises LikeButtonPressed and is filled from
 * InitializationData, which holds the entry's name, thumbnail, like count and two flags. Equality
 * and hashing cover all five fields, and ToString gives the other fields as JSON.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IGalleryItemViewComponent : IModelItemViewComponent<IGalleryItemViewComponent.InitializationData>
    {
        event Action LikeButtonPressed;

        /// <summary>
        /// The new modifier hides the InitializationData nested in the base interface, so inside
        /// this interface that name means this struct.
        /// </summary>
        new struct InitializationData : IModelItemViewComponent<InitializationData>.IData, IEquatable<InitializationData>
        {
            public string Name { get; set; }

            /// <summary>
            /// Left out of the JSON that ToString writes, so that string carries only the name,
            /// count and flags.
            /// </summary>
            [JsonIgnore]
            public Texture Thumbnail { get; set; }

            public int LikeCount { get; set; }
            public bool IsLikedByMe { get; set; }
            public bool IsDownloadable { get; set; }

            #region IEquatable

            public bool Equals(InitializationData other)
            {
                // Thumbnail goes through the static object.Equals, so two null thumbnails match,
                // but a null never matches a set one.
                return Name == other.Name &&
                       Equals(Thumbnail, other.Thumbnail) &&
                       LikeCount == other.LikeCount &&
                       IsLikedByMe == other.IsLikedByMe &&
                       IsDownloadable == other.IsDownloadable;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData data && Equals(data);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Name, Thumbnail, LikeCount, IsLikedByMe, IsDownloadable);
            }

            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }

            #endregion
        }
    }
}
