// Stand-in for NGUI: widgets keep their size, pivot, depth and color and compute corners and bounds from them; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    public int depth;
    // Raised when the size changes.
    public System.Action onChange;

    public int width
    {
        get => mWidth;
        set
        {
            int d = Mathf.Max(0, value) - mWidth, moved = Mathf.RoundToInt(d * pivotOffset.x);
            Resize(value, mHeight);
            MoveAnchors(-moved, 0f, d - moved, 0f);
        }
    }

    public int height
    {
        get => mHeight;
        set
        {
            int d = Mathf.Max(0, value) - mHeight, moved = Mathf.RoundToInt(d * pivotOffset.y);
            Resize(mWidth, value);
            MoveAnchors(0f, -moved, 0f, d - moved);
        }
    }

    public Color color
    {
        get => mColor;
        // This only stores the value, and so does the alpha setter; NGUI's setters also invalidate
        // the widget so that its vertices are refilled with the new color.
        set => mColor = value;
    }

    public float alpha
    {
        get => mColor.a;
        set => mColor.a = value;
    }

    // Changing the pivot keeps the rectangle where it is.
    public Pivot pivot
    {
        get => mPivot;
        set
        {
            Vector2 before = pivotOffset;
            mPivot = value;
            Vector2 d = pivotOffset - before;
            transform.localPosition += new Vector3(d.x * mWidth, d.y * mHeight, 0f);
        }
    }

    // 0..1 from the left and from the bottom.
    public Vector2 pivotOffset => new Vector2((int)mPivot % 3 * 0.5f, 1f - (int)mPivot / 3 * 0.5f);

    public Vector2 localSize => new Vector2(mWidth, mHeight);

    public override Vector3[] localCorners
    {
        get
        {
            Vector2 o = pivotOffset;
            float x0 = -o.x * mWidth, y0 = -o.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    public Vector3 localCenter
    {
        get
        {
            Vector3[] c = localCorners;
            return (c[0] + c[2]) * 0.5f;
        }
    }

    public Vector3 worldCenter => transform.TransformPoint(localCenter);

    public UIPanel panel => GetComponentInParent<UIPanel>();

    // Without a parent the bounds are in the widget's own space.
    public Bounds CalculateBounds(Transform relativeParent = null)
    {
        Vector3[] c = relativeParent == null ? localCorners : worldCorners;
        if (relativeParent != null)
            for (int i = 0; i < 4; i++) c[i] = relativeParent.InverseTransformPoint(c[i]);
        Bounds b = new Bounds(c[0], Vector3.zero);
        for (int i = 1; i < 4; i++) b.Encapsulate(c[i]);
        return b;
    }

    // x, y: the bottom-left corner in the parent's space.
    public void SetRect(float x, float y, float width, float height)
    {
        Vector2 o = pivotOffset;
        Vector3 p = transform.localPosition;
        float l = p.x - o.x * mWidth, b = p.y - o.y * mHeight, r = l + mWidth, t = b + mHeight;
        SetSides(x, y, x + width, y + height);
        MoveAnchors(x - l, y - b, x + width - r, y + height - t);
    }

    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        box.center = localCenter;
        box.size = new Vector3(mWidth, mHeight, 0f);
    }

    protected void Resize(int w, int h)
    {
        // Sizes below zero become 0 here, whereas NGUI's width and height setters raise any value
        // under minWidth or minHeight (2 by default) to that minimum.
        w = Mathf.Max(0, w);
        h = Mathf.Max(0, h);
        if (w == mWidth && h == mHeight) return;
        mWidth = w;
        mHeight = h;
        onChange?.Invoke();
    }

    protected override void SetSides(float left, float bottom, float right, float top)
    {
        Resize(Mathf.RoundToInt(right - left), Mathf.RoundToInt(top - bottom));
        Vector2 o = pivotOffset;
        transform.localPosition = new Vector3(left + o.x * mWidth, bottom + o.y * mHeight, transform.localPosition.z);
    }
}

public class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

    public Type type;
}

public class UISprite : UIBasicSprite
{
    public string spriteName;
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
}
