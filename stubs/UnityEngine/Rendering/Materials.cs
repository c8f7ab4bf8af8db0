// Stand-in for the engine's Shader, Material and MaterialPropertyBlock: named shaders and plain property stores keyed by property id.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public partial class Shader : Object
{
    static readonly Dictionary<string, int> ids = new();
    static readonly List<string> idNames = new();
    static readonly Dictionary<string, Shader> cache = new();
    static readonly string[] Standard = { "Standard", "Standard (Specular setup)", "Particles/Standard Unlit", "Particles/Standard Surface" };
    static readonly string[] Common = { "_Color", "_MainTex", "_EmissionColor", "_EmissionMap", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite", "_Glossiness", "_Metallic" };

    public bool isSupported { get; set; } = true;
    public int renderQueue { get; set; } = 2000;
    public HashSet<string> properties = new();

    Shader() { }

    /// <summary>
    /// Any non-empty name gets a shader here, where Unity returns null for unknown ones; only the
    /// listed built-in names start with properties.
    /// </summary>
    public static Shader Find(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        if (cache.TryGetValue(name, out var s) && s) return s;
        s = new Shader { name = name };
        if (Standard.Contains(name)) s.properties.UnionWith(Common);
        return cache[name] = s;
    }

    public static int PropertyToID(string name)
    {
        if (ids.TryGetValue(name, out var id)) return id;
        idNames.Add(name);
        return ids[name] = idNames.Count;
    }

    internal static string IdName(int id) => id > 0 && id <= idNames.Count ? idNames[id - 1] : null;
}

public partial class Material : Object
{
    Dictionary<int, object> values = new();
    HashSet<string> keywords = new();
    Dictionary<string, string> tags = new();
    int queue = -1;
    internal Object owner;

    public Shader shader { get; set; }
    public bool enableInstancing { get; set; }

    public Material(Shader shader) { this.shader = shader; if (shader && shader.properties.Contains("_Color")) color = Color.white; }
    public Material(Material source) { shader = source.shader; name = source.name; CopyPropertiesFromMaterial(source); }

    protected override void OnCloned() { values = new(values); keywords = new(keywords); tags = new(tags); owner = null; }

    public void CopyPropertiesFromMaterial(Material mat) { values = new(mat.values); keywords = new(mat.keywords); tags = new(mat.tags); queue = mat.queue; }

    public int renderQueue { get => queue >= 0 ? queue : shader ? shader.renderQueue : 2000; set => queue = value; }
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
    public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
    public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }

    static int Id(string name) => Shader.PropertyToID(name);
    T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
    Vector4 ST(int id) => values.TryGetValue(-id, out var v) ? (Vector4)v : new Vector4(1, 1, 0, 0);

    public bool HasProperty(string name) => HasProperty(Id(name));
    /// <summary>
    /// True for any property ever set on this material, while Unity's checks only the shader.
    /// </summary>
    public bool HasProperty(int nameID) => values.ContainsKey(nameID) || shader && shader.properties.Contains(Shader.IdName(nameID));

    public void SetColor(string name, Color value) => values[Id(name)] = value;
    public void SetColor(int nameID, Color value) => values[nameID] = value;
    public Color GetColor(string name) => Get<Color>(Id(name));
    public Color GetColor(int nameID) => Get<Color>(nameID);
    public void SetFloat(string name, float value) => values[Id(name)] = value;
    public void SetFloat(int nameID, float value) => values[nameID] = value;
    public float GetFloat(string name) => Get<float>(Id(name));
    public float GetFloat(int nameID) => Get<float>(nameID);
    public void SetInt(string name, int value) => values[Id(name)] = (float)value;
    public void SetInt(int nameID, int value) => values[nameID] = (float)value;
    public int GetInt(string name) => (int)GetFloat(name);
    public int GetInt(int nameID) => (int)GetFloat(nameID);
    public void SetVector(string name, Vector4 value) => values[Id(name)] = value;
    public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
    public Vector4 GetVector(string name) => Get<Vector4>(Id(name));
    public Vector4 GetVector(int nameID) => Get<Vector4>(nameID);
    public void SetTexture(string name, Texture value) => values[Id(name)] = value;
    public void SetTexture(int nameID, Texture value) => values[nameID] = value;
    public Texture GetTexture(string name) => Get<Texture>(Id(name));
    public Texture GetTexture(int nameID) => Get<Texture>(nameID);
    public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Id(name), value);
    public void SetTextureScale(int nameID, Vector2 value) { var s = ST(nameID); values[-nameID] = new Vector4(value.x, value.y, s.z, s.w); }
    public Vector2 GetTextureScale(string name) => GetTextureScale(Id(name));
    public Vector2 GetTextureScale(int nameID) { var s = ST(nameID); return new Vector2(s.x, s.y); }
    public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Id(name), value);
    public void SetTextureOffset(int nameID, Vector2 value) { var s = ST(nameID); values[-nameID] = new Vector4(s.x, s.y, value.x, value.y); }
    public Vector2 GetTextureOffset(string name) => GetTextureOffset(Id(name));
    public Vector2 GetTextureOffset(int nameID) { var s = ST(nameID); return new Vector2(s.z, s.w); }

    public void EnableKeyword(string keyword) => keywords.Add(keyword);
    public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    public string[] shaderKeywords { get => keywords.ToArray(); set => keywords = new(value ?? new string[0]); }

    public void SetOverrideTag(string tag, string val) => tags[tag] = val;
    /// <summary>
    /// Reads only override tags; searchFallbacks and the shader's own tags are ignored, unlike
    /// Unity.
    /// </summary>
    public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => tags.TryGetValue(tag, out var v) ? v : defaultValue;

    /// <summary>
    /// Does nothing and always reports success.
    /// </summary>
    public bool SetPass(int pass) => true;
}

public partial class MaterialPropertyBlock
{
    Dictionary<int, object> values = new();

    public bool isEmpty => values.Count == 0;
    public void Clear() => values.Clear();
    internal void CopyFrom(MaterialPropertyBlock other) => values = other == null ? new() : new(other.values);

    static int Id(string name) => Shader.PropertyToID(name);
    T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
    bool Has<T>(int id) => values.TryGetValue(id, out var v) && v is T;

    public void SetColor(string name, Color value) => values[Id(name)] = value;
    public void SetColor(int nameID, Color value) => values[nameID] = value;
    public Color GetColor(string name) => Get<Color>(Id(name));
    public Color GetColor(int nameID) => Get<Color>(nameID);
    public bool HasColor(string name) => Has<Color>(Id(name));
    public bool HasColor(int nameID) => Has<Color>(nameID);
    public void SetFloat(string name, float value) => values[Id(name)] = value;
    public void SetFloat(int nameID, float value) => values[nameID] = value;
    public float GetFloat(string name) => Get<float>(Id(name));
    public float GetFloat(int nameID) => Get<float>(nameID);
    public void SetVector(string name, Vector4 value) => values[Id(name)] = value;
    public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
    public Vector4 GetVector(string name) => Get<Vector4>(Id(name));
    public Vector4 GetVector(int nameID) => Get<Vector4>(nameID);
    public void SetTexture(string name, Texture value) => values[Id(name)] = value;
    public void SetTexture(int nameID, Texture value) => values[nameID] = value;
    public Texture GetTexture(string name) => Get<Texture>(Id(name));
    public Texture GetTexture(int nameID) => Get<Texture>(nameID);
    public bool HasTexture(string name) => Has<Texture>(Id(name));
    public bool HasTexture(int nameID) => Has<Texture>(nameID);
}
