// Stand-in for the engine's Color, Color32 and ColorUtility: RGBA colours, HSV and sRGB conversions, HTML colour strings.
using System;
using System.Globalization;

namespace UnityEngine;

public partial struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }

    public static Color red => new(1, 0, 0);
    public static Color green => new(0, 1, 0);
    public static Color blue => new(0, 0, 1);
    public static Color white => new(1, 1, 1);
    public static Color black => new(0, 0, 0);
    public static Color yellow => new(1f, 0.92156863f, 0.015686275f);
    public static Color cyan => new(0, 1, 1);
    public static Color magenta => new(1, 0, 1);
    public static Color gray => new(0.5f, 0.5f, 0.5f);
    public static Color grey => gray;
    public static Color clear => new(0, 0, 0, 0);

    public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;
    public float maxColorComponent => MathF.Max(MathF.Max(r, g), b);
    public Color linear => new(Lin(r), Lin(g), Lin(b), a);
    public Color gamma => new(Gam(r), Gam(g), Gam(b), a);
    static float Lin(float c) => c <= 0.04045f ? c / 12.92f : MathF.Pow((c + 0.055f) / 1.055f, 2.4f);
    static float Gam(float c) => c <= 0.0031308f ? c * 12.92f : 1.055f * MathF.Pow(c, 1f / 2.4f) - 0.055f;

    public static Color Lerp(Color x, Color y, float t) { t = Mathf.Clamp01(t); return x + (y - x) * t; }

    public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);
    public static Color HSVToRGB(float H, float S, float V, bool hdr)
    {
        float h = H * 6f, i = MathF.Floor(h), f = h - i, p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
        Color c = ((((int)i % 6) + 6) % 6) switch
        {
            0 => new Color(V, t, p), 1 => new Color(q, V, p), 2 => new Color(p, V, t),
            3 => new Color(p, q, V), 4 => new Color(t, p, V), _ => new Color(V, p, q)
        };
        return hdr ? c : new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b));
    }
    public static void RGBToHSV(Color rgb, out float H, out float S, out float V)
    {
        float max = rgb.maxColorComponent, d = max - MathF.Min(MathF.Min(rgb.r, rgb.g), rgb.b);
        V = max;
        S = max > 0f ? d / max : 0f;
        if (d <= 0f) { H = 0f; return; }
        float h = (max == rgb.r ? (rgb.g - rgb.b) / d : max == rgb.g ? (rgb.b - rgb.r) / d + 2f : (rgb.r - rgb.g) / d + 4f) / 6f;
        H = h < 0f ? h + 1f : h;
    }

    public static Color operator +(Color x, Color y) => new(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
    public static Color operator -(Color x, Color y) => new(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
    public static Color operator *(Color x, Color y) => new(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
    public static Color operator *(Color x, float k) => new(x.r * k, x.g * k, x.b * k, x.a * k);
    public static Color operator *(float k, Color x) => x * k;
    public static Color operator /(Color x, float k) => new(x.r / k, x.g / k, x.b / k, x.a / k);
    public static bool operator ==(Color x, Color y) => (Vector4)x == (Vector4)y;
    public static bool operator !=(Color x, Color y) => !(x == y);
    public static implicit operator Vector4(Color c) => new(c.r, c.g, c.b, c.a);
    public static implicit operator Color(Vector4 v) => new(v.x, v.y, v.z, v.w);

    public override string ToString() => ToString(null);
    public string ToString(string format) => "RGBA" + Vector3.Format(string.IsNullOrEmpty(format) ? "F3" : format, r, g, b, a);
}

public partial struct Color32
{
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    static byte B(float f) => (byte)MathF.Round(Mathf.Clamp01(f) * 255f);
    public static implicit operator Color32(Color c) => new(B(c.r), B(c.g), B(c.b), B(c.a));
    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
}

public static partial class ColorUtility
{
    public static bool TryParseHtmlString(string htmlString, out Color color)
    {
        color = new Color(0, 0, 0, 1);
        // Only '#' strings parse here, unlike Unity, which also accepts colour names such as
        // "red".
        string h = htmlString != null && htmlString.StartsWith('#') ? htmlString.Substring(1) : "";
        if (h.Length is 3 or 4) h = string.Concat(Array.ConvertAll(h.ToCharArray(), ch => new string(ch, 2)));
        if (h.Length is not (6 or 8) || !uint.TryParse(h, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v)) return false;
        if (h.Length == 6) v = v << 8 | 0xFF;
        color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        return true;
    }
    public static string ToHtmlStringRGB(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}"; }
    public static string ToHtmlStringRGBA(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}"; }
}
