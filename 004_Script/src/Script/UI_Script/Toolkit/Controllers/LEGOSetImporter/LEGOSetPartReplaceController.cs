using Cysharp.Threading.Tasks;
using NUnit.Framework;
using Script.Preference;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    /// <summary>
    /// Lists each missing part with replacement options and a preselected choice. Each choice is
    /// stored in preferences under the missing part's PriviNex number. On submit, the chosen
    /// replacements are sent keyed by the missing part's PriviNex number.
    /// </summary>
    public class LEGOSetPartReplaceController : ILEGOSetPartReplaceController
    {
        public event Action<Dictionary<string, LEGOSetPartInfo>> Submitted;
        public event Action Cancelled;

        private const string k_DefaultNoDescription = "No description available.";
        private readonly CancellationTokenSource _cts;

        public List<IReplacementItemController> ReplacePartItemControllers { get; } = new();

        private readonly IReadOnlyList<LEGOSetPartInfo> _missingParts;

        private readonly IPartReplacementService _partReplacementService;
        private readonly IReplacementItemController.Factory _replacementItemControllerFactory;
        private readonly ILEGOSetPartReplacementPreferences _replacementPreferences;
        private readonly IReadOnlyList<string> _stickerSheetsNotReplaceable;
        private readonly ILEGOSetPartReplaceView _viewComponent;

        private readonly Dictionary<LEGOSetPartInfo, PartItemData> _selectedReplacements = new();

        public LEGOSetPartReplaceController(IReadOnlyList<LEGOSetPartInfo> missingParts,
            IReadOnlyList<string> stickerSheetsNotReplaceable, IPartReplacementService partReplacementService,
            ILEGOSetPartReplacementPreferences replacementPreferences,
            IReplacementItemController.Factory replacementItemControllerFactory,
            ILEGOSetPartReplaceView.Factory viewComponentFactory)
        {
            // Null inputs become empty lists, so the rest of the class never checks for null.
            _missingParts = missingParts ?? new List<LEGOSetPartInfo>().AsReadOnly();
            _stickerSheetsNotReplaceable = stickerSheetsNotReplaceable ?? new List<string>().AsReadOnly();
            _partReplacementService = partReplacementService;
            _replacementPreferences = replacementPreferences;
            _replacementItemControllerFactory = replacementItemControllerFactory;

            _viewComponent = viewComponentFactory.Create();

            _viewComponent.Cancelled += OnCancelled;
            _viewComponent.ReplacePartsButtonPressed += OnReplacePartsButtonPressed;

            _cts = new CancellationTokenSource();
        }

        [Inject]
        public void Initialize()
        {
            // The undetermined-type note is shown once if any missing part is undetermined.
            if (_missingParts.Any(x => x.IsUndetermined))
            {
                _viewComponent.DisplayUndeterminedTypePartsNote();
            }

            HandleStickersSheetsNotImported(_stickerSheetsNotReplaceable);
            FillListAsync(_missingParts, _cts.Token).Forget();
        }

        /// <summary>
        /// Call the servers with combine all the parts that are not in the project and then fill the list with the Options for that part.
        /// </summary>
        private async UniTaskVoid FillListAsync(IReadOnlyList<LEGOSetPartInfo> missingParts,
            CancellationToken cancellationToken)
        {
            // Results are matched to missing parts by index. Entry i belongs to missingParts[i].
            var partsReplacements = await _partReplacementService.GetPartReplacementOptionsAsync(missingParts, cancellationToken);

            //Worst case This throws more work into an already lagging scene.
            Assert.IsTrue(missingParts.Count == partsReplacements.Length,
                $"Mismatch between missing parts and replacement results");

            for (var i = 0; i < partsReplacements.Length; i++)
            {
                // Checked on every item, so cancelling stops list building partway. The
                // already-built items stay in the view.
                cancellationToken.ThrowIfCancellationRequested();

                var missingPart = missingParts[i];
                ConvertToPartItemData(missingPart, partsReplacements[i],out var data);

                var replacementOptionController = CreateReplacementOptionViewAndController(missingPart, data);
                ReplacePartItemControllers.Add(replacementOptionController);

                if (data.ReplacementPart != null)
                {
                    // Each missing part starts with an entry, preselected or skip. Submission then
                    // covers every part, even ones the user never touches. Add throws if the same
                    // LEGOSetPartInfo appears twice in missingParts.
                    _selectedReplacements.Add(missingPart, data.ReplacementPart.Value);
                }
                else
                {
                    _selectedReplacements.Add(missingPart, PartItemData.SkipReplacingPart);
                }
            }

            // Loading is only cleared on success. A cancel or a service exception leaves the view
            // loading.
            _viewComponent.IsLoading.Value = false;
        }

        private void ConvertToPartItemData(LEGOSetPartInfo missingPart, PartReplacementList replacements, out IReplacementItemViewComponent.InitializationData initializationData)
        {
            var missingPartData = ConvertToPartItemData(missingPart);

            var suggestedReplacements = ConvertToPartItemData(replacements.SuggestedParts);

            // A remembered preference wins over the first suggestion. With neither, the choice is
            // null and becomes skip.
            var suggestedReplacement =
                GetSuggestedReplacement(missingPart.BLItemNumber, _replacementPreferences, replacements,
                    suggestedReplacements);

            //Convert and safe custom parts to reduce GC allocations during frequent control refresh.
            var customPartData = ConvertToPartItemData(replacements.AllCustomParts);

            initializationData = new IReplacementItemViewComponent.InitializationData
            {
                MissingPart = missingPartData,
                ReplacementPart = suggestedReplacement,
                SuggestedReplacements = suggestedReplacements,
                AllCustomParts = customPartData,
            };
        }

        private IReplacementItemController CreateReplacementOptionViewAndController(
            LEGOSetPartInfo missingPart,
            IReplacementItemViewComponent.InitializationData data)
        {
            var viewComponent = _viewComponent.Replacements.CreateItem(data);
            var controller = _replacementItemControllerFactory.Create(viewComponent);

            // Every selection change updates both the preference and the submission map. The first
            // value is set without notify, so it writes nothing.
            controller.SelectedReplacement.ValueChanged += (_, newReplacement) =>
                HandleReplacementUpdate(missingPart, newReplacement);

            return controller;
        }

        private static PartItemData? GetSuggestedReplacement(string missingPartPriviNexItemNumber,
            ILEGOSetPartReplacementPreferences replacementPreferences, PartReplacementList replacementList,
            IReadOnlyList<PartItemData> suggestedReplacements)
        {
            if (TryGetFromPreferences(missingPartPriviNexItemNumber, replacementPreferences, replacementList,
                    out var preferredReplacement))
            {
                return preferredReplacement;
            }

            //Suggested replacements should only contain parts that would visually render correctly.
            //Thus if a suggested replacement exists, it will be used as the default instead of skipping.
            return suggestedReplacements.Count > 0 ? suggestedReplacements[0] : null;
        }

        /// <summary>
        /// Looks up the remembered LDraw file for this PriviNex number. It checks suggested parts
        /// first, then custom parts. Returns false when nothing is stored, or when the stored file
        /// is in neither list.
        /// </summary>
        private static bool TryGetFromPreferences(string priviNexItemNumber,
            ILEGOSetPartReplacementPreferences replacementPreferences, PartReplacementList partReplacementList,
            out PartItemData preferredReplacement)
        {
            preferredReplacement = default;

            if (!replacementPreferences.TryGetValue(priviNexItemNumber, out var lDrawPartNumber))
            {
                return false;
            }

            // The skip choice is stored as the skip marker's LDrawFileName, so comparing with it
            // restores a skip.
            if (lDrawPartNumber.Equals(PartItemData.SkipReplacingPart.LDrawFileName))
            {
                preferredReplacement = PartItemData.SkipReplacingPart;
                return true;
            }

            // First, try to find replacement in Suggested list.
            var preferredPartInfo =
                partReplacementList.SuggestedParts.FirstOrDefault(x =>
                    x.LDrawFileName.Equals(lDrawPartNumber));

            // FirstOrDefault on a struct gives default when nothing matches, so "not found" means
            // equal to default.
            if (!preferredPartInfo.Equals(default(PartReplacementOption)))
            {
                preferredReplacement = ConvertToPartItemData(preferredPartInfo);
                return true;
            }

            // If not found, search in All Custom Parts list.
            preferredPartInfo = partReplacementList.AllCustomParts.FirstOrDefault(x =>
                x.LDrawFileName.Equals(lDrawPartNumber));

            if (!preferredPartInfo.Equals(default(PartReplacementOption)))
            {
                preferredReplacement = ConvertToPartItemData(preferredPartInfo);
                return true;
            }

            Debug.LogWarning(
                $"The preferred replacement LDraw Part Number: {lDrawPartNumber} for missing PriviNex Item: {priviNexItemNumber}" +
                $", could not be found." +
                $"This could be caused by the LDraw file being removed from the users Custom Parts folder or the part not " +
                $"being recommended as a replacement from our API.");
            
            return false;
        }

        private void HandleStickersSheetsNotImported(IEnumerable<string> stickerSheetIDs)
        {
            var sheetsIDs = stickerSheetIDs.ToArray();
            if (sheetsIDs.Length == 0)
                return;

            _viewComponent.HandleStickers(sheetsIDs);
        }

        private void OnCancelled()
        {
            _cts?.Cancel();
            Cancelled?.Invoke();
        }

        private void OnReplacePartsButtonPressed()
        {
            var submission = new Dictionary<string, LEGOSetPartInfo>();

            foreach (var (missingPart, replacementData) in _selectedReplacements)
            {
                // Skipped parts still go into the submission, with an empty LDraw item number.
                var isSkippingReplacement = replacementData.Equals(PartItemData.SkipReplacingPart);
                var lDrawItemNumber = !isSkippingReplacement ? replacementData.LDrawFileName : string.Empty;

                var missingPartInfo = new LEGOSetPartInfo()
                {
                    //Fields in 'replacementData' are from the replacement part, while fields in 'missingPart' are from the missing part.
                    BLItemNumber = replacementData.ID,
                    LDrawItemNumber = lDrawItemNumber,
                    PartDescription = replacementData.Description,
                    ImageURL = replacementData.ImageURL,
                    ItemType = Studio.NorveVik.Enums.BLItemType.Part,
                    IsSticker = false,
                    Quantity = missingPart.Quantity,
                    ColorName = missingPart.ColorName,
                    BLColorID = missingPart.BLColorID,
                    LDrawColorID = missingPart.LDrawColorID,
                };

                //We use the PriviNex ID of the original (missing) part as the dictionary key,
                //so we can map each replacement back to the correct missing part.
                submission.Add(missingPart.BLItemNumber, missingPartInfo);
            }

            // Pending list building is cancelled before the result is sent.
            _cts?.Cancel();
            _cts?.Dispose();

            Submitted?.Invoke(submission);
            _viewComponent.Close();
        }

        private void HandleReplacementUpdate(LEGOSetPartInfo missingPart, PartItemData? replacement)
        {
            //If a replacement is selected, update preferences and store it in the selected parts list.
            if (replacement.HasValue)
            {
                // Preferences are keyed by the PriviNex number, so the choice applies to the same
                // part in later imports.
                _replacementPreferences.SetValue(missingPart.BLItemNumber, replacement.Value.LDrawFileName);
                _selectedReplacements[missingPart] = replacement.Value;
                return;
            }

            //If the user skips replacing the missing part in the UI, Keep track of this skip in the preferences.
            _replacementPreferences.SetValue(missingPart.BLItemNumber, PartItemData.SkipReplacingPart.LDrawFileName);
            _selectedReplacements[missingPart] = PartItemData.SkipReplacingPart;
        }

        private static PartItemData ConvertToPartItemData(PartReplacementOption partInfo)
        {
            return new PartItemData()
            {
                //This if statement should never evaluate as true as we are only showing buyable BL parts that exist in the LDraw Document.
                ID = string.IsNullOrEmpty(partInfo.PriviNexItemNumber)
                    ? partInfo.LDrawFileName[..^4]
                    : partInfo.PriviNexItemNumber,
                Description = string.IsNullOrEmpty(partInfo.Description) ? k_DefaultNoDescription : partInfo.Description,
                ImageURL = partInfo.ImageURL,
                CatalogURL = partInfo.CatalogURL,
                LDrawFileName = partInfo.LDrawFileName,
                LDrawColorCodeForPreview = partInfo.LDrawColorCodeForPreview,
                BLColorCodeForPreview = partInfo.BLColorIDForPreview,
                IsCustomPart = partInfo.IsCustomPart,
            };
        }

        private static PartItemData[] ConvertToPartItemData(IReadOnlyList<PartReplacementOption> partInformation)
        {
            var items = new PartItemData[partInformation.Count];

            for (var i = 0; i < partInformation.Count; i++)
            {
                items[i] = ConvertToPartItemData(
                    partInformation[i]);
            }

            return items;
        }

        private static PartItemData ConvertToPartItemData(LEGOSetPartInfo partInfo)
        {
            return new PartItemData()
            {
                ID = partInfo.BLItemNumber,
                Description = partInfo.PartDescription ?? k_DefaultNoDescription,
                ImageURL = partInfo.ImageURL,
                CatalogURL = partInfo.CatalogURL,
                LDrawFileName = partInfo.LDrawItemNumber,
                LDrawColorCodeForPreview = partInfo.LDrawColorID,
                BLColorCodeForPreview = partInfo.BLColorID,
            };
        }
    }
}
