/*
 * Composites a live map feed into one 512×1112 render texture for a phone-screen overlay,
 * optionally adding a blurred top band, a bezel texture, a bitmap-font status bar, vitals bars and
 * labels. The constructor loads two PNG assets and allocates the output plus a four-level blur
 * chain, releasing everything it created if any step throws. Render is called once per frame: it
 * blits the feed, then draws every extra through immediate-mode GL quads in a top-left-origin
 * pixel space. Label strings are cached between frames and rebuilt only when their inputs change.
 * Dispose frees all GPU objects, after which Render does nothing.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace BribeZa.Visuals;

/// <summary>
/// Native Unity overlay for the iPhone screen. It composites the map feed with the bezel texture,
/// status bar and vitals readout into one render texture each frame.
/// </summary>
internal sealed class IPhoneMapScreen : IDisposable
{
    internal const int Width = 512;
    internal const int Height = 1112;
    /// <summary>
    /// Feed area height in styled mode; unstyled mode fits the feed to the full Height instead.
    /// </summary>
    internal const int MapHeight = 934;
    /// <summary>
    /// Horizontal advance per glyph at scale 1; glyph quads are 32 wide, so neighbouring cells
    /// overlap.
    /// </summary>
    private const float CharWidth = 16f;
    private const float TopBlurEnd = 166.8f;
    private readonly Material drawMaterial;
    private readonly Texture2D overlay;
    private readonly Texture2D font;
    private readonly RenderTexture[] blurPyramid;
    private bool disposed;
    private string floorLabel = "";
    private string counterLabel = "";
    internal string HealthLabel { get; private set; } = "--";
    internal string StaminaLabel { get; private set; } = "--";
    internal string RemainingLabel { get; private set; } = "--";
    private string clock = "";
    /// <summary>
    /// Cache keys for UpdateStatus and the clock; clockMinute starts at -1 so the first styled
    /// frame always formats the time.
    /// </summary>
    private int? lastFloor;
    private long clockMinute = -1;
    private string lastCounter;
    /// <summary>
    /// Last vitals seen by DrawVitals, compared field by field to decide which label strings to
    /// rebuild; reset to null whenever vitals are absent.
    /// </summary>
    private IPhoneMapVitals? previousVitals;

    internal RenderTexture Texture { get; }
    internal bool FlipSourceVertically { get; set; }
    internal bool FlipSourceHorizontally { get; set; }

    internal IPhoneMapScreen(string modelDirectory)
    {
        Shader shader = Shader.Find("UI/Default");
        // Every overlay draw goes through this one material, so construction fails outright rather
        // than continuing without a shader.
        if (shader == null || !shader.isSupported)
        {
            throw new InvalidOperationException("The native UI/Default screen shader is unavailable.");
        }
        this.drawMaterial = new Material(shader)
        {
            name = "VBR iPhone screen compositor",
            hideFlags = HideFlags.HideAndDontSave
        };
        this.drawMaterial.SetColor("_Color", Color.white);

        Texture2D overlayTexture = null;
        Texture2D fontTexture = null;
        RenderTexture target = null;
        // Allocated before the try so the catch block can walk it even when only some levels were
        // created.
        this.blurPyramid = new RenderTexture[4];
        try
        {
            overlayTexture = Load(Path.Combine(modelDirectory, "screen-overlay.png"), Width, Height);
            fontTexture = Load(Path.Combine(modelDirectory, "screen-font.png"), Width, 264);
            target = NewTarget(Width, Height, "VBR iPhone OLED", opaque: false);
            for (int i = 0; i < this.blurPyramid.Length; i++)
            {
                // Levels are 256×512, 128×256, 64×128 and 32×64; each halves the one before.
                this.blurPyramid[i] = NewTarget(256 >> i, Width >> i, "VBR iPhone top blur " + i, opaque: true);
            }
            this.overlay = overlayTexture;
            this.font = fontTexture;
            this.Texture = target;
        }
        catch
        {
            if (overlayTexture != null) UnityEngine.Object.Destroy(overlayTexture);
            if (fontTexture != null) UnityEngine.Object.Destroy(fontTexture);
            // Undoes whatever succeeded before the throw, then rethrows, so a failed constructor
            // leaves no GPU objects behind.
            if (target != null) { target.Release(); UnityEngine.Object.Destroy(target); }
            foreach (RenderTexture texture in this.blurPyramid)
            {
                if (texture != null) { texture.Release(); UnityEngine.Object.Destroy(texture); }
            }
            UnityEngine.Object.Destroy(this.drawMaterial);
            throw;
        }
    }

    internal void Render(Texture source, bool styled, IPhoneMapScreenMode mode, int? floor = null,
                         string counterText = null, Color? led = null, IPhoneMapVitals? vitals = null)
    {
        // Disposed instances silently ignore further frames.
        if (this.disposed) return;
        // Floor and counter text only count in Wrist mode; other modes pass null, which clears the
        // cached status labels.
        this.UpdateStatus(mode == IPhoneMapScreenMode.Wrist ? floor : null,
                          mode == IPhoneMapScreenMode.Wrist ? counterText : null);
        // Active target and sRGB state are captured so the finally block can restore them even if
        // drawing throws.
        RenderTexture previous = RenderTexture.active;
        bool previousSrgb = GL.sRGBWrite;
        bool pixelMatrixPushed = false;
        try
        {
            GL.sRGBWrite = false;
            // Remote mode ignores the feed entirely, leaving only the clear colour and, when
            // styled, the overlay chrome.
            bool hasSource = source != null && mode != IPhoneMapScreenMode.Remote;
            if (styled && hasSource)
            {
                // Each bilinear blit halves the resolution, so after the chain the last level is a
                // heavily blurred 32×64 copy of the feed.
                Graphics.Blit(source, this.blurPyramid[0]);
                for (int i = 1; i < this.blurPyramid.Length; i++)
                {
                    Graphics.Blit(this.blurPyramid[i - 1], this.blurPyramid[i]);
                }
            }
            RenderTexture.active = this.Texture;
            GL.sRGBWrite = false;
            // Clears colour only, with no depth buffer; the same colour is used below to mask the
            // letterbox bars.
            GL.Clear(false, true, new Color(0.018f, 0.025f, 0.021f, 1f));
            Rect feedRect = default;
            if (hasSource)
            {
                // Preserve the source's aspect ratio within the map area and apply live mirror flips here.
                float targetHeight = styled ? MapHeight : Height;
                // Example for a 1920×1080 styled feed: width = min(512, 934×1.778) = 512, height =
                // 288, giving feedRect (0, 323, 512, 288).
                float sourceAspect = (float)source.width / source.height;
                float width = Mathf.Min(Width, targetHeight * sourceAspect);
                float height = width / sourceAspect;
                feedRect = new Rect((Width - width) * 0.5f, (targetHeight - height) * 0.5f, width, height);
                // Blit maps destination UV through uv×scale+offset across the whole texture;
                // continuing the example, scale.y = 1112/288 ≈ 3.86 and offset.y = −501/288 ≈
                // −1.74, so source v runs 0..1 exactly over feedRect.
                Vector2 scale = new Vector2(Width / width, Height / height);
                Vector2 offset = new Vector2(-feedRect.x / width, -(Height - feedRect.yMax) / height);
                if (this.FlipSourceHorizontally)
                {
                    scale.x = -scale.x;
                    // Negating the scale and reflecting the offset mirrors the feed inside
                    // feedRect without moving it.
                    offset.x = 1f - offset.x;
                }
                if (this.FlipSourceVertically)
                {
                    scale.y = -scale.y;
                    offset.y = 1f - offset.y;
                }
                Graphics.Blit(source, this.Texture, scale, offset);
                // Blit changes the active target, so the output is reselected before the GL
                // drawing below.
                RenderTexture.active = this.Texture;
            }

            GL.PushMatrix();
            pixelMatrixPushed = true;
            // From here on y grows downward from the top edge, which is why Draw and DrawText swap
            // v so images appear upright.
            GL.LoadPixelMatrix(0f, Width, Height, 0f);
            GL.modelview = Matrix4x4.identity;
            if (hasSource)
            {
                Color canvasColor = new Color(0.018f, 0.025f, 0.021f, 1f);
                // Outside feedRect the scaled blit leaves clamped edge pixels; these four
                // rectangles repaint that area with the clear colour.
                if (feedRect.x > 0f) Solid(new Rect(0f, 0f, feedRect.x, Height), canvasColor);
                if (feedRect.xMax < Width) Solid(new Rect(feedRect.xMax, 0f, Width - feedRect.xMax, Height), canvasColor);
                if (feedRect.y > 0f) Solid(new Rect(feedRect.x, 0f, feedRect.width, feedRect.y), canvasColor);
                if (feedRect.yMax < Height) Solid(new Rect(feedRect.x, feedRect.yMax, feedRect.width, Height - feedRect.yMax), canvasColor);
                if (styled)
                {
                    RenderTexture blurred = this.blurPyramid[this.blurPyramid.Length - 1];
                    DrawBlur(blurred, feedRect, TopBlurEnd);
                }
            }
            if (styled)
            {
                this.Draw(this.overlay, new Rect(0f, 0f, Width, Height),
                          new Rect(0f, 0f, 1f, 1f), Color.white);
                this.DrawVitals(mode == IPhoneMapScreenMode.Remote ? null : vitals);
                DateTime localTime = DateTime.Now;
                // 600,000,000 ticks is one minute, so the clock string is reformatted once per
                // minute instead of every frame.
                long minute = localTime.Ticks / 600000000L;
                if (minute != this.clockMinute)
                {
                    this.clockMinute = minute;
                    this.clock = localTime.ToString("h:mm", CultureInfo.InvariantCulture);
                }
                this.DrawText(38f, 20f, this.clock, 0.88f, Color.white);
                float battery = SystemInfo.batteryLevel;
                // Battery bar is 34 pixels at full charge; a negative reading is drawn as a full
                // bar.
                Solid(new Rect(379f + 64f, 29f, 34f * (battery >= 0f ? Mathf.Clamp01(battery) : 1f), 19f), Color.white);
                if (!string.IsNullOrEmpty(this.counterLabel))
                {
                    // Right-aligns the counter label so its end sits at x = 477 at scale 0.6.
                    this.DrawText(477f - this.counterLabel.Length * CharWidth * 0.6f, 80f,
                                  this.counterLabel, 0.6f, Color.white);
                }
                if (led != null)
                {
                    Color ledColor = led.Value;
                    // Alpha is forced opaque so the indicator is never drawn translucent.
                    ledColor.a = 1f;
                    Solid(new Rect(488f, 80f, 5f, 5f), ledColor);
                }
            }
        }
        finally
        {
            // Pops only if the push actually happened, keeping the GL matrix stack balanced when
            // an earlier step throws.
            if (pixelMatrixPushed) GL.PopMatrix();
            GL.sRGBWrite = previousSrgb;
            RenderTexture.active = previous;
        }
    }

    private void DrawVitals(IPhoneMapVitals? value)
    {
        if (value == null)
        {
            // Null vitals, including every Remote frame, show "--" labels and no bars.
            this.StaminaLabel = this.RemainingLabel = this.HealthLabel = "--";
            this.previousVitals = null;
        }
        else
        {
            IPhoneMapVitals vitals = value.Value;
            if (!this.previousVitals.HasValue ||
                this.previousVitals.Value.Health != vitals.Health ||
                this.previousVitals.Value.MaximumHealth != vitals.MaximumHealth)
            {
                // Label strings are rebuilt only when their pair of inputs changes since the last
                // frame; otherwise the cached text is reused.
                this.HealthLabel = vitals.Health + "/" + vitals.MaximumHealth;
            }
            if (!this.previousVitals.HasValue ||
                this.previousVitals.Value.Stamina != vitals.Stamina ||
                this.previousVitals.Value.MaximumStamina != vitals.MaximumStamina)
            {
                this.StaminaLabel = vitals.Stamina + "/" + vitals.MaximumStamina;
            }
            if (!this.previousVitals.HasValue || this.previousVitals.Value.Remaining != vitals.Remaining)
            {
                this.RemainingLabel = vitals.Remaining == null
                    ? "--" : "$" + vitals.Remaining.Value.ToString("N0", CultureInfo.InvariantCulture);
            }
            this.previousVitals = vitals;

            // A zero or negative maximum yields an empty bar rather than dividing by zero; ratios
            // are clamped so overflow never widens a bar past 194 pixels.
            float health = vitals.MaximumHealth > 0
                ? Mathf.Clamp01((float)vitals.Health / vitals.MaximumHealth) : 0f;
            float stamina = vitals.MaximumStamina > 0
                ? Mathf.Clamp01((float)vitals.Stamina / vitals.MaximumStamina) : 0f;
            Solid(new Rect(40f, 1015f, 194f * health, 7f),
                  health <= 0.25f ? new Color(1f, 0.3f, 0.3f) : new Color(0.2f, 1f, 0.45f));
            Solid(new Rect(278f, 1015f, 194f * stamina, 7f), new Color(1f, 0.86f, 0.3f));
        }
        this.DrawText(40f, 969f, this.HealthLabel, StatScale(this.HealthLabel, 194f, 1.4f), Color.white);
        this.DrawText(278f, 969f, this.StaminaLabel, StatScale(this.StaminaLabel, 194f, 1.4f), Color.white);
        float wealthScale = StatScale(this.RemainingLabel, 256f, 1.35f);
        // Right-aligns the amount so it ends at x = 472 whatever scale StatScale picked.
        this.DrawText(472f - this.RemainingLabel.Length * CharWidth * wealthScale, 1027f,
                      this.RemainingLabel, wealthScale, Color.white);
    }

    private static float StatScale(string text, float width, float preferred)
    {
        // Shrinks text to fit the width but never enlarges past the preferred scale; "100/100"
        // gives 194/117 ≈ 1.66, capped to 1.4, while "1000/1000" gives 194/149 ≈ 1.30.
        return Mathf.Min(preferred, width / (Mathf.Max(1, text.Length) * CharWidth + 5f));
    }

    private void UpdateStatus(int? floor, string counter)
    {
        if (this.lastFloor != floor)
        {
            this.lastFloor = floor;
            // Computed whenever the floor changes; a null floor yields an empty label.
            this.floorLabel = floor == null ? "" : "Floor " + floor;
        }
        // Ordinal comparison with the last raw input avoids rescanning unchanged text every frame.
        if (!string.Equals(this.lastCounter, counter, StringComparison.Ordinal))
        {
            this.lastCounter = counter;
            if (string.IsNullOrEmpty(counter))
            {
                this.counterLabel = "";
                return;
            }
            System.Text.StringBuilder cleaned = new System.Text.StringBuilder("Players ");
            bool tag = false;
            // Drops everything between '<' and '>' and any character outside printable ASCII,
            // since the font only has those glyphs.
            foreach (char ch in counter)
            {
                if (ch == '<') tag = true;
                else if (ch == '>') tag = false;
                else if (!tag && ch >= 32 && ch <= 126 && cleaned.Length < 19)
                {
                    cleaned.Append(ch);
                }
            }
            this.counterLabel = cleaned.ToString();
        }
    }

    private void DrawBlur(Texture blurred, Rect feedRect, float fadeHeight)
    {
        // First pass draws the blurred feed over the top fadeHeight pixels in 16 bands, opaque at
        // the top and fading to transparent at fadeHeight.
        this.drawMaterial.SetTexture("_MainTex", blurred);
        this.drawMaterial.SetPass(0);
        GL.Begin(GL.QUADS);
        const int bands = 16;
        for (int i = 0; i < bands; i++)
        {
            float y0 = fadeHeight * i / bands;
            float y1 = fadeHeight * (i + 1) / bands;
            // Band 0, for instance, runs y 0 to 10.425 with alpha 1 at its top and Fade(0.0625) ≈
            // 0.989 at its bottom.
            float a0 = Fade(y0 / fadeHeight);
            float a1 = Fade(y1 / fadeHeight);
            float feedTop = Mathf.Max(y0, feedRect.y);
            float feedBottom = Mathf.Min(y1, feedRect.yMax);
            // Bands lying wholly outside the feed are skipped; in the 16:9 example feedRect starts
            // at y = 323, below 166.8, so no blur band is drawn, though the tint pass still is.
            if (feedBottom <= feedTop) continue;
            // Texture v runs 1 at the feed's top to 0 at its bottom, matching how the main feed
            // was mapped into feedRect.
            float v0 = 1f - (feedTop - feedRect.y) / feedRect.height;
            float v1 = 1f - (feedBottom - feedRect.y) / feedRect.height;
            if (this.FlipSourceVertically)
            {
                v0 = 1f - v0;
                v1 = 1f - v1;
            }
            // Applies the same mirroring as the main feed blit so the blur lines up with it.
            float uLeft = this.FlipSourceHorizontally ? 1f : 0f;
            float uRight = this.FlipSourceHorizontally ? 0f : 1f;
            Quad(feedRect.x, feedTop, feedRect.xMax, feedBottom,
                 uLeft, v0, uRight, v1, new Color(1f, 1f, 1f, a0), new Color(1f, 1f, 1f, a1));
        }
        GL.End();

        // Second pass lays a dark tint across the full width with the same falloff, at 72% of the
        // fade alpha.
        this.drawMaterial.SetTexture("_MainTex", Texture2D.whiteTexture);
        this.drawMaterial.SetPass(0);
        GL.Begin(GL.QUADS);
        for (int i = 0; i < bands; i++)
        {
            float y0 = fadeHeight * i / bands;
            float y1 = fadeHeight * (i + 1) / bands;
            Quad(0f, y0, Width, y1, 0f, 1f, 1f, 0f,
                 new Color(0.035f, 0.055f, 0.067f, Fade(y0 / fadeHeight) * 0.72f),
                 new Color(0.035f, 0.055f, 0.067f, Fade(y1 / fadeHeight) * 0.72f));
        }
        GL.End();
    }

    private static float Fade(float t)
    {
        // Input is inverted so the result is 1 at t = 0 and eases to 0 at t = 1; values outside
        // 0..1 are clamped.
        float value = 1f - Mathf.Clamp01(t);
        return value * value * (3f - 2f * value); // smoothstep
    }

    private void Solid(Rect rect, Color color)
    {
        // Plain colour fill: the white texture is multiplied by the vertex colour.
        this.Draw(Texture2D.whiteTexture, rect, new Rect(0f, 0f, 1f, 1f), color);
    }

    private void Draw(Texture source, Rect rect, Rect uv, Color color,
                      bool flip = false, bool flipHorizontal = false)
    {
        this.drawMaterial.SetTexture("_MainTex", source);
        this.drawMaterial.SetPass(0);
        // Default mapping puts uv.yMax at the rect's top, because pixel space grows downward while
        // texture v grows upward.
        float top = flip ? uv.y : uv.yMax;
        float bottom = flip ? uv.yMax : uv.y;
        float left = flipHorizontal ? uv.xMax : uv.x;
        float right = flipHorizontal ? uv.x : uv.xMax;
        GL.Begin(GL.QUADS);
        Quad(rect.x, rect.y, rect.xMax, rect.yMax, left, top, right, bottom, color, color);
        GL.End();
    }

    private void DrawText(float x, float y, string text, float scale, Color color)
    {
        if (string.IsNullOrEmpty(text)) return;
        this.drawMaterial.SetTexture("_MainTex", this.font);
        this.drawMaterial.SetPass(0);
        GL.Begin(GL.QUADS);
        foreach (char rawChar in text)
        {
            // Font sheet is 16 columns by 6 rows starting at the space character; anything outside
            // printable ASCII uses cell 31, the same cell as '?'.
            int cell = rawChar >= 32 && rawChar <= 126 ? rawChar - 32 : 31;
            float u = (cell % 16) / 16f;
            // Example: 'A' is cell 33, column 1 row 2, so u = 1/16 and v spans 0.667 down to 0.5.
            float v = 1f - (cell / 16) / 6f;
            Quad(x, y, x + 32f * scale, y + 44f * scale,
                 u, v, u + 1f / 16f, v - 1f / 6f, color, color);
            x += CharWidth * scale;
        }
        GL.End();
    }

    private static void Quad(float x0, float y0, float x1, float y1,
                             float u0, float v0, float u1, float v1, Color top, Color bottom)
    {
        // Vertices go top-left, top-right, bottom-right, bottom-left; the first two take the top
        // colour and the last two the bottom colour, producing the vertical alpha gradients
        // DrawBlur relies on.
        GL.Color(top);
        GL.TexCoord2(u0, v0);
        GL.Vertex3(x0, y0, 0f);
        GL.Color(top);
        GL.TexCoord2(u1, v0);
        GL.Vertex3(x1, y0, 0f);
        GL.Color(bottom);
        GL.TexCoord2(u1, v1);
        GL.Vertex3(x1, y1, 0f);
        GL.Color(bottom);
        GL.TexCoord2(u0, v1);
        GL.Vertex3(x0, y1, 0f);
    }

    private static Texture2D Load(string path, int width, int height)
    {
        // The 2×2 size is a placeholder; LoadImage resizes the texture to the decoded PNG.
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false, false)
        {
            name = "VBR iPhone " + Path.GetFileNameWithoutExtension(path),
            hideFlags = HideFlags.HideAndDontSave,
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp
        };
        try
        {
            // Marking the texture non-readable drops its CPU copy; a decode failure or any size
            // other than the expected one rejects the asset.
            if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(path), markNonReadable: true) ||
                texture.width != width || texture.height != height)
            {
                throw new InvalidDataException("Invalid iPhone screen asset " + path);
            }
            return texture;
        }
        catch
        {
            // Destroys the half-built texture before rethrowing, so the caller only cleans up what
            // it received.
            UnityEngine.Object.Destroy(texture);
            throw;
        }
    }

    private static RenderTexture NewTarget(int width, int height, string name, bool opaque = false)
    {
        RenderTextureFormat format = RenderTextureFormat.ARGB32;
        if (opaque)
        {
            // Store the blur source as RGB111110Float when the GPU can render into that format,
            // falling back to RGB565.
            format = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB111110Float)
                ? RenderTextureFormat.RGB111110Float : RenderTextureFormat.RGB565;
            if (!SystemInfo.SupportsRenderTextureFormat(format))
            {
                throw new InvalidOperationException("An opaque RGB iPhone blur target is unavailable.");
            }
        }
        // Linear read/write with no depth buffer; mipmaps are off because each blur level is a
        // separate texture.
        RenderTexture target = new RenderTexture(width, height, 0, format,
                                                 RenderTextureReadWrite.Linear)
        {
            name = name,
            hideFlags = HideFlags.HideAndDontSave,
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
            useMipMap = false,
            autoGenerateMips = false
        };
        // Creates GPU storage now so allocation failures surface during construction rather than
        // mid-frame.
        if (!target.Create())
        {
            UnityEngine.Object.Destroy(target);
            throw new InvalidOperationException("Unable to create " + name);
        }
        return target;
    }

    public void Dispose()
    {
        if (this.disposed) return;
        // Flag is set first so repeated calls and later Render calls return immediately.
        this.disposed = true;
        this.Texture.Release();
        UnityEngine.Object.Destroy(this.Texture);
        foreach (RenderTexture texture in this.blurPyramid)
        {
            texture.Release();
            UnityEngine.Object.Destroy(texture);
        }
        UnityEngine.Object.Destroy(this.overlay);
        UnityEngine.Object.Destroy(this.font);
        UnityEngine.Object.Destroy(this.drawMaterial);
    }
}
