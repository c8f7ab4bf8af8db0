// Stand-in for the engine's TMP text: stored text, colour, font and font material; ForceMeshUpdate lays the text out plainly (one fixed-width quad per visible character, rich-text tags and links parsed) into textInfo.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro;

public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }
[System.Flags] public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

public static partial class ShaderUtilities
{
    public static int ID_FaceColor => Shader.PropertyToID("_FaceColor");
    public static int ID_OutlineColor => Shader.PropertyToID("_OutlineColor");
}

public partial class TMP_FontAsset : Object
{
    public Material material;
}

public partial struct TMP_CharacterInfo
{
    public char character;
    public bool isVisible;
    public int index, vertexIndex, materialReferenceIndex;
    public Vector3 bottomLeft, topRight;
}

public partial struct TMP_LinkInfo
{
    public string linkId;
    public int linkTextfirstCharacterIndex, linkTextLength;
    public string GetLinkID() => linkId;
}

public partial struct TMP_MeshInfo
{
    public Vector3[] vertices;
    public Color32[] colors32;
}

public partial class TMP_TextInfo
{
    public int characterCount, linkCount;
    public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { vertices = new Vector3[0], colors32 = new Color32[0] } };
}

public abstract partial class TMP_Text : UnityEngine.UI.Graphic
{
    string m_Text = "";
    Material m_SharedMaterial;
    TMP_FontAsset m_Font;

    public bool havePropertiesChanged = true, richText = true, isRightToLeftText, enableAutoSizing;
    public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f;
    public TextAlignmentOptions alignment;
    public TextOverflowModes overflowMode;
    public TMP_TextInfo textInfo = new TMP_TextInfo();
    public event System.Action<TMP_TextInfo> OnPreRenderText;

    public string text { get => m_Text; set { if (m_Text != value) { m_Text = value ?? ""; havePropertiesChanged = true; } } }
    public override Color color { get => base.color; set { base.color = value; havePropertiesChanged = true; } }
    public TMP_FontAsset font { get => m_Font; set { m_Font = value; havePropertiesChanged = true; } }
    public Material fontSharedMaterial
    {
        get => m_SharedMaterial ? m_SharedMaterial : m_Font ? m_Font.material : null;
        set { m_SharedMaterial = value; havePropertiesChanged = true; }
    }
    public override Material material { get => fontSharedMaterial; set => fontSharedMaterial = value; }

    public void ForceMeshUpdate()
    {
        var chars = new List<TMP_CharacterInfo>();
        var links = new List<TMP_LinkInfo>();
        var verts = new List<Vector3>();
        // Each character advances fontSize / 2 and each line steps down by fontSize, so at 36
        // glyphs are 18 wide and the second line's top sits at y = -36; alignment, overflow,
        // auto-sizing and right-to-left are ignored, unlike TMP, which lays text out from font
        // metrics.
        float w = fontSize * 0.5f, x = 0f, y = 0f;
        int open = -1;
        string s = m_Text;
        for (int i = 0; i < s.Length; i++)
        {
            int end = richText && s[i] == '<' ? s.IndexOf('>', i) : -1;
            // Only link tags take effect and every other tag is dropped, and a '<' with no later
            // '>' is laid out as a character.
            if (end > i)
            {
                string tag = s.Substring(i + 1, end - i - 1);
                if (tag.StartsWith("link=")) { open = links.Count; links.Add(new TMP_LinkInfo { linkId = tag.Substring(5).Trim('"', '\''), linkTextfirstCharacterIndex = chars.Count }); }
                else if (tag == "/link" && open >= 0) { var l = links[open]; l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex; links[open] = l; open = -1; }
                i = end;
                continue;
            }
            char c = s[i];
            var info = new TMP_CharacterInfo { character = c, index = i, isVisible = !char.IsWhiteSpace(c), vertexIndex = verts.Count,
                bottomLeft = new Vector3(x, y - fontSize, 0f), topRight = new Vector3(x + w, y, 0f) };
            if (info.isVisible)
            {
                verts.Add(info.bottomLeft); verts.Add(new Vector3(x, y, 0f));
                verts.Add(info.topRight); verts.Add(new Vector3(x + w, y - fontSize, 0f));
            }
            chars.Add(info);
            if (c == '\n') { x = 0f; y -= fontSize; } else x += w;
        }
        Color32 col = color;
        var colors = new Color32[verts.Count];
        System.Array.Fill(colors, col);
        textInfo = new TMP_TextInfo
        {
            characterCount = chars.Count, characterInfo = chars.ToArray(), linkCount = links.Count, linkInfo = links.ToArray(),
            meshInfo = new[] { new TMP_MeshInfo { vertices = verts.ToArray(), colors32 = colors } }
        };
        havePropertiesChanged = false;
        OnPreRenderText?.Invoke(textInfo);
    }

    /// <summary>
    /// Does nothing here, while TMP pushes the edited textInfo vertex data to the mesh.
    /// </summary>
    public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
}

public partial class TextMeshProUGUI : TMP_Text { }
public partial class TextMeshPro : TMP_Text { }
