/*
 * Holds one named category of set results and answers paged, filtered and sorted queries over it.
 * Refresh replaces the item list, dropping repeated set numbers, and raises Refreshed.
 * GetSetsAsync runs the filter and sort on the thread pool through GetItemsForQueryAsync, then
 * slices out the requested page on the main thread. AllItems is the state shared between the two:
 * queries read it and Refresh rewrites it.
 */
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Script.Services.LEGOSetImport
{
    public class DefaultLEGOSetCategory : ILEGOSetCategory
    {
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public bool RequiresRefresh { get; set; }

            public InitializationData(string name, bool requiresRefresh)
            {
                Name = name;
                RequiresRefresh = requiresRefresh;
            }

            public bool Equals(InitializationData other)
            {
                return Name == other.Name && RequiresRefresh == other.RequiresRefresh;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Name, RequiresRefresh);
            }
        }

        public class Factory : PlaceholderFactory<InitializationData, DefaultLEGOSetCategory>
        {
        }

        private readonly ILEGOSetInfoService _setInfoService;
        private readonly ILEGOSetSuggestionServiceSettings _settings;

        public string Name { get; }
        public bool RequiresRefresh { get; }
        public List<LEGOSetQueryResultItem> AllItems { get; } = new List<LEGOSetQueryResultItem>();

        public event Action Refreshed;

        public DefaultLEGOSetCategory(
            InitializationData data,
            ILEGOSetInfoService setInfoService,
            ILEGOSetSuggestionServiceSettings suggestionServiceSettings)
        {
            Name = data.Name;
            RequiresRefresh = data.RequiresRefresh;
            _setInfoService = setInfoService;
            _settings = suggestionServiceSettings;
        }

        /// <summary>
        /// Clears AllItems and keeps only the first item seen for each SetNumber, so input that
        /// holds one number twice adds one entry; Refreshed fires even when the input is empty.
        /// </summary>
        public void Refresh(IEnumerable<LEGOSetQueryResultItem> allItems)
        {
            AllItems.Clear();
            var uniqueSetIDs = new HashSet<string>();
            foreach (var item in allItems)
            {
                if (uniqueSetIDs.Add(item.SetNumber))
                {
                    AllItems.Add(item);
                }
            }

            Refreshed?.Invoke();
        }

        /// <summary>
        /// Whitespace characters that break the text filter into tokens.
        /// </summary>
        private static readonly char[] s_SplitTokens = new[] { ' ', '\t', '\n', '\r' };
        private static readonly LEGOSetPartOutOptions s_PartOutOptions = new LEGOSetPartOutOptions
        {
            IncludeExtraParts = false,
            IncludeStickers = false,
            MinifigHandling = LEGOSetPartOutHandling.Exclude,
        };

        private async UniTask<List<LEGOSetQueryResultItem>> GetItemsForQueryAsync(
            LEGOSetQueryParameters param)

        {
            // Copies the items before leaving the main thread, so the thread-pool loop reads a
            // snapshot rather than the list that Refresh may clear.
            var items = AllItems.ToArray();
            await UniTask.SwitchToThreadPool();

            var results = new List<LEGOSetQueryResultItem>();
            // A null filter leaves the tokens null and skips text matching. An empty or all-space
            // filter yields no tokens, and All over no tokens is true, so every item passes.
            var textTokens = param.TextFilter?.Split(s_SplitTokens, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (var item in items)
            {
                // Every token must occur, ignoring case, in the set name, the full category name
                // or the set number. Tokens may match different fields, so "castle 10" passes a
                // set named Castle whose number is 10305.
                if (textTokens != null && !textTokens.All(token =>
                        item.SetName.Contains(token, StringComparison.OrdinalIgnoreCase)
                        || item.FullCategoryName.Contains(token, StringComparison.OrdinalIgnoreCase)
                        || item.SetNumber.Contains(token, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                
                if (param.CompleteFilter)
                {
                    // Sets with no lots are skipped here, which also keeps the ratio below from
                    // dividing by zero.
                    if (item.LotCount == 0)
                    {
                        continue;
                    }

                    float missingPartRatio = (float)(item.MissingPartNumbers?.Length ?? 0) / item.LotCount;
                    // With MinPartNotMissingRatio 0.9 the limit is 0.1: 3 missing of 20 lots gives
                    // 0.15 and is dropped, while 2 of 20 gives 0.1 and is kept. A null missing
                    // list counts as none missing.
                    if (missingPartRatio > (1f - _settings.MinPartNotMissingRatio))
                    {
                        continue;
                    }
                }
                
                results.Add(item);
            }

            // Sort in place
            int orderMul = param.SortOrder == SortOrder.Ascending ? 1 : -1;
            switch (param.SortType)
            {
                case LEGOSetSortType.SetName:
                    results.Sort(CompareSetNames);
                    // The name order is reversed as a whole, so descending order also puts names
                    // that start with a digit first.
                    if (param.SortOrder == SortOrder.Descending)
                    {
                        results.Reverse();
                    }
                    break;
                case LEGOSetSortType.ReleaseYear:
                    results.Sort((r1, r2) =>
                    {
                        // orderMul flips the year difference for descending order; equal years
                        // fall back to ascending name order in either direction.
                        int timeDiff = (r1.ReleaseYear - r2.ReleaseYear) * orderMul;
                        return timeDiff != 0 ? timeDiff : CompareSetNames(r1, r2);
                    });
                    break;
                case LEGOSetSortType.PartCount:
                    results.Sort((r1, r2) =>
                    {
                        int partCountDiff = (r1.PartCount - r2.PartCount) * orderMul;
                        return partCountDiff != 0 ? partCountDiff : CompareSetNames(r1, r2);
                    });
                    break;
            }

            await UniTask.SwitchToMainThread();
            return results;
        }

        /// <summary>
        /// Names that start with a digit sort after names that do not. Within each group, names
        /// compare by ordinal character codes, so uppercase letters come before lowercase ones.
        /// </summary>
        private static int CompareSetNames(LEGOSetQueryResultItem r1, LEGOSetQueryResultItem r2)
        {
            bool r1Start = char.IsDigit(r1.SetName[0]);
            bool r2Start = char.IsDigit(r2.SetName[0]);
            if (r1Start && !r2Start)
            {
                return 1;
            }

            if (!r1Start & r2Start)
            {
                return -1;
            }
            return string.CompareOrdinal(r1.SetName, r2.SetName);
        }

        public async UniTask<LEGOSetQueryResult> GetSetsAsync(
            int page, int pageSize,
            LEGOSetQueryParameters param)
        {
            var results = await GetItemsForQueryAsync(param);

            // Pages are one-based. With 45 results and a pageSize of 20, page 2 gives offset 20
            // and count 20, and page 3 gives offset 40 and count 5. Page 4 gives a negative
            // remainder, which is clamped to 0, so it returns an empty array.
            int offset = (page - 1) * pageSize;
            int count = Mathf.Clamp(results.Count - offset, 0, pageSize);

            LEGOSetQueryResultItem[] page_items;
            if (count > 0)
            {
                page_items = new LEGOSetQueryResultItem[count];
                results.CopyTo(offset, page_items, 0, count);
            }
            else
            {
                page_items = Array.Empty<LEGOSetQueryResultItem>();
            }

            // TotalResults is the full filtered count, not the length of the page.
            return new LEGOSetQueryResult
            {
                TotalResults = results.Count,
                Results = page_items
            };
        }
    }
}
