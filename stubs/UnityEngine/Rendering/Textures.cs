// Stand-in for the engine's textures, render targets, sprites, Graphics/GL and image conversion: pixels kept in memory, PNG/JPEG via StbImageSharp, nothing is drawn.
using System;
using System.IO;

namespace UnityEngine;

public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, RGBAHalf = 17, RGBAFloat = 20 }
public enum FilterMode { Point, Bilinear, Trilinear }
public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, Default = 7, RGB111110Float = 22 }
public enum RenderTextureReadWrite { Default, Linear, sRGB }
public enum SpriteMeshType { FullRect, Tight }

public partial class Texture : Object
{
    public int width { get; set; }
    public int height { get; set; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    public TextureWrapMode wrapMode { get; set; }
    public int anisoLevel { get; set; } = 1;
    public float mipMapBias { get; set; }
}

public partial class Texture2D : Texture
{
    Color[] px = new Color[0];
    static Texture2D white;

    public TextureFormat format { get; private set; }
    public int mipmapCount { get; private set; } = 1;
    public bool isReadable { get; private set; } = true;

    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false) => Reinitialize(width, height, textureFormat, mipChain);

    public static Texture2D whiteTexture
    {
        get
        {
            if (white) return white;
            white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "White Texture" };
            Array.Fill(white.px, Color.white);
            return white;
        }
    }

    protected override void OnCloned() => px = (Color[])px.Clone();

    public bool Reinitialize(int width, int height) => Reinitialize(width, height, format, mipmapCount > 1);
    public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
    {
        this.width = width; this.height = height; this.format = format;
        mipmapCount = hasMipMap ? 1 + (int)Math.Log2(Math.Max(1, Math.Max(width, height))) : 1;
        px = new Color[Math.Max(0, width * height)];
        return true;
    }

    int Index(int x, int y) => Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1);
    /// <summary>
    /// Out-of-range coordinates are always clamped to the edge here, whatever wrapMode is, while
    /// Unity clamps or repeats them according to the texture's wrap mode.
    /// </summary>
    public Color GetPixel(int x, int y) => px.Length == 0 ? default : px[Index(x, y)];
    public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) px[y * width + x] = color; }
    /// <summary>
    /// There is no readability check, so pixels come back even after Apply made the texture
    /// non-readable, where Unity throws.
    /// </summary>
    public Color[] GetPixels() => (Color[])px.Clone();
    public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
    {
        var r = new Color[blockWidth * blockHeight];
        for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
        return r;
    }
    public void SetPixels(Color[] colors) => Array.Copy(colors, px, Math.Min(colors.Length, px.Length));
    public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
    {
        for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
    }
    public Color32[] GetPixels32() => Array.ConvertAll(px, c => (Color32)c);
    public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));
    /// <summary>
    /// Only the readable flag changes here, while Unity also uploads the pixels to the GPU and
    /// rebuilds mipmaps.
    /// </summary>
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) isReadable = false; }
    public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
    {
        int w = (int)source.width, h = (int)source.height;
        var rt = RenderTexture.active;
        var c = new Color[w * h];
        if (rt && rt.px != null)
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++)
                c[j * w + i] = rt.px[Math.Clamp((int)source.y + j, 0, rt.height - 1) * rt.width + Math.Clamp((int)source.x + i, 0, rt.width - 1)];
        SetPixels(destX, destY, w, h, c);
    }

    internal void SetRGBA(int w, int h, byte[] data)
    {
        Reinitialize(w, h, TextureFormat.RGBA32, mipmapCount > 1);
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
        {
            int i = ((h - 1 - y) * w + x) * 4;
            px[y * w + x] = new Color(data[i] / 255f, data[i + 1] / 255f, data[i + 2] / 255f, data[i + 3] / 255f);
        }
    }

    internal byte[] GetRGBA()
    {
        var d = new byte[width * height * 4];
        for (int y = 0; y < height; y++) for (int x = 0; x < width; x++)
        {
            Color32 c = px[y * width + x];
            int i = ((height - 1 - y) * width + x) * 4;
            d[i] = c.r; d[i + 1] = c.g; d[i + 2] = c.b; d[i + 3] = c.a;
        }
        return d;
    }
}

