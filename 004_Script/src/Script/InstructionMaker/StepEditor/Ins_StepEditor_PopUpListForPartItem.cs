/*
 * Builds the context menu for selected parts in the step editor when the popup starts. One submenu
 * lists submodels in the first selected part's step that can take the whole selection. Another
 * offers reordering commands. Clicks map back to submodels through a UID-keyed dictionary, or turn
 * into an anchor part passed to the step card list.
 */
using System.Collections.Generic;
using System.Linq;
using Script.Services;
using UnityEngine;
using Zenject;

namespace Script.InstructionMaker.StepEditor
{
    public class Ins_StepEditor_PopUpListForPartItem : MonoBehaviour
    {
        [SerializeField]
        private SBMenuItem _moveToSubmodelItem;

        [SerializeField]
        private SBMenuItem _moveToItem;

        [SerializeField]
        private string _makePreviousStr = "Make previous";

        [SerializeField]
        private string _makeNextStr = "Make next";

        [SerializeField]
        private string _sendToFirstStr = "Send to first";

        [SerializeField]
        private string _sendToLastStr = "Send to last";

        /// <summary>
        /// Maps each menu item's value (a part UID string) back to its submodel part for the click
        /// handler.
        /// </summary>
        private readonly Dictionary<string, LDrawPart> _submodels = new();

        private ISubmodelService _submodelService;

        void Start()
        {
            _submodels.Clear();

            // With nothing selected, neither submenu gets items or click handlers.
            if (SelectionManager.Instance.SelectingCount == 0)
            {
                return;
            }

            InitializeMoveToSubmodelItem();
            InitializeMoveToItem();
        }

        private void InitializeMoveToItem()
        {
            // This array order is the order the items appear in.
            var texts = new string[]
            {
                _sendToFirstStr,
                _sendToLastStr,
                _makePreviousStr,
                _makeNextStr
            };

            foreach (var text in texts)
            {
                var item = new SBMenuItemInfo(text, false, false);
                _moveToItem.subItems.Add(item);
            }

            _moveToItem.onClickItem += MoveToMenuItemClicked;
        }

        private void InitializeMoveToSubmodelItem()
        {
            // Candidates come from the step of the first selected part; each is offered only if
            // the service accepts moving the whole selection into it.
            var steppingPart = SelectionManager.Instance.SelectingList[0];
            var skipStep = steppingPart.ParentStep;
            foreach (var part in skipStep.SubParts)
            {
                if (!_submodelService.CanMovePartsIntoSubmodel(SelectionManager.Instance.SelectingList, part))
                {
                    continue;
                }

                var item = new SBMenuItemInfo(part.PartName, false, false);
                var submodelId =  part.UID.ToString();
                item.Value = submodelId;
                // The UID string is both the item value and the key; Dictionary.Add throws if two
                // candidates share a UID.
                _submodels.Add(submodelId, part);
                _moveToSubmodelItem.subItems.Add(item);
            }

            // The submenu is disabled when no submodel qualifies, but its click handler is still
            // attached.
            if (_moveToSubmodelItem.subItems.Count == 0)
            {
                _moveToSubmodelItem.disable();
            }

            _moveToSubmodelItem.onClickItem += MoveToSubmodelMenuItemClicked;
        }

        private void MoveToSubmodelMenuItemClicked(SBMenuItem item)
        {
            LDrawPart submodel;

            // A value not in the dictionary is ignored.
            if (!_submodels.TryGetValue(item.mValue, out submodel))
            {
                return;
            }

            Ins_StepEditor.Current.MoveSelectedPartsIntoSubmodel(submodel);
        }

        private void MoveToMenuItemClicked(SBMenuItem item)
        {
            if (SelectionManager.Instance.SelectingCount == 0)
            {
                return;
            }

            // The sorted list makes First and Last the ends of the selection; the step is taken
            // from the first.
            var selectingList = SelectionManager.Instance.SortedSelectingList;
            var step = selectingList.First().ParentStep;
            // This stays null for "Send to last" and for "Make next" near the end, and
            // MoveSelectedBricks receives it as null.
            LDrawPart partToBeAddedNextTo = null;
            var index = 0;
            if (item.OriginalText != null)
            {
                if (item.OriginalText.Equals(_sendToFirstStr))
                {
                    partToBeAddedNextTo = step.SubParts[0];
                }
                else if (item.OriginalText.Equals(_sendToLastStr))
                {

                }
                else if (item.OriginalText.Equals(_makePreviousStr))
                {
                    var skipSubParts = step.SubParts;
                    // E.g. a selection starting at index 3 anchors on index 2; at index 0 it
                    // anchors on the first selected part itself.
                    index = skipSubParts.IndexOf(selectingList.First());
                    if (index != 0)
                    {
                        index--;
                    }

                    partToBeAddedNextTo = skipSubParts[index];
                }
                else if (item.OriginalText.Equals(_makeNextStr))
                {
                    var skipSubParts = step.SubParts;
                    index = skipSubParts.IndexOf(selectingList.Last());

                    // E.g. with 8 parts and the last selected at 4, the anchor is index 6; with it
                    // at 6 or 7 the anchor stays null.
                    if (index < skipSubParts.Count - 2)
                    {
                        index += 2;
                        partToBeAddedNextTo = skipSubParts[index];
                    }
                }
            }

            Ins_StepEditor_StepCardList.Current.MoveSelectedBricks(step, partToBeAddedNextTo);
        }

        [Inject]
        public void Init(ISubmodelService submodelService)
        {
            _submodelService = submodelService;
        }
    }
}
