using System;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

/// <summary>
/// Harmony runs Postfix after every ValuableObject.Awake, so it returns early for everything except
/// the phone prefab and its clones. Only the mesh and material of the stock renderer change, so the
/// phone's colliders, pickup, ringing glow and vibration stay the game's.
/// </summary>
[HarmonyPatch(typeof(ValuableObject), "Awake")]
internal sealed class ArcticPhoneModel : MonoBehaviour
{
    private const string PrefabName = "Valuable Arctic Phone";
    private static Mesh replacement;
    private static Material finish;
    private static Texture2D texture;
    /// <summary>
    /// Set before loading starts, so a failed load is not retried for each new instance. Only
    /// Dispose clears it.
    /// </summary>
    private static bool attempted;
    private MeshFilter filter; private MeshRenderer meshRenderer; private Mesh originalMesh; private Material originalMaterial;

    private static void Postfix(ValuableObject __instance)
    {
        string n = __instance.gameObject.name;
        if (n != PrefabName && n != PrefabName + "(Clone)") return;
        Transform part = __instance.transform.Find("Object/Mesh");
        if (!part || !part.TryGetComponent(out MeshFilter f) || !part.TryGetComponent(out MeshRenderer r) || !f.sharedMesh || !r.sharedMaterial) return;
        var model = __instance.gameObject.AddComponent<ArcticPhoneModel>();
        model.filter = f; model.meshRenderer = r; model.originalMesh = f.sharedMesh; model.originalMaterial = r.sharedMaterial;
        model.Apply(Plugin.Instance.ArcticPhoneModel.Value);
    }

    /// <summary>
    /// The ringing glow may give the renderer its own material instance, so a phone wearing the
    /// replacement mesh gets both original mesh and material back.
    /// </summary>
    private void Apply(bool enabled)
    {
        if (!filter || !meshRenderer) return;
        if (enabled && filter.sharedMesh == originalMesh)
        {
            if (!attempted) Load(originalMesh.bounds, originalMaterial);
            if (replacement && finish) { filter.sharedMesh = replacement; meshRenderer.sharedMaterial = finish; }
        }
        else if (!enabled && replacement && filter.sharedMesh == replacement)
        { filter.sharedMesh = originalMesh; meshRenderer.sharedMaterial = originalMaterial; }
    }

    internal static void Refresh()
    {
        foreach (ArcticPhoneModel model in FindObjectsOfType<ArcticPhoneModel>(true)) model.Apply(Plugin.Instance.ArcticPhoneModel.Value);
    }

    /// <summary>
    /// The mesh is scaled by its smallest per-axis ratio into the stock bounds and centred there. The
    /// finish copies the stock material, so the emission the ringing drives is kept.
    /// </summary>
    private static void Load(Bounds target, Material original)
    {
        attempted = true;
        try
        {
            string directory = Path.Combine(Plugin.Instance.ModDirectory, "models", "arctic-phone");
            replacement = Vbr2Mesh.Read(Path.Combine(directory, "phone.mesh"), "VBR iPhone 4s");
            Bounds b = replacement.bounds;
            float scale = Mathf.Min(target.size.x / b.size.x, Mathf.Min(target.size.y / b.size.y, target.size.z / b.size.z));
            if (scale <= 0 || !float.IsFinite(scale)) throw new InvalidDataException("Invalid phone bounds.");
            Vector3[] vertices = replacement.vertices;
            for (int i = 0; i < vertices.Length; i++) vertices[i] = target.center + (vertices[i] - b.center) * scale;
            replacement.vertices = vertices; replacement.RecalculateBounds();
            texture = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = "VBR iPhone 4s base", filterMode = FilterMode.Trilinear, anisoLevel = 4 };
            if (!texture.LoadImage(File.ReadAllBytes(Path.Combine(directory, "base.png")), true)) throw new InvalidDataException("Invalid phone texture base");
            finish = new Material(original) { name = "VBR iPhone 4s Finish" };
            finish.SetTexture("_MainTex", texture); finish.SetTextureScale("_MainTex", Vector2.one); finish.SetTextureOffset("_MainTex", Vector2.zero);
            finish.SetColor("_Color", Color.white);
        }
        catch (Exception e) { Release(); Plugin.Instance.Warn("Could not load the Arctic Phone iPhone 4s model: " + e.Message); }
    }

    private static void Release()
    {
        if (replacement) Destroy(replacement); if (finish) Destroy(finish); if (texture) Destroy(texture);
        replacement = null; finish = null; texture = null;
    }

    internal static void Dispose()
    {
        foreach (ArcticPhoneModel model in FindObjectsOfType<ArcticPhoneModel>(true)) { model.Apply(false); Destroy(model); }
        Release(); attempted = false;
    }
}
