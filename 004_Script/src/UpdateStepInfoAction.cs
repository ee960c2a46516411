/*
 * Undo record for moving a set of parts into one step, which may be a step created for the move.
 * The constructor takes a snapshot of the LDrawPart children of every step the parts come from and
 * of the target step. Undo writes those snapshots back and removes a new step. Redo reinserts that
 * step at its recorded index and gives it the moved parts. The action must therefore be built
 * while the model still has its old layout.
 */
using System;
using System.Collections.Generic;

public class UpdateStepInfoAction : UndoAction {

    /// <summary>
    /// Maps each affected step to its LDrawPart children at construction time; other primitive
    /// kinds are not recorded.
    /// </summary>
    private Dictionary<LDrawStep, List<LDrawPart>> stepToSubPrimitivesMap;
    private List<LDrawPart>   partList;
    private LDrawStep         newParentStep;
    private bool              isNewStep;
    private LDrawModel        parentModel;
    private int               index;


    public UpdateStepInfoAction() {
        this.stepToSubPrimitivesMap = new Dictionary<LDrawStep, List<LDrawPart>>();
        this.partList               = new List<LDrawPart>();
    }

    public UpdateStepInfoAction(LDrawStep step, List<LDrawPart> partList) : this() {


        this.newParentStep = step;

        foreach(LDrawPart part in partList) {
            // Each source step is recorded once, even when several moved parts share it.
            if(!stepToSubPrimitivesMap.ContainsKey(part.ParentStep)) {
                this.stepToSubPrimitivesMap.Add(part.ParentStep, new List<LDrawPart>());

                foreach (LDrawPrimitive primitive in part.ParentStep.SubPrimitives) {
                    if (primitive is LDrawPart) {
                        this.stepToSubPrimitivesMap[part.ParentStep].Add(primitive as LDrawPart);
                    }
                }
            }
            this.partList.Add(part);
        }

        // The target step is skipped here if it was already recorded as a source step.
        if (!stepToSubPrimitivesMap.ContainsKey(step)) {
            this.stepToSubPrimitivesMap.Add(step, new List<LDrawPart>());
            foreach (LDrawPrimitive primitive in step.SubPrimitives) {
                if (primitive is LDrawPart) {
                    this.stepToSubPrimitivesMap[step].Add(primitive as LDrawPart);
                }
            }
        }
    }

    public UpdateStepInfoAction(LDrawStep step, List<LDrawPart> partList, bool isNewStep) : this(step, partList) {

        this.isNewStep = isNewStep;
        this.parentModel = step.ParentModel;
        // Position of the step in its model, taken at construction; redo uses it to reinsert the
        // step at the same place.
        this.index = step.ParentModel.Steps.IndexOf(step);        
    }    

	public override void undo() {
        setEditingPart();
        // With an empty part list, undo and redo do nothing beyond calling setEditingPart.
        if(this.partList.Count == 0)
            return;

        // All recorded steps are restored first, and only then is the new step removed.
        foreach(LDrawStep step in stepToSubPrimitivesMap.Keys) {
		    BelleMexWrapper.Instance.updateStepInfo(
                step,
                this.stepToSubPrimitivesMap[step],
                false
            );
        }

        if (this.isNewStep == true) {
            BelleMexWrapper.Instance.removeStep(this.newParentStep, false);
        }
        
	}

	public override void redo() {
        setEditingPart();
        if(this.partList.Count == 0)
            return;

        // The new step is reinserted before the parts are assigned, so updateStepInfo targets a
        // step that is present in the model.
        if (this.isNewStep == true) {
            BelleMexWrapper.Instance.insertStep(
                Script.Services.LoadedFileService.Instance.LoadedFile,
                this.parentModel,
                this.index,
                this.newParentStep,
                false,
                true
            );
        }
        
        BelleMexWrapper.Instance.updateStepInfo(
            this.newParentStep,
            this.partList,
            false
        );
	}

}
