/*
 * Models read from the affiliate service's JSON answers: price guides with ordered and inventory
 * totals for new and used stock, an item's physical size and weight, and its known colours.
 */
namespace Studio.NorveVik.Models.Affiliate
{
    public class PriceGuide
    {
        public ItemBase item { get; set; }
        public int ColorId { get; set; }
        /// <summary>
        /// Each detail starts as an empty object, so a detail missing from the answer reads as zero
        /// totals rather than null.
        /// </summary>
        public PriceDetail OrderedNew { get; set; } = new PriceDetail();
        public PriceDetail OrderedUsed { get; set; } = new PriceDetail();
        public PriceDetail InventoryNew { get; set; } = new PriceDetail();
        public PriceDetail InventoryUsed { get; set; } = new PriceDetail();
    }

    public class PriceDetail
    {
        public decimal TotalPrice { get; set; }
        public int TotalQuantity { get; set; }
    }

    public class ItemPhysicalInfo
    {
        public string ItemNumber { get; set; }
        public string Name { get; set; }
        public double Weight { get; set; }
        public double DimensionX { get; set; }
        public double DimensionY { get; set; }
        public double DimensionZ { get; set; }
    }

    public class ItemKnownColors
    {
        public string Id { get; set; }
        public KnownColor[] Colors { get; set; }
    }

    public class KnownColor
    {
        public int Id { get; set; }
    }
}
