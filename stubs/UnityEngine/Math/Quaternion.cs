// Stand-in for the engine's Quaternion: rotations with the standard formulas (Euler order Z, X, then Y).
using System;

namespace UnityEngine;

public partial struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new(0, 0, 0, 1);
    public Quaternion normalized => Normalize(this);
    public static Quaternion Normalize(Quaternion q)
    {
        float m = MathF.Sqrt(Dot(q, q));
        return m < 1e-15f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
    }
    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        float m = axis.magnitude;
        if (m < 1e-6f) return identity;
        float h = angle * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(h) / m;
        return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(h));
    }
    public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

    public Vector3 eulerAngles
    {
        get
        {
            Quaternion q = Normalize(this);
            float m12 = 2f * (q.y * q.z - q.w * q.x), ex, ey, ez = 0f;
            if (MathF.Abs(m12) < 0.99999f)
            {
                ex = MathF.Asin(-m12);
                ey = MathF.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
                ez = MathF.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
            }
            else
            {
                ex = m12 < 0 ? MathF.PI / 2 : -MathF.PI / 2;
                ey = MathF.Atan2(-2f * (q.x * q.z - q.w * q.y), 1f - 2f * (q.y * q.y + q.z * q.z));
            }
            static float Wrap(float a) { a = Mathf.Repeat(a * Mathf.Rad2Deg, 360f); return a >= 360f ? 0f : a; }
            return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
        }
        set => this = Euler(value);
    }

    internal static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
    {
        float t = r.x + u.y + f.z, s;
        Quaternion q;
        if (t > 0) { s = MathF.Sqrt(t + 1f) * 2f; q = new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4f); }
        else if (r.x > u.y && r.x > f.z) { s = MathF.Sqrt(1f + r.x - u.y - f.z) * 2f; q = new Quaternion(s / 4f, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s); }
        else if (u.y > f.z) { s = MathF.Sqrt(1f + u.y - r.x - f.z) * 2f; q = new Quaternion((u.x + r.y) / s, s / 4f, (f.y + u.z) / s, (f.x - r.z) / s); }
        else { s = MathF.Sqrt(1f + f.z - r.x - u.y) * 2f; q = new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, s / 4f, (r.y - u.x) / s); }
        return Normalize(q);
    }

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
    /// <summary>
    /// A zero forward returns identity without any message here, while Unity also logs that the
    /// look rotation viewing vector is zero.
    /// </summary>
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        if (forward.sqrMagnitude < 1e-12f) return identity;
        Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f);
        if (r.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, f);
        r = r.normalized;
        return FromBasis(r, Vector3.Cross(f, r), f);
    }
    public static Quaternion FromToRotation(Vector3 from, Vector3 to)
    {
        Vector3 a = from.normalized, b = to.normalized;
        float d = Vector3.Dot(a, b);
        if (d >= 1f - 1e-6f) return identity;
        if (d <= -1f + 1e-6f)
        {
            Vector3 axis = Vector3.Cross(Vector3.right, a);
            return AngleAxis(180f, axis.sqrMagnitude < 1e-6f ? Vector3.Cross(Vector3.up, a) : axis);
        }
        Vector3 c = Vector3.Cross(a, b);
        return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
    }

    public static Quaternion Inverse(Quaternion q)
    {
        float n = Dot(q, q);
        return n < 1e-15f ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }
    public static float Angle(Quaternion a, Quaternion b)
    {
        float d = MathF.Min(MathF.Abs(Dot(a, b)), 1f);
        return d > 0.999999f ? 0f : MathF.Acos(d) * 2f * Mathf.Rad2Deg;
    }
    public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
    {
        t = Mathf.Clamp01(t);
        if (Dot(a, b) < 0) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
        return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
    }
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
    {
        t = Mathf.Clamp01(t); a = Normalize(a); b = Normalize(b);
        float d = Dot(a, b);
        if (d < 0) { d = -d; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
        if (d > 0.9995f) return Lerp(a, b, t);
        float th = MathF.Acos(d), s = MathF.Sin(th), wa = MathF.Sin((1f - t) * th) / s, wb = MathF.Sin(t * th) / s;
        return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Vector3 u = new(q.x, q.y, q.z), t = 2f * Vector3.Cross(u, v);
        return v + q.w * t + Vector3.Cross(u, t);
    }
    public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
    public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
    public override string ToString() => ToString("F5");
    public string ToString(string format) => Vector3.Format(format, x, y, z, w);
}
