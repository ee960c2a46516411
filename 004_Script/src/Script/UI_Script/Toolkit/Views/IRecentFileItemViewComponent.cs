/*
 * Describes a recent-file item view filled from InitializationData, which holds a name, thumbnail,
 * sample flag and part count.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IRecentFileItemViewComponent : IModelItemViewComponent<IRecentFileItemViewComponent.InitializationData>
    {
        new struct InitializationData : IModelItemViewComponent<InitializationData>.IData, IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public Texture Thumbnail { get; set; }
            public bool IsSample { get; set; }
            public int PartCount { get; set; }

            #region IEquatable

            public bool Equals(InitializationData other)
            {
                // All four fields must match. Thumbnail uses the static object.Equals, so two null
                // thumbnails are equal, but null against a texture is not.
                return Name == other.Name && Equals(Thumbnail, other.Thumbnail) && IsSample == other.IsSample && PartCount == other.PartCount;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData data && Equals(data);
            }

            public override int GetHashCode()
            {
                // Hashes the same four fields that Equals compares, so equal values always share a
                // hash.
                return HashCode.Combine(Name, Thumbnail, IsSample, PartCount);
            }

            #endregion
        }
    }
}
