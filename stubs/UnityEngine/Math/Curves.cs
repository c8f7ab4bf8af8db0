// Stand-in for the engine's Gradient and AnimationCurve: key lists evaluated by plain linear and Hermite interpolation.
using System;
using System.Linq;

namespace UnityEngine;

public enum GradientMode { Blend, Fixed, PerceptualBlend }

public partial struct GradientColorKey
{
    public Color color;
    public float time;
    public GradientColorKey(Color col, float time) { color = col; this.time = time; }
}

public partial struct GradientAlphaKey
{
    public float alpha, time;
    public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
}

public partial class Gradient
{
    GradientColorKey[] ck = { new(Color.white, 0f), new(Color.white, 1f) };
    GradientAlphaKey[] ak = { new(1f, 0f), new(1f, 1f) };

    public GradientMode mode { get; set; }
    public GradientColorKey[] colorKeys { get => (GradientColorKey[])ck.Clone(); set => ck = value.OrderBy(k => k.time).ToArray(); }
    public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])ak.Clone(); set => ak = value.OrderBy(k => k.time).ToArray(); }
    public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

    public Color Evaluate(float time)
    {
        Color c = Sample(ck.Length, i => ck[i].time, i => ck[i].color, time);
        c.a = Sample(ak.Length, i => ak[i].time, i => new Color(ak[i].alpha, 0, 0), time).r;
        return c;
    }
    Color Sample(int n, Func<int, float> at, Func<int, Color> value, float time)
    {
        if (n == 0) return Color.white;
        int i = 0;
        while (i < n && at(i) < time) i++;
        if (i == 0 || i == n) return value(i == 0 ? 0 : n - 1);
        float span = at(i) - at(i - 1);
        // PerceptualBlend blends linearly here, unlike Unity, which blends in a perceptual colour
        // space.
        return mode == GradientMode.Fixed ? value(i) : Color.Lerp(value(i - 1), value(i), span > 0f ? (time - at(i - 1)) / span : 1f);
    }
}

public partial struct Keyframe
{
    public float time, value, inTangent, outTangent;
    public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
    public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
}

public partial class AnimationCurve
{
    Keyframe[] k;
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
    public Keyframe[] keys { get => (Keyframe[])k.Clone(); set => k = value.OrderBy(x => x.time).ToArray(); }
    public int length => k.Length;

    public float Evaluate(float time)
    {
        if (k.Length == 0) return 0f;
        if (time <= k[0].time) return k[0].value;
        if (time >= k[^1].time) return k[^1].value;
        int i = Array.FindIndex(k, x => x.time >= time);
        Keyframe a = k[i - 1], b = k[i];
        float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
        if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
        return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
    }

    public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
        new(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
    {
        float s = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
        return new(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
    }
}
