/*
 * Bundles the sort type, sort order, complete filter and text filter that a category passes to its
 * set query. Equality covers all four fields, so identical parameter sets compare and hash as
 * equal. TextFilter uses string equality, so two null filters count as equal.
 */
using System;
using Studio.BFF.Model;

namespace Script.Services.LEGOSetImport.Categories
{
    public struct LEGOSetQueryParameters : IEquatable<LEGOSetQueryParameters>
    {
        public LEGOSetSortTypeDTO SortType;
        public BLSortOrderDTO SortOrder;
        public bool CompleteFilter;
        public string TextFilter;

        public bool Equals(LEGOSetQueryParameters other)
        {
            return SortType == other.SortType && SortOrder == other.SortOrder &&
                   CompleteFilter == other.CompleteFilter && TextFilter == other.TextFilter;
        }

        public override bool Equals(object obj)
        {
            return obj is LEGOSetQueryParameters other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine((int)SortType, (int)SortOrder, CompleteFilter, TextFilter);
        }
    }
}
