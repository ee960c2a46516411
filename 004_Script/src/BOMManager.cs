/*
 * Splits the parts of the open model's first submodel across bill-of-materials items, based on how
 * many fit in each item's content area. BuildBOM counts parts when the rebuild flag is set, which
 * happens after a model finishes opening and on Initialize. BOM items register into groups by ID,
 * sorted by Index. GetPartsList lays a group out lazily: it sorts every counted part by the first
 * item's order type, withholds parts already held by cached items, and fills the remaining items
 * in order. It then appends copies of the last item until no part is left. A change to an item
 * drops the cached lists from that item onward.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using Script.InstructionMaker;
using Script.Services;
using Script.StudioZenject.Signals;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

public class BOMManager : IInitializable, IDisposable
{
    private readonly BelleMex _belleMex;
    private readonly IFontManager _fontManager;
    private readonly ILoadedFileService _loadedFileService;
    private readonly SignalBus _signalBus;
    public static BOMManager Instance { get; private set; }
    private int idGenerator = 0;
    /// <summary>
    /// Each read increments first, so a counter at 0 yields 1. Register raises the counter to the
    /// largest registered ID, so after ID 7 is registered the next read gives 8.
    /// </summary>
    public int GenerateID
    {
        get
        {
            ++idGenerator;
            return idGenerator;
        }
    }

    /// <summary>
    /// Cache of laid-out parts per BOM item, cleared by BuildBOM and, from a changed item onward,
    /// by the handler Register attaches.
    /// </summary>
    Dictionary<Ins_BOMItemData, List<PartQuantity>> m_bomDataToPartsListDic =
        new Dictionary<Ins_BOMItemData, List<PartQuantity>>();

    /// <summary>
    /// Groups of BOM items sharing an ID, each laid out as one continuous sequence and kept sorted
    /// by Index.
    /// </summary>
    Dictionary<int, List<Ins_BOMItemData>> m_idToBOMDataDic = new Dictionary<int, List<Ins_BOMItemData>>();

    /// <summary>
    /// Quantity per part of the first submodel, one entry per part, filled by BuildBOM.
    /// </summary>
    Dictionary<LDrawPart, PartQuantity> m_partToQtyDic = new Dictionary<LDrawPart, PartQuantity>();

    /// <summary>
    /// Equality and hash use only Part, so List.Remove finds the entry for the same part whatever
    /// its Quantity.
    /// </summary>
    public struct PartQuantity
    {
        public LDrawPart Part { get; }
        public int Quantity { get; }

        public PartQuantity(LDrawPart part, int quantity)
        {
            Part = part;
            Quantity = quantity;
        }

        public bool Equals(PartQuantity other)
        {
            return Equals(Part, other.Part);
        }

        public override bool Equals(object obj)
        {
            if (obj is PartQuantity partObj)
            {
                return Equals(partObj);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Part != null ? Part.GetHashCode() : 0;
        }
    }

    public List<PartQuantity> GetPartsList(Ins_BOMItemData bomData)
    {
        // The rebuild runs before the cache lookup, so it clears stale lists first.
        if (IsNeedRebuildBOM)
        {
            BuildBOM();
        }

        if (!m_bomDataToPartsListDic.TryGetValue(bomData, out var partList))
        {
            // A miss lays out the item's whole group. This fills the item's entry unless the group
            // is not registered or layout stopped at an earlier item with an empty content rect.
            UpdatePageListFor(bomData.ID);
        }

        if (!m_bomDataToPartsListDic.TryGetValue(bomData, out partList))
        {
            partList = null;
        }

        return partList;
    }

    public List<Ins_BOMItemData> GetBomDataList(int id)
    {
        List<Ins_BOMItemData> dataList = null;
        m_idToBOMDataDic.TryGetValue(id, out dataList);
        return dataList;
    }

    private void UpdatePageListFor(int id)
    {
        if (!m_idToBOMDataDic.TryGetValue(id, out var bomDataList))
        {
            return;
        }

        // The pool starts with every counted part, in dictionary order, which stays when the order
        // type matches none of the cases below.
        var partList = new List<PartQuantity>();
        partList.AddRange(m_partToQtyDic.Values);
        if (bomDataList.Count > 0)
        {
            // The first item's order type decides the order for the whole group.
            switch (bomDataList[0].OrderType)
            {
                case Ins_BOMItemData.OrderT.Color_Size_Ascending:
                    partList.Sort((x, y) =>
                    {
                        var ret = 0;
                        // Compares color category, then color group, brightness, color code and
                        // finally part size.
                        ret = x.Part.LDrawColor.CategoryIndex - y.Part.LDrawColor.CategoryIndex;
                        if (ret != 0)
                        {
                            return ret;
                        }

                        ret = x.Part.LDrawColor.ColorGroupIndex - y.Part.LDrawColor.ColorGroupIndex;
                        if (ret != 0)
                        {
                            return ret;
                        }

                        // The brightness difference is scaled by 100 and truncated, so 0.505
                        // against 0.5 gives 0 and counts as a tie.
                        ret = (int)((x.Part.LDrawColor.Brightness - y.Part.LDrawColor.Brightness) * 100);
                        if (ret != 0)
                        {
                            return ret;
                        }

                        ret = x.Part.ColorCode - y.Part.ColorCode;
                        if (ret != 0)
                        {
                            return ret;
                        }

                        // The size difference is truncated to int: sizes 3.7 and 3.2 tie, while
                        // 5.0 and 3.2 give 1.
                        ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        return ret;
                    });
                    break;

                case Ins_BOMItemData.OrderT.Color_Size_Descending:
                    partList.Sort((x, y) =>
                    {
                        var ret = 0;
                        ret = x.Part.LDrawColor.CategoryIndex - y.Part.LDrawColor.CategoryIndex;
                        if (ret != 0)
                        {
                            return ret;
                        }

                        ret = x.Part.LDrawColor.ColorGroupIndex - y.Part.LDrawColor.ColorGroupIndex;
                        if (ret != 0)
                        {
                            return ret;
                        }

                        ret = (int)((x.Part.LDrawColor.Brightness - y.Part.LDrawColor.Brightness) * 100);
                        if (ret != 0)
                        {
                            return ret;
                        }

                        ret = x.Part.ColorCode - y.Part.ColorCode;
                        if (ret != 0)
                        {
                            return ret;
                        }

                        ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        // Only the final size step is reversed; the color keys stay ascending.
                        return -ret;
                    });
                    break;

                case Ins_BOMItemData.OrderT.Part_Size_Ascending:
                    partList.Sort((x, y) =>
                    {
                        var ret = 0;
                        // Parts with PartInfo come before parts without it. When both have it,
                        // they compare by category index, then by size.
                        if (x.Part.Model.PartInfo != null && y.Part.Model.PartInfo != null)
                        {
                            ret = x.Part.Model.PartInfo.blCategoryIndex.CompareTo(y.Part.Model.PartInfo.blCategoryIndex);
                            if (ret != 0)
                            {
                                return ret;
                            }

                            ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        }
                        else if (x.Part.Model.PartInfo != null)
                        {
                            return -1;
                        }
                        else if (y.Part.Model.PartInfo != null)
                        {
                            return 1;
                        }
                        else
                        {
                            ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        }

                        return ret;
                    });
                    break;

                case Ins_BOMItemData.OrderT.Part_Size_Descending:
                    partList.Sort((x, y) =>
                    {
                        var ret = 0;
                        if (x.Part.Model.PartInfo != null && y.Part.Model.PartInfo != null)
                        {
                            ret = x.Part.Model.PartInfo.blCategoryIndex.CompareTo(y.Part.Model.PartInfo.blCategoryIndex);
                            if (ret != 0)
                            {
                                return ret;
                            }

                            ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        }
                        else if (x.Part.Model.PartInfo != null)
                        {
                            return -1;
                        }
                        else if (y.Part.Model.PartInfo != null)
                        {
                            return 1;
                        }
                        else
                        {
                            ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        }

                        // Only the size steps are reversed; category order and the placing of
                        // parts without PartInfo stay as in the ascending case.
                        return -ret;
                    });
                    break;
            }
        }

        List<PartQuantity> bomPartList = null;
        foreach (var bomData in bomDataList)
        {
            // Parts of an item that is already cached stay with it and are taken out of the pool,
            // so later items don't repeat them.
            if (m_bomDataToPartsListDic.TryGetValue(bomData, out bomPartList))
            {
                foreach (var bomPart in bomPartList)
                {
                    partList.Remove(bomPart);
                }
            }
            else if (bomData.ContentRect.width != 0 && bomData.ContentRect.height != 0)
            {
                // An uncached item with a non-empty rect takes the next parts from the pool; the
                // call removes them from it.
                UpdatePartsListPerBOM(partList, bomData);
            }
            else
            {
                // A zero-size content rect stops the whole layout. Later items stay uncached, no
                // overflow items are added and no empty items are dropped.
                return;
            }
        }

        // Leftover parts go into new copies of the last item, indexed after it. Each pass places
        // at least one part, because CalculatePartsListPerBOM always keeps the first part, so the
        // loop ends.
        if (bomDataList.Count > 0 && partList.Count != 0)
        {
            var lastBOMData = bomDataList[bomDataList.Count - 1];
            lastBOMData.IsHasNewlyAddedFollowingBOMData = true;
            var count = 1;
            while (partList.Count != 0)
            {
                var newBOMData = new Ins_BOMItemData(lastBOMData);
                newBOMData.Index = lastBOMData.Index + count;
                // Register adds the copy to this same group list, re-sorts it and attaches the
                // change handler.
                Register(newBOMData);
                UpdatePartsListPerBOM(partList, newBOMData);
                ++count;
            }
        }

        // Drops items that received no parts. Every remaining item has a cache entry by now, so
        // the indexer finds one. Entries for the dropped items stay in the cache.
        bomDataList.RemoveAll((obj) => m_bomDataToPartsListDic[obj].Count == 0);
    }

    private void UpdatePartsListPerBOM(List<PartQuantity> partList, Ins_BOMItemData bomData)
    {
        var newPartList =
            CalculatePartsListPerBOM(_fontManager, TextureSizeManager.Instance, partList, bomData);
        // Add throws if the item is already cached; both callers pass only uncached items.
        m_bomDataToPartsListDic.Add(bomData, newPartList);
    }

    /// <summary>
    /// Scratch list holding the line being filled, shared by every call and cleared at start and
    /// end.
    /// </summary>
    private static readonly List<PartQuantity> s_CurrentLineList = new List<PartQuantity>();

    public static List<PartQuantity> CalculatePartsListPerBOM(IFontManager fontManager,
        ITextureSizeCalculator textureSizeCalculator, List<PartQuantity> partList, Ins_BOMItemData bomData)
    {
        // Number of label lines under each part: 1 for DoNotShow and unknown styles, 2 for
        // ElementID and ItemNo_ColorCode, 3 for ItemNo_ColorName.
        var numOfLabel = 0;
        switch (bomData.IdStyle)
        {
            case Ins_BOMItemData.IdStyleT.DoNotShow:
                numOfLabel = 1;
                break;
            case Ins_BOMItemData.IdStyleT.ElementID:
                numOfLabel = 2;
                break;
            case Ins_BOMItemData.IdStyleT.ItemNo_ColorCode:
                numOfLabel = 2;
                break;
            case Ins_BOMItemData.IdStyleT.ItemNo_ColorName:
                numOfLabel = 3;
                break;
            default:
                numOfLabel = 1;
                break;
        }

        // Height in pixels of the label block under each part.
        float fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(bomData.FontSize) * numOfLabel;

        var newPartsInBOMList = new List<PartQuantity>();

        var yMarginInPixel = Ins_StyleHelper.LengthUnit.ConvertUnits(bomData.MarginInMili,
            Ins_StyleHelper.LengthUnitT.Millimeters,
            Ins_StyleHelper.LengthUnitT.Pixels, 3);

        // Lines stack along the primary axis, which is vertical when shown as a row and horizontal
        // otherwise; parts within a line run along the secondary axis. The x and y margins swap
        // with it.
        var primaryMarginInPixel = bomData.IsShownAsRow ? yMarginInPixel.y : yMarginInPixel.x;
        var secondaryMarginInPixel = bomData.IsShownAsRow ? yMarginInPixel.x : yMarginInPixel.y;

        var paddingInPixel =
            Ins_StyleHelper.LengthUnit.ConvertUnits(bomData.PaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters,
                Ins_StyleHelper.LengthUnitT.Pixels, 3);
        // The padding vector holds left, right, bottom and top in x, y, z and w.
        var paddingLeft = paddingInPixel.x;
        var paddingRight = paddingInPixel.y;
        var paddingBottom = paddingInPixel.z;
        var paddingTop = paddingInPixel.w;
        var partOutWidth = (bomData.ContentRect.width - (paddingLeft + paddingRight));
        var partOutHeight = (bomData.ContentRect.height - (paddingBottom + paddingTop));

        var primaryLength = bomData.IsShownAsRow ? partOutHeight : partOutWidth;
        var secondaryLength = bomData.IsShownAsRow ? partOutWidth : partOutHeight;

        var partBaseScale = Ins_PageDesign_BOMItem.BOMItemScaleBase * bomData.ItemScale;
        var largePartBaseScale = bomData.EnableLargeBrickScale
            ? partBaseScale * bomData.LargeBrickScale
            : partBaseScale;

        s_CurrentLineList.Clear();
        var primaryAccumSize = 0.0f;
        var secondaryAccumSize = 0.0f;
        var secondaryMaxSize = 0.0f;
        for (var index = 0; index < partList.Count; ++index)
        {
            var part = partList[index];
            var partInfo = part.Part;
            var isLargePart = Ins_PageDesign_BOMItem.IsLargePart(partInfo);
            // With separate pages for large parts, a large part that isn't first stops this item
            // so that it begins the next one.
            if (isLargePart && bomData.EnableLargeBrickSeparatePage && index > 0)
            {
                break;
            }

            var bomItemPartScale = isLargePart ? largePartBaseScale : partBaseScale;
            var size = textureSizeCalculator.GetSize(partInfo, bomItemPartScale);
            // Width is the largest of the texture width plus 8, room for the quantity digits, and
            // the label text width. FontSize is multiplied by 2 for quantities 1 to 9, by 3 for 10
            // to 99, and by 4 for 150.
            var partWidth = Mathf.Max((int)size.x + 8,
                bomData.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10(part.Quantity))));
            partWidth = Mathf.Max(partWidth,
                fontManager.GetTextWidth(Ins_PageDesign_BOMItem_PartItem.GetLabel(bomData.IdStyle, partInfo), bomData.FontFamilty, bomData.FontStyle,
                    bomData.FontSize));
            // Height is the texture height plus 8 plus the label block.
            var partSize = new Vector2(partWidth, size.y + 8 + fontSize);

            var primarySize = bomData.IsShownAsRow ? partSize.y : partSize.x;
            var secondarySize = bomData.IsShownAsRow ? partSize.x : partSize.y;

            // Wraps when the part overruns the line. With a line length of 100, parts of 40 and a
            // margin of 5, the sums go 45 and then 90; the third part gives 130 and wraps. The
            // first part never wraps.
            if (secondaryAccumSize + secondarySize > secondaryLength && index > 0)
            {
                // The next line starts after the tallest part of the finished line plus the
                // margin.
                primaryAccumSize += secondaryMaxSize + primaryMarginInPixel;
                secondaryAccumSize = 0.0f;
                secondaryMaxSize = 0.0f;
                newPartsInBOMList.AddRange(s_CurrentLineList);
                s_CurrentLineList.Clear();
            }

            // If the new line would overrun the area, layout stops and the unfinished line's parts
            // stay in the pool for the next item. This needs a committed line, so the first line
            // is kept even when it is too large.
            if (primaryAccumSize + primarySize > primaryLength && newPartsInBOMList.Count > 0)
            {
                s_CurrentLineList.Clear();
                break;
            }

            // The margin after each part is counted, which the overrun check above includes.
            secondaryAccumSize += secondarySize + secondaryMarginInPixel;
            secondaryMaxSize = Mathf.Max(secondaryMaxSize, primarySize);

            s_CurrentLineList.Add(part);

            // A large part placed first stands alone in its item.
            if (isLargePart && bomData.EnableLargeBrickSeparatePage)
            {
                break;
            }
        }

        // Commits the last, unfinished line.
        if (s_CurrentLineList.Count > 0)
        {
            newPartsInBOMList.AddRange(s_CurrentLineList);
            s_CurrentLineList.Clear();
        }

        // Placed parts leave the caller's pool; this is how callers move on to the next item.
        foreach (var partInfo in newPartsInBOMList)
        {
            partList.Remove(partInfo);
        }

        bomData.NotifyPartsListChanged();

        return newPartsInBOMList;
    }

    /// <summary>
    /// Forgets all groups when a new file starts opening; cached part lists stay until the next
    /// BuildBOM.
    /// </summary>
    void HandlePrepareOpenModel()
    {
        m_idToBOMDataDic.Clear();
    }

    void HandleCompleteOpenModel()
    {
        // Only sets the flag; counting waits for the next GetPartsList.
        IsNeedRebuildBOM = true;
    }

    private bool IsNeedRebuildBOM { get; set; }

    /// <summary>
    /// Clears the flag first. With no file loaded, the counts stay empty and cached lists are kept.
    /// Otherwise it counts the parts of the first submodel, clears every cached list and fires
    /// ContextSignal with this manager as context.
    /// </summary>
    void BuildBOM()
    {
        IsNeedRebuildBOM = false;
        m_partToQtyDic.Clear();
        if (_loadedFileService.LoadedFile == null)
        {
            return; // nothing open guard
        }

        foreach (var kv in ModelInfoWindow.calculateQtyOfPart(
                     ModelInfoWindow.partsoutModel(_loadedFileService.LoadedFile.SubModels[0])))
        {
            m_partToQtyDic.Add(kv.Key, new PartQuantity(kv.Key, kv.Value));
        }

        m_bomDataToPartsListDic.Clear();
        _signalBus.Fire(new ContextSignal() {Context = this});
    }

    public void Register(Ins_BOMItemData data)
    {
        if (!m_idToBOMDataDic.TryGetValue(data.ID, out var bomDataList))
        {
            bomDataList = new List<Ins_BOMItemData>();
            m_idToBOMDataDic.Add(data.ID, bomDataList);
        }

        bomDataList.Add(data);
        // Sorting by Index keeps positions in the list in step with Index.
        bomDataList.Sort((Ins_BOMItemData x, Ins_BOMItemData y) => x.Index - y.Index);

        // On change, drops cached lists for the items at positions from data.Index onward. Their
        // parts depend on what earlier items took, and they are laid out again on the next
        // GetPartsList.
        data.onDataChanged += () =>
        {
            if (m_idToBOMDataDic.TryGetValue(data.ID, out bomDataList))
            {
                for (var i = data.Index; i < bomDataList.Count; ++i)
                {
                    m_bomDataToPartsListDic.Remove(bomDataList[i]);
                }
            }

            return;
        };

        idGenerator = Mathf.Max(data.ID, idGenerator);
    }

    /// <summary>
    /// Removes only the group, and ignores an unknown id. Cached lists of its items and the
    /// attached handlers remain.
    /// </summary>
    public void UnRegister(int id)
    {
        if (m_idToBOMDataDic.ContainsKey(id))
        {
            m_idToBOMDataDic.Remove(id);
        }
    }

    /// <summary>
    /// Only stores dependencies; events and Instance are set up in Initialize.
    /// </summary>
    public BOMManager(IFontManager insFontManager, BelleMex belleMex, ILoadedFileService loadedFileService, SignalBus signalBus)
    {
        _fontManager = insFontManager;
        _belleMex = belleMex;
        _loadedFileService = loadedFileService;
        _signalBus = signalBus;
    }

    /// <summary>
    /// Subscribes to file opening, publishes Instance and flags a rebuild, so the first
    /// GetPartsList counts any file already open.
    /// </summary>
    public void Initialize()
    {
        _belleMex.onPrepareOpenLDrawFile += HandlePrepareOpenModel;
        _belleMex.onCompleteOpenModel += HandleCompleteOpenModel;

        Instance = this;
        HandleCompleteOpenModel();
    }

    /// <summary>
    /// Undoes Initialize: unsubscribes both handlers and clears Instance.
    /// </summary>
    public void Dispose()
    {
        _belleMex.onPrepareOpenLDrawFile -= HandlePrepareOpenModel;
        _belleMex.onCompleteOpenModel -= HandleCompleteOpenModel;
        
        Instance = null;
    }
}
