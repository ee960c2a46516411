/*
 * Caches BrickLink part metadata (weight, dimensions, available colors) and per-color price data,
 * keyed by BL item number, and fills gaps from an affiliate API in the background. Getters answer
 * from the in-memory dictionaries and, when an entry is missing, stale or priced in another
 * currency, return what they have and queue the item number. A polling loop started by Initialize
 * drains those queues in batches, fetches physical data, known colors and price guides, writes the
 * results back into the shared dictionaries and per-item cache files, and notifies any loaded
 * model. LoadAllMetaInfoAsync seeds the dictionary from one bulk cache file and then waits, one
 * second per pass, until every mapped part has metadata or progress stalls.
 */
using Script.BLObjects;
using Studio.NorveVik;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Affiliate;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.Supports;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Zenject;

/// <summary>
/// Lifecycle runs in this order: the constructor builds paths, Init receives the injected services
/// and publishes Instance, Initialize starts the background loop, and Dispose cancels it.
/// </summary>
public class BLBrickMetaInfoManager : IBrickMetaInfoManager, IInitializable, IDisposable
{
    /// <summary>
    /// Null until Init has run and again after Dispose.
    /// </summary>
    public static BLBrickMetaInfoManager Instance { get; private set; }

    public static readonly string BLBrickMetaInfoFolderName = "BLBrickMetaInfo";
    /// <summary>
    /// The bulk file holds the whole metadata dictionary; per-item files in the same folder are
    /// named by the bare item number.
    /// </summary>
    public static readonly string AllBLBrickMetaInfoFileName = "BLBrickMetaInfo.dat";
    /// <summary>
    /// syncRoot serializes per-item cache writes, syncRoot_MetaInfo guards the metadata queue and
    /// set, and syncRoot_Price guards the price queue and set.
    /// </summary>
    private static readonly object syncRoot = new();
    private static readonly object syncRoot_MetaInfo = new();
    private static readonly object syncRoot_Price = new();

    /// <summary>
    /// Consulted before an item is queued; an item the guard reports as not ready is dropped
    /// instead of being queued.
    /// </summary>
    private readonly APICallSurgeGuard _apiCallSurgeGuard;
    private readonly APICallSurgeGuard _apiCallSurgeGuard_Price;

    private readonly string _cachedBLBrickMetaInfoDirectory;
    private readonly string _cachedBLBrickMetaInfoFilePath;
    /// <summary>
    /// Values are the same BLBrickColorInfo objects held in a metadata's AvailableColors, so
    /// setting PriceInfo through this map also changes what gets serialized with the metadata.
    /// </summary>
    private Dictionary<(string, int), BLBrickColorInfo> blBrickColorInfoDic = new();

    private Dictionary<string, BLBrickMetaInfo> blBrickMetaInfoDic = new();

    private IAffiliateAPI _affiliateAPI;
    private PartIdInfoManager _partIdInfoManager;
    private Preferences _preferences;

    private LazyInject<Studio.NorveVik.IStudioServerStatusAPI> _studioServerStatusAPI;

    private CancellationTokenSource _updateBrickMetaInfoCancellationTokenSource;
    /// <summary>
    /// Each queue keeps request order and the matching set makes duplicate checks cheap; the
    /// response lists hold items taken off a queue while a batch is prepared, so they are not
    /// queued again meanwhile.
    /// </summary>
    private readonly List<string> responseWaitingList_Meta = new();
    private readonly List<string> responseWaitingList_Price = new();
    private readonly Queue<string> updateWaitingQueue_MetaInfo = new();
    private readonly Queue<string> updateWaitingQueue_Price = new();
    private readonly HashSet<string> updateWaitingSet_MetaInfo = new();
    private readonly HashSet<string> updateWaitingSet_Price = new();

    public BasicProgressData LoadAllMetaInfoProgressData { get; } = new(0, 0, "");

    public bool IsLoadingAllMetaInfo { get; private set; }

