/*
 * Describes a project item view filled from InitializationData, which holds a name, thumbnail,
 * published flag and modified date.
 */
using System;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IMyStudioItemViewComponent : IModelItemViewComponent<IMyStudioItemViewComponent.InitializationData>
    {
        new struct InitializationData : IModelItemViewComponent<InitializationData>.IData, IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public Texture Thumbnail { get; set; }
            public bool IsPublished { get; set; }
            public DateTime ModifiedDate { get; set; }

            #region IEquatable

            /// <summary>
            /// Only Name and Thumbnail take part, so two values that differ only in IsPublished or
            /// ModifiedDate are equal. The hash uses the same two fields so that it agrees with
            /// Equals.
            /// </summary>
            public bool Equals(InitializationData other)
            {
                return Name == other.Name && Equals(Thumbnail, other.Thumbnail);
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData data && Equals(data);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Name, Thumbnail);
            }

            #endregion
        }
    }
}
