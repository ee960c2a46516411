using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Script.InstructionMaker.StepEditor
{
    /// <summary>
    /// The step editor's list of steps and the parts of the current step, one row each in the order
    /// the preferences keep for it (the step's order or one of the parts list's orders).
    /// MoveSelectedBricks puts the selected parts of the step's model into a step, before the given
    /// part or at its end.
    /// </summary>
    public class Ins_StepEditor_StepCardList : MonoBehaviour
    {
        public static Ins_StepEditor_StepCardList Current;

        [SerializeField] private GameObject _partItemPrefab;
        [SerializeField] private GameObject _partList;

        private readonly List<Ins_StepEditor_PartItemMeta> _partItemMetas = new List<Ins_StepEditor_PartItemMeta>();

        private void Awake()
        {
            Current = this;
        }

        private void Start()
        {
            EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, UpdatePartList);
            EventDelegate.Add(Ins_StepEditor.onCurrentStepModified, UpdatePartList);
            Preferences.Instance.InstructionMakerPref.onStepEditorPartListSortBy += UpdatePartList;
            UpdatePartList();
        }

        private void OnDestroy()
        {
            EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, UpdatePartList);
            EventDelegate.Remove(Ins_StepEditor.onCurrentStepModified, UpdatePartList);
            Preferences.Instance.InstructionMakerPref.onStepEditorPartListSortBy -= UpdatePartList;
            if (Current == this)
                Current = null;
        }

        /// <summary>
        /// The rows are made again; the old ones let go of their parts.
        /// </summary>
        private void UpdatePartList()
        {
            _partItemMetas.ForEach(meta => meta.Part = null);
            _partItemMetas.Clear();
            NGUITools.DestroyChildren(_partList.transform);
            var step = Ins_StepEditor.Current != null ? Ins_StepEditor.Current.CurrentStep : null;
            if (step == null)
                return;
            foreach (var part in Sorted(step.SubParts))
            {
                var item = Instantiate(_partItemPrefab, _partList.transform).GetComponent<Ins_StepEditor_PartItem>();
                var meta = new Ins_StepEditor_PartItemMeta { PartItem = item, Part = part };
                item.PartItemMeta = meta;
                item.IsSelected = part.IsSelected;
                _partItemMetas.Add(meta);
            }
        }

        /// <summary>
        /// The parts list's orders: by colour or by part category (parts with catalogue info first),
        /// then by size, ascending or descending.
        /// </summary>
        private static IEnumerable<LDrawPart> Sorted(List<LDrawPart> parts)
        {
            switch ((SortByT)Preferences.Instance.InstructionMakerPref.StepEditorPartListSortBy)
            {
                case SortByT.ColorSizeAsc:
                    return ByColor(parts).ThenBy(Size);
                case SortByT.ColorSizeDesc:
                    return ByColor(parts).ThenByDescending(Size);
                case SortByT.PartSizeAsc:
                    return ByPart(parts).ThenBy(Size);
                case SortByT.PartSizeDesc:
                    return ByPart(parts).ThenByDescending(Size);
                default:
                    return parts;
            }
        }

        private static IOrderedEnumerable<LDrawPart> ByColor(List<LDrawPart> parts) => parts.OrderBy(p => p.LDrawColor.CategoryIndex)
            .ThenBy(p => p.LDrawColor.ColorGroupIndex).ThenBy(p => p.LDrawColor.Brightness).ThenBy(p => p.ColorCode);

        private static IOrderedEnumerable<LDrawPart> ByPart(List<LDrawPart> parts) => parts.OrderBy(p => p.Model.PartInfo == null)
            .ThenBy(p => p.Model.PartInfo != null ? p.Model.PartInfo.blCategoryIndex : 0);

        private static float Size(LDrawPart part) => part.Model.Bounds.size.magnitude;

        public void MoveSelectedBricks(LDrawStep step, LDrawPart partToBeAddedNextTo)
        {
            var selected = SelectionManager.Instance.SelectingList.FindAll(p => p.ParentStep != null && p.ParentStep.ParentModel == step.ParentModel);
            if (selected.Count == 0)
                return;
            var parts = step.SubParts.FindAll(p => !selected.Contains(p));
            int index = partToBeAddedNextTo != null ? parts.IndexOf(partToBeAddedNextTo) : -1;
            parts.InsertRange(index < 0 ? parts.Count : index, selected);
            BelleMexWrapper.Instance.updateStepInfo(step, parts);
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
    }
}
