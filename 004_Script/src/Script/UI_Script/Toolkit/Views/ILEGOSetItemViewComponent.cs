/*
 * Describes a set item view whose InitializationData holds a name, part count and thumbnail.
 * Equality and hashing use all three fields, and ToString writes the name and part count as JSON.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    public interface ILEGOSetItemViewComponent : IModelItemViewComponent<ILEGOSetItemViewComponent.InitializationData>
    {
        new struct InitializationData : IModelItemViewComponent<InitializationData>.IData, IEquatable<InitializationData>
        {
            public string Name { get; set; }
            /// <summary>
            /// The set item view below shows a negative count as loading text, while zero, the
            /// struct default, prints as a count.
            /// </summary>
            public int PartCount { get; set; }
            /// <summary>
            /// Excluded from the JSON that ToString writes.
            /// </summary>
            [JsonIgnore]
            public Texture Thumbnail { get; set; }

            #region IEquatable

            public bool Equals(InitializationData other)
            {
                return Name == other.Name &&
                       PartCount == other.PartCount &&
                       Equals(Thumbnail, other.Thumbnail);
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData data && Equals(data);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Name, PartCount, Thumbnail);
            }

            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }

            #endregion
        }
    }
}
