/*
 * Undo action for swaps in which one part became several, or several became one. The AddSwapedPart
 * overloads record, at swap time, the step and index each part should be inserted at. Redo removes
 * all original parts and inserts each replacement at its recorded place, and undo does the
 * reverse. Every recorded part is a dictionary key, so recording the same part twice throws.
 */
using System.Collections.Generic;
using System.Linq;

namespace PriviNex.PartUtils {
public class OneToManyPartSwapUndo : UndoAction {

    Dictionary<LDrawPart, LDrawStep> partToParentStepMap;

    public OneToManyPartSwapUndo()
    {
        partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
        partToIndexMap = new Dictionary<LDrawPart, int>();
        fromParts = new List<LDrawPart>();
        toParts = new List<LDrawPart>();
    }
    Dictionary<LDrawPart, int> partToIndexMap;
    public List<LDrawPart> fromParts;
    public List<LDrawPart> toParts;

    /// <summary>
    /// Every replacement takes the original's step and index.
    /// </summary>
    public void AddSwapedPart(LDrawPart fromPart, List<LDrawPart> toParts)
    {
        this.fromParts.Add(fromPart);
        this.toParts.AddRange(toParts);
        partToParentStepMap.Add(fromPart, fromPart.ParentStep);
        partToIndexMap.Add(fromPart, fromPart.Index);
        foreach(LDrawPart toPart in toParts)
        {
            partToParentStepMap.Add(toPart, fromPart.ParentStep);
            partToIndexMap.Add(toPart, fromPart.Index);
        }
    }


    /// <summary>
    /// The replacement takes the step and index of the first part in fromParts; with an empty list
    /// it keeps int.MaxValue and a null step.
    /// </summary>
    public void AddSwapedPart(List<LDrawPart> fromParts, LDrawPart toPart)
    {
        this.fromParts.AddRange(fromParts);
        this.toParts.Add(toPart);
        // earliest beat get to set target index.
        int targetIndex = int.MaxValue;
        LDrawStep step = null;
        foreach (LDrawPart fromPart in fromParts)
        {
            partToParentStepMap.Add(fromPart, fromPart.ParentStep);
            partToIndexMap.Add(fromPart, fromPart.Index);
            if(step == null)
            {
                targetIndex  = fromPart.Index;
                step = fromPart.ParentStep;
            }
        }
        partToIndexMap.Add(toPart, targetIndex);
        partToParentStepMap.Add(toPart, step);
    }

    public override void redo()
    {
        setEditingPart();
        // All originals are removed before any replacement is inserted at its recorded place.
        BelleMexWrapper.Instance.removeBricks(fromParts, false, false, true);
        foreach (LDrawPart toPart in toParts)
        {
            BelleMexWrapper.Instance.insertBrick(partToParentStepMap[toPart], toPart, partToIndexMap[toPart], false, true);
        }
    }

    public override void undo()
    {
        setEditingPart();
        BelleMexWrapper.Instance.removeBricks(toParts, false, false, true);
        foreach (LDrawPart fromPart in fromParts)
        {
            BelleMexWrapper.Instance.insertBrick(partToParentStepMap[fromPart], fromPart, partToIndexMap[fromPart], false, true);
        }
    }
}
}
