/*
 * Replaces the mesh and material of one stock valuable prefab with a model loaded from the mod's
 * folder, and can switch back at run time. A Harmony postfix on ValuableObject.Awake attaches this
 * component to matching instances, records their original mesh and material, and calls Apply with
 * the current config value. The first enabled Apply loads the mesh, textures and material into
 * static fields that every instance shares. A failed load is not retried until Dispose clears the
 * attempted flag. Refresh re-applies the config to all live components, and Dispose restores the
 * originals, removes the components and frees the shared assets.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

[HarmonyPatch(typeof(ValuableObject), "Awake")]
internal sealed class ArcticComputerModel : MonoBehaviour
{
    private const string PrefabName = "Valuable Arctic Computer";
    /// <summary>
    /// Slots 0 to 2 hold the base, metallic-smoothness and emission images, and slot 3 holds the
    /// generated flat normal map; Release destroys whatever is stored here.
    /// </summary>
    private static readonly Texture2D[] Textures = new Texture2D[4];
    private static Mesh replacement;
    private static Material finish;
    /// <summary>
    /// Set before loading begins, so a missing or broken asset is read at most once per Dispose
    /// cycle rather than on every Awake.
    /// </summary>
    private static bool attempted;
    /// <summary>
    /// The originals are kept so Apply can tell whether the renderer still shows the stock look and
    /// can put it back.
    /// </summary>
    private MeshFilter filter; private MeshRenderer meshRenderer; private Mesh originalMesh; private Material originalMaterial;
    private static void Postfix(ValuableObject __instance)
    { string n = __instance.gameObject.name; if (n != PrefabName && n != PrefabName + "(Clone)") return;
        Transform part = __instance.transform.Find("Object/Mesh");
        // Leaves the instance alone unless the Object/Mesh child still has the expected stock mesh
        // and a Standard-shader material.
        if (!part || !part.TryGetComponent(out MeshFilter f) || !part.TryGetComponent(out MeshRenderer r)
            || !f.sharedMesh || f.sharedMesh.name != "Valuable Computer" || !r.sharedMaterial || r.sharedMaterial.shader.name != "Standard") return;
        var model = __instance.gameObject.AddComponent<ArcticComputerModel>(); model.filter = f; model.meshRenderer = r; model.originalMesh = f.sharedMesh; model.originalMaterial = r.sharedMaterial; model.Apply(Plugin.Instance.ArcticComputerModel.Value); }
    private void Apply(bool enabled)
    { if (!filter || !meshRenderer) return;
        // Swaps only when enabled and both slots still hold the recorded originals. When disabled,
        // it restores each slot only if that slot holds the shared replacement, so assignments
        // made by other code are kept. If enabled but something else is assigned, nothing changes.
        if (enabled && filter.sharedMesh == originalMesh && meshRenderer.sharedMaterial == originalMaterial)
        { if (!attempted) Load(originalMesh.bounds, originalMaterial.shader); if (replacement && finish) { filter.sharedMesh = replacement; meshRenderer.sharedMaterial = finish; } }
        else if (!enabled) { if (replacement && filter.sharedMesh == replacement) filter.sharedMesh = originalMesh; if (finish && meshRenderer.sharedMaterial == finish) meshRenderer.sharedMaterial = originalMaterial; } }
    internal static void Refresh() { foreach (ArcticComputerModel m in FindObjectsOfType<ArcticComputerModel>(true)) m.Apply(Plugin.Instance.ArcticComputerModel.Value); }
    /// <summary>
    /// The original bounds size the mesh, and the original shader is the fallback if Shader.Find
    /// returns null. Any exception releases partial results, so Apply sees no replacement and keeps
    /// the stock look.
    /// </summary>
    private static void Load(Bounds target, Shader shader)
    { attempted = true; try { string d = Path.Combine(Plugin.Instance.ModDirectory, "models", "arctic-computer"); replacement = ReadMesh(Path.Combine(d, "computer.mesh"), target); finish = new Material(Shader.Find("Standard") ?? shader) { name = "VBR Gaming PC Finish", color = Color.white };
            string[] textureFiles = { "base", "metallic-smoothness", "emission" }; string[] slots = { "_MainTex", "_MetallicGlossMap", "_EmissionMap" };
            // Index 1 (metallic-smoothness) is created linear because it stores data, not colour.
            // LoadImage resizes the 2x2 placeholder to the image and, with true, makes it
            // non-readable after upload.
            for (int i = 0; i < textureFiles.Length; i++)
            { var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true, i == 1) { name = "VBR Gaming PC " + textureFiles[i], filterMode = FilterMode.Trilinear, anisoLevel = 4 }; Textures[i] = texture;
                if (!texture.LoadImage(File.ReadAllBytes(Path.Combine(d, textureFiles[i] + ".png")), true)) throw new InvalidDataException("Invalid PC texture " + textureFiles[i]); finish.SetTexture(slots[i], texture); }
            finish.SetFloat("_GlossMapScale", 1f);
            // A texel of (0.5, 0.5, 1) encodes an unbent tangent-space normal, so this map
            // satisfies the _NORMALMAP keyword without changing the shading.
            var normal = new Texture2D(2, 2, TextureFormat.RGBA32, false, true) { name = "VBR Gaming PC neutral normal", filterMode = FilterMode.Point }; Textures[3] = normal; Color flat = new(.5f, .5f, 1f, 1f); normal.SetPixels(new[] { flat, flat, flat, flat }); normal.Apply(false, true); finish.SetTexture("_BumpMap", normal); finish.SetFloat("_BumpScale", 1f); finish.EnableKeyword("_NORMALMAP");
            // The opaque blend state, depth write, tag and queue are set by hand, because writing
            // _Mode alone does not update them.
            finish.SetFloat("_Mode", 0f); finish.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One); finish.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero); finish.SetInt("_ZWrite", 1); finish.SetOverrideTag("RenderType", "Opaque"); finish.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Geometry;
            // An emission colour of 2.5 pushes the emission map into HDR range; for example, a
            // texel of 0.4 becomes 1.0.
            finish.DisableKeyword("_ALPHATEST_ON"); finish.DisableKeyword("_ALPHABLEND_ON"); finish.DisableKeyword("_ALPHAPREMULTIPLY_ON"); finish.EnableKeyword("_METALLICGLOSSMAP"); finish.SetColor("_EmissionColor", new Color(2.5f, 2.5f, 2.5f, 1f)); finish.EnableKeyword("_EMISSION"); }
        catch (Exception e) { Release(); Plugin.Instance.Warn("Could not load the Arctic Computer gaming PC model: " + e.Message); } }
    /// <summary>
    /// The file holds a 12-byte header (magic value, vertex count, index count), then 32 bytes per
    /// vertex (eight floats: position, normal, uv), then 4 bytes per index. With 100 vertices and
    /// 300 indices it must be exactly 12 + 3200 + 1200 = 4412 bytes, so a truncated or padded file
    /// fails before the arrays are filled.
    /// </summary>
    private static Mesh ReadMesh(string path, Bounds target)
    { using var r = new BinaryReader(File.OpenRead(path)); if (r.ReadUInt32() != 844251734u) throw new InvalidDataException("Invalid PC mesh header.");
        int vertexCount = r.ReadInt32(), indexCount = r.ReadInt32(); if (vertexCount < 3 || vertexCount > 500000 || indexCount < 3 || indexCount > 3000000 || indexCount % 3 != 0 || r.BaseStream.Length != 12L + 32L * vertexCount + 4L * indexCount) throw new InvalidDataException("Invalid PC mesh size.");
        var vertices = new Vector3[vertexCount]; var normals = new Vector3[vertexCount]; var uv = new Vector2[vertexCount];
        // Each normal must be near unit length, with squared length between 0.9 and 1.1.
        for (int i = 0; i < vertexCount; i++) { vertices[i] = new Vector3(ReadFinite(r), ReadFinite(r), ReadFinite(r)); normals[i] = new Vector3(ReadFinite(r), ReadFinite(r), ReadFinite(r)); uv[i] = new Vector2(ReadFinite(r), ReadFinite(r)); if (normals[i].sqrMagnitude < .9f || normals[i].sqrMagnitude > 1.1f) throw new InvalidDataException("Invalid PC normal."); }
        var triangles = new int[indexCount]; for (int i = 0; i < indexCount; i++) { triangles[i] = r.ReadInt32(); if (triangles[i] < 0 || triangles[i] >= vertexCount) throw new InvalidDataException("Invalid PC triangle."); }
        // The uniform scale is the smallest target-to-source ratio over the three axes, so the
        // model fits inside the stock bounds without distortion. For example, target 1x2x1 over
        // source 2x2x4 gives min(0.5, 1, 0.25) = 0.25.
        Bounds b = new(vertices[0], Vector3.zero); foreach (var v in vertices) b.Encapsulate(v); float scale = Mathf.Min(target.size.x / b.size.x, Mathf.Min(target.size.y / b.size.y, target.size.z / b.size.z));
        // The model is centred on the target in x and z, and its y centre is raised by half its
        // scaled height so its lowest point rests on target.min.y.
        if (scale <= 0 || !float.IsFinite(scale)) throw new InvalidDataException("Invalid PC bounds."); Vector3 placement = new(target.center.x, target.min.y + b.extents.y * scale, target.center.z); for (int i = 0; i < vertexCount; i++) vertices[i] = placement + (vertices[i] - b.center) * scale;
        // 32-bit indices allow more than 65535 vertices. Tangents are computed after positions,
        // normals and UVs are set, because the normal map needs them.
        var mesh = new Mesh { name = "VBR Gaming PC Tower", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32, vertices = vertices, normals = normals, uv = uv, triangles = triangles }; mesh.RecalculateTangents(); return mesh;
    }
    private static float ReadFinite(BinaryReader reader) { float value = reader.ReadSingle(); if (!float.IsFinite(value)) throw new InvalidDataException("Non-finite PC vertex."); return value; }
    /// <summary>
    /// Nulls the fields after destroying them so Apply's checks report nothing loaded.
    /// </summary>
    private static void Release() { if (replacement) Destroy(replacement); if (finish) Destroy(finish); replacement = null; finish = null;
        foreach (Texture2D t in Textures) if (t) Destroy(t); Array.Clear(Textures, 0, Textures.Length); }
    /// <summary>
    /// Restores the originals on every component, including inactive ones, before destroying it. It
    /// then frees the assets and clears attempted, so a later enabled Apply reads from disk again.
    /// </summary>
    internal static void Dispose() { foreach (ArcticComputerModel m in FindObjectsOfType<ArcticComputerModel>(true)) { m.Apply(false); Destroy(m); } Release(); attempted = false; }
}
