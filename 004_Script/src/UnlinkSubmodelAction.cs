/// <summary>
/// Records relinking one part from an old sub-model to a new one. After restoring the editing
/// context, undo links the part back to the old model and redo links it to the new one.
/// </summary>
public class UnlinkSubmodelAction : UndoAction
{
	private LDrawModel oldModel;
	private LDrawModel newModel;
	private LDrawPart part;

	public UnlinkSubmodelAction()
	{
	}

	public UnlinkSubmodelAction(LDrawPart part, LDrawModel oldModel, LDrawModel newModel) : this()
	{
		this.oldModel = oldModel;
		this.newModel = newModel;
		this.part = part;
	}

	public override void undo()
	{
		this.setEditingPart();
		BelleMexWrapper.Instance.linkAPartToSubModel(part, this.oldModel, false);
	}

	public override void redo()
	{
		this.setEditingPart();
		BelleMexWrapper.Instance.linkAPartToSubModel(part, this.newModel, false);
	}
}
