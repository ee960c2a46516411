/*
 * Data shapes for an item's related items, grouped by relationship kind, plus a lookup that picks
 * the relationship list belonging to a requested item number.
 */
using System.Collections.Generic;

namespace Studio.NorveVik.Models.Catalog
{
    public class CatalogItemBasic
    {
        public string ItemNumber { get; set; }
        public string ItemNumberFull { get; set; }
        public string ItemName { get; set; }
    }

    public class ItemRelationshipEntry
    {
        public string RelationshipType { get; set; }
        public CatalogItemBasic[] RelatedItems { get; set; }
    }

    public class ItemRelationshipList
    {
        public string ItemNumber { get; set; }
        public ItemRelationshipEntry[] Relationships { get; set; }
    }

    public class RecommendedItem
    {
        public CatalogItemBasic ItemBasic { get; set; }
    }

    public static class ItemRelationshipListExtensions
    {
        /// <summary>
        /// Returns the first list whose ItemNumber equals request.ItemNumber ignoring case, so
        /// "3001a" finds "3001A"; a null lists gives false with list set to null, and request
        /// itself must not be null.
        /// </summary>
        public static bool TryGetRelationshipList(this IReadOnlyList<ItemRelationshipList> lists, ItemRequest request, out ItemRelationshipList list)
        {
            if (lists != null)
            {
                foreach (var candidate in lists)
                {
                    if (string.Equals(candidate?.ItemNumber, request.ItemNumber, System.StringComparison.OrdinalIgnoreCase))
                    {
                        list = candidate;
                        return true;
                    }
                }
            }

            list = null;
            return false;
        }
    }
}
