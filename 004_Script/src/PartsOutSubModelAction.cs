/*
 * Records one parts-out of a sub-model part so it can be undone and redone. The constructor
 * captures the original part's step and index. The steps and parts that replaced it are handed in
 * afterwards through updatePartsOutedStep. undo and undoLocally take the new parts (and, on some
 * paths, the new steps) out and put the original back at its recorded slot. redo removes the
 * original again and reinserts the recorded steps and parts. Each path first calls setEditingPart,
 * so the edits land in the editing context captured when the action was created.
 */
using System;
using System.Collections.Generic;
using Script;
using UnityEngine;

public class PartsOutSubModelAction : UndoAction
{
    /// <summary>
    /// Maps every part this action touches, the original and each new one, to its step. undo reads
    /// it to put the original back, and redo reads it to reinsert the new parts.
    /// </summary>
    private Dictionary<LDrawPart, LDrawStep> partToParentStepMap;
    /// <summary>
    /// Position of each part in its step's SubPrimitives list, kept in step with the map above.
    /// </summary>
    private Dictionary<LDrawPart, int> partToIndexMap;
    private List<LDrawPart> partsOutedPartList;
    private List<LDrawStep> partsOutedStepList;
    private LDrawPart originalPart;
    /// <summary>
    /// When false, undo does not remove the new steps and redo does not reinsert them; redo instead
    /// adds the new parts straight into the original part's step.
    /// </summary>
    private bool preserveSteps;

    public PartsOutSubModelAction()
    {
        this.partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
        this.partToIndexMap = new Dictionary<LDrawPart, int>();
        this.partsOutedStepList = new List<LDrawStep>();
        this.partsOutedPartList = new List<LDrawPart>();
    }

    public PartsOutSubModelAction(LDrawPart part, bool preserveSteps = true) : this()
    {
        this.originalPart = part;
        this.partToParentStepMap[this.originalPart] = part.ParentStep;
        // The index is read before anything changes, so undo can restore the exact slot; if the
        // part is the third primitive of its step, 2 is stored.
        this.partToIndexMap[this.originalPart] = part.ParentStep.SubPrimitives.IndexOf(this.originalPart);
        this.preserveSteps = preserveSteps;
    }

    /// <summary>
    /// Must run after the parts-out has built its steps and before any undo or redo; otherwise the
    /// lists stay empty and undo only reinserts the original. Only LDrawPart primitives are
    /// recorded.
    /// </summary>
    public void updatePartsOutedStep(List<LDrawStep> partsOutedStepList)
    {
        foreach (LDrawStep newStep in partsOutedStepList)
        {
            this.partsOutedStepList.Add(newStep);
            foreach (LDrawPrimitive primitive in newStep.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    this.partsOutedPartList.Add(primitive as LDrawPart);
                    this.partToParentStepMap[primitive as LDrawPart] = newStep;
                    this.partToIndexMap[primitive as LDrawPart] = newStep.SubPrimitives.IndexOf(primitive);
                }
            }
        }
    }

    public override void undo()
    {
        this.setEditingPart();
        SelectionManager.Instance.clearSelection();
        // Both branches remove the new parts without reconciliation; only the branch without
        // preserveSteps also asks that their game objects not be destroyed.
        if (preserveSteps)
        {
            BelleMexWrapper.Instance.removeBricks(this.partsOutedPartList, isExecuteReconciliation: false);
        }
        else
        {
            BelleMexWrapper.Instance.removeBricks(this.partsOutedPartList, isExecuteReconciliation: false, isDestroyPartGameObject: false);
        }

        if (preserveSteps)
        {
            BelleMexWrapper.Instance.removeSteps(this.partsOutedStepList, isExecuteReconciliation: false);
        }

        // The original goes back only after the new parts and steps are gone, at the index taken
        // at construction, so that index is counted against the step as it was before the
        // parts-out.
        BelleMexWrapper.Instance.insertBrick(this.partToParentStepMap[this.originalPart], this.originalPart,
            this.partToIndexMap[this.originalPart], isExecuteReconciliation: false);
        SelectionManager.Instance.addToSelection(this.originalPart);
    }

    /// <summary>
    /// Goes through BelleMex directly rather than the wrapper, and always removes the new steps
    /// regardless of preserveSteps.
    /// </summary>
    public void undoLocally()
    {
        this.setEditingPart();
        SelectionManager.Instance.clearSelection();
        BelleMex.Instance.removeBricks(this.partsOutedPartList);
        BelleMex.Instance.removeSteps(this.partsOutedStepList);

        BelleMex.Instance.insertBrick(this.partToParentStepMap[this.originalPart], this.originalPart,
            this.partToIndexMap[this.originalPart], true);
        SelectionManager.Instance.addToSelection(this.originalPart);
    }

    public override void redo()
    {
        this.setEditingPart();
        SelectionManager.Instance.clearSelection();
        // The parent step is read before the part is removed, because the step insert position
        // below is measured from it.
        var originalParentStep = originalPart.ParentStep;
        BelleMex.Instance.removeBrick(this.originalPart);
        if (preserveSteps)
        {
            // New steps go right after the original part's step, in list order; if that step is at
            // index 4, they land at 5, 6 and so on.
            var insertStepIndex = originalParentStep.ParentModel.Steps.IndexOf(originalParentStep) + 1;
            foreach (var newStep in partsOutedStepList)
            {
                BelleMexWrapper.Instance.insertStep(insertStepIndex++, newStep);
            }

            // Parts are inserted only after all new steps exist, each into the step and index
            // recorded by updatePartsOutedStep.
            foreach (var part in partsOutedPartList)
            {
                BelleMexWrapper.Instance.insertBrick(this.partToParentStepMap[part], part,
                    this.partToIndexMap[part]);
            }
            
        }
        else
        {
            BelleMexWrapper.Instance.addBricks(originalParentStep, partsOutedPartList);
        }
        
        SelectionManager.Instance.addToSelection(this.partsOutedPartList);
    }
}
