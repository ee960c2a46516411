/*
 * Static helpers for set import: splitting a set number at its dash, taking a category's theme,
 * stripping the pattern part from an item number, and flattening a set's subsets into enumeration
 * results. Flattening walks Subset, then SubsetList, then SubsetItem. Each item is given a
 * handling by GetHandlingForPart: Exclude drops it, PartOut recurses into its subparts, and
 * anything else yields one entry. The counterpart flag is computed per list from its top-level
 * entries, and whether an item sits inside a minifigure is carried down the recursion.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

using Studio.NorveVik;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.Catalog;
using Studio.NorveVik.Models.Affiliate;
using Studio.NorveVik.Models.Catalog;

namespace Script.Services.LEGOSetImport
{
    public static class LEGOSetUtility
    {
        /// <summary>
        /// Splits at the first '-': "1234-1" gives "1234" and "1", and "1234" alone gives "1234"
        /// with a null sequence. Null or empty input returns false and leaves both outputs null.
        /// </summary>
        public static bool SplitSetNumber(string setNumber, out string setNumberWithoutSequence, out string sequence)
        {
            setNumberWithoutSequence = null;
            sequence = null;
            if (string.IsNullOrEmpty(setNumber))
            {
                return false;
            }

            int index = setNumber.IndexOf('-');
            if (index == -1)
            {
                setNumberWithoutSequence = setNumber;
                return true;
            }

            setNumberWithoutSequence = setNumber[..index];
            sequence = setNumber[(index + 1)..];
            return true;
        }

        /// <summary>
        /// The theme of a category: the text before its first '/', trimmed.
        /// </summary>
        public static string ToMainCategory(string categoryName)
        {
            int index = categoryName.IndexOf('/');
            // categoryName must not be null. Only the branch that finds a '/' trims, so "Town /
            // Harbor" gives "Town", while a name with no '/' is returned unchanged, outer spaces
            // included.
            return index >= 0 ? categoryName.Substring(0, index).Trim() : categoryName;
        }

        /// <summary>
        /// An extension on Subset. A null Parts array yields an empty sequence; otherwise the
        /// results of every list are concatenated in order. The output is lazy, so items are only
        /// classified as the caller iterates.
        /// </summary>
        public static IEnumerable<LEGOSetEnumerationResult> EnumerateSubsetInfo(this Subset subset, LEGOSetPartOutOptions options,
                                                                                Mapping.IPartInfoMapper mapper)
        {
            var subsetParts = subset.Parts;
            if (subsetParts == null) {
                return Enumerable.Empty<LEGOSetEnumerationResult>();
            }
            
            return subsetParts.SelectMany(
                subsetList => EnumerateSubsetList(subsetList, options, mapper));
        }

        public static IEnumerable<LEGOSetEnumerationResult> EnumerateSubsetList(SubsetList subsetList, LEGOSetPartOutOptions options,
                                                                                Mapping.IPartInfoMapper mapper)
        {
            SubsetItem[] subsetItems = subsetList.Entries;
            if (subsetItems == null) {
                return Enumerable.Empty<LEGOSetEnumerationResult>();
            }

            // Any counterpart among this list's top-level entries lets GetHandlingForPart drop the
            // plain main entries when options prefer counterparts. Only top-level entries are
            // scanned.
            bool hasCounterpart = false;
            foreach (var item in subsetItems) {
                if (item.IsCounterpart) {
                    hasCounterpart = true;
                    break;
                }
            }
            
            return subsetItems.SelectMany(
                e => EnumerateSubsetItem(e, options, mapper, false, hasCounterpart));
        }

        /// <summary>
        /// The rules are checked in a fixed order and the first match wins. Counterpart and
        /// alternate exclusions therefore override type rules: an alternate sticker is excluded
        /// when alternates are off even if stickers are included. Minifig and set types return
        /// their configured handling before the sprue, sticker and missing-part checks are reached.
        /// </summary>
        private static LEGOSetPartOutHandling GetHandlingForPart(in SubsetItem item, LEGOSetPartOutOptions options, 
                                                                 Mapping.IPartInfoMapper mapper, bool hasCounterpart)
        {
            if (item.IsCounterpart && options.CounterpartHandling == LEGOSetCounterpartHandling.UseMain) {
                return LEGOSetPartOutHandling.Exclude;
            }

            if (item.IsAlternate && !options.IncludeAlternateItems) {
                return LEGOSetPartOutHandling.Exclude;
            }

            // With UseCounterpart, a main entry in a list that has counterparts is dropped,
            // leaving only the counterpart version. With UseMain, counterparts were already
            // dropped by the first rule.
            if (!item.IsCounterpart && !item.IsAlternate && hasCounterpart 
                && options.CounterpartHandling == LEGOSetCounterpartHandling.UseCounterpart) {
                return LEGOSetPartOutHandling.Exclude;
            }
            
            if (item.Item.Type.Equals(BLItemType.MINIFIG.ToString(), StringComparison.OrdinalIgnoreCase)) {
                return options.MinifigHandling;
            }
            
            if (item.Item.Type.Equals(BLItemType.SET.ToString(), StringComparison.OrdinalIgnoreCase)) {
                return options.SetHandling;
            }
            
            if (IsSpruePart(item)) {
                return options.SpruePartHandling;
            }

            if (IsSticker(item)) {
                return options.IncludeStickers ? LEGOSetPartOutHandling.Include : LEGOSetPartOutHandling.Exclude;
            }

            // The mapper lookup only runs when missing parts are not simply included. An item with
            // no mapping, or one mapped to an unofficial part, gets MissingPartsHandling.
            if (options.MissingPartsHandling != LEGOSetPartOutHandling.Include) {
                var partInfo = mapper.GetFirstMappingInfoFromBLItemNo(item.Item.ItemNumber);
                var isOfficialPart = partInfo is { IsOfficialPart: true };
                if (!isOfficialPart) {
                    return options.MissingPartsHandling;
                }
            }
            
            return LEGOSetPartOutHandling.Include;
        }

        private static bool IsSpruePart(in SubsetItem item)
        {
            // An item counts as sprue when its number or its name contains "sprue" in any case. A
            // null number or name is treated as not matching.
            return item.Item.ItemNumber?.Contains("sprue", StringComparison.OrdinalIgnoreCase) == true ||
                   item.Item.Name?.Contains("sprue", StringComparison.OrdinalIgnoreCase) == true;
        }

        private static bool IsSticker(in SubsetItem item)
        {
            // An item counts as a sticker when its number contains "stk" in any case.
            return item.Item.ItemNumber.Contains("stk", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Produces one of three things: nothing for Exclude, a recursive expansion for PartOut
        /// with subparts, or exactly one result.
        /// </summary>
        private static IEnumerable<LEGOSetEnumerationResult> EnumerateSubsetItem(in SubsetItem item, LEGOSetPartOutOptions options, 
                                                                                 Mapping.IPartInfoMapper mapper, bool isPartOfMinifigure, bool hasCounterpart)
        {
            var result = GetHandlingForPart(in item, options, mapper, hasCounterpart);
            if (result == LEGOSetPartOutHandling.Exclude) {
                return Enumerable.Empty<LEGOSetEnumerationResult>();
            }

            if (result == LEGOSetPartOutHandling.PartOut) {
                SubsetItem[] subparts = item.SubParts;
                // An item set to PartOut that has no subparts falls through and is
                // emitted as a single whole entry.
                if (subparts is { Length: > 0 }) {
                    // The minifigure flag is sticky: once any ancestor is a minifig, every
                    // descendant entry is marked as part of a minifigure.
                    bool subpartsOfMinifigure = isPartOfMinifigure || item.Item.Type.Equals(BLItemType.MINIFIG.ToString(), StringComparison.OrdinalIgnoreCase);
                    return item.SubParts.SelectMany(
                        e => EnumerateSubsetItem(e, options, mapper, subpartsOfMinifigure, false));
                }
            }

            bool isSticker = IsSticker(item);
            // For example, Quantity 4 and ExtraQuantity 1 give 5 when IncludeExtraParts is on, and
            // 4 otherwise.
            int elementCount = item.Quantity;

            if (options.IncludeExtraParts) {
                elementCount += item.ExtraQuantity;
            }

            // The single result is wrapped as a one-element sequence so that every path returns
            // IEnumerable.
            return Enumerable.Repeat(new LEGOSetEnumerationResult(item, elementCount, isSticker, isPartOfMinifigure), 1);
        }

        // example: "3068bpb0239" --> "3068b"
        public static bool TryGetNonPatternBLItemNo(string blItemNo, out string itemNumberWithoutPattern)
        {
            // The first 'p' in any case marks where the pattern starts, and everything before it
            // is kept. With no 'p' the method returns false and the output is null. blItemNo must
            // not be null.
            int patternStartLastIndex = blItemNo.IndexOf("p", StringComparison.OrdinalIgnoreCase);
            if (patternStartLastIndex == -1)
            {
                itemNumberWithoutPattern = default;
                return false;
            }

            string nonPatternPrefix = blItemNo[..patternStartLastIndex];
            // The rest of the string from the first 'c' at or after the pattern start is
            // re-appended: "973pb1c01" gives "973" plus "c01", which is "973c01".
            int alternateIndex = blItemNo.IndexOf("c", patternStartLastIndex, StringComparison.OrdinalIgnoreCase);
            string patternSuffix = alternateIndex != -1 ? blItemNo[alternateIndex..] : string.Empty;
            itemNumberWithoutPattern = nonPatternPrefix + patternSuffix;
            return true;
        }
    }
}
