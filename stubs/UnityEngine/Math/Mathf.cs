// Stand-in for the engine's Mathf: float helpers with the standard formulas.
using System;

namespace UnityEngine;

public static partial class Mathf
{
    public const float PI = MathF.PI, Infinity = float.PositiveInfinity, NegativeInfinity = float.NegativeInfinity;
    public const float Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
    public static readonly float Epsilon = float.Epsilon;

    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Tan(float f) => MathF.Tan(f);
    public static float Atan(float f) => MathF.Atan(f);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static float Abs(float f) => MathF.Abs(f);
    public static int Abs(int v) => Math.Abs(v);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static float Exp(float p) => MathF.Exp(p);
    public static float Floor(float f) => MathF.Floor(f);
    public static float Round(float f) => MathF.Round(f);
    public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
    public static int FloorToInt(float f) => (int)MathF.Floor(f);
    public static int RoundToInt(float f) => (int)MathF.Round(f);
    public static float Sign(float f) => f >= 0f ? 1f : -1f;
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0f, 1f);

    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
    public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;
    public static float SmoothStep(float from, float to, float t)
    {
        t = Clamp01(t);
        t = -2f * t * t * t + 3f * t * t;
        return to * t + from * (1f - t);
    }
    public static float MoveTowards(float current, float target, float maxDelta) =>
        Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
    public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
    public static float PingPong(float t, float length) => length - Abs(Repeat(t, length * 2f) - length);
    public static float DeltaAngle(float current, float target) { float d = Repeat(target - current, 360f); return d > 180f ? d - 360f : d; }
    public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
    public static bool Approximately(float a, float b) => Abs(b - a) < Max(1e-6f * Max(Abs(a), Abs(b)), Epsilon * 8f);

    public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed = Infinity) =>
        SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
    public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
    {
        smoothTime = Max(0.0001f, smoothTime);
        float omega = 2f / smoothTime, x = omega * deltaTime, exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
        float change = Clamp(current - target, -maxSpeed * smoothTime, maxSpeed * smoothTime), goal = target;
        target = current - change;
        float temp = (currentVelocity + omega * change) * deltaTime;
        currentVelocity = (currentVelocity - omega * temp) * exp;
        float output = target + (change + temp) * exp;
        if (goal - current > 0f == output > goal) { output = goal; currentVelocity = 0f; }
        return output;
    }

    static readonly int[] perm = MakePerm();
    static int[] MakePerm()
    {
        var r = new System.Random(0); int[] p = new int[512];
        for (int i = 0; i < 256; i++) p[i] = i;
        for (int i = 255; i > 0; i--) { int j = r.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
        Array.Copy(p, 0, p, 256, 256);
        return p;
    }
    static float Grad(int h, float x, float y) => ((h & 1) == 0 ? x : -x) + ((h & 2) == 0 ? y : -y);
    static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
    public static float PerlinNoise(float x, float y)
    {
        int xi = FloorToInt(x) & 255, yi = FloorToInt(y) & 255;
        float xf = x - Floor(x), yf = y - Floor(y), u = Fade(xf), v = Fade(yf);
        int a = perm[xi] + yi, b = perm[xi + 1] + yi;
        float n = LerpUnclamped(LerpUnclamped(Grad(perm[a], xf, yf), Grad(perm[b], xf - 1f, yf), u),
            LerpUnclamped(Grad(perm[a + 1], xf, yf - 1f), Grad(perm[b + 1], xf - 1f, yf - 1f), u), v);
        // Clamped to 0..1 here, whereas Unity's result may slightly exceed that range.
        return Clamp01(0.5f + 0.5f * n);
    }
}
