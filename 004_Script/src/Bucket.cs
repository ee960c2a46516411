/*
 * Holds one building-palette category. It keeps the full list of BucketItem entries, filtered
 * views of that list that hide decorated parts or parts unavailable in the current palette color,
 * and the list currently shown after a keyword search. Changes go through AddItem, AddItemToFirst,
 * RemoveItem or Clear, which reset the derived views and raise onChange. OnChanged is subscribed
 * first, so it clears the search cache and reruns the last keyword before later subscribers see
 * the change. loadFromLocal parses a palette text file, and WriteToString produces the same line
 * format. Derived lists are built lazily and stay cached until one of these paths sets them back
 * to null.
 */
using Script.BLObjects;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using Script;
using Script.Supports;
using Script.Services;
using Zenject;

/**
	category class
*/
public class Bucket : IDisposable
{
    // Colored Bricks
	public const string PALETTE_FLAG_FINISHED_CONTEST = "#";
	/// <summary>
	/// Palette file header: the first character is a FLAG0 value and the second is a FLAG1 value or
	/// a space. FLAG0_NON_COLORED and FLAG1_SUBMODEL share a character, so a header starting with
	/// two of it marks a non-colored submodel palette, while that character followed by a space
	/// marks only non-colored.
	/// </summary>
	public const string PALETTE_FLAG0_NON_COLORED = "-";
	public const string PALETTE_FLAG0_COLORED = "~";
	public const string PALETTE_FLAG1_GROUPED = "+";
	public const string PALETTE_FLAG1_SUBMODEL = "-";
	public const string PALETTE_FLAG1_COUNTING = "*";

	public delegate void VoidDelegate();
	/// <summary>
	/// Raised after any content or filter change. The constructor subscribes OnChanged first, so
	/// the shown list is refreshed before other handlers read it.
	/// </summary>
	public VoidDelegate onChange;
	
	#region Internal
	/// <summary>
	/// List exposed through CachedBucketItemList: either the default list itself, the shared
	/// compatibility list, or a list stored in cachedSearchResultMap.
	/// </summary>
	List<BucketItem> cachedBucketItemList = new List<BucketItem>();
	/// <summary>
	/// Search results keyed by the normalized keyword. Multi-word searches also use the single-word
	/// entries as smaller starting sets. Cleared whenever the default list may have changed.
	/// </summary>
	Dictionary<string, List<BucketItem>> cachedSearchResultMap = new Dictionary<string, List<BucketItem>>();
	/// <summary>
	/// Keys from GenerateBucketItemKey for every item; Contains rebuilds it when null or when
	/// isDirtyBucketItemSet is set.
	/// </summary>
	HashSet<string> bucketItemSet;
	private string bucketName;
	bool isCoupledBrickBucket = false;
	/// <summary>
	/// Set by every change to the item list, so the next Contains call rebuilds bucketItemSet.
	/// </summary>
	bool isDirtyBucketItemSet = false;
	/// <summary>
	/// Last keyword passed to getBucketItemList; OnChanged and the coupled-brick handler replay it.
	/// </summary>
	private string lastKeyword = null;
	List<BucketItem> m_allBucketItemList = new List<BucketItem>();
	List<BucketItem> m_allBucketItemListWODecorated;   // for create brick palette
    /// <summary>
    /// Each derived list is null until first read and is reset to null when the item list or the
    /// palette color changes.
    /// </summary>
    List<BucketItem> m_allBucketItemListWODecoratedNUnAvailable;
    List<BucketItem> m_allBucketItemListWOUnAvailable;
	Dictionary<string, HashSet<int>> m_AvailableColorDic;
	/// <summary>
	/// Reused for both =compatible(...) and =id(...) searches, so running one empties the other's
	/// result.
	/// </summary>
	List<BucketItem> m_compatibleItemList;
	List<BucketItem> m_defaultItemList;
	List<KeyValuePair<int, int>> m_favoriteCategoryList_BL;
	List<int> m_favoriteCategoryList_Color;  // just save LDrawCode
	List<int> m_favoriteCategoryList_Shape; // just save LDrawCode
	List<KeyValuePair<int, int>> m_favoriteCategoryList_XP;
	Dictionary<BucketItem, List<BucketItem>> m_GroupedBucketItemList;
	bool m_IsFavoriteBucket;
	/// <summary>
	/// Index of the first non-pinned item; -1 means UpdatePinIndex must recompute it.
	/// </summary>
	int m_nonPinStartIndex = -1;
	/// <summary>
	/// Static, so one lock is shared by every Bucket instance.
	/// </summary>
	private readonly static object syncRoot = new object();
	/// <summary>
	/// Zero or below disables the limit. Above zero, AddItem and AddItemToFirst drop the last
	/// element once the list exceeds it.
	/// </summary>
	public int Capacity = -1; // For Undo/Redo

	// dependencies
	BelleMex _belleMex;
	private readonly Preferences _preferences;
	private StudioPathInfoManager _studioPathInfoManager;
	private IColorLibrary _colorLibrary;
	private IFileSystemService _fileSystemService;
	private IBrickMetaInfoManager _brickMetaInfoManager;
	private ILoadedFileService _loadedFileService;
	private LoadedModelPartManager _loadedModelPartManager;

	/// <summary>
	/// Wires singleton instances so the bucket works before injection; Init later replaces the
	/// color library and BelleMex references. The event subscriptions made here are the ones
	/// Dispose and OnDestroy remove.
	/// </summary>
	public Bucket()
	{
		onChange += OnChanged;
		_preferences = Preferences.Instance;
		_colorLibrary = ColorLibrary.Instance;
		if (_preferences != null)
		{
			_preferences.BelleMexConfig.onChangedBuildingPaletteFilterOption += OnChanged;
		}
		_belleMex = BelleMex.Instance;
		if (_belleMex != null)
		{
			_belleMex.onChangedBuildingPaletteColor += OnHandleCurrentColorChaged;
		}
	}

	/// <summary>
	/// Must run before CachedBucketItemList, loadFromLocal, CheckFileIsValid or the
	/// unavailable-color views are used, since the services they call are assigned only here.
	/// </summary>
	[Inject]
	public void Init(BelleMex belleMex, StudioPathInfoManager studioPathInfoManager, IColorLibrary colorLibrary,
		IFileSystemService fileSystemService, IBrickMetaInfoManager brickMetaInfoManager,
		ILoadedFileService loadedFileService, LoadedModelPartManager loadedModelPartManager)
	{
		_belleMex = belleMex;
		_studioPathInfoManager = studioPathInfoManager;
		_colorLibrary = colorLibrary;
		_fileSystemService = fileSystemService;
		_brickMetaInfoManager = brickMetaInfoManager;
		_loadedFileService = loadedFileService;
		_loadedModelPartManager = loadedModelPartManager;
	}

	/// <summary>
	/// Unlike OnDestroy, this also detaches OnChanged from onChange and drops the BelleMex
	/// reference.
	/// </summary>
	public void Dispose()
	{
		onChange -= OnChanged;
		if (_preferences != null)
		{
			_preferences.BelleMexConfig.onChangedBuildingPaletteFilterOption -= OnChanged;
		}
		if (_belleMex != null)
		{
			_belleMex.onChangedBuildingPaletteColor -= OnHandleCurrentColorChaged;
		}
		_belleMex = null;
	}

	/// <summary>
	/// The favorite lists are created empty on first read, so loadFromLocal and WriteToString never
	/// see null.
	/// </summary>
	public List<int> FavoriteCategoryList_Shape
	{
		get
		{
			if (m_favoriteCategoryList_Shape == null)
			{
				m_favoriteCategoryList_Shape = new List<int>();
			}
			return m_favoriteCategoryList_Shape;
		}
		set
		{
			m_favoriteCategoryList_Shape = value;
		}
	}
	public List<KeyValuePair<int, int>> FavoriteCategoryList_BL
	{
		get
		{
			if (m_favoriteCategoryList_BL == null)
			{
				m_favoriteCategoryList_BL = new List<KeyValuePair<int, int>>();
			}
			return m_favoriteCategoryList_BL;
		}
		set
		{
			m_favoriteCategoryList_BL = value;
		}
	}

