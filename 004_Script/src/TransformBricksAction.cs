/*
 * Records a start and end transform per part, so undo and redo can apply them through
 * translateBricks. Transforms come straight from the caller, or in two phases. In that case the
 * list constructor snapshots each part's current TransformMatrix as the start, and
 * UpdateToTransform snapshots it again as the end once the move is done. Undo and redo each build
 * parallel part and matrix lists from one map, then refresh the selection's initial transform.
 */
using System.Collections.Generic;
using Script;
using UnityEngine;

public class TransformBricksAction : UndoAction
{
    /// <summary>
    /// Read by undo; the matching end map below is read by redo, and the two may hold different key
    /// sets.
    /// </summary>
    private Dictionary<LDrawPart, Matrix4x4> partToFromTransform;
    private Dictionary<LDrawPart, Matrix4x4> partToToTransform;

    public TransformBricksAction()
    {
        this.partToFromTransform = new Dictionary<LDrawPart, Matrix4x4>();
        this.partToToTransform = new Dictionary<LDrawPart, Matrix4x4>();
    }
    
    public TransformBricksAction(LDrawPart part, Matrix4x4 fromTransform, Matrix4x4 toTransform) :this()
    {
        this.partToFromTransform.Add(part, fromTransform);
        this.partToToTransform.Add(part, toTransform);
    }


    /// <summary>
    /// Entries are matched by index, so both transform lists must be at least as long as partList;
    /// a repeated part makes Add throw.
    /// </summary>
    public TransformBricksAction(List<LDrawPart> partList, List<Matrix4x4> fromTransforms, List<Matrix4x4> toTransforms):this()
    {
        for (int i = 0; i < partList.Count; i++)
        {
            this.partToFromTransform.Add(partList[i], fromTransforms[i]);
            this.partToToTransform.Add(partList[i], toTransforms[i]);
        }
    }

    /// <summary>
    /// Only the start map is filled here, through the indexer, so a repeated part keeps its last
    /// entry. Until UpdateToTransform runs, the end map is empty and redo returns immediately.
    /// </summary>
    public TransformBricksAction(List<LDrawPart> partList) : this()
    {
        for (int i = 0; i < partList.Count; i++)
        {
            this.partToFromTransform[partList[i]] = partList[i].TransformMatrix;
        }
    }

    public void UpdateToTransform(List<LDrawPart> partList)
    {
        for (int i = 0; i < partList.Count; i++)
        {
            this.partToToTransform[partList[i]] = partList[i].TransformMatrix;
        }
    }

    public override void undo()
    {
        this.setEditingPart();
        if (this.partToFromTransform.Count == 0)
        {
            return;
        }

        List<LDrawPart> partList = new List<LDrawPart>();
        List<Matrix4x4> transformList = new List<Matrix4x4>();
        // Key and matrix are read in the same pass, so partList[i] and transformList[i] always
        // belong together.
        foreach (var part in this.partToFromTransform.Keys)
        {
            partList.Add(part);
            transformList.Add(partToFromTransform[part]);
        }
        BelleMexWrapper.Instance.translateBricks(partList, transformList, false);
        SelectionManager.Instance.updateInitialTransform();
    }

    public override void redo()
    {
        this.setEditingPart();
        if (this.partToToTransform.Count == 0)
        {
            return;
        }

        List<LDrawPart> partList = new List<LDrawPart>();
        List<Matrix4x4> transformList = new List<Matrix4x4>();
        foreach (var part in this.partToToTransform.Keys)
        {
            partList.Add(part);
            transformList.Add(partToToTransform[part]);
        }
        BelleMexWrapper.Instance.translateBricks(partList, transformList, false);
        
        SelectionManager.Instance.updateInitialTransform();
    }
}