    /// <summary>
    /// For example, a cache directory D gives D/BLBrickMetaInfo/BLBrickMetaInfo.dat for the bulk
    /// file.
    /// </summary>
    private BLBrickMetaInfoManager(Script.Supports.StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory, PartIdInfoManager partIdInfoManager)
    {
        _partIdInfoManager = partIdInfoManager;
        _apiCallSurgeGuard = new APICallSurgeGuard(30);
        _apiCallSurgeGuard_Price = new APICallSurgeGuard(30);

        _cachedBLBrickMetaInfoDirectory = Path.Combine(cachedApplicationDataDirectory.Path, BLBrickMetaInfoFolderName);
        _cachedBLBrickMetaInfoFilePath = Path.Combine(_cachedBLBrickMetaInfoDirectory, AllBLBrickMetaInfoFileName);
    }

    /// <summary>
    /// Method injection runs after the constructor, so the affiliate API, preferences and server
    /// status are not available inside the constructor.
    /// </summary>
    [Inject]
    public void Init(IAffiliateAPI affiliateAPI, Preferences preferences, LazyInject<Studio.NorveVik.IStudioServerStatusAPI> studioServerStatusAPI)
    {
        _affiliateAPI = affiliateAPI;
        _studioServerStatusAPI = studioServerStatusAPI;
        _preferences = preferences;
        Instance = this;
    }

    public void Initialize()
    {
        _updateBrickMetaInfoCancellationTokenSource = new CancellationTokenSource();
        // The loop is not awaited; it runs until Dispose cancels this token source.
        _ = UpdateBrickInfoProcessAsync(_updateBrickMetaInfoCancellationTokenSource);
    }

    /// <summary>
    /// Progress first shows two steps (cache load, then download) and then switches to loaded/total
    /// part counts.
    /// </summary>
    public async UniTask LoadAllMetaInfoAsync()
    {
        IsLoadingAllMetaInfo = true;

        LoadAllMetaInfoProgressData.Text = "Loading available bricks info...";
        LoadAllMetaInfoProgressData.ProgressValue = 0;
        LoadAllMetaInfoProgressData.Total = 2;
        await UniTask.Yield();

        await LoadAllMetaInfoFromLocalCacheAsync();

        LoadAllMetaInfoProgressData.ProgressValue = 1;
        int prevLoadedCount = 0;
        int retryCnt = 0;
        bool isMetaInfoUpdated = false;
        int numOfMetaFromCachedFile = blBrickMetaInfoDic.Count;
        // Each pass calls AllMetaInfoAreLoaded, which also queues every missing item for the
        // background loop to fetch.
        while (true)
        {
            bool allAreLoaded = AllMetaInfoAreLoaded(out int loadedCount, out int totalCount);
            if (allAreLoaded)
            {
                break;
            }
            else
            {
                // Set on any pass that finds missing items, so the bulk cache is rewritten even
                // when the loop later gives up.
                isMetaInfoUpdated = true;
            }

            LoadAllMetaInfoProgressData.Text = "Download available bricks info...";
            LoadAllMetaInfoProgressData.ProgressValue = loadedCount;
            LoadAllMetaInfoProgressData.Total = totalCount;

            // Example: loaded stays at 500 after reaching it; retryCnt climbs 1, 2, … and on the
            // eleventh unchanged pass (retryCnt 11 > 10) the wait ends after roughly eleven more
            // seconds.
            if (prevLoadedCount == loadedCount)
            {
                retryCnt++;
            }
            else
            {
                retryCnt = 0;
            }

            if (retryCnt > 10)
            {
                bool isOnline = await _studioServerStatusAPI.Value.IsServerOnlineAsync();

                Debug.Log($"IsNorveVikAvailable: {isOnline}");
                Debug.LogException(new Exception($"Failed to load all meta info. LocalCache: {numOfMetaFromCachedFile}, Loaded: {loadedCount}, Total: {totalCount}"));
                break;
            }

            prevLoadedCount = loadedCount;
            await UniTask.Delay(1000);
        }

        if (isMetaInfoUpdated)
        {
            // Not awaited; it serializes the dictionary as it stands when the save runs.
            SaveAllMetaInfoToLocalCacheAsync().Forget();
        }

        LoadAllMetaInfoProgressData.ProgressValue = LoadAllMetaInfoProgressData.Total;
        IsLoadingAllMetaInfo = false;
    }

