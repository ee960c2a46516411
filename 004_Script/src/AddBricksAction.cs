/*
 * Records parts that were added so they can be taken out and put back through the wrapper. undo
 * and undoLocally both remember the first part's parent step and then remove the whole list; the
 * two differ only in the last flag passed to removeBricks. redo adds the list back into that
 * remembered step.
 */
using System.Collections.Generic;

public class AddBricksAction : UndoAction
{

    /// <summary>
    /// Set only by undo or undoLocally, so redo has a step to restore into only after one of them
    /// has run.
    /// </summary>
    LDrawStep parentStep = null;
    List<LDrawPart> partList = new List<LDrawPart>();

    public AddBricksAction() : base()
    {
    }

    public AddBricksAction(LDrawPart part)
       : base()
    {
        partList.Add(part);
    }

    public AddBricksAction(List<LDrawPart> partList) : base()
    {
        foreach (var part in partList)
        {
            this.partList.Add(part);
        }
    }

    public override void undo()
    {
        setEditingPart();
        if (partList.Count == 0) return;

        parentStep = partList[0].ParentStep;
        BelleMexWrapper.Instance.removeBricks(partList, false, false, true);
    }
    public void undoLocally()
    {
        setEditingPart();
        if (partList.Count == 0) return;

        parentStep = partList[0].ParentStep;
        BelleMexWrapper.Instance.removeBricks(partList, false, false, false);
    }

    public override void redo()
    {
        setEditingPart();
        if (partList.Count == 0) return;

        BelleMexWrapper.Instance.addBricks(parentStep, partList, false, true);
    }
}
