/// <summary>
/// Undoable insertion of a brick at its place in its step.
/// </summary>
public class InsertBricksAction : UndoAction
{
    LDrawStep parentStep;
    int index;
    LDrawPart part;

    public InsertBricksAction(LDrawPart part) : base()
    {
        this.part = part;
        parentStep = part.ParentStep;
        index = parentStep.SubPrimitives.IndexOf(part);
    }

    public override void undo()
    {
        setEditingPart();
        BelleMexWrapper.Instance.removeBricks(new System.Collections.Generic.List<LDrawPart> { part }, false, false, true);
    }

    public void undoLocally()
    {
        setEditingPart();
        BelleMexWrapper.Instance.removeBricks(new System.Collections.Generic.List<LDrawPart> { part }, false, false, false);
    }

    public override void redo()
    {
        setEditingPart();
        BelleMexWrapper.Instance.insertBrick(parentStep, part, index);
    }
}
