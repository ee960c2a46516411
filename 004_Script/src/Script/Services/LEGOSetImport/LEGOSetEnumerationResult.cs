/*
 * An immutable value that pairs a SubsetItem with its total quantity and two flags: whether it is
 * a sticker and whether it is part of a minifigure. The fields are readonly and set only by the
 * constructor.
 */
using Studio.NorveVik.Models.Affiliate;

namespace Script.Services.LEGOSetImport
{
    public struct LEGOSetEnumerationResult
    {
        public readonly SubsetItem Item;
        public readonly int TotalQuantity;
        public readonly bool IsSticker;
        public readonly bool IsPartOfMinifigure;

        public LEGOSetEnumerationResult(SubsetItem item, int totalQuantity, bool isSticker, bool isPartOfMinifigure)
        {
            Item = item;
            TotalQuantity = totalQuantity;
            IsSticker = isSticker;
            IsPartOfMinifigure = isPartOfMinifigure;
        }
    }
}