public static partial class ImageConversion
{
    public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
    {
        if (!tex || data == null || data.Length == 0) return false;
        StbImageSharp.ImageResult image;
        try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
        catch (Exception) { return false; }
        if (image == null || image.Data == null) return false;
        tex.SetRGBA(image.Width, image.Height, image.Data);
        tex.Apply(false, markNonReadable);
        return true;
    }

    public static byte[] EncodeToPNG(this Texture2D tex)
    {
        using var stream = new MemoryStream();
        new StbImageWriteSharp.ImageWriter().WritePng(tex.GetRGBA(), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        return stream.ToArray();
    }
}

public partial class RenderTexture : Texture
{
    bool created;
    internal Color[] px;

    public static RenderTexture active { get; set; }
    public int depth { get; set; }
    public RenderTextureFormat format { get; set; }
    public bool useMipMap { get; set; }
    public bool autoGenerateMips { get; set; } = true;
    public int antiAliasing { get; set; } = 1;

    public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
    {
        this.width = width; this.height = height; this.depth = depth; this.format = format;
    }

    /// <summary>
    /// Nothing is allocated and px stays null until a Blit fills it, while Unity allocates the GPU
    /// surface.
    /// </summary>
    public bool Create() => created = true;
    public void Release() => created = false;
    public bool IsCreated() => created;

    /// <summary>
    /// A new texture is always made and ReleaseTemporary destroys it, while Unity reuses textures
    /// from a pool.
    /// </summary>
    public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
    {
        var rt = new RenderTexture(width, height, depthBuffer, format, readWrite) { name = "Temporary" };
        rt.Create();
        return rt;
    }

    public static void ReleaseTemporary(RenderTexture temp) { if (temp) DestroyImmediate(temp); }
}

public partial class Sprite : Object
{
    Sprite() { }

    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }
    public float pixelsPerUnit { get; private set; }
    public Vector4 border { get; private set; }
    public Bounds bounds => new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0f),
        new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
        new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border };
}

public static partial class Graphics
{
    public static void Blit(Texture source, RenderTexture dest)
    {
        if (!dest || source is not Texture2D t || t.width == 0 || t.height == 0) return;
        dest.px = new Color[dest.width * dest.height];
        for (int y = 0; y < dest.height; y++) for (int x = 0; x < dest.width; x++)
            dest.px[y * dest.width + x] = t.GetPixel(x * t.width / dest.width, y * t.height / dest.height);
    }
    /// <summary>
    /// Scaled and material blits do nothing here, while Unity renders into dest.
    /// </summary>
    public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }
    public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    /// <summary>
    /// Only copies between two Texture2Ds, as many pixels as fit, with no size or format check,
    /// while Unity reports mismatched sizes as an error.
    /// </summary>
    public static void CopyTexture(Texture src, Texture dst) { if (src is Texture2D a && dst is Texture2D b) b.SetPixels(a.GetPixels()); }
}

public static partial class GL
{
    public const int LINES = 1, TRIANGLES = 4, QUADS = 7;
    public static bool sRGBWrite { get; set; }
    public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;
    public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
    public static void PushMatrix() { }
    public static void PopMatrix() { }
    public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    public static void LoadOrtho() { }
    public static void Begin(int mode) { }
    public static void End() { }
    public static void Color(Color c) { }
    public static void TexCoord2(float x, float y) { }
    public static void Vertex3(float x, float y, float z) { }
}

public static partial class SystemInfo
{
    public static float batteryLevel { get; set; } = -1f;
    /// <summary>
    /// Always true here, while Unity answers according to the running graphics device.
    /// </summary>
    public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
}
