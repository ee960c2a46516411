/*
 * Data shapes for the wanted list: filters, search results, the parts turned into upload XML, the
 * XML result with its unknown count, and the add response.
 */
using Studio.NorveVik.Enums;
using Studio.NorveVik.Models.Account;

namespace Studio.NorveVik.Models.Wanted
{
    public class WantedItemFilters
    {
        public BLItemType[] ItemTypes { get; set; }
    }

    public class WantedItem
    {
        public string ItemNumber { get; set; }
        public int ItemSequenceNumber { get; set; }
    }

    public class WantedListSearchResult
    {
        public WantedItem[] WantedItems { get; set; }
    }

    public class WantedPriviNexPart
    {
        public string ItemType { get; set; }
        public string ItemNumber { get; set; }
        public int ColorId { get; set; }
        public int MinimumQuantity { get; set; }
    }

    public class WantedXMLResult
    {
        public string XML { get; set; }
        public int NumberOfUnknownItems { get; set; }
    }

    /// <summary>
    /// Adds the unknown-item count and an upload URL to the fields of AccountResponse.
    /// </summary>
    public class AddToWantedListResponse : AccountResponse
    {
        public int NumberOfUnknownItems { get; set; }
        public string CompleteUploadUrl { get; set; }
    }
}
