/*
 * Imports a set's part list into the app through pluggable import methods, one of which builds a
 * custom brick palette. The service gets the set's parts, sets stickers aside and flags parts that
 * have no LDraw number or are of undetermined type. If any part is flagged, it merges flagged
 * entries that share an item number and waits on a replacement controller until the user submits
 * or cancels. Once confirmed, it starts the chosen method without awaiting it, showing a progress
 * box whose abort cancels a token, and then creates a success controller. The palette method
 * applies the replacements, fills a bucket, registers the palette and makes it the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Script.Bucket;
using Script.Supports;
using Script.UI_Script.Toolkit.Controllers.LEGOSetImporter;
using Zenject;

namespace Script.Services.LEGOSetImport
{
    /// <summary>
    /// Import method that builds one custom palette from the set's parts and reports back the parts
    /// it could not place.
    /// </summary>
    public class LEGOSetImportMethodPalette : ILEGOSetImportMethod
    {
        private readonly Bucket_Factory _bucketFactory;
        private readonly PaletteDataBase _paletteDatabase;
        private readonly BrickPalette_Factory _brickPaletteFactory;
        private readonly BelleMexConfig _belleMexConfig;

            public string DisplayName => "As palette";


            


        /// <summary>
        /// Zenject uses this private constructor and reads the palette config from Preferences; the
        /// public overload below takes the config directly.
        /// </summary>
        [Inject]
        private LEGOSetImportMethodPalette(Bucket_Factory bucketFactory, 
            PaletteDataBase paletteDatabase, BrickPalette_Factory brickPaletteFactory, Preferences preferences)
        {
            _bucketFactory = bucketFactory;
            _paletteDatabase = paletteDatabase;
            _brickPaletteFactory = brickPaletteFactory;
            _belleMexConfig = preferences.BelleMexConfig;
        }

            public LEGOSetImportMethodPalette(Bucket_Factory bucketFactory, PaletteDataBase paletteDatabase, 
                                          BrickPalette_Factory brickPaletteFactory, BelleMexConfig belleMexConfig)
            {
                _bucketFactory = bucketFactory;
                _paletteDatabase = paletteDatabase;
                _brickPaletteFactory = brickPaletteFactory;
                _belleMexConfig = belleMexConfig;
            }


            /// <summary>
            /// Always reports true, so GetImportMethodsAsync always lists this method.
            /// </summary>
            public UniTask<bool> CanImportSetAsync(LEGOSetInfo setNumber)
        {
            return UniTask.FromResult(true);
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task, so the caller's await finishes
        /// in the same frame.
        /// </summary>
        public UniTask<List<LEGOSetPartInfo>> ImportSetAsync(LEGOSetInfo info, IReadOnlyList<LEGOSetPartInfo> parts, 
            Dictionary<string, LEGOSetPartInfo> replacementDict, CancellationToken cancellationToken, 
            IProgress<BasicProgressData> progressUpdate)
        {
            var bucket = _bucketFactory.Create();
            bucket.IsLoaded = true;
            bucket.IsUsingBrickCounting = true;

            // Appends one underscore per clash until the database accepts the name, e.g. "1234-1
            // Castle" taken gives "1234-1 Castle_", and if that is taken too, "1234-1 Castle__".
            var paletteName = info.SetNumber + " " +info.SetName;
            while (!_paletteDatabase.IsNewPaletteName(paletteName))
                paletteName += "_";
            

            var skippedParts = new List<LEGOSetPartInfo>();
            foreach (var part in parts)
            {
                var replacement = part;
                // Replacements are keyed by the original item number; with a null dictionary each
                // part is used as it stands.
                if (replacementDict != null  && replacementDict.TryGetValue(part.BLItemNumber, out var replacementInfo))
                {
                    replacement = replacementInfo;
                }

                // A part whose final entry still lacks an LDraw number can't become a bucket item,
                // so the original part, not its replacement, goes into the returned list.
                if (string.IsNullOrEmpty(replacement.LDrawItemNumber))
                {
                    skippedParts.Add(part);
                    continue;
                }

                // Colour, model file and quantity come from the replacement, so a substituted part
                // keeps the quantity the replacement entry carries.
                var bucketItem = new BucketItem
                {
                        ColorCode = replacement.LDrawColorID, Description = replacement.PartDescription,
                        ModelFileName = replacement.LDrawItemNumber, ModelName = replacement.BLItemNumber,
                        qty = replacement.Quantity
                };
                
                bucket.AddItem(bucketItem);
            }

            var palette = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                    PaletteName = paletteName, IsCategory = false, EnableBrickColors = true, EnableBrickCounting = true,
                    ForceToSetModified = true, IsCustomPalette = true,
                    BrickSortingType = BrickPaletteInitializationData.BrickSortingT.Default
            });
            // Registers the palette before making its name the default, so the default always
            // names a palette that is already in the database.
            _paletteDatabase.addPalette(palette, true);
            _belleMexConfig.DefaultPalette = palette.Name;

            return UniTask.FromResult(skippedParts);
        }
    }
    public class LEGOSetImportService : ILEGOSetImportService
    {
        /// <summary>
        /// Used whenever a caller passes no options; stickers are kept here so they can be split
        /// off later and offered to the replacement controller by item number.
        /// </summary>
        public static readonly LEGOSetPartOutOptions DefaultSetPartOutOptions = new()
        {
                IncludeStickers = true,
                IncludeExtraParts = false,

                MinifigHandling = LEGOSetPartOutHandling.PartOut,
                SetHandling = LEGOSetPartOutHandling.PartOut,
                MissingPartsHandling = LEGOSetPartOutHandling.PartOut,
                SpruePartHandling = LEGOSetPartOutHandling.PartOut,

                IncludeAlternateItems = false,
                CounterpartHandling = LEGOSetCounterpartHandling.UseCounterpart
        };

        private readonly ILEGOSetPartReplaceController.Factory _partReplaceControllerFactory;

        private readonly ILEGOSetInfoService _setInfoService;
        private readonly List<ILEGOSetImportMethod> _importMethods;
        private readonly ILEGOSetImportSuccessController.Factory _importSuccessControllerFactory;


        public LEGOSetImportService(ILEGOSetPartReplaceController.Factory partReplaceControllerFactory, 
            ILEGOSetInfoService setInfoService, List<ILEGOSetImportMethod> importMethods,
            ILEGOSetImportSuccessController.Factory importSuccessControllerFactory)
        {
            _partReplaceControllerFactory = partReplaceControllerFactory;
            _setInfoService = setInfoService;
            _importMethods = importMethods;
           _importSuccessControllerFactory = importSuccessControllerFactory;
        }

        /// <summary>
        /// Checks all methods at once; because each check appends when it finishes, the result
        /// follows completion order, not the order of the injected list.
        /// </summary>
        public async UniTask<List<ILEGOSetImportMethod>> GetImportMethodsAsync(LEGOSetInfo setInfo)
        {
            List<UniTask> tasks = new List<UniTask>();
            List<ILEGOSetImportMethod> result = new List<ILEGOSetImportMethod>();
            foreach (var method in _importMethods)
            {
                tasks.Add(CheckImportMethod(method, setInfo, result));
            }

            await UniTask.WhenAll(tasks);
            return result;
        }

        private async UniTask CheckImportMethod(ILEGOSetImportMethod method, LEGOSetInfo setInfo, List<ILEGOSetImportMethod> result)
        {
            if (await method.CanImportSetAsync(setInfo))
            {
                // The lock keeps concurrent appends from corrupting the shared list.
                lock (result) result.Add(method);
            }
        }

        /// <summary>
        /// Returns true once an import has been started, not once it has finished, and false only
        /// when the user cancels part replacement.
        /// </summary>
        public async UniTask<bool> ImportInteractivelyAsync(LEGOSetInfo setInfo, 
            ILEGOSetImportMethod importMethod, LEGOSetPartOutOptions? setPartOutOptions = null, 
            Func<UniTask> confirmCallback = null)
        {
            setPartOutOptions ??= DefaultSetPartOutOptions;
            IReadOnlyList<LEGOSetPartInfo> origPartList =
                    _setInfoService.GetPartsForSubset(setInfo.SubsetInfo, setPartOutOptions.Value);
            var parts = new List<LEGOSetPartInfo>(origPartList);
            // Stickers are dropped from the imported parts; only their item numbers go on, to the
            // replacement controller.
            parts.RemoveAll(p => p.IsSticker);
            var stickers = origPartList.Where(p => p.IsSticker).Select(p => p.BLItemNumber).ToList();
            var errorPartList = new List<LEGOSetPartInfo>();
            foreach (var p in parts)
            {
                // A part is flagged if it has no LDraw number or is of undetermined type, even
                // when it does have an LDraw number.
                if (string.IsNullOrEmpty(p.LDrawItemNumber) || p.IsUndetermined)
                {
                    errorPartList.Add(p);
                }
            }

            if (errorPartList.Count == 0)
            {
                if (confirmCallback != null)
                    await confirmCallback();

                // Fire-and-forget: progress, abort and the success controller are all handled
                // inside ImportSetAsync.
                ImportSetAsync(setInfo, importMethod, parts, null).Forget();
                return true;
            }      
            
            return await ImportWithMissingPartsAsync(setInfo, importMethod, parts, errorPartList, stickers, confirmCallback);
        }

        private async UniTask<bool> ImportWithMissingPartsAsync(LEGOSetInfo setInfo, ILEGOSetImportMethod importMethod, IReadOnlyList<LEGOSetPartInfo> parts, 
            List<LEGOSetPartInfo> errorPartList, IReadOnlyList<string> stickers, Func<UniTask> confirmCallback)
        {
            // GetPartsForSubset keys entries by item number and colour, so the same item can be
            // flagged once per colour; these groups are merged into one entry each.
            IGrouping<string, LEGOSetPartInfo>[] duplicateParts = errorPartList.GroupBy(part => part.BLItemNumber)
                .Where(group => group.Count() > 1).ToArray();
            if (duplicateParts.Length > 0)
            {
                CombinePartsByIDUsingFirstValues(duplicateParts, errorPartList, parts, out var newErrorPartsList, out var newPartsList);
                errorPartList = newErrorPartsList;
                parts = newPartsList;
            }
            PartReplacementResult replacement = await HandleMissingParts(errorPartList, stickers);

            if (replacement.IsCompleted)
            {
                if (confirmCallback != null)
                    await confirmCallback();

                ImportSetAsync(setInfo, importMethod, parts, replacement.ReplacementParts).Forget();
            }

            return replacement.IsCompleted;
        }

        /// <summary>
        /// The merged entry sums the quantities and takes every other field from the group's first
        /// element, e.g. flagged "3001" entries of 4 and 2 become one entry of 6 in the first
        /// entry's colour.
        /// </summary>
        private static void CombinePartsByIDUsingFirstValues(IEnumerable<IGrouping<string, LEGOSetPartInfo>> 
            groupedByIDToCombine, List<LEGOSetPartInfo> originalErrorPartsList, IEnumerable<LEGOSetPartInfo> originalPartsList, 
            out List<LEGOSetPartInfo> updatedErrorPartsList, out List<LEGOSetPartInfo> updatedPartsList)
        {
            var combinedPartsList = groupedByIDToCombine.Select(x => new LEGOSetPartInfo
            {
                    BLItemNumber = x.Key,
                    PartDescription = x.First().PartDescription,
                    ImageURL = x.First().ImageURL,
                    ItemType = x.First().ItemType,
                    Quantity = x.Sum(part => part.Quantity),
                    ColorName = x.First().ColorName,
                    BLColorID = x.First().BLColorID,
                    LDrawColorID = x.First().LDrawColorID,
                    LDrawItemNumber = x.First().LDrawItemNumber,
                    CatalogURL = x.First().CatalogURL
            }).ToList();
            var partsCombined = combinedPartsList.Select(part => part.BLItemNumber).ToHashSet();
            // Every part whose item number was merged leaves the full list, including any
            // unflagged entry with that number, and only the merged entry is added back.
            updatedPartsList = originalPartsList.Where(part => !partsCombined.Contains(part.BLItemNumber)).ToList();
            updatedPartsList.AddRange(combinedPartsList);

            // Leaves one flagged entry per item number, matching a replacement dictionary keyed by
            // item number.
            updatedErrorPartsList = originalErrorPartsList.Where(missingPart => !partsCombined.Contains(missingPart.BLItemNumber)).ToList();
            updatedErrorPartsList.AddRange(combinedPartsList);
        }

        private async Task<PartReplacementResult> HandleMissingParts(
            IReadOnlyList<LEGOSetPartInfo> errorPartList, IReadOnlyList<string> stickers)
        {
            // Starts empty, so a cancelled run returns an empty dictionary rather than null.
            Dictionary<string, LEGOSetPartInfo> replacementPartsDictionary = new();
            ILEGOSetPartReplaceController replacementController = _partReplaceControllerFactory.Create(errorPartList, stickers);
            var replaceTaskCompletionSource = new UniTaskCompletionSource<bool>();
            var replaceTask = replaceTaskCompletionSource.Task;
            // TrySetResult makes the first of Cancelled or Submitted decide the outcome; any later
            // event is ignored.
            replacementController.Cancelled += () => replaceTaskCompletionSource.TrySetResult(false);
            replacementController.Submitted += (replacementDict) =>
            {
                replacementPartsDictionary = replacementDict;
                replaceTaskCompletionSource.TrySetResult(true);
            };
            bool replacementComplete = await replaceTask;

            return new PartReplacementResult(replacementComplete, replacementPartsDictionary);
        }


        private async UniTask ImportSetAsync(LEGOSetInfo setInfo, ILEGOSetImportMethod method,
            IReadOnlyList<LEGOSetPartInfo> parts, Dictionary<string, LEGOSetPartInfo> replacementDict)
        {
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance();
            }

            // Progress<T> captures the current synchronization context when it is created, so
            // reports are posted back to this context.
            IProgress<BasicProgressData> progressUpdate = new Progress<BasicProgressData>(UpdateExportProgress);
            await UniTask.NextFrame();
            
            // The bar's total is the number of entries after merging, not the summed quantity.
            ProgressBox.current.TotalCount = parts.Count;
            ProgressBox.current.setProgressInfo("Importing LEGO Set: " + setInfo.SetNumber);
            CancellationTokenSource cts = new CancellationTokenSource();
            var aborted = false;

            // Abort both cancels the token passed to the method and sets a flag, because a method
            // may finish without observing the token.
            ProgressBox.VoidDelegate abortHandler = () =>
            {
                cts.Cancel();
                aborted = true;
            };
            ProgressBox.current.onAbort += abortHandler;
            try
            {
                await method.ImportSetAsync(setInfo, parts, replacementDict, cts.Token, progressUpdate);
                // An aborted import skips the success controller, but the finally block still
                // runs.
                if (aborted)
                    return;

                _importSuccessControllerFactory.Create(setInfo.SetNumber);
            }
            finally
            {
                // Unsubscribing and completing here closes the box on success, abort or exception
                // alike.
                ProgressBox.current.onAbort -= abortHandler;
                ProgressBox.current.Complete();
            }
        }

        private void UpdateExportProgress(BasicProgressData progressData)
        {
            // Reports can arrive after the box is gone, so they are dropped when there is no
            // current box.
            if (ProgressBox.current == null) return;
            ProgressBox.current.setProgressInfo(progressData.ProgressValue, progressData.Total);
            // Blank text leaves the previous label in place, so purely numeric updates don't clear
            // it.
            if (!string.IsNullOrWhiteSpace(progressData.Text))
                ProgressBox.current.setProgressInfo(progressData.Text);
        }

        /// <summary>
        /// Carries whether replacement was submitted and the chosen replacements, keyed by original
        /// item number.
        /// </summary>
        private readonly struct PartReplacementResult
        {
            public readonly bool IsCompleted;
            public readonly Dictionary<string, LEGOSetPartInfo> ReplacementParts;

            public PartReplacementResult(bool isCompleted, Dictionary<string, LEGOSetPartInfo> replacementParts)
            {
                IsCompleted = isCompleted;
                ReplacementParts = replacementParts;
            }
        }
    }
}
