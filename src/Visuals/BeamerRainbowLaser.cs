using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

/// <summary>
/// Sits on a SemiLaser's GameObject (the Beamer's laser or the Wizard Staff's) and writes an HDR
/// rainbow _Color to the beam lines, impact renderers and staff swirl through property blocks while
/// its switch is on. Shared materials are never touched; the saved blocks come back when it is off.
/// </summary>
internal sealed class BeamerRainbowLaser : MonoBehaviour
{
    private static readonly AccessTools.FieldRef<SemiLaser, List<LineRenderer>> Lines = AccessTools.FieldRefAccess<SemiLaser, List<LineRenderer>>("lineRenderers");
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    /// <summary>Index -1 stands for the renderer-wide block of a beam line.</summary>
    private readonly Dictionary<(Renderer, int), MaterialPropertyBlock> originals = new();
    private readonly MaterialPropertyBlock block = new();
    private SemiLaser laser;
    private ConfigEntry<bool> setting;
    private StaffRainbowPhase phase;
    private Renderer swirl;

    internal static void Bind(SemiLaser laser, ConfigEntry<bool> setting, StaffRainbowPhase phase = null, Renderer swirl = null)
    {
        if (!laser || laser.GetComponent<BeamerRainbowLaser>()) return;
        var binding = laser.gameObject.AddComponent<BeamerRainbowLaser>();
        (binding.laser, binding.setting, binding.phase, binding.swirl) = (laser, setting, phase, swirl);
    }

    /// <summary>
    /// Runs after the laser has drawn. The Beamer cycles once a second; the staff takes its shared
    /// phase. Doubling the full-value hue keeps a component above 1.
    /// </summary>
    private void LateUpdate()
    {
        if (!laser || setting is null) return;
        if (!setting.Value) { Restore(); return; }
        Color color = (phase ? phase.Sample() : Color.HSVToRGB(Mathf.Repeat(Time.time, 1f), 1f, 1f)) * 2f;
        color.a = 1f;
        if (Lines(laser) is { } lines) foreach (LineRenderer line in lines) Tint(line, -1, color);
        if (laser.hitTransform) foreach (MeshRenderer renderer in laser.hitTransform.GetComponentsInChildren<MeshRenderer>(true)) Tint(renderer, 0, color);
        if (laser.hitParticlesTransform) foreach (ParticleSystemRenderer renderer in laser.hitParticlesTransform.GetComponentsInChildren<ParticleSystemRenderer>(true)) Tint(renderer, 0, color);
        if (swirl) Tint(swirl, 0, color);
    }

    private void Tint(Renderer renderer, int index, Color color)
    {
        if (!renderer) return;
        if (index < 0) renderer.GetPropertyBlock(block); else renderer.GetPropertyBlock(block, index);
        // The first block seen is kept so unrelated overrides come back on restore.
        if (!originals.ContainsKey((renderer, index)))
        {
            var saved = new MaterialPropertyBlock();
            if (index < 0) renderer.GetPropertyBlock(saved); else renderer.GetPropertyBlock(saved, index);
            originals.Add((renderer, index), saved);
        }
        block.SetColor(ColorId, color);
        if (index < 0) renderer.SetPropertyBlock(block); else renderer.SetPropertyBlock(block, index);
    }

    private void Restore()
    {
        foreach (var pair in originals)
        {
            (Renderer renderer, int index) = pair.Key;
            if (!renderer) continue;
            MaterialPropertyBlock saved = pair.Value.isEmpty ? null : pair.Value;
            if (index < 0) renderer.SetPropertyBlock(saved); else renderer.SetPropertyBlock(saved, index);
        }
        originals.Clear();
    }

    private void OnDisable() => Restore();
    private void OnDestroy() => Restore();
}

/// <summary>
/// Gives the Wizard Staff its shared phase, then the jewel (which looks the phase up), then the beam.
/// </summary>
[HarmonyPatch(typeof(ValuableWizardStaff), "Awake")]
internal static class RainbowStaffBinder
{
    private static void Postfix(ValuableWizardStaff __instance)
    {
        if (__instance.GetComponent<StaffRainbowPhase>()) return;
        var phase = __instance.gameObject.AddComponent<StaffRainbowPhase>();
        phase.Configure(__instance);
        __instance.gameObject.AddComponent<RainbowStaffJewel>().Configure(__instance);
        Transform swirl = __instance.transform.Find("Object/Mesh/Staff/Particle Swirl");
        BeamerRainbowLaser.Bind(__instance.semiLaser, Plugin.Instance.RainbowStaffLaser, phase, swirl ? swirl.GetComponent<ParticleSystemRenderer>() : null);
    }
}

[HarmonyPatch(typeof(EnemyBeamer), "Awake")]
internal static class RainbowBeamerBinder
{
    private static void Postfix(EnemyBeamer __instance) => BeamerRainbowLaser.Bind(__instance.laser, Plugin.Instance.RainbowLaser);
}
