/*
 * Records removed parts together with each part's step and index, so undo can put them back. For
 * parts whose Model is a user-level sub-model, it also keeps that model reference to reattach on
 * undo. redo re-reads each part's current step and index just before removing them again, so the
 * stored positions always reflect the latest removal.
 */
using System;
using System.Collections.Generic;
using Script;

public class RemoveBricksAction : UndoAction
{
    private Dictionary<LDrawPart, LDrawStep> partToParentStepMap;
    private Dictionary<LDrawPart, int> partToIndexMap;
    private List<LDrawPart> partList;
    /// <summary>
    /// Only holds parts whose Model was a user-level sub-model at construction; other parts are
    /// reinserted without their Model being touched.
    /// </summary>
    private Dictionary<LDrawPart, LDrawModel> partToModelMap = new Dictionary<LDrawPart, LDrawModel>();

    public RemoveBricksAction()
    {
        this.partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
        this.partToIndexMap = new Dictionary<LDrawPart, int>();
        this.partList = new List<LDrawPart>();
    }

    public RemoveBricksAction(LDrawPart part) : this()
    {
        this.partToParentStepMap.Add(part, part.ParentStep);
        this.partToIndexMap.Add(part, part.ParentStep.SubPrimitives.IndexOf(part));
        this.partList.Add(part);
        if (part.Model != null && part.Model.IsUserLevelSubModel)
        {
            partToModelMap.Add(part, part.Model);
        }
    }

    /// <summary>
    /// Each part goes through Dictionary.Add, so a part listed twice throws ArgumentException.
    /// </summary>
    public RemoveBricksAction(List<LDrawPart> partList) : this()
    {
        foreach (var part in partList)
        {
            this.partToParentStepMap.Add(part, part.ParentStep);
            this.partToIndexMap.Add(part, part.ParentStep.SubPrimitives.IndexOf(part));
            this.partList.Add(part);
            if (part.Model != null && part.Model.IsUserLevelSubModel)
            {
                //这里传的是引用并不是复制，所以应该是没问题的
                partToModelMap.Add(part, part.Model);
            }
        }
    }

    public override void undo()
    {
        this.setEditingPart();
        if (this.partList.Count == 0)
        {
            return;
        }

        // Parts are reinserted in list order, each at its stored index. Parts from one step land
        // in their old slots when listed in ascending index order: from [a,X,b,Y,c] with X at 1
        // and Y at 3, inserting X then Y into [a,b,c] rebuilds the original.
        foreach (var part in partList)
        {
            //这里判断 回退过程中，如果有子模型的话给一个子模型对象进去
            if (partToModelMap.TryGetValue(part, out var lastPartModel))
            {
                part.Model = lastPartModel;
            }

            BelleMexWrapper.Instance.insertBrick(this.partToParentStepMap[part], part, this.partToIndexMap[part],
                false, false);
        }

        // One notification is sent after all inserts, to the model of the first part's step.
        partList[0].ParentStep.ParentModel.notifyModified();
    }

    public void undoLocally()
    {
        this.setEditingPart();

        if (this.partList.Count == 0)
        {
            return;
        }

        foreach (var part in partList)
        {
            if (partToModelMap.TryGetValue(part, out var lastPartModel))
            {
                part.Model = lastPartModel;
            }

            BelleMex.Instance.insertBrick(this.partToParentStepMap[part], part, this.partToIndexMap[part]);
        }

        partList[0].ParentStep.ParentModel.notifyModified();
    }

    public override void redo()
    {
        this.setEditingPart();
        if (this.partList.Count == 0)
        {
            return;
        }

        // Positions are re-recorded from the parts' current steps right before removal, so the
        // next undo restores them to where they are now.
        this.partToParentStepMap.Clear();
        this.partToIndexMap.Clear();
        List<LDrawPart> newPartList = new List<LDrawPart>();
        foreach (var part in this.partList)
        {
            this.partToParentStepMap.Add(part, part.ParentStep);
            this.partToIndexMap.Add(part, part.ParentStep.SubPrimitives.IndexOf(part));
            newPartList.Add(part);
        }

        BelleMexWrapper.Instance.removeBricks(this.partList, isExecuteReconciliation: false, isDestroyPartGameObject: false);
        partList = newPartList;
    }
}
