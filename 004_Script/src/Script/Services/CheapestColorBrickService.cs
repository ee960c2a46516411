/*
 * Recolors LDraw parts to the lowest-priced color each part is sold in, using price data from the
 * brick meta-info manager. GetCheapestColorForBricks walks the selection, descending once into
 * each user-level submodel, and builds a part-to-LDraw-color map. ChangeBricksToCheapestColor then
 * hands that map to the BelleMex wrapper. If a part sits in a model flagged by
 * IsHaveMoreThanOneAssignedPartInWorld, it asks for confirmation first. The dialog's "don't show
 * again" choice lives in a field, read from PlayerPrefs in Initialize and written back in Dispose.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Script.UI_Script.PopUpDialog;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class CheapestColorBrickService : ICheapestColorBrickService, IInitializable, IDisposable
    {
        /// <summary>
        /// Set by the constructor and cleared in Dispose, so it is null before construction and
        /// after disposal.
        /// </summary>
        public static CheapestColorBrickService Instance { get; private set; }

        private const string PlayerPrefKeyName = "CheapestColorBrickServiceConfig";

        private IBrickMetaInfoManager _brickMetaInfoManager;
        private ColorLibrary _colorLibrary;
        private YesNoDialogWithDontShowAgainCheckBox_Factory _yesNoDialogWithDontShowAgainCheckBox_Factory;

        /// <summary>
        /// Shared settings for the confirmation shown when the selection touches a model flagged by
        /// IsHaveMoreThanOneAssignedPartInWorld.
        /// </summary>
        private static readonly YesNoDialogInitializationData k_SelectionIncludesPartsInSubmodelsDialogData =
            new YesNoDialogInitializationData()
            {
                Title = "Selection includes parts in submodels",
                Text =
                    "The selection includes parts in a submodel that might have linked submodels. Changes will also apply to linked submodels.",
                YesText = "Apply",
                NoText = "Cancel",
                PanelForOverlay = PanelForOverlayT.PanelForOverlay,
                CenterAlign = false,
                SpaceY = 2
            };

        /// <summary>
        /// When true the confirmation is skipped and colors are applied at once; loaded by
        /// Initialize and persisted only by Dispose.
        /// </summary>
        private bool _dontShowAgainLinkedSubModelWarning = false;


        public CheapestColorBrickService(
            IBrickMetaInfoManager brickMetaInfoManager,
            ColorLibrary colorLibrary,
            BelleMexWrapper belleMexWrapper,
            YesNoDialogWithDontShowAgainCheckBox_Factory yesNoDialogWithDontShowAgainCheckBox_Factory
        )
        {
            _brickMetaInfoManager = brickMetaInfoManager;
            _colorLibrary = colorLibrary;
            _belleMexWrapper = belleMexWrapper;
            _yesNoDialogWithDontShowAgainCheckBox_Factory = yesNoDialogWithDontShowAgainCheckBox_Factory;
            Instance = this;
        }

        public void Initialize()
        {
            LoadFromPlayerPrefs();
        }

        public void ChangeBricksToCheapestColor(List<LDrawPart> parts)
        {
            var partToColorDic = GetCheapestColorForBricks(parts);
            ChangeBricksToCheapestColor(partToColorDic);
        }

        /// <summary>
        /// The scan stops at the first flagged part. With the flag off, or with no flagged part,
        /// the change applies immediately.
        /// </summary>
        public void ChangeBricksToCheapestColor(Dictionary<LDrawPart, int> partToColorDic)
        {
            var showWarningDialog = false;
            if (!_dontShowAgainLinkedSubModelWarning)
            {
                foreach (var part in partToColorDic.Keys)
                {
                    if (part.ParentStep.ParentModel.IsHaveMoreThanOneAssignedPartInWorld)
                    {
                        showWarningDialog = true;
                        break;
                    }
                }
            }

            if (showWarningDialog)
            {
                var dialog = _yesNoDialogWithDontShowAgainCheckBox_Factory.Create(
                    k_SelectionIncludesPartsInSubmodelsDialogData);
                // Cancel drops the whole change; nothing is applied partially.
                dialog.OnSubmit += (isOkay) =>
                {
                    if (!isOkay)
                    {
                        return;
                    }

                    // Keys and Values of one Dictionary enumerate in matching order, so the two
                    // lists line up index by index as part and color.
                    _belleMexWrapper.changeBricksColor(new List<LDrawPart>(partToColorDic.Keys),
                        new List<int>(partToColorDic.Values), true);
                };

                // Takes effect on the next call whatever the user submits, even when they cancel.
                dialog.OnClickDontShowAgain += (isChecked) => { _dontShowAgainLinkedSubModelWarning = isChecked; };
            }
            else
            {
                _belleMexWrapper.changeBricksColor(new List<LDrawPart>(partToColorDic.Keys),
                    new List<int>(partToColorDic.Values), true);
            }
        }

        /// <summary>
        /// A fresh result and visited set are made per call, so submodel deduplication spans only
        /// this one selection.
        /// </summary>
        public Dictionary<LDrawPart, int> GetCheapestColorForBricks(List<LDrawPart> parts)
        {
            Dictionary<LDrawPart, int> resultDictionary = new Dictionary<LDrawPart, int>();
            var visitedModelsSet = new HashSet<LDrawModel>();
            GetCheapestColorForBricks(parts, resultDictionary, visitedModelsSet);
            return resultDictionary;
        }

        void GetCheapestColorForBricks(List<LDrawPart> parts, Dictionary<LDrawPart, int> resultDictionary,
            HashSet<LDrawModel> visitedModelsSet)
        {
            // A user-level submodel gets no entry of its own; its child parts are processed
            // instead, and only on its first visit. Example: two instances of the same submodel in
            // the selection contribute that submodel's parts once. The visited set also stops a
            // model that contains itself from recursing forever.
            foreach (var part in parts)
            {
                if (part.Model.IsUserLevelSubModel)
                {
                    if (!visitedModelsSet.Contains(part.Model))
                    {
                        visitedModelsSet.Add(part.Model);
                        GetCheapestColorForBricks(part.Model.SubLDrawPartsList, resultDictionary, visitedModelsSet);
                    }

                    continue;
                }

                GetCheapestColorForBrick(part, resultDictionary);
            }
        }

        void GetCheapestColorForBrick(LDrawPart part, Dictionary<LDrawPart, int> resultDic)
        {
            // Parts without an item mapping, or without listed colors, get no entry and so keep
            // their current color.
            if (!part.Model.IsBLItem)
            {
                return;
            }


            var availableColors = _brickMetaInfoManager.GetMetaInfo(part.Model.PartInfo.blItemNo)?.AvailableColors;
            if (availableColors == null || availableColors.Length == 0)
            {
                return;
            }

            // Colors with no price info count as price 0, and only strictly positive prices
            // compete. If no color has a positive price, the first listed color is used. Example:
            // prices 0, 4.5, 2.1 pick the third color. Ties keep the earlier color because the
            // comparison is strict.
            double minPrice = double.MaxValue;
            int minColorId = availableColors[0].ColorId;
            foreach (var colorInfo in availableColors)
            {
                double price = colorInfo.PriceInfo?.GetPrice()??0;
                if (minPrice > price && price > 0)
                {
                    minPrice = price;
                    minColorId = colorInfo.ColorId;
                }
            }

            // If the same part instance reaches here twice in one call, for example when it
            // appears twice in the input list, it keeps a single entry.
            resultDic[part] = _colorLibrary.GetLDrawColorCodeFromBLId(minColorId);
        }
        
        /// <summary>
        /// Called only from Dispose, so the choice survives restarts only when the service is
        /// disposed.
        /// </summary>
        private void SaveToPlayerPrefs()
        {
            var configData = new CheapestColorBrickService_LinkedSubModelWarningData();
            configData.DontShowAgain = _dontShowAgainLinkedSubModelWarning;
            PlayerPrefs.SetString(PlayerPrefKeyName, JsonConvert.SerializeObject(configData));
        }

        private void LoadFromPlayerPrefs()
        {
            // An absent key returns the empty string, leaving the default false; malformed JSON is
            // logged and also leaves the default.
            var jsonString = PlayerPrefs.GetString(PlayerPrefKeyName);
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }

            try
            {
                var configData =
                    JsonConvert.DeserializeObject<CheapestColorBrickService_LinkedSubModelWarningData>(jsonString);

                if (configData != null)
                {
                    _dontShowAgainLinkedSubModelWarning = configData.DontShowAgain;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void Dispose()
        {
            Instance = null;
            SaveToPlayerPrefs();
        }

        private BelleMexWrapper _belleMexWrapper;
    }

    class CheapestColorBrickService_LinkedSubModelWarningData
    {
        public bool DontShowAgain { get; set; }
    }
}
