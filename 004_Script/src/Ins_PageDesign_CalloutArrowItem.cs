/*
 * Draws one callout arrow as a single stretched sprite line. Setting ItemMeta moves the onChanged
 * subscription from the old meta to the new one and marks the view dirty. Update redraws only when
 * the view is dirty, so several changes in one frame cost one redraw. OnDestroy drops the
 * subscription, and a click selects the arrow in the page view unless the view is only for
 * rendering.
 */
using UnityEngine;

/// <summary>
/// View of a callout's arrow: a line from (x, y) to (z, w) of its position, in pixels of the callout
/// at scale 1.
/// </summary>
public class Ins_PageDesign_CalloutArrowItem : MonoBehaviour
{
    public UISprite m_Line;

    private Ins_PageDesign_CalloutArrowItemMeta m_itemMeta;
    private bool m_isNeedUpdate;

    public bool IsForRendering { get; set; }
    public int ComponentScale { get; set; } = 1;

    public Ins_PageDesign_CalloutArrowItemMeta ItemMeta
    {
        get => m_itemMeta;
        set
        {
            if (m_itemMeta != null)
                m_itemMeta.onChanged -= MarkDirty;
            m_itemMeta = value;
            if (m_itemMeta != null)
                m_itemMeta.onChanged += MarkDirty;
            m_isNeedUpdate = true;
        }
    }

    private void MarkDirty()
    {
        m_isNeedUpdate = true;
    }

    private void OnClick()
    {
        if (!IsForRendering)
            Ins_PageDesign_PageView.Current.SetSelectedComponent(m_itemMeta, Ins_PageDesign_PageView.SelectingComponentT.CallOutArrow);
    }

    private void OnDestroy()
    {
        if (m_itemMeta != null)
            m_itemMeta.onChanged -= MarkDirty;
    }

    private void Update()
    {
        if (m_itemMeta == null || !m_isNeedUpdate)
            return;
        m_isNeedUpdate = false;
        var position = m_itemMeta.ItemData.ArrowPosition * ComponentScale;
        var from = new Vector2(position.x, position.y);
        var to = new Vector2(position.z, position.w);
        m_Line.width = Mathf.RoundToInt((to - from).magnitude);
        // The thickness grows with ComponentScale but never drops below the minimum, even at scale
        // 0 or below.
        m_Line.height = Mathf.Max(Ins_CalloutArrowItemData.MIN_ARROW_THICKNESS, Ins_CalloutArrowItemData.MIN_ARROW_THICKNESS * ComponentScale);
        m_Line.transform.localPosition = (from + to) / 2f;
        m_Line.transform.localRotation = Quaternion.Euler(0f, 0f, (float)System.Math.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg);
    }
}
