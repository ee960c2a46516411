/*
 * Turns a model, a list of placed parts, or a ready part-count map into a wanted list of BL part
 * entries. Models and user-level submodels are first expanded into single parts and counted per
 * part. Each counted part is then mapped to a BL item number and a BL color. Parts that cannot be
 * mapped are left out and only counted, and that count is stored on the list.
 */
using Script.DataModels;
using Script.Services.Mapping;
using Script.Supports;
using System.Collections.Generic;

namespace Script.Services.WantedLists
{
    public class WantedListConverter : IWantedListConverter
    {
        private readonly IColorLibrary _colorLibrary;
        private readonly IPartInfoMapper _partInfoMapper;

        public WantedListConverter(IColorLibrary colorLibrary, IPartInfoMapper partInfoMapper)
        {
            _colorLibrary = colorLibrary;
            _partInfoMapper = partInfoMapper;
        }

        public DataModels.WantedList ConvertToWantedList(LDrawModel model, string name)
        {
            return ConvertFlattenedPartsToWantedList(ModelInfoWindow.partsoutModel(model), name);
        }

        public DataModels.WantedList ConvertToWantedList(List<LDrawPart> parts, string name)
        {
            var flattenedParts = new List<LDrawPart>();
            foreach (var part in parts)
            {
                // A part that is itself a user-level submodel is replaced by the parts it
                // contains; any other part is kept as it is.
                if (part.Model.IsUserLevelSubModel)
                    flattenedParts.AddRange(ModelInfoWindow.partsoutModel(part.Model));
                else
                    flattenedParts.Add(part);
            }

            return ConvertFlattenedPartsToWantedList(flattenedParts, name);
        }

        private DataModels.WantedList ConvertFlattenedPartsToWantedList(List<LDrawPart> parts, string name)
        {
            var partCounts = ModelInfoWindow.calculateQtyOfPart(parts);
            return ConvertToWantedList(partCounts, name);
        }

        public DataModels.WantedList ConvertToWantedList(Dictionary<LDrawPart, int> partQuantities, string name)
        {
            var items = GenerateWantedItems(partQuantities, out var unknownCount);
            return new DataModels.WantedList
            {
                Name = name,
                NumberOfUnknownItems = unknownCount,
                Items = items
            };
        }

        private List<WantedItem> GenerateWantedItems(Dictionary<LDrawPart, int> modelPartsMapping, out int unknownPartCount)
        {
            var items = new List<WantedItem>();
            unknownPartCount = 0;

            foreach (var (part, quantity) in modelPartsMapping)
            {
                // A part with no model is looked up by part name through the LDraw-to-BL mapper,
                // which takes the first mapping; otherwise the model's own part info is used.
                var info = part.Model == null
                    ? _partInfoMapper.GetFirstMappingInfoFromLDraw(part.PartName)
                    : part.Model.PartInfo;

                string itemNumber;
                // The mapped BL number comes first, and a custom BL number on the model is the
                // fallback. With neither, the part is counted as unknown and skipped. For example,
                // parts A (mapped), B (custom) and C (neither) give two items and an unknown count
                // of 1.
                if (info != null) itemNumber = info.blItemNo;
                else if (!string.IsNullOrEmpty(part.Model?.CustomBLItemNo)) itemNumber = part.Model.CustomBLItemNo;
                else
                {
                    ++unknownPartCount;
                    continue;
                }

                var blColorId = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);
                var wantedItem = new WantedItem
                {
                    ItemType = ItemType.Part,
                    ItemNumber = itemNumber,
                    ColorId = blColorId,
                    Quantity = quantity
                };
                items.Add(wantedItem);
            }
            return items;
        }
    }
}
