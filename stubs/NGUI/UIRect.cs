// Stand-in for NGUI: UIRect keeps a rectangle anchored to other rectangles and re-anchors it; nothing is drawn.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public enum AnchorUpdate { OnEnable, OnUpdate, OnStart, OnUpdateParentAnchors }

    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            this.relative = relative;
            this.absolute = Mathf.RoundToInt(absolute);
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;
    // Raised after this rectangle's anchors were updated; children set to OnUpdateParentAnchors follow.
    public Action onUpdateParentAnchors;

    // Corners in the rectangle's own space: bottom-left, top-left, top-right, bottom-right.
    public abstract Vector3[] localCorners { get; }

    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            for (int i = 0; i < 4; i++) c[i] = transform.TransformPoint(c[i]);
            return c;
        }
    }

    // The space the sides are anchored in: the parent for widgets, the panel itself for panels.
    protected virtual Transform anchorSpace => transform.parent;

    protected abstract void SetSides(float left, float bottom, float right, float top);

    public void UpdateAnchors()
    {
        Anchor(true);
    }

    public void ResetAnchors()
    {
        // Anchor targets are looked up afresh on every update; nothing is cached to reset.
    }

    public void ResetAndUpdateAnchors()
    {
        Anchor(true);
    }

    public void SetAnchor(Transform t)
    {
        SetAnchor(t != null ? t.gameObject : null, 0, 0, 0, 0);
    }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        Transform t = go != null ? go.transform : null;
        leftAnchor.Set(t, 0f, left);
        bottomAnchor.Set(t, 0f, bottom);
        rightAnchor.Set(t, 1f, right);
        topAnchor.Set(t, 1f, top);
        Anchor(true);
    }

    protected virtual void OnEnable()
    {
        if (updateAnchors == AnchorUpdate.OnEnable) Anchor(false);
    }

    protected virtual void Start()
    {
        Anchor(false);
    }

    protected virtual void Update()
    {
        if (updateAnchors == AnchorUpdate.OnUpdate) Anchor(false);
    }

    bool isAnchored => leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null;

    void Anchor(bool notify)
    {
        if (isAnchored)
        {
            Vector3[] c = worldCorners;
            Vector3 min = ToSpace(c[0]), max = ToSpace(c[2]);
            float l = leftAnchor.target != null ? Target(leftAnchor, true) + leftAnchor.absolute : min.x;
            float b = bottomAnchor.target != null ? Target(bottomAnchor, false) + bottomAnchor.absolute : min.y;
            float r = rightAnchor.target != null ? Target(rightAnchor, true) + rightAnchor.absolute : max.x;
            float t = topAnchor.target != null ? Target(topAnchor, false) + topAnchor.absolute : max.y;
            if (Mathf.Abs(l - min.x) > 0.5f || Mathf.Abs(b - min.y) > 0.5f || Mathf.Abs(r - max.x) > 0.5f || Mathf.Abs(t - max.y) > 0.5f)
            {
                SetSides(l, b, r, t);
                notify = true;
            }
        }
        if (!notify) return;
        onUpdateParentAnchors?.Invoke();
        foreach (Transform child in transform)
            foreach (UIRect rect in child.GetComponents<UIRect>())
                if (rect.updateAnchors == AnchorUpdate.OnUpdateParentAnchors) rect.UpdateAnchors();
    }

    // When code moves the sides of an anchored rectangle, the offsets of those sides follow.
    protected void MoveAnchors(float left, float bottom, float right, float top)
    {
        if (leftAnchor.target != null) leftAnchor.absolute += Mathf.RoundToInt(left);
        if (bottomAnchor.target != null) bottomAnchor.absolute += Mathf.RoundToInt(bottom);
        if (rightAnchor.target != null) rightAnchor.absolute += Mathf.RoundToInt(right);
        if (topAnchor.target != null) topAnchor.absolute += Mathf.RoundToInt(top);
    }

    // The point of the target's rectangle the anchor names, before its offset.
    float Target(AnchorPoint a, bool horizontal)
    {
        Vector3[] c = CornersOf(a.target);
        Vector3 min = ToSpace(c[0]), max = ToSpace(c[2]);
        return horizontal ? min.x + (max.x - min.x) * a.relative : min.y + (max.y - min.y) * a.relative;
    }

    Vector3 ToSpace(Vector3 world)
    {
        Transform space = anchorSpace;
        return space != null ? space.InverseTransformPoint(world) : world;
    }

    // A target without a rectangle is a point, except a UIRoot, which spans the screen.
    static Vector3[] CornersOf(Transform t)
    {
        UIRect rect = t.GetComponent<UIRect>();
        if (rect != null) return rect.worldCorners;
        if (t.GetComponent<UIRoot>() == null) return new[] { t.position, t.position, t.position, t.position };
        float w = Screen.width * 0.5f, h = Screen.height * 0.5f;
        return new[] { t.TransformPoint(new Vector3(-w, -h, 0f)), t.TransformPoint(new Vector3(-w, h, 0f)),
            t.TransformPoint(new Vector3(w, h, 0f)), t.TransformPoint(new Vector3(w, -h, 0f)) };
    }
}
