/*
 * Replaces the Manor Painting valuable's canvas image with a PNG from the mod folder by overriding
 * _MainTex in a property block, which leaves the shared material untouched. A postfix on
 * ValuableObject.Start attaches a component to matching paintings. The texture is loaded once and
 * shared, Refresh follows the ManorPaintingArt setting, and Dispose restores every painting and
 * frees the texture.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

[HarmonyPatch(typeof(ValuableObject), "Start")]
sealed class ManorPaintingArt : MonoBehaviour
{
    const string PrefabName = "Valuable Manor Painting";
    static readonly int MainTexture = Shader.PropertyToID("_MainTex");

    static Texture2D photo;
    static bool attempted;
    MeshRenderer canvas;
    readonly MaterialPropertyBlock original = new(), replacement = new();
    bool applied;

    static void Postfix(ValuableObject __instance)
    {
        string name = __instance.gameObject.name;
        if (name != PrefabName && name != PrefabName + "(Clone)") return;
        Transform source = __instance.transform.Find("Object/Mesh/painting");
        if (!source || !source.TryGetComponent(out MeshRenderer renderer)) return;
        Material material = renderer.sharedMaterial;
        // Besides passing the name checks, the material must have a main texture property.
        if (!material || material.name != "Painting_V_Furman" && material.name != "Painting_V_Furman (Instance)" ||
            !material.HasProperty(MainTexture)) return;
        var painting = __instance.gameObject.AddComponent<ManorPaintingArt>();
        painting.canvas = renderer;
        painting.Apply(Plugin.Instance.ManorPaintingArt.Value);
    }

    void Apply(bool enabled)
    {
        // Does nothing once the renderer is gone or when the state already matches.
        if (!canvas || applied == enabled) return;
        if (enabled)
        {
            if (!attempted) Load();
            // A failed load leaves applied false, so later calls return here without retrying.
            if (!photo) return;
            canvas.GetPropertyBlock(original);
            // The replacement starts from the current block, so only the main texture is
            // overridden.
            canvas.GetPropertyBlock(replacement);
            replacement.SetTexture(MainTexture, photo);
            canvas.SetPropertyBlock(replacement);
        }
        else canvas.SetPropertyBlock(original.isEmpty ? null : original);
        applied = enabled;
    }

    static void Load()
    {
        attempted = true;
        // Kept in a local so that a partly built texture can be destroyed on failure and photo is
        // set only after success.
        Texture2D loaded = null;
        try
        {
            loaded = new(2, 2, TextureFormat.RGBA32, true)
                {name = "VBR Manor Painting", wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear, anisoLevel = 4};
            string path = Path.Combine(Plugin.Instance.ModDirectory, "textures", "manor_painting.png");
            if (!ImageConversion.LoadImage(loaded, File.ReadAllBytes(path), true))
                throw new InvalidDataException("Invalid Manor Painting PNG");
            photo = loaded;
        }
        catch (Exception ex)
        {
            if (loaded) Destroy(loaded);
            Plugin.Instance.Warn("Manor Painting replacement unavailable: " + ex.Message);
        }
    }

    internal static void Refresh()
    {
        foreach (var view in FindObjectsOfType<ManorPaintingArt>(true)) view.Apply(Plugin.Instance.ManorPaintingArt.Value);
    }

    internal static void Dispose()
    {
        foreach (var view in FindObjectsOfType<ManorPaintingArt>(true))
        {
            view.Apply(false);
            Destroy(view);
        }
        if (photo) Destroy(photo);
        photo = null;
        // Reset so that a later enable loads the PNG again.
        attempted = false;
    }
}
