/*
 * Undo action for one-for-one part swaps, kept as original-to-replacement pairs. Redo puts each
 * replacement at the original's current step and index and then removes the original; undo does
 * the reverse.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PriviNex.PartUtils {
public class OneToOnePartSwapUndo : UndoAction {

    Dictionary<LDrawPart, LDrawPart> swapedPartMap;
    public OneToOnePartSwapUndo()
    {
        swapedPartMap = new Dictionary<LDrawPart, LDrawPart>();
    }
    /// <summary>
    /// Adding the same original twice throws.
    /// </summary>
    public void AddSwapedPart(LDrawPart fromPart, LDrawPart toPart)
    {
        swapedPartMap.Add(fromPart, toPart);
    }

    public override void redo()
    {
        setEditingPart();
        foreach(KeyValuePair<LDrawPart, LDrawPart> pair in swapedPartMap)
        {
            LDrawPart originalPart = pair.Key;
            LDrawPart replacementPart = pair.Value;
            // Step and index are read live before the removal, so the inserted part takes the
            // place the other part holds at that moment.
            BelleMexWrapper.Instance.insertBrick(originalPart.ParentStep, replacementPart, originalPart.Index, false, true);
            BelleMexWrapper.Instance.removeBrick(originalPart, false);
        }
    }

    public override void undo()
    {
        setEditingPart();
        foreach (KeyValuePair<LDrawPart, LDrawPart> pair in swapedPartMap)
        {
            LDrawPart originalPart = pair.Key;
            LDrawPart replacementPart = pair.Value;
            BelleMexWrapper.Instance.insertBrick(replacementPart.ParentStep, originalPart, replacementPart.Index, false, true);
            BelleMexWrapper.Instance.removeBrick(replacementPart, false);
        }
    }
}
}
