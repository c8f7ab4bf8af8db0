/*
 * Swaps the held Sledge Hammer's healthy mesh and its texture set for files loaded from the mod
 * folder, toggled by the SledgeHammerModel setting. A Start postfix attaches the component only to
 * an exact hammer layout; Apply swaps the mesh and writes texture overrides into a property block,
 * or reverts both. Assets load once into static fields shared by every hammer, Refresh reapplies
 * the setting, and Dispose reverts every instance and frees the assets.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

/// <summary>
/// Replaces only the held Sledge Hammer's healthy mesh and textures with bundled ones,
/// keeping its material and effects.
/// </summary>
[HarmonyPatch(typeof(ItemMelee), "Start")]
internal sealed class SledgeHammerModel : MonoBehaviour
{
    private const string PrefabName = "Item Melee Sledge Hammer";
    private static Mesh replacement;
    /// <summary>
    /// Index-aligned with TextureSlots and with the file list in Load.
    /// </summary>
    private static readonly Texture2D[] Textures = new Texture2D[4];
    private static readonly string[] TextureSlots =
    {
        "_BaseTexture", "_NormalTexture", "_MetallicTexture", "_SmoothnessTexture"
    };
    /// <summary>
    /// Set before loading, so a failed load is not retried until Dispose clears it.
    /// </summary>
    private static bool attempted;
    private readonly MaterialPropertyBlock originalProperties = new();
    private readonly MaterialPropertyBlock fittedProperties = new();
    private MeshFilter filter;
    private MeshRenderer renderer;
    private Mesh originalMesh;

    private static void Postfix(ItemMelee __instance)
    {
        string name = __instance.gameObject.name;
        if (name != PrefabName && name != PrefabName + "(Clone)") return;
        Transform healthy = __instance.transform.Find("Mesh Healthy");
        // Mesh name, shader and material name must all match, so any other layout is left alone.
        if (!healthy || !healthy.TryGetComponent(out MeshFilter meshFilter)
            || !healthy.TryGetComponent(out MeshRenderer renderer)
            || !meshFilter.sharedMesh || meshFilter.sharedMesh.name != "sledgehammer_healthy"
            || !renderer.sharedMaterial || renderer.sharedMaterial.shader.name != "Fresnel Opaque"
            || renderer.sharedMaterial.name != "Sledgehammer" && renderer.sharedMaterial.name != "Sledgehammer (Instance)")
            return;
        var component = __instance.gameObject.AddComponent<SledgeHammerModel>();
        component.filter = meshFilter;
        component.renderer = renderer;
        component.originalMesh = meshFilter.sharedMesh;
        component.Apply(Plugin.Instance.SledgeHammerModel.Value);
    }

    private void Apply(bool enabled)
    {
        if (!filter || !renderer) return;
        if (enabled)
        {
            if (!attempted) Load();
            // Swapping only while the original mesh is in place stops a repeat call from
            // snapshotting the already fitted block as the original.
            if (replacement && filter.sharedMesh == originalMesh)
            {
                renderer.GetPropertyBlock(originalProperties);
                // The fitted block starts from the current overrides, so only the listed slots and
                // values change.
                renderer.GetPropertyBlock(fittedProperties);
                for (int i = 0; i < Textures.Length; i++)
                    fittedProperties.SetTexture(TextureSlots[i], Textures[i]);
                fittedProperties.SetColor("_BaseColor", Color.white);
                fittedProperties.SetFloat("_NormalStrength", 1f);
                fittedProperties.SetFloat("_Metallic", 1f);
                fittedProperties.SetFloat("_Smoothness", 1f);
                renderer.SetPropertyBlock(fittedProperties);
                filter.sharedMesh = replacement;
            }
        }
        else if (replacement && filter.sharedMesh == replacement)
        {
            filter.sharedMesh = originalMesh;
            // An empty snapshot means there were no prior overrides, so null clears the block.
            renderer.SetPropertyBlock(originalProperties.isEmpty ? null : originalProperties);
        }
    }

    private static void Load()
    {
        attempted = true;
        try
        {
            string directory = Path.Combine(Plugin.Instance.ModDirectory, "models", "sledge-hammer");
            string[] files = { "base.png", "normal.png", "metallic.png", "smoothness.png" };
            for (int i = 0; i < files.Length; i++)
            {
                // The base texture is sRGB; the normal, metallic and smoothness maps are created
                // linear (i != 0).
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true, i != 0) { name = "VBR Sledge Hammer " + files[i], filterMode = FilterMode.Trilinear, anisoLevel = 4 };
                Textures[i] = texture;
                if (!texture.LoadImage(File.ReadAllBytes(Path.Combine(directory, files[i])), true))
                    throw new InvalidDataException("Invalid hammer texture " + files[i]);
            }
            replacement = Vbr2Mesh.Read(Path.Combine(directory, "hammer.mesh"), "VBR Sledge Hammer");
        }
        catch (Exception exception)
        {
            // Any failure frees whatever textures loaded so far and leaves replacement null, so
            // Apply makes no change.
            Release();
            Plugin.Instance.Warn("Sledge Hammer replacement unavailable: " + exception.Message);
        }
    }

    internal static void Refresh()
    {
        // Includes inactive hammers so they match the setting when shown again.
        foreach (SledgeHammerModel instance in FindObjectsOfType<SledgeHammerModel>(true))
            instance.Apply(Plugin.Instance.SledgeHammerModel.Value);
    }

    private static void Release()
    {
        if (replacement) Destroy(replacement);
        replacement = null;
        foreach (Texture2D texture in Textures) if (texture) Destroy(texture);
        Array.Clear(Textures, 0, Textures.Length);
    }

    internal static void Dispose()
    {
        foreach (SledgeHammerModel instance in FindObjectsOfType<SledgeHammerModel>(true))
        {
            // Reverting first puts the stock mesh and block back before the shared assets are
            // destroyed.
            instance.Apply(false);
            Destroy(instance);
        }
        Release();
        attempted = false;
    }
}
