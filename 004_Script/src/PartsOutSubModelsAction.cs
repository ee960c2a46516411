/*
 * Multi-part form of the parts-out action. For each original sub-model part, the constructor
 * records its step and index. updatePartsOutedStep adds the steps and parts that replaced that
 * part, keyed by the original. undo removes every recorded new part, optionally the new steps,
 * then reinserts and reselects each original. undoLocally does the same but reinserts through
 * BelleMex directly. redo walks the originals in list order, removing each one and rebuilding its
 * own steps and parts before moving to the next.
 */
using System;
using System.Collections.Generic;
using Script;
using UnityEngine;

public class PartsOutSubModelsAction : UndoAction
{
    /// <summary>
    /// Holds both the original parts and every new part, each mapped to the step it belongs in.
    /// </summary>
    private Dictionary<LDrawPart, LDrawStep> partToParentStepMap;
    private Dictionary<LDrawPart, int> partToIndexMap;
    /// <summary>
    /// Keyed by original part. redo indexes both per-original maps by every original, so
    /// updatePartsOutedStep must have been called once for each original before redo runs.
    /// </summary>
    private Dictionary<LDrawPart, List<LDrawPart>> partToPartsOutedPartListDic;
    private Dictionary<LDrawPart, List<LDrawStep>> partToPartsOutedStepListDic;
    private List<LDrawPart> originalPartList;
    private bool preserveSteps;

    public PartsOutSubModelsAction()
    {
        this.partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
        this.partToIndexMap = new Dictionary<LDrawPart, int>();
        this.partToPartsOutedStepListDic = new Dictionary<LDrawPart, List<LDrawStep>>();
        this.partToPartsOutedPartListDic = new Dictionary<LDrawPart, List<LDrawPart>>();
    }
    

    public PartsOutSubModelsAction(List<LDrawPart> partList, bool preserveSteps = true) : this()
    {
        this.originalPartList = partList;
        foreach (LDrawPart part in this.originalPartList)
        {
            this.partToParentStepMap[part] = part.ParentStep;
            this.partToIndexMap[part] = part.ParentStep.SubPrimitives.IndexOf(part);
        }

        this.preserveSteps = preserveSteps;
    }

    /// <summary>
    /// Uses Dictionary.Add, so calling this twice for the same original part throws
    /// ArgumentException. Only LDrawPart primitives inside the given steps are collected.
    /// </summary>
    public void updatePartsOutedStep(LDrawPart originalPart, List<LDrawStep> partsOutedStepList)
    {
        var sublist = new List<LDrawStep>();
        var subPartList = new List<LDrawPart>();
        // The lists are registered before they are filled; the dictionary holds the same list
        // objects, so the Adds below show up in it.
        this.partToPartsOutedStepListDic.Add(originalPart, sublist);
        this.partToPartsOutedPartListDic.Add(originalPart, subPartList);
        foreach (LDrawStep newStep in partsOutedStepList)
        {
            sublist.Add(newStep);
            foreach (LDrawPrimitive primitive in newStep.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    subPartList.Add(primitive as LDrawPart);
                    this.partToParentStepMap[primitive as LDrawPart] = newStep;
                    this.partToIndexMap[primitive as LDrawPart] = newStep.SubPrimitives.IndexOf(primitive);
                }
            }
        }
    }

    public override void undo()
    {
        this.setEditingPart();
        SelectionManager.Instance.clearSelection();
        
        // New parts are removed first, then the new steps, then the originals are reinserted; this
        // keeps each original's recorded index aligned with its step as it was before the
        // parts-out.
        foreach (var p in this.partToPartsOutedPartListDic)
        {
            BelleMexWrapper.Instance.removeBricks(p.Value, isExecuteReconciliation: false);
        }
        if (preserveSteps)
        {
            foreach (var p in this.partToPartsOutedStepListDic)
            {
                BelleMexWrapper.Instance.removeSteps(p.Value, isExecuteReconciliation: false);
            }
        }
        
        // Originals go back in the order they were given, at indices all taken before any of them
        // was removed.
        foreach (var originalPart in originalPartList)
        {
            BelleMexWrapper.Instance.insertBrick(this.partToParentStepMap[originalPart], originalPart,
                this.partToIndexMap[originalPart], isExecuteReconciliation: false);
            SelectionManager.Instance.addToSelection(originalPart);
        }
    }
    
    /// <summary>
    /// Same sequence as undo, except the originals go back through BelleMex.insertBrick instead of
    /// the wrapper.
    /// </summary>
    public void undoLocally()
    {
        this.setEditingPart();
        SelectionManager.Instance.clearSelection();
        
        foreach (var p in this.partToPartsOutedPartListDic)
        {
            BelleMexWrapper.Instance.removeBricks(p.Value, isExecuteReconciliation: false);
        }
        if (preserveSteps)
        {
            foreach (var p in this.partToPartsOutedStepListDic)
            {
                BelleMexWrapper.Instance.removeSteps(p.Value, isExecuteReconciliation: false);
            }
        }
        
        foreach (var originalPart in originalPartList)
        {
            BelleMex.Instance.insertBrick(this.partToParentStepMap[originalPart], originalPart,
                this.partToIndexMap[originalPart]);
            SelectionManager.Instance.addToSelection(originalPart);
        }
    }

    public override void redo()
    {
        this.setEditingPart();
        SelectionManager.Instance.clearSelection();
        foreach (var originalPart in originalPartList)
        {
            // The step and its position are read before this original is removed; its new steps
            // start right after that step.
            var originalParentStep = originalPart.ParentStep;
            // Read fresh on each pass, so it reflects steps inserted for earlier originals. If the
            // first original's step is at 2 and it has two new steps, those land at 3 and 4, and
            // later originals see the shifted list.
            var insertStepIndex = originalParentStep.ParentModel.Steps.IndexOf(originalParentStep) + 1;

            // Unlike the single-part action, removal here goes through the wrapper without
            // reconciliation.
            BelleMexWrapper.Instance.removeBrick(originalPart, isExecuteReconciliation: false);
            if (preserveSteps)
            {
                foreach (var newStep in partToPartsOutedStepListDic[originalPart])
                {
                    BelleMexWrapper.Instance.insertStep(insertStepIndex++, newStep);
                }

                foreach (var part in partToPartsOutedPartListDic[originalPart])
                {
                    BelleMexWrapper.Instance.insertBrick(this.partToParentStepMap[part], part,
                        this.partToIndexMap[part]);
                }
                
            }
            else
            {
                BelleMexWrapper.Instance.addBricks(originalParentStep, partToPartsOutedPartListDic[originalPart]);
            }
            
            // Selection is cleared only once before the loop, so each original's new parts are
            // added on top of the earlier ones.
            SelectionManager.Instance.addToSelection(this.partToPartsOutedPartListDic[originalPart]);
            
        }
        
    }
}
