/*
 * Holds local inventory and wanted-list models, plus helpers that turn an ItemType into its name
 * or a one-letter code and back. The inventory types nest recursively. An InventoryItem may carry
 * InventoryEntry objects, each entry wraps InventoryEntryVariant objects, and each variant points
 * back to a further InventoryItem. WantedList converts its items into backend WantedItemDTO
 * objects through the item type mapping.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Studio.BFF.Model;

namespace Script.DataModels
{
    public static class ItemTypeExtension
    {
        /// <summary>
        /// Returns the member's identifier via nameof, so Part yields "Part". An undefined value
        /// throws, where ToString would instead give the number as text.
        /// </summary>
        public static string Name(this ItemType val) {
            switch (val) {
                case ItemType.Minifig:
                    return nameof(ItemType.Minifig);
                case ItemType.Part:
                    return nameof(ItemType.Part);
                case ItemType.Set:
                    return nameof(ItemType.Set);
                case ItemType.Book:
                    return nameof(ItemType.Book);
                case ItemType.Gear:
                    return nameof(ItemType.Gear);
                case ItemType.Catalog:
                    return nameof(ItemType.Catalog);
                case ItemType.Instruction:
                    return nameof(ItemType.Instruction);
                case ItemType.UnsortedLot:
                    return nameof(ItemType.UnsortedLot);
                case ItemType.OriginalBox:
                    return nameof(ItemType.OriginalBox);
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(val), val, null);
            }
        }
        
        /// <summary>
        /// Gives one letter per item type, upper case by default; for example, Minifig gives "M",
        /// or "m" with lowercase set to true. The nine letters are distinct, so FromLetter maps
        /// each back to the same member.
        /// </summary>
        public static string Letter(this ItemType val, bool lowercase=false) {
            switch (val) {
                case ItemType.Minifig:
                    return lowercase?"m":"M";
                case ItemType.Part:
                    return lowercase?"p":"P";
                case ItemType.Set:
                    return lowercase?"s":"S";
                case ItemType.Book:
                    return lowercase?"b":"B";
                case ItemType.Gear:
                    return lowercase?"g":"G";
                case ItemType.Catalog:
                    return lowercase?"c":"C";
                case ItemType.Instruction:
                    return lowercase?"i":"I";
                case ItemType.UnsortedLot:
                    return lowercase?"u":"U";
                case ItemType.OriginalBox:
                    return lowercase?"o":"O";
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(val), val, null);
            }
        }

        /// <summary>
        /// Accepts either case, so 's' and 'S' both give Set. Any other character throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static ItemType FromLetter(char letter) {
            switch (letter) {
                case 'M':
                case 'm': return ItemType.Minifig;
                case 'P':
                case 'p': return ItemType.Part;
                case 'S':
                case 's': return ItemType.Set;
                case 'B':
                case 'b': return ItemType.Book;
                case 'G':
                case 'g': return ItemType.Gear;
                case 'C':
                case 'c': return ItemType.Catalog;
                case 'I':
                case 'i': return ItemType.Instruction;
                case 'U':
                case 'u': return ItemType.UnsortedLot;
                case 'O':
                case 'o': return ItemType.OriginalBox;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(letter), letter, null);
            }
        }
    }
    
    public class InventoryItem
    {
        public string ItemNumber { get; set; }
        public string ItemName { get; set; }
        public ItemType ItemType { get; set; }
        /// <summary>
        /// May be null when the item has no sub-item list, so code that walks the tree must check
        /// it first.
        /// </summary>
        [CanBeNull]
        public List<InventoryEntry> SubItems { get; set; }
    }

    public class InventoryEntry
    {
        public InventoryEntryVariant Item { get; set; }
        public List<InventoryEntryVariant> StickerVariants { get; set; }
    }

    public class InventoryEntryVariant
    {
        public InventoryItem Item { get; set; }
        public int Quantity { get; set; }
        public int ExtraQuantity { get; set; }
        public int ColorId { get; set; }
    }

    public class WantedList
    {
        public string Name { get; set; }
        public int NumberOfUnknownItems { get; set; }
        public List<WantedItem> Items { get; set; }
        
        /// <summary>
        /// Builds a new list with one DTO per item, in the same order. It throws if Items is null,
        /// and ToBFFItemType throws for an undefined item type. Name and NumberOfUnknownItems are
        /// not carried into the result.
        /// </summary>
        public List<WantedItemDTO> MapToBFFItems() {
            return Items.ConvertAll(i => new WantedItemDTO {
                ItemNumber = i.ItemNumber, 
                ItemType = i.ItemType.ToBFFItemType(), 
                ColorId = i.ColorId, 
                Quantity = i.Quantity
            });
        }
    }

    public class WantedItem
    {
        public string ItemNumber { get; set; }
        public ItemType ItemType { get; set; }
        public int ColorId { get; set; }

        public int Quantity { get; set; }
    }
}
