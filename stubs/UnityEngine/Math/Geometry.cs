// Stand-in for the engine's Rect and Bounds: plain geometric value types.
using System;

namespace UnityEngine;

public partial struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

    public Vector2 position => new(x, y);
    public Vector2 size => new(width, height);
    public Vector2 center => new(x + width / 2f, y + height / 2f);
    /// <summary>
    /// Takes the lesser edge, so a negative width still gives xMin &lt;= xMax. In Unity, xMin
    /// returns x as is.
    /// </summary>
    public float xMin => MathF.Min(x, x + width);
    public float yMin => MathF.Min(y, y + height);
    public float xMax => MathF.Max(x, x + width);
    public float yMax => MathF.Max(y, y + height);
    public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
    public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
}

public partial struct Bounds
{
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

    public Vector3 center { get; set; }
    public Vector3 extents { get; set; }
    public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;

    public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
    public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
    public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
    public void Expand(float amount) => extents += Vector3.one * (amount * 0.5f);
    public bool Contains(Vector3 p) => ClosestPoint(p) == p;
    public bool Intersects(Bounds o)
    {
        Vector3 a = min, b = max, c = o.min, d = o.max;
        return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
    }
    public Vector3 ClosestPoint(Vector3 p) => Vector3.Min(Vector3.Max(p, min), max);
    public float SqrDistance(Vector3 p) => (ClosestPoint(p) - p).sqrMagnitude;
    internal bool IntersectRay(Vector3 origin, Vector3 dir, out float distance)
    {
        float tmin = 0f, tmax = float.PositiveInfinity;
        Vector3 a = min, b = max;
        distance = 0f;
        for (int i = 0; i < 3; i++)
        {
            if (MathF.Abs(dir[i]) < 1e-8f) { if (origin[i] < a[i] || origin[i] > b[i]) return false; continue; }
            float t1 = (a[i] - origin[i]) / dir[i], t2 = (b[i] - origin[i]) / dir[i];
            tmin = MathF.Max(tmin, MathF.Min(t1, t2)); tmax = MathF.Min(tmax, MathF.Max(t1, t2));
            if (tmin > tmax) return false;
        }
        distance = tmin;
        return true;
    }
    public override string ToString() => $"Center: {center}, Extents: {extents}";
}
