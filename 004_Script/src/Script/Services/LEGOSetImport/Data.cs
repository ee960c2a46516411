/*
 * Defines the set of options used to filter and sort a set query, with value equality over all
 * four fields. It also declares the events of a controller for replacing parts, which is built
 * through a Zenject factory that takes a part list and a string list.
 */
using Studio.NorveVik.Enums.Gallery;
using System;
using System.Collections.Generic;
using Zenject;

namespace Script.Services.LEGOSetImport
{
    public struct LEGOSetQueryParameters : IEquatable<LEGOSetQueryParameters>
    {
        public LEGOSetSortType SortType;
        public SortOrder SortOrder;
        public bool CompleteFilter;
        public string TextFilter;

        public bool Equals(LEGOSetQueryParameters other)
        {
            // TextFilter uses string equality, so the match is case-sensitive and two null filters
            // count as equal.
            return SortType == other.SortType && SortOrder == other.SortOrder && CompleteFilter == other.CompleteFilter && TextFilter == other.TextFilter;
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

    public interface ILEGOSetPartReplaceController
    {
        public class Factory : PlaceholderFactory<IReadOnlyList<LEGOSetPartInfo>, IReadOnlyList<string>, ILEGOSetPartReplaceController>
        {
        }

        event Action Cancelled;
        event Action<Dictionary<string, LEGOSetPartInfo>> Submitted;
    }
}
