/*
 * Swaps the moon textures in the main-menu sky and on extraction towers for PNG files from the mod
 * folder, keeping the game's textures so they can be put back. Load reads the three images; a file
 * that fails leaves its field null, and that spot keeps the game's art. BindSky and BindTower
 * attach components that snapshot the originals. They are called by the Harmony patches below, or
 * by Discover for objects already present. Refresh reapplies after the setting changes, and
 * Dispose restores every component before destroying the loaded textures. The file also hides the
 * flashlight during its update while the map device is held.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

/// <summary>Substitutes custom moon textures for the menu sky and the extraction judgment.</summary>
internal static class HalloweenMoonArt
{
    /// <summary>
    /// Accessor for the private runtimeSkyMaterial field, whose _MoonTex slot is the one replaced.
    /// </summary>
    internal static readonly AccessTools.FieldRef<TruckHalloweenLighting, Material> Sky = AccessTools.FieldRefAccess<TruckHalloweenLighting, Material>("runtimeSkyMaterial");
    internal static Texture2D Menu, Approved, Disapproved;
    /// <summary>
    /// Read on every Apply, so a changed setting takes effect on the next Refresh.
    /// </summary>
    internal static bool Enabled => Plugin.Instance.MoonArt.Value;

    internal static void Load()
    {
        Menu = LoadTexture("halloween_petardmoon.png");
        Approved = LoadTexture("halloween_moon_approves.png");
        Disapproved = LoadTexture("halloween_moon_disapprove.png");
    }

    private static Texture2D LoadTexture(string filename)
    {
        Texture2D texture = null;
        try
        {
            // A 2×2 placeholder without mipmaps, which LoadImage resizes to the PNG. A missing
            // file throws from ReadAllBytes and lands in the catch.
            texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(Path.Combine(Plugin.Instance.ModDirectory, "textures", filename))))
                throw new InvalidDataException("PNG decoding failed");
            texture.name = "VBR/" + filename;
            // Clamp stops the edges from sampling the opposite side of the image.
            texture.wrapMode = TextureWrapMode.Clamp;
            return texture;
        }
        catch (Exception ex)
        {
            if (texture) UnityEngine.Object.Destroy(texture);
            Plugin.Instance.Warn("Halloween art unavailable; keeping vanilla " + filename + ": " + ex.Message);
            return null;
        }
    }

    internal static void BindSky(TruckHalloweenLighting lighting)
    {
        // Bind only the main menu truck.
        var mainMenu = false;
        // Checks every ancestor, so the truck can sit at any depth under the main menu room,
        // whether loaded directly or cloned.
        for (var parent = lighting.transform; parent; parent = parent.parent)
            if (parent.name == "Start Room - Main Menu" || parent.name == "Start Room - Main Menu(Clone)") mainMenu = true;
        if (!mainMenu) return;
        var material = Sky(lighting);
        if (!material || !material.HasProperty("_MoonTex")) return;
        var art = lighting.GetComponent<HalloweenSkyArt>() ?? lighting.gameObject.AddComponent<HalloweenSkyArt>();
        art.Configure(material);
    }

    internal static void BindTower(ExtractionHalloweenTower tower)
    {
        var art = tower.GetComponent<HalloweenJudgmentArt>();
        // Originals are captured only on first attach, so later binds cannot snapshot a texture
        // that was already replaced.
        if (!art) { art = tower.gameObject.AddComponent<HalloweenJudgmentArt>(); art.Configure(tower); }
        art.Apply();
    }

    internal static void Discover()
    {
        foreach (var lighting in UnityEngine.Object.FindObjectsOfType<TruckHalloweenLighting>(true)) BindSky(lighting);
        foreach (var tower in UnityEngine.Object.FindObjectsOfType<ExtractionHalloweenTower>(true)) BindTower(tower);
    }

    internal static void Refresh()
    {
        foreach (var art in UnityEngine.Object.FindObjectsOfType<HalloweenSkyArt>(true)) art.Apply();
        foreach (var art in UnityEngine.Object.FindObjectsOfType<HalloweenJudgmentArt>(true)) art.Apply();
    }

    internal static void Dispose()
    {
        // Restoring comes before destroying the textures, so no sky material or tower is left
        // pointing at a destroyed texture.
        foreach (var art in UnityEngine.Object.FindObjectsOfType<HalloweenSkyArt>(true)) art.Restore();
        foreach (var art in UnityEngine.Object.FindObjectsOfType<HalloweenJudgmentArt>(true)) art.Restore();
        if (Menu) UnityEngine.Object.Destroy(Menu);
        if (Approved) UnityEngine.Object.Destroy(Approved);
        if (Disapproved) UnityEngine.Object.Destroy(Disapproved);
        Menu = null; Approved = null; Disapproved = null;
    }
}

internal sealed class HalloweenSkyArt : MonoBehaviour
{
    private Material material;
    private Texture original;
    internal void Configure(Material value)
    {
        // Switching materials first restores the old one; binding the same material again keeps
        // the first snapshot.
        if (material != value) { Restore(); material = value; original = value.GetTexture("_MoonTex"); }
        Apply();
    }
    /// <summary>
    /// Falls back to the original when the art is switched off or the menu image failed to load.
    /// </summary>
    internal void Apply() { if (material) material.SetTexture("_MoonTex", HalloweenMoonArt.Enabled && HalloweenMoonArt.Menu ? HalloweenMoonArt.Menu : original); }
    internal void Restore() { if (material) material.SetTexture("_MoonTex", original); }
    private void OnDestroy() => Restore();
}

internal sealed class HalloweenJudgmentArt : MonoBehaviour
{
    private ExtractionHalloweenTower tower;
    private Texture2D approved, disapproved;
    internal void Configure(ExtractionHalloweenTower value) { tower = value; approved = value.approvedMoonTexture; disapproved = value.disapprovedMoonTexture; }
    internal void Apply()
    {
        if (!tower) return;
        tower.approvedMoonTexture = HalloweenMoonArt.Enabled && HalloweenMoonArt.Approved ? HalloweenMoonArt.Approved : approved;
        tower.disapprovedMoonTexture = HalloweenMoonArt.Enabled && HalloweenMoonArt.Disapproved ? HalloweenMoonArt.Disapproved : disapproved;
    }
    internal void Restore() { if (tower) { tower.approvedMoonTexture = approved; tower.disapprovedMoonTexture = disapproved; } }
    private void OnDestroy() => Restore();
}

/// <summary>
/// A postfix, so the field is read after SkyEnable has run.
/// </summary>
[HarmonyPatch(typeof(TruckHalloweenLighting), "SkyEnable")]
internal static class HalloweenSkyArtPatch { private static void Postfix(TruckHalloweenLighting __instance) => HalloweenMoonArt.BindSky(__instance); }

/// <summary>
/// A prefix, so the tower's fields already hold the chosen textures when MoonSetup runs.
/// </summary>
[HarmonyPatch(typeof(ExtractionHalloweenTower), "MoonSetup")]
internal static class HalloweenJudgmentArtPatch { private static void Prefix(ExtractionHalloweenTower __instance) => HalloweenMoonArt.BindTower(__instance); }

/// <summary>Hides the flashlight for the duration of its update whenever the map device is held.</summary>
[HarmonyPatch(typeof(FlashlightController), "Update")]
internal static class IPhoneFlashlight
{
    private static readonly AccessTools.FieldRef<FlashlightController, bool> Hide = AccessTools.FieldRefAccess<FlashlightController, bool>("hideFlashlight");
    /// <summary>
    /// __state carries the flag's prior value to the postfix; the flag is forced on only while the
    /// device is held.
    /// </summary>
    private static void Prefix(FlashlightController __instance, out bool __state)
    {
        __state = Hide(__instance);
        var player = __instance.PlayerAvatar;
        if (!player || !player.mapToolController) return;
        var phone = player.mapToolController.GetComponent<IPhoneMapDevice>();
        if (phone && phone.IsHolding) Hide(__instance) = true;
    }

    /// <summary>
    /// Puts the prior value back, so the forced hide lasts only for this update.
    /// </summary>
    private static void Postfix(FlashlightController __instance, bool __state) => Hide(__instance) = __state;
}
