using System.Collections.Generic;
using System.Linq;
using Script.Services;
using UnityEngine;

/// <summary>
/// Records turning parts into a new submodel, so undo puts the parts back into their steps and
/// places (with the steps that emptied) and takes the submodel's part and the submodel away, and
/// redo does it again with the same objects.
/// </summary>
public class CreateSubmodelAction : UndoAction
{
    private Dictionary<LDrawPart, LDrawStep> partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
    private Dictionary<LDrawPart, int> partToIndexMap = new Dictionary<LDrawPart, int>();
    private Dictionary<LDrawPart, Matrix4x4> partToFromTransform = new Dictionary<LDrawPart, Matrix4x4>();
    private Dictionary<LDrawPart, LDrawStep> partToSubmodelStepMap = new Dictionary<LDrawPart, LDrawStep>();
    private Dictionary<LDrawPart, Matrix4x4> partToToTransform = new Dictionary<LDrawPart, Matrix4x4>();
    private Dictionary<LDrawStep, LDrawModel> emptyStepToModelMap = new Dictionary<LDrawStep, LDrawModel>();
    private Dictionary<LDrawStep, int> emptyStepToIndexMap = new Dictionary<LDrawStep, int>();
    private List<LDrawPart> partList;
    private LDrawPart newPart;
    private LDrawStep newPartStep;
    private int newPartIndex;

    /// <summary>
    /// Captures each part's step, index and transform, so this must run before the submodel is
    /// created.
    /// </summary>
    public CreateSubmodelAction(List<LDrawPart> partList)
    {
        this.partList = new List<LDrawPart>(partList);
        foreach (var part in this.partList)
        {
            this.partToParentStepMap[part] = part.ParentStep;
            this.partToIndexMap[part] = part.ParentStep.SubPrimitives.IndexOf(part);
            this.partToFromTransform[part] = part.TransformMatrix;
        }
    }

    /// <summary>
    /// Call after the submodel is created and before the emptied steps are removed.
    /// </summary>
    public void updateCreatedSubmodel(LDrawPart newPart, ICollection<LDrawStep> emptySteps)
    {
        this.newPart = newPart;
        this.newPartStep = newPart.ParentStep;
        this.newPartIndex = newPart.ParentStep.SubPrimitives.IndexOf(newPart);
        foreach (var part in this.partList)
        {
            this.partToSubmodelStepMap[part] = part.ParentStep;
            this.partToToTransform[part] = part.TransformMatrix;
        }
        foreach (var step in emptySteps)
        {
            this.emptyStepToModelMap[step] = step.ParentModel;
            this.emptyStepToIndexMap[step] = step.ParentModel.Steps.IndexOf(step);
        }
    }

    public override void undo()
    {
        this.setEditingPart();
        SelectionManager.Instance.clearSelection();
        // The parts leave the submodel while it is registered, since its part takes its model
        // again by name on each change; then the part goes with unlink, and the submodel with it.
        BelleMexWrapper.Instance.removeBricks(this.partList, isExecuteReconciliation: false, isDestroyPartGameObject: false);
        BelleMexWrapper.Instance.removeBrick(this.newPart, isExecuteReconciliation: false);

        // Steps go back in ascending index order, so each saved index matches the model again.
        foreach (var step in this.emptyStepToIndexMap.Keys.OrderBy(s => this.emptyStepToIndexMap[s]))
        {
            BelleMexWrapper.Instance.insertStep(LoadedFileService.Instance.LoadedFile, this.emptyStepToModelMap[step],
                this.emptyStepToIndexMap[step], step);
        }

        // Parts go back in ascending index order, so each saved index holds within its step.
        foreach (var part in this.partList.OrderBy(p => this.partToIndexMap[p]))
        {
            part.TransformMatrix = this.partToFromTransform[part];
            BelleMexWrapper.Instance.insertBrick(this.partToParentStepMap[part], part, this.partToIndexMap[part], false);
        }
        SelectionManager.Instance.addToSelection(this.partList);
    }

    public override void redo()
    {
        this.setEditingPart();
        SelectionManager.Instance.clearSelection();
        BelleMexWrapper.Instance.removeBricks(this.partList, isExecuteReconciliation: false, isDestroyPartGameObject: false);
        foreach (var step in this.emptyStepToIndexMap.Keys)
        {
            BelleMexWrapper.Instance.removeStep(step, false);
        }

        // Placing its part registers the submodel again before the parts go back into its steps.
        BelleMexWrapper.Instance.insertBrick(this.newPartStep, this.newPart, this.newPartIndex, false);
        foreach (var part in this.partList)
        {
            part.TransformMatrix = this.partToToTransform[part];
            BelleMexWrapper.Instance.addBricks(this.partToSubmodelStepMap[part], new List<LDrawPart> { part }, false);
        }
        SelectionManager.Instance.addToSelection(this.newPart);
    }
}
