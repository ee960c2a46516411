/*
 * Runs the color-issue panel. Each frame it asks the validator whether its data changed. If so, it
 * creates a row for each issued manipulator, destroys rows whose manipulator is no longer issued,
 * refreshes the summary and clears the selection. Rows are kept both in a dictionary keyed by
 * manipulator and in a list whose order drives range selection. Selection changes set a flag, and
 * the next Update passes the selected parts to the game world as its enabled set, or clears that
 * set when nothing is selected. With two or more rows selected, the group-apply panel offers only
 * the colors every selected part lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriviNex.PartUtils;
using Infohazard.Core;
using Script.UI_Script.Viewport;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace PriviNex.UI
{
    public class ColorValidatorUIBehaviour : MonoBehaviour
    {
        [SerializeField] private SBButton            autoFixButton;
        [SerializeField] private UIFlow              contentRootUIFlow;
        [SerializeField] private GameObject          gameWorld;
        [SerializeField] private Material            ghostMaterial;
        [SerializeField] private ColorValidatorGroupApplyUIBehaviour groupApplyUI;
        [SerializeField] private UILabel             infoLabel;
        [SerializeField] private GameObject          partUITemplate;
        [SerializeField] private GameObject          scrollbarRoot;
        [SerializeField] private GameObject          uploadToPopup;
        /// <summary>
        /// Colors listed by every selected row; UpdateMultiIssueColors rebuilds it and UpdateUI
        /// passes it to the group-apply panel.
        /// </summary>
        private readonly     List<StudioColor>       _multiIssueColors = new List<StudioColor>();
        private readonly     Dictionary<PartManipulator, ColorValidatorPartUIBehaviour> _partUIDict      = new Dictionary<PartManipulator, ColorValidatorPartUIBehaviour>();
        /// <summary>
        /// Rows in creation order; SelectRange uses these indices, and removing a row keeps the
        /// others in order.
        /// </summary>
        private readonly     List<ColorValidatorPartUIBehaviour>       _partUIList       = new List<ColorValidatorPartUIBehaviour>();
        private readonly     List<ColorValidatorPartUIBehaviour>       _selectedCvPartUIs = new List<ColorValidatorPartUIBehaviour>();
        private              PriviNex.PartUtils.ColorValidator _colorValidator;
        public               bool                _eventsInitialized;
        /// <summary>
        /// Clear sets this again, so the expand-all preference applies on the next tab open after a
        /// clear.
        /// </summary>
        private              bool                _firstVisit = true;
        private              bool                _initialized;
        /// <summary>
        /// Requests a ghost-mode refresh in the next Update, so several selection changes in one
        /// frame lead to one refresh.
        /// </summary>
        private              bool                _isNeedUpdateGhostMode;
        private              bool                _isOpen;
        /// <summary>
        /// Widget width seen in the previous Update; when it changes, every row is resized.
        /// </summary>
        private              int                 _lastWidth;
        private              int                 _numUnavailableColorParts;
        [CanBeNull]
        private              SignalBus           _signalBus;
        private              UIWidget            _widget;
        private              string              _searchText = string.Empty;

        /// <summary>
        /// Full setup runs only once. Every enable attaches the deselect-click handler,
        /// because OnDisable's ClearEvents detaches it.
        /// </summary>
        private void OnEnable()
        {
            Viewport_BrickControl.OnDeselectClick += BrickControlOnOnDeselectClick;

            if (_initialized)
            {
                return;
            }

            // The validator is created with the resolved signal bus before anything else uses it;
            // Update and ClearEvents call it without a null check.
            _signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
                    
            _colorValidator = new PriviNex.PartUtils.ColorValidator(_signalBus);
            InitEvents();

            // The template is hidden so that only its clones appear in the list.
            if (partUITemplate != null)
                partUITemplate.gameObject.SetActive(false);

            _widget = gameObject.GetComponent<UIWidget>();
            _widget.ResetAnchors();

            _initialized = true;
        }

        /// <summary>
        /// Detaches events, folds and drops the selection, and refreshes ghost mode at once; with
        /// the selection empty, that clears the game world's enabled parts.
        /// </summary>
        private void OnDisable()
        {
            ClearEvents();
            DeselectAll ();
            UpdateGhostMode();
        }

        private void OnDestroy()
        {
            // Calls CleanUp on the validator, then detaches the events like OnDisable does.
            _colorValidator.CleanUp();
            ClearEvents();
        }

        private void InitEvents()
        {
            // The flag keeps a second call from subscribing the handler twice.
            if (_eventsInitialized) return;
            groupApplyUI.OnApply                  += GroupApplyUIOnApply;
            _eventsInitialized                    =  true;
        }

        /// <summary>
        /// Also clears _eventsInitialized; the group-apply handler itself stays attached.
        /// </summary>
        public void ClearEvents()
        {
            _colorValidator.Clear();
            groupApplyUI.Clear();
            Viewport_BrickControl.OnDeselectClick -= BrickControlOnOnDeselectClick;

            _eventsInitialized = false;
        }

        private void BrickControlOnOnDeselectClick()
        {
            // Deselect clicks in the viewport clear the selection only while the tab is open.
            if (_isOpen) DeselectAll();
        }

        /// <summary>
        /// Sends the manipulators of all selected rows to the validator in one call to apply their
        /// suggested colors, then closes the group panel.
        /// </summary>
        private void GroupApplyUIOnApply()
        {
            var apply = new List<PartManipulator>();

            foreach (var partIssueUI in _selectedCvPartUIs) apply.Add(partIssueUI.Manipulator);

            _colorValidator.ApplySuggested(apply);
            groupApplyUI.Close();
        }

        private void UpdateAnchors()
        {
            foreach (var pair in _partUIDict)
                pair.Value.Size();
        }

        /// <summary>
        /// Sums part counts over the issued manipulators, so it counts parts, not rows: two
        /// manipulators with 3 and 2 parts give 5.
        /// </summary>
        private void UpdateNumUnavailableColorParts()
        {
            _numUnavailableColorParts = 0;

            foreach (var manipulator in _colorValidator.GetIssuedList())
                _numUnavailableColorParts += manipulator.Count;
        }

        /// <summary>
        /// Syncs one manipulator with its row. An unseen invalid manipulator gets a new row wired
        /// to six row events. A known manipulator that is now valid has its row removed from both
        /// collections and destroyed. A known invalid one is reactivated and redrawn. An unseen
        /// valid manipulator is ignored.
        /// </summary>
        private void UpdateUI(PartManipulator partManip)
        {
            if (!_partUIDict.TryGetValue(partManip, out var partIssueUI))
            {
                // New issue
                if (partManip.IsInvalidColor)
                {
                    partIssueUI = ColorValidatorPartUIBehaviour.Create(partUITemplate, Vector3.zero, Quaternion.identity, contentRootUIFlow.gameObject.transform);

                    partIssueUI.OnSelected     += PartUI_OnSelected;
                    partIssueUI.OnDeselected   += PartUI_OnDeselected;
                    partIssueUI.OnStateChanged += PartUIOnOnStateChanged;
                    partIssueUI.OnApply        += PartUIOnOnApply;
                    partIssueUI.OnGroup        += PartUIOnOnGroup;
                    partIssueUI.OnUngroup      += PartUIOnOnUngroup;

                    // The name is the dictionary size at creation, so the first row is "0"; after
                    // removals a name can repeat.
                    partIssueUI.name = _partUIDict.Count.ToString();
                    partIssueUI.SetManipulator(partManip);
                    partIssueUI.gameObject.SetActive(true);

                    _partUIDict.Add(partManip, partIssueUI);
                    _partUIList.Add(partIssueUI);
                }
            }
            else
            {
                if (!partManip.IsInvalidColor)
                {
                    // Remove solved issue
                    var go = partIssueUI.gameObject;
                    _partUIDict.Remove(partManip);
                    _partUIList.Remove(partIssueUI);
                    partIssueUI.gameObject.SetActive(false);
                    // Destroyed immediately, after being dropped from both collections and
                    // deactivated.
                    UnityEngine.Object.DestroyImmediate(go);
                }
                else
                {
                    // Update existing issue
                    partIssueUI.Uncollapse();
                    partIssueUI.UpdateUI();
                }
            }
        }

        /// <summary>
        /// On the first visit since the panel was built or last cleared, the expand-all preference
        /// opens and selects every closed row. Then the panel is marked open and redrawn.
        /// </summary>
        public void TabOpened()
        {
            if (_firstVisit)
            {
                if (Preferences.Instance.BelleMexConfig.ExpandAll) 
                    ExpandAll();
                
                _firstVisit = false;
            }

            _isOpen = true;
            UpdateUI();
        }

        public void TabClosed()
        {
            _isOpen = false;
        }

        /// <summary>
        /// Copies the manipulator's part set into a list and recolors all those parts to the row's
        /// destination color through the wrapper.
        /// </summary>
        private void PartUIOnOnApply(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            var parts = new List<LDrawPart>(colorValidatorPartUI.Manipulator._partSet);
            BelleMexWrapper.Instance.changeBricksColor(parts, colorValidatorPartUI.Manipulator.DstColor);
        }

        /// <summary>
        /// Marks the row as a group root and then toggles the flag; the group handler only toggles.
        /// </summary>
        private void PartUIOnOnUngroup(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            colorValidatorPartUI.IsGroupRoot = true;
            _colorValidator.ToggleGroupedFlag(colorValidatorPartUI.Manipulator);
        }

        private void PartUIOnOnGroup(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            _colorValidator.ToggleGroupedFlag(colorValidatorPartUI.Manipulator);
        }

        private void PartUIOnOnStateChanged(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            UpdateUI();
        }

        /// <summary>
        /// With nothing selected, the enabled parts are cleared. Otherwise the parts of every
        /// selected row are gathered into one list and set as the enabled parts. Nothing happens
        /// when there is no current game world.
        /// </summary>
        private void UpdateGhostMode()
        {
            if (GameWorld.Current == null) return;

            if (_selectedCvPartUIs.Count == 0)
            {
                GameWorld.Current.ClearEnableParts();
            }
            else
            {
                var partList = new List<LDrawPart>();

                foreach (var partIssueUI in _selectedCvPartUIs)
                    partList.AddRange(partIssueUI.Manipulator._partSet);

                GameWorld.Current.SetToEnableParts(partList);
            }
        }

        /// <summary>
        /// Updates only the selection list and the refresh flag; the row's own state is left to the
        /// caller.
        /// </summary>
        private void DeselectPartIssue(ColorValidatorPartUIBehaviour partUI)
        {
            _selectedCvPartUIs.Remove(partUI);

            _isNeedUpdateGhostMode = true;
        }

        /// <summary>
        /// Folds from a snapshot, so changes to the selection list during the folds cannot disturb
        /// the loop.
        /// </summary>
        public void DeselectAll()
        {
            var validatorPartUIBehaviours = _selectedCvPartUIs.ToList();

            foreach (var partIssueUI in validatorPartUIBehaviours)
                if (partIssueUI != null)
                    partIssueUI.Fold();

            // With nothing selected, no ghost-mode refresh is requested.
            if (_selectedCvPartUIs.Count == 0) return;
            _selectedCvPartUIs.Clear();
            _isNeedUpdateGhostMode = true;
        }

        private void PartUI_OnDeselected(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            DeselectPartIssue(colorValidatorPartUI);

            UpdateAnchors();
            UpdateUI();
        }

        /// <summary>
        /// Both ends are inclusive and the loop stops at the list's end, so an endIdx equal to
        /// Count stops at the last row. Rows already selected are skipped; the others are unfolded
        /// and added.
        /// </summary>
        private void SelectRange(int startIdx, int endIdx)
        {
            for (int i = startIdx; i <= endIdx && i < _partUIList.Count; i++)
            {
                if (_selectedCvPartUIs.Contains(_partUIList[i])) continue;
                _partUIList[i].Unfold();
                _selectedCvPartUIs.Add(_partUIList[i]);
            }

            _isNeedUpdateGhostMode = true;
        }

        /// <summary>
        /// Command keys add the row to the selection, Shift selects a range, and otherwise the row
        /// replaces the selection. Command is tested first, so with both held the row is simply
        /// added.
        /// </summary>
        private void PartUI_OnSelected(ColorValidatorPartUIBehaviour colorValidatorPartUI)
        {
            // Clear brick selection for ghost mode
            if (SelectionManager.Instance.SelectingCount != 0)
            {
                SelectionManager.Instance.clearSelection();
            }

            var continueSelecting = false;
            var rangeSelecting    = false;

            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                continueSelecting = true;

            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                rangeSelecting = true;

            if (continueSelecting)
            {
                if (!_selectedCvPartUIs.Contains(colorValidatorPartUI))
                    _selectedCvPartUIs.Add(colorValidatorPartUI);
            }
            else if (rangeSelecting)
            {
                // The range runs between the clicked row and the lowest index among the selected
                // rows. Clicking index 2 with index 5 selected selects 2 to 5; with index 0
                // selected it selects 0 to 2. With nothing selected, endIdx stays at Count, so the
                // clicked row and every row after it are selected.
                var startIdx = _partUIList.IndexOf(colorValidatorPartUI);
                var endIdx   = _partUIList.Count;

                foreach (var partIssueUI in _selectedCvPartUIs)
                {
                    var partIndex = _partUIList.IndexOf(partIssueUI);

                    if (partIndex < endIdx)
                        endIdx = partIndex;
                }

                if (startIdx < endIdx)
                {
                    SelectRange(startIdx, endIdx);
                }
                else
                {
                    SelectRange(endIdx, startIdx);
                }
            }
            else
            {
                // Folds every previously selected row from a copy, then leaves the clicked row as
                // the only selection.
                foreach (var partIssueUI in _selectedCvPartUIs.ToList())
                    partIssueUI.Fold();

                _selectedCvPartUIs.Clear();
                _selectedCvPartUIs.Add(colorValidatorPartUI);
            }

            UpdateAnchors();
            UpdateUI();

            gameObject.BroadcastMessage("UpdateScrollSize");

            _isNeedUpdateGhostMode = true;
        }

        /// <summary>
        /// Hides all rows and forgets them without destroying them, resets the first-visit flag and
        /// redraws the summary; the validator is not touched here.
        /// </summary>
        public void Clear()
        {
            _firstVisit = true;

            foreach (var pair in _partUIDict)
                pair.Value.gameObject.SetActive(false);

            _selectedCvPartUIs.Clear();
            _partUIDict.Clear();
            _partUIList.Clear();

            UpdateNumUnavailableColorParts();
            UpdateUI();
        }

        /// <summary>
        /// Refreshes the summary: the count label, the layout broadcasts and the flow layout. The
        /// auto button is enabled only when some part has an unavailable color. With more than one
        /// selected row the group panel opens with the count and the common colors; otherwise it
        /// closes with a count of 0.
        /// </summary>
        private void UpdateUI()
        {
            UpdateNumUnavailableColorParts();

            scrollbarRoot.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
            gameObject.BroadcastMessage("UpdateScrollSize", SendMessageOptions.DontRequireReceiver);

            infoLabel.text = "Unavailable colors (" + _numUnavailableColorParts + ")";
            contentRootUIFlow.Reposition();

            autoFixButton.isEnabled = _numUnavailableColorParts > 0;

            if (_selectedCvPartUIs.Count > 1)
            {
                UpdateMultiIssueColors();

                groupApplyUI.SetInfoText(_selectedCvPartUIs.Count);
                groupApplyUI.SetColors(_multiIssueColors);

                groupApplyUI.Open();
            }
            else
            {
                groupApplyUI.SetInfoText(0);
                groupApplyUI.Close();
            }

            _widget.UpdateAnchors();
        }

        /// <summary>
        /// Counts, for each color id, how many selected rows list it, then keeps the ids whose
        /// count equals the selection size. Rows A {1,4} and B {4,7} give 1→1, 4→2, 7→1, so only 4
        /// is kept. A selected row without part info adds nothing, so no count can reach the
        /// selection size and the result is empty.
        /// </summary>
        private void UpdateMultiIssueColors()
        {
            var countDict = new Dictionary<int, int>();

            foreach (var partIssueUI in _selectedCvPartUIs)
            {
                if (partIssueUI.Manipulator.Info == null) continue;

                foreach (var info in partIssueUI.Manipulator.Info.AvailableColors)
                {
                    if (countDict.ContainsKey(info.ColorId))
                        countDict[info.ColorId]++;
                    else
                        countDict.Add(info.ColorId, 1);
                }
            }

            _multiIssueColors.Clear();

            var numPartUIs = _selectedCvPartUIs.Count;

            foreach (var kv in countDict)
            {
                if (kv.Value != numPartUIs) continue;
                var studioColor = ColorLibrary.Instance.GetStudioColor(kv.Key);
                _multiIssueColors.Add(studioColor);
            }
        }

        private void Update()
        {
            // When the validator's data changed, every issued manipulator is marked invalid and
            // its row synced. The previously shown manipulators that are no longer issued are then
            // marked valid, so their rows are removed. Afterwards the rows are resized, the
            // summary redrawn, the selection cleared and ghost mode refreshed at once.
            if (_colorValidator.UpdateDataIfNecessary())
            {
                // Keys are copied before syncing, because UpdateUI(manip) adds and removes
                // dictionary entries.
                var prevList = new HashSet<PartManipulator>(_partUIDict.Keys);

                foreach (var manip in _colorValidator.GetIssuedList())
                {
                    manip.IsInvalidColor = true;

                    // Create Manipulator-UI 
                    UpdateUI(manip);
                    prevList.Remove(manip);
                }

                foreach (var manip in prevList)
                {
                    manip.IsInvalidColor = false;

                    // Remove Manipulator-UI
                    UpdateUI(manip);
                }

                UpdateAnchors();
                UpdateUI();

                DeselectAll();

                _isNeedUpdateGhostMode = false;
                UpdateGhostMode();
            }

            // Resizes every row when the panel's width differs from the last frame.
            if (_lastWidth != _widget.width)
            {
                _lastWidth = _widget.width;

                foreach (var pair in _partUIDict)
                    pair.Value.Size();
            }

            // Carries out a deferred ghost-mode refresh requested by selection changes.
            if (_isNeedUpdateGhostMode)
            {
                _isNeedUpdateGhostMode = false;
                UpdateGhostMode();
            }
        }

        /// <summary>
        /// Builds two parallel lists with one entry per part, pairing each part with its
        /// manipulator's suggested color. A manipulator with 3 parts adds 3 parts and 3 copies of
        /// its color. Everything goes to the wrapper in one call.
        /// </summary>
        public void DoFixAll()
        {
            var parts     = new List<LDrawPart>();
            var ldrawList = new List<int>();

            foreach (var manip in _colorValidator.GetIssuedList())
            {
                parts.AddRange(manip._partSet);

                for (var i = 0; i < manip._partSet.Count; i++)
                    ldrawList.Add(manip.SuggestedColor);
            }

            BelleMexWrapper.Instance.changeBricksColor(parts, ldrawList, true);
        }

        /// <summary>
        /// Only Closed rows are opened, resized and added to the selection; Open, Extended and
        /// Collapsed rows are left alone. No ghost-mode refresh is requested here.
        /// </summary>
        private void ExpandAll()
        {
            foreach (var p in _partUIDict)
            {
                var partUI = p.Value;

                if (partUI.State != UIState.Closed) continue;

                partUI.Unfold();
                partUI.Size();

                _selectedCvPartUIs.Add(partUI);
            }
        }

        /// <summary>
        /// A matching row that was collapsed comes back as Closed, a matching row in any other
        /// state keeps that state, and a row that does not match is collapsed. Empty text matches
        /// every row.
        /// </summary>
        private void UpdateSearch()
        {
            foreach (var p in _partUIList)
            {
                if (p.Search(_searchText))
                {
                    if (p.State == UIState.Collapsed)
                        p.SetState(UIState.Closed);
                }
                else
                {
                    p.Collapse();
                }
            }
        }

        public void SearchTextChanged(UIInput input)
        {
            // Lowercased here because Search lowercases only the row's own strings.
            _searchText = input.label.text.ToLower();
            UpdateSearch();
        }

        /// <summary>
        /// Folds every row to Closed, leaving Collapsed rows as they are, empties the selection and
        /// redraws; no ghost-mode refresh is requested.
        /// </summary>
        public void CollapseAll()
        {
            foreach (var p in _partUIDict)
            {
                var partUI = p.Value;
                partUI.Fold();
            }
            _selectedCvPartUIs.Clear();

            UpdateUI();
        }
    }
}
