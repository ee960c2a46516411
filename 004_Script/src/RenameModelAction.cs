/// <summary>
/// Stores a model, its file name at construction and the requested new name. After restoring the
/// editing context, undo renames the model back to the old name and redo renames it to the new one.
/// </summary>
public class RenameModelAction : UndoAction
{
    private LDrawModel model;
    private string oldName;
    private string newName;

    public RenameModelAction()
    {
    }

    public RenameModelAction(LDrawModel model, string newName) : this()
    {
        this.model = model;
        this.oldName = model.FileName;
        this.newName = newName;
    }

    public override void undo()
    {
        this.setEditingPart();
        BelleMexWrapper.Instance.renameModel(this.model, this.oldName, false);
    }

    public override void redo()
    {
        this.setEditingPart();
        BelleMexWrapper.Instance.renameModel(this.model, this.newName, false);
    }
}
