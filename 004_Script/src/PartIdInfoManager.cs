/*
 * Builds in-memory lookup tables that translate part identifiers between the studio's own item
 * numbers, LDraw ids, LDD ids and BL item keys and numbers, and attaches render angles, logo
 * rotations and element (item plus colour) records to them. The constructor loads the base data
 * files in a fixed order and then overlays each update folder without resetting, so later folders
 * replace earlier entries. Lookups that take a non-"Lower" argument lowercase it first, while the
 * "Lower" variants use the string as given. User-chosen preview angles live in a separate map that
 * is written back to a file whenever they change. The static Instance is published only after
 * every table has been filled and is cleared on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using Script.Services;
using Script.Supports;
using UnityEngine;
using Script.Services.Mapping;
using StudioPath = Script.Supports.StudioPath;

public class PartIdInfoManager : IPartInfoMapper, IDisposable
{
    private readonly IFileSystemService _fileSystemService;
    private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
    private readonly StudioPathInfoManager _studioPathInfoManager;

    /// <summary>
    /// Studio item numbers that share a baseStudioItemNo, filled only for "o" rows that carry a BL
    /// item number.
    /// </summary>
    public Dictionary<string, List<PartInfo>> baseIdToPartInfoList;
    /// <summary>
    /// Keyed by "blCategoryIndex_blCategorySubIndex" as built by GenerateKeyForCategoryItem, for
    /// example "3_12".
    /// </summary>
    public Dictionary<string, List<PartInfo>> blCategoryIndexToPartInfo;
    /// <summary>
    /// Keyed by "blItemNo_blColorCode"; when a key repeats, the entry with the highest numeric
    /// elementId is kept unless an update overwrites it.
    /// </summary>
    public Dictionary<string, ElementInfo> blItemToElementInfoDic;
    public Dictionary<int, List<PartInfo>> easyCategoryIndexToPartInfo;
    public Dictionary<string, ElementInfo> elementIDToElementInfoDic;
    /// <summary>
    /// Exactly one PartInfo per studio item number; a later row with the same number replaces the
    /// earlier one and is unlinked from the other tables first.
    /// </summary>
    public Dictionary<string, PartInfo> mappingMap;
    /// <summary>
    /// In each of these reverse maps, index 0 of a list is the entry the "first mapping" lookups
    /// return.
    /// </summary>
    public Dictionary<string, List<PartInfo>> mappingsMapFromBLItemKey;
    public Dictionary<string, List<PartInfo>> mappingsMapFromBLItemNo;
    public Dictionary<string, List<PartInfo>> mappingsMapFromLDD;
    public Dictionary<string, List<PartInfo>> mappingsMapFromLDraw;
    public static PartIdInfoManager Instance { get; private set; }
    public Dictionary<string, List<PartInfo>> xpCategoryIndexToPartInfo;
    /// <summary>
    /// User-chosen preview angles keyed by LDraw id, including ids with no mapping row, so that
    /// every one of them is written back by SaveCustomPreviewAngle.
    /// </summary>
    private Dictionary<string, Vector3> customPreviewAngleMapFromLDrawID = new Dictionary<string, Vector3>();
    /// <summary>
    /// Set when the user angles change; SaveCustomPreviewAngle writes the file only while it is
    /// true.
    /// </summary>
    private bool _isCustomPreviewAngleModified;

    public PartIdInfoManager(
        INewPartsUpdatePathList newPartsUpdatePathList,
        IFileSystemService fileSystemService,
        StudioPathInfoManager studioPathInfoManager)
    {
        _fileSystemService = fileSystemService;
        _newPartsUpdatePathList = newPartsUpdatePathList;
        _studioPathInfoManager = studioPathInfoManager;
        // Mapping data must load first, because the rotation loaders look parts up in mappingMap
        // and iterate over it. The reset also creates every dictionary, even when the mapping file
        // is missing.
        loadMappingData();
        loadRenderRotationInfo();
        loadLogoRotationInfo();
        loadElementInfo();
        // Updates go last so that they overlay the base data; Instance is assigned only once the
        // tables are complete.
        LoadNewPartsUpdates();
        Instance = this;
    }

    public void LoadNewPartsUpdates()
    {
        if (_newPartsUpdatePathList.HasUpdatesDirectory)
        {
            // Folders are applied in the order the list returns them, so for the same studio item
            // number a later folder wins. Element data is loaded with overwrite set, so an update
            // replaces an entry even when it has a lower elementId.
            foreach (var updatesDirectory in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
            {
                // Load uppdated mapping data.
                var mappingFilePath = System.IO.Path.Combine(updatesDirectory, "StudioPartDefinition2.txt");
                if (_fileSystemService.FileExists(mappingFilePath))
                    loadMappingData(mappingFilePath, false);

                // Load updated part rotations.
                var renderRotationInfoPath = System.IO.Path.Combine(updatesDirectory, "renderRotationInfo.txt");
                if (_fileSystemService.FileExists(renderRotationInfoPath))
                    loadRenderRotationInfo(renderRotationInfoPath, false);

                // Load updated element information.
                var elementInfoPath = System.IO.Path.Combine(updatesDirectory, "elementInfoList.json");
                if (_fileSystemService.FileExists(elementInfoPath))
                    loadElementInfo(elementInfoPath, false, true);
            }
        }
    }

    #region PartInfo
    /// <summary>
    /// Returns a new PartInfo that is not stored in any table and is always marked as using a
    /// custom angle; its offset is the saved user angle, or (0,0,0) when none is saved.
    /// </summary>
    public PartInfo GetCustomPreviewAngleFromLDrawItemNo(string ldrawItemNo)
    {
        var customPartInfo = new PartInfo() { ldrawItemNo = ldrawItemNo };
        var renderAngleOffset = new Vector3();
        if (!customPreviewAngleMapFromLDrawID.TryGetValue(ldrawItemNo, out renderAngleOffset))
            renderAngleOffset = Vector3.zero;
        customPartInfo.IsUsingCustomAngle = true;
        customPartInfo.RenderAngleOffset = renderAngleOffset;
        return customPartInfo;
    }

    public void SetCustomPreviewAngle(List<PartInfo> infoList)
    {
        // The flag is raised before the loop, so the file is rewritten even when the list is empty
        // or changes nothing.
        _isCustomPreviewAngleModified = true;
        // A part without a custom angle has its override removed, so turning the option off and
        // saving deletes that id from the file.
        foreach (var partInfo in infoList)
            if (partInfo.IsUsingCustomAngle)
                customPreviewAngleMapFromLDrawID[partInfo.ldrawItemNo] = partInfo.RenderAngleOffset;
            else
                customPreviewAngleMapFromLDrawID.Remove(partInfo.ldrawItemNo);
        SaveCustomPreviewAngle();
    }

    /// <summary>
    /// Returns the shared list held by the table, not a copy, or null when the id is absent; the
    /// key must already be lowercase.
    /// </summary>
    public List<PartInfo> GetMappingInfoFromLDrawLower(string ldrawItemNo)
    {
        List<PartInfo> mappingFormLDraw;
        return mappingsMapFromLDraw.TryGetValue(ldrawItemNo, out mappingFormLDraw) ? mappingFormLDraw : null;
    }

    public List<PartInfo> GetMappingInfoFromLDraw(string ldrawItemNo)
    {
        return GetMappingInfoFromLDrawLower(ldrawItemNo.ToLower());
    }

    public PartInfo GetFirstMappingInfoFromLDrawLower(string ldrawItemNo)
    {
        List<PartInfo> mappingFormLDraw;
        if (mappingsMapFromLDraw.TryGetValue(ldrawItemNo, out mappingFormLDraw) && mappingFormLDraw.Count > 0)
            return mappingFormLDraw[0];
        return null;
    }

    /// <summary>
    /// Resolves the first mapping for the LDraw file, then looks up that entry's baseStudioItemNo;
    /// null when either step finds nothing.
    /// </summary>
    public PartInfo GetBaseInfoFromLDraw(string ldrawFilename)
    {
        PartInfo mappingFormLDraw = GetFirstMappingInfoFromLDraw(ldrawFilename);
        if (mappingFormLDraw != null)
            return GetMappingInfoFromStudioItemNo(mappingFormLDraw.baseStudioItemNo);
        return null;
    }

    /// <summary>
    /// Gives one entry per distinct LDraw id, with the first part seen winning. Parts whose model
    /// has no PartInfo get a synthetic custom-angle entry named after the part and described by the
    /// model.
    /// </summary>
    public List<PartInfo> GetCustomPreviewAngleListFromLDrawPartsList(List<LDrawPart> partsList)
    {
        var infoList = new List<PartInfo>();
        var hash = new HashSet<string>();
        foreach (var part in partsList)
        {
            PartInfo info = part.Model.PartInfo;
            if (info == null)
            {
                info = GetCustomPreviewAngleFromLDrawItemNo(part.PartName);
                info.description = part.Model.Description;
            }
            if (!hash.Contains(info.ldrawItemNo))
            {
                hash.Add(info.ldrawItemNo);
                infoList.Add(info);
            }
        }
        return infoList;
    }

    public PartInfo GetFirstMappingInfoFromLDraw(string ldrawItemNo)
    {
        return GetFirstMappingInfoFromLDrawLower(ldrawItemNo.ToLower());
    }

    public List<PartInfo> GetMappingInfoFromBLItemKey(string blItemKey)
    {
        List<PartInfo> mappingFormLDraw;
        return mappingsMapFromBLItemKey.TryGetValue(blItemKey.ToLower(), out mappingFormLDraw) ? mappingFormLDraw : null;
    }

    public List<PartInfo> GetMappingInfoFromBLItemNo(string blItemNo)
    {
        List<PartInfo> infos;
        if (mappingsMapFromBLItemNo.TryGetValue(blItemNo.ToLower(), out infos))
            return infos;

        return null;
    }

    public PartInfo GetFirstMappingInfoFromBLItemNo(string blItemNo)
    {
        List<PartInfo> infos;
        if (mappingsMapFromBLItemNo.TryGetValue(blItemNo.ToLower(), out infos) && infos.Count > 0)
            return infos[0];
        return null;
    }

    /// <summary>
    /// Converts through the BL item number table and returns the LDraw id of its index 0 entry,
    /// which is the highest studio number after a full load or the newest update row.
    /// </summary>
    public string GetLDrawItemNoFromBL(string blItemNo)
    {
        List<PartInfo> infos;
        if (mappingsMapFromBLItemNo.TryGetValue(blItemNo.ToLower(), out infos) && infos.Count > 0)
            return infos[0].ldrawItemNo;

        return null;
    }

    public PartInfo GetMappingInfoFromStudioItemNo(string studioItemNo)
    {
        PartInfo mapping;
        return mappingMap.TryGetValue(studioItemNo.ToLower(), out mapping) ? mapping : null;
    }

    #region Util
    public string GetBLItemNoFromLDrawLower(string ldrawItemNo)
    {
        List<PartInfo> mappingList;
        if (mappingsMapFromLDraw.TryGetValue(ldrawItemNo, out mappingList))
            if (mappingList.Count > 0)
                return mappingList[0].blItemNo;
        return null;
    }

    public string GetBLItemNoFromLDraw(string ldrawItemNo)
    {
        return GetBLItemNoFromLDrawLower(ldrawItemNo.ToLower());
    }

    /// <summary>
    /// Returns an empty string instead of null when no mapping exists, so callers can show the
    /// result directly.
    /// </summary>
    public string GetBLDescriptionFromLDrawItemNo(string ldrawItemNo)
    {
        List<PartInfo> mappingList;
        if (mappingsMapFromLDraw.TryGetValue(ldrawItemNo.ToLower(), out mappingList))
            if (mappingList.Count > 0)
                return mappingList[0].description;

        return "";
    }

    public string GenerateKeyForCategoryItem(int categoryIndex, int categorySubIndex)
    {
        return categoryIndex + "_" + categorySubIndex;
    }

    /// <summary>
    /// True only when the file is a .dat that is not the primary LDraw file of its BL item, and
    /// whose steps hold nothing but comments plus exactly one part that maps back to that same BL
    /// item.
    /// </summary>
    public bool CanRemovedInEmbeddingFile(LDrawModel model)
    {
        var lower = model.FileName.ToLower();
        if (!lower.EndsWith(".dat"))
            return false;

        // Without a BL mapping the file name minus ".dat" is used as the item number; for example,
        // "abc.dat" becomes "abc".
        var itemNo = GetBLItemNoFromLDraw(lower);
        if (itemNo == null)
        {
            itemNo = lower.Substring(0, lower.Length - 4);
            if (itemNo == null)
                return false;
        }

        var ldrawItemNo = GetLDrawItemNoFromBL(itemNo);
        // If the file already is the primary LDraw file for the item, there is nothing to replace
        // it with.
        if (ldrawItemNo == null || ldrawItemNo == lower)
            return false;

        if (model.Steps == null)
            return false;
        var blItemNo = (string)null;
        // Any primitive other than a comment or a part rejects the model, as does a second part. A
        // model with no part at all leaves blItemNo null and falls through to false.
        foreach (var subModelPart in model.Steps)
            foreach (var subPrimitive in subModelPart.SubPrimitives)
                if (!(subPrimitive is LDrawComment))
                    if (subPrimitive is LDrawPart)
                    {
                        if (!String.IsNullOrEmpty(blItemNo))
                            return false;
                        var ldrawPart = subPrimitive as LDrawPart;
                        blItemNo = GetBLItemNoFromLDraw(ldrawPart.PartName.ToLower());
                        if (blItemNo == null)
                            return false;
                    }
                    else
                    {
                        return false;
                    }

        if (blItemNo != null && blItemNo.Equals(itemNo))
            return true;
        return false;
    }

    /// <summary>
    /// Picks the name a model is stored under when embedded. Non-.dat names come back lowercased,
    /// and unmapped BL-item models with no custom number use ModelName plus ".dat".
    /// </summary>
    public string GetEmbeddingFileName(LDrawModel model)
    {
        var lower = model.FileName.ToLower();
        if (!lower.EndsWith(".dat"))
            return lower;

        var itemNo = GetBLItemNoFromLDraw(lower);
        if (itemNo == null)
        {
            if (model.IsBLItem && String.IsNullOrEmpty(model.CustomBLItemNo))
                return model.ModelName + ".dat";
            itemNo = lower.Substring(0, lower.Length - 4);
            if (itemNo == null)
                return lower;
        }

        var ldrawItemNo = GetLDrawItemNoFromBL(itemNo);
        if (ldrawItemNo == null)
            return lower;
        // The primary LDraw file for a BL item, or a model that wraps exactly one instance of it,
        // is stored under the BL item number plus ".dat". Any other mapped .dat gets the "rename_"
        // prefix so it cannot clash with that name.
        if (ldrawItemNo == lower)
            return itemNo + ".dat";

        if (CanRemovedInEmbeddingFile(model))
            return itemNo + ".dat";

        return "rename_" + lower;
    }

    #endregion
    #endregion

    /// <summary>
    /// Reads the part definition table. With reset, every mapping table is recreated first. Without
    /// reset, rows are merged in so that they replace earlier rows with the same studio item
    /// number.
    /// </summary>
    public void loadMappingData(string mappingFilePath = null, bool reset = true)
    {
        if (mappingFilePath == null)
            mappingFilePath = _studioPathInfoManager.ApplicationDataDirectory + "StudioPartDefinition2.txt";

        if (reset)
        {
            mappingMap = new Dictionary<string, PartInfo>();
            mappingsMapFromLDraw = new Dictionary<string, List<PartInfo>>();
            mappingsMapFromLDD = new Dictionary<string, List<PartInfo>>();
            mappingsMapFromBLItemKey = new Dictionary<string, List<PartInfo>>();
            mappingsMapFromBLItemNo = new Dictionary<string, List<PartInfo>>();
            blCategoryIndexToPartInfo = new Dictionary<string, List<PartInfo>>();
            xpCategoryIndexToPartInfo = new Dictionary<string, List<PartInfo>>();
            easyCategoryIndexToPartInfo = new Dictionary<int, List<PartInfo>>();
            baseIdToPartInfoList = new Dictionary<string, List<PartInfo>>();
        }

        if (!_fileSystemService.FileExists(mappingFilePath))
        {
            Debug.Log("No Mapping File Exist: " + mappingFilePath);
            return;
        }

        var lines = _fileSystemService.ReadAllLines(mappingFilePath);
        // Starts at 1, so the first line is skipped as a header; rows that initWithLine rejects
        // are ignored.
        for (var i = 1; i < lines.Length; i++)
        {
            var partInfo = new PartInfo();
            if (partInfo.initWithLine(lines[i]))
            {
                List<PartInfo> list;

                PartInfo oldPartInfo;
                // An existing entry for this studio number is unlinked from the category and id
                // lists before the new row is registered, so lookups do not return the stale
                // entry.
                if (mappingMap.TryGetValue(partInfo.studioItemNo, out oldPartInfo))
                {
                    if (oldPartInfo.CachedBLCategoryKey != null)
                    {
                        if (blCategoryIndexToPartInfo.TryGetValue(oldPartInfo.CachedBLCategoryKey, out list))
                            list.Remove(oldPartInfo);
                        if (xpCategoryIndexToPartInfo.TryGetValue(oldPartInfo.CachedXPCategoryKey, out list))
                            list.Remove(oldPartInfo);
                        if (easyCategoryIndexToPartInfo.TryGetValue(oldPartInfo.easyCategoryIndex, out list))
                            list.Remove(oldPartInfo);
                    }

                    if (mappingsMapFromLDraw.TryGetValue(oldPartInfo.ldrawItemNo, out list))
                        list.Remove(oldPartInfo);
                    if (mappingsMapFromLDD.TryGetValue(oldPartInfo.lddItemNo, out list))
                        list.Remove(oldPartInfo);
                    if (mappingsMapFromBLItemKey.TryGetValue(oldPartInfo.blItemKey, out list))
                        list.Remove(oldPartInfo);
                    if (mappingsMapFromBLItemNo.TryGetValue(oldPartInfo.blItemNo, out list))
                        list.Remove(oldPartInfo);
                }

                // Category index 0 means the part is uncategorised, so it is left out of all three
                // category tables, including the XP and easy ones.
                if (partInfo.blCategoryIndex != 0)
                {
                    string key = GenerateKeyForCategoryItem(partInfo.blCategoryIndex, partInfo.blCategorySubIndex);
                    partInfo.CachedBLCategoryKey = key;
                    // Any equal entry is removed before the add, so the list holds the part once
                    // and at the end.
                    if (!blCategoryIndexToPartInfo.TryGetValue(key, out list))
                    {
                        list = new List<PartInfo>();
                        blCategoryIndexToPartInfo.Add(key, list);
                    }
                    else if (list.Contains(partInfo))
                    {
                        list.Remove(partInfo);
                    }

                    list.Add(partInfo);

                    key = GenerateKeyForCategoryItem(partInfo.xpCategoryIndex, partInfo.xpCategorySubIndex);
                    partInfo.CachedXPCategoryKey = key;
                    if (!xpCategoryIndexToPartInfo.TryGetValue(key, out list))
                    {
                        list = new List<PartInfo>();
                        xpCategoryIndexToPartInfo.Add(key, list);
                    }
                    else if (list.Contains(partInfo))
                    {
                        list.Remove(partInfo);
                    }

                    list.Add(partInfo);
                    // An easy category is recorded only for parts that already have a BL category.
                    if (partInfo.easyCategoryIndex != 0)
                    {
                        partInfo.CachedEasyCategoryKey = partInfo.easyCategoryIndex.ToString();
                        if (!easyCategoryIndexToPartInfo.TryGetValue(partInfo.easyCategoryIndex, out list))
                        {
                            list = new List<PartInfo>();
                            easyCategoryIndexToPartInfo.Add(partInfo.easyCategoryIndex, list);
                        }
                        else if (list.Contains(partInfo))
                        {
                            list.Remove(partInfo);
                        }

                        list.Add(partInfo);
                    }
                }

                mappingMap[partInfo.studioItemNo] = partInfo;

                // Only "o" rows feed all four reverse tables and the base-id groups. "fromldraw"
                // and "fromldd" rows add a single extra alias to the LDraw or LDD table and are
                // always appended.
                if (partInfo.option.Equals("o"))
                {
                    if (!String.IsNullOrEmpty(partInfo.blItemKey))
                    {
                        if (!mappingsMapFromBLItemKey.TryGetValue(partInfo.blItemKey, out list))
                        {
                            list = new List<PartInfo>();
                            mappingsMapFromBLItemKey[partInfo.blItemKey] = list;
                        }

                        // An update file inserts at the head of the list instead of
                        // appending, so the updated entry becomes index 0, the one returned by the
                        // "first mapping" lookups. A full load (reset) appends in file order and
                        // leaves ordering to the sort at the end of the method.
                        if (!reset)
                        {
                            if (list.Count > 0 && list[0] == oldPartInfo) list.RemoveAt(0);
                            list.Insert(0, partInfo);
                        }
                        else
                        {
                            list.Add(partInfo);
                        }
                    }

                    if (!String.IsNullOrEmpty(partInfo.blItemNo))
                    {
                        if (!mappingsMapFromBLItemNo.TryGetValue(partInfo.blItemNo, out list))
                        {
                            list = new List<PartInfo>();
                            mappingsMapFromBLItemNo[partInfo.blItemNo] = list;
                        }
                        if (!reset)
                        {
                            if (list.Count > 0 && list[0] == oldPartInfo) list.RemoveAt(0);
                            list.Insert(0, partInfo);
                        }
                        else
                        {
                            list.Add(partInfo);
                        }
                        // A part is grouped under its base studio number only when it has a BL
                        // item number.
                        List<PartInfo> baseIdPartInfoList;
                        if (!baseIdToPartInfoList.TryGetValue(partInfo.baseStudioItemNo, out baseIdPartInfoList))
                        {
                            baseIdPartInfoList = new List<PartInfo>();
                            baseIdToPartInfoList.Add(partInfo.baseStudioItemNo, baseIdPartInfoList);
                        }

                        baseIdPartInfoList.Add(partInfo);
                    }

                    if (!String.IsNullOrEmpty(partInfo.ldrawItemNo))
                    {
                        if (!mappingsMapFromLDraw.TryGetValue(partInfo.ldrawItemNo, out list))
                        {
                            list = new List<PartInfo>();
                            mappingsMapFromLDraw[partInfo.ldrawItemNo] = list;
                        }

                        if (!reset)
                        {
                            if (list.Count > 0 && list[0] == oldPartInfo) list.RemoveAt(0);
                            list.Insert(0, partInfo);
                        }
                        else
                        {
                            list.Add(partInfo);
                        }
                    }

                    if (!String.IsNullOrEmpty(partInfo.lddItemNo))
                    {
                        if (!mappingsMapFromLDD.TryGetValue(partInfo.lddItemNo, out list))
                        {
                            list = new List<PartInfo>();
                            mappingsMapFromLDD[partInfo.lddItemNo] = list;
                        }

                        if (!reset)
                        {
                            if (list.Count > 0 && list[0] == oldPartInfo) list.RemoveAt(0);
                            list.Insert(0, partInfo);
                        }
                        else
                        {
                            list.Add(partInfo);
                        }
                    }
                }
                else if (partInfo.option.Equals("fromldraw"))
                {
                    if (!mappingsMapFromLDraw.TryGetValue(partInfo.ldrawItemNo, out list))
                    {
                        list = new List<PartInfo>();
                        mappingsMapFromLDraw[partInfo.ldrawItemNo] = list;
                    }
                    list.Add(partInfo);
                }
                else if (partInfo.option.Equals("fromldd"))
                {
                    if (!mappingsMapFromLDD.TryGetValue(partInfo.lddItemNo, out list))
                    {
                        list = new List<PartInfo>();
                        mappingsMapFromLDD[partInfo.lddItemNo] = list;
                    }

                    list.Add(partInfo);
                }
            }
        }

        // Update merges return here so that the head insertions above stay at index 0. A full load
        // instead sorts every list by descending studioItemNo_Int; for example, 12 ends up ahead
        // of 7.
        if (!reset)
            return;
        foreach (var list in mappingsMapFromBLItemKey.Values)
            list.Sort((x, y) => y.studioItemNo_Int - x.studioItemNo_Int);

        foreach (var list in mappingsMapFromBLItemNo.Values)
            list.Sort((x, y) => y.studioItemNo_Int - x.studioItemNo_Int);

        foreach (var list in mappingsMapFromLDraw.Values)
            list.Sort((x, y) => y.studioItemNo_Int - x.studioItemNo_Int);

        foreach (var list in mappingsMapFromLDD.Values)
            list.Sort((x, y) => y.studioItemNo_Int - x.studioItemNo_Int);
    }

    /// <summary>
    /// Reads per-part render angle offsets from tab-separated rows. Column 0 is the studio item
    /// number and columns 2 to 4 are x, y and z; column 1 is not read.
    /// </summary>
    public void loadRenderRotationInfo(string mappingFilePath = null, bool reset = true)
    {
        if (mappingFilePath == null)
            mappingFilePath = _studioPathInfoManager.ApplicationDataDirectory + "renderRotationInfo.txt";

        // The existence check comes before the reset, so a missing file keeps the current angles
        // and user overrides.
        if (!_fileSystemService.FileExists(mappingFilePath))
        {
            Debug.Log("No renderRotationInfo File Exist: " + mappingFilePath);
            return;
        }

        if (reset)
        {
            foreach (var item in mappingMap)
                item.Value.ClearRenderAngleInfo();
            customPreviewAngleMapFromLDrawID.Clear();
            _isCustomPreviewAngleModified = false;
        }

        var lines = _fileSystemService.ReadAllLines(mappingFilePath);
        PartInfo partInfo;
        foreach (var line in lines)
        {
            var split = line.Split('\t');
            // Rows for unknown studio numbers are skipped. A row that fails to parse, including
            // one with too few columns, is logged and leaves that part's angle unchanged.
            if (mappingMap.TryGetValue(split[0], out partInfo))
                try
                {
                    partInfo.RenderAngleOffset = new Vector3(float.Parse(split[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(split[3], System.Globalization.CultureInfo.InvariantCulture), float.Parse(split[4], System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    Debug.Log(line);
                    Debug.LogException(ex);
                }
        }

        // A variant whose offset is still (0,0,0) inherits its base part's offset. For example, a
        // variant at zero whose base has (0,90,0) becomes (0,90,0), so an explicit zero on a
        // variant cannot be kept.
        foreach (var item in mappingMap)
            if (!item.Value.studioItemNo.Equals(item.Value.baseStudioItemNo) &&
                mappingMap.TryGetValue(item.Value.baseStudioItemNo, out partInfo))
                if (item.Value.RenderAngleOffset == Vector3.zero)
                    item.Value.RenderAngleOffset = partInfo.RenderAngleOffset;

        // User overrides are applied after the inherited angles so that they take precedence. This
        // file sits under the cached application data directory, not ApplicationDataDirectory.
        var customFilePath = System.IO.Path.Combine(StudioPath.CachedApplicationDataDirectory.Instance.Path, "customRenderRotationInfo.txt");
        if (_fileSystemService.FileExists(customFilePath))
        {
            lines = _fileSystemService.ReadAllLines(customFilePath);
            foreach (var line in lines)
            {
                var split = line.Split('\t');
                var id = split[0];
                // Overrides are matched by LDraw id to the first mapping. Ids with no mapping are
                // still kept in the map so the next save does not drop them.
                if ((partInfo = GetFirstMappingInfoFromLDraw(id)) != null)
                    try
                    {
                        partInfo.IsUsingCustomAngle = true;
                        // These values are parsed with the current culture, matching
                        // SaveCustomPreviewAngle, which formats them through string interpolation
                        // in the same culture.
                        partInfo.RenderAngleOffset = new Vector3(float.Parse(split[1]), float.Parse(split[2]),
                            float.Parse(split[3]));
                        customPreviewAngleMapFromLDrawID[id] = partInfo.RenderAngleOffset;
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(line);
                        Debug.LogException(ex);
                    }
                else
                    customPreviewAngleMapFromLDrawID[id] = new Vector3(float.Parse(split[1]), float.Parse(split[2]),
                        float.Parse(split[3]));
            }
        }
    }

    /// <summary>
    /// Rewrites the whole file from the map, one "id, x, y, z" line separated by tabs per entry,
    /// and clears the flag so a repeated call does nothing.
    /// </summary>
    private void SaveCustomPreviewAngle(string mappingFilePath = null)
    {
        if (!_isCustomPreviewAngleModified) return;
        if (mappingFilePath == null)
            mappingFilePath = System.IO.Path.Combine(StudioPath.CachedApplicationDataDirectory.Instance.Path, "customRenderRotationInfo.txt");
        var sb = new StringBuilder();
        foreach (var kv in customPreviewAngleMapFromLDrawID)
            sb.AppendLine($"{kv.Key}\t{kv.Value.x}\t{kv.Value.y}\t{kv.Value.z}");
        System.IO.File.WriteAllText(mappingFilePath, sb.ToString());
        _isCustomPreviewAngleModified = false;
    }

    /// <summary>
    /// Reads logo rotations from space-separated lines. Lines starting with "#" are skipped, column
    /// 0 is the studio item number and column 2 is the angle.
    /// </summary>
    public void loadLogoRotationInfo(string mappingFilePath = null)
    {
        if (mappingFilePath == null)
            mappingFilePath = _studioPathInfoManager.ApplicationDataDirectory + "LogoRotationInfo.txt";

        if (!_fileSystemService.FileExists(mappingFilePath))
        {
            Debug.Log("No Mapping File Exist");
            return;
        }

        var lines = _fileSystemService.ReadAllLines(mappingFilePath);

        PartInfo partInfo;
        for (var i = 0; i < lines.Length; i++)
            if (!lines[i].StartsWith("#"))
            {
                var splits = lines[i].Split(' ');

                if (mappingMap.TryGetValue(splits[0], out partInfo))
                    partInfo.logoRotation = float.Parse(splits[2], System.Globalization.CultureInfo.InvariantCulture);
            }

        // Unlike render angles, every variant copies its base part's logo rotation
        // unconditionally, overwriting any value read for the variant itself.
        foreach (var item in mappingMap)
            if (!item.Value.studioItemNo.Equals(item.Value.baseStudioItemNo) &&
                mappingMap.TryGetValue(item.Value.baseStudioItemNo, out partInfo))
                item.Value.logoRotation = partInfo.logoRotation;
    }

    /// <summary>
    /// The key is the item number and colour code joined by an underscore; for example, ("3001", 5)
    /// looks up "3001_5". Returns null when the key is absent.
    /// </summary>
    public ElementInfo getElementInfo(string blItemNo, int blColorCode)
    {
        ElementInfo elementInfo = null;
        if (!blItemToElementInfoDic.TryGetValue(blItemNo + "_" + blColorCode, out elementInfo))
            elementInfo = null;
        return elementInfo;
    }

    /// <summary>
    /// Reads a JSON array of objects whose elementId, blItemNo, blColorCode and weight fields are
    /// all stored as strings.
    /// </summary>
    public void loadElementInfo(string elementInfoFilePath = null, bool reset = true, bool overwirte = false)
    {
        if (reset)
        {
            blItemToElementInfoDic = new Dictionary<string, ElementInfo>();
            elementIDToElementInfoDic = new Dictionary<string, ElementInfo>();
        }

        if (elementInfoFilePath == null)
            elementInfoFilePath = _studioPathInfoManager.ApplicationDataDirectory + "elementInfoList.json";

        if (!_fileSystemService.FileExists(elementInfoFilePath))
        {
            Debug.Log("No ElementInfo File Exist: " + elementInfoFilePath);
            return;
        }

        ElementInfo elementInfo;
        var infoList = JArray.Parse(_fileSystemService.ReadAllText(elementInfoFilePath));
        for (var i = 0; i < infoList.Count; i++)
        {
            elementInfo = new ElementInfo();
            elementInfo.elementId = infoList[i]["elementId"].ToString();
            elementInfo.blItemNo = infoList[i]["blItemNo"].ToString();
            elementInfo.blColorCode = infoList[i]["blColorCode"].ToString();
            elementInfo.weight = infoList[i]["weight"].ToString();

            var key = elementInfo.blItemNo + "_" + elementInfo.blColorCode;
            try
            {
                // Keeps the higher numeric elementId per item and colour unless overwrite is set;
                // for example, an existing 100 gives way to a new 250. When either id is not a
                // number, the catch stores the new entry.
                if (!blItemToElementInfoDic.ContainsKey(key) ||
                    int.Parse(blItemToElementInfoDic[key].elementId) < int.Parse(elementInfo.elementId) || overwirte)
                    blItemToElementInfoDic[key] = elementInfo;
            }
            catch
            {
                blItemToElementInfoDic[key] = elementInfo;
            }

            // The element id table always takes the last record read for an id.
            elementIDToElementInfoDic[elementInfo.elementId] = elementInfo;
        }
    }

    public void Dispose()
    {
        // Clears the static reference unconditionally, so a call to Instance made after disposal
        // returns null.
        Instance = null;
    }

}
