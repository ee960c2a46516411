/*
 * Defines set query rows, paged results and sort keys, plus a service exposing theme categories
 * and fixed categories for all, popular, recent, wanted-list and collection sets.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Models.Affiliate;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// Besides the name and category fields, each row carries the release year, part and lot
    /// counts, and the part numbers reported missing.
    /// </summary>
    public struct LEGOSetQueryResultItem
    {
        public string SetNumber;
        public string SetName;
        public string CategoryName;
        public string FullCategoryName;

        public int ReleaseYear;

        public int PartCount;
        public int LotCount;

        public string[] MissingPartNumbers;
    }

    /// <summary>
    /// This is what ILEGOSetCategory.GetSetsAsync returns: the listed rows together with a
    /// TotalResults count.
    /// </summary>
    public struct LEGOSetQueryResult
    {
        public int TotalResults;
        public IReadOnlyList<LEGOSetQueryResultItem> Results;
    }

    public enum LEGOSetSortType
    {
        SetName,
        ReleaseYear,
        PartCount,
    }

    public interface ILEGOSetListService
    {
        IReadOnlyList<ILEGOSetCategory> ThemeCategories { get; }
        ILEGOSetCategory AllSetsCategory { get; }
        ILEGOSetCategory PopularCategory { get; }
        ILEGOSetCategory RecentSetsCategory { get; }
        ILEGOSetCategory WantedListCategory { get; }
        ILEGOSetCategory MyCollectionCategory { get; }

        UniTask WaitUntilInitializedAsync();
        /// <summary>
        /// Returns a UniTask, so callers can await the category refresh before querying again.
        /// </summary>
        UniTask RefreshCategoriesAsync();
    }
}
