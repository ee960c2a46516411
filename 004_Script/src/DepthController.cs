using System.Collections.Generic;
using Script.InstructionMaker;
using UnityEngine;

/// <summary>
/// Drawing order of one page component among the others of its DepthControlRoot. The arrange
/// commands swap depths with the neighbour (or go past all of them) and hand the new depths to the
/// components' IDepthSetter, which keeps them in the item data.
/// </summary>
public class DepthController : MonoBehaviour
{
    private const int DepthStride = 100;

    private DepthControlRoot m_root;
    private readonly Dictionary<UIWidget, int> m_widgetBaseDepths = new Dictionary<UIWidget, int>();

    public int Depth { get; set; }

    public DepthControlRoot DepthControlRoot
    {
        get => m_root;
        set
        {
            if (m_root == value)
                return;
            if (m_root != null)
                m_root.Remove(this);
            m_root = value;
            if (m_root != null)
                m_root.Add(this);
        }
    }

    /// <summary>
    /// "Bring Forward", "Bring to Front", "Send Backward" or "Send to Back".
    /// </summary>
    public void HandleDepthControlCmd(string cmd)
    {
        var others = m_root != null ? m_root.Controllers.FindAll(x => x != null && x != this) : new List<DepthController>();
        others.Sort((a, b) => a.Depth - b.Depth);
        var above = others.Find(x => x.Depth >= Depth);
        var below = others.FindLast(x => x.Depth <= Depth);
        switch (cmd)
        {
            case "Bring Forward":
                if (above != null)
                    Exchange(above, 1);
                break;
            case "Bring to Front":
                if (others.Count > 0)
                    SetDepth(Mathf.Max(Depth, others[others.Count - 1].Depth + 1));
                break;
            case "Send Backward":
                if (below != null)
                    Exchange(below, -1);
                break;
            case "Send to Back":
                if (others.Count > 0)
                    SetDepth(Mathf.Min(Depth, others[0].Depth - 1));
                break;
        }
        RecalculateDepth();
    }

    /// <summary>
    /// Takes the neighbour's depth and gives it ours; from a shared depth only this one moves.
    /// </summary>
    private void Exchange(DepthController other, int direction)
    {
        int depth = other.Depth;
        if (depth == Depth)
        {
            SetDepth(Depth + direction);
            return;
        }
        other.SetDepth(Depth);
        SetDepth(depth);
    }

    private void SetDepth(int depth)
    {
        Depth = depth;
        foreach (var setter in GetComponents<IDepthSetter>())
            setter.Depth = depth;
    }

    public void RecalculateDepth()
    {
        if (m_root != null)
            m_root.Recalculate();
        else
            Refresh();
    }

    /// <summary>
    /// Puts the component's widgets above those of lower depth, keeping their order among
    /// themselves.
    /// </summary>
    public void Refresh()
    {
        foreach (var widget in GetComponentsInChildren<UIWidget>(true))
        {
            if (!m_widgetBaseDepths.TryGetValue(widget, out int baseDepth))
                m_widgetBaseDepths[widget] = baseDepth = widget.depth;
            widget.depth = baseDepth + Depth * DepthStride;
        }
    }

    private void OnDestroy()
    {
        DepthControlRoot = null;
    }
}
