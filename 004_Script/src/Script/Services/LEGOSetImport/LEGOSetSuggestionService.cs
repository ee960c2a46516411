/*
 * Builds a shuffled list of suggested sets. Once the set list service is initialized, it reads up
 * to 100 sets from the popular category and, when logged in, from the wanted and collection
 * categories. Each list is shuffled with its own Random seeded from the hash of the current app
 * launch ID, so the same ID and category contents give the same picks. The lists are merged into
 * at most CollectionItemsToShow collection items, WantedItemsToShow wanted items and popular items
 * up to TotalItemsToShow, with no repeated set number. The merged list is shuffled again, and full
 * set info is fetched for the resulting numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Infohazard.Core;
using Script.Services.Info;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetSuggestionService : ILEGOSetSuggestionService
    {
        private readonly ILEGOSetSuggestionServiceSettings _settings;
        private readonly IAppLaunchIDService _appLaunchIDService;
        private readonly IPriviNexLoginService _loginService;
        private readonly ILEGOSetListService _setListService;
        private readonly ILEGOSetInfoService _setInfoService;

        public LEGOSetSuggestionService(ILEGOSetSuggestionServiceSettings settings, IAppLaunchIDService appLaunchIDService, IPriviNexLoginService loginService, ILEGOSetListService setListService, ILEGOSetInfoService setInfoService)
        {
            _settings = settings;
            _appLaunchIDService = appLaunchIDService;
            _loginService = loginService;
            _setListService = setListService;
            _setInfoService = setInfoService;
        }

        public int TargetSuggestionCount => _settings.TotalItemsToShow;

        public async UniTask<IReadOnlyList<LEGOSetInfo>> GetSuggestedLEGOSetsAsync(CancellationToken cancellationToken)
        {
            // Separate seeds give each list its own random stream, so one list's length does not
            // shift the draws used for another.
            int seed = _appLaunchIDService.CurrentAppLaunchID.GetHashCode();
            Random wantedRandom = new(seed);
            Random collectionRandom = new(seed + 1);
            Random recommendationRandom = new(seed + 2);
            Random shuffleRandom = new(seed + 3);
            // These stay null when logged out. AddUniqueItems treats a null list as contributing
            // nothing.
            List<LEGOSetQueryResultItem> wantedResult = null;
            List<LEGOSetQueryResultItem> collectionResult = null;

            // The categories are empty until the list service has loaded them.
            await _setListService.WaitUntilInitializedAsync();

            List<UniTask> tasks = new();

            if (_loginService.IsLoggedIn)
            {
                wantedResult = new List<LEGOSetQueryResultItem>();
                tasks.Add(AddSuggestedSetsFromCategory(_setListService.WantedListCategory, cancellationToken, wantedRandom, wantedResult));

                collectionResult = new List<LEGOSetQueryResultItem>();
                tasks.Add(AddSuggestedSetsFromCategory(_setListService.MyCollectionCategory, cancellationToken, collectionRandom, collectionResult));
            }

            var recommendedResult = new List<LEGOSetQueryResultItem>();
            tasks.Add(AddSuggestedSetsFromCategory(_setListService.PopularCategory, cancellationToken, recommendationRandom, recommendedResult));

            // The category reads run concurrently, each filling only its own list.
            await UniTask.WhenAll(tasks);

            var suggestedItems = MergeSuggestionLists(wantedResult, collectionResult, recommendedResult, shuffleRandom);
            var setNumberList = new string[suggestedItems.Count];

            for (int i = 0; i < suggestedItems.Count; i++)
                setNumberList[i] = suggestedItems[i].SetNumber;

            // The returned info follows the order of setNumberList as passed in.
            return await _setInfoService.GetSetInfoAsync(setNumberList, cancellationToken);
        }

        /// <summary>
        /// Helper method to add unique items from source list to target list.
        /// </summary>
        private void AddUniqueItems(List<LEGOSetQueryResultItem> sourceList, List<LEGOSetQueryResultItem> targetList, int maxItems)
        {
            // A null source contributes nothing.
            if (sourceList == null)
                return;

            int itemsAdded = 0;
            // Items are taken in source order, which is already shuffled. The limit is checked
            // only after an add, so a maxItems of zero or less still lets one unique item through.
            foreach (var sourceItem in sourceList)
            {
                // Check for uniqueness based on SetNumber
                if (!targetList.Any(i => i.SetNumber == sourceItem.SetNumber))
                {
                    targetList.Add(sourceItem);
                    itemsAdded++;

                    // Stop if we reached the desired count for this specific category
                    if (itemsAdded >= maxItems)
                        break;
                }
            }
        }

        /// <summary>
        /// Merges lists with guaranteed unique status, then shuffles the final combined list.
        /// </summary>
        private List<LEGOSetQueryResultItem> MergeSuggestionLists(List<LEGOSetQueryResultItem> wantedResult, List<LEGOSetQueryResultItem> collectionResult, List<LEGOSetQueryResultItem> recommendedResult, Random random)
        {
            // Preallocates for the configured total.
            var finalItems = new List<LEGOSetQueryResultItem>(_settings.TotalItemsToShow);

            // 1. Add Unique Collection Items
            AddUniqueItems(collectionResult, finalItems, _settings.CollectionItemsToShow);

            // 2. Add Unique Wanted Items
            AddUniqueItems(wantedResult, finalItems, _settings.WantedItemsToShow);

            // 3. Add Unique Recommendations to fill remaining slots.
            // If the top 100 recommendations happen to contain items we already have, 
            // the AddUniqueItems helper simply adds fewer items to reach the target or exhausts the list.
            int slotsRemaining = _settings.TotalItemsToShow - finalItems.Count;
            // With the defaults, 2 collection and 2 wanted items leave 2 of 6 slots. If the user
            // is logged out, both lists are null and all 6 slots go to popular sets.
            AddUniqueItems(recommendedResult, finalItems, slotsRemaining);

            // 4. Shuffle the final combined list
            for (int i = 0; i < finalItems.Count; i++)
            {
                // Next's upper bound is exclusive, so the swap index is in [i, Count-1], including
                // i itself, as a Fisher-Yates shuffle requires.
                int indexToSwap = random.Next(i, finalItems.Count);
                // Tuple swap: a, b = b, a
                (finalItems[indexToSwap], finalItems[i]) = (finalItems[i], finalItems[indexToSwap]);
            }

            return finalItems;
        }

        /// <summary>
        /// Reads page 1 with up to 100 sets and CompleteFilter set to true. Set numbers beginning
        /// with "col" are dropped before the shuffle.
        /// </summary>
        private async UniTask AddSuggestedSetsFromCategory(ILEGOSetCategory category, CancellationToken cancellationToken, Random random, List<LEGOSetQueryResultItem> outList)
        {
            var wantedCategoryResult = await category.GetSetsAsync(page: 1, pageSize: 100, new LEGOSetQueryParameters { CompleteFilter = true });
            // The token is checked only after the query returns, because it is not passed into
            // GetSetsAsync.
            cancellationToken.ThrowIfCancellationRequested();

            // A null or empty result leaves outList empty.
            if (wantedCategoryResult.Results != null && wantedCategoryResult.Results.Count > 0)
            {
                outList.AddRange(wantedCategoryResult.Results.Where(i => !i.SetNumber.StartsWith("col")));
                // Fisher-Yates shuffle
                for (int i = 0; i < outList.Count; i++)
                {
                    // outList starts empty, so the shuffle covers only the items just added.
                    int indexToSwap = random.Next(i, outList.Count);
                    (outList[indexToSwap], outList[i]) = (outList[i], outList[indexToSwap]);
                }
            }
        }
    }
}
