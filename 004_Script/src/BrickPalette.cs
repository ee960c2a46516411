/*
 * Keeps a parts palette built around one root Bucket and spreads its items into three parallel
 * sets of category buckets. BL and XP categories come from a tab-separated category definition
 * file, and color categories are created as items arrive. Zenject calls Init to supply the
 * factory, path and file services, and the constructor copies the initialization data onto the
 * root bucket. InitPalette then loads the category list and fills the categories, from
 * PartIdInfoManager for the master palette or from the root's own items otherwise, then applies
 * any saved custom order and sorts each list. Item edits go through AddItem and RemoveItem so the
 * root and its categories stay in step, favorites live in lazily built per-mode lists, and each
 * bucket caches a filtered list for the last search keyword.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Infohazard.Core;
using System.Linq;
using Cysharp.Threading.Tasks;
using Random = UnityEngine.Random;
using Script.Bucket;
using Script.Supports;
using Script.Services;
using Zenject;

public class BrickPalette
{
    /// <summary>
    /// Keyword last handed to updateCachedSearchResult. It starts empty, so a first unforced call
    /// with an empty string returns at once.
    /// </summary>
    public string LastSearchKeyword { get; private set; } = "";
    /// <summary>
    /// Raised whenever the current root bucket fires onChange. The RootBucket setter moves this
    /// subscription when the root is replaced.
    /// </summary>
    public event VoidDelegate onChanged;
    /// <summary>
    /// Raised through NotifyCategoryChanged after favorites, sort order or the category sets
    /// change.
    /// </summary>
    public event VoidDelegate onCategoryChanged;
    /// <summary>
    /// Raised once every bucket, the root and the custom parts bucket have refiltered for a
    /// keyword.
    /// </summary>
    public event VoidDelegate onCachedSearchResultUpdated;

    /// <summary>
    /// Keeps the leading words of a description up to the first word that starts,
    /// case-insensitively, with "pattern", a double or single quote, "with" or "-". It strips
    /// commas and appends a space after each kept word. Example: "Plate, Round 1 x 1 with Pattern"
    /// gives "Plate Round 1 x 1 " with a trailing space. An empty description splits to one empty
    /// word and yields a single space.
    /// </summary>
    public static string GetAlternativeSearchKeyword(string originalFileDesc)
    {
        var alternativeSearchKeyword = "";
        var fileDescArray = originalFileDesc.Split(' ');
        for (var i = 0; i < fileDescArray.Length; i++)
        {
            var subDesc = fileDescArray[i];
            if (subDesc.ToLower().StartsWith("pattern") ||
                subDesc.ToLower().StartsWith("\"") ||
                subDesc.ToLower().StartsWith("'") ||
                subDesc.ToLower().StartsWith("with") ||
                subDesc.ToLower().StartsWith("-"))
            {
                break;
            }

            alternativeSearchKeyword += subDesc.Replace(",", "") + " ";
        }

        return alternativeSearchKeyword;
    }

    /// <summary>
    /// Shape mode maps to the XP favorites, Brick mode to the BL favorites, and every other mode to
    /// the color favorites. A bucket already in the list is ignored, and category listeners are
    /// notified only after an actual add.
    /// </summary>
    public void AddToFavorite(Bucket bucket, BuildingPaletteMode mode)
    {
        if (mode == BuildingPaletteMode.Shape)
        {
            // Reading FavoriteCategories_XP builds the lazy list when the field is still null, so
            // the Add on the field below never meets null.
            if (FavoriteCategories_XP.Contains(bucket)) return;
            _favoriteBucketList_xp.Add(bucket);
            // Only the master palette writes favorites into Preferences. Other palettes keep them
            // in memory and write them out through WriteToString.
            if (IsTheMasterPalette)
                Preferences.Instance.BucketLibrary_FavoriteConfig.AddToFavorite_XP(bucket.Index, bucket.SubIndex);
        }
        else if (mode == BuildingPaletteMode.Brick)
        {
            if (FavoriteCategories_BL.Contains(bucket)) return;
            _favoriteBucketList_bl.Add(bucket);
            if (IsTheMasterPalette)
                Preferences.Instance.BucketLibrary_FavoriteConfig.AddToFavorite_BL(bucket.Index, bucket.SubIndex);
        }
        else
        {
            // Color favorites are stored in Preferences by LDraw color code rather than by index
            // pair.
            if (FavoriteCategories_Color.Contains(bucket)) return;
            m_favoriteBucketList_color.Add(bucket);
            if (IsTheMasterPalette)
                Preferences.Instance.BucketLibrary_FavoriteConfig.AddToFavorite_Color(bucket.StudioColor.LDrawColorCode);
        }

        NotifyCategoryChanged();
    }
    /// <summary>
    /// Marks the root bucket as changed, so the palette counts as modified and is saved, then
    /// raises onCategoryChanged.
    /// </summary>
    public void NotifyCategoryChanged()
    {
        RootBucket.IsChanged = true;
        onCategoryChanged?.Invoke();
    }

    /// <summary>
    /// Matches by BucketName, not by reference. Every favorite sharing the removed bucket's name
    /// has its flag cleared and is dropped from the list. For the master palette, the Preferences
    /// entry is removed by index pair, or by color code in color mode.
    /// </summary>
    public void RemoveFromFavorite(Bucket bucket, BuildingPaletteMode mode)
    {
        if (mode == BuildingPaletteMode.Shape)
        {
            foreach (var tmpBucket in _favoriteBucketList_xp)
            {
                if (tmpBucket.BucketName.Equals(bucket.BucketName))
                {
                    tmpBucket.IsFavoriteBucket = false;
                }
            }

            _favoriteBucketList_xp.RemoveAll(item => item.BucketName.Equals(bucket.BucketName));
            if (IsTheMasterPalette)
                Preferences.Instance.BucketLibrary_FavoriteConfig.RemoveToFavorite_XP(bucket.Index, bucket.SubIndex);
        }
        else if (mode == BuildingPaletteMode.Brick)
        {
            foreach (var tmpBucket in _favoriteBucketList_bl)
            {
                if (tmpBucket.BucketName.Equals(bucket.BucketName))
                {
                    tmpBucket.IsFavoriteBucket = false;
                }
            }

            _favoriteBucketList_bl.RemoveAll(item => item.BucketName.Equals(bucket.BucketName));
            if (IsTheMasterPalette)
                Preferences.Instance.BucketLibrary_FavoriteConfig.RemoveToFavorite_BL(bucket.Index, bucket.SubIndex);
        }
        else
        {
            foreach (var tmpBucket in m_favoriteBucketList_color)
            {
                if (tmpBucket.BucketName.Equals(bucket.BucketName))
                {
                    tmpBucket.IsFavoriteBucket = false;
                }
            }

            m_favoriteBucketList_color.RemoveAll(item => item.BucketName.Equals(bucket.BucketName));
            if (IsTheMasterPalette)
                Preferences.Instance.BucketLibrary_FavoriteConfig.RemoveToFavorite_Color(bucket.StudioColor.LDrawColorCode);
        }

        NotifyCategoryChanged();
    }

    #region Properties

    /// <summary>
    /// Lazy favorite lists for each mode. Null means not yet built; the FavoriteCategories getters
    /// fill them, and ReloadPalette resets them to null so they are rebuilt.
    /// </summary>
    private List<Bucket> _favoriteBucketList_bl;
    private List<Bucket> _favoriteBucketList_xp;
    private bool _isTheMasterPalette;
    private Bucket _rootBucket;
    /// <summary>
    /// Every BL, XP and color category bucket that is loaded. PostSetupCategories, UpdateCache,
    /// updateCachedSearchResult, Clear and ReloadPalette iterate this list.
    /// </summary>
    private List<Bucket> _loadedBuckets = new List<Bucket>();
    /// <summary>
    /// BL-mode categories in display order after InitPalette sorts them by SortingIndex, meta
    /// categories included.
    /// </summary>
    private List<Bucket> _loadedCategoriesForBLMode = new List<Bucket>();
    private List<Bucket> _loadedCategoriesForColorMode = new List<Bucket>();
    private List<Bucket> _loadedCategoriesForXPMode = new List<Bucket>();
    /// <summary>
    /// Color-mode categories keyed by LDraw color code. AddItemToCategories creates them when the
    /// first item of a color arrives.
    /// </summary>
    public Dictionary<int, Bucket> colorCodeToCategoryDicForColorMode = new Dictionary<int, Bucket>();
    /// <summary>
    /// Outer key is the category index and inner key the sub index. Only buckets whose sub index is
    /// not 0 are entered, so meta categories cannot be looked up here.
    /// </summary>
    public Dictionary<int, Dictionary<int, Bucket>> indexToSubCategoryDicForBLMode = new Dictionary<int, Dictionary<int, Bucket>>();
    public Dictionary<int, Dictionary<int, Bucket>> indexToSubCategoryDicForXPMode = new Dictionary<int, Dictionary<int, Bucket>>();
    /// <summary>
    /// Zenject method injection. InitPalette, ReloadCategoryForDefaultSortingIndex and
    /// AddItemToCategories use these services, so Init must run before any of them.
    /// </summary>
    [Inject]
    public void Init(
        Bucket_Factory bucketFactory,
        Script.Supports.StudioPath.AppDirectory appDirectoryPath,
        StudioPathInfoManager studioPathInfoManager,
        IColorLibrary colorLibrary,
        IFileSystemService fileSystemService,
        INewPartsUpdatePathList newPartsUpdatePathList
    ) {
        _bucketFactory = bucketFactory;
        _appFolderPath = appDirectoryPath.Path;
        _studioPathInfoManager = studioPathInfoManager;
        _colorLibrary = colorLibrary;
        _fileSystemService = fileSystemService;
        _newPartsUpdatePathList = newPartsUpdatePathList;
    }        
    private IFileSystemService _fileSystemService;
    private Bucket_Factory _bucketFactory;
    private string _appFolderPath;
    private StudioPathInfoManager _studioPathInfoManager;
    private IColorLibrary _colorLibrary;
    private INewPartsUpdatePathList _newPartsUpdatePathList;

    /// <summary>
    /// Looked for under the app folder's data directory and in each new-parts update subfolder. The
    /// last update folder that has the file wins.
    /// </summary>
    public const string CategoryDefinitionFileName = "StudioCategoryDefinition.txt";
    /// <summary>
    /// Name given to the bucket that receives items with no PartIdInfoManager mapping.
    /// </summary>
    public const string CustomPartsBucketName = "Custom Parts";

    /// <summary>
    /// The setter unsubscribes NotifyChanged from the old root before subscribing it to the new
    /// one. This way a replaced root stops raising onChanged, and the same root is never hooked
    /// twice.
    /// </summary>
    public Bucket RootBucket
    {
        get { return _rootBucket; }
        set
        {
            if (_rootBucket != null)
            {
                _rootBucket.onChange -= this.NotifyChanged;
            }

            _rootBucket = value;

            if (_rootBucket != null)
            {
                _rootBucket.onChange += this.NotifyChanged;
            }
        }
    }

    /// <summary>
    /// RootBucket is assigned before Initialize because Initialize writes every setting straight
    /// onto it.
    /// </summary>
    public BrickPalette(Bucket rootBucket, BrickPaletteInitializationData initializationData)
    {
        RootBucket = rootBucket;
        Initialize(initializationData);
    }
    public Bucket CustomPartsBucket { get; private set; }

    /// <summary>
    /// The null-conditional makes a missing bucket compare as null, so the result is false until
    /// CustomPartsBucket exists and holds at least one item.
    /// </summary>
    public bool HasCustomParts
    {
        get { return CustomPartsBucket?.AllBucketItemList.Count > 0; }
    }

    /// <summary>
    /// These properties keep no state of their own. They read and write the matching RootBucket
    /// members.
    /// </summary>
    public bool IsLoaded { get { return RootBucket.IsLoaded; } set { RootBucket.IsLoaded = value; } }
    public List<BucketItem> AllBucketItemList { get { return RootBucket.AllBucketItemList; } }
    public int Index { get { return RootBucket.Index; } set { RootBucket.Index = value; } }
    public string Name { get { return RootBucket.BucketName; } set { RootBucket.BucketName = value; } }
    public bool IsAContestPalette { get { return RootBucket.IsAContestPalette; } }
    public bool IsCustomPalette { get { return RootBucket.IsCustomPalette; } }
    public bool IsMyCollectionPalette { get; set; }
    public bool IsCategory { get { return RootBucket.IsCategory; } }
    public bool IsASubmodelPalette
    {
        get { return RootBucket.IsASubmodelPalette; }
        set { RootBucket.IsASubmodelPalette = value; }
    }

    public bool IsUsingBrickCounting
    {
        get { return RootBucket.IsUsingBrickCounting; }
        set { RootBucket.IsUsingBrickCounting = value; }
    }

    public bool IsIgnoreDecorationFilter
    {
        get { return RootBucket.IsIgnoreDecorationFilter; }
        set { RootBucket.IsIgnoreDecorationFilter = value; }
    }

    public bool IsHavingColoredBricks
    {
        get { return RootBucket.IsHavingColoredBricks; }
        set { RootBucket.IsHavingColoredBricks = value; }
    }

    public bool IsUsingGroupedBrick { get { return RootBucket.IsUsingGroupedBrick; } }
    public Dictionary<string, HashSet<int>> AvailableColorDic { get { return RootBucket.AvailableColorDic; } }
    /// <summary>
    /// Set by the caller. SetupCategoriesForMaster calls Contains on it, so a master palette needs
    /// it non-null before InitPalette.
    /// </summary>
    public HashSet<string> HiddenPartFileNameSet { get; set; }
    public ICollection<Bucket> Buckets { get { return _loadedBuckets; } }
    public List<Bucket> CategoriesForBLMode { get { return _loadedCategoriesForBLMode; } }

    /// <summary>
    /// When set to true, the root's three favorite lists are taken from the favorite config in
    /// Preferences, replacing whatever the palette file supplied.
    /// </summary>
    public bool IsTheMasterPalette
    {
        get { return _isTheMasterPalette; }
        set
        {
            _isTheMasterPalette = value;
            if (_isTheMasterPalette)
            {
                RootBucket.FavoriteCategoryList_BL = Preferences.Instance.BucketLibrary_FavoriteConfig.FavoriteBucketIndexList_BL;
                RootBucket.FavoriteCategoryList_XP = Preferences.Instance.BucketLibrary_FavoriteConfig.FavoriteBucketIndexList_XP;
                RootBucket.FavoriteCategoryList_Color = Preferences.Instance.BucketLibrary_FavoriteConfig.FavoriteBucketIndexList_Color;
            }
        }
    }

    public List<Bucket> CategoriesForXPMode { get { return _loadedCategoriesForXPMode; } }
    public List<Bucket> CategoriesForColorMode { get { return _loadedCategoriesForColorMode; } }
    public bool IsPaletteReady { get; set; }

    /// <summary>
    /// Built on first read from the root's (index, sub index) pairs. Each pair looks up
    /// sub-categories through GetSubCategories, which picks the BL or XP dictionary by the current
    /// BuildingPaletteMode and returns null in other modes. The bucket whose SubIndex equals the
    /// pair's second value is flagged and kept. Example: pair (5, 3) keeps the bucket with Index 5
    /// and SubIndex 3, and a pair with no match is dropped.
    /// </summary>
    public List<Bucket> FavoriteCategories_BL
    {
        get
        {
            if (_favoriteBucketList_bl == null)
            {
                var tmpBuckets = new List<Bucket>();
                foreach (var item in RootBucket.FavoriteCategoryList_BL)
                {
                    var tmpBucket = GetSubCategories(item.Key);
                    if (tmpBucket != null)
                    {
                        foreach (var bucket in tmpBucket)
                        {
                            if (bucket.SubIndex == item.Value)
                            {
                                bucket.IsFavoriteBucket = true;
                                tmpBuckets.Add(bucket);
                            }
                        }
                    }
                }

                _favoriteBucketList_bl = tmpBuckets;
            }

            return _favoriteBucketList_bl;
        }
    }

    /// <summary>
    /// Same lazy build as the BL list, driven by the root's XP pairs. It also goes through
    /// GetSubCategories, so the dictionary searched follows the current mode.
    /// </summary>
    public List<Bucket> FavoriteCategories_XP
    {
        get
        {
            if (_favoriteBucketList_xp == null)
            {
                var tmpBuckets = new List<Bucket>();
                foreach (var item in RootBucket.FavoriteCategoryList_XP)
                {
                    var tmpBucket = GetSubCategories(item.Key);
                    if (tmpBucket != null)
                    {
                        foreach (var bucket in tmpBucket)
                        {
                            if (bucket.SubIndex == item.Value)
                            {
                                bucket.IsFavoriteBucket = true;
                                tmpBuckets.Add(bucket);
                            }
                        }
                    }
                }

                _favoriteBucketList_xp = tmpBuckets;
            }

            return _favoriteBucketList_xp;
        }
    }
    private List<Bucket> m_favoriteBucketList_color;

    /// <summary>
    /// Built from stored color codes. A code with no color category yet is dropped, so the result
    /// depends on which colored items were added before the first read.
    /// </summary>
    public List<Bucket> FavoriteCategories_Color
    {
        get
        {
            if (m_favoriteBucketList_color == null)
            {
                var tmpBuckets = new List<Bucket>();
                foreach (var item in RootBucket.FavoriteCategoryList_Color)
                {
                    if (colorCodeToCategoryDicForColorMode.TryGetValue(item, out var bucket))
                    {
                        bucket.IsFavoriteBucket = true;
                        tmpBuckets.Add(bucket);
                    }
                }

                m_favoriteBucketList_color = tmpBuckets;
            }

            return m_favoriteBucketList_color;
        }
    }

    /// <summary>
    /// Copies the initialization data onto the root. A Capacity of 0 or less becomes -1, so 0 gives
    /// -1 and 50 stays 50. A sorting type not listed falls back to Bucket.BucketCompare.
    /// </summary>
    private void Initialize(BrickPaletteInitializationData initializationData)
    {
        RootBucket.BucketName = initializationData.PaletteName;

        RootBucket.IsHavingColoredBricks = initializationData.EnableBrickColors;
        RootBucket.IsUsingBrickCounting = initializationData.EnableBrickCounting;
        RootBucket.IsUsingGroupedBrick = initializationData.EnableGrouping;

        RootBucket.IsCategory = initializationData.IsCategory;
        RootBucket.IsMetaCategory = initializationData.IsMetaCategory;

        RootBucket.IsAContestPalette = initializationData.IsAContestPalette;
        RootBucket.IsCustomPalette = initializationData.IsCustomPalette;
        RootBucket.IsForCustomBricks = initializationData.IsForCustomBricks;

        RootBucket.IgnoreSorting = initializationData.ForceToIgnoreSorting;
        RootBucket.IsIgnoreDecorationFilter = initializationData.ForceToIgnoreDecorationFilter;

        RootBucket.IsLoaded = initializationData.ForceToSetLoaded;
        RootBucket.IsChanged = initializationData.ForceToSetModified;
        RootBucket.PalettePath = initializationData.PaletteFilePath;
        RootBucket.Capacity = initializationData.Capacity > 0 ? initializationData.Capacity : -1;
        RootBucket.BucketItemsCompareMethod = initializationData.BrickSortingType switch
        {
            BrickPaletteInitializationData.BrickSortingT.Default => Bucket.BucketCompare,
            BrickPaletteInitializationData.BrickSortingT.ByColor => Bucket.BucketCompareForByColor,
            _ => Bucket.BucketCompare,
        };

        // Set after the other settings because its setter may replace the root's favorite lists.
        IsTheMasterPalette = initializationData.IsTheMainPalette;
        IsMyCollectionPalette = initializationData.IsMyCollectionPalette;
    }

    #endregion
    /// <summary>
    /// IsPaletteReady stays false from the start of this method until every category list is filled
    /// and sorted.
    /// </summary>
    public void InitPalette()
    {
        IsPaletteReady = false;

        // Runs first because both setup paths below need the category buckets and the index
        // dictionaries it builds.
        LoadCategoryList();
        if (IsTheMasterPalette)
        {
            SetupCategoriesForMaster();
        }
        else
        {
            // A non-master palette loads its own items from local storage only if they are not
            // already loaded, then distributes them into categories.
            if (!RootBucket.IsLoaded)
            {
                RootBucket.loadFromLocal();
            }

            SetupCategories();
        }

        // A saved custom order lists (index, sub index) pairs. A listed bucket's SortingIndex
        // becomes its position in that list.
        var customOrderBuckets = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_BL;

        if (customOrderBuckets.Count != 0)
        {
            Dictionary<KeyValuePair<int, int>, Bucket> indexToBucketForCustomOrder =
                new Dictionary<KeyValuePair<int, int>, Bucket>();
            foreach (var item in _loadedCategoriesForBLMode)
            {
                indexToBucketForCustomOrder.Add(new KeyValuePair<int, int>(item.Index, item.SubIndex), item);
            }

            // Example: a custom order of [(3,2), (1,5)] gives bucket (3,2) SortingIndex 0 and
            // bucket (1,5) SortingIndex 1. Pairs with no loaded bucket are skipped.
            for (int i = 0; i < customOrderBuckets.Count; i++)
            {
                if (indexToBucketForCustomOrder.TryGetValue(customOrderBuckets[i], out var itemBucket))
                {
                    itemBucket.SortingIndex = i;
                }
            }
        }

        // Buckets left out of the custom order keep the default index from the category file, so
        // they can tie with custom positions. List.Sort is not stable, so tied buckets end in no
        // fixed order.
        _loadedCategoriesForBLMode.Sort((x, y) => x.SortingIndex - y.SortingIndex);


        customOrderBuckets = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_XP;

        if (customOrderBuckets.Count != 0)
        {
            Dictionary<KeyValuePair<int, int>, Bucket> indexToBucketForCustomOrder =
                new Dictionary<KeyValuePair<int, int>, Bucket>();
            foreach (var item in _loadedCategoriesForXPMode)
            {
                indexToBucketForCustomOrder.Add(new KeyValuePair<int, int>(item.Index, item.SubIndex), item);
            }

            for (int i = 0; i < customOrderBuckets.Count; i++)
            {
                if (indexToBucketForCustomOrder.TryGetValue(customOrderBuckets[i], out var itemBucket))
                {
                    itemBucket.SortingIndex = i;
                }
            }
        }

        _loadedCategoriesForXPMode.Sort((x, y) => x.SortingIndex - y.SortingIndex);

        // Color categories sort by the color's category index, then its color group index, then
        // brightness.
        _loadedCategoriesForColorMode.Sort((x, y) =>
        {
            var result = 0;
            result = x.StudioColor.CategoryIndex - y.StudioColor.CategoryIndex;
            if (result != 0)
                return result;

            result = x.StudioColor.ColorGroupIndex - y.StudioColor.ColorGroupIndex;
            if (result != 0)
                return result;

            // Only the sign of the brightness difference is used, so the comparer returns -1, 0 or
            // 1 whatever the size of the gap.
            var result2 = x.StudioColor.Brightness - y.StudioColor.Brightness;
            if (result2 > 0)
                return 1;
            if (result2 < 0)
                return -1;
            return 0;
        });

        IsPaletteReady = true;
    }

    /// <summary>
    /// Resets BL and XP sorting indices to the category file's defaults, reapplies the saved custom
    /// order, re-sorts both lists and notifies listeners. The category set itself is not reloaded.
    /// </summary>
    public void ReloadCategoryForDefaultSortingIndex()
    {
        string categoryPath = Path.Combine(_appFolderPath, "data", CategoryDefinitionFileName);
        // Same file choice as LoadCategoryList: the base data file, overridden by the last update
        // subfolder that contains one.
        if (_newPartsUpdatePathList.HasUpdatesDirectory)
        {
            var sortedNewParts = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();

            foreach (var newPart in sortedNewParts)
            {
                var categoryPathInUpdateDir = Path.Combine(newPart, CategoryDefinitionFileName);
                if (_fileSystemService.FileExists(categoryPathInUpdateDir))
                {
                    categoryPath = categoryPathInUpdateDir;
                }
            }
        }

        // With no category file, the method returns before touching any sort order or raising
        // events.
        if (!_fileSystemService.FileExists(categoryPath))
        {
            return;
        }

        var allCategoryStrList = _fileSystemService.ReadAllLines(categoryPath);

        // These lookups are keyed by (Index, SubIndex). Two loaded buckets with the same pair make
        // Dictionary.Add throw.
        var indexToBucketForBL = new Dictionary<KeyValuePair<int, int>, Bucket>();
        foreach (var item in _loadedCategoriesForBLMode)
        {
            indexToBucketForBL.Add(new KeyValuePair<int, int>(item.Index, item.SubIndex), item);
        }

        var indexToBucketForXP = new Dictionary<KeyValuePair<int, int>, Bucket>();
        foreach (var item in _loadedCategoriesForXPMode)
        {
            indexToBucketForXP.Add(new KeyValuePair<int, int>(item.Index, item.SubIndex), item);
        }

        // Row 0 is a header. Every later row must hold at least eleven tab-separated columns, and
        // index columns that are not empty must parse as integers.
        for (int i = 1; i < allCategoryStrList.Length; i++)
        {
            var columns = allCategoryStrList[i].Split('\t');
            var name_ = columns[0].Trim();
            var folder_ = columns[1].Trim();
            var xpCategoryName = columns[2].Trim();
            var xpSubCategoryName = columns[3].Trim();
            var blCategoryIndex = columns[4].Trim();
            var blCategorySubIndex = columns[5].Trim();
            var sortingIndex = columns[6].Trim();
            var xpCategoryIndex = columns[7].Trim();
            var xpCategorySubIndex = columns[8].Trim();
            var xpCategoryDefaultSortingIndex = columns[9].Trim();
            var blCategoryDefaultSortingIndex = columns[10].Trim();

            //BL Category
            if (!string.IsNullOrEmpty(blCategoryIndex) && !string.IsNullOrEmpty(blCategoryDefaultSortingIndex))
            {
                Bucket blBucket = null;
                if (indexToBucketForBL.TryGetValue(
                        new KeyValuePair<int, int>(int.Parse(blCategoryIndex), int.Parse(blCategorySubIndex)),
                        out blBucket))
                {
                    blBucket.SortingIndex = int.Parse(blCategoryDefaultSortingIndex);
                }
            }

            if (!string.IsNullOrEmpty(xpCategoryIndex))
            {
                int subIndex_ = 0;
                // An empty XP sub index becomes -1, the same value LoadCategoryList stores, so the
                // lookup key matches.
                if (string.IsNullOrEmpty(xpCategorySubIndex))
                    xpCategorySubIndex = "-1";

                subIndex_ = int.Parse(xpCategorySubIndex);
                Bucket xpBucket = null;
                if (indexToBucketForXP.TryGetValue(new KeyValuePair<int, int>(int.Parse(xpCategoryIndex), subIndex_),
                        out xpBucket))
                {
                    if (!string.IsNullOrEmpty(xpCategoryDefaultSortingIndex))
                    {
                        xpBucket.SortingIndex = int.Parse(xpCategoryDefaultSortingIndex);
                    }
                }
            }
        }

        // The custom order is applied after the file defaults, so saved user positions override
        // them.
        var customOrderBuckets = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_BL;

        if (customOrderBuckets.Count != 0)
        {
            Dictionary<KeyValuePair<int, int>, Bucket> indexToBucketForCustomOrder =
                new Dictionary<KeyValuePair<int, int>, Bucket>();
            foreach (var item in _loadedCategoriesForBLMode)
            {
                indexToBucketForCustomOrder.Add(new KeyValuePair<int, int>(item.Index, item.SubIndex), item);
            }

            for (int i = 0; i < customOrderBuckets.Count; i++)
            {
                if (indexToBucketForCustomOrder.TryGetValue(customOrderBuckets[i], out var itemBucket))
                {
                    itemBucket.SortingIndex = i;
                }
            }
        }

        _loadedCategoriesForBLMode.Sort((x, y) => x.SortingIndex - y.SortingIndex);

        customOrderBuckets = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_XP;

        if (customOrderBuckets.Count != 0)
        {
            Dictionary<KeyValuePair<int, int>, Bucket> indexToBucketForCustomOrder =
                new Dictionary<KeyValuePair<int, int>, Bucket>();
            foreach (var item in _loadedCategoriesForXPMode)
            {
                indexToBucketForCustomOrder.Add(new KeyValuePair<int, int>(item.Index, item.SubIndex), item);
            }

            for (int i = 0; i < customOrderBuckets.Count; i++)
            {
                if (indexToBucketForCustomOrder.TryGetValue(customOrderBuckets[i], out var itemBucket))
                {
                    itemBucket.SortingIndex = i;
                }
            }
        }

        _loadedCategoriesForXPMode.Sort((x, y) => x.SortingIndex - y.SortingIndex);

        // Listeners are told once, after both lists are re-sorted.
        NotifyCategoryChanged();
    }

    /// <summary>
    /// Fills the master palette's categories from PartIdInfoManager instead of from saved items,
    /// then refreshes caches. Meta categories are left empty.
    /// </summary>
    private void SetupCategoriesForMaster()
    {
        Debug.Log("InitCategoriesForMaster()");
        foreach (var category in _loadedCategoriesForBLMode)
        {
            if (!category.IsMetaCategory)
            {
                // Sub index 0 marks a meta category, so its parts are not looked up.
                var key = PartIdInfoManager.Instance.GenerateKeyForCategoryItem(category.Index, category.SubIndex);
                if (category.SubIndex != 0 &&
                    PartIdInfoManager.Instance.blCategoryIndexToPartInfo.TryGetValue(key, out var partIdInfoList))
                {
                    foreach (var partInfo in partIdInfoList)
                    {
                        // A part is added only under the mapping that PartIdInfoManager returns
                        // first for its LDraw file, and only if it has a BL item number. This
                        // keeps an LDraw file from showing up under several mappings.
                        if (PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(partInfo.ldrawItemNo) ==
                            partInfo && !string.IsNullOrEmpty(partInfo.blItemNo))
                        {
                            // Parts whose LDraw file name is in HiddenPartFileNameSet are left
                            // out.
                            if (!HiddenPartFileNameSet.Contains(partInfo.ldrawItemNo))
                            {
                                var bucket = new BucketItem
                                {
                                    ModelName = partInfo.blItemNo,
                                    Description = partInfo.description,
                                    ModelFileName = partInfo.ldrawItemNo
                                };
                                category.AddItem(bucket, false, true);
                            }
                        }
                    }
                }

                // IsCategory is set again after loadFromCode, so the bucket is flagged as a
                // category whatever loadFromCode leaves behind.
                category.loadFromCode();
                category.IsCategory = true;
            }
        }

        // Same fill for XP categories, using the XP index table from PartIdInfoManager.
        foreach (var category in _loadedCategoriesForXPMode)
        {
            if (!category.IsMetaCategory)
            {
                var key = PartIdInfoManager.Instance.GenerateKeyForCategoryItem(category.Index, category.SubIndex);
                if (category.SubIndex != 0 &&
                    PartIdInfoManager.Instance.xpCategoryIndexToPartInfo.TryGetValue(key, out var partIdInfoList))
                {
                    foreach (var partInfo in partIdInfoList)
                    {
                        if (PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(partInfo.ldrawItemNo) ==
                            partInfo && !string.IsNullOrEmpty(partInfo.blItemNo))
                        {
                            if (!HiddenPartFileNameSet.Contains(partInfo.ldrawItemNo))
                            {
                                var bucket = new BucketItem
                                {
                                    ModelName = partInfo.blItemNo,
                                    Description = partInfo.description,
                                    ModelFileName = partInfo.ldrawItemNo
                                };
                                category.AddItem(bucket, false, true);
                            }
                        }
                    }
                }

                category.loadFromCode();
                category.IsCategory = true;
            }
        }

        PostSetupCategories();
    }

    /// <summary>
    /// Routes an item by its first LDraw mapping into the matching BL sub-category, XP sub-category
    /// and color category. Items without a mapping go to the custom parts bucket, which is created
    /// on first use.
    /// </summary>
    public void AddItemToCategories(BucketItem item, bool updateCache = true)
    {
        Bucket bucket = null;
        Dictionary<int, Bucket> subCategoryDic = null;
        var partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(item.ModelFileName);
        if (partInfo != null)
        {
            // The Contains checks keep an item from being added twice when it is routed again, for
            // example during a rebuild.
            if (indexToSubCategoryDicForBLMode.TryGetValue(partInfo.blCategoryIndex, out subCategoryDic) &&
                subCategoryDic.TryGetValue(partInfo.blCategorySubIndex, out bucket) &&
                !bucket.AllBucketItemList.Contains(item))
            {
                bucket.AddItem(item, updateCache);
            }

            if (indexToSubCategoryDicForXPMode.TryGetValue(partInfo.xpCategoryIndex, out subCategoryDic) &&
                subCategoryDic.TryGetValue(partInfo.xpCategorySubIndex, out bucket) &&
                !bucket.AllBucketItemList.Contains(item))
            {
                bucket.AddItem(item, updateCache);
            }

            // LDraw color 16 is the inherited main color, so such items get no color category.
            if (item.ColorCode != 16)
            {
                var studioColor = _colorLibrary.GetStudioColorForLDrawCode(item.ColorCode);
                // The first item of a new color creates its category. It copies the palette's
                // coloring and counting flags, sorts by color, and is registered in the
                // dictionary, the color list and the loaded bucket list.
                if (!colorCodeToCategoryDicForColorMode.TryGetValue(item.ColorCode, out bucket))
                {
                    bucket = _bucketFactory.Create();
                    bucket.BucketName = studioColor.ColorName;
                    bucket.IsHavingColoredBricks = this.IsHavingColoredBricks;
                    bucket.IsUsingBrickCounting = this.IsUsingBrickCounting;
                    bucket.IsCategory = true;
                    bucket.BucketItemsCompareMethod = Bucket.BucketCompareForByColor;
                    bucket.loadFromCode();
                    colorCodeToCategoryDicForColorMode.Add(item.ColorCode, bucket);
                    bucket.StudioColor = studioColor;
                    _loadedCategoriesForColorMode.Add(bucket);
                    _loadedBuckets.Add(bucket);
                }

                if (!bucket.AllBucketItemList.Contains(item))
                {
                    bucket.AddItem(item, updateCache, false);
                }
            }
        }
        else
        {
            // Unmapped items all collect here. The bucket is not in _loadedBuckets, so caches,
            // search and Clear reach it through their own CustomPartsBucket calls.
            if (CustomPartsBucket == null)
            {
                CreateCustomPartsBucket();
            }
                
            CustomPartsBucket.AddItem(item, updateCache);
        }
    }

    /// <summary>
    /// The custom parts bucket copies the root's coloring, counting and grouping flags. It ignores
    /// the decoration filter and starts marked as loaded and unchanged.
    /// </summary>
    void CreateCustomPartsBucket()
    {
        CustomPartsBucket = _bucketFactory.Create();
        CustomPartsBucket.BucketName = CustomPartsBucketName;
        CustomPartsBucket.IsHavingColoredBricks = RootBucket.IsHavingColoredBricks;
        CustomPartsBucket.IsUsingBrickCounting = RootBucket.IsUsingBrickCounting;
        CustomPartsBucket.IsUsingGroupedBrick = RootBucket.IsUsingGroupedBrick;
        CustomPartsBucket.IsIgnoreDecorationFilter = true;
        CustomPartsBucket.IsLoaded = true;
        CustomPartsBucket.IsChanged = false;
    }

    /// <summary>
    /// Mirrors AddItemToCategories by finding the same BL, XP and color buckets through the item's
    /// first mapping. It does not check membership first and does not create missing buckets.
    /// </summary>
    public void RemoveItemFromCategories(BucketItem item)
    {
        Bucket bucket = null;
        Dictionary<int, Bucket> subCategoryDic = null;
        PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(item.ModelFileName);
        if (partInfo != null)
        {
            if (indexToSubCategoryDicForBLMode.TryGetValue(partInfo.blCategoryIndex, out subCategoryDic) &&
                subCategoryDic.TryGetValue(partInfo.blCategorySubIndex, out bucket))
            {
                bucket.RemoveItem(item, false);
            }

            if (indexToSubCategoryDicForXPMode.TryGetValue(partInfo.xpCategoryIndex, out subCategoryDic) &&
                subCategoryDic.TryGetValue(partInfo.xpCategorySubIndex, out bucket))
            {
                bucket.RemoveItem(item, false);
            }

            if (item.ColorCode != 16 && colorCodeToCategoryDicForColorMode.TryGetValue(item.ColorCode, out bucket))
            {
                bucket.RemoveItem(item, false);
            }
        }
        else
        {
            CustomPartsBucket?.RemoveItem(item, false);
        }
    }

    /// <summary>
    /// Items are added without per-item cache updates, then PostSetupCategories refreshes every
    /// cache once.
    /// </summary>
    private void SetupCategories()
    {
        foreach (var item in RootBucket.AllBucketItemList)
        {
            AddItemToCategories(item, false);
        }

        PostSetupCategories();
    }

    /// <summary>
    /// Refreshes the cache of every loaded category and of the custom parts bucket after a bulk
    /// fill.
    /// </summary>
    private void PostSetupCategories()
    {
        foreach (var item in _loadedBuckets)
        {
            item.UpdateCache();
        }

        CustomPartsBucket?.UpdateCache();
    }

    /// <summary>
    /// Destroys and drops all category buckets, resets the favorite lists to null so they rebuild,
    /// and clears the lookups. It then reruns InitPalette and forces the last search again so the
    /// new buckets hold filtered results.
    /// </summary>
    public void ReloadPalette()
    {
        if (_loadedBuckets != null)
        {
            foreach (var bucket in _loadedBuckets)
            {
                bucket.OnDestroy();
            }
        }

        _favoriteBucketList_bl = null;
        m_favoriteBucketList_color = null;
        _favoriteBucketList_xp = null;
        indexToSubCategoryDicForBLMode.Clear();
        indexToSubCategoryDicForXPMode.Clear();
        colorCodeToCategoryDicForColorMode.Clear();
        CustomPartsBucket?.Clear(true);
        _loadedBuckets?.Clear();
        _loadedCategoriesForBLMode.Clear();
        _loadedCategoriesForXPMode.Clear();
        _loadedCategoriesForColorMode.Clear();
        InitPalette();
        updateCachedSearchResult(LastSearchKeyword, forceToResearch: true);
        NotifyCategoryChanged();
    }
    /// <summary>
    /// Builds BL and XP category buckets from the category definition file and registers them in
    /// the loaded lists and the index dictionaries. Missing file means no categories.
    /// </summary>
    private void LoadCategoryList()
    {
        string categoryPath = Path.Combine(_appFolderPath, "data", CategoryDefinitionFileName);
        if (_newPartsUpdatePathList.HasUpdatesDirectory)
        {
            var sortedNewParts = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();

            foreach (var newPart in sortedNewParts)
            {
                var categoryPathInUpdateDir = Path.Combine(newPart, CategoryDefinitionFileName);
                if (_fileSystemService.FileExists(categoryPathInUpdateDir))
                {
                    categoryPath = categoryPathInUpdateDir;
                }
            }
        }

        if (!_fileSystemService.FileExists(categoryPath))
        {
            return;
        }

        var allCategoryStrList = _fileSystemService.ReadAllLines(categoryPath);

        // Rows follow the same eleven-column layout as in ReloadCategoryForDefaultSortingIndex,
        // with row 0 skipped as a header.
        for (int j = 1; j < allCategoryStrList.Length; j++)
        {
            var columns = allCategoryStrList[j].Split('\t');
            var name_ = columns[0].Trim();
            var folder_ = columns[1].Trim();
            var xpCategoryName = columns[2].Trim();
            var xpSubCategoryName = columns[3].Trim();
            var blCategoryIndex = columns[4].Trim();
            var blCategorySubIndex = columns[5].Trim();
            var sortingIndex = columns[6].Trim();
            var xpCategoryIndex = columns[7].Trim();
            var xpCategorySubIndex = columns[8].Trim();
            var xpCategoryDefaultSortingIndex = columns[9].Trim();
            var blCategoryDefaultSortingIndex = columns[10].Trim();

            //BL Category
            if (!string.IsNullOrEmpty(blCategoryIndex))
            {
                var bucket_ = _bucketFactory.Create();
                bucket_.IsCategory = true;
                bucket_.BucketName = name_;
                bucket_.Index = int.Parse(blCategoryIndex);
                bucket_.SubIndex = int.Parse(blCategorySubIndex);
                if (!string.IsNullOrEmpty(blCategoryDefaultSortingIndex))
                {
                    bucket_.SortingIndex = int.Parse(blCategoryDefaultSortingIndex);
                }

                bucket_.loadFromCode();
                bucket_.IsCategory = true;
                bucket_.IsHavingColoredBricks = RootBucket.IsHavingColoredBricks;
                bucket_.IsUsingBrickCounting = this.IsUsingBrickCounting;
                // Only buckets that report IsLoaded after loadFromCode enter the palette lists.
                // The index dictionary below still receives them.
                if (bucket_.IsLoaded)
                {
                    _loadedBuckets.Add(bucket_);
                    _loadedCategoriesForBLMode.Add(bucket_);
                }

                // Sub index 0 marks a meta category. It stays in the BL list but not in the
                // sub-category dictionary.
                if (bucket_.SubIndex == 0)
                    bucket_.IsMetaCategory = true;

                if (bucket_.SubIndex != 0)
                {
                    Dictionary<int, Bucket> subCategoryDic = null;
                    if (!indexToSubCategoryDicForBLMode.TryGetValue(bucket_.Index, out subCategoryDic))
                    {
                        subCategoryDic = new Dictionary<int, Bucket>();
                        indexToSubCategoryDicForBLMode.Add(bucket_.Index, subCategoryDic);
                    }

                    // A repeated BL (index, sub index) pair makes Dictionary.Add throw, unlike the
                    // XP branch below, which skips duplicates.
                    subCategoryDic.Add(bucket_.SubIndex, bucket_);
                }
            }

            if (!string.IsNullOrEmpty(xpCategoryIndex))
            {
                var bucket_ = _bucketFactory.Create();
                bucket_.IsCategory = true;
                // The XP bucket takes the sub-category name when one is given and the category
                // name otherwise.
                if (string.IsNullOrEmpty(xpSubCategoryName))
                {
                    bucket_.BucketName = xpCategoryName;
                }
                else
                {
                    bucket_.BucketName = xpSubCategoryName;
                }

                bucket_.Index = int.Parse(xpCategoryIndex);
                // An empty XP sub index becomes -1. The bucket is then not a meta category and is
                // stored under key -1.
                if (string.IsNullOrEmpty(xpCategorySubIndex))
                    xpCategorySubIndex = "-1";
                bucket_.SubIndex = int.Parse(xpCategorySubIndex);
                if (!string.IsNullOrEmpty(xpCategoryDefaultSortingIndex))
                {
                    bucket_.SortingIndex = int.Parse(xpCategoryDefaultSortingIndex);
                }

                bucket_.loadFromCode();
                bucket_.IsCategory = true;
                bucket_.IsHavingColoredBricks = RootBucket.IsHavingColoredBricks;
                bucket_.IsUsingBrickCounting = this.IsUsingBrickCounting;

                if (bucket_.SubIndex == 0)
                    bucket_.IsMetaCategory = true;

                // A second XP row with the same (index, sub index) builds a bucket that is never
                // registered in the dictionary or the lists.
                var hasDuplicatedBucket = false;
                if (bucket_.SubIndex != 0)
                {
                    Dictionary<int, Bucket> subCategoryDic = null;
                    if (!indexToSubCategoryDicForXPMode.TryGetValue(bucket_.Index, out subCategoryDic))
                    {
                        subCategoryDic = new Dictionary<int, Bucket>();
                        indexToSubCategoryDicForXPMode.Add(bucket_.Index, subCategoryDic);
                    }

                    if (!subCategoryDic.ContainsKey(bucket_.SubIndex))
                    {
                        subCategoryDic.Add(bucket_.SubIndex, bucket_);
                    }
                    else
                    {
                        hasDuplicatedBucket = true;
                    }
                }

                if (bucket_.IsLoaded && !hasDuplicatedBucket)
                {
                    _loadedBuckets.Add(bucket_);
                    _loadedCategoriesForXPMode.Add(bucket_);
                    bucket_.IsUsingGroupedBrick = this.IsUsingGroupedBrick;
                }
            }
        }
    }

    /// <summary>
    /// Skips the work when the keyword is unchanged unless forced. Otherwise it has each category,
    /// the root and the custom parts bucket recompute their filtered list for the keyword, then
    /// raises onCachedSearchResultUpdated.
    /// </summary>
    public void updateCachedSearchResult(string text, bool forceToResearch = false)
    {
        if (!forceToResearch && LastSearchKeyword == text)
            return;

        LastSearchKeyword = text;
        foreach (var bucket in Buckets)
        {
            bucket.getBucketItemList(text);
        }

        RootBucket.getBucketItemList(text);
        CustomPartsBucket?.getBucketItemList(text);
        onCachedSearchResultUpdated?.Invoke();
    }

    /// <summary>
    /// Handler subscribed to the root bucket's onChange by the RootBucket setter.
    /// </summary>
    public void NotifyChanged()
    {
        onChanged?.Invoke();
    }

    /// <summary>
    /// Categories are updated before the root, so they hold the item when the root's own change
    /// handling runs.
    /// </summary>
    public void AddItem(BucketItem item, bool updateCached = true, bool updateParent = true)
    {
        AddItemToCategories(item, updateCached);
        RootBucket.AddItem(item, updateCached, updateParent);
    }

    /// <summary>
    /// Same routing as AddItem, but the root places the item at the front. Categories always get
    /// cache updates here.
    /// </summary>
    public void AddItemToFirst(BucketItem item)
    {
        AddItemToCategories(item);
        RootBucket.AddItemToFirst(item);
    }

    /// <summary>
    /// With brick counting on, an item whose qty is above 1 only loses one count and stays listed.
    /// Example: qty 3 becomes 2. The item is removed from the categories and the root when qty is
    /// 1, when counting is off, or when reduceCount is false.
    /// </summary>
    public void RemoveItem(BucketItem item, bool notifyEvent = true, bool reduceCount = true)
    {
        if (IsUsingBrickCounting && item.qty > 1 && reduceCount)
        {
            item.qty--;
            return;
        }

        RemoveItemFromCategories(item);
        RootBucket.RemoveItem(item, notifyEvent);
    }

    /// <summary>
    /// Favorite lists that were built are copied back into the root as index pairs or color codes
    /// before serializing. Lists never built leave the root's stored favorites as they were.
    /// </summary>
    public string WriteToString()
    {
        if (_favoriteBucketList_xp != null)
        {
            RootBucket.FavoriteCategoryList_XP.Clear();
            foreach (var item in _favoriteBucketList_xp)
            {
                RootBucket.FavoriteCategoryList_XP.Add(new KeyValuePair<int, int>(item.Index, item.SubIndex));
            }
        }

        if (_favoriteBucketList_bl != null)
        {
            RootBucket.FavoriteCategoryList_BL.Clear();
            foreach (var item in _favoriteBucketList_bl)
            {
                RootBucket.FavoriteCategoryList_BL.Add(new KeyValuePair<int, int>(item.Index, item.SubIndex));
            }
        }

        if (m_favoriteBucketList_color != null)
        {
            RootBucket.FavoriteCategoryList_Color.Clear();
            foreach (var item in m_favoriteBucketList_color)
            {
                RootBucket.FavoriteCategoryList_Color.Add(item.StudioColor.LDrawColorCode);
            }
        }

        return RootBucket.WriteToString();
    }

    /// <summary>
    /// Refreshes the root, every category and the custom parts bucket, then forces the last search
    /// again so filtered results match the new caches.
    /// </summary>
    public void UpdateCache()
    {
        RootBucket.UpdateCache();
        foreach (var bucket in Buckets)
        {
            bucket.UpdateCache();
        }
        CustomPartsBucket?.UpdateCache();
        updateCachedSearchResult(LastSearchKeyword, forceToResearch: true);
    }

    public void UpdatePinInfo(BucketItem item)
    {
        RootBucket.UpdatePinInfo(item);
    }

    public bool Contains(LDrawPart part)
    {
        return RootBucket.Contains(part);
    }

    /// <summary>
    /// Picks the BL dictionary in Brick mode and the XP dictionary in Shape mode. It returns null
    /// in any other mode or for an unknown index. The result is the dictionary's live Values view.
    /// </summary>
    public ICollection<Bucket> GetSubCategories(int index)
    {
        Dictionary<int, Bucket> dicToSubCategories = null;
        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Brick)
        {
            if (indexToSubCategoryDicForBLMode.TryGetValue(index, out dicToSubCategories))
            {
                return dicToSubCategories.Values;
            }
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
        {
            if (indexToSubCategoryDicForXPMode.TryGetValue(index, out dicToSubCategories))
            {
                return dicToSubCategories.Values;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the sub-category with the smallest SortingIndex, keeping the first seen on ties.
    /// Because the running minimum starts at int.MaxValue, a bucket whose SortingIndex is
    /// int.MaxValue is never picked. An index absent from the dictionary, or a mode other than
    /// Brick or Shape, gives null.
    /// </summary>
    public Bucket getFirstSubCategory(int index)
    {
        Dictionary<int, Bucket> dicToSubCategories = null;
        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Brick)
        {
            if (indexToSubCategoryDicForBLMode.TryGetValue(index, out dicToSubCategories))
            {
                int sortingIndex = int.MaxValue;
                Bucket bucketToReturn = null;
                foreach (var item in dicToSubCategories.Values)
                {
                    if (sortingIndex > item.SortingIndex)
                    {
                        sortingIndex = item.SortingIndex;
                        bucketToReturn = item;
                    }
                }

                return bucketToReturn;
            }
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
        {
            if (indexToSubCategoryDicForXPMode.TryGetValue(index, out dicToSubCategories))
            {
                int sortingIndex = int.MaxValue;
                Bucket bucketToReturn = null;
                foreach (var item in dicToSubCategories.Values)
                {
                    if (sortingIndex > item.SortingIndex)
                    {
                        sortingIndex = item.SortingIndex;
                        bucketToReturn = item;
                    }
                }

                return bucketToReturn;
            }
        }

        return null;
    }

    /// <summary>
    /// Clears items from the root and the custom parts bucket with the given notify flag. Category
    /// buckets are always cleared with notification. The category sets, lookups and favorites are
    /// left in place.
    /// </summary>
    public void Clear(bool notify = true)
    {
        RootBucket.Clear(notify);
        CustomPartsBucket?.Clear(notify);
        foreach (var customBucket in _loadedBuckets)
        {
            customBucket.Clear(true);
        }
    }
}
