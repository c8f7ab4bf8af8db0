/*
 * Replaces the mesh and material of one stock valuable prefab with a model loaded from the mod's
 * folder, and can switch back at run time. It also maps several prefab names to display names. The
 * Awake postfix, Apply, Refresh and Dispose share static assets in the same way as the computer
 * model. The material is copied from the stock one, and its emission map is rebuilt as an HDR
 * texture boosted by a mask image.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

[HarmonyPatch(typeof(ValuableObject), "Awake")]
internal sealed class ArcticLaptopModel : MonoBehaviour
{
    private const string PrefabName = "Valuable Arctic Laptop";
    /// <summary>
    /// Slots 0 to 3 hold the base, normal, metallic-smoothness and emission images; slot 4 holds
    /// the HDR emission built from the mask.
    /// </summary>
    private static readonly Texture2D[] Textures = new Texture2D[5];
    private static Mesh replacement;
    private static Material finish;
    private static bool attempted;
    private MeshFilter filter; private MeshRenderer renderer; private Mesh originalMesh; private Material originalMaterial;
    /// <summary>
    /// Maps the four known prefab names to shorter display names; any other input is returned
    /// unchanged.
    /// </summary>
    internal static string DisplayName(string prefabName) => prefabName switch
    {
        PrefabName => "ASUS Laptop",
        "Valuable Arctic Computer" => "Gaming PC",
        "Valuable Arctic Phone" => "iPhone 4s",
        "Valuable Arctic Sample Cooler" => "Fortnite Chest",
        _ => prefabName,
    };
    private static void Postfix(ValuableObject __instance)
    {
        string facilityValuableName = __instance.gameObject.name;
        if (facilityValuableName != PrefabName && facilityValuableName != PrefabName + "(Clone)") return;
        Transform part = __instance.transform.Find("Object/Mesh");
        // The stock mesh must carry the prefab's own name, and the material must use the Standard
        // shader; otherwise the instance keeps its stock look.
        if (!part || !part.TryGetComponent(out MeshFilter f) || !part.TryGetComponent(out MeshRenderer r) ||
            !f.sharedMesh || f.sharedMesh.name != PrefabName || !r.sharedMaterial || r.sharedMaterial.shader.name != "Standard") return;
        var model = __instance.gameObject.AddComponent<ArcticLaptopModel>();
        model.filter = f; model.renderer = r; model.originalMesh = f.sharedMesh; model.originalMaterial = r.sharedMaterial;
        model.Apply(Plugin.Instance.ArcticLaptopModel.Value);
    }
    private void Apply(bool enabled)
    {
        if (!filter || !renderer) return;
        // Swaps only when both slots still hold the recorded originals. When disabled, it restores
        // only the slots that currently hold the shared replacement.
        if (enabled && filter.sharedMesh == originalMesh && renderer.sharedMaterial == originalMaterial)
        {
            // Only the first enabled instance pays the load cost; later ones reuse the shared
            // result, or keep the stock look if loading failed.
            if (!attempted) Load(originalMesh.bounds, originalMaterial);
            if (replacement && finish) { filter.sharedMesh = replacement; renderer.sharedMaterial = finish; }
        }
        else if (!enabled)
        {
            if (replacement && filter.sharedMesh == replacement) filter.sharedMesh = originalMesh;
            if (finish && renderer.sharedMaterial == finish) renderer.sharedMaterial = originalMaterial;
        }
    }
    internal static void Refresh()
    {
        foreach (ArcticLaptopModel model in FindObjectsOfType<ArcticLaptopModel>(true)) model.Apply(Plugin.Instance.ArcticLaptopModel.Value);
    }
    private static void Load(Bounds target, Material original)
    {
        attempted = true;
        try
        {
            string directory = Path.Combine(Plugin.Instance.ModDirectory, "models", "arctic-laptop");
            replacement = ReadMesh(Path.Combine(directory, "laptop.mesh"), target);
            // Copies the stock material, so any property not overwritten below keeps its stock
            // value.
            finish = new Material(original) { name = "VBR ASUS ROG Laptop Finish" };
            string[] names = { "base", "normal", "metallic-smoothness", "emission" };
            string[] slots = { "_MainTex", "_BumpMap", "_MetallicGlossMap", "_EmissionMap" };
            for (int i = 0; i < names.Length; i++)
            {
                // Normal (1) and metallic-smoothness (2) are linear data; base (0) and emission
                // (3) stay sRGB.
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true, i == 1 || i == 2)
                {
                    name = "VBR ASUS Laptop " + names[i], filterMode = FilterMode.Trilinear, anisoLevel = 4,
                };
                Textures[i] = texture;
                if (!texture.LoadImage(File.ReadAllBytes(Path.Combine(directory, names[i] + ".png")), true))
                    throw new InvalidDataException("Invalid laptop texture " + names[i]);
                // Scale and offset are reset because the copied material may carry the stock
                // tiling.
                finish.SetTexture(slots[i], texture); finish.SetTextureScale(slots[i], Vector2.one); finish.SetTextureOffset(slots[i], Vector2.zero);
            }
            // This texture is linear and loaded without markNonReadable, so GetPixels can read it;
            // the finally block destroys it whether or not the build succeeds.
            var mask = new Texture2D(2, 2, TextureFormat.RGBA32, false, true);
            try
            {
                if (!mask.LoadImage(File.ReadAllBytes(Path.Combine(directory, "rgb-mask.png")))) throw new InvalidDataException("Invalid laptop RGB mask.");
                Texture2D emission = Textures[3];
                // A second copy of emission.png is loaded as a readable sRGB texture, because
                // Textures[3] was marked non-readable on upload and GetPixels needs CPU access.
                var readableEmission = new Texture2D(2, 2, TextureFormat.RGBA32, false, false);
                try
                {
                    readableEmission.LoadImage(File.ReadAllBytes(Path.Combine(directory, "emission.png")));
                    Color[] pixels = readableEmission.GetPixels();
                    Color[] maskPixels = mask.GetPixels();
                    // The mask and emission images must have the same pixel count, because they
                    // are combined index by index.
                    if (pixels.Length != maskPixels.Length) throw new InvalidDataException("Laptop RGB mask size mismatch.");
                    // Each emission pixel is converted to linear and multiplied by 1 + 11 × mask
                    // red. Red 0 leaves it as is, red 0.5 multiplies it by 6.5, and red 1 by 12.
                    for (int i = 0; i < pixels.Length; i++) pixels[i] = pixels[i].linear * Mathf.Lerp(1f, 12f, maskPixels[i].r);
                    // RGBAHalf keeps values above 1 that an 8-bit format would clamp. Apply(true,
                    // true) builds mipmaps and then frees the CPU copy.
                    var rgb = new Texture2D(emission.width, emission.height, TextureFormat.RGBAHalf, true, true)
                    {
                        name = "VBR ASUS Laptop HDR RGB", filterMode = FilterMode.Trilinear, anisoLevel = 4,
                    };
                    Textures[4] = rgb;
                    rgb.SetPixels(pixels); rgb.Apply(true, true);
                    // This replaces the sRGB emission set in the loop; Textures[3] stays allocated
                    // until Release.
                    finish.SetTexture("_EmissionMap", rgb);
                }
                finally { UnityEngine.Object.Destroy(readableEmission); }
            }
            finally { UnityEngine.Object.Destroy(mask); }
            finish.SetColor("_Color", Color.white); finish.SetColor("_EmissionColor", Color.white);
            // Together with the lines below, _Mode 0 and the blend, depth, tag and queue settings
            // put the copied material into opaque mode.
            finish.SetFloat("_BumpScale", 1); finish.SetFloat("_GlossMapScale", 1); finish.SetFloat("_Mode", 0); finish.SetFloat("_Cutoff", .4f);
            finish.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One); finish.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
            finish.SetInt("_ZWrite", 1); finish.SetOverrideTag("RenderType", "Opaque"); finish.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Geometry;
            finish.DisableKeyword("_ALPHABLEND_ON"); finish.DisableKeyword("_ALPHAPREMULTIPLY_ON"); finish.DisableKeyword("_ALPHATEST_ON");
            finish.EnableKeyword("_NORMALMAP"); finish.EnableKeyword("_METALLICGLOSSMAP"); finish.EnableKeyword("_EMISSION");
        }
        catch (Exception exception) { Release(); Plugin.Instance.Warn("Could not load the ASUS Arctic Laptop model: " + exception.Message); }
    }
    private static Mesh ReadMesh(string path, Bounds target)
    {
        using var reader = new BinaryReader(File.OpenRead(path));
        // The file starts with a fixed 4-byte magic value; any other value rejects it.
        if (reader.ReadUInt32() != 0x32524256u) throw new InvalidDataException("Invalid laptop mesh header.");
        int vertexCount = reader.ReadInt32(), indexCount = reader.ReadInt32();
        // Counts are bounded, and the file length must match exactly. For example, 4 vertices and
        // 6 indices require 12 + 128 + 24 = 164 bytes.
        if (vertexCount < 3 || vertexCount > 500000 || indexCount < 3 || indexCount > 3000000 || indexCount % 3 != 0 ||
            reader.BaseStream.Length != 12L + 32L * vertexCount + 4L * indexCount)
            throw new InvalidDataException("Invalid laptop mesh size.");
        var vertices = new Vector3[vertexCount]; var normals = new Vector3[vertexCount]; var uv = new Vector2[vertexCount];
        for (int i = 0; i < vertexCount; i++)
        {
            vertices[i] = new Vector3(ReadFinite(reader), ReadFinite(reader), ReadFinite(reader));
            normals[i] = new Vector3(ReadFinite(reader), ReadFinite(reader), ReadFinite(reader));
            uv[i] = new Vector2(ReadFinite(reader), ReadFinite(reader));
            // Normals must be near unit length, with squared length between 0.9 and 1.1.
            if (normals[i].sqrMagnitude < .9f || normals[i].sqrMagnitude > 1.1f) throw new InvalidDataException("Invalid laptop normal.");
        }
        var triangles = new int[indexCount];
        for (int i = 0; i < indexCount; i++) { triangles[i] = reader.ReadInt32(); if (triangles[i] < 0 || triangles[i] >= vertexCount) throw new InvalidDataException("Invalid laptop triangle."); }
        Bounds b = new(vertices[0], Vector3.zero); foreach (var v in vertices) b.Encapsulate(v);
        // The smallest axis ratio gives a uniform fit inside the stock bounds. For example, a
        // target of 2x1x1 over a source of 4x4x1 gives 0.25.
        float scale = Mathf.Min(target.size.x / b.size.x, Mathf.Min(target.size.y / b.size.y, target.size.z / b.size.z));
        // Non-positive, infinite or NaN scales, as produced by degenerate boxes, are rejected
        // before any vertex moves.
        if (scale <= 0 || !float.IsFinite(scale)) throw new InvalidDataException("Invalid laptop bounds.");
        // Centres the model in x and z and rests its lowest point on the stock model's floor.
        Vector3 placement = new(target.center.x, target.min.y + b.extents.y * scale, target.center.z);
        for (int i = 0; i < vertexCount; i++) vertices[i] = placement + (vertices[i] - b.center) * scale;
        // 32-bit indices lift the 65535-vertex limit. Tangents are computed last, after the normal
        // map's inputs are set.
        var mesh = new Mesh { name = "VBR ASUS ROG Strix Scar 17", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32, vertices = vertices, normals = normals, uv = uv, triangles = triangles };
        mesh.RecalculateTangents(); return mesh;
    }
    private static float ReadFinite(BinaryReader reader) { float value = reader.ReadSingle(); if (!float.IsFinite(value)) throw new InvalidDataException("Non-finite laptop vertex."); return value; }
    private static void Release()
    {
        // Nulls the fields so Apply's checks see that nothing is loaded.
        if (replacement) Destroy(replacement); if (finish) Destroy(finish); replacement = null; finish = null;
        foreach (Texture2D texture in Textures) if (texture) Destroy(texture);
        Array.Clear(Textures, 0, Textures.Length);
    }
    internal static void Dispose()
    {
        // Restores the originals on every component, including inactive ones, before removing it.
        // Release and clearing attempted then let a later enabled Apply load again.
        foreach (ArcticLaptopModel model in FindObjectsOfType<ArcticLaptopModel>(true)) { model.Apply(false); Destroy(model); }
        Release(); attempted = false;
    }
}
