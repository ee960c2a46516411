/*
 * A list of inventory entries as read from the service.
 */
namespace Studio.NorveVik.Models.Affiliate
{
    public class SubsetList {
        public SubsetItem[] Entries { get; set; }
    }
}
