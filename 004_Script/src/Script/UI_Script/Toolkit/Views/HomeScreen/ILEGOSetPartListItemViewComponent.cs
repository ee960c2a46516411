/*
 * Declares a part list item component whose displayed data is an InitializationData record. The
 * record has value equality, with a hash built over the same properties Equals compares.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface ILEGOSetPartListItemViewComponent : IDataViewComponent<ILEGOSetPartListItemViewComponent.InitializationData>
    {
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string PartNumber { get; set; }
            public string PartName { get; set; }
            public int BLColorID { get; set; }
            public Texture2D Thumbnail { get; set; }
            public int Quantity { get; set; }
            public bool ExistsInStudio { get; set; }
            /// <summary>
            /// Turned into link markup around the part number by the view component.
            /// </summary>
            public string CatalogURL { get; set; }

            public bool Equals(InitializationData other)
            {
                // Strings compare by value and Thumbnail through object.Equals, so two null
                // thumbnails count as equal.
                return PartNumber == other.PartNumber && PartName == other.PartName &&
                       Equals(Thumbnail, other.Thumbnail) && Quantity == other.Quantity &&
                       ExistsInStudio == other.ExistsInStudio && CatalogURL == other.CatalogURL;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(PartNumber, PartName, Thumbnail, Quantity, ExistsInStudio, CatalogURL);
            }
        }
    }
}
