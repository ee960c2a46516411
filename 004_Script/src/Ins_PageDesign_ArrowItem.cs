/*
 * Draws an arrow item as a chain of sprite segments cloned from a template, one for each
 * consecutive pair of points. UpdateContents sizes and places the item's rect from the data's
 * bounds scaled by ComponentScale, then rebuilds every segment. CommitPosition turns a drag, given
 * as a canvas fraction, back into a point shift in unscaled units and sends it through the
 * injected wrapper rather than editing the data. Init has to be injected before a position is
 * committed.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// View of an arrow on the page: a line segment from each point to the next. The points are page
/// pixels (at scale 1) from the centre of the page canvas, y up.
/// </summary>
public class Ins_PageDesign_ArrowItem : Ins_PageDesign_ContentItemBase<Ins_ArrowItemData>
{
    public UISprite m_SegmentTemplate;

    private readonly List<UISprite> m_segments = new List<UISprite>();
    private Vector2 m_placedFraction;
    private BelleMexWrapper _belleMexWrapper;

    public override int Depth { set => ItemMeta.ItemData.Depth = value; }
    protected override int DataDepth => ItemMeta.ItemData.Depth;

    protected override void UpdateContents()
    {
        var data = ItemMeta.ItemData;
        var bounds = data.ContentRect;
        // At least 1 pixel on each side, so a straight horizontal or vertical arrow still gets a
        // nonzero rect.
        m_Rect.width = Mathf.Max(1, Mathf.RoundToInt(bounds.width * ComponentScale));
        m_Rect.height = Mathf.Max(1, Mathf.RoundToInt(bounds.height * ComponentScale));
        // The fraction the rect was placed at, from the bounds' left and top edges, is kept so
        // CommitPosition can subtract it to get the drag delta.
        m_placedFraction = new Vector2(0.5f + bounds.xMin * ComponentScale / m_MainWidget.width, 0.5f + bounds.yMax * ComponentScale / m_MainWidget.height);
        PlaceRect(m_placedFraction);

        // Segments are destroyed and recreated on each update; fewer than two points leaves none.
        m_segments.ForEach(x => Destroy(x.gameObject));
        m_segments.Clear();
        for (int i = 0; i + 1 < data.PointList.Count; i++)
        {
            // Points are made relative to the bounds centre and scaled, giving positions under the
            // rect's transform.
            var from = (data.PointList[i] - bounds.center) * ComponentScale;
            var to = (data.PointList[i + 1] - bounds.center) * ComponentScale;
            var segment = Instantiate(m_SegmentTemplate.gameObject, m_Rect.transform).GetComponent<UISprite>();
            segment.gameObject.SetActive(true);
            // Each sprite spans its segment: the length is its width, the thickness (at least 1)
            // its height, and it sits at the midpoint rotated by the segment angle. For example,
            // (0, 0) to (3, 4) gives width 5 at about 53 degrees.
            segment.width = Mathf.RoundToInt((to - from).magnitude);
            segment.height = Mathf.Max(1, data.Thickness * ComponentScale);
            segment.color = data.Color;
            segment.transform.localPosition = (from + to) / 2f;
            segment.transform.localRotation = Quaternion.Euler(0f, 0f, (float)System.Math.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg);
            m_segments.Add(segment);
        }
    }

    protected override void CommitPosition(Vector2 canvasFraction)
    {
        var delta = canvasFraction - m_placedFraction;
        // For example, on a canvas 1000 pixels wide at scale 2, a drag of 0.1 to the right is 100
        // pixels, which becomes a shift of 50 units.
        delta = new Vector2(delta.x * m_MainWidget.width, delta.y * m_MainWidget.height) / ComponentScale;
        _belleMexWrapper.Ins_PageDesign_ChangeArrowItem(ItemMeta.ItemData, ItemMeta.ItemData.CreateShiftedPointList(delta));
    }

    [Inject]
    public void Init(BelleMexWrapper belleMexWrapper)
    {
        _belleMexWrapper = belleMexWrapper;
    }
}
