/*
 * Positions the active children of a widget in wrapped rows or in a single column, then sets the
 * widget's height to fit them. GetChildList picks the children and orders them. Reposition walks
 * that list and places each child at a running offset taken from its UIWidget size, then writes
 * height. AddChild, and any code that sets repositionNow, defers the layout to the next Update, so
 * several additions cost one pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flow layout: lays its active children out by their widget sizes, left to right wrapping at the
/// flow's width (Horizontal) or top to bottom (Vertical), and takes the height of the result.
/// </summary>
public class UIFlow : UIWidget
{
    public enum Arrangement { Horizontal, Vertical }
    public enum Sorting { None, Alphabetic, Custom }

    public Arrangement arrangement = Arrangement.Vertical;
    public Sorting sorting = Sorting.None;
    public Comparison<Transform> onCustomSort;
    public Vector2 padding;
    public bool repositionNow;

    /// <summary>
    /// Inactive children are skipped and take no space. With Custom but no onCustomSort, the
    /// children keep their hierarchy order.
    /// </summary>
    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform child in transform)
            if (child.gameObject.activeSelf) list.Add(child);
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        else if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
        return list;
    }

    public void AddChild(Transform child)
    {
        child.SetParent(transform, false);
        repositionNow = true;
    }

    public void Reposition()
    {
        repositionNow = false;
        float x = 0f, y = 0f, lineHeight = 0f;
        foreach (Transform child in GetChildList())
        {
            UIWidget widget = child.GetComponent<UIWidget>();
            Vector2 size = widget != null ? widget.localSize : Vector2.zero;
            // A row breaks only when it already holds something (x > 0), so a child wider than the
            // flow still gets a row to itself. Example: width 100, padding.x 10, two children 50
            // wide: the second would start at 60, and 60 + 50 > 100, so it wraps.
            if (arrangement == Arrangement.Horizontal && x > 0f && x + size.x > width)
            {
                x = 0f;
                y += lineHeight + padding.y;
                lineHeight = 0f;
            }
            // The layout measures y downward while local y grows upward, hence the negation. The
            // child's z is kept.
            child.localPosition = new Vector3(x, -y, child.localPosition.z);
            if (arrangement == Arrangement.Horizontal)
            {
                x += size.x + padding.x;
                lineHeight = Mathf.Max(lineHeight, size.y);
            }
            else
            {
                y += size.y + padding.y;
            }
        }
        // Vertical: y carries one trailing padding too many, which is removed here and clamped at
        // 0 when there are no children. Horizontal: the last row's height is added, with no
        // trailing padding.
        height = Mathf.RoundToInt(arrangement == Arrangement.Horizontal ? y + lineHeight : Mathf.Max(0f, y - padding.y));
    }

    protected override void Update()
    {
        base.Update();
        if (repositionNow) Reposition();
    }
}
