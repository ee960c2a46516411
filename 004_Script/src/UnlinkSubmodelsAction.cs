/*
 * List form of the single unlink action. The three lists are kept by reference and matched by
 * index, so oldModelList[i] and newModelList[i] belong to partList[i]. undo relinks each part to
 * its old model and redo relinks it to its new one, in list order.
 */
using System.Collections.Generic;

public class UnlinkSubmodelsAction : UndoAction
{
	private List<LDrawModel> oldModelList;
	private List<LDrawModel> newModelList;
	private List<LDrawPart> partList;

	public UnlinkSubmodelsAction()
	{
	}

	public UnlinkSubmodelsAction(List<LDrawPart> partList, List<LDrawModel> oldModelList, List<LDrawModel> newModelList) : this()
	{
		this.oldModelList = oldModelList;
		this.newModelList = newModelList;
		this.partList = partList;
	}

	public override void undo()
	{
		this.setEditingPart();
		// The loop is bounded by partList, so both model lists must be at least as long as it.
		for (int i = 0; i < partList.Count; i++)
		{
			BelleMexWrapper.Instance.linkAPartToSubModel(partList[i], this.oldModelList[i], false);
		}
	}

	public override void redo()
	{
		this.setEditingPart();
		for (int i = 0; i < partList.Count; i++)
		{
			BelleMexWrapper.Instance.linkAPartToSubModel(partList[i], this.newModelList[i], false);
		}
	}
}