	public List<KeyValuePair<int, int>> FavoriteCategoryList_XP
	{
		get
		{
			if (m_favoriteCategoryList_XP == null)
			{
				m_favoriteCategoryList_XP = new List<KeyValuePair<int, int>>();
			}
			return m_favoriteCategoryList_XP;
		}
		set
		{
			m_favoriteCategoryList_XP = value;
		}
	}
	public List<int> FavoriteCategoryList_Color
	{
		get
		{
			if (m_favoriteCategoryList_Color == null)
			{
				m_favoriteCategoryList_Color = new List<int>();
			}
			return m_favoriteCategoryList_Color;
		}
		set
		{
			m_favoriteCategoryList_Color = value;
		}
	}
	/// <summary>
	/// Maps each ModelFileName in the full list to the set of color codes it appears with. For
	/// example, entries (a.dat, 4) and (a.dat, 1) give a.dat → {4, 1}. Built on first read and
	/// reset by UpdateCache.
	/// </summary>
	public Dictionary<string, HashSet<int>> AvailableColorDic
	{
		get
		{
			if (m_AvailableColorDic == null)
			{
				buildAvailableColorDic();
			}
			return m_AvailableColorDic;
		}
	}

    public bool IsIgnoreDecorationFilter { get; set; }
	public bool IgnoreSorting { get; set; }
	/// <summary>
	/// Picks the base list for searches by testing the branches in order. Ignoring the decoration
	/// filter, or a submodel palette, shows everything. Otherwise, both hide preferences on a
	/// palette without colored bricks and not for custom bricks use the combined view. Hiding
	/// decorated alone uses the decorated-free view. Hiding unavailable colors alone, under the
	/// same palette conditions, uses the color view. The choice is cached until m_defaultItemList
	/// is reset, and it is always one of the four item lists, never a copy.
	/// </summary>
	public List<BucketItem> DefaultBucketItemList
	{
		get
		{
			if (m_defaultItemList == null)
			{
                if (IsIgnoreDecorationFilter)
                {
                    m_defaultItemList = m_allBucketItemList;
                }
                else if (IsASubmodelPalette)
                {
                    m_defaultItemList = m_allBucketItemList;
                }
                else if (Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette
                    && Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette
                    && !IsForCustomBricks
                    && !IsHavingColoredBricks)
                {
                    m_defaultItemList = AllBucketItemListWODecoratedNUnAvailable;
                }
                else if (Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette)
                {
                    m_defaultItemList = AllBucketItemListWODecorated;
                }
                else if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette
				 && !IsHavingColoredBricks && !IsForCustomBricks)
				{
					m_defaultItemList = AllBucketItemListWOUnAvailable;
				}
				else
				{
					m_defaultItemList = m_allBucketItemList;
				}
			}
			return m_defaultItemList;
		}
	}
	public List<BucketItem> AllBucketItemList
	{
		get
		{
			return m_allBucketItemList;
		}
	}
	/// <summary>
	/// Keeps items whose part has no mapping or whose mapping is not marked decorated.
	/// </summary>
	List<BucketItem> AllBucketItemListWODecorated
	{
		get
		{
			if (m_allBucketItemListWODecorated == null)
			{
				m_allBucketItemListWODecorated = new List<BucketItem>();
				foreach (BucketItem cBucketItem in m_allBucketItemList)
				{
					PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(cBucketItem.ModelFileName);
					if (partInfo == null || partInfo.isDecorated == false)
					{
						m_allBucketItemListWODecorated.Add(cBucketItem);
					}
				}
			}
			return m_allBucketItemListWODecorated;
		}
	}

    /// <summary>
    /// Depends on the current palette color. Items with color code 16 stay when the brick's
    /// available colors include the palette color's BL id; any other item stays only when its color
    /// code equals the palette's LDraw code. Reset by OnHandleCurrentColorChaged.
    /// </summary>
    List<BucketItem> AllBucketItemListWOUnAvailable
    {
        get
        {
            if (m_allBucketItemListWOUnAvailable == null)
            {
                m_allBucketItemListWOUnAvailable = new List<BucketItem>();
                foreach (BucketItem cBucketItem in m_allBucketItemList)
                {
                    if (cBucketItem.ColorCode == 16)
                    {
						if (_brickMetaInfoManager.GetMetaInfo(cBucketItem.ModelName) != null &&
						   _brickMetaInfoManager.GetMetaInfo(cBucketItem.ModelName).AvailableColors != null)
                        {
                            foreach (BLBrickColorInfo cBLBrickColorInfo in _brickMetaInfoManager.GetMetaInfo(cBucketItem.ModelName)
                                .AvailableColors)
                            {
                                if (cBLBrickColorInfo.ColorId ==
                                    _belleMex.BuildingPaletteColor.BLColorID)
                                {
                                    m_allBucketItemListWOUnAvailable.Add(cBucketItem);
                                    break;
                                }
                            }
                        }

                    }
                    else if (cBucketItem.ColorCode ==
                        _belleMex.BuildingPaletteColor.LDrawColorCode)
                    {
                        m_allBucketItemListWOUnAvailable.Add(cBucketItem);
                    }
                }
            }
            return m_allBucketItemListWOUnAvailable;
        }
    }

    /// <summary>
    /// Same color rule as AllBucketItemListWOUnAvailable, but it also requires a part mapping that
    /// is not decorated. Unmapped parts are therefore left out here, though
    /// AllBucketItemListWODecorated keeps them.
    /// </summary>
    List<BucketItem> AllBucketItemListWODecoratedNUnAvailable
    {
        get
        {
            if (m_allBucketItemListWODecoratedNUnAvailable == null)
            {
                m_allBucketItemListWODecoratedNUnAvailable = new List<BucketItem>();
                foreach (BucketItem cBucketItem in m_allBucketItemList)
                {
                    PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(cBucketItem.ModelFileName);
                    if (partInfo != null && partInfo.isDecorated == false)
                    {
                        if (cBucketItem.ColorCode == 16)
                        {
							if (_brickMetaInfoManager.GetMetaInfo(cBucketItem.ModelName) != null &&
							   _brickMetaInfoManager.GetMetaInfo(cBucketItem.ModelName).AvailableColors != null)
                            {
                                foreach (BLBrickColorInfo cBLBrickColorInfo in _brickMetaInfoManager.GetMetaInfo(cBucketItem.ModelName)
                                    .AvailableColors)
                                {
                                    if (cBLBrickColorInfo.ColorId ==
                                        _belleMex.BuildingPaletteColor.BLColorID)
                                    {
                                        m_allBucketItemListWODecoratedNUnAvailable.Add(cBucketItem);
                                        break;
                                    }
                                }
                            }

                        }
                        else if (cBucketItem.ColorCode ==
                            _belleMex.BuildingPaletteColor.LDrawColorCode)
                        {
                            m_allBucketItemListWODecoratedNUnAvailable.Add(cBucketItem);
                        }
                    }
                }
            }
            return m_allBucketItemListWODecoratedNUnAvailable;
        }
    }

    /// <summary>
    /// Groups the currently shown items by their mapping's baseStudioItemNo, dropping items without
    /// a mapping, and keys each group by a new representative item. Cached until a search or list
    /// reset sets the field to null.
    /// </summary>
    public Dictionary<BucketItem, List<BucketItem>> GroupedBucketItemList
	{
		get
		{
			if (m_GroupedBucketItemList == null)
			{
				Dictionary<BucketItem, List<BucketItem>> newList =
					new Dictionary<BucketItem, List<BucketItem>>();
				Dictionary<string, List<BucketItem>> tempMapping =
					new Dictionary<string, List<BucketItem>>();
				List<BucketItem> groupedList = null;
				// Calc for each BLItemNo
				int s = 0;
				foreach (BucketItem iBucket in CachedBucketItemList)
				{
					PartInfo mappingInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(iBucket.ModelFileName);
					if (mappingInfo != null)
					{
						if (!tempMapping.TryGetValue(mappingInfo.baseStudioItemNo, out groupedList))
						{
							groupedList = new List<BucketItem>();
							tempMapping.Add(mappingInfo.baseStudioItemNo, groupedList);
						}
						groupedList.Add(iBucket);
						s++;
					}
				}
				foreach (KeyValuePair<string, List<BucketItem>> iKeyValue in tempMapping)
				{
					BucketItem newBucketItem = new BucketItem();
					// Stays true only when no member's color has alpha exactly 1. One opaque
					// member gives the representative color 15; otherwise it gets color 47.
					bool transparentIncluded = true;
					for (int i = 0; i < iKeyValue.Value.Count; i++)
					{
						if (_colorLibrary.GetColorForLDrawCode(iKeyValue.Value[i].ColorCode).a == 1f)
						{
							transparentIncluded = false;
							break;
						}
					}
                    if (transparentIncluded == false)
					{ /*even if transparent colors mixed, showing as normal color base*/
						newBucketItem.ColorCode = 15; // If all are not transparent, show as NORMAL
					}
					else
					{
						newBucketItem.ColorCode = 47;
					}
					newBucketItem.IsGroupRepresentative = true;
					PartInfo mappingInfo =
						PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(iKeyValue.Key);
					// Without an LDraw number for the base item, the representative reuses the
					// first member's file name and gets no description.
					if (mappingInfo == null || string.IsNullOrEmpty(mappingInfo.ldrawItemNo))
					{
						newBucketItem.ModelFileName =
							iKeyValue.Value[0].ModelFileName;
					}
					else
					{
						newBucketItem.ModelFileName = mappingInfo.ldrawItemNo;
						newBucketItem.Description = mappingInfo.description;
					}
					// A failing Add is logged with the bucket name and file name, and that group
					// is left out of the result.
					try
					{
						newList.Add(newBucketItem, iKeyValue.Value);
					}
					catch (Exception e)
					{
						UnityEngine.Debug.LogException(e);
						UnityEngine.Debug.Log(bucketName + ": " + newBucketItem.ModelFileName);
					}
				}
				m_GroupedBucketItemList = newList;
			}
			return m_GroupedBucketItemList;
		}
	}
	public int Index { get; set; }
	public int SubIndex { get; set; } = -1;
	public int SortingIndex { get; set; } = -1;
	public StudioColor StudioColor { get; set; }
	public bool IsChanged { get; set; } = true;
	public bool IsCategory { get; set; }
	/// <summary>
	/// Setting true registers a selection handler. With exactly one selected part, the default list
	/// is refilled with the parts coupled to it and the last search is rerun. With any other
	/// selection count, a non-empty default list is emptied and shown directly.
	/// </summary>
	public bool IsCoupledBrickBucket
	{
		get
		{
			return isCoupledBrickBucket;
		}
		set
		{
			isCoupledBrickBucket = value;
			if (isCoupledBrickBucket)
			{
				EventDelegate.Add(SelectionManager.Instance.onChanged, delegate ()
				{
					if (SelectionManager.Instance.SelectingCount == 1)
					{
						// Clear and Add act on whatever list DefaultBucketItemList returns, which
						// can be m_allBucketItemList itself, so the bucket's contents are replaced
						// and not just the view.
						DefaultBucketItemList.Clear();
						ICollection<string> list = CoupledBrickManager.Instacne.getCoupledItems(SelectionManager.Instance.SelectingList[0].PartName);
						if (list != null)
						{
							foreach (string iPartID in list)
							{
								BucketItem newBucketItem = new BucketItem();
								newBucketItem.ModelFileName = iPartID;
								PartInfo mappedInfo =
									PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(iPartID);
								newBucketItem.ModelName = mappedInfo.blItemNo;
								newBucketItem.Description = mappedInfo.description;
								DefaultBucketItemList.Add(newBucketItem);
							}
						}
						getBucketItemList(lastKeyword);
						if (onChange != null)
						{
							onChange();
						}
					}
					else
					{
						// This reads the backing field directly; a default list that was never
						// built or was reset has nothing to clear.
						if (m_defaultItemList != null && m_defaultItemList.Count > 0)
						{
							DefaultBucketItemList.Clear();
							// The search cache is dropped too, so a later keyword search runs
							// against the emptied list.
							cachedBucketItemList = DefaultBucketItemList;
							m_GroupedBucketItemList = null;
							cachedSearchResultMap.Clear();

							if(onChange != null)
							{
								onChange();
							}
							// this will clear item panel
						}
					}
				});
			}
		}
	}

	public bool IsFavoriteBucket
	{
		get
		{
			return m_IsFavoriteBucket;
		}
		set
		{
			if (m_IsFavoriteBucket != value)
				m_IsFavoriteBucket = value;
		}
	}
	public bool IsExpanding { get; set; } = false;

	public string PalettePath { get; set; } // for cached.

	public bool IsLoaded { get; set; } = false;
	public bool IsMetaCategory { get; set; } = false;
	public bool IsHavingColoredBricks { get; set; } = false;
    public bool IsForCustomBricks { get; set; } = false;
    public bool IsUsingBrickCounting { get; set; } = false;
	public bool IsUsingGroupedBrick { get; set; } = false;
	public bool IsAContestPalette { get; set; } = false;
	public bool IsCustomPalette { get; set; }
	public bool IsASubmodelPalette { get; set; }
	/// <summary>
	/// Renaming marks the bucket changed. loadFromLocal writes the backing field directly, so a
	/// name read from a file does not.
	/// </summary>
	public string BucketName
	{
		get
		{
			return bucketName;
		}

		set
		{
			bucketName = value;
			IsChanged = true;
		}
	}

	/// <summary>
	/// With a loaded file and brick counting on, returns a new list of only the items whose qty is
	/// above the quantity already used in the model, writing usedQty into each item on the way. For
	/// example, qty 5 with 5 used is hidden, and qty 5 with 3 used is kept. Otherwise returns the
	/// cached list itself.
	/// </summary>
	public List<BucketItem> CachedBucketItemList
	{
		get
		{
			lock (syncRoot)
			{
				if (_loadedFileService.LoadedFile is not null && IsUsingBrickCounting)
				{
					List<BucketItem> result = new List<BucketItem>();
					for (int i = 0; i < cachedBucketItemList.Count; ++i)
					{
						int usedQty = _loadedModelPartManager.GetPartQuantity(cachedBucketItemList[i].ModelFileName,
							cachedBucketItemList[i].ColorCode);
						cachedBucketItemList[i].usedQty = usedQty;
						if (cachedBucketItemList[i].qty > usedQty)
						{
							result.Add(cachedBucketItemList[i]);
						}
					}

					return result;
				}
				
				return cachedBucketItemList;
			}
		}
	}

	/// <summary>
	/// Recomputed lazily after any step sets the field back to -1.
	/// </summary>
	int NonPinStartIndex
	{
		get
		{
			if (m_nonPinStartIndex< 0)
			{
				UpdatePinIndex();
			}
			return m_nonPinStartIndex;
		}
	}
	#endregion

	void buildAvailableColorDic()
	{
		m_AvailableColorDic = new Dictionary<string, HashSet<int>>();
		HashSet<int> colorSet;
		foreach (BucketItem iBucket in AllBucketItemList)
		{
			if (m_AvailableColorDic.TryGetValue(iBucket.ModelFileName, out colorSet) == false)
			{
				colorSet = new HashSet<int>();
				m_AvailableColorDic.Add(iBucket.ModelFileName, colorSet);
			}
			colorSet.Add(iBucket.ColorCode);
		}
	}

	#region Method
	/// <summary>
	/// Subscribed to onChange and to the filter-option event. Drops cached search results and the
	/// chosen default list, then reruns the last keyword so the shown list reflects the new
	/// contents or filters.
	/// </summary>
	private void OnChanged()
	{
		cachedSearchResultMap.Clear();
		m_defaultItemList = null;
		getBucketItemList(lastKeyword);
	}

	/// <summary>
	/// Items of different files sort by lower parent category Index, then descriptions without
	/// 'pattern' first, then NumberList, then descriptions not starting with '~' first, then the
	/// lowercase description. Items of the same file, or still tied, order by color category, color
	/// group, brightness sign and finally color code. If either item has no StudioColor, they
	/// compare equal.
	/// </summary>
	public static int BucketCompare(BucketItem x, BucketItem y)
	{
		int tmpResult = 0;
		if (x.ModelFileName.Equals(y.ModelFileName) == false)
		{
			if (x.ParentCategory != null && y.ParentCategory != null)
			{
				tmpResult = x.ParentCategory.Index - y.ParentCategory.Index;
				if (tmpResult != 0)
				{
					return tmpResult;
				}
			}

			bool patternContainedByAny1 = x.DescriptionLowerCase.Contains("pattern");
			bool patternContainedByAny2 = y.DescriptionLowerCase.Contains("pattern");
			if (patternContainedByAny1 == false && patternContainedByAny2 == true)
			{ // Makes no-pattern comes first
				return -1;
			}
			if (patternContainedByAny1 == true && patternContainedByAny2 == false)
			{
				return 1;
			}
			
			// NumberList is compared element by element up to the shorter length. Example: [1, 2]
			// against [1, 4] returns 2 - 4 = -2, while [1] against [1, 2] ties here and falls
			// through to the description checks.
			int min = Mathf.Min(x.NumberList.Count, y.NumberList.Count);
			for (int i = 0; i < min; ++i)
			{
				tmpResult = x.NumberList[i] - y.NumberList[i];

				if (tmpResult != 0)
				{
					return tmpResult;
				}
			}
			// Put '~' at last for the general practice
			bool containedByAny1 = x.DescriptionLowerCase.StartsWith("~");
			bool containedByAny2 = y.DescriptionLowerCase.StartsWith("~");
			if (containedByAny1 == false && containedByAny2 == true)
			{
				return -1;
			}
			if (containedByAny1 == true && containedByAny2 == false)
			{
				return 1;
			}
			tmpResult = x.DescriptionLowerCase.CompareTo(y.DescriptionLowerCase);
			if (tmpResult != 0)
			{
				return tmpResult;
			}
		}
		if (x.StudioColor == null || y.StudioColor == null)
		{
			return 0;
		}
		tmpResult = x.StudioColor.CategoryIndex - y.StudioColor.CategoryIndex;
		if (tmpResult != 0)
		{
			return tmpResult;
		}
		tmpResult = x.StudioColor.ColorGroupIndex - y.StudioColor.ColorGroupIndex;
		if (tmpResult != 0)
		{
			return tmpResult;
		}

		// The brightness difference is reduced to -1, 0 or 1 before being returned.
		tmpResult = x.StudioColor.Brightness - y.StudioColor.Brightness > 0 ? 1 :
		(x.StudioColor.Brightness - y.StudioColor.Brightness < 0 ? -1 : 0);
		if (tmpResult != 0)
		{
			return tmpResult;
		}
		tmpResult = x.ColorCode - y.ColorCode;
		if (tmpResult != 0)
		{
			return tmpResult;
		}
		return 0;
	}

	/// <summary>
	/// Like BucketCompare without the category and number steps. When descriptions tie and both
	/// items have a StudioColor, the file name decides.
	/// </summary>
	public static int BucketCompareForByColor(BucketItem x, BucketItem y)
	{
		int tmpResult = 0;
		if (x.ModelFileName.Equals(y.ModelFileName) == false)
		{
			bool patternContainedByAny1 = x.DescriptionLowerCase.Contains("pattern");
			bool patternContainedByAny2 = y.DescriptionLowerCase.Contains("pattern");
			if (patternContainedByAny1 == false && patternContainedByAny2 == true)
			{ // Makes no-pattern comes first
				return -1;
			}
			if (patternContainedByAny1 == true && patternContainedByAny2 == false)
			{
				return 1;
			}
			// Put '~' at last for the general practice
			bool containedByAny1 = x.DescriptionLowerCase.StartsWith("~");
			bool containedByAny2 = y.DescriptionLowerCase.StartsWith("~");
			if (containedByAny1 == false && containedByAny2 == true)
			{
				return -1;
			}
			if (containedByAny1 == true && containedByAny2 == false)
			{
				return 1;
			}
			tmpResult = x.DescriptionLowerCase.CompareTo(y.DescriptionLowerCase);
			if (tmpResult != 0)
			{
				return tmpResult;
			}
		}
		if (x.StudioColor == null || y.StudioColor == null)
		{
			return 0;
		}

		return x.ModelFileName.CompareTo(y.ModelFileName);
	}

	/// <summary>
	/// Drops both color-dependent views. If the default list was one of them, the default choice is
	/// reset and onChange fires so the list is rebuilt with the new color; otherwise no
	/// notification is sent.
	/// </summary>
	private void OnHandleCurrentColorChaged(int colorCode)
	{
		bool isChanged = false;

		// Clear cache for available colors
		if (DefaultBucketItemList == m_allBucketItemListWOUnAvailable ||
            DefaultBucketItemList == m_allBucketItemListWODecoratedNUnAvailable)
		{
			m_defaultItemList = null;
			isChanged = true;
		}
		m_allBucketItemListWOUnAvailable = null;
        m_allBucketItemListWODecoratedNUnAvailable = null;

		if (isChanged == true && onChange != null)
		{
			onChange();
		}
	}

	/// <summary>
	/// Removes only the two external event subscriptions; onChange handlers and _belleMex are left
	/// in place.
	/// </summary>
	public void OnDestroy()
	{
		if (_belleMex != null)
		{
			_belleMex.onChangedBuildingPaletteColor -= OnHandleCurrentColorChaged;
		}
		if (_preferences != null)
		{
			_preferences.BelleMexConfig.onChangedBuildingPaletteFilterOption -= OnChanged;
		}
	}
	// called from BucketItem
	public void AddItem(BucketItem item, bool updateCached = true, bool updateParent = true)
	{
		// An item already present, compared with Equals, is not added again. In counting mode its
		// stored entry gains the incoming qty, or 1 when the incoming qty is zero or below, and
		// the views are reset; otherwise the call does nothing.
		if (m_allBucketItemList.Contains(item))
		{
			if (IsUsingBrickCounting)
			{
				if(item.qty <= 0)
					m_allBucketItemList.Find(x => x.Equals(item)).qty += 1;
				else 
					m_allBucketItemList.Find(x => x.Equals(item)).qty += item.qty;
				
				m_defaultItemList = null;
				m_allBucketItemListWODecorated = null;
                m_allBucketItemListWODecoratedNUnAvailable = null;
				m_allBucketItemListWOUnAvailable = null;

				IsChanged = true;
				isDirtyBucketItemSet = true;
				if (updateCached == true)
				{
					UpdateCache();
				}
			}
			return;
		}

		// A new item in counting mode starts with a quantity of at least 1.
		if (IsUsingBrickCounting)
		{
			if(item.qty <= 0)
				item.qty = 1;
		}

		if (updateParent == true)
		{
			item.ParentCategory = this;
		}
		item.IsASubmodelItem = IsASubmodelPalette;
		m_allBucketItemList.Add(item);
		if (Capacity > 0 && m_allBucketItemList.Count > Capacity)
		{
			m_allBucketItemList.RemoveAt(m_allBucketItemList.Count - 1);
		}
		// All derived views are reset so their next read rebuilds them from the full list, and the
		// lookup set is marked for rebuild for Contains.
		m_defaultItemList = null;
		m_allBucketItemListWODecorated = null;
        m_allBucketItemListWODecoratedNUnAvailable = null;
        m_allBucketItemListWOUnAvailable = null;
		IsChanged = true;
		isDirtyBucketItemSet = true;
		// Callers adding many items can pass false and call UpdateCache once at the end, so the
		// list is sorted and subscribers notified a single time.
		if (updateCached == true)
		{
			UpdateCache();
		}
	}
	public void UpdateCache()
	{
		// The comparer ignores IsPin, so this sort replaces any pinned-first order set by
		// AddItemToFirst or UpdatePinInfo.
		m_allBucketItemList.Sort(BucketItemsCompareMethod);
		m_AvailableColorDic = null; // remake Available colorlist for each palette
		if (onChange != null)
		{
			onChange();
		}
	}
	/// <summary>
	/// A pinned item is moved to the end of the pinned block at the front of the list. An unpinned
	/// one is passed to AddItemToFirst, which places it right after the pinned block.
	/// </summary>
	public void UpdatePinInfo(BucketItem item)
	{
		if (item.IsPin == true)
		{
			m_allBucketItemList.Remove(item);
			m_allBucketItemList.Insert(NonPinStartIndex, item); // Insert from start direction
			// The move changes how many pinned items lead the list, so the cached boundary is
			// invalidated.
			m_nonPinStartIndex = -1;
			if (onChange != null)
			{
				onChange();
			}
		}
		else
		{
			m_nonPinStartIndex = -1;
			AddItemToFirst(item);
		}
	}
	/// <summary>
	/// Scans from the front for the first unpinned item. Example: [pinned, pinned, plain] gives 2.
	/// When every item is pinned, the loop ends on the last index, so [pinned, pinned] gives 1. An
	/// empty list gives 0.
	/// </summary>
	void UpdatePinIndex()
	{
		if (m_allBucketItemList.Count == 0)
		{
			m_nonPinStartIndex = 0;
			return;
		}
		for (int i = 0; i < m_allBucketItemList.Count; i++)
		{
			m_nonPinStartIndex = i;
			if (m_allBucketItemList[i].IsPin == false)
			{
				return;
			}
		}
	}
	/// <summary>
	/// Looks up the part by its model's original file name, falling back to PartName when that is
	/// empty. In a colored-brick bucket the color must match too.
	/// </summary>
	public bool Contains(LDrawPart part)
	{
		if (bucketItemSet == null || isDirtyBucketItemSet == true)
		{
			BuildBucketItemSet();
		}
		return bucketItemSet.Contains(GenerateBucketItemKey(string.IsNullOrEmpty(part.Model.OriginalFilename) ? part.PartName : part.Model.OriginalFilename, part.ColorCode));
	}

	private void BuildBucketItemSet()
	{
		if (bucketItemSet == null)
		{
			bucketItemSet = new HashSet<string>();
		}
		else
		{
			bucketItemSet.Clear();
		}
		foreach (BucketItem item in m_allBucketItemList)
		{
			bucketItemSet.Add(GenerateBucketItemKey(item.ModelFileName, item.ColorCode));
		}
		isDirtyBucketItemSet = false;
	}

	/// <summary>
	/// Example: file a.dat with color 4 gives a.dat_4 in a colored-brick bucket and a.dat
	/// otherwise, so a non-colored bucket matches any color.
	/// </summary>
	private string GenerateBucketItemKey(string fileName, int colorCode)
	{
		if (this.IsHavingColoredBricks)
		{
			return fileName + "_" + colorCode;
		}
		else
		{
			return fileName;
		}
	}

	/// <summary>
	/// Puts the item just after the pinned items. A pinned item already in the list stays where it
	/// is. An unpinned item already present is moved without resetting the views or the lookup set.
	/// </summary>
	public void AddItemToFirst(BucketItem item)
	{
		if (m_allBucketItemList.Contains(item))
		{
			if (m_allBucketItemList[m_allBucketItemList.IndexOf(item)].IsPin == true)
			{
				return;
			}
			m_allBucketItemList.Remove(item);
			m_allBucketItemList.Insert(NonPinStartIndex, item); // Insert from start direction

			if (onChange != null)
			{
				onChange();
			}
			return;
		}
		item.ParentCategory = this;
		if (m_allBucketItemList.Count == 0)
		{
			m_allBucketItemList.Add(item);
		}
		else
		{
			m_allBucketItemList.Insert(NonPinStartIndex, item);
		}
		// Example with Capacity 3 and no pins: [a, b, c] plus d becomes [d, a, b, c], and the trim
		// leaves [d, a, b].
		if (Capacity > 0 && m_allBucketItemList.Count > Capacity)
		{
			m_allBucketItemList.RemoveAt(m_allBucketItemList.Count - 1);
		}
		m_defaultItemList = null;
		m_allBucketItemListWODecorated = null;
        m_allBucketItemListWODecoratedNUnAvailable = null;
        m_allBucketItemListWOUnAvailable = null;
		IsChanged = true;
		isDirtyBucketItemSet = true;
		if (onChange != null)
		{
			onChange();
		}
		
	}
	/// <summary>
	/// Removes the item from the full list and from each built view in place rather than resetting
	/// them. m_defaultItemList always refers to one of these lists, so the removal shows through
	/// it. The search cache is cleared by OnChanged only when onChange fires.
	/// </summary>
	public void RemoveItem(BucketItem item, bool notifyEvent = true)
	{
		m_allBucketItemList.Remove(item);
		if (m_allBucketItemListWODecorated != null)
		{
			m_allBucketItemListWODecorated.Remove(item);
		}
        if (m_allBucketItemListWODecoratedNUnAvailable != null)
        {
            m_allBucketItemListWODecoratedNUnAvailable.Remove(item);
        }
        if (m_allBucketItemListWOUnAvailable != null)
		{
			m_allBucketItemListWOUnAvailable.Remove(item);
		}
		IsChanged = true;
		isDirtyBucketItemSet = true;
		if (onChange != null & notifyEvent == true)
		{
			onChange();
		}
	}
	public void Clear(bool notify = true)
	{
		m_allBucketItemList.Clear();
		m_defaultItemList = null;
		m_allBucketItemListWODecorated = null;
        m_allBucketItemListWODecoratedNUnAvailable = null;
        m_allBucketItemListWOUnAvailable = null;
		cachedSearchResultMap.Clear();
		IsChanged = true;
		isDirtyBucketItemSet = true;
		// With notify false, cachedBucketItemList is not recomputed until something else raises
		// onChange.
		if (onChange != null & notify == true)
		{
			onChange();
		}
	}

	public void NotifyOnChanged()
	{
		if (onChange != null)
		{
			onChange();
		}
	}

	/** Up to 2 Characters */
	public bool CheckFileIsValid(string path)
	{
		// Reads only the first two bytes: the file must exist, hold at least two bytes and start
		// with '~' or '-'. The second byte can set the submodel, grouped or counting flag, and
		// this method never clears those flags.
		if (_fileSystemService.FileExists(path)==false)
		{
			return false;
		}
		byte[] bytes;
		if (_fileSystemService.ReadBytes(path, out bytes, 2)<2)
		{
			return false;
		}
		if (bytes[0] != '~' && bytes[0] != '-')
		{
			return false;
		}
		// The header is accepted from here on, so the bucket is marked unchanged before its flags
		// are applied.
		IsChanged = false;

		// Special sign
		if (bytes[0]=='~')
		{
			IsHavingColoredBricks = true;
		}
		else
		{
			IsHavingColoredBricks = false;
		}
		if (bytes[1] == '-')
		{
			IsASubmodelPalette = true;
		}
		if (bytes[1] == '+')
		{
			IsUsingGroupedBrick = true;
		}
		if (bytes[1]=='*')
		{
			IsUsingBrickCounting = true;
		}
		return true;
	}
	public void loadFromLocal(string path = null, bool updateCache = true)
	{
		// Without a path, the cached PalettePath is used. Failing that, a file under the bucket
		// folder named after BucketName with '/' replaced by '&' is used, e.g. 'Bricks/Plates'
		// becomes 'Folders/Bricks&Plates'.
		if (path == null)
		{
			path = PalettePath;
			if (path == null)
			{
				path = _studioPathInfoManager.BucketFolderDirectory + "Folders/" + BucketName.Replace('/', '&');
			}
		}
		if (_fileSystemService.FileExists(path)==false)
		{
			return;
		}
		// Missing files, empty files and files whose first line lacks a FLAG0 character return
		// without changing anything. Parsed items are appended to m_allBucketItemList, which is
		// not cleared first.
		int RowNum = 0;
		BucketItem tempItem = null;

		string[] contents = _fileSystemService.ReadAllLines(path);
		if(contents.Length == 0)
		{
			return;
		}
		if (contents[RowNum].StartsWith(PALETTE_FLAG0_COLORED) == false &&
			contents[RowNum].StartsWith(PALETTE_FLAG0_NON_COLORED) == false)
		{
			return;
		}
		if (contents[RowNum].StartsWith(PALETTE_FLAG0_COLORED + PALETTE_FLAG1_GROUPED) ||
			contents[RowNum].StartsWith(PALETTE_FLAG0_NON_COLORED + PALETTE_FLAG1_GROUPED))
		{
			IsUsingGroupedBrick = true;
		}
		if (contents[RowNum].StartsWith(PALETTE_FLAG0_COLORED + PALETTE_FLAG1_SUBMODEL) ||
			contents[RowNum].StartsWith(PALETTE_FLAG0_NON_COLORED + PALETTE_FLAG1_SUBMODEL)){
			IsASubmodelPalette = true;
		}
		if (contents[RowNum].StartsWith(PALETTE_FLAG0_COLORED + PALETTE_FLAG1_COUNTING) ||
			contents[RowNum].StartsWith(PALETTE_FLAG0_NON_COLORED + PALETTE_FLAG1_COUNTING))
		{
			IsUsingBrickCounting = true;
		}
		if (string.IsNullOrEmpty(bucketName))
		{
			// The name follows the two flag characters, e.g. header '~+Tiles' gives 'Tiles'; a
			// name that is already set is kept.
			bucketName = contents[RowNum].Substring(2);
		}
		RowNum = 1;
		try
		{
			// The Index and SubIndex lines are optional. If a line does not parse as an integer,
			// RowNum is not advanced, so the same line is read again below as a record.
			Index = int.Parse(contents[RowNum]);
			RowNum++;
		}
		catch
		{
			// For the old version String, it does nothing.
		}
		try
		{
			SubIndex = int.Parse(contents[RowNum]);
			RowNum++;
		}
		catch { }

		// Collects file-and-color keys so that a repeated record is dropped. The final record,
		// flushed after the loop, is added without this check.
		HashSet<string> favoritePartCheckSet = new HashSet<string>();
		for (; RowNum < contents.Length; RowNum++)
		{
			string content = contents[RowNum];
			if (content.StartsWith("Favorite_") == true)
			{
				// The split text keeps the leading space after the tag, which int.Parse accepts.
				// For example, 'Favorite_XP 1,2;3,4;' yields pairs (1,2) and (3,4) and skips the
				// empty piece after the last ';'. A non-numeric entry makes int.Parse throw out of
				// the method.
				string[] splittedContent = content.Substring(content.IndexOf(' ')).Split(';');
				if (content.StartsWith("Favorite_Shape ") == true)
				{
					foreach (string shapeStr in splittedContent)
					{
						if (!string.IsNullOrEmpty(shapeStr))
						{
							FavoriteCategoryList_Shape.Add(int.Parse(shapeStr));
						}
					}
				}
				else if (content.StartsWith("Favorite_XP ") == true)
				{
					foreach (string pairStr in splittedContent)
					{
						if (!string.IsNullOrEmpty(pairStr))
						{
							string[] pairArray = pairStr.Split(',');
							if (pairArray.Length == 2)
							{
								FavoriteCategoryList_XP.Add(new KeyValuePair<int, int>(int.Parse(pairArray[0]),
									int.Parse(pairArray[1])));
							}
						}
					}
				}
				else if (content.StartsWith("Favorite_BL ") == true)
				{
					foreach (string pairStr in splittedContent)
					{
						if (!string.IsNullOrEmpty(pairStr))
						{
							string[] pairArray = pairStr.Split(',');
							if (pairArray.Length == 2)
							{
								FavoriteCategoryList_BL.Add(new KeyValuePair<int, int>(int.Parse(pairArray[0]),
									int.Parse(pairArray[1])));
							}
						}
					}
				}
				else if (content.StartsWith("Favorite_Color ") == true)
				{
					foreach (string shapeStr in splittedContent)
					{
						if (!string.IsNullOrEmpty(shapeStr))
						{
							FavoriteCategoryList_Color.Add(int.Parse(shapeStr));
						}
					}
				}
			}
			else if (content.StartsWith("0 ") == true)
			{
				// A '0 ' line starts a new record, so the previous one is completed here. When a
				// BL number is found, it and its BL description replace the description read from
				// the file.
				if (tempItem != null)
				{
					string ldrawItemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(tempItem.ModelFileName);
					string description = PartIdInfoManager.Instance.GetBLDescriptionFromLDrawItemNo(tempItem.ModelFileName);

					if (!string.IsNullOrEmpty(ldrawItemNo))
					{
						tempItem.ModelName = ldrawItemNo;
						tempItem.Description = description;
					}
					if (!favoritePartCheckSet.Contains(tempItem.ModelFileName.ToLower() + "_" + tempItem.ColorCode))
					{
						favoritePartCheckSet.Add(tempItem.ModelFileName + "_" + tempItem.ColorCode);
						tempItem.IsASubmodelItem = IsASubmodelPalette;
						m_allBucketItemList.Add(tempItem);
					}
					tempItem = null;
				}
				tempItem = new BucketItem();
				// File names are lowered here, so the duplicate keys and the file-name search see
				// lowercase text.
				tempItem.ModelFileName = content.Substring(2).ToLower();
			}
			else if (content.StartsWith("1 ") == true)
			{
				if (tempItem != null)
				{
					// Replace collapses each pair of spaces once, so three spaces become two.
					tempItem.Description = content.Substring(2).Replace("  ", " ");
				}
			}
			else if (content.StartsWith("2 ") == true) // COLOR ID FOR EACH BRICK
			{
				if (tempItem != null)
				{
					// '2 ' and '3 ' lines both set ColorCode, so whichever appears later in the
					// record wins.
					tempItem.ColorCode = int.Parse(content.Substring(2).ToLower().Replace("  ", " "));
				}
			}
			else if (content.StartsWith("3 ") == true) // BL COLOR CODE. 
			{
				if (tempItem != null)
				{
					tempItem.ColorCode = int.Parse(content.Substring(2).ToLower().Replace("  ", " "));
				}
			}
			else if (content.StartsWith("4 ") == true)
			{
				if (tempItem != null)
				{
					tempItem.qty = int.Parse(content.Substring(2).ToLower().Replace("  ", " "));
				}
			}
			else if (content.StartsWith("5 ") == true)
			{
				if (tempItem != null)
				{
					// Flags are split on single spaces and matched in lowercase, so the '5 Pin'
					// line written by WriteToString restores IsPin.
					string[] arrContent = content.Substring(2).ToLower().Trim().Split(' ');
					for (int i = 0; i < arrContent.Length; i++)
					{
						if (arrContent[i].Equals("pin"))
						{
							tempItem.IsPin = true;
						}
					}
				}
			}
		}
		if (tempItem != null)
		{
			string ldrawItemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(tempItem.ModelFileName);
			string description = PartIdInfoManager.Instance.GetBLDescriptionFromLDrawItemNo(tempItem.ModelFileName);
			if (ldrawItemNo != null)
			{
				tempItem.ModelName = ldrawItemNo;
				tempItem.Description = description;
			}
			tempItem.IsASubmodelItem = IsASubmodelPalette;
			m_allBucketItemList.Add(tempItem);
		}

		if (updateCache == true)
		{
			// This runs before the sort below. A derived view built here keeps the load order,
			// while m_allBucketItemList itself is sorted in place afterwards.
			getBucketItemList(keyword: null);
		}

		tempItem = null;
		IsLoaded = true;

		// IsChanged stays true only when the shown list was not refreshed, e.g. loading with
		// updateCache false leaves the bucket marked as changed.
		IsChanged = !updateCache;

		if(IgnoreSorting == false)
		{
			m_allBucketItemList.Sort(BucketItemsCompareMethod);
		}
	}

	/// <summary>
	/// Meant for buckets filled in code through AddItem with updateCached false. Marks the bucket
	/// loaded and unchanged, then optionally sorts and notifies once.
	/// </summary>
	public void loadFromCode(bool updateCache = true)
	{
		IsLoaded = true;
		IsChanged = false;

		if (updateCache == true)
		{
			UpdateCache();
		}
	}

	/// <summary>
	/// Comparer used by UpdateCache and loadFromLocal. Because it is a public field, a bucket can
	/// be given BucketCompareForByColor instead.
	/// </summary>
	public Comparison<BucketItem> BucketItemsCompareMethod = new Comparison<BucketItem>(BucketCompare);

	/*
	 * Important, each time searching, We make initial list => DefaultItemList. 
	Via this method, we can manage searched items
	 */
	public List<BucketItem> getBucketItemList(string keyword)
	{
		// Stored before anything else, so OnChanged and the coupled-brick handler replay even an
		// empty keyword.
		lastKeyword = keyword;
		if (keyword == null || keyword.Length == 0)
		{
			cachedBucketItemList = DefaultBucketItemList;
			m_GroupedBucketItemList = null;
			return cachedBucketItemList;
		}
		// Normalization is lowercase, one pass of double-space collapsing, then trim. Quotes are
		// removed only for the =compatible and =id checks below.
		string key2 = keyword.ToLower();
		key2 = key2.Replace("  ", " ");
		key2 = key2.Trim();
		string strippedKeyword = key2.ToLower().Replace("\"", "");
		if (Regex.Matches(strippedKeyword, "^=compatible\\(\\w+\\)$").Count >= 1)
		{
			if (m_compatibleItemList == null)
			{
				m_compatibleItemList = new List<BucketItem>();
			}
			cachedBucketItemList = m_compatibleItemList;
			cachedBucketItemList.Clear();
			m_GroupedBucketItemList = null;
			// '=compatible(' is 12 characters, so '=compatible(3001)' yields '3001' once the
			// closing parenthesis is dropped. The result lists default items whose file name is
			// among the parts coupled to that BL item's LDraw part.
			string searchedId = strippedKeyword.Substring(12);
			searchedId = searchedId.Substring(0, searchedId.Length - 1);
			PartInfo pInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(searchedId);
			if (pInfo != null && string.IsNullOrEmpty(pInfo.ldrawItemNo) == false)
			{
				ICollection<string> coupleItems=CoupledBrickManager.Instacne.getCoupledItems(pInfo.ldrawItemNo);
				if (coupleItems != null)
				{
					foreach (BucketItem bItem in DefaultBucketItemList)
					{
						if (coupleItems.Contains(bItem.ModelFileName))
						{
							cachedBucketItemList.Add(bItem);
						}
					}
				}
			}
			return cachedBucketItemList;
		}
		if (Regex.Matches(strippedKeyword, "^=id\\(\\w+\\)$").Count >= 1)
		{
			if (m_compatibleItemList == null)
			{
				m_compatibleItemList = new List<BucketItem>();
			}
			cachedBucketItemList = m_compatibleItemList;
			cachedBucketItemList.Clear();
			m_GroupedBucketItemList = null;
			// Drops '=id(' and ')': '=id(3001)' has length 9, and Substring(4, 4) gives '3001'.
			// Matches default items whose file name equals the mapped LDraw number.
			string searchedId = strippedKeyword.Substring(4, strippedKeyword.Length - 5);
			if(string.IsNullOrEmpty(searchedId))
			{
				return cachedBucketItemList;
			}
			PartInfo pInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(searchedId);
			if (pInfo != null && string.IsNullOrEmpty(pInfo.ldrawItemNo) == false)
			{
				foreach (BucketItem bItem in DefaultBucketItemList)
				{
					if (pInfo.ldrawItemNo.Equals(bItem.ModelFileName))
					{
						cachedBucketItemList.Add(bItem);
					}
				}
			}
			return cachedBucketItemList;
		}
		string[] searchedWords = key2.Split(' ');
		string key = "";
		// A digit followed by x gets spaces around the x, so '2x4' becomes '2 x 4' and is searched
		// as three words.
		for (int i = 0; i < searchedWords.Length; ++i)
		{
			foreach (Match match in Regex.Matches(searchedWords[i], "[0-9][x]"))
			{
				searchedWords[i] = searchedWords[i].Replace(match.Value, match.Value.Replace("x", " x "));
			}
			key += searchedWords[i];
			if (i + 1 != searchedWords.Length)
			{
				key += " ";
			}
		}		// key : SORTED SEARCH WORD KEY
				// value : SEARCH RESULT = founded PARTIAL NUMBER.
		List<BucketItem> searchResult;
		if (cachedSearchResultMap.TryGetValue(key, out searchResult))
		{
			cachedBucketItemList = searchResult;
			m_GroupedBucketItemList = null;
			return cachedBucketItemList;
		}
		// The new list is stored under the key before it is filled. updateCachedBucketItems fills
		// this same list, so the cache entry holds the final result.
		cachedBucketItemList = new List<BucketItem>();
		cachedSearchResultMap[key] = cachedBucketItemList;

		searchedWords = key.Split(' ');
		var keywordMap = new Dictionary<string, int>();
		// Counts each word. TryGetValue sets number to 0 on a miss, which is then raised to 1.
		// Example: '1 x 1' gives {1: 2, x: 1}, so '1' must occur at least twice.
		int number = 1;
		foreach (string keyword2 in searchedWords)
		{
			if (keywordMap.TryGetValue(keyword2, out number))
			{
				number++;
			}
			if (number < 1)
			{
				number = 1;
			}
			keywordMap[keyword2] = number;
		}

		var keywordNumberMap = new Dictionary<string, int>();
		// Counts each run of digits in the key, e.g. '1 x 1' gives {1: 2}; items check this
		// through isValidForNumberCount.
		foreach (Match match in Regex.Matches(key, "\\d+"))
		{
			string value = match.Value;
			if (keywordNumberMap.TryGetValue(value, out number) == false)
			{
				keywordNumberMap[value] = 1;
			}
			else
			{
				keywordNumberMap[value] = number + 1;
			}
		}

		// With several distinct words, the smallest cached single-word result, if there is one,
		// becomes the starting set instead of the whole default list.
		if (keywordMap.Count > 1)
		{
			// Attempt to increase performance by choosing smaller target
			int min = DefaultBucketItemList.Count + 1;
			List<BucketItem> result = null;
			foreach (string keyword2 in keywordMap.Keys)
			{
				if (cachedSearchResultMap.TryGetValue(keyword2, out searchResult) == true)
				{
					if (min > searchResult.Count)
					{
						min = searchResult.Count;
						result = searchResult;
					}
				}
			}
			if (result != null)
			{
				lock (syncRoot)
				{
					updateCachedBucketItems(result, keywordMap, keywordNumberMap);
				}
			}
			else
			{
				lock (syncRoot)
				{
					updateCachedBucketItems(DefaultBucketItemList, keywordMap, keywordNumberMap);
				}
			}
		}
		else
		{
			lock (syncRoot)
			{
				updateCachedBucketItems(DefaultBucketItemList, keywordMap, keywordNumberMap);
			}
		}

		return cachedBucketItemList;
	}

	/// <summary>
	/// Filters the repository once per distinct word, each pass narrowing the previous result, so
	/// an item must satisfy every word.
	/// </summary>
	private void updateCachedBucketItems(List<BucketItem> repository, Dictionary<string, int> keywordMap, Dictionary<string, int> keywordNumberMap)
	{
		cachedBucketItemList.Clear();
		m_GroupedBucketItemList = null;
		if (keywordMap == null || keywordMap.Count == 0)
		{
			cachedBucketItemList.AddRange(repository);
			return;
		}
		List<BucketItem> result = repository;
		foreach (string key in keywordMap.Keys)
		{
			result = getBucketItems(result, keywordMap.Count, key, keywordMap[key], keywordNumberMap);
		}
		cachedBucketItemList.AddRange(result);
	}

	/// <summary>
	/// An item passes when any one field matches: description or color name, or, for single-word
	/// searches only, model name or file name. A text field matches when it holds the word at least
	/// count times, because splitting on the word yields occurrences plus one pieces. Example: with
	/// count 2, 'plate 1 x 1' split on '1' gives 3 pieces and passes.
	/// </summary>
	private List<BucketItem> getBucketItems(List<BucketItem> repository, int numOfKeyword, string keyword, int count, Dictionary<string, int> keywordNumberMap)
	{
		bool DescriptionCheck = false;
		bool ModelNameCheck = false;
		bool FileNameCheck = false;
		bool ColorNameCheck = false;

		List<BucketItem> result = new List<BucketItem>();
		foreach (BucketItem iBucket in repository)
		{
			DescriptionCheck = false; ModelNameCheck = false; FileNameCheck = false; ColorNameCheck = false;

			if (iBucket.Description != null) { DescriptionCheck = true; }
			if (numOfKeyword == 1 && iBucket.ModelName != null) { ModelNameCheck = true; }
			if (numOfKeyword == 1 && iBucket.ModelFileName != null) { FileNameCheck = true; }
			// Items with color code 16 or -1, or with no StudioColor for their code, are never
			// matched by color name.
			if (iBucket.ColorCode != 16 && // minifigure color
				 iBucket.ColorCode != -1 && // pattern part doesn't have color id
				_colorLibrary.GetStudioColorForLDrawCode(iBucket.ColorCode) != null)
			{ // color set on that brick
				ColorNameCheck = true;
			}

			if (iBucket.Description != null & DescriptionCheck)
			{
				if (iBucket.DescriptionLowerCase.Contains(keyword) == false)
				{
					DescriptionCheck = false;
				}
				else if (iBucket.DescriptionLowerCase.Split(new string[] { keyword }, StringSplitOptions.None).Length <= count)
				{
					DescriptionCheck = false;
				}
				// Number suffix
				if (DescriptionCheck &&
					iBucket.isValidForNumberCount(keywordNumberMap) == false)
				{
					DescriptionCheck = false;
				}
			}

			if (iBucket.ModelFileName != null & FileNameCheck)
			{
				if (iBucket.ModelFileName.Contains(keyword) == false)
				{
					FileNameCheck = false;
				}
				else if (iBucket.ModelFileName.Split(new string[] { keyword }, StringSplitOptions.None).Length <= count)
				{
					FileNameCheck = false;
				}
			}
			if (iBucket.ModelName != null & ModelNameCheck)
			{
				if (iBucket.ModelName.Contains(keyword) == false)
				{
					ModelNameCheck = false;
				}
				else if (iBucket.ModelName.Split(new string[] { keyword }, StringSplitOptions.None).Length <= count)
				{
					ModelNameCheck = false;
				}
			}
			if (ColorNameCheck)
			{
				// Suppose keyword doesn't have whitespace
				string colorName = _colorLibrary.GetStudioColorForLDrawCode(iBucket.ColorCode).ColorName.ToLower();
				// The color name matches when it equals the word or contains it anywhere.
				if (colorName.Equals(keyword) == false)
				{
					if (colorName.Split(new string[] { keyword }, StringSplitOptions.None).Length <= 1)
					{
						ColorNameCheck = false;
					}
				}
			}
			if (FileNameCheck || DescriptionCheck || ModelNameCheck || ColorNameCheck)
			{
				result.Add(iBucket);
			}
		}
		return result;
	}
	#endregion

	/** subroutine of 'saveFile' */
	public string WriteToString()
	{
		// The header is one FLAG0 character plus at most one FLAG1 character, chosen as grouped,
		// then submodel, then counting, else a space. For example, a colored counting palette
		// named Tiles starts '~*Tiles'. Index and SubIndex follow on their own lines, where
		// loadFromLocal reads them back.
		string fileContent = IsHavingColoredBricks ? PALETTE_FLAG0_COLORED : PALETTE_FLAG0_NON_COLORED;
		// Dual Flags
		if (IsUsingGroupedBrick)
		{
			fileContent += PALETTE_FLAG1_GROUPED;
		}
		else if (IsASubmodelPalette)
		{
			fileContent += PALETTE_FLAG1_SUBMODEL;
		}
		else if (IsUsingBrickCounting)
		{
			fileContent += PALETTE_FLAG1_COUNTING;
		}
		else
		{
			// Whitespace for backward compatability
			fileContent += " ";
		}
		fileContent = fileContent + bucketName + "\r\n";
		fileContent = fileContent + Index + "\r\n";
		fileContent = fileContent + SubIndex + "\r\n";

		if (FavoriteCategoryList_Shape.Count != 0)
		{
			fileContent += "Favorite_Shape ";
			foreach (int ShapeIdx in FavoriteCategoryList_Shape)
			{
				fileContent += ShapeIdx + ";";
			}
			fileContent += "\r\n";
		}
		if (FavoriteCategoryList_XP.Count != 0)
		{
			fileContent += "Favorite_XP ";
			foreach (KeyValuePair<int, int> ShapeIdx in FavoriteCategoryList_XP)
			{
				fileContent += ShapeIdx.Key + "," + ShapeIdx.Value + ";";
			}
			fileContent += "\r\n";
		}
		if (FavoriteCategoryList_BL.Count != 0)
		{
			fileContent += "Favorite_BL ";
			foreach (KeyValuePair<int, int> ShapeIdx in FavoriteCategoryList_BL)
			{
				fileContent += ShapeIdx.Key + "," + ShapeIdx.Value + ";";
			}
			fileContent += "\r\n";
		}
		if (FavoriteCategoryList_Color.Count != 0)
		{
			fileContent += "Favorite_Color ";
			foreach (int ShapeIdx in FavoriteCategoryList_Color)
			{
				fileContent += ShapeIdx + ";";
			}
			fileContent += "\r\n";
		}

		// Each record starts with its '0 ' line, which loadFromLocal uses as the record boundary.
		// Color 16 and a qty of zero or below are not written, and no '3 ' line is ever produced.
		foreach (BucketItem items in m_allBucketItemList)
		{
			fileContent = fileContent + "0 " + items.ModelFileName + "\r\n";

			if (items.Description != null)
			{
				fileContent = fileContent + "1 " + items.Description + "\r\n";
			}
			if (items.ColorCode != 16)
			{
				fileContent = fileContent + "2 " + items.ColorCode + "\r\n";
			}
			if (items.qty > 0) // For counting mode
			{
				fileContent = fileContent + "4 " + items.qty + "\r\n";
			}
			if (items.IsPin)
			{
				fileContent = fileContent + "5 Pin" + "\r\n";
			}
		}
		// Producing the saved text marks the bucket unchanged.
		IsChanged = false;
		return fileContent;
	}
}
