/*
 * Reads a tab-separated set list from the app data directory, parses it in 200-line chunks on
 * background tasks, and builds an "All sets" category, one category per theme, a recent-sets
 * category and an index from set number to item. It then fills the popular category from the
 * recommendation API and, when logged in, the wanted and collection categories from remote APIs,
 * keeping only returned numbers found in that index. Zenject's Initialize starts the load, and
 * callers await it through WaitUntilInitializedAsync. Login changes and RefreshCategoriesAsync
 * reload only the wanted and collection categories, and _isInitialized is false while they do.
 * Dispose cancels the initial load, while a per-reload token source makes an older collection
 * reload stop once a newer one starts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Script.StudioZenject.Signals;
using Script.Supports.StudioPath;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetListService : ILEGOSetListService, Zenject.IInitializable, IDisposable
    {
        public const string ListDownloadURL = "https://www.privinex.com/catalogDownload.asp?a=a";
        public const string ListDownloadFormData = "viewType=0&itemType=S&selYear=Y&itemTypeInv=S&itemNo=&downloadType=T";

        private const int k_SubsetChunkSize = 200;

        /// <summary>
        /// The task WaitUntilInitializedAsync hands out. HandleLoginStateChanged replaces it with
        /// the login reload, so later waiters get that reload.
        /// </summary>
        private Task _initializationTask;
        /// <summary>
        /// When true, WaitUntilInitializedAsync returns at once. It is cleared while a
        /// wanted/collection reload runs.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Set once, after the first full load finishes. Before that, a login change first waits
        /// for the full load so the set index is filled.
        /// </summary>
        private bool _isFirstTimeLoaded;

        /// <summary>
        /// Replaced on each wanted/collection reload. Cancelling the previous source makes an
        /// overlapping earlier reload throw after its pending API call instead of overwriting newer
        /// results.
        /// </summary>
        private CancellationTokenSource _loggedInCancellationTokenSource;

        /// <summary>
        /// Cancelled by Dispose and passed only to the initial full load.
        /// </summary>
        private readonly CancellationTokenSource _shutdownCancellationTokenSource = new();

        /// <summary>
        /// Filled from the parsed file and used to turn API set numbers into items. Because entries
        /// are added with Dictionary.Add, a duplicate set number in the file throws and aborts the
        /// load.
        /// </summary>
        private readonly Dictionary<string, LEGOSetQueryResultItem> _setNumberToInfoDict = new();

        private readonly TemporaryCacheDirectory _temporaryCacheDirectory;
        private readonly AppDirectory _appDirectory;
        private readonly ILEGOSetInfoService _infoService;
        private readonly Studio.NorveVik.API.IRecommendationAPI _recommendationAPI;
        private readonly Studio.NorveVik.API.IWantedListAPI _wantedListAPI;
        private readonly Studio.NorveVik.IMyCollectionAPI _myCollectionAPI;
        private readonly IPriviNexLoginService _loginService;
        private readonly DefaultLEGOSetCategory.Factory _categoryFactory;
        private readonly Zenject.SignalBus _signalBus;

        /// <summary>
        /// Rebuilt from scratch on each full load and sorted by name.
        /// </summary>
        private readonly List<DefaultLEGOSetCategory> _themeCategories = new();

        /// <summary>
        /// The fixed categories are created once in the constructor and kept as the concrete type
        /// so Refresh can be called. The public properties expose the same instances as
        /// ILEGOSetCategory.
        /// </summary>
        private readonly DefaultLEGOSetCategory _allSetsCategory;
        private readonly DefaultLEGOSetCategory _popularCategory;
        private readonly DefaultLEGOSetCategory _recentSetsCategory;
        private readonly DefaultLEGOSetCategory _wantedListCategory;
        private readonly DefaultLEGOSetCategory _myCollectionCategory;

        public IReadOnlyList<ILEGOSetCategory> ThemeCategories => _themeCategories;

        public ILEGOSetCategory AllSetsCategory { get; }
        public ILEGOSetCategory PopularCategory { get; }
        public ILEGOSetCategory RecentSetsCategory { get; }
        public ILEGOSetCategory WantedListCategory { get; }
        public ILEGOSetCategory MyCollectionCategory { get; }

        public LEGOSetListService(
            TemporaryCacheDirectory temporaryCacheDirectory, AppDirectory appDirectory, ILEGOSetInfoService infoService,
            Studio.NorveVik.API.IRecommendationAPI recommendationAPI,
            Studio.NorveVik.API.IWantedListAPI wantedListAPI,
            Studio.NorveVik.IMyCollectionAPI myCollectionAPI,
            IPriviNexLoginService loginService,
            Zenject.SignalBus signalBus,
            DefaultLEGOSetCategory.Factory categoryFactory
        )
        {
            _temporaryCacheDirectory = temporaryCacheDirectory;
            _appDirectory = appDirectory;
            _infoService = infoService;
            _recommendationAPI = recommendationAPI;
            _wantedListAPI = wantedListAPI;
            _myCollectionAPI = myCollectionAPI;
            _loginService = loginService;
            _signalBus = signalBus;
            _categoryFactory = categoryFactory;

            // The second InitializationData argument is true only for the two login-dependent
            // categories, Wanted List and My Collection.
            _allSetsCategory = _categoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("All sets", false));
            _popularCategory = _categoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("Popular sets", false));
            _recentSetsCategory = _categoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("Recent sets", false));
            _wantedListCategory = _categoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("Wanted List", true));
            _myCollectionCategory = _categoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("My Collection", true));

            AllSetsCategory = _allSetsCategory;
            PopularCategory = _popularCategory;
            RecentSetsCategory = _recentSetsCategory;
            WantedListCategory = _wantedListCategory;
            MyCollectionCategory = _myCollectionCategory;
        }

        /// <summary>
        /// Returns a completed task once initialized. Otherwise it returns the current
        /// initialization task, starting one if none exists yet. The lock keeps two callers from
        /// starting two loads.
        /// </summary>
        public UniTask WaitUntilInitializedAsync()
        {
            lock (this)
            {
                if (_isInitialized)
                    return UniTask.CompletedTask;

                _initializationTask ??= InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
                return _initializationTask.AsUniTask();
            }
        }

        /// <summary>
        /// Waits for any pending initialization, then reloads only the wanted and collection
        /// categories. There is no try/finally here, so if the reload throws, _isInitialized stays
        /// false.
        /// </summary>
        public async UniTask RefreshCategoriesAsync()
        {
            await WaitUntilInitializedAsync();
            _isInitialized = false;
            await LoadMyCollectionAndWantedSetsAsync();
            _isInitialized = true;
        }

        // Zenject initialize method < - must not be async
        public void Initialize()
        {
            // Starts the full load without awaiting it, because this method must return
            // synchronously. WaitUntilInitializedAsync later hands out the same task.
            _initializationTask = InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
            _initializationTask.AsUniTask().Forget();
            // Subscribing after the load has started means a login change can replace
            // _initializationTask with the reload task.
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
        }

        public void Dispose()
        {
            // Unsubscribes first so no new login reload starts while shutdown cancellation is in
            // progress.
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
            _shutdownCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// All sets are loaded first because both later loads look set numbers up in the index it
        /// builds. The popular load and the wanted/collection load then run concurrently on the
        /// thread pool. Both flags are set only if neither task threw and no cancellation was
        /// requested.
        /// </summary>
        private async Task InitializeInternalAsync(CancellationToken cancellationToken)
        {
            await LoadAllSetsAndThemesAsync(cancellationToken);

            var popularSetsTask = UniTask.RunOnThreadPool(LoadPopularSetsAsync, cancellationToken: cancellationToken);
            var wantedCollectionInfoTask = UniTask.RunOnThreadPool(LoadMyCollectionAndWantedSetsAsync, cancellationToken: cancellationToken);

            await UniTask.WhenAll(popularSetsTask, wantedCollectionInfoTask);
            // After Dispose, this throws, so _isInitialized and _isFirstTimeLoaded are never set.
            cancellationToken.ThrowIfCancellationRequested();

            lock (this)
            {
                _isInitialized = true;
                _isFirstTimeLoaded = true;
            }
        }

        /// <summary>
        /// Keeps only the numbers present in the index, in the order given, and drops unknown ones
        /// silently. For example, if three numbers are passed and one is not in the file, the
        /// category gets the other two.
        /// </summary>
        private void RefreshCategoryWithSetNumbers(DefaultLEGOSetCategory category, IEnumerable<string> setNumbers)
        {
            var matchingSets = new List<LEGOSetQueryResultItem>();

            foreach (var setNumber in setNumbers)
            {
                if (_setNumberToInfoDict.TryGetValue(setNumber, out var foundInfo))
                    matchingSets.Add(foundInfo);
            }

            category.Refresh(matchingSets);
        }

        private async UniTask LoadPopularSetsAsync()
        {
            // Fetches up to 100 most-wanted sets. ItemNumberFull is used as-is as the lookup key.
            var recommendedSets = await _recommendationAPI.GetMostWantedSetsAsync(pageSize: 100);
            if (recommendedSets != null && recommendedSets.Count > 0)
            {
                RefreshCategoryWithSetNumbers(_popularCategory, recommendedSets.Select(i => i.ItemBasic.ItemNumberFull));
                Debug.Log($"Loaded {recommendedSets.Count} popular sets.");
            }
            else
            {
                // A null or empty response clears the category instead of keeping old contents.
                _popularCategory.Refresh(Array.Empty<LEGOSetQueryResultItem>());
            }
        }

        /// <summary>
        /// Each call cancels and replaces the previous reload's token source under the lock before
        /// any await, so only the newest reload can pass the cancellation checks below.
        /// </summary>
        private async UniTask LoadMyCollectionAndWantedSetsAsync()
        {
            CancellationToken cancellationToken;
            lock (this)
            {
                _loggedInCancellationTokenSource?.Cancel();
                _loggedInCancellationTokenSource?.Dispose();
                _loggedInCancellationTokenSource = new CancellationTokenSource();
                cancellationToken = _loggedInCancellationTokenSource.Token;
            }

            // Logged out: both categories are emptied and no API call is made.
            if (!_loginService.IsLoggedIn)
            {
                _myCollectionCategory.Refresh(Array.Empty<LEGOSetQueryResultItem>());
                _wantedListCategory.Refresh(Array.Empty<LEGOSetQueryResultItem>());
                Debug.Log("Not logged in, skipping loading of my collection and wanted sets.");
                return;
            }

            // Requests the first page of up to 100 wanted items of type SET, most recently added
            // first.
            var wantedListInfo = await _wantedListAPI.SearchWantedListsAsync(
                new Studio.NorveVik.Models.Wanted.WantedItemFilters
                {
                    ItemTypes = new[] { Studio.NorveVik.Enums.BLItemType.SET }
                },
                Studio.NorveVik.API.Enums.Wanted.WantedItemSortType.Added,
                Studio.NorveVik.Enums.Gallery.SortOrder.DESC,
                pageNumber: 1,
                pageSize: 100);

            // If a newer reload started during the await, this one stops here without touching the
            // category.
            cancellationToken.ThrowIfCancellationRequested();

            if (wantedListInfo != null && wantedListInfo.WantedItems is { Length: > 0 })
            {
                // The key is built as number-dash-sequence. For example, ItemNumber 6467 with
                // ItemSequenceNumber 1 gives "6467-1", which matches only a file entry whose set
                // number is exactly that string.
                RefreshCategoryWithSetNumbers(_wantedListCategory, wantedListInfo.WantedItems.Select(i => $"{i.ItemNumber}-{i.ItemSequenceNumber}"));
                Debug.Log($"Loaded {wantedListInfo.WantedItems.Length} wanted sets.");
            }
            else
            {
                _wantedListCategory.Refresh(Array.Empty<LEGOSetQueryResultItem>());
            }

            // Same paging and newest-first order as the wanted list. Keys are built from
            // ItemNumber and SequenceNumber the same way.
            var myCollectionInfo = await _myCollectionAPI.GetMyCollectionItemsAsync(
                Studio.NorveVik.Enums.BLItemType.SET,
                pageNumber: 1,
                pageSize: 100,
                Studio.NorveVik.Enums.MyCollection.MyCollectionSortType.ADDED,
                Studio.NorveVik.Enums.Gallery.SortOrder.DESC);

            // Checked again because the second await gives a newer reload another chance to start.
            cancellationToken.ThrowIfCancellationRequested();

            if (myCollectionInfo != null && myCollectionInfo.Count > 0)
            {
                RefreshCategoryWithSetNumbers(_myCollectionCategory, myCollectionInfo.Select(i => $"{i.ItemNumber}-{i.SequenceNumber}"));
                Debug.Log($"Loaded {myCollectionInfo.Count} collection sets.");
            }
            else
            {
                _myCollectionCategory.Refresh(Array.Empty<LEGOSetQueryResultItem>());
            }
        }

        /// <summary>
        /// Workers only parse and enqueue chunks. This method alone drains the queue and fills the
        /// index, the all-sets list and the theme buckets, so those collections are never shared
        /// with workers.
        /// </summary>
        private async UniTask LoadAllSetsAndThemesAsync(CancellationToken cancellationToken)
        {
            string setListPath = Path.Combine(_appDirectory.Path, "data", "LEGOSetList.tsv");
            var lines = await File.ReadAllLinesAsync(setListPath);
            const int chunkSize = k_SubsetChunkSize;

            // A one-element array serves as a counter that the static parse tasks can share and
            // update under a lock.
            var total = new int[1];
            var itemQueue = new ConcurrentQueue<List<LEGOSetQueryResultItem>>();

            List<Task> tasks = new();

            for (int start = 1; start < lines.Length; start += chunkSize)
            {
                // A per-iteration copy so each task's lambda sees its own start instead of the
                // loop variable.
                int capturedStart = start;
                int count = Mathf.Min(chunkSize, lines.Length - capturedStart);

                tasks.Add(Task.Run(() => ParseSetListFileBlock(capturedStart, count, lines, total, itemQueue), cancellationToken));
            }

            // The tasks are not awaited here. The loop below polls their completion and drains the
            // queue.
            foreach (Task task in tasks)
                task.AsUniTask().Forget();

            List<LEGOSetQueryResultItem> allItems = new();

            // Cleared before refilling so a repeated load does not hit duplicate keys from the
            // previous one.
            _setNumberToInfoDict.Clear();

            var setsByCategory = new Dictionary<string, List<LEGOSetQueryResultItem>>();

            // Runs until every task has finished and the queue is empty. Chunks arrive in
            // completion order, not file order, which is why the lists are sorted afterwards.
            while (tasks.Any(t => !t.IsCompleted) || itemQueue.Count > 0)
            {
                if (!itemQueue.TryDequeue(out var currentList))
                {
                    // Wait for one frame and try again
                    await UniTask.Yield();
                    // Cancellation is checked only while waiting for a chunk, after yielding a
                    // frame.
                    cancellationToken.ThrowIfCancellationRequested();
                    continue;
                }

                AddItemsToCategories(currentList, allItems, setsByCategory);
            }

            // Sort all items by set number
            allItems.Sort((a, b) => string.CompareOrdinal(a.SetNumber, b.SetNumber));

            // Add to "All sets" category
            _allSetsCategory.Refresh(allItems);

            // Create theme categories
            _themeCategories.Clear();

            foreach (var kvp in setsByCategory)
            {
                // Ordinal comparison orders by character codes, so for example "10" sorts before
                // "9".
                kvp.Value.Sort((a, b) => string.CompareOrdinal(a.SetNumber, b.SetNumber)); // Sort by set number
                // Theme categories get false as the second InitializationData argument, like the
                // fixed non-login categories.
                var categoryData = new DefaultLEGOSetCategory.InitializationData(kvp.Key, false);
                var category = _categoryFactory.Create(categoryData);
                category.Refresh(kvp.Value);
                _themeCategories.Add(category);
            }

            // Sort current list alphabetically by category name
            _themeCategories.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            Debug.Log($"Created {_themeCategories.Count} theme categories.");

            // Add recent sets
            int currentYear = DateTime.Now.Year;
            // Keeps sets whose release year is at most one below the current year. If the current
            // year is N, years N-1, N and any later year qualify.
            _recentSetsCategory.Refresh(allItems.Where(s => currentYear - s.ReleaseYear <= 1));
        }

        /// <summary>
        /// Runs on a worker thread. It parses count lines starting at start and enqueues exactly
        /// one list per call, even if every line was skipped.
        /// </summary>
        private static void ParseSetListFileBlock(int start, int count, string[] lines, int[] total, ConcurrentQueue<List<LEGOSetQueryResultItem>> itemQueue)
        {
            List<LEGOSetQueryResultItem> currentList = new();

            for (int i = 0; i < count; i++)
            {
                string line = lines[start + i];
                line = line.TrimStart(); // Remove any leading whitespace

                // Ex: 1960s > Castle > Castle Minifigs&Parts	6467	Bench and Painting Easel	1964	155	0	974pb015,3024

                var parts = line.Split('\t');

                // Lines with fewer than seven tab-separated fields are skipped without logging.
                // Extra fields are ignored.
                if (parts.Length < 7)
                    continue;

                string categoryNameFull = parts[0]; // e.g. "1960s > Castle > Castle Minifigs&Parts"
                string setNumber = parts[1]; // e.g. "6467"
                string setName = parts[2]; // e.g. "Bench and Painting Easel"
                string releaseYearText = parts[3];
                string partCountText = parts[4];
                string lotCountText = parts[5];
                string missingPartNumbersTextTrimmed = parts[6].Trim();

                // If the year, part count or lot count is not an integer, the line is logged and
                // skipped.
                if (!int.TryParse(releaseYearText, out int releaseYear)
                    || !int.TryParse(partCountText, out int partCount)
                    || !int.TryParse(lotCountText, out int lotCount)
                   )
                {
                    Debug.LogError("Failed to parse set info from line: " + line);
                    continue;
                }

                // An empty seventh field gives null, not an empty array. For example,
                // "974pb015,3024" gives two entries.
                string[] missingPartNumbers = missingPartNumbersTextTrimmed.Length > 0 ? missingPartNumbersTextTrimmed.Split(',') : null;

                string categoryName = categoryNameFull;
                // CategoryName is the trimmed text before the first '/'. Without a slash, as in
                // the sample line above, it is the whole first field.
                int indexOfCategorySlash = categoryName.IndexOf('/');
                if (indexOfCategorySlash >= 0)
                    categoryName = categoryName.AsSpan(0, indexOfCategorySlash).Trim().ToString();
                var setInfo = new LEGOSetQueryResultItem
                {
                    SetNumber = setNumber,
                    SetName = setName,
                    CategoryName = categoryName,
                    FullCategoryName = categoryNameFull,
                    ReleaseYear = releaseYear,
                    PartCount = partCount,
                    LotCount = lotCount,
                    MissingPartNumbers = missingPartNumbers
                };
                currentList.Add(setInfo);
            }

            // Locks the shared array itself so concurrent workers do not lose increments.
            lock (total)
            {
                total[0] += currentList.Count;
            }

            // Enqueued after counting, so the total already includes a chunk by the time it is
            // dequeued.
            itemQueue.Enqueue(currentList);

        }

        /// <summary>
        /// Appends each item to the all-sets list, the index and its theme bucket, creating a
        /// bucket the first time a category name is seen.
        /// </summary>
        private void AddItemsToCategories(List<LEGOSetQueryResultItem> currentList, List<LEGOSetQueryResultItem> allItems, Dictionary<string, List<LEGOSetQueryResultItem>> setsByCategory)
        {
            foreach (var setInfo in currentList)
            {
                allItems.Add(setInfo);
                _setNumberToInfoDict.Add(setInfo.SetNumber, setInfo);

                string categoryName = setInfo.CategoryName;
                if (!setsByCategory.TryGetValue(categoryName, out var list))
                {
                    list = new List<LEGOSetQueryResultItem>();
                    setsByCategory.Add(categoryName, list);
                }
                list.Add(setInfo);
            }
        }

        /// <summary>
        /// Replaces the initialization task with the reload so WaitUntilInitializedAsync callers
        /// wait on the reload.
        /// </summary>
        private void HandleLoginStateChanged(LoginStateChangedSignal signal)
        {
            lock (this)
            {
                _initializationTask = HandleLoginStateChangedAsync();
            }
        }

        private async Task HandleLoginStateChangedAsync()
        {
            // This runs synchronously before the assignment in HandleLoginStateChanged completes,
            // so WaitUntilInitializedAsync still returns the earlier full-load task and the reload
            // waits for the index.
            if (!_isFirstTimeLoaded)
                await WaitUntilInitializedAsync();

            _isInitialized = false;
            // The finally restores the flag even if the reload throws or is cancelled by a newer
            // one.
            try
            {
                await LoadMyCollectionAndWantedSetsAsync();
            }
            finally
            {
                _isInitialized = true;
            }
        }
    }
}
