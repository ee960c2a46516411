// Stand-in for NGUI: dragging moves or resizes a widget by the drag delta raised on it; nothing is drawn.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
    public Transform target;
    public Vector3 dragMovement = Vector3.one;
    public bool restrictWithinPanel;
    public UIRect contentRect;
    public UIPanel panelRegion;

    void OnDrag(Vector2 delta)
    {
        if (target == null) return;
        target.localPosition += new Vector3(delta.x * dragMovement.x, delta.y * dragMovement.y, 0f);
        if (restrictWithinPanel) ConstrainInVisibleRegion();
    }

    // Moves the target so its content rectangle lies inside the panel region.
    public void ConstrainInVisibleRegion()
    {
        UIRect content = contentRect != null ? contentRect : target != null ? target.GetComponent<UIRect>() : null;
        if (content == null || panelRegion == null) return;
        Vector3[] c = content.worldCorners, p = panelRegion.worldCorners;
        target.position += new Vector3(Fit(c[0].x, c[2].x, p[0].x, p[2].x), Fit(c[0].y, c[2].y, p[0].y, p[2].y), 0f);
    }

    static float Fit(float min, float max, float lo, float hi)
    {
        return min < lo ? lo - min : max > hi ? hi - max : 0f;
    }
}

// Resizes the target from the side or corner its pivot names, within the size limits.
public class UIDragResize : MonoBehaviour
{
    public UIWidget target;
    public UIWidget.Pivot pivot = UIWidget.Pivot.BottomRight;
    public int minWidth = 100;
    public int minHeight = 100;
    public int maxWidth = 100000;
    public int maxHeight = 100000;

    void OnDrag(Vector2 delta)
    {
        if (target == null) return;
        Vector3 p = target.transform.localPosition;
        Vector3[] c = target.localCorners;
        float l = p.x + c[0].x, b = p.y + c[0].y, r = p.x + c[2].x, t = p.y + c[2].y;
        int column = (int)pivot % 3, row = (int)pivot / 3;
        if (column == 0) l = Mathf.Clamp(l + delta.x, r - maxWidth, r - minWidth);
        else if (column == 2) r = Mathf.Clamp(r + delta.x, l + minWidth, l + maxWidth);
        if (row == 0) t = Mathf.Clamp(t + delta.y, b + minHeight, b + maxHeight);
        else if (row == 2) b = Mathf.Clamp(b + delta.y, t - maxHeight, t - minHeight);
        target.SetRect(l, b, r - l, t - b);
    }
}
