/*
 * Undo entry for a colour change on one or more parts. Every constructor stores each listed part's
 * original colour. For a part whose model is a user-level submodel, it also stores the colour that
 * every nested part holds at that moment, so undo restores all of them one by one. Redo either
 * applies one target colour to the listed parts in a single call, or, when built with a list of
 * target colours, gives each part its own target.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeColorBricksAction : UndoAction
{
    List<LDrawPart> partList;
    Dictionary<LDrawPart, int> partToFromColorCodeMap;
    /// <summary>
    /// Stays null unless the per-part target constructor ran; redo uses that null check to choose
    /// between one shared colour and per-part colours.
    /// </summary>
    Dictionary<LDrawPart, int> partToColorCodeMap;
    int colorCode;

    public ChangeColorBricksAction() : base()
    {
        partList = new List<LDrawPart>();
        partToFromColorCodeMap = new Dictionary<LDrawPart, int>();
    }

    public ChangeColorBricksAction(LDrawPart part, int fromColorCode, int toColorCode)
       : this()
    {
        partList.Add(part);
        if (part.Model != null)
        {
            if (part.Model.IsUserLevelSubModel)
            {
                foreach (var subPart in part.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet)
                {
                    // Nested parts record the colour they hold when the action is built, not a
                    // value passed in.
                    partToFromColorCodeMap[subPart] = subPart.ColorCode;
                }
            }
        }
        // Written after the nested loop, so the passed-in fromColorCode wins if the part also
        // turns up among its own nested parts.
        partToFromColorCodeMap[part] = fromColorCode;
        colorCode = toColorCode;
    }

    public ChangeColorBricksAction(List<LDrawPart> partList, List<int> fromColorCodes, int toColorCode) : this()
    {
        colorCode = toColorCode;
        for(int i = 0; i < partList.Count; i++)
        {
            var part = partList[i];
            this.partList.Add(part);
            // fromColorCodes is indexed by the same i, so it needs at least as many entries as
            // partList.
            partToFromColorCodeMap[part] = fromColorCodes[i];
            if (part.Model != null)
            {
                if (part.Model.IsUserLevelSubModel)
                {
                    foreach (var subPart in part.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet)
                    {
                        partToFromColorCodeMap[subPart] = subPart.ColorCode;
                    }
                }
            }
        }
    }

    public ChangeColorBricksAction(List<LDrawPart> partList, List<int> fromColorCodes, List<int> toColorCodes)
       : this()
    {
        partToColorCodeMap = new Dictionary<LDrawPart, int>();
        for(int i = 0; i < partList.Count; i++)
        {
            var part = partList[i];
            this.partList.Add(part);
            partToFromColorCodeMap[part] = fromColorCodes[i];
            // toColorCodes is paired by index as well; only listed parts get a target, while
            // nested parts only get an undo colour.
            partToColorCodeMap[part] = toColorCodes[i];
            if (part.Model != null)
            {
                if (part.Model.IsUserLevelSubModel)
                {
                    foreach (var subPart in part.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet)
                    {
                        partToFromColorCodeMap[subPart] = subPart.ColorCode;
                    }
                }
            }
        }
    }

    public override void undo()
    {
        setEditingPart();
        if (partList.Count == 0) return;
        // Iterates the map rather than partList, so nested submodel parts are restored too; a part
        // listed twice is restored only once, because map keys are unique.
        foreach (var part in partToFromColorCodeMap.Keys)
        {
            BelleMexWrapper.Instance.changeBrickColor(part, partToFromColorCodeMap[part], false);
        }
    }

    public override void redo()
    {
        setEditingPart();
        if (partList.Count == 0) return;
        if (partToColorCodeMap == null)
        {
            BelleMexWrapper.Instance.changeBricksColor(this.partList, this.colorCode, false);
            return;
        }
        foreach (var part in partToColorCodeMap.Keys)
        {
            BelleMexWrapper.Instance.changeBrickColor(part, partToColorCodeMap[part], false);
        }
    }
}