    /// <summary>
    /// Counts only keys of the part ID mapping, skipping empty keys and keys starting with "-";
    /// each missing key is queued as a side effect.
    /// </summary>
    public bool AllMetaInfoAreLoaded(out int loadedCount, out int totalCount)
    {
        bool result = true;
        loadedCount = totalCount = 0;

        foreach(string blItemNo in _partIdInfoManager.mappingsMapFromBLItemNo.Keys)
        {
            if (string.IsNullOrEmpty(blItemNo) || blItemNo.StartsWith("-"))
            {
                continue;
            }

            totalCount++;
            if (!IsBrickMetaInfoLoaded(blItemNo))
            {
                result = false;
            }
            else
            {
                loadedCount++;
            }
        }
        return result;
    }

    /// <summary>
    /// Empty input counts as loaded. The key is used as given, while GetMetaInfo lowercases it.
    /// </summary>
    public bool IsBrickMetaInfoLoaded(string blItemNo)
    {
        if (string.IsNullOrEmpty(blItemNo))
        {
            return true;
        }

        if (blBrickMetaInfoDic.ContainsKey(blItemNo))
        {
            return true;
        }

        EnqueueBrickMetaInfoRequest(blItemNo);
        return false;
    }

    /// <summary>
    /// Empty input yields a fresh, uncached BLBrickMetaInfo; an unknown item yields null. A stale
    /// entry is still returned while its refresh is queued.
    /// </summary>
    public BLBrickMetaInfo GetMetaInfo(string blItemNo)
    {
        if (string.IsNullOrEmpty(blItemNo))
        {
            return new BLBrickMetaInfo();
        }

        blItemNo = blItemNo.ToLower();
        if (!blBrickMetaInfoDic.TryGetValue(blItemNo, out BLBrickMetaInfo metaInfo))
        {
            metaInfo = null;
        }

        if (metaInfo == null || metaInfo.IsNeedToUpdate)
        {
            EnqueueBrickMetaInfoRequest(blItemNo);
        }

        return metaInfo;
    }

    /// <summary>
    /// Returns 0 when there is no meta info or Weight does not parse. Weight is parsed with the
    /// invariant culture.
    /// </summary>
    public double GetWeightInfo(string blItemNo)
    {
        // Returns 0 both when the metadata is not yet loaded and when Weight is not a number, and
        // logs a warning in either case.
        blItemNo = blItemNo.ToLower();
        BLBrickMetaInfo info = GetMetaInfo(blItemNo);
        if (info != null && double.TryParse(info.Weight, NumberStyles.Float, CultureInfo.InvariantCulture, out double weight))
        {
            return weight;
        }

        Debug.LogWarning("Could not parse or get meta info weight value: " + info?.Weight + ", for BLItemNumber " + blItemNo);
        return 0;
    }

