/*
 * Multi-step form of the step removal action. The constructor captures, for each step, its index
 * in its model and the parts it held, before anything is removed. undo restores the steps one at a
 * time in the stored order: parts out, step back in at its index, parts added to it. redo removes
 * each step again.
 */
using System.Collections.Generic;

public class RemoveStepsAction : UndoAction
{
    /// <summary>
    /// Iterated in the order given to the constructor, for both undo and redo.
    /// </summary>
    private ICollection<LDrawStep> stepList;
    private Dictionary<LDrawStep, int> stepToIndexMap;
    private Dictionary<LDrawStep, List<LDrawPart>> stepToPartMap;

    public RemoveStepsAction()
    {
        this.stepList = new List<LDrawStep>();
        this.stepToIndexMap = new Dictionary<LDrawStep, int>();
        this.stepToPartMap = new Dictionary<LDrawStep, List<LDrawPart>>();
    }

    public RemoveStepsAction(ICollection<LDrawStep> stepList) : this()
    {
        foreach (LDrawStep step in stepList)
        {
            this.stepList.Add(step);
            // All indices are taken before any removal, so undo puts each step back in its slot
            // when the steps are in ascending index order; steps at 2 and 5 come back as 2, then
            // 5.
            this.stepToIndexMap[step] = step.ParentModel.Steps.IndexOf(step);
            // Each step gets its own part list, filled with just its LDrawPart primitives.
            this.stepToPartMap[step] = new List<LDrawPart>();
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    this.stepToPartMap[step].Add(primitive as LDrawPart);
                }
            }
        }
    }

    public override void undo()
    {
        this.setEditingPart();
        // Each step is fully restored (parts detached, step inserted, parts re-added) before the
        // next one starts.
        foreach (var step in stepList)
        {
            BelleMexWrapper.Instance.removeBricks(this.stepToPartMap[step], isExecuteReconciliation: false);
            BelleMexWrapper.Instance.insertStep(this.stepToIndexMap[step], step);
            BelleMexWrapper.Instance.addBricks(step, this.stepToPartMap[step], isExecuteReconciliation: false);
        }
    }
    
    
    /// <summary>
    /// Same sequence as undo, with the wrapper's flags passed positionally as explicit values.
    /// </summary>
    public void undoLocally()
    {
        this.setEditingPart();
        foreach (var step in stepList)
        {
            BelleMexWrapper.Instance.removeBricks(this.stepToPartMap[step], false, true, false);
            BelleMexWrapper.Instance.insertStep(this.stepToIndexMap[step], step, false, false);
            BelleMexWrapper.Instance.addBricks(step, this.stepToPartMap[step], false, false);
        
        }
    }
    

    public override void redo()
    {
        this.setEditingPart();
        foreach (LDrawStep step in stepList)
        {
            BelleMexWrapper.Instance.removeStep(step);
        }
    }
}
