using UnityEngine;

namespace Script.InstructionMaker.StepEditor
{
    /// <summary>
    /// The step editor's list of steps. MoveSelectedBricks puts the selected parts of the step's model
    /// into a step, before the given part or at its end.
    /// </summary>
    public class Ins_StepEditor_StepCardList : MonoBehaviour
    {
        public static Ins_StepEditor_StepCardList Current;

        private void Awake()
        {
            Current = this;
        }

        private void OnDestroy()
        {
            if (Current == this)
                Current = null;
        }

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
