// Stand-in for the engine's RectTransform: a Transform with anchors, pivot and a size; rect follows sizeDelta plus the anchored share of the parent rect.
namespace UnityEngine;

public partial class RectTransform : Transform
{
    public enum Axis { Horizontal, Vertical }
    public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
    public Vector2 anchoredPosition, sizeDelta = new Vector2(100f, 100f);

    Vector2 ParentSize => parent is RectTransform p ? p.rect.size : new Vector2(0f, 0f);

    public Rect rect
    {
        get
        {
            Vector2 ps = ParentSize;
            float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * ps.x, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * ps.y;
            return new Rect(-pivot.x * w, -pivot.y * h, w, h);
        }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        Vector2 ps = ParentSize;
        if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - (anchorMax.x - anchorMin.x) * ps.x, sizeDelta.y);
        else sizeDelta = new Vector2(sizeDelta.x, size - (anchorMax.y - anchorMin.y) * ps.y);
    }

    public void GetLocalCorners(Vector3[] corners)
    {
        Rect r = rect;
        corners[0] = new Vector3(r.xMin, r.yMin, 0f); corners[1] = new Vector3(r.xMin, r.yMax, 0f);
        corners[2] = new Vector3(r.xMax, r.yMax, 0f); corners[3] = new Vector3(r.xMax, r.yMin, 0f);
    }

    public void GetWorldCorners(Vector3[] corners)
    {
        GetLocalCorners(corners);
        for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
    }
}
