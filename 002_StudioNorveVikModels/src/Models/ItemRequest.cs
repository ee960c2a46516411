/*
 * Item lookup requests and the basic item shapes that go with them; FromItemNumberArray turns a
 * set of numbers into requests of one shared type.
 */
using Studio.NorveVik.Enums;

namespace Studio.NorveVik.Models
{
    public class ItemRequest
    {
        public string ItemNumber { get; set; }
        public BLItemType Type { get; set; }

        /// <summary>
        /// Keeps input order and entries as given, so ["10001", null] gives two requests of type
        /// SET; a null array throws.
        /// </summary>
        public static ItemRequest[] FromItemNumberArray(string[] itemNumbers, BLItemType type = BLItemType.SET)
        {
            var requests = new ItemRequest[itemNumbers.Length];
            for (int i = 0; i < itemNumbers.Length; i++)
            {
                requests[i] = new ItemRequest { ItemNumber = itemNumbers[i], Type = type };
            }
            return requests;
        }
    }

    public class ItemBase
    {
        public string ItemNumber { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class ColoredItem
    {
        public ItemBase Item { get; set; }
        public int ColorId { get; set; }
    }
}
