/// <summary>
/// A divider between slots of a page. The offset is a 0..1 fraction of the page canvas, and the two
/// indices name the crossing dividers its ends stop at (-1: the canvas edge).
/// </summary>
public class Ins_PageItemData_ResizeBar
{
    public bool isVertical;
    public int refIndex1;
    public int refIndex2;
    public float offset;

    public Ins_PageItemData_ResizeBar(bool isVertical, int refIndex1, int refIndex2, float offset)
    {
        this.isVertical = isVertical;
        this.refIndex1 = refIndex1;
        this.refIndex2 = refIndex2;
        this.offset = offset;
    }
}
