/*
 * Recolors chosen cart laser particle systems, and lights named "Shoot Light", to one color while
 * enabled, and puts back what it recorded when disabled. Add scans a hierarchy, including inactive
 * objects. For each qualifying system it records the original and neutral color gradients plus a
 * tint for every matching material slot. SetEnabled then swaps the gradients, overlays a property
 * block on each recorded slot and sets the lights. Systems added after enabling are not tinted
 * until the state is switched off and on again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BribeZa.Visuals;

internal sealed class FountainParticles
{
    internal static readonly Color NeonBlue = new(0.18f, 0.65f, 1f);
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    private static readonly int TextureId = Shader.PropertyToID("_MainTex");
    private readonly Color color;
    private bool enabled;
    private readonly List<ParticleTint> particles = new();
    private readonly List<MaterialTint> materials = new();
    private readonly Dictionary<Light, Color> lights = new();
    private readonly MaterialPropertyBlock working = new();

    internal FountainParticles(Color color) => this.color = color;

    internal void Add(Transform root)
    {
        if (!root) return;
        foreach (var renderer in root.GetComponentsInChildren<ParticleSystemRenderer>(true)) Add(renderer, false);
        foreach (var light in root.GetComponentsInChildren<Light>(true))
            if (light && light.name == "Shoot Light" && !lights.ContainsKey(light)) lights.Add(light, light.color);
    }

    internal ParticleSystem Add(ParticleSystemRenderer renderer, bool sparksOnly = false)
    {
        var system = renderer.GetComponent<ParticleSystem>();
        // Returns null for a renderer with no ParticleSystem or one already registered, so
        // repeated Add calls do not stack tints.
        if (!system || particles.Exists(existing => existing.System == system)) return null;
        var shared = renderer.sharedMaterials;
        var tinted = false;
        for (var slot = 0; slot < shared.Length; slot++)
        {
            var material = shared[slot];
            // Only the three named laser materials qualify; with sparksOnly, only the spark
            // material does.
            if (!material || material.name is not ("Cart Laser Smoke" or "Cart Laser Spark" or "Cart Laser Inside")) continue;
            if (sparksOnly && material.name != "Cart Laser Spark") continue;
            if (!material.HasProperty(ColorId)) continue;
            tinted = true;
            var source = material.GetColor(ColorId);
            // The tint keeps the source's brightness and alpha. Example: source (0.5, 0.2, 0.1,
            // 0.8) with color (0.18, 0.65, 1) gives (0.09, 0.325, 0.5, 0.8).
            var shade = color * source.maxColorComponent;
            shade.a = source.a;
            materials.Add(new MaterialTint
            {
                Renderer = renderer, Slot = slot, Color = shade,
                Texture = material.name == "Cart Laser Smoke" ? null : material.GetTexture(TextureId)
            });
        }
        // With no matching slot the system is not recorded and the method returns null.
        if (!tinted) return null;
        var start = system.main.startColor;
        var lifetime = system.colorOverLifetime;
        particles.Add(new ParticleTint
        {
            System = system, Start = start, NeutralStart = ParticlePalette.Neutral(start),
            HasLifetime = lifetime.enabled, Lifetime = lifetime.color,
            NeutralLifetime = lifetime.enabled ? ParticlePalette.Neutral(lifetime.color) : lifetime.color
        });
        return system;
    }

    internal void SetEnabled(bool value)
    {
        // Repeat calls return early, because a second enable would otherwise save the tinted block
        // as the original.
        if (enabled == value) return;
        foreach (var tint in particles)
        {
            if (!tint.System) continue;
            var main = tint.System.main;
            main.startColor = value ? tint.NeutralStart : tint.Start;
            if (tint.HasLifetime)
            {
                var lifetime = tint.System.colorOverLifetime;
                lifetime.color = value ? tint.NeutralLifetime : tint.Lifetime;
            }
        }
        foreach (var tint in materials)
        {
            if (!tint.Renderer) continue;
            if (value)
            {
                // Saves the slot's current block for restoring, then starts the working block from
                // it so other properties survive the color and texture override.
                tint.Renderer.GetPropertyBlock(tint.Original, tint.Slot);
                tint.Renderer.GetPropertyBlock(working, tint.Slot);
                working.SetColor(ColorId, tint.Color);
                if (tint.Texture) working.SetTexture(TextureId, RainbowEmissionTextures.Neutral(tint.Texture));
                tint.Renderer.SetPropertyBlock(working, tint.Slot);
            }
            else tint.Renderer.SetPropertyBlock(tint.Original.isEmpty ? null : tint.Original, tint.Slot);
        }
        foreach (var pair in lights)
            if (pair.Key) pair.Key.color = value ? color : pair.Value;
        enabled = value;
    }

    private sealed class ParticleTint
    {
        internal ParticleSystem System;
        internal ParticleSystem.MinMaxGradient Start;
        internal ParticleSystem.MinMaxGradient NeutralStart;
        internal ParticleSystem.MinMaxGradient Lifetime;
        internal ParticleSystem.MinMaxGradient NeutralLifetime;
        internal bool HasLifetime;
    }

    private sealed class MaterialTint
    {
        internal ParticleSystemRenderer Renderer;
        internal int Slot;
        internal Color Color;
        internal Texture Texture;
        /// <summary>
        /// Refilled each time tinting is enabled.
        /// </summary>
        internal readonly MaterialPropertyBlock Original = new();
    }
}
