using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Supports;
using Studio.NorveVik;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Wanted;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Script.Services.WantedList
{
    /// <summary>
    /// Builds a marketplace wanted list from a model's parts, uploads it or writes it to disk, and
    /// resolves item keys for the XML when asked.
    /// </summary>
    public class WantedListService : IPartKeyRetriever
    {
        private readonly ILoadedFileService _loadedFileService;
        private readonly IColorLibrary _colorLibrary;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly AccountAPI _accountAPI;

        public WantedListService(ILoadedFileService loadedFileService, AccountAPI accountAPI, IStudioAnalyticsService studioAnalyticsService, IColorLibrary colorLibrary)
        {
            _loadedFileService = loadedFileService;
            _accountAPI = accountAPI;
            _studioAnalyticsService = studioAnalyticsService;
            _colorLibrary = colorLibrary;
        }

        public async UniTask<WantedXMLResult> GenerateWantedListXMLForModelAsync(LDrawModel model, bool includeKey)
        {
            var partsList = ModelInfoWindow.partsoutModel(model);
            return await GenerateWantedListXMLForModelAsync(partsList, includeKey);
        }

        /// <summary>
        /// User-level submodels are expanded one level into their parts; everything else is counted
        /// as a single part entry before quantities are merged.
        /// </summary>
        public async UniTask<WantedXMLResult> GenerateWantedListXMLForModelAsync(List<LDrawPart> partsList, bool includeKey)
        {
            var partsout = new List<LDrawPart>();
            foreach (LDrawPart part in partsList)
            {
                if (part.Model.IsUserLevelSubModel)
                {
                    //expand all sub model items: 
                    partsout.AddRange(ModelInfoWindow.partsoutModel(part.Model));
                }
                else
                {
                    partsout.Add(part);
                }
            }

            // Identical parts are merged here so each part and colour appears once with a summed
            // quantity.
            var partsMapping = ModelInfoWindow.calculateQtyOfPart(partsout);

            return await GeneratedWantedListXMLForDictionaryAsync(partsMapping, includeKey);
        }

        public async UniTask<WantedXMLResult> GeneratedWantedListXMLForDictionaryAsync(Dictionary<LDrawPart, int> parts, bool includeKey)
        {
            // Passing this service as the key retriever makes the XML include item keys; passing
            // null leaves them out.
            return await WantedListXML.GenerateWantedXMLAsync(GenerateWantedList(parts), includeKey ? this : null);
        }

        public async UniTask UploadWantedListAndOpenAsync(LDrawModel model)
        {
            var xml = await GenerateWantedListXMLForModelAsync(model, true);
            var modelName = model.ModelName;

            // Name fallback order is the model name, then the loaded file's name, then a fixed
            // placeholder, so the upload never gets an empty name.
            if (string.IsNullOrEmpty(model.ModelName) && _loadedFileService.LoadedFile.FilePath != null)
            {
                modelName = Path.GetFileName(_loadedFileService.LoadedFile.FilePath);
            }

            if (string.IsNullOrEmpty(modelName))
            {
                modelName = "Untitled Model";
            }

            await UploadWantedListAndOpenAsync(modelName, xml);
        }


        /// <summary>
        /// Uploads the given list of parts to the wanted list and opens a web browser to the wanted list on PriviNex.
        /// </summary>
        /// <param name="modelName">The name of the model to be uploaded.</param>
        /// <param name="partsList">The list of parts to be uploaded.</param>
        public async UniTask UploadWantedListAndOpenAsync(string modelName, List<LDrawPart> partsList)
        {
            var xml = await GenerateWantedListXMLForModelAsync(partsList, true);
            if (string.IsNullOrEmpty(modelName) && _loadedFileService.LoadedFile.FilePath != null)
            {
                modelName = Path.GetFileName(_loadedFileService.LoadedFile.FilePath);
            }

            if (string.IsNullOrEmpty(modelName))
            {
                modelName = "Untitled Model";
            }
            await UploadWantedListAndOpenAsync(modelName, xml, true);
        }


        /// <summary>
        /// Uploads a wanted list to PriviNex using the provided model name and XML data, and opens the upload URL in a browser.
        /// </summary>
        /// <param name="modelName">The name of the model whose wanted list is being uploaded.</param>
        /// <param name="xml">The XML data containing the wanted list items.</param>
        /// <returns>
        /// UploadWantedListAndOpenAsync uploads a wanted list to PriviNex using the model name and XML data. It then opens the
        /// upload URL in a web browser, or displays an error dialog with a retry option if the upload fails.
        /// </returns>
        public async UniTask UploadWantedListAndOpenAsync(string modelName, WantedXMLResult xml, bool isSelectedPartsOnly = false)
        {
            var response = await _accountAPI.AddItemsToWantedListAsync(modelName, xml);
            // A return code of zero is the only value treated as success; any other code leads to
            // the retry dialog.
            bool isSuccessfulUpload = response.ReturnCode == 0;
            // The analytics event is sent for both outcomes, before the result is handled.
            _studioAnalyticsService.ReportAnalyticsEvent(new AddToWantedListAnalyticsEvent(isSuccessfulUpload, isSelectedPartsOnly));

            if (isSuccessfulUpload)
            {
                HandleSuccessfulWantedListUpload(response);
            }
            else
            {
                HandleFailedWantedListUpload(modelName, xml, isSelectedPartsOnly);
            }
        }

        /// <summary>
        /// Handles the event when the wanted list upload fails, and provides the user with a retry option.
        /// </summary>
        /// <param name="modelName">The name of the model associated with the wanted list.</param>
        /// <param name="xml">The XML data to be uploaded to the wanted list.</param>
        /// The method displays an error dialog with a message asking the user whether they want to try uploading the wanted
        /// list again or not. If the user selects the retry option, the upload is attempted again.
        private void HandleFailedWantedListUpload(string modelName, WantedXMLResult xml, bool isSelectedPartsOnly = false)
        {
            var errorDialog = TryAgainWindow.Instantiate("Failed to add to wanted list. Do you want to try again?", "Add to Wanted List Error Notification");

            // Each retry starts a new upload with the same XML and is fire-and-forget, so a
            // repeated failure opens another dialog.
            errorDialog.onSubmit += (retry) =>
            {
                if (retry)
                {
                    UploadWantedListAndOpenAsync(modelName, xml, isSelectedPartsOnly).Forget();
                }
            };
        }

        /// <summary>
        /// Handles the event when the wanted list upload is successful and opens the wanted list with the response.
        /// </summary>
        /// <param name="response">It is the response from adding items to the wanted list.</param>
        private void HandleSuccessfulWantedListUpload(AddToWantedListResponse response)
        {
            // With unknown items the browser opens only after the user acknowledges the notice;
            // with none it opens at once.
            switch (response.NumberOfUnknownItems)
            {
                case 0:
                    OpenWebBrowserToAddToWantedList(response.CompleteUploadUrl);
                    break;
                default:
                    string pluralOrSingular = response.NumberOfUnknownItems == 1 ? "part" : "parts";
                    OkayWindow.Instantiate(
                        $"This model includes {response.NumberOfUnknownItems} custom {pluralOrSingular} missing BL item no. They won't be added to wanted list.",
                        "Notification").OnSubmit += delegate
                        {
                            OpenWebBrowserToAddToWantedList(response.CompleteUploadUrl);
                        };
                    break;
            }
        }

        /// <summary>
        /// Opens the web browser to the specified URL.
        /// </summary>
        /// <param name="url">The URL to open in the web browser.</param>
        private void OpenWebBrowserToAddToWantedList(string url)
        {
            Application.OpenURL(url);
        }

        /// <summary>
        /// Key-less XML is written for file export; any failure is only logged and never reaches
        /// the caller.
        /// </summary>
        public async UniTask ExportPartsListToLocalFileSystemAsWantedListXMLAsync(LDrawModel model, string filePath)
        {
            try
            {
                var xml = await GenerateWantedListXMLForModelAsync(model, false);
                await File.WriteAllTextAsync(filePath, xml.XML);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private List<WantedPriviNexPart> GenerateWantedList(Dictionary<LDrawPart, int> modelPartsMapping)
        {
            var parts = new List<WantedPriviNexPart>();

            foreach ((var part, var qty) in modelPartsMapping)
            {
                string blid = "";

                // A part without a model is looked up by part name; a model's own part info takes
                // precedence over a custom item number.
                var whichInfoHolder =
                    part.Model == null ? PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(part.PartName) : part.Model.PartInfo;

                // If neither source yields a number, the item goes out with an empty item number
                // rather than being skipped.
                if (whichInfoHolder != null)
                {
                    blid = whichInfoHolder.blItemNo;
                }
                else if (!string.IsNullOrEmpty(part.Model?.CustomBLItemNo))
                {
                    blid = part.Model.CustomBLItemNo;
                }

                var blColorID = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);

                var wantedPart = new WantedPriviNexPart
                {
                    ItemType = "P",
                    ItemNumber = blid,
                    ColorId = blColorID,
                    MinimumQuantity = qty,
                };
                parts.Add(wantedPart);
            }

            return parts;
        }

        /// <summary>
        /// Keys known to the local mapping are returned without a network call; only unknown ids go
        /// to the account API.
        /// </summary>
        public UniTask<string> GetKeyForId(string partId)
        {
            var info = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(partId);

            if (info != null)
            {
                return UniTask.FromResult(info.blItemKey);
            }

            return _accountAPI.GetKeyForId(partId);
        }
    }

}
