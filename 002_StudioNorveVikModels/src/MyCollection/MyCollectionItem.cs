/*
 * One entry of the user's collection as the collection service returns it, with its inventory id
 * and update time.
 */
namespace Studio.NorveVik.Models.MyCollection
{
    public class MyCollectionItem
    {
        public string ItemNumber { get; set; }
        public int SequenceNumber { get; set; }
        public int Color { get; set; }
        public int Quantity { get; set; }
        public long InventoryItemID { get; set; }
        public long UpdateTime { get; set; }
    }
}
