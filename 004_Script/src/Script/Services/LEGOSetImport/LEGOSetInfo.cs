using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Script.Services.Mapping;
using Script.Supports;
using Studio.NorveVik;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Affiliate;
using Studio.LEGOAPI;
using Studio.LEGOAPI.Models;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// Display data for one set plus the raw subset it came from, which part lookups need later.
    /// </summary>
    public class LEGOSetInfo
    {
        public string SetNumber { get; set; }
        public string SetName { get; set; }
        public int ReleaseYear { get; set; }
        public string MainImageURL { get; set; }
        public string InstructionImageURL { get; set; }
        public string BoxImageURL { get; set; }

        /// <summary>
        /// Used as an identity relation for the raw Data of the set,
        /// meaning you can get all the data related to the subset information of the model
        /// using this as a reference point
        /// </summary>
        public Subset SubsetInfo { get; set; }
    }

    public class LEGOSetInfoService : ILEGOSetInfoService
    {
        
        // Format parameters: Minifigure Number
        public const string MinifigureCatalogURLTemplate = "https://www.privinex.com/v2/catalog/catalogitem.page?M={0}";
        
        // Format parameters: Minifigure Number
        public const string MinifigureImageURLTemplate = "https://img.privinex.com/ItemImage/MN/0/{0}.png";
        
        // Format parameters: Part Number, Color ID
        public const string PartCatalogURLTemplate = "https://www.privinex.com/v2/catalog/catalogitem.page?P={0}&C={1}";
        
        // Format parameters: Part Number, Color ID
        public const string PartImageURLTemplate = "https://img.privinex.com/ItemImage/PN/{1}/{0}.png";
        
        // Format parameters: LEGO Set Number
        public const string BoxImageURLTemplate = "https://img.privinex.com/ItemImage/ON/0/{0}.png";
        
        // Format parameters: LEGO Set Number
        public const string InstructionImageURLTemplate = "https://img.privinex.com/ItemImage/IN/0/{0}.png";

        // This substring is used to determine if a part is undetermined or not
        public const string UndeterminedPartSubString = "Undetermined Type";
        
        private readonly IAffiliateAPI _affiliateAPI;
        private readonly IBuildingInstructionAPI _buildingInstructionAPI;
        private readonly IColorLibrary _colorLibrary;
        private readonly IPartInfoMapper _partInfoMapper;
        
        
        public LEGOSetInfoService(IAffiliateAPI affiliateAPI, IBuildingInstructionAPI buildingInstructionAPI,
                                    IColorLibrary colorLibrary, IPartInfoMapper partInfoMapper)
        {
            _affiliateAPI = affiliateAPI;
            _buildingInstructionAPI = buildingInstructionAPI;
            _colorLibrary = colorLibrary;
            _partInfoMapper = partInfoMapper;
        }


        /// <summary>
        /// Returns <see cref="LEGOSetInfo"/> for the given set numbers
        /// </summary>
        /// <param name="setNumbers"> An array of set numbers.</param>
        /// <returns>Returns <see cref="LEGOSetInfo"/> for the given set numbers</returns>
        public async UniTask<LEGOSetInfo[]> GetSetInfoAsync(string[] setNumbers, CancellationToken cancellationToken)
        {
            // Stickers, minifigures, subsets and counterparts are all requested so the part-out
            // options can filter them later instead of re-fetching.
            var subsets = await _affiliateAPI.GetSubsetInfoAsync(ItemRequest.FromItemNumberArray(setNumbers), 
                includeSticker: true, includeMinifigures: true, includeSubsets: true, includeCounterpart: true);
            
            // Cancellation is only checked after the request returns; the request itself cannot be
            // stopped.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // Any count mismatch fails the whole call; the message lists only numbers missing from
            // the reply, so a reply with duplicate ids can name none.
            if (subsets == null || subsets.Length != setNumbers.Length)
            {
                throw new StudioWebServiceException(
                        $"Sets {string.Join(",", setNumbers.Where(s => subsets == null || !subsets.Any(subset => subset.Id == s)))} not found in PriviNex database.");
            }

            var data = new LEGOSetInfo[subsets.Length];

            for (int i = 0; i < data.Length; i++)
            {
                var subset = subsets[i];

                // The preview image comes without a scheme, so https is prefixed.
                var previewImageURL = "https:" + subset.PreviewImage;
                var boxImageURL = string.Format(BoxImageURLTemplate, subset.Id);
                var instructionImageURL = string.Format(InstructionImageURLTemplate, subset.Id);

                data[i] = new LEGOSetInfo
                {
                    SetNumber = subset.Id,
                    SetName = subset.Name,
                    MainImageURL = previewImageURL,
                    BoxImageURL = boxImageURL,
                    InstructionImageURL = instructionImageURL,
                    ReleaseYear = subset.ReleaseYear,
                    SubsetInfo = subset
                };
            }

            return data;
        }

        /// <summary>
        /// Returns <see cref="ItemPhysicalInfo"/> for the given set numbers
        /// </summary>
        /// <param name="setNumbers"> An array of set numbers.</param>
        /// <returns>Returns <see cref="ItemPhysicalInfo"/> for the given set numbers</returns>
        public async UniTask<ItemPhysicalInfo[]> GetSetPhysicalInfoAsync(string[] setNumbers, CancellationToken cancellationToken)
        {
            var data = await _affiliateAPI.GetItemsPhysicalDataAsync(ItemRequest.FromItemNumberArray(setNumbers));
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            
            if (data == null || data.Length != setNumbers.Length)
            {
                throw new StudioWebServiceException(
                        $"Physical info for sets {string.Join(",", setNumbers.Where(s => data == null || !data.Any(i => i.ItemNumber == s)))} not found in PriviNex database.");
            }

            return data;
        }

        public async UniTask<IReadOnlyList<BuildingInstructionFile>> GetBuildingInstructionsAsync(string setNumber, CancellationToken cancellationToken)
        {
            // Instructions are looked up by the base number, with the rest of the split set number
            // discarded.
            if (!LEGOSetUtility.SplitSetNumber(setNumber, out var baseSetNumber, out _))
                throw new ArgumentException("Invalid set number", nameof(setNumber));

            var data = await _buildingInstructionAPI.GetBuildingInstructionFileInfo(baseSetNumber);
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            
            return data;
        }


        /// <summary>
        /// Merges entries with the same item and color into one, summing quantities across
        /// minifigures and subsets.
        /// </summary>
        public IReadOnlyList<LEGOSetPartInfo> GetPartsForSubset(Subset subset, LEGOSetPartOutOptions options)
        {
            var partQuantities = new Dictionary<string, LEGOSetPartInfo>();
            
            foreach (LEGOSetEnumerationResult enumResult in LEGOSetUtility.EnumerateSubsetInfo(subset, options, _partInfoMapper))
            {
                SubsetItem item = enumResult.Item;
                // Key joins item number and color, e.g. item 3001 in color 5 gives "3001___5".
                var key = string.Format("{0}___{1}", item.Item.ItemNumber, item.ColorId);
                if (partQuantities.TryGetValue(key, out var entry))
                {
                    // Only the quantity is updated; every other field comes from the first
                    // occurrence.
                    entry.Quantity += enumResult.TotalQuantity;
                }
                else
                {
                    var partInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(item.Item.ItemNumber);
                    // Only official mappings count; an unofficial one leaves the model empty, so
                    // the part is treated as missing on import.
                    var ldrawItemNumber = partInfo is { IsOfficialPart: true } ? partInfo.ldrawItemNo : null;
                    
                    var ldrawColorId = _colorLibrary.GetLDrawColorCodeFromBLId(item.ColorId);
                    // A negative LDraw code means no color match, leaving the color name null.
                    var studioColor = ldrawColorId >= 0 ? _colorLibrary.GetStudioColorForLDrawCode(ldrawColorId) : null;
                    
                    var qty = enumResult.TotalQuantity;
                    // Minifigures use their own image and catalog links, which take no color.
                    var imageURL = item.Item.Type.Equals(BLItemType.Minifig.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            ? string.Format(MinifigureImageURLTemplate, item.Item.ItemNumber)
                            : string.Format(PartImageURLTemplate, item.Item.ItemNumber, item.ColorId);
                    
                    var catalogURL = item.Item.Type.Equals(BLItemType.Minifig.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            ? string.Format(MinifigureCatalogURLTemplate, item.Item.ItemNumber)
                            : string.Format(PartCatalogURLTemplate, item.Item.ItemNumber, item.ColorId);
                    
                    // Unknown item types fall back to Part.
                    if (!Enum.TryParse<BLItemType>(item.Item.Type, true, out var outItemType))
                    {
                        outItemType = BLItemType.Part;
                    }
                    
                    var isUndetermined = item.Item.Name.Contains(UndeterminedPartSubString);
                    
                    // BL returns the part names as HTML encoded here it's unnecessary, but it is required when applying it to the bucket item
                    var partDescription = System.Net.WebUtility.HtmlDecode(item.Item.Name);
                    partQuantities.Add(key, new LEGOSetPartInfo
                    {
                        BLItemNumber = item.Item.ItemNumber, LDrawItemNumber = ldrawItemNumber,
                        PartDescription = partDescription, ItemType = outItemType, IsSticker = enumResult.IsSticker,
                        ColorName = studioColor?.ColorName,
                        BLColorID = item.ColorId, LDrawColorID = ldrawColorId, Quantity = qty, ImageURL = imageURL,
                        CatalogURL = catalogURL, IsUndetermined = isUndetermined
                    });
                }
            }

            return partQuantities.Values.ToArray();
        }

        /// <summary>
        ///This function will return the number of parts in a subset based on the LEGOSetPartOutOptions.
        /// This should return the same value that is returned in GetPartsForSubset when options are the same, 
        /// </summary>
        /// <param name="subset"> The SubsetInfo needing the number of parts after a part out. </param>
        /// <param name="options"> The LEGOSetPartOutOptions that need to be applied. </param>
        /// <returns>Number of Parts after a part out with LEGOSetPartOutOptions applied</returns>
        public int GetPartCountForSubset(Subset subset, LEGOSetPartOutOptions options)
        {
            int count = 0;

            foreach (LEGOSetEnumerationResult enumResult in LEGOSetUtility.EnumerateSubsetInfo(subset, options, _partInfoMapper))
            {
                count += enumResult.TotalQuantity;
            }

            return count;
        }
    }
}
