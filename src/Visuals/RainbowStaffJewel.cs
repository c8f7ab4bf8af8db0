/*
 * Tints a staff's jewel meshes and point light with a cycling rainbow while the RainbowStaffLaser
 * setting is on. Configure must run first: it records the renderers under two fixed child paths,
 * the first emission texture, main texture and emission colour, each renderer's property block and
 * the light colour. LateUpdate overrides these each frame, and Restore uses the snapshots to undo
 * the tint.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

/// <summary>Tints the staff jewel and its light in rainbow colours. No mesh, script or behaviour change.</summary>
internal sealed class RainbowStaffJewel : MonoBehaviour
{
    /// <summary>
    /// Index-aligned with originals; Restore pairs entry i of both lists.
    /// </summary>
    private readonly List<Renderer> renderers = [];
    private readonly List<MaterialPropertyBlock> originals = [];
    private readonly MaterialPropertyBlock block = new();
    private StaffRainbowPhase phase;
    private Texture emission;
    private Texture albedo;
    private Color color;
    private Light light;
    private Color lightColor;
    private bool applied;

    internal void Configure(ValuableWizardStaff staff)
    {
        // A repeat call returns here, so renderers and snapshots are never added twice.
        if (renderers.Count > 0) return;
        phase = staff.GetComponent<StaffRainbowPhase>();
        string[] paths = ["Object/Mesh", "Object/Mesh/GameObject"];
        foreach (string relativePath in paths)
        {
            Transform mesh = staff.transform.Find(relativePath);
            MeshRenderer meshRenderer = mesh ? mesh.GetComponent<MeshRenderer>() : null;
            if (!meshRenderer || !meshRenderer.sharedMaterial || !meshRenderer.sharedMaterial.HasProperty("_EmissionMap")) continue;
            Material material = meshRenderer.sharedMaterial;
            // Only the first matching material supplies the textures and colour.
            if (!emission)
            {
                emission = material.GetTexture("_EmissionMap");
                albedo = material.GetTexture("_MainTex");
                color = material.GetColor("_EmissionColor");
            }
            var properties = new MaterialPropertyBlock();
            meshRenderer.GetPropertyBlock(properties);
            renderers.Add(meshRenderer);
            originals.Add(properties);
        }
        Transform lightTransform = staff.transform.Find("Object/Mesh/GameObject/Point Light");
        light = lightTransform ? lightTransform.GetComponent<Light>() : null;
        if (light) lightColor = light.color;
    }

    private void LateUpdate()
    {
        if (!Plugin.Instance.RainbowStaffLaser.Value || !emission || !albedo) { Restore(); return; }
        // Without a StaffRainbowPhase the hue cycles once every 3 seconds: at Time.time 4.5 it is
        // 0.5, giving cyan.
        Color value = phase
            ? phase.Sample()
            : Color.HSVToRGB(Mathf.Repeat(Time.time / 3f, 1f), 1f, 1f);
        foreach (Renderer renderer in renderers)
        {
            if (!renderer) continue;
            renderer.GetPropertyBlock(block);
            block.SetTexture("_EmissionMap", RainbowEmissionTextures.Neutral(emission));
            block.SetTexture("_MainTex", RainbowEmissionTextures.StaffBase(albedo, emission));
            // Scaling by the largest component keeps the original intensity: an emission colour of
            // (2,1,0.5) gives the rainbow colour at strength 2.
            block.SetColor("_EmissionColor", value * color.maxColorComponent);
            renderer.SetPropertyBlock(block);
        }
        if (light) light.color = value * lightColor.maxColorComponent;
        applied = true;
    }

    private void Restore()
    {
        if (!applied) return;
        for (var i = 0; i < renderers.Count; i++)
        {
            Renderer renderer = renderers[i];
            // An empty snapshot means there were no prior overrides, so null clears the block.
            if (renderer) renderer.SetPropertyBlock(originals[i].isEmpty ? null : originals[i]);
        }
        if (light) light.color = lightColor;
        applied = false;
    }

    private void OnDisable() => Restore();
    private void OnDestroy() => Restore();
}
