/*
 * Records a removed step together with its index in its model and the parts it held. undo takes
 * those parts out, reinserts the step at its old index and adds the parts back to it. redo removes
 * the step again.
 */
using System.Collections.Generic;

public class RemoveStepAction : UndoAction
{
    private LDrawStep step;
    private int stepIndex;
    private List<LDrawPart> partList;

    public RemoveStepAction()
    {
        this.partList = new List<LDrawPart>();
    }

    public RemoveStepAction(LDrawStep step) : this()
    {
        this.step = step;
        // Measured before the step is removed, so undo reinserts it at the same position in
        // ParentModel.Steps.
        this.stepIndex = step.ParentModel.Steps.IndexOf(step);
        foreach (LDrawPrimitive primitive in step.SubPrimitives)
        {
            if (primitive is LDrawPart)
            {
                // Only LDrawPart primitives are kept; undo re-adds just these to the step.
                this.partList.Add(primitive as LDrawPart);
            }
        }
    }

    public override void undo()
    {
        this.setEditingPart();
        BelleMexWrapper.Instance.removeBricks(this.partList, isExecuteReconciliation: false);
        BelleMexWrapper.Instance.insertStep(this.stepIndex, this.step);
        BelleMexWrapper.Instance.addBricks(this.step, this.partList, isExecuteReconciliation: false);
    }
    
    /// <summary>
    /// Same three calls as undo, but passes explicit positional flag values to the wrapper instead
    /// of named arguments.
    /// </summary>
    public void undoLocally()
    {
        this.setEditingPart();
        BelleMexWrapper.Instance.removeBricks(this.partList, false, true, false);
        BelleMexWrapper.Instance.insertStep(this.stepIndex, this.step, false, false);
        BelleMexWrapper.Instance.addBricks(this.step, this.partList, false, false);
    }


    public override void redo()
    {
        this.setEditingPart();
        BelleMexWrapper.Instance.removeStep(this.step);
    }
}
