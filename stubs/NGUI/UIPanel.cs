// Stand-in for NGUI: UIPanel keeps a depth and a clip region (the screen until anchored); UIRoot scales its tree to the screen; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
    public int depth;
    public Vector2 clipOffset;
    public Vector2 clipSoftness;
    [SerializeField] Vector2 mClipCenter;
    [SerializeField] Vector2 mClipSize;

    Vector2 size => mClipSize != Vector2.zero ? mClipSize : new Vector2(Screen.width, Screen.height);

    public float width => size.x;

    public float height => size.y;

    public override Vector3[] localCorners
    {
        get
        {
            Vector2 c = mClipCenter + clipOffset, h = size * 0.5f;
            return new[] { new Vector3(c.x - h.x, c.y - h.y, 0f), new Vector3(c.x - h.x, c.y + h.y, 0f),
                new Vector3(c.x + h.x, c.y + h.y, 0f), new Vector3(c.x + h.x, c.y - h.y, 0f) };
        }
    }

    protected override Transform anchorSpace => transform;

    protected override void SetSides(float left, float bottom, float right, float top)
    {
        mClipSize = new Vector2(right - left, top - bottom);
        mClipCenter = new Vector2((left + right) * 0.5f, (bottom + top) * 0.5f) - clipOffset;
    }
}

// One screen pixel is one unit under the root, and the screen is two units high in the world.
public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();

    void OnEnable()
    {
        list.Add(this);
        Update();
    }

    void OnDisable()
    {
        list.Remove(this);
    }

    void Update()
    {
        if (Screen.height > 0) transform.localScale = Vector3.one * (2f / Screen.height);
    }
}

public class UIGrid : MonoBehaviour
{
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform child in transform)
            if (child.gameObject.activeSelf) list.Add(child);
        return list;
    }

    public Transform GetChild(int index)
    {
        List<Transform> list = GetChildList();
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    // Rows of maxPerLine cells (one row when 0), left to right and downwards from the grid's origin.
    public void Reposition()
    {
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            int x = maxPerLine > 0 ? i % maxPerLine : i, y = maxPerLine > 0 ? i / maxPerLine : 0;
            list[i].localPosition = new Vector3(x * cellWidth, -y * cellHeight, list[i].localPosition.z);
        }
    }
}

// Scrolls vertically: the panel's clip region moves over the content, the transform the opposite way.
public class UIScrollView : MonoBehaviour
{
    public UIProgressBar verticalScrollBar;
    public float scrollWheelFactor = 0.25f;
    public System.Action onMomentumMove;
    UIPanel mPanel;
    bool mIgnoreCallbacks;

    UIPanel panel => mPanel != null ? mPanel : mPanel = GetComponent<UIPanel>();

    void Start()
    {
        if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
    }

    public void InvalidateBounds()
    {
        // The content bounds are measured afresh on every use.
    }

    public void ResetPosition()
    {
        Scroll(0f);
        UpdatePosition();
    }

    // Brings the scroll bar in line with the content's position.
    public void UpdatePosition()
    {
        if (verticalScrollBar == null || panel == null) return;
        Vector3[] c = panel.localCorners;
        Bounds b = ContentBounds();
        float view = c[1].y - c[0].y, extra = b.size.y - view;
        mIgnoreCallbacks = true;
        verticalScrollBar.value = extra > 0f ? (b.max.y - c[1].y) / extra : 0f;
        if (verticalScrollBar is UIScrollBar bar) bar.barSize = b.size.y > 0f ? view / b.size.y : 1f;
        mIgnoreCallbacks = false;
    }

    void OnScrollBar()
    {
        if (!mIgnoreCallbacks) Scroll(verticalScrollBar.value);
    }

    // 0 shows the top of the content, 1 its bottom.
    void Scroll(float amount)
    {
        if (panel == null) return;
        Vector3[] c = panel.localCorners;
        Bounds b = ContentBounds();
        float dy = b.max.y - amount * Mathf.Max(0f, b.size.y - (c[1].y - c[0].y)) - c[1].y;
        panel.clipOffset += new Vector2(0f, dy);
        transform.localPosition -= new Vector3(0f, dy, 0f);
    }

    Bounds ContentBounds()
    {
        Bounds b = new Bounds();
        bool first = true;
        foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
        {
            if (w.transform == transform) continue;
            Bounds wb = w.CalculateBounds(transform);
            if (first) b = wb;
            else { b.Encapsulate(wb.min); b.Encapsulate(wb.max); }
            first = false;
        }
        return b;
    }
}

// Fits its camera's viewport between two UI points seen by the source camera.
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;
    public System.Action onViewportUpdated;

    void LateUpdate()
    {
        Camera cam = GetComponent<Camera>();
        if (cam == null || sourceCamera == null || topLeft == null || bottomRight == null || Screen.width <= 0 || Screen.height <= 0) return;
        Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position), br = sourceCamera.WorldToScreenPoint(bottomRight.position);
        Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);
        float size = fullSize * rect.height;
        if (cam.rect.Equals(rect) && cam.orthographicSize == size) return;
        cam.rect = rect;
        cam.orthographicSize = size;
        onViewportUpdated?.Invoke();
    }
}
