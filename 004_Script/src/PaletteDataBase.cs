/*
 * Keeps the loaded brick palettes in memory, each in a list and in a map keyed by its lower-cased
 * name, and saves the user-editable ones to disk. Zenject calls Init, which stores the services,
 * sets the static Instance and builds palettes in a fixed order: Main, Recent, contest palettes,
 * My Collection from its cached file, Custom Parts, user palettes from the Folders directory, New
 * Parts, the saved Recent list and Hidden Parts. Hiding and unhiding move items between Hidden
 * Parts and the master palette's categories while tracking their model file names in a set.
 * onPaletteDataBaseChanged tells listeners when palettes are added, removed, renamed or reloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Script;
using Script.PriviNex.Analytics;
using Script.Bucket;
using Script.Services;
using Script.Supports;
using UnityEngine;
using Zenject;

public class PaletteDataBase : IDisposable
{
    private const string k_MyCollectionPaletteName = "My Collection Parts";

    public const string NewPartsPaletteFileName = "newparts.txt";

    private const string k_MainPaletteName = "Main";

    private const string k_RecentPaletteName = "Recent";

    private const string k_EmptyPaletteName = "Empty";

    private const string k_HiddenPartsPaletteName = "Hidden Parts";

    private const string k_CustomPartsPaletteName = "Custom Parts";

    private const string k_NewPartsPaletteName = "New Parts";

    /// <summary>
    /// Model file names of hidden parts. It is filled from the Hidden Parts file, updated by the
    /// hide and unhide methods, and handed to MasterPalette at the end of InitializePalettes.
    /// </summary>
    private readonly HashSet<string> _hiddenPartFileNameSet = new HashSet<string>();

    private BrickPalette _activeBuildingPalette;

    private BrickPalette_Factory _brickPaletteFactory;

    private Bucket_Factory _bucketFactory;

    private string _contestPalettesDirectoryPath;

    private IFileSystemService _fileSystemService;

    private string _myCollectionPalettePath;

    private INewPartsUpdatePathList _newPartsUpdatePathList;

    private ISaveLoginInfoService _saveLoginInfoService;

    private IStudioAnalyticsService _studioAnalyticsService;

    private StudioPathInfoManager _studioPathInfoManager;

    /// <summary>
    /// Palettes keyed by lower-cased name, so lookups and name checks ignore case. The add, remove
    /// and rename methods keep it in step with m_loadedPalettes.
    /// </summary>
    private Dictionary<string, BrickPalette> loadedPaletteMap;

    /// <summary>
    /// Loaded palettes in insertion order. addPalette uses its count as a new palette's index.
    /// </summary>
    private List<BrickPalette> m_loadedPalettes;

    private PaletteDataBase(string contestPalettesDirectoryPath, string myCollectionPalettePath)
    {
        _contestPalettesDirectoryPath = contestPalettesDirectoryPath;
        _myCollectionPalettePath = myCollectionPalettePath;
    }

    public BrickPalette MasterPalette { get; private set; }

    public BrickPalette HiddenParts { get; private set; }

    public BrickPalette Recent { get; private set; }

    public BrickPalette CustomParts { get; private set; }

    public BrickPalette NewParts { get; private set; }

    public BrickPalette MyCollection { get; private set; }

    /// <summary>
    /// Exposes the live list itself. Recent is never added to it.
    /// </summary>
    public ICollection<BrickPalette> Palettes => m_loadedPalettes;

    public static PaletteDataBase Instance { get; private set; }

    public BrickPalette ActiveBuildingPalette
    {
        get
        {
            // Re-resolves when nothing is cached or when the preferred palette name has changed,
            // so a new preference takes effect on the next read.
            if (_activeBuildingPalette == null ||
                _activeBuildingPalette.Name != Preferences.Instance.BelleMexConfig.DefaultPalette)
            {
                var palette = GetPalette(Preferences.Instance.BelleMexConfig.DefaultPalette);
                // An unknown or empty preferred name falls back to the master palette and rewrites
                // the preference to that name.
                if (palette == null)
                {
                    palette = MasterPalette;
                    Preferences.Instance.BelleMexConfig.DefaultPalette = MasterPalette.Name;
                }

                // Palettes are initialized lazily, so the active one is made ready here.
                if (!palette.IsPaletteReady) palette.InitPalette();
                // Color mode is kept only for palettes that have colored bricks; otherwise the
                // preference is switched to Shape.
                if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color
                    && !palette.IsHavingColoredBricks)
                    Preferences.Instance.BelleMexConfig.BuildingPaletteMode = BuildingPaletteMode.Shape;
                _activeBuildingPalette = palette;
                // The analytics event is sent only when My Collection becomes the resolved
                // palette, once per re-resolve.
                if (_activeBuildingPalette.IsMyCollectionPalette)
                    _studioAnalyticsService.ReportAnalyticsEvent(
                        new ActiveBuildingPaletteAnalyticsEvent(_activeBuildingPalette.Name));
            }

            return _activeBuildingPalette;
        }
        set
        {
            _activeBuildingPalette = value;
            // A null preference makes the next read fall back to MasterPalette through the getter.
            if (value == null)
                Preferences.Instance.BelleMexConfig.DefaultPalette = null;
            else
                Preferences.Instance.BelleMexConfig.DefaultPalette = value.Name;
        }
    }

    public event VoidDelegate onPaletteDataBaseChanged;

    public bool IsNewPaletteName(string newName)
    {
        // The name check ignores case, while the comparison with "Delete" is exact.
        if (loadedPaletteMap.ContainsKey(newName.ToLower())) return false;
        if (newName.Equals("Delete")) return false;
        return true;
    }

    private void InitializePalettes()
    {
        loadedPaletteMap = new Dictionary<string, BrickPalette>();
        m_loadedPalettes = new List<BrickPalette>();
        MasterPalette = _brickPaletteFactory.Create(_bucketFactory.Create(),
            new BrickPaletteInitializationData
            {
                PaletteName = k_MainPaletteName,
                IsCategory = true,
                IsMetaCategory = true,
                IsTheMainPalette = true,
                ForceToSetLoaded = true
            });
        // Main is added without an index. Recent below is kept only in its property and never
        // enters the list or map, so writeFolderToLocal saves it separately.
        addPalette(MasterPalette, false);
        Recent = _brickPaletteFactory.Create(_bucketFactory.Create(), new BrickPaletteInitializationData
        {
            PaletteName = k_RecentPaletteName,
            Capacity = 200,
            IsCategory = true,
            IsMetaCategory = true,
            ForceToIgnoreSorting = true,
            ForceToSetLoaded = true
        });

        LoadPalettes();

        LoadHiddenPartsPalette();

        // Runs last, after LoadHiddenPartsPalette has filled the set.
        MasterPalette.HiddenPartFileNameSet = _hiddenPartFileNameSet;
    }

    private void sortLoadedPalettes()
    {
        // Orders by name with string.CompareTo, which is culture-sensitive.
        m_loadedPalettes.Sort(delegate(BrickPalette x, BrickPalette y) { return x.Name.CompareTo(y.Name); });
    }

    private void LoadPalettes()
    {
        // Contest palettes load first, so a user file of the same name in Folders/ is skipped
        // below.
        LoadContestPalette();

        LoadMyCollectionPaletteIfExist();

        var folder = _studioPathInfoManager.BucketFolderDirectory +
                     "Folders/";
        // A missing folder is created empty, so only Custom Parts loads. Either way, Custom Parts
        // takes its name before any user file is read.
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
            LoadCustomPartsPalette();
        }
        else
        {
            LoadCustomPartsPalette();
            var filePaths = Directory.GetFiles(folder);
            foreach (var filePath in filePaths)
            {
                // The folder path ends in "/", so the text after the last "/" is the file name,
                // which becomes the palette name.
                var bucketName = filePath.Substring(filePath.LastIndexOf("/") + 1).Trim();
                // Files whose names start with "My Favorites" are never loaded as palettes.
                if (bucketName.StartsWith("My Favorites")) continue;
                var bucket = _bucketFactory.Create();

                // Invalid files, and names already in the map compared case-insensitively, are
                // skipped instead of replacing a loaded palette.
                if (bucket.CheckFileIsValid(filePath) && !loadedPaletteMap.ContainsKey(bucketName.ToLower()))
                {
                    var brickPalette = _brickPaletteFactory.Create(bucket,
                        new BrickPaletteInitializationData
                        {
                            PaletteName = bucketName,
                            PaletteFilePath = filePath,
                            EnableBrickColors = bucket.IsHavingColoredBricks,
                            EnableGrouping = bucket.IsUsingGroupedBrick,
                            EnableBrickCounting = bucket.IsUsingBrickCounting,
                            IsCustomPalette = true
                        });
                    loadedPaletteMap.Add(bucket.BucketName.ToLower(), brickPalette);
                    m_loadedPalettes.Add(brickPalette);
                }
            }
        }

        LoadNewPartsPalette();

        // The saved Recent list sits directly in the bucket directory, not in Folders/, which is
        // where writeFolderToLocal writes it.
        if (_fileSystemService.FileExists(_studioPathInfoManager.BucketFolderDirectory +
                                          k_RecentPaletteName))
            Recent.RootBucket.loadFromLocal(_studioPathInfoManager.BucketFolderDirectory + k_RecentPaletteName,
                false);
    }

    private void LoadContestPalette()
    {
        var folder = _contestPalettesDirectoryPath;
        if (!Directory.Exists(folder)) return;
        var filePaths = Directory.GetFiles(folder);
        foreach (var filePath in filePaths)
        {
            // Takes the text after the platform path separator as the palette name.
            var bucketName = filePath.Substring(filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1).Trim();
            var bucket = _bucketFactory.Create();

            if (bucket.CheckFileIsValid(filePath) && !loadedPaletteMap.ContainsKey(bucketName.ToLower()))
            {
                // The contest flag keeps writeFolderToLocal from writing these palettes back.
                var brickPalette = _brickPaletteFactory.Create(bucket,
                    new BrickPaletteInitializationData
                    {
                        PaletteName = bucketName,
                        IsAContestPalette = true,
                        PaletteFilePath = filePath,
                        EnableBrickColors = bucket.IsHavingColoredBricks,
                        EnableGrouping = bucket.IsUsingGroupedBrick,
                        EnableBrickCounting = bucket.IsUsingBrickCounting
                    });
                loadedPaletteMap.Add(bucket.BucketName.ToLower(), brickPalette);
                m_loadedPalettes.Add(brickPalette);
            }
        }
    }

    public void RenamePalette(BrickPalette palette, string newName)
    {
        // The old key is removed first. If the file move throws, the error is logged and the
        // in-memory rename and new key still go ahead.
        loadedPaletteMap.Remove(palette.RootBucket.BucketName.ToLower());
        try
        {
            // The sanitized form of newName, returned in newPath, becomes the palette's new file
            // name under Folders/.
            FileSystemUtility.SanitizeFileName(newName, out var newPath, '&');
            palette.RootBucket.PalettePath = _studioPathInfoManager.BucketFolderDirectory +
                                             "Folders/" + newPath;
            // Moves the file stored under the current bucket name. PalettePath already holds the
            // destination at this point, and BucketName changes only after the move.
            File.Move(_studioPathInfoManager.BucketFolderDirectory + "Folders/" + palette.RootBucket.BucketName,
                palette.RootBucket.PalettePath);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        palette.RootBucket.BucketName = newName;
        loadedPaletteMap.Add(newName.ToLower(), palette);

        NotifyPaletteDataBaseChanged();
    }

    public void writeFolderToLocal()
    {
        var folder = _studioPathInfoManager.BucketFolderDirectory +
                     "Folders/";
        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
        foreach (var palette in Palettes)
        {
            // Only changed, non-category palettes are written here. Custom Parts is rebuilt from
            // CustomPartsManager, contest palettes come from their own directory, and My
            // Collection is saved separately below.
            if (palette.RootBucket.IsChanged && !palette.RootBucket.IsCategory
                                             && palette != CustomParts && !palette.RootBucket.IsAContestPalette
                                             && !palette.IsMyCollectionPalette)
            {
                FileSystemUtility.SanitizeFileName(palette.Name, out var newPath, '&');
                var path = folder + newPath;
                try
                {
                    // A failed write is logged and the loop moves on to the next palette.
                    _fileSystemService.WriteAllText(path, palette.WriteToString());
                }
                catch (Exception ex)
                {
                    Debug.LogError("Failed to write palette: " + palette.Name + " at path: " + path);
                    Debug.LogException(ex);
                }
            }
        }


        try
        {
            // Recent and Hidden Parts are written into the bucket directory itself, each in its
            // own try so that one failure does not stop the other.
            if (Recent != null)
            {
                FileSystemUtility.SanitizeFileName(Recent.RootBucket.BucketName, out var newPath, '&');
                _fileSystemService.WriteAllText(_studioPathInfoManager.BucketFolderDirectory + newPath,
                    Recent.WriteToString());
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }


        try
        {
            FileSystemUtility.SanitizeFileName(HiddenParts.RootBucket.BucketName, out var newPath,
                '&');
            _fileSystemService.WriteAllText(
                _studioPathInfoManager.BucketFolderDirectory + newPath, HiddenParts.WriteToString());
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        // Reading ActiveBuildingPalette goes through its getter, which may resolve and initialize
        // the preferred palette. My Collection is saved only when it is active and login info is
        // saved.
        if (MyCollection != null && ActiveBuildingPalette == MyCollection && _saveLoginInfoService.IsLoginInfoSaved)
            try
            {
                _fileSystemService.WriteAllText(MyCollection.RootBucket.PalettePath,
                    MyCollection.WriteToString());
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
    }

    public void RemoveCachedMyCollectionPaletteFile()
    {
        // File.Exists returns false for a null path, so nothing happens when there is no My
        // Collection.
        if (File.Exists(MyCollection?.RootBucket.PalettePath))
            File.Delete(MyCollection.RootBucket.PalettePath);
    }

    public void RemoveMyCollectionPalette()
    {
        // Creates the palette if needed, empties it and reloads it before it is detached.
        CreateOrUpdateMyCollectionPalette(new List<BucketItem>());
        MyCollection.ReloadPalette();
        // Through the setter, this also clears the preferred palette name.
        if (ActiveBuildingPalette == MyCollection) ActiveBuildingPalette = null;
        var palette = MyCollection;
        MyCollection = null;
        // removePalette drops it from the list and map and deletes only a file under Folders/
        // named after it. The cached file at its own path is removed by
        // RemoveCachedMyCollectionPaletteFile.
        removePalette(palette);
    }

    public void CreateOrUpdateMyCollectionPalette(List<BucketItem> myPartsList)
    {
        // An existing palette is cleared and refilled rather than replaced, so the MyCollection
        // instance stays the same.
        if (MyCollection == null)
            CreateMyCollectionPalette();
        else
            MyCollection.Clear(false);
        foreach (var bucketItem in myPartsList) MyCollection.AddItem(bucketItem, false, true);
        // The cache is rebuilt once, after all items are added.
        MyCollection.UpdateCache();
    }

    private void CreateMyCollectionPalette()
    {
        // A user palette already holding that name is dropped from memory (its file is kept), as on
        // startup where My Collection is loaded first and wins the name.
        var existing = GetPalette(k_MyCollectionPaletteName, false);
        if (existing != null)
        {
            m_loadedPalettes.Remove(existing);
            loadedPaletteMap.Remove(k_MyCollectionPaletteName.ToLower());
        }
        var bucket = _bucketFactory.Create();
        MyCollection = _brickPaletteFactory.Create(bucket,
            new BrickPaletteInitializationData
            {
                PaletteName = k_MyCollectionPaletteName,
                ForceToSetLoaded = true,
                EnableGrouping = true,
                EnableBrickColors = true,
                EnableBrickCounting = true,
                IsMyCollectionPalette = true,
                PaletteFilePath = _myCollectionPalettePath
            });
        addPalette(MyCollection, false);
    }

    public BrickPalette createNewPalette(string newName)
    {
        // Returns null for a taken or "Delete" name and leaves the loaded palettes unchanged.
        if (!IsNewPaletteName(newName)) return null;
        var bucket = _bucketFactory.Create();
        var brickPalette = _brickPaletteFactory.Create(bucket,
            new BrickPaletteInitializationData
            {
                PaletteName = newName,
                EnableBrickColors = true,
                ForceToSetLoaded = true,
                ForceToSetModified = true,
                IsCustomPalette = true
            });
        addPalette(brickPalette);
        NotifyPaletteDataBaseChanged();
        return brickPalette;
    }

    public void addPalette(BrickPalette newPalette, bool setIndex = true)
    {
        // Guards only against the same instance being added twice. A different palette whose
        // lower-cased name is already a key makes Dictionary.Add throw, so callers check names
        // first, as createNewPalette does.
        if (m_loadedPalettes.Contains(newPalette)) return;
        m_loadedPalettes.Add(newPalette);
        loadedPaletteMap.Add(newPalette.Name.ToLower(), newPalette);
        // The index becomes the 1-based position. With five palettes loaded, a sixth palette added
        // gets index 6.
        if (setIndex)
            newPalette.RootBucket.Index = m_loadedPalettes.Count;

        NotifyPaletteDataBaseChanged();
    }

    public void removePalette(BrickPalette palette)
    {
        if (m_loadedPalettes.Contains(palette)) m_loadedPalettes.Remove(palette);
        if (loadedPaletteMap.ContainsKey(palette.Name.ToLower())) loadedPaletteMap.Remove(palette.Name.ToLower());
        var folder = _studioPathInfoManager.BucketFolderDirectory +
                     "Folders/";
        // Only a file directly under Folders/ with the palette's exact name is deleted.
        if (Directory.Exists(folder) && _fileSystemService.FileExists(folder + palette.Name))
            File.Delete(folder + palette.Name);
        NotifyPaletteDataBaseChanged();
    }

    public BrickPalette GetPalette(string bucketName, bool makeToReady = true)
    {
        Debug.Log($"GetPalette: {bucketName}, {makeToReady}");
        if (string.IsNullOrEmpty(bucketName)) return null;
        // Lookup ignores case. With makeToReady the palette is initialized on first access;
        // passing false returns it as it is.
        if (loadedPaletteMap.TryGetValue(bucketName.ToLower(), out var bucket))
        {
            if (makeToReady && !bucket.IsPaletteReady) bucket.InitPalette();
            return bucket;
        }

        return null;
    }

    public void LoadNewPartsPalette()
    {
        // Built only once. Later calls return at once, even when the file did not load.
        if (NewParts == null)
        {
            var bucket = _bucketFactory.Create();
            bucket.BucketName = k_NewPartsPaletteName;
            bucket.IsCategory = true;
            bucket.IsMetaCategory = true;
            var masterNewPartsFilePath = Path.Combine(_studioPathInfoManager.NewPartsPaletteDirectory,
                NewPartsPaletteFileName);
            // With update folders present, the sorted list is walked from its last entry, and the
            // first folder holding the file replaces the default path. For sorted folders A, B, C
            // where only A and B have the file, B's copy is used.
            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                var sortedNewPartsSubFolders =
                    new List<string>(_newPartsUpdatePathList.GetSortedNewPartsSubFolders());
                sortedNewPartsSubFolders.Reverse();
                foreach (var dir in sortedNewPartsSubFolders)
                {
                    var path = Path.Combine(dir, NewPartsPaletteFileName);
                    if (_fileSystemService.FileExists(path))
                    {
                        masterNewPartsFilePath = path;
                        break;
                    }
                }
            }


            NewParts = _brickPaletteFactory.Create(bucket,
                new BrickPaletteInitializationData
                    { PaletteName = k_NewPartsPaletteName, IsCategory = true, IsMetaCategory = true });
            bucket.loadFromLocal(masterNewPartsFilePath, false);
            // The palette joins the list only when its file loaded. NewParts is set either way.
            if (bucket.IsLoaded)
            {
                addPalette(NewParts, false);
            }
        }
    }

    public void LoadHiddenPartsPalette()
    {
        if (HiddenParts == null)
        {
            var bucket = _bucketFactory.Create();
            HiddenParts = _brickPaletteFactory.Create(bucket,
                new BrickPaletteInitializationData
                {
                    PaletteName = k_HiddenPartsPaletteName,
                    IsCategory = true,
                    IsMetaCategory = true,
                    ForceToSetLoaded = true
                });
            // The hidden list is stored in the bucket directory under the bucket's name, with '/'
            // replaced by '&'.
            bucket.loadFromLocal(_studioPathInfoManager.BucketFolderDirectory +
                                 bucket.BucketName.Replace('/', '&'), true);
            // Every hidden item's model file name enters the set before MasterPalette receives it.
            foreach (var item in bucket.AllBucketItemList) _hiddenPartFileNameSet.Add(item.ModelFileName);

            addPalette(HiddenParts, false);
        }
    }

    public void LoadCustomPartsPalette()
    {
        if (CustomParts == null)
        {
            var bucket = _bucketFactory.Create();
            bucket.loadFromCode(true);
            var customParts = _brickPaletteFactory.Create(bucket,
                new BrickPaletteInitializationData
                {
                    PaletteName = k_CustomPartsPaletteName,
                    IsCategory = true,
                    IsMetaCategory = true,
                    IsForCustomBricks = true
                });
            addPalette(customParts, false);
            CustomParts = customParts;
        }

        // Each call clears and rebuilds the contents, so calling it again refreshes Custom Parts
        // from CustomPartsManager.
        CustomParts.Clear(false);

        if (CustomPartsManager.Instance.GetCustomPartsNameList().Count != 0)
        {
            var customRootBucket = CustomParts.RootBucket;
            LDrawModel ldm;
            foreach (var partsPath in CustomPartsManager.Instance.GetCustomPartsPathList())
            {
                ldm = new LDrawModel();
                // Only the file's header lines are parsed, giving the item its model name and
                // description. The file name becomes its model file name.
                ldm.initHeaderWithLines(_fileSystemService.ReadAllLines(partsPath));
                var item = new BucketItem();
                item.ModelName = ldm.ModelName;
                item.Description = ldm.Description;
                item.ModelFileName = Path.GetFileName(partsPath);
                customRootBucket.AddItem(item, false, true);
            }
        }

        CustomParts.ReloadPalette();
        NotifyPaletteDataBaseChanged();
    }

    private void LoadMyCollectionPaletteIfExist()
    {
        // Runs only when no My Collection exists yet and its cached file is on disk. The palette
        // is created empty and then filled from that file.
        if (MyCollection == null && _fileSystemService.FileExists(_myCollectionPalettePath))
        {
            CreateOrUpdateMyCollectionPalette(new List<BucketItem>());
            MyCollection?.RootBucket.loadFromLocal(_myCollectionPalettePath, true);
        }
    }

    public void HidePartFromMasterPalette(BucketItem item)
    {
        HiddenParts.AddItem(item, false, true);
        _hiddenPartFileNameSet.Add(item.ModelFileName);
        HiddenParts.UpdateCache();
        MasterPalette.RemoveItemFromCategories(item);
        MasterPalette.UpdateCache();
        MasterPalette.NotifyChanged();
        // The database event fires only when Hidden Parts holds exactly one item after the add, as
        // when the first part is hidden.
        if (HiddenParts.RootBucket.AllBucketItemList.Count == 1) NotifyPaletteDataBaseChanged();
    }

    public void NotifyPaletteDataBaseChanged()
    {
        onPaletteDataBaseChanged?.Invoke();
    }

    public void HidePartFromMasterPalette(BrickPalette palette, Bucket bucket)
    {
        // Captured before any item is added, so the events at the end fire only when Hidden Parts
        // goes from empty to non-empty.
        var zeroCount = HiddenParts.RootBucket.AllBucketItemList.Count == 0;
        var items = new List<BucketItem>();
        // SubIndex 0 takes the items of every subcategory under bucket.Index; any other value
        // takes only this bucket's items.
        if (bucket.SubIndex == 0)
            foreach (var subCategory in palette.GetSubCategories(bucket.Index))
                items.AddRange(subCategory.AllBucketItemList);
        else
            items.AddRange(bucket.AllBucketItemList);
        foreach (var item in items)
        {
            HiddenParts.AddItem(item, false, true);
            _hiddenPartFileNameSet.Add(item.ModelFileName);
            MasterPalette.RemoveItemFromCategories(item);
        }

        // Caches are rebuilt and listeners notified once, after all items have moved.
        HiddenParts.UpdateCache();
        MasterPalette.UpdateCache();
        bucket.NotifyOnChanged();
        HiddenParts.NotifyChanged();
        MasterPalette.NotifyChanged();
        if (HiddenParts.RootBucket.AllBucketItemList.Count > 0 & zeroCount)
        {
            palette.NotifyCategoryChanged();
            NotifyPaletteDataBaseChanged();
        }
    }

    public void RemovePartFromHiddenPalette(BucketItem item)
    {
        HiddenParts.RemoveItem(item, true, true);
        _hiddenPartFileNameSet.Remove(item.ModelFileName);
        HiddenParts.UpdateCache();
        HiddenParts.NotifyChanged();
        // The item goes back into the master palette's categories, and category listeners are
        // notified as well.
        MasterPalette.AddItemToCategories(item, true);
        MasterPalette?.UpdateCache();
        MasterPalette?.NotifyChanged();
        MasterPalette?.NotifyCategoryChanged();
    }

    public void RemovePartFromHiddenPalette(BrickPalette palette, Bucket bucket)
    {
        var items = new List<BucketItem>();
        // Items are gathered the same way as in the bucket overload of HidePartFromMasterPalette.
        if (bucket.SubIndex == 0)
            foreach (var subCategory in palette.GetSubCategories(bucket.Index))
                items.AddRange(subCategory.AllBucketItemList);
        else
            items.AddRange(bucket.AllBucketItemList);
        foreach (var item in items)
        {
            HiddenParts.RemoveItem(item, false, true);
            _hiddenPartFileNameSet.Remove(item.ModelFileName);
            MasterPalette.AddItemToCategories(item, false);
        }

        // After the loop, only HiddenParts' cache and listeners are refreshed.
        HiddenParts.UpdateCache();
        HiddenParts.NotifyChanged();
    }

    /// <summary>
    /// Zenject calls this after construction. Instance is set before InitializePalettes, so it is
    /// already in place while palettes load.
    /// </summary>
    [Inject]
    public void Init(Bucket_Factory bucketFactory, BrickPalette_Factory brickPaletteFactory,
        StudioPathInfoManager studioPathInfoManager, IFileSystemService fileSystemService,
        INewPartsUpdatePathList newPartsUpdatePathList, ISaveLoginInfoService saveLoginInfoService,
        IStudioAnalyticsService studioAnalyticsService)
    {
        _bucketFactory = bucketFactory;
        _brickPaletteFactory = brickPaletteFactory;
        _studioPathInfoManager = studioPathInfoManager;
        _fileSystemService = fileSystemService;
        _newPartsUpdatePathList = newPartsUpdatePathList;
        _saveLoginInfoService = saveLoginInfoService;
        _studioAnalyticsService = studioAnalyticsService;
        Instance = this;
        InitializePalettes();
    }

    public void Dispose()
    {
        // Only the static reference is cleared and nothing is saved here. Changes persist only if
        // writeFolderToLocal has been called beforehand.
        Instance = null;
    }
}
