/*
 * Enumerations for item types, VAT modes and the sort keys of the collection and wanted lists.
 * BLItemType holds upper- and mixed-case names as separate values, so PART is 0 while Part is 3.
 */
namespace Studio.NorveVik.Enums
{
    public enum BLItemType
    {
        PART, SET, MINIFIG, Part, Set, Minifig, Book, Gear, Catalog, Instruction, UnsortedLot, OriginalBox
    }

    public enum BLVATType
    {
        VATEXCLUDING,
        VATEXCLUDINGINCLUDINGVATSELLINGCOUNTRIES_NONVATBUYINGCOUNTRIES,
        VATEXCLUDINGINCLUDINGVATSELLINGCOUNTRIES_VATCHARGEBUYINGCOUNTRIES,
        VATEXCLUDINGADDEDCOUNTRIESINSELLERSCOUNTRY_BUYINGCOUNTRIES
    }
}

namespace Studio.NorveVik.Enums.MyCollection
{
    public enum MyCollectionSortType
    {
        ADDED
    }
}

namespace Studio.NorveVik.API.Enums.Wanted
{
    public enum WantedItemSortType
    {
        Added
    }
}
