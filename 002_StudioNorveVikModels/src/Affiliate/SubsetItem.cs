/*
 * One entry of an item's inventory, with quantities, alternate and counterpart flags and nested
 * sub-parts.
 */
namespace Studio.NorveVik.Models.Affiliate
{
    public struct SubsetItem {
        public ItemBase Item { get; set; }
        public int ColorId { get; set; }
        public int Quantity { get; set; }
        public int ExtraQuantity { get; set; }
        public bool IsAlternate { get; set; }
        public bool IsCounterpart { get; set; }
        public SubsetItem[] SubParts { get; set; }
    }
}
