/*
 * A mutable description of one part line with value equality over all twelve properties. Equals
 * and GetHashCode cover the same fields, so equal instances hash equally. An instance changed
 * after being placed in a hashed collection will no longer be found under its old hash.
 */
using System;
using Studio.NorveVik.Enums;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetPartInfo : IEquatable<LEGOSetPartInfo>
    {
        public string BLItemNumber { get; set; }
        public string LDrawItemNumber { get; set; }
        public string PartDescription { get; set; }
        public BLItemType ItemType { get; set; }
        public bool IsSticker { get; set; }
        public int Quantity { get; set; }
        public string ColorName { get; set; }
        public int BLColorID { get; set; }
        public int LDrawColorID { get; set; }
        public string ImageURL { get; set; }
        public string CatalogURL { get; set; }

        // Should use when an invalid part from set detected
        public bool IsUndetermined { get; set; }

        /// <summary>
        /// Strings are compared with ==, which is ordinal and case-sensitive, and two null strings
        /// count as equal. Every one of the twelve properties must match.
        /// </summary>
        public bool Equals(LEGOSetPartInfo other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return BLItemNumber == other.BLItemNumber
                   && LDrawItemNumber == other.LDrawItemNumber
                   && PartDescription == other.PartDescription
                   && ItemType == other.ItemType
                   && IsSticker == other.IsSticker
                   && Quantity == other.Quantity
                   && ColorName == other.ColorName
                   && BLColorID == other.BLColorID
                   && LDrawColorID == other.LDrawColorID
                   && ImageURL == other.ImageURL
                   && CatalogURL == other.CatalogURL
                   && IsUndetermined == other.IsUndetermined;
        }

        /// <summary>
        /// The exact-type check means an instance of a derived type never equals a base instance
        /// through this overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((LEGOSetPartInfo)obj);
        }

        /// <summary>
        /// Adds the fields in the same set Equals compares, with the enum hashed as its int value.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hashCode = new();
            hashCode.Add(BLItemNumber);
            hashCode.Add(LDrawItemNumber);
            hashCode.Add(PartDescription);
            hashCode.Add((int)ItemType);
            hashCode.Add(IsSticker);
            hashCode.Add(Quantity);
            hashCode.Add(ColorName);
            hashCode.Add(BLColorID);
            hashCode.Add(LDrawColorID);
            hashCode.Add(ImageURL);
            hashCode.Add(CatalogURL);
            hashCode.Add(IsUndetermined);
            return hashCode.ToHashCode();
        }
    }
}
