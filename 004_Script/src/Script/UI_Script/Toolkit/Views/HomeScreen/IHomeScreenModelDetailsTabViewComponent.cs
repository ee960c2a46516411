/*
 * Declares the model-details tab contract: an image slideshow, a description view, a data record,
 * an ownership flag, and import and like events. InitializationData is a value record with
 * field-by-field equality, a matching hash and a JSON ToString.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenModelDetailsTabViewComponent
    {
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string ModelName { get; set; }
            public int ModelID { get; set; }
            public IHomeScreenView.AccountInfo Creator { get; set; }
            public DateTime ModifiedDate { get; set; }
            public int LotCount { get; set; }
            public int PartCount { get; set; }
            public int ColorCount { get; set; }
            public bool ContainsCustomParts { get; set; }
            public int ViewCount { get; set; }
            public int DownloadCount { get; set; }
            public int LikeCount { get; set; }
            public bool IsLikedByMe { get; set; }
            public bool IsDownloadable { get; set; }
            public bool IsPublished { get; set; }
            
            /// <summary>
            /// All fourteen properties take part; strings compare by value with ==, and Creator
            /// uses AccountInfo's own equality.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return ModelName == other.ModelName && ModelID == other.ModelID && Creator.Equals(other.Creator) &&
                       ModifiedDate.Equals(other.ModifiedDate) && LotCount == other.LotCount &&
                       PartCount == other.PartCount && ColorCount == other.ColorCount &&
                       ContainsCustomParts == other.ContainsCustomParts && ViewCount == other.ViewCount &&
                       DownloadCount == other.DownloadCount && LikeCount == other.LikeCount &&
                       IsLikedByMe == other.IsLikedByMe && IsDownloadable == other.IsDownloadable && IsPublished == other.IsPublished;
            }

            public override bool Equals(object obj)
            {
                // Returns false for null or any other type, so boxed comparisons agree with the
                // typed overload.
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                // Adds the same fourteen properties that Equals compares, so equal records hash
                // alike.
                HashCode hashCode = new HashCode();
                hashCode.Add(ModelName);
                hashCode.Add(ModelID);
                hashCode.Add(Creator);
                hashCode.Add(ModifiedDate);
                hashCode.Add(LotCount);
                hashCode.Add(PartCount);
                hashCode.Add(ColorCount);
                hashCode.Add(ContainsCustomParts);
                hashCode.Add(ViewCount);
                hashCode.Add(DownloadCount);
                hashCode.Add(LikeCount);
                hashCode.Add(IsLikedByMe);
                hashCode.Add(IsDownloadable);
                hashCode.Add(IsPublished);
                return hashCode.ToHashCode();
            }
            
            public override string ToString()
            {
                // Serializes through Newtonsoft.Json; Creator's Avatar is marked JsonIgnore, so
                // only its Username is written.
                return JsonConvert.SerializeObject(this);
            }
        }

        ISlideShowViewComponent<ImageSlideData> ModelImageSlideShow { get; }
        IWebContentViewComponent ModelDescription { get; }
        /// <summary>
        /// Setting Data replaces the whole record, since it is a struct copied by value.
        /// </summary>
        InitializationData Data { get; set; }
        
        bool IsMyCreation { get; set; }
        
        public event Action ImportButtonPressed;
        public event Action LikeButtonPressed;
    }
}
