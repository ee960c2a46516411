/*
 * Finds parts of the active model whose color is not among the colors listed for that part in the
 * brick meta info. It groups them by source model file and color into PartManipulator objects that
 * carry a suggested replacement color, and it can apply those suggestions. The open-model and
 * editing-submodel events rebuild everything at once through RebuildAll. Part edits and Zenject
 * model signals only add parts to _dirtyPartsSet; the owner then calls UpdateDataIfNecessary,
 * which rebuilds or runs the incremental UpdatePartsInDirty, and reads the result through
 * GetIssuedList. Both paths must keep the dictionaries below consistent with each other.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace PriviNex.PartUtils {
    public class ColorValidator {
        readonly SignalBus _signalBus;

        /// <summary>
        /// Model whose parts are checked: the part being edited as a submodel, or else the loaded
        /// file's active model. RebuildAll sets it, and UpdatePartsInDirty uses it to tell parts
        /// placed directly in it from parts inside submodels.
        /// </summary>
        LDrawModel _activeModel;

        /// <summary>
        /// Group registry mapping source model filename, then color code, to the manipulator that
        /// collects the flagged parts of that model and color. RebuildAll, _AddPart and
        /// ToggleGroupedFlag add entries, and _RemovePart drops one once its count reaches zero.
        /// </summary>
        readonly Dictionary<string, Dictionary<int, PartManipulator>> _issuedPartsGroupDic =
            new Dictionary<string, Dictionary<int, PartManipulator>>();

        /// <summary>
        /// Colors the user split apart, per model filename. A true entry makes HasGroup return
        /// false, so _AddPart gives new parts their own manipulator instead of joining the group.
        /// </summary>
        readonly Dictionary<string, Dictionary<int, bool>> _issuedPartsUnGroupFlagDic =
            new Dictionary<string, Dictionary<int, bool>>();

        /// <summary>
        /// Cached recursive contents of each user-level submodel, so UpdatePartsInDirty can
        /// withdraw the issues of its old contents after the submodel changes.
        /// </summary>
        readonly Dictionary<LDrawModel, ICollection<LDrawPart>> _modelToSubPartSetDic =
            new Dictionary<LDrawModel, ICollection<LDrawPart>>();

        /// <summary>
        /// How many times each flagged part was counted. A part reached through several submodel
        /// instances counts once per appearance, and _RemovePart withdraws the whole count from its
        /// manipulator.
        /// </summary>
        readonly Dictionary<LDrawPart, int> _partToCountDic = new Dictionary<LDrawPart, int>();
        /// <summary>
        /// Deduplicated list built lazily by GetIssuedList. Each path that changes the issue data
        /// sets it to null so the next call rebuilds it.
        /// </summary>
        List<PartManipulator> _cachedIssueList;
        /// <summary>
        /// Each flagged part mapped to the manipulator that currently holds it; several parts share
        /// one manipulator while they are grouped.
        /// </summary>
        readonly Dictionary<LDrawPart, PartManipulator> _partToIssueDic = new Dictionary<LDrawPart, PartManipulator>();
        /// <summary>
        /// Submodel instance part mapped to the model it referenced when last processed, so a part
        /// whose model has since changed can still find its old contents.
        /// </summary>
        readonly Dictionary<LDrawPart, LDrawModel> _partToSubmodelDic = new Dictionary<LDrawPart, LDrawModel>();
        /// <summary>
        /// Set by Clear and consumed by UpdateDataIfNecessary. It starts false, so the first
        /// rebuild comes from an event or from a Clear call.
        /// </summary>
        bool IsNeedRebuildAll;

        public ColorValidator(SignalBus signalBus) {
            _signalBus = signalBus;
            Init();
        }

        /// <summary>
        /// Several parts can map to the same manipulator, so the values pass through a HashSet
        /// before being cached; the list order is therefore not specified.
        /// </summary>
        public List<PartManipulator> GetIssuedList() {
            if (_cachedIssueList == null) {
                var hashSet = new HashSet<PartManipulator>();

                foreach (var keyValuePair in _partToIssueDic) {
                    hashSet.Add(keyValuePair.Value);
                }

                _cachedIssueList = new List<PartManipulator>(hashSet);
            }

            return _cachedIssueList;
        }

        /// <summary>
        /// Returns true unless the model file and color carry a true ungroup flag, so a missing
        /// entry counts as grouped.
        /// </summary>
        public bool HasGroup(LDrawPart part) {
            Dictionary<int, bool> dictionary;
            bool result;

            if (!_issuedPartsUnGroupFlagDic.TryGetValue(part.Model.OriginalFilenameIfExist, out dictionary) ||
                !dictionary.TryGetValue(part.ColorCode, out result)) return true;

            return !result;
        }

        PartManipulator GetGroupItem(LDrawPart part) {
            Dictionary<int, PartManipulator> dictionary;
            PartManipulator result;

            if (_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist, out dictionary) &&
                dictionary.TryGetValue(part.ColorCode, out result)) return result;

            return null;
        }

        /// <summary>
        /// True when another manipulator already holds a part with the same model whose color
        /// equals this one's source color, meaning there is something to merge with.
        /// </summary>
        public bool CheckGrouping(PartManipulator manipulator) {
            foreach (var keyValuePair in _partToIssueDic) {
                if (keyValuePair.Value != manipulator && keyValuePair.Key.Model == manipulator.FirstPart.Model &&
                    keyValuePair.Key.ColorCode == manipulator.SrcColor) return true;
            }

            return false;
        }

        /// <summary>
        /// Switches the parts of one model file and source color between grouped and ungrouped, and
        /// returns whether they end up grouped. When the color already has a group entry, a
        /// single-part manipulator returns true unchanged. Otherwise the entry is dropped, each
        /// part gets its own manipulator with its count restored from _partToCountDic, and the
        /// color is flagged ungrouped. Without an entry, the manipulator becomes the group if
        /// CheckGrouping finds partners, absorbs them, and the ungroup flag is removed.
        /// </summary>
        public bool ToggleGroupedFlag(PartManipulator manipulator) {
            Dictionary<int, PartManipulator> dictionary;

            if (_issuedPartsGroupDic.TryGetValue(manipulator.FirstPart.Model.OriginalFilenameIfExist, out dictionary) &&
                dictionary.ContainsKey(manipulator.SrcColor)) {
                if (manipulator._partSet.Count == 1) {
                    return true;
                }

                _cachedIssueList = null;
                dictionary.Remove(manipulator.SrcColor);

                Dictionary<int, bool> value;

                foreach (var part in manipulator._partSet) {
                    _partToIssueDic[part] = new PartManipulator(part, manipulator.SuggestedColor);
                    _partToIssueDic[part].Count = _partToCountDic[part];
                }

                if (!_issuedPartsUnGroupFlagDic.TryGetValue(manipulator.FirstPart.Model.OriginalFilenameIfExist,
                        out value))
                    _issuedPartsUnGroupFlagDic[manipulator.FirstPart.Model.OriginalFilenameIfExist] = value =
                        new Dictionary<int, bool>();

                value[manipulator.SrcColor] = true;
                return false;
            }

            if (!CheckGrouping(manipulator)) {
                return false;
            }

            _cachedIssueList = null;

            if (dictionary == null) {
                dictionary = new Dictionary<int, PartManipulator>();
                _issuedPartsGroupDic.Add(manipulator.FirstPart.Model.OriginalFilenameIfExist, dictionary);
            }

            dictionary[manipulator.SrcColor] = manipulator;

            // Works on a copy of the values because the loop writes back into _partToIssueDic.
            var list = new List<PartManipulator>(_partToIssueDic.Values);

            foreach (var partManipulator in list) {
                // Skips manipulators of other models or colors, and the target itself.
                if (manipulator.FirstPart.Model != partManipulator.FirstPart.Model ||
                    manipulator.SrcColor != partManipulator.SrcColor || manipulator == partManipulator) continue;

                manipulator.Merge(partManipulator);
                // Only FirstPart is remapped, which covers every part when each merged manipulator
                // holds one part, as the split branch above creates them.
                _partToIssueDic[partManipulator.FirstPart] = manipulator;
            }

            _issuedPartsUnGroupFlagDic[manipulator.FirstPart.Model.OriginalFilenameIfExist].Remove(manipulator
                .SrcColor);

            return true;
        }

        /// <summary>
        /// Starts from an empty state and scans the active model in two passes. The first pass
        /// records which direct children are user-level submodel instances, with their recursive
        /// contents. The second pass counts and groups the flagged parts among all parts reached
        /// recursively through those submodels.
        /// </summary>
        void RebuildAll() {
            Clear();
            IsNeedRebuildAll = false;

            // With no loaded file everything stays empty, and since IsNeedRebuildAll is already
            // false no rebuild is retried until the next Clear.
            if (Script.Services.LoadedFileService.Instance.LoadedFile == null) {
                return;
            }

            List<LDrawPart> list = null;

            if (SubModelEditingManager.Instance.IsEditingPart) {
                _activeModel = SubModelEditingManager.Instance.EditingPart.Model;
            }
            else {
                _activeModel = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel;
            }

            try {
                list = _activeModel.SubLDrawPartsList;
            }
            catch (System.Exception e) {
                throw new System.Exception("ActiveModel is Null", e);
            }

            // Add throws on a part listed twice; the catch rethrows with the part name and
            // GameWorld's last parts-count exception.
            foreach (var subPart in list) {
                try {
                    if (subPart.Model.IsUserLevelSubModel) {
                        _partToSubmodelDic.Add(subPart, subPart.Model);
                        _modelToSubPartSetDic[subPart.Model] = subPart.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet;
                    }
                }
                catch (System.Exception e) {
                    string exceptionMessage = string.Format("Part.Model is Null: {0}, {1}\n", subPart.Model, subPart.PartName) + 
                        "File parts load exception: " + string.Format("{0}", GameWorld.Current.LastCompletedModelPartsCountException);
                    throw new System.Exception(exceptionMessage, e);
                }
            }

            try {
                list = _activeModel.RecursiveSubLDrawPartsInUserLevelSubModelList;
            }
            catch (System.Exception e) {
                throw new System.Exception("ActiveModel is Null", e);
            }

            // A part seen again, for example inside a second instance of the same submodel, adds
            // one to its manipulator and count, so three appearances end with a count of 3. An
            // unseen part joins an existing group for its model file and color, or is evaluated
            // and, when flagged, starts a new group.
            foreach (var part in list) {
                try {
                    PartManipulator manipulatorItem;
                    if (_partToIssueDic.TryGetValue(part, out manipulatorItem)) {
                        manipulatorItem.Add(part, 1);
                        int oldCount;
                        _partToCountDic.TryGetValue(part, out oldCount);
                        _partToCountDic[part] = oldCount + 1;
                    }
                    else {
                        var item = GetGroupItem(part);

                        if (item != null) {
                            item.Add(part, 1);
                            int oldCount;
                            _partToCountDic.TryGetValue(part, out oldCount);
                            _partToCountDic[part] = oldCount + 1;
                            _partToIssueDic.Add(part, item);
                        }
                        else {
                            int suggestedColor;

                            if (Evaluate(part, out suggestedColor)) {
                                var manipulator = new PartManipulator(part, suggestedColor);
                                _partToIssueDic.Add(part, manipulator);
                                _partToCountDic.Add(part, 1);
                                Dictionary<int, PartManipulator> dictionary;

                                if (!_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist,
                                        out dictionary))
                                    _issuedPartsGroupDic.Add(part.Model.OriginalFilenameIfExist,
                                        dictionary = new Dictionary<int, PartManipulator>());

                                dictionary.Add(part.ColorCode, manipulator);
                            }
                        }
                    }
                }
                catch (System.Exception e) {
                    throw new System.Exception(string.Format("Part.Model is Null: {0}, {1}", part.Model, part.PartName), e);
                }
            }
        }

        /// <summary>
        /// Adds one appearance of a flagged part. Given a manipulator, it just adds the part to it.
        /// Otherwise the part joins or creates the group for its model file and color; if that
        /// color is marked ungrouped, it gets its own manipulator, which is not registered as a
        /// group. Either way the part's count rises by one.
        /// </summary>
        void _AddPart(LDrawPart part, int suggestedColor, PartManipulator item = null) {
            if (item == null) {
                if (HasGroup(part)) {
                    Dictionary<int, PartManipulator> dictionary;

                    if (!_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist, out dictionary))
                        _issuedPartsGroupDic.Add(part.Model.OriginalFilenameIfExist,
                            dictionary = new Dictionary<int, PartManipulator>());

                    if (!dictionary.TryGetValue(part.ColorCode, out item)) {
                        item = new PartManipulator(part, suggestedColor);
                        dictionary.Add(part.ColorCode, item);
                    }
                    else {
                        item.Add(part, 1);
                    }
                }
                else {
                    item = new PartManipulator(part, suggestedColor);
                }
            }
            else {
                item.Add(part, 1);
            }

            _partToIssueDic[part] = item;

            int oldCount;
            _partToCountDic.TryGetValue(part, out oldCount);
            _partToCountDic[part] = oldCount + 1;
        }

        /// <summary>
        /// Withdraws every counted appearance of a part at once, then unregisters its
        /// model-and-color group if that group's count has fallen to zero or below, so the next
        /// _AddPart creates a fresh group.
        /// </summary>
        void _RemovePart(LDrawPart part) {
            PartManipulator manipulatorItem;

            if (_partToIssueDic.TryGetValue(part, out manipulatorItem)) {
                manipulatorItem.Remove(part, _partToCountDic[part]);
                _partToIssueDic.Remove(part);
                _partToCountDic.Remove(part);

                Dictionary<int, PartManipulator> manipulatorDictionary;
                PartManipulator groupItem;
                if (_issuedPartsGroupDic.TryGetValue(part.Model.OriginalFilenameIfExist, out manipulatorDictionary) &&
                    manipulatorDictionary.TryGetValue(part.ColorCode, out groupItem) && groupItem.Count <= 0) {
                    manipulatorDictionary.Remove(part.ColorCode);
                }
            }
        }

        /// <summary>
        /// Re-adds a part only when Evaluate still flags it and it is present; it never removes,
        /// because UpdatePartsInDirty has already withdrawn the part's old issue. ignoreRemove is
        /// passed for parts inside a submodel, whose presence follows the instance being processed.
        /// </summary>
        void UpdatePartInDirty(LDrawPart part, bool ignoreRemove = false) {
            var isRemoved = part.IsRemoved && !ignoreRemove;

            int suggestedColor;

            if (Evaluate(part, out suggestedColor) && !isRemoved) {
                PartManipulator manipulatorItem;
                _partToIssueDic.TryGetValue(part, out manipulatorItem);
                _AddPart(part, suggestedColor, manipulatorItem);
            }
        }

        /// <summary>
        /// Runs in two phases. The queue phase withdraws the old issues of each dirty part and
        /// widens the work: instances of a submodel containing an edited part are queued, and all
        /// instances sharing a changed submodel are marked dirty. That widening is needed because
        /// _RemovePart takes away a shared sub part's whole count, and each instance must add it
        /// back. The second phase re-evaluates dirty parts placed directly in the active model,
        /// expanding submodel instances into their contents.
        /// </summary>
        void UpdatePartsInDirty() {
            var partsQueue = new Queue<LDrawPart>(_dirtyPartsSet);

            while (partsQueue.Count != 0) {
                var part = partsQueue.Dequeue();

                // A part edited inside a submodel affects every placement of that submodel, so the
                // instances subscribed to it are queued.
                if (part.ParentStep != null && part.ParentStep.ParentModel != _activeModel) {
                    foreach (var subscribedPart in part.ParentStep.ParentModel.SubscribedPartsSetForSubModel) {
                        if (!_dirtyPartsSet.Contains(subscribedPart)) {
                            partsQueue.Enqueue(subscribedPart);
                        }
                    }
                }

                if (part.Model != null && part.Model.IsUserLevelSubModel) {
                    LDrawModel cachedSubmodel;
                    ICollection<LDrawPart> cachedSubParts;

                    // Only an instance processed before has cached contents to withdraw.
                    if (_partToSubmodelDic.TryGetValue(part, out cachedSubmodel) &&
                        _modelToSubPartSetDic.TryGetValue(cachedSubmodel, out cachedSubParts)) {
                        foreach (var subPart in cachedSubParts) {
                            _RemovePart(subPart);
                        }

                        _modelToSubPartSetDic.Remove(cachedSubmodel);
                        foreach (var subPart in cachedSubmodel.SubscribedPartsSetForSubModel) {
                            _dirtyPartsSet.Add(subPart);
                        }

                        // this is for change submodel name
                        foreach (var subPart in part.Model.SubscribedPartsSetForSubModel) {
                            _dirtyPartsSet.Add(subPart);
                        }
                    }
                }
                else {
                    LDrawModel oldSubmodel;
                    ICollection<LDrawPart> oldSubParts;

                    // A part that used to be a submodel instance loses its cached contents the
                    // same way before its own issue is removed.
                    if (_partToSubmodelDic.TryGetValue(part, out oldSubmodel)) {
                        _partToSubmodelDic.Remove(part);

                        if (_modelToSubPartSetDic.TryGetValue(oldSubmodel, out oldSubParts)) {
                            foreach (var subPart in oldSubParts) {
                                _RemovePart(subPart);
                            }

                            _modelToSubPartSetDic.Remove(oldSubmodel);
                            foreach (var subPart in oldSubmodel.SubscribedPartsSetForSubModel) {
                                _dirtyPartsSet.Add(subPart);
                            }
                        }
                    }

                    _RemovePart(part);
                }
            }

            // Only parts placed directly in the active model are re-added; parts inside submodels
            // come back through the instance that contains them.
            foreach (var part in _dirtyPartsSet) {
                if (part.ParentStep != null && part.ParentStep.ParentModel != null &&
                    part.ParentStep.ParentModel == _activeModel) {
                    var isRemoved = part.IsRemoved;

                    if (part.Model != null && part.Model.IsUserLevelSubModel) {
                        // A removed instance only drops its mapping, since its contents were
                        // withdrawn in the queue phase.
                        if (isRemoved) {
                            _partToSubmodelDic.Remove(part);
                        }
                        else {
                            // Each instance adds its contents once, so two dirty instances of one
                            // submodel give each flagged sub part a count of 2, as RebuildAll
                            // would.
                            var listInSubmodel = part.Model.RecursiveSubLDrawPartsInUserLevelSubModelList;

                            foreach (var subPart in listInSubmodel) {
                                UpdatePartInDirty(subPart, true);
                            }

                            _partToSubmodelDic[part] = part.Model;
                            _modelToSubPartSetDic[part.Model] = listInSubmodel;
                        }
                    }
                    else {
                        UpdatePartInDirty(part);
                    }
                }
            }

            _dirtyPartsSet.Clear();
        }

        readonly HashSet<LDrawPart> _dirtyPartsSet = new HashSet<LDrawPart>();

        /// <summary>
        /// Brings the data up to date and returns true when the caller should fetch GetIssuedList
        /// again. That happens after a rebuild, after processing dirty parts, or when the cached
        /// list was dropped, for example by ToggleGroupedFlag.
        /// </summary>
        public bool UpdateDataIfNecessary() {
            if (IsNeedRebuildAll) {
                _cachedIssueList = null;
                RebuildAll();
                IsNeedRebuildAll = false;
                return true;
            }
            else if (_dirtyPartsSet.Count != 0) {
                _cachedIssueList = null;
                UpdatePartsInDirty();
                return true;
            }
            else if (_cachedIssueList == null) {
                return true;
            }

            return false;
        }

        void LogIssuedPartList() {
            Debug.Log(string.Format("_partToIssueDic: {0}", _partToIssueDic.Count));

            foreach (var item in _partToIssueDic) {
                Debug.Log(string.Format("{0}_{1}: {2}", item.Key.PartName, item.Key.GetHashCode(), item.Value.Count));
            }
        }

        void HandleNeedRebuildAll() {
            RebuildAll();
        }

        /// <summary>
        /// Generic so one handler serves every model signal; each item is passed on, and
        /// HandleUpdatedPart drops primitives that are not parts.
        /// </summary>
        void HandlePrimitivesChangedSignal<T>(Script.StudioZenject.Signals.Model.ItemsChangedBaseSignal<T> signal)
            where T : LDrawPrimitive {
            foreach (var part in signal.Items) {
                HandleUpdatedPart(part);
            }
        }

        /// <summary>
        /// Only records the part, leaving the work to UpdateDataIfNecessary, so many edits in a row
        /// are processed once.
        /// </summary>
        void HandleUpdatedPart(LDrawPrimitive primitive) {
            var part = primitive as LDrawPart;
            if (part == null) return;
            _dirtyPartsSet.Add(part);
        }

        public void Init() {
            InitEventHandler();
        }

        void InitEventHandler() {
            BelleMex.Instance.onCompleteOpenModel += HandleNeedRebuildAll;
            LDrawPart.onModelModified_s += HandleUpdatedPart;

            SubModelEditingManager.Instance.onEditingSubModelChanged += HandleNeedRebuildAll;

            _signalBus.Subscribe<Script.StudioZenject.Signals.Model.PrimitivesAddedSignal>(
                HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus.Subscribe<Script.StudioZenject.Signals.Model.PrimitivesRemovedSignal>(
                HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus.Subscribe<Script.StudioZenject.Signals.Model.PrimitivesColorChangedSignal>(
                HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus.Subscribe<Script.StudioZenject.Signals.Model.PartsModelChangedSignal>(
                HandlePrimitivesChangedSignal<LDrawPart>);
        }

        /// <summary>
        /// Clears all data, which also sets IsNeedRebuildAll, then removes the handlers
        /// InitEventHandler added.
        /// </summary>
        public void CleanUp() {
            Clear();

            if (BelleMex.Instance != null) {
                BelleMex.Instance.onCompleteOpenModel -= HandleNeedRebuildAll;
            }

            LDrawPart.onModelModified_s -= HandleUpdatedPart;

            SubModelEditingManager.Instance.onEditingSubModelChanged -= HandleNeedRebuildAll;

            _signalBus.TryUnsubscribe<Script.StudioZenject.Signals.Model.PrimitivesAddedSignal>(
                HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus.TryUnsubscribe<Script.StudioZenject.Signals.Model.PrimitivesRemovedSignal>(
                HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus.TryUnsubscribe<Script.StudioZenject.Signals.Model.PrimitivesColorChangedSignal>(
                HandlePrimitivesChangedSignal<LDrawPrimitive>);
            _signalBus.TryUnsubscribe<Script.StudioZenject.Signals.Model.PartsModelChangedSignal>(
                HandlePrimitivesChangedSignal<LDrawPart>);
        }

        /// <summary>
        /// Empties every cache and sets IsNeedRebuildAll, so the next UpdateDataIfNecessary
        /// rebuilds from scratch; RebuildAll calls it first and then resets the flag.
        /// </summary>
        public void Clear() {
            IsNeedRebuildAll = true;
            _cachedIssueList = null;
            _dirtyPartsSet.Clear();
            _partToIssueDic.Clear();
            _issuedPartsGroupDic.Clear();
            _issuedPartsUnGroupFlagDic.Clear();
            _partToSubmodelDic.Clear();
            _modelToSubPartSetDic.Clear();
            _partToCountDic.Clear();
        }

        /// <summary>
        /// Recolors every part in the manipulator's set to its suggested color in one call.
        /// </summary>
        public void ApplySuggested(PartManipulator partManipulator) {
            BelleMexWrapper.Instance.changeBricksColor(new List<LDrawPart>(partManipulator._partSet), partManipulator.SuggestedColor);
        }

        public void ApplySuggested(List<PartManipulator> partManipulators) {
            foreach (var partManipulator in partManipulators) {
                ApplySuggested(partManipulator);
            }
        }

        /// <summary>
        /// Returns true when the part should be flagged, with suggestedColorCode set to the
        /// proposed color; it starts as the part's current color and keeps that value on every
        /// early exit. Parts without a model, PartInfo or meta info are not flagged. Parts whose
        /// meta info has a null or empty color array are flagged and keep their current color as
        /// the suggestion.
        /// </summary>
        public bool Evaluate(LDrawPart part, out int suggestedColorCode) {
            suggestedColorCode = part.ColorCode;

            if (part.Model == null || part.Model.PartInfo == null) {
                return false;
            }

            var partInfo = BLBrickMetaInfoManager.Instance.GetMetaInfo(part.Model.PartInfo.blItemNo);

            if (partInfo == null) {
                return false;
            }

            var partColors = partInfo.AvailableColors;

            if (partColors == null) {
                Debug.Log("--ALERT: no valid colors for model [" + part.PartName + "]");
                return true;
            }

            var originalStudioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(part.ColorCode);

            var partColorCodesFromId = new List<int>();
            var partColorCodesFromCategory = new List<int>();

            // Entries with ColorId 0 are skipped. A candidate also enters the category list when
            // its studio color has the same category name as the part's current color.
            foreach (var partColor in partColors) {
                if (partColor.ColorId != 0) {
                    var colorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(partColor.ColorId);
                    var sc = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
                    partColorCodesFromId.Add(colorCode);
                    if (sc.CategoryName == originalStudioColor.CategoryName) partColorCodesFromCategory.Add(colorCode);
                }
            }

            if (partColors.Length == 0) {
                Debug.Log("--ALERT: no valid colors for model [" + part.PartName + "]");
                return true;
            }

            // The part's current color is listed for it, so there is nothing to flag.
            if (partColorCodesFromId.Contains(part.ColorCode)) {
                return false;
            }

            var origColor = ColorLibrary.Instance.GetColorForLDrawCode(part.ColorCode);
            // Colors from the same category are preferred: if any exist, only they are searched
            // for the nearest color; otherwise all listed colors are searched.
            var hasCategoryMatches = partColorCodesFromCategory.Count > 0;
            suggestedColorCode = ColorLibrary.Instance.GetSimilarColorCodeForColor_CIE(origColor, false, hasCategoryMatches ? partColorCodesFromCategory : partColorCodesFromId, 1000);

            return true;
        }
    }
}