    /// <summary>
    /// Looks up the color map, then the metadata, then the per-item cache file; failing all three,
    /// queues a price fetch and registers the metadata's colors, but still returns null on this
    /// call, so the next call finds the entry.
    /// </summary>
    public BLBrickColorInfo GetColorInfo(string blItemNo, int colorId)
    {
        var colorInfoId = GenerateKeyForColorInfo(blItemNo, colorId);
        if (blBrickColorInfoDic.TryGetValue(colorInfoId, out BLBrickColorInfo result))
        {
            return result;
        }

        BLBrickMetaInfo metaInfo = GetMetaInfo(blItemNo);
        if (metaInfo is null)
        {
            return null;
        }

        // The per-item file load refills the color map for this item, which is why the lookup is
        // repeated.
        if (TryLoadBrickPriceMetaInfoFromLocal(blItemNo, metaInfo) && blBrickColorInfoDic.TryGetValue(colorInfoId, out result))
        {
            return result;
        }

        EnqueuePriceInfoRequest(blItemNo);

        if (metaInfo.AvailableColors != null)
        {
            foreach (BLBrickColorInfo colorInfo in metaInfo.AvailableColors)
            {
                blBrickColorInfoDic[GenerateKeyForColorInfo(blItemNo, colorInfo.ColorId)] = colorInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Lowercases the item number before GetColorInfo because color keys are case sensitive.
    /// </summary>
    public BLBrickPriceInfo GetBLBrickPriceInfo(string blItemNo, int colorId)
    {
        blItemNo = blItemNo.ToLower();
        BLBrickColorInfo colorInfo = GetColorInfo(blItemNo, colorId);

        if (colorInfo == null)
        {
            return null;
        }

        // The file load refreshes the color map entries for later calls.
        if (colorInfo.PriceInfo is null)
        {
            BLBrickMetaInfo metaInfo = GetMetaInfo(blItemNo);
            if (metaInfo != null)
            {
                _ = TryLoadBrickPriceMetaInfoFromLocal(blItemNo, metaInfo);
            }
        }

        var currency = _preferences.BelleMexConfig.DefaultCurrency;

        // A price is usable only when it exists, matches the default currency and is not stale;
        // e.g. a cached EUR price with a NOK default queues a refresh and returns null.
        if (colorInfo.PriceInfo?.Currency == null
            || !colorInfo.PriceInfo.Currency.Equals(currency.code)
            || colorInfo.PriceInfo.IsNeedUpdate)
        {
            EnqueuePriceInfoRequest(blItemNo);
            colorInfo = null;
        }

        return colorInfo?.PriceInfo;
    }

    /// <summary>
    /// Item numbers are used exactly as passed, so callers must lowercase them to match keys built
    /// from API responses.
    /// </summary>
    private static (string, int) GenerateKeyForColorInfo(string blItemNo, int colorId)
    {
        return (blItemNo, colorId);
    }

    /// <summary>
    /// Overwrites the single bulk file with the whole metadata dictionary, creating the folder
    /// first.
    /// </summary>
    private async UniTaskVoid SaveAllMetaInfoToLocalCacheAsync()
    {
        var serializedJson = JsonConvert.SerializeObject(blBrickMetaInfoDic);
        Directory.CreateDirectory(_cachedBLBrickMetaInfoDirectory);
        await File.WriteAllTextAsync(_cachedBLBrickMetaInfoFilePath, serializedJson, Encoding.UTF8);
    }

    /// <summary>
    /// Returns false when reading or parsing fails (including a file whose content deserializes to
    /// null) and true otherwise, including when no file exists.
    /// </summary>
    private async UniTask<bool> LoadAllMetaInfoFromLocalCacheAsync()
    {
        try
        {
            if (File.Exists(_cachedBLBrickMetaInfoFilePath))
            {
                string dataStr = await File.ReadAllTextAsync(_cachedBLBrickMetaInfoFilePath, Encoding.UTF8);

                try
                {
                    var metaInfoDic = JsonConvert.DeserializeObject<Dictionary<string, BLBrickMetaInfo>>(dataStr);
                    
                    foreach (var (itemNo, metaInfo) in metaInfoDic)
                    {
                        var colorInfos = metaInfo?.AvailableColors;
                        // Entries without colors are not added, so they still count as missing and
                        // get fetched.
                        if (colorInfos is null)
                        {
                            Debug.LogWarning($"BLItemNo: {itemNo} locally cached Brick Meta Info was serialized with no Available Colors.");
                            continue;
                        }

                        // Color 0 is removed here, as in the API paths.
                        if (colorInfos.Any(colorInfo => colorInfo.ColorId == 0))
                        {
                            metaInfo.AvailableColors = colorInfos.Where(info => info.ColorId != 0).ToArray();
                        }

                        // An item whose only color was 0 is skipped the same way.
                        if (metaInfo.AvailableColors.Length == 0)
                        {
                            continue;
                        }

                        foreach(BLBrickColorInfo colorInfo in metaInfo.AvailableColors)
                        {
                            if (colorInfo.PriceInfo != null)
                            {
                                // BelleMexConfig is not part of what gets deserialized, so it has
                                // to be attached after loading.
                                colorInfo.PriceInfo.BelleMexConfig = _preferences.BelleMexConfig;
                            }
                        }

                        // TryAdd keeps any entry already in memory over the cached one.
                        blBrickMetaInfoDic.TryAdd(itemNo, metaInfo);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return false;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the per-item file named by the item number, replaces metaInfo.AvailableColors with its
    /// colors and registers each in the color map; priceMetaInfo is declared outside the try so the
    /// raw text can be logged when parsing fails.
    /// </summary>
    private bool TryLoadBrickPriceMetaInfoFromLocal(string blItemNo, BLBrickMetaInfo metaInfo)
    {
        string priceMetaInfo = "";
        try
        {
            var filePath = Path.Combine(_cachedBLBrickMetaInfoDirectory, blItemNo);

            if (!File.Exists(filePath))
            {
                return false;
            }

            priceMetaInfo = File.ReadAllText(filePath, Encoding.UTF8);
            var deserializedMetaInfo = JsonConvert.DeserializeObject<BLBrickMetaInfo>(priceMetaInfo);

            var colors = deserializedMetaInfo?.AvailableColors;
            if (colors == null)
            {
                Debug.LogWarning("BLItemNo: " + blItemNo + $" locally cached Brick Meta Info was serialized with no Available Colors.");
                return false;
            }

            if (colors.Any(colorInfo => colorInfo.ColorId == 0))
            {
                deserializedMetaInfo.AvailableColors = colors.Where(info => info.ColorId != 0).ToArray();
            }

            if (deserializedMetaInfo.AvailableColors.Length == 0)
            {
                return false;
            }

            foreach (BLBrickColorInfo colorInfo in deserializedMetaInfo.AvailableColors)
            {
                if (colorInfo.PriceInfo != null)
                {
                    colorInfo.PriceInfo.BelleMexConfig = _preferences.BelleMexConfig;
                }

                blBrickColorInfoDic[GenerateKeyForColorInfo(blItemNo, colorInfo.ColorId)] = colorInfo;
            }

            metaInfo.AvailableColors = deserializedMetaInfo.AvailableColors;
        }
        catch (Exception e)
        {
            Debug.Log(priceMetaInfo);
            Debug.LogException(e);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Exceptions from the write are logged and not rethrown, so a failed write leaves only the
    /// in-memory data updated.
    /// </summary>
    private void UpdateCachedLocalFile(string itemNo, BLBrickMetaInfo metaInfo)
    {
        if (!Directory.Exists(_cachedBLBrickMetaInfoDirectory))
        {
            Directory.CreateDirectory(_cachedBLBrickMetaInfoDirectory);
        }

        lock (syncRoot) // lock for local cache file writing.
        {
            try
            {
                var serializedJson = JsonConvert.SerializeObject(metaInfo);
                File.WriteAllText(Path.Combine(_cachedBLBrickMetaInfoDirectory, itemNo), serializedJson, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Builds one request per non-zero color of each item; items without loaded metadata or colors
    /// add nothing, and GetMetaInfo queues a metadata fetch for them.
    /// </summary>
    private async UniTaskVoid UpdateBrickPriceInfoAsync(List<string> blItemNoList)
    {
        var items = new List<ColoredItem>();

        foreach (var itemNo in blItemNoList)
        {
            var itemMetaInfo = GetMetaInfo(itemNo);

            if (itemMetaInfo?.AvailableColors != null)
            {
                foreach (var colorInfo in itemMetaInfo.AvailableColors)
                {
                    if (colorInfo.ColorId == 0)
                    {
                        continue;
                    }

                    ItemBase item = new()
                    {
                        ItemNumber = itemNo,
                        Type = BLItemType.PART.ToString(),
                    };

                    var coloredItem = new ColoredItem()
                    {
                        Item = item,
                        ColorId = colorInfo.ColorId
                    };

                    items.Add(coloredItem);
                }
            }
        }

        if (items.Count == 0)
        {
            return;
        }

        // Only EUR, NOK and GBP get their own VAT modes; any other currency code falls back to
        // VATEXCLUDING.
        BLVATType vatType = _preferences.BelleMexConfig.DefaultCurrency.code switch
        {
            "EUR" => BLVATType.VATEXCLUDINGINCLUDINGVATSELLINGCOUNTRIES_NONVATBUYINGCOUNTRIES,
            "NOK" => BLVATType.VATEXCLUDINGINCLUDINGVATSELLINGCOUNTRIES_VATCHARGEBUYINGCOUNTRIES,
            "GBP" => BLVATType.VATEXCLUDINGADDEDCOUNTRIESINSELLERSCOUNTRY_BUYINGCOUNTRIES,
            _ => BLVATType.VATEXCLUDING,
        };

        var priceGuide = await _affiliateAPI.GetPriceGuidesAsync(items.ToArray(), vatType);

        if (priceGuide == null)
        {
            return;
        }

        // Prices attach only to color entries already in the map, keyed by the lowercased item
        // number from the response.
        foreach (var item in priceGuide)
        {
            var blPriceInfo = new BLBrickPriceInfo(_preferences.BelleMexConfig, item);
            var key = GenerateKeyForColorInfo(item.item.ItemNumber.ToLower(), item.ColorId);
            if (blBrickColorInfoDic.TryGetValue(key, out var colorInfo))
            {
                colorInfo.PriceInfo = blPriceInfo;
            }
        }

        // Each requested item gets its per-item file rewritten with the new prices, and models are
        // notified with the price flag.
        foreach (var blItemNo in blItemNoList)
        {
            UpdateCachedLocalFile(blItemNo, blBrickMetaInfoDic[blItemNo]);
            NotifyMetaInfoModifiedToModelAsync(blItemNo, true).Forget();
        }
    }

    /// <summary>
    /// Wakes every 30 ms, checks the server each pass, waits an extra second while it is offline
    /// and 100 ms while both queues are empty.
    /// </summary>
    private async UniTaskVoid UpdateBrickInfoProcessAsync(CancellationTokenSource cts)
    {
        while (!cts.IsCancellationRequested)
        {
            await UniTask.Delay(30);

            var isServerOnline = await SafeIsServerOnline();
            
            if (!isServerOnline)
            {
                await UniTask.Delay(1000);
                continue;
            }

            var isWorkingQueueEmpty = updateWaitingQueue_MetaInfo.Count == 0 && updateWaitingQueue_Price.Count == 0;
            if (isWorkingQueueEmpty)
            {
                await UniTask.Delay(100);
                continue;
            }

            try
            {
                // The batch is not awaited, so the next pass can start another batch before this
                // one's requests complete.
                UpdateMetaInfoAsync().Forget();
            }
            catch (Exception err)
            {
                Debug.LogError(err);
            }
        }
    }

    /// <summary>
    /// Takes at most 100 metadata items per batch but drains the whole price queue.
    /// </summary>
    private async UniTaskVoid UpdateMetaInfoAsync()
    {
        var itemNos = new HashSet<string>();

        // Prepare meta info request
        responseWaitingList_Meta.Clear();
        // Moving items into responseWaitingList_Meta under the lock keeps
        // EnqueueBrickMetaInfoRequest from queueing them again while they are moved.
        lock (syncRoot_MetaInfo)
        {
            for (var i = 0; i < 100 && updateWaitingQueue_MetaInfo.Count != 0; i++)
            {
                var itemNo = updateWaitingQueue_MetaInfo.Dequeue();
                updateWaitingSet_MetaInfo.Remove(itemNo);
                responseWaitingList_Meta.Add(itemNo);
            }
        }

        for (var i = 0; i < responseWaitingList_Meta.Count; i++)
        {
            itemNos.Add(responseWaitingList_Meta[i]);
        }

        if (itemNos.Count != 0) // Request Meta Info
        {
            // Not awaited; the metadata requests continue after this method returns.
            UpdateBrickMetaInfoAsync(itemNos);
        }

        // Ready for price info request 
        responseWaitingList_Meta.Clear();

        // Price Info update
        if (updateWaitingQueue_Price.Count != 0)
        {
            responseWaitingList_Price.Clear();

            lock (syncRoot_Price)
            {
                while (updateWaitingQueue_Price.Count != 0)
                {
                    var itemNo = updateWaitingQueue_Price.Dequeue();
                    updateWaitingSet_Price.Remove(itemNo);
                    responseWaitingList_Price.Add(itemNo);
                }
            }

            // A copy is passed because the shared list is cleared on the next line.
            UpdateBrickPriceInfoAsync(new List<string>(responseWaitingList_Price)).Forget();
            responseWaitingList_Price.Clear();
        }

        itemNos.Clear();
    }

    /// <summary>
    /// Only items that are absent or report IsNeedToUpdate are requested; fresh entries are dropped
    /// from the batch.
    /// </summary>
    private async UniTaskVoid UpdateBrickMetaInfoAsync(HashSet<string> blItemNos)
    {
        var itemNoToMetaInfo = new Dictionary<string, BLBrickMetaInfo>();

        foreach (var blItemNo in blItemNos)
        {
            if (!blBrickMetaInfoDic.TryGetValue(blItemNo, out var metaInfo))
            {
                itemNoToMetaInfo.Add(blItemNo, new BLBrickMetaInfo());
            }
            else if (metaInfo.IsNeedToUpdate)
            {
                itemNoToMetaInfo.Add(blItemNo, metaInfo);
            }
        }

        if (itemNoToMetaInfo.Count == 0)
        {
            return;
        }

        // parsing to Item Request
        var requestItems = ConvertMetaInfoToItemRequests(itemNoToMetaInfo);
        // Get Items Physical Data
        var physicalDataResponse = await _affiliateAPI.GetItemsPhysicalDataAsync(requestItems);

        // On a failed physical-data call, new items are stored with blank metadata, so
        // IsBrickMetaInfoLoaded then reports them as loaded.
        if (physicalDataResponse == null)
        {
            foreach (var itemNumber in itemNoToMetaInfo.Keys.Where(itemNo => !blBrickMetaInfoDic.ContainsKey(itemNo)))
            {
                blBrickMetaInfoDic[itemNumber] = itemNoToMetaInfo[itemNumber];
            }
            return;
        }

        foreach (var resDt in physicalDataResponse)
        {
            if (string.IsNullOrEmpty(resDt?.ItemNumber))
            {
                continue;
            }

            // Response item numbers are lowercased to match request keys.
            var metaInfo = itemNoToMetaInfo[resDt.ItemNumber.ToLower()];

            // Weight uses the invariant culture so GetWeightInfo can parse it back; the dimensions
            // use the current culture.
            metaInfo.Weight = resDt.Weight.ToString(CultureInfo.InvariantCulture);
            metaInfo.DimX = resDt.DimensionX.ToString();
            metaInfo.DimY = resDt.DimensionY.ToString();
            metaInfo.DimZ = resDt.DimensionZ.ToString();
        }

        // Get Known Colors from physicalData
        var knownColorsResponse = await _affiliateAPI.GetKnownColorsAsync(requestItems);

        if (knownColorsResponse == null)
        {
            HandleNoReturnedKnownItemColors(itemNoToMetaInfo, blBrickMetaInfoDic);
        }
        else
        {
            UpdateBrickMetaInfoColors(knownColorsResponse, itemNoToMetaInfo);
        }
    }

    /// <summary>
    /// Stamps LastUpdatedTime on every requested entry before the call, so the stamp is set even
    /// when the request fails.
    /// </summary>
    private ItemRequest[] ConvertMetaInfoToItemRequests(Dictionary<string, BLBrickMetaInfo> itemNoToMetaInfo)
    {
        var requestItems = new ItemRequest[itemNoToMetaInfo.Count];

        var index = 0;
        foreach (var (itemNumber, metaInfo) in itemNoToMetaInfo)
        {
            metaInfo.LastUpdatedTime = DateTime.Now;

            requestItems[index] = new ItemRequest() { ItemNumber = itemNumber, Type = BLItemType.PART };
            index++;
        }

        return requestItems;
    }

    /// <summary>
    /// Only items not yet in the mapping are added, cached to file and notified; existing entries
    /// keep their previous colors.
    /// </summary>
    private void HandleNoReturnedKnownItemColors(Dictionary<string, BLBrickMetaInfo> itemNoToMetaInfo, Dictionary<string, BLBrickMetaInfo> blBrickMetaInfoMapping)
    {
        foreach (var itemNumber in itemNoToMetaInfo.Keys.Where(itemNumber => !blBrickMetaInfoMapping.ContainsKey(itemNumber)))
        {
            BLBrickMetaInfo metaInfo = itemNoToMetaInfo[itemNumber];

            blBrickMetaInfoMapping[itemNumber] = metaInfo; // bricks with NO avail colors registering..

            UpdateCachedLocalFile(itemNumber, metaInfo);
            NotifyMetaInfoModifiedToModelAsync(itemNumber).Forget();
        }
    }

    /// <summary>
    /// Each response item gets fresh color objects without prices, which replace earlier color map
    /// entries; no per-item file is written here, the next price update writes it.
    /// </summary>
    private void UpdateBrickMetaInfoColors(ItemKnownColors[] knownColorsResDT, IReadOnlyDictionary<string, BLBrickMetaInfo> itemNoToMetaInfo)
    {
        for (var i = 0; i < knownColorsResDT.Length; i++)
        {
            var itemNumber = knownColorsResDT[i].Id;

            var metaInfo = itemNoToMetaInfo[itemNumber];
            var knownColors = knownColorsResDT[i].Colors;

            if (knownColors == null) // When available colors are not existed
            {
                metaInfo.AvailableColors = Array.Empty<BLBrickColorInfo>();
            }
            else // when there are available colors
            {
                // Color 0 is removed before the array is sized, so the array length equals the
                // non-zero color count.
                knownColors = knownColors.Where(color => color.Id != 0).ToArray();

                metaInfo.AvailableColors = new BLBrickColorInfo[knownColors.Length];
                for (var j = 0; j < knownColors.Length; j++)
                {
                    var colorInfo = new BLBrickColorInfo
                    {
                        ColorId = knownColors[j].Id
                    };
                    metaInfo.AvailableColors[j] = colorInfo;

                    var key = GenerateKeyForColorInfo(itemNumber, colorInfo.ColorId);
                    blBrickColorInfoDic[key] = colorInfo;
                }
            }

            blBrickMetaInfoDic[itemNumber] = metaInfo;
            NotifyMetaInfoModifiedToModelAsync(itemNumber).Forget();
        }
    }

    /// <summary>
    /// An item already queued, still in batch preparation, or refused by the surge guard is not
    /// queued.
    /// </summary>
    private void EnqueueBrickMetaInfoRequest(string blItemNo)
    {
        lock (syncRoot_MetaInfo)
        {
            if (updateWaitingSet_MetaInfo.Contains(blItemNo) ||
                responseWaitingList_Meta.Contains(blItemNo) ||
                _apiCallSurgeGuard.IsReadyToCall(blItemNo) == false)
            {
                return;
            }

            updateWaitingQueue_MetaInfo.Enqueue(blItemNo);
            updateWaitingSet_MetaInfo.Add(blItemNo);
        }
    }

    private void EnqueuePriceInfoRequest(string blItemNo)
    {
        lock (syncRoot_Price)
        {
            if (updateWaitingSet_Price.Contains(blItemNo) || responseWaitingList_Price.Contains(blItemNo) ||
                _apiCallSurgeGuard_Price.IsReadyToCall(blItemNo) == false)
            {
                return;
            }

            updateWaitingQueue_Price.Enqueue(blItemNo);
            updateWaitingSet_Price.Add(blItemNo);
        }
    }

    /// <summary>
    /// Maps the BL number to an LDraw file name and notifies that model only if the library has it
    /// loaded.
    /// </summary>
    private async UniTaskVoid NotifyMetaInfoModifiedToModelAsync(string blItemNo, bool isPrice = false)
    {
        string itemNoFromBL = _partIdInfoManager.GetLDrawItemNoFromBL(blItemNo.ToLower());
        if (!string.IsNullOrEmpty(itemNoFromBL))
        {
            ModelLibrary.Instance.getModelForFileName(itemNoFromBL)?.NotifyMetaInfoModified(isPrice);
        }

        await UniTask.Yield();
    }

    /// <summary>
    /// Clears only the in-memory maps; cache files and pending queues stay as they are.
    /// </summary>
    public void ClearAllMetaInfo()
    {
        blBrickMetaInfoDic.Clear();
        blBrickColorInfoDic.Clear();
    }

    /// <summary>
    /// Cancelling stops the polling loop at its next check; batches already started keep running.
    /// </summary>
    public void Dispose()
    {
        _updateBrickMetaInfoCancellationTokenSource?.Cancel();
        Instance = null;
    }

    /// <summary>
    /// Turns any exception into false so the loop treats the server as offline and keeps polling.
    /// </summary>
    private async UniTask<bool> SafeIsServerOnline()
    {
        try
        {
            return await _studioServerStatusAPI.Value.IsServerOnlineAsync();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }
}
