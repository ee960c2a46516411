using System.Collections.Generic;

/// <summary>
/// A step in instruction order: the LDraw step and the submodel parts that lead to it from the main
/// model (null for a step of the main model). Two instances are equal when both the step and the path
/// are, so a submodel placed twice gives two different serialized steps.
/// </summary>
public class Ins_SerializedLDrawStep
{
    private int m_index = -1;

    public LDrawStep LDrawStep { get; }
    public List<LDrawPart> AccessPath { get; }

    /// <summary>
    /// How many times the submodel holding this step is placed in its parent step.
    /// </summary>
    public int SubModelPreviewMultiplier { get; set; } = 1;

    /// <summary>
    /// Position in the manager's serialized list; looked up there when it was not given.
    /// </summary>
    public int Index
    {
        get => m_index >= 0 ? m_index : Ins_StepItemDataManager.Instance.SerializedStepList.IndexOf(this);
        set => m_index = value;
    }

    public Ins_SerializedLDrawStep(LDrawStep step, List<LDrawPart> accessPath, bool copyAccessPath)
    {
        LDrawStep = step;
        if (accessPath != null && accessPath.Count > 0)
            AccessPath = copyAccessPath ? new List<LDrawPart>(accessPath) : accessPath;
    }

    private int PathLength => AccessPath?.Count ?? 0;

    /// <summary>
    /// True when this step lies in the submodel reached by other's path (other's path starts this
    /// one's).
    /// </summary>
    public bool IsAccessPathContain(Ins_SerializedLDrawStep other)
    {
        if (PathLength < other.PathLength)
            return false;
        for (int i = 0; i < other.PathLength; i++)
        {
            if (AccessPath[i] != other.AccessPath[i])
                return false;
        }
        return true;
    }

    public bool IsAccessPathContainAndNotEq(Ins_SerializedLDrawStep other)
    {
        return other.IsAccessPathContain(this) && other.PathLength != PathLength;
    }

    public bool IsAccessPathSame(Ins_SerializedLDrawStep other)
    {
        return PathLength == other.PathLength && IsAccessPathContain(other);
    }

    public override bool Equals(object obj)
    {
        return obj is Ins_SerializedLDrawStep other && other.LDrawStep == LDrawStep && IsAccessPathSame(other);
    }

    public override int GetHashCode()
    {
        int hash = LDrawStep != null ? LDrawStep.GetHashCode() : 0;
        for (int i = 0; i < PathLength; i++)
            hash = hash * 31 + AccessPath[i].GetHashCode();
        return hash;
    }
}
