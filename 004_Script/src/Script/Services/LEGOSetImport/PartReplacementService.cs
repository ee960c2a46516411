/*
 * Finds replacement candidates for set parts that could not be matched. PartReplacementOption is a
 * value type describing one candidate, with image and catalog URLs derived from its fields.
 * PartReplacementService sends one batched relationship request for all missing items, then loads
 * the custom-part catalog once and caches it. For each item it builds a suggested list (the exact
 * custom part first, then relationship-derived and pattern-stripped candidates) and a copy of
 * every custom part recolored to that item. The cache must be loaded before any lookup, because
 * the lookup helpers dereference it with the null-forgiving operator.
 */
#nullable enable

using Script.BLObjects;
using Cysharp.Threading.Tasks;

using Newtonsoft.Json;

using NUnit.Framework;

using Script.Services.Mapping;
using Script.Supports;

using Studio.NorveVik;
using Studio.NorveVik.API;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Catalog;

using Types = Studio.NorveVik.Enums.Catalog.ItemRelationshipType;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// One entry per missing item, at the same index as that item in the input list.
    /// </summary>
    public struct PartReplacementList
    {
        public IReadOnlyList<PartReplacementOption> SuggestedParts { get; set; }
        public IReadOnlyList<PartReplacementOption> AllCustomParts { get; set; }
    }
    
    /// <summary>
    /// Value semantics matter here: copies taken from the cache can be recolored without changing
    /// the cached entries. Equality and hashing cover the same six stored properties.
    /// </summary>
    public struct PartReplacementOption : IEquatable<PartReplacementOption>
    {
        private const string k_ImageURLFormat = "https://img.privinex.com/ItemImage/PN/{0}/{1}.png";
        private const string k_ImageURLForCustomPartsFormat = "CustomParts://LDrawPartName={0}&LDrawColorCode={1}";
        private const string k_CatalogURLFormat = "https://www.privinex.com/v2/catalog/catalogitem.page?P={0}";

        public string LDrawFileName { get; set; }
        public int LDrawColorCodeForPreview { get; set; }

        public string PriviNexItemNumber { get; set; }
        public int BLColorIDForPreview { get; set; }

        public string Description { get; set; }

        public bool IsCustomPart { get; set; }
        
        /// <summary>
        /// Custom parts always use the custom-part scheme built from the file name and color code.
        /// Other parts get an empty URL when the item number is missing or the color ID is 0;
        /// otherwise the URL is formatted with the color ID first and the item number second.
        /// </summary>
        public string ImageURL => IsCustomPart ? string.Format(k_ImageURLForCustomPartsFormat, LDrawFileName, LDrawColorCodeForPreview) 
                 : string.IsNullOrEmpty(PriviNexItemNumber) || BLColorIDForPreview == 0 ? string.Empty 
                 : string.Format(k_ImageURLFormat, BLColorIDForPreview, PriviNexItemNumber);
        public string CatalogURL => string.IsNullOrEmpty(PriviNexItemNumber) ? string.Empty : string.Format(k_CatalogURLFormat, PriviNexItemNumber);

        public bool Equals(PartReplacementOption other)
        {
            return LDrawFileName == other.LDrawFileName && LDrawColorCodeForPreview == other.LDrawColorCodeForPreview && PriviNexItemNumber == other.PriviNexItemNumber && BLColorIDForPreview == other.BLColorIDForPreview && Description == other.Description && IsCustomPart == other.IsCustomPart;
        }

        public override bool Equals(object obj)
        {
            return obj is PartReplacementOption other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(LDrawFileName, LDrawColorCodeForPreview, PriviNexItemNumber, BLColorIDForPreview, Description, IsCustomPart);
        }

        public override string ToString() {
            // Newtonsoft serializes the public getters too, so the JSON includes ImageURL and
            // CatalogURL alongside the stored fields.
            return JsonConvert.SerializeObject(this);
        }
    }

    public class PartReplacementService : IPartReplacementService
    {
        /// <summary>
        /// The same relationship types are requested for every item in the batch.
        /// </summary>
        private static readonly Types[] s_ItemRelationshipTypes = {
            Types.PriviNex.PartIntoParts, 
            Types.PriviNex.PartIntoSpareParts,
            Types.PriviNex.PartOutToAlternate,
            Types.PriviNex.PartOutToCounterpart,
            Types.PriviNex.PartOutToPattern,
            Types.PriviNex.ComplementaryPart,
        };

        /// <summary>
        /// Both cache fields are assigned together at the end of LoadCustomParts and stay null
        /// until then. The dictionary maps an item number to an index in _customPartsData.
        /// </summary>
        private Dictionary<string, int>? _blItemNumberToCustomPartDataIndex;
        private List<PartReplacementOption>? _customPartsData;
        
        private readonly IItemRelationshipAPI _itemRelationshipAPI;
        private readonly IPartInfoMapper _partInfoMapper;
        private readonly ICustomPartService _customPartService;
        private readonly IBrickMetaInfoManager _brickMetaInfoManager;
        private readonly IColorLibrary _colorLibrary;
        /// <summary>
        /// The memoized load task lets concurrent first callers await a single load instead of
        /// starting several.
        /// </summary>
        private Task? _loadCustomPartsTask;

        public int DefaultFallbackColor { get; }
        /// <summary>
        /// Every cached custom part is previewed in this color until a copy is recolored for a
        /// specific item.
        /// </summary>
        public int DefaultCustomPartColor { get; } = 1;
        
        public PartReplacementService(IItemRelationshipAPI itemRelationshipAPI, IPartInfoMapper partInfoMapper, 
                                      ICustomPartService customPartService, IBrickMetaInfoManager brickMetaInfoManager, IColorLibrary colorLibrary)
        {
            _itemRelationshipAPI = itemRelationshipAPI;
            _partInfoMapper = partInfoMapper;
            _customPartService = customPartService;
            _brickMetaInfoManager = brickMetaInfoManager;
            _colorLibrary = colorLibrary;
        }

        /// <summary>
        /// The order of steps matters. Building the request throws if any item lacks a number, and
        /// cancellation is only checked once the API call has returned. The custom-part cache must
        /// be loaded before the loop, because both per-item helpers read it.
        /// </summary>
        public async UniTask<PartReplacementList[]> GetPartReplacementOptionsAsync(IReadOnlyList<LEGOSetPartInfo> missingItems,
                                                                                   CancellationToken cancellationToken)
        {
            ItemRequest[] requestArray = GetItemRequestArray(missingItems);
            ItemRelationshipList[] relationshipLists = await _itemRelationshipAPI.GetItemRelationshipsAsync(requestArray, s_ItemRelationshipTypes);
            cancellationToken.ThrowIfCancellationRequested();

            PartReplacementList[] results = new PartReplacementList[missingItems.Count];

            // Awaited before the loop, since TryGetCustomPartForBLItemNo and
            // GetCustomPartsDataForMissingPart would otherwise dereference null caches.
            await GetCachedCustomPartsList();

            List<UniTask> outTasks = new List<UniTask>();
            for (int i = 0; i < requestArray.Length && i < results.Length; ++i) {
		        LEGOSetPartInfo missingItem = missingItems[i];
		        ItemRequest request = requestArray[i];
                // results[i] holds the same list object that the candidate methods add to. Neither
                // of those methods awaits anything, so each runs to completion when called, and
                // the final order is: exact custom part, relationship candidates, then the pattern
                // candidate.
                List<PartReplacementOption> suggestedReplacements = GetSuggestedReplacementOptions(missingItem, relationshipLists, request, outTasks, cancellationToken);
                results[i].SuggestedParts = suggestedReplacements;
                results[i].AllCustomParts = GetCustomPartsDataForMissingPart(missingItem);
            }
            
            // Cancellation is checked again after all candidate work finishes, so a cancelled call
            // throws rather than returning results.
            await UniTask.WhenAll(outTasks);
            cancellationToken.ThrowIfCancellationRequested();
            return results;
        }

        /// <summary>
        /// Each cached option is copied as a struct and given this item's color ID and color code.
        /// The cache keeps its default color.
        /// </summary>
        private List<PartReplacementOption> GetCustomPartsDataForMissingPart(LEGOSetPartInfo missingItem)
        {
            List<PartReplacementOption> results = new List<PartReplacementOption>();
            
            for (int i = 0; i < _customPartsData!.Count; ++i) {
                var customPart = _customPartsData![i];
                customPart.BLColorIDForPreview = missingItem.BLColorID;
                customPart.LDrawColorCodeForPreview = missingItem.LDrawColorID;
                results.Add(customPart);
            }

            return results;
        }
        
        private static ItemRequest[] GetItemRequestArray(IReadOnlyList<LEGOSetPartInfo> missingItems)
        {
            ItemRequest[] items = new ItemRequest[missingItems.Count];
            for (int i = 0; i < missingItems.Count; ++i)
            {
                LEGOSetPartInfo missingItem = missingItems[i];
                if (string.IsNullOrEmpty(missingItem.BLItemNumber))
                {
                    // One item without a PriviNex number fails the whole request before any API
                    // call.
                    throw new StudioWebServiceException($"Item {missingItem} has no BLItemNumber.");
                }

                // Requests are built in input order, so index i in the relationship request
                // matches missingItems[i].
                items[i] = new ItemRequest { ItemNumber = missingItem.BLItemNumber,
                                             Type = missingItem.ItemType };
            }

            return items;
        }
        
        private List<PartReplacementOption> GetSuggestedReplacementOptions(LEGOSetPartInfo missingItem, IReadOnlyList<ItemRelationshipList> relationshipLists,
                                                                           ItemRequest itemRequest, List<UniTask> outTasks, CancellationToken cancellationToken)
        {
            List<PartReplacementOption> results = new();
            // add modified parts first because they're most preferred
            if (TryGetCustomPartForBLItemNo(missingItem.BLItemNumber, out PartReplacementOption customPart, missingItem.BLColorID))
            {
                results.Add(customPart);
            }

            // An item with no matching relationship list still gets the exact custom part and the
            // pattern candidate.
            if (relationshipLists.TryGetRelationshipList(itemRequest, out ItemRelationshipList relationshipList))
            {
                outTasks.Add(GetReplacementOptionsFromRelationshipList(missingItem, relationshipList, results, cancellationToken));
            }
            
            outTasks.Add(GetReplacementOptionFromPatternPart(missingItem, results, cancellationToken));
            return results;
        }

        private async UniTask GetReplacementOptionFromPatternPart(LEGOSetPartInfo missingItem, List<PartReplacementOption> results,
                                                                  CancellationToken cancellationToken)
        {
            if (!LEGOSetUtility.TryGetNonPatternBLItemNo(missingItem.BLItemNumber, out string nonPatternBLItemNumber))
            {
                // if there is no pattern reference, we won't have anything to substitute with (every BL item is on LDraw)
                return;
            }
            
            var replacementBLItemPartInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(nonPatternBLItemNumber);
            // The stripped number is used directly only if it maps to an official part. Otherwise
            // the three listed numbers fall back to the mapping for "3626", which the NUnit
            // assertion requires to exist. Any other number falls back to a custom part with that
            // number, and if there is none, no candidate is added.
            if (replacementBLItemPartInfo == null || !replacementBLItemPartInfo.IsOfficialPart) {
                if (nonPatternBLItemNumber is "3626a" or "3626b" or "3626c") {
                    replacementBLItemPartInfo =
                        _partInfoMapper.GetFirstMappingInfoFromBLItemNo("3626");
                    Assert.IsNotNull(replacementBLItemPartInfo);
                } else if (TryGetCustomPartForBLItemNo(nonPatternBLItemNumber, out PartReplacementOption customPart, missingItem.BLColorID)) {
                    lock (results) {
                        results.Add(customPart);
                    }

                    return;
                } else {
                    return;
                }
            }

            lock (results) {
                // The candidate carries the missing item's colors so that its preview matches the
                // part it replaces.
                results.Add(new PartReplacementOption { PriviNexItemNumber = replacementBLItemPartInfo.blItemNo, LDrawFileName = replacementBLItemPartInfo.ldrawItemNo, Description = replacementBLItemPartInfo.description, BLColorIDForPreview = missingItem.BLColorID, LDrawColorCodeForPreview = missingItem.LDrawColorID, IsCustomPart = false });
            }
        }

        private async UniTask GetReplacementOptionsFromRelationshipList(LEGOSetPartInfo missingItem, ItemRelationshipList relationshipList,
                                                                        List<PartReplacementOption> results, CancellationToken cancellationToken)
        {
            // Every related item across all relationship entries is considered. One that maps to
            // an official part uses that part's file name; otherwise a custom part with the
            // related number supplies the file name; otherwise the item is skipped.
            foreach (ItemRelationshipEntry entry in relationshipList.Relationships)
            {
                foreach (CatalogItemBasic relatedItem in entry.RelatedItems)
                {
                    var partInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(relatedItem.ItemNumber);
                    string ldrawItemNo = partInfo is { IsOfficialPart: true } ? partInfo.ldrawItemNo : null;
                    bool isCustomPart = false;

                    if (string.IsNullOrEmpty(ldrawItemNo))
                    {
                        // Called without a color, but only the file name is taken from the result;
                        // the colors come from the missing item below.
                        if(!TryGetCustomPartForBLItemNo(relatedItem.ItemNumber, out PartReplacementOption customPart))
                        {
                            continue;
                        }

                        ldrawItemNo = customPart.LDrawFileName;
                        isCustomPart = true;
                    }

                    lock (results) {
                        // The item number stored here is always the related item's, even when the
                        // file name came from a custom part.
                        results.Add(new PartReplacementOption { PriviNexItemNumber = relatedItem.ItemNumber, LDrawFileName = ldrawItemNo, Description = relatedItem.ItemName, BLColorIDForPreview = missingItem.BLColorID, LDrawColorCodeForPreview = missingItem.LDrawColorID, IsCustomPart = isCustomPart }); 
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy of the cached option, recolored with the given color ID and the color
        /// library's matching code; the default color is 0. The cache must already be loaded.
        /// </summary>
        private bool TryGetCustomPartForBLItemNo(string blItemNo, out PartReplacementOption customPart, int color = 0)
        {
            if (_blItemNumberToCustomPartDataIndex!.TryGetValue(blItemNo, out int index))
            {
                customPart = _customPartsData![index];
                customPart.BLColorIDForPreview = color;
                customPart.LDrawColorCodeForPreview = _colorLibrary.GetLDrawColorCodeFromBLId(color);
                return true;
            }

            customPart = default;
            return false;
        }

        /// <summary>
        /// The first call starts the load and stores its task, and later or concurrent calls await
        /// the same task. Once the data is set, the cached list is returned directly without
        /// awaiting.
        /// </summary>
        private async UniTask<List<PartReplacementOption>> GetCachedCustomPartsList()
        {
	        if (_customPartsData == null) {
		        _loadCustomPartsTask ??= LoadCustomParts();
		        await _loadCustomPartsTask;
	        }

	        return _customPartsData;
        }

        /// <summary>
        /// All custom-part headers are read concurrently. The method then waits for every model's
        /// meta info, and only after that builds the option list in path order along with the
        /// number-to-index map. Both caches are assigned only after the list is fully built.
        /// </summary>
        private async Task LoadCustomParts()
        {
            List<PartReplacementOption> customPartsData = new();
            Dictionary<string, int> blItemNumberToCustomPartIndex = new();
            List<string> customPartPathList = _customPartService.GetCustomPartsPathList();
            UniTask<LDrawModel>[] tasks = new UniTask<LDrawModel>[customPartPathList.Count];
            for (int i = 0; i < customPartPathList.Count; i++)
            {
                var task = _customPartService.ReadCustomPartHeaderAsync(customPartPathList[i]);
                tasks[i] = task;
            }

            // WhenAll keeps task order, so modelsWithHeaderInformation[index] corresponds to
            // customPartPathList[index].
            LDrawModel[] modelsWithHeaderInformation = await UniTask.WhenAll(tasks);

            // wait for all meta info to finish loading since LDrawPartOptions.ImageUrl returns null otherwise
            List<UniTask> outTasks = new List<UniTask>();
            foreach (var customPart in modelsWithHeaderInformation) {
                var blItemNo = customPart.ModelNameWOExt;
                // WaitUntil polls the predicate until it returns true, so this await finishes only
                // after every model's meta info reports loaded.
                outTasks.Add(UniTask.WaitUntil(() => _brickMetaInfoManager.IsBrickMetaInfoLoaded(blItemNo)));
            }
            await UniTask.WhenAll(outTasks);

            for (var index = 0; index < modelsWithHeaderInformation.Length; index++)
            {
                LDrawModel model = modelsWithHeaderInformation[index];
                var blItemNo = model.ModelNameWOExt;

                // The first file with a given model name claims the index, and a later file with
                // the same name takes it over only if it has a non-empty CustomBLItemNo. For
                // example, files at 0 (without one) and 1 (with one) map to 1. Every file is added
                // to the list either way.
                if (!blItemNumberToCustomPartIndex.ContainsKey(blItemNo) || !string.IsNullOrEmpty(model.CustomBLItemNo)) {
                    blItemNumberToCustomPartIndex[blItemNo] = customPartsData.Count;
                }

                BLBrickMetaInfo metaInfo = _brickMetaInfoManager.GetMetaInfo(blItemNo);  
                // The model name is kept as the item number only when all three dimensions are
                // known. Otherwise it is left empty, which leaves CatalogURL empty for that part.
                bool haveDimensions = metaInfo is not null && metaInfo.DimX is not null && metaInfo.DimY is not null && metaInfo.DimZ is not null;

                int colorID = DefaultCustomPartColor;
                int ldrawColorCode = _colorLibrary.GetLDrawColorCodeFromBLId(colorID);

                var file = new PartReplacementOption()
                {
                    LDrawFileName = Path.GetFileName(customPartPathList[index]),
                    Description = model.Description,
                    PriviNexItemNumber = haveDimensions ? blItemNo : string.Empty,
                    BLColorIDForPreview = colorID,
                    LDrawColorCodeForPreview = ldrawColorCode,
                    IsCustomPart = true
                };
                
                customPartsData.Add(file);
            }
            
            _customPartsData = customPartsData;
            _blItemNumberToCustomPartDataIndex = blItemNumberToCustomPartIndex;
        }
    }
}
