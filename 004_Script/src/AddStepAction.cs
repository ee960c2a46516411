/// <summary>
/// Undo entry for one step: undo removes it through the wrapper and redo adds it again, each after
/// setEditingPart.
/// </summary>
public class AddStepAction : UndoAction
{
    LDrawStep step = null;

    public AddStepAction() : base()
    {
    }

    public AddStepAction(LDrawStep step)
        : this()
    {
        this.step = step;
    }

    public override void undo()
    {
        setEditingPart();
        BelleMexWrapper.Instance.removeStep(step, false);
    }

    public override void redo()
    {
        setEditingPart();
        BelleMexWrapper.Instance.addStep(step, false);
    }
}
