/*
 * Swaps the cart laser's smoke particle materials for near-black copies and enlarges the particles
 * while enabled. Add scans a hierarchy for particle renderers using the named smoke material and
 * saves their materials and start sizes. SetEnabled builds each emitter's dark material array on
 * first enable and flips between it and the originals. Dark copies are cached per source material,
 * so emitters sharing a material share one copy, and Dispose restores the originals before
 * destroying the copies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BribeZa.Visuals
{
    internal sealed class FountainExhaust
    {
        /// <summary>
        /// Black stays null until the emitter is first enabled.
        /// </summary>
        private sealed class Smoke
        {
            internal ParticleSystem System;
            internal ParticleSystemRenderer Renderer;
            internal Material[] Original;
            internal Material[] Black;
            internal Vector3 Size;
        }
        private readonly Dictionary<Material, Material> materials = new Dictionary<Material, Material>();
        private readonly List<Smoke> emitters = new List<Smoke>();
        private bool applied;

        internal void Add(Transform root)
        {
            if (!root) return;
            var renderers = root.GetComponentsInChildren<ParticleSystemRenderer>(true);
            for (int i = 0; i < renderers.Length; i++) {
                var renderer = renderers[i];
                // Makes repeated Add calls on overlapping hierarchies skip emitters already
                // recorded.
                if (emitters.Exists(x => x.Renderer == renderer)) continue;
                var system = renderer.GetComponent<ParticleSystem>(); if (!system) continue;
                var original = renderer.sharedMaterials;
                // Keeps renderers with at least one smoke material; their other materials stay in
                // place when swapping.
                if (!Array.Exists(original, IsExhaust)) continue;
                var main = system.main;
                // Sizes are saved once so scaling always starts from the original values and never
                // compounds.
                emitters.Add(new Smoke { System = system, Renderer = renderer, Original = original,
                    Size = new Vector3(main.startSizeXMultiplier, main.startSizeYMultiplier, main.startSizeZMultiplier) });
            }
        }

        private static bool IsExhaust(Material material) =>
            material && material.name == "Cart Laser Smoke" && material.shader.name == "Particles/Standard Unlit";

        /// <summary>
        /// Copies the smoke material, sets it to alpha blending (SrcAlpha over OneMinusSrcAlpha, no
        /// depth write, transparent queue), turns off competing blend and color keywords and tints
        /// it near black.
        /// </summary>
        private Material BlackMaterial(Material original)
        {
            if (materials.TryGetValue(original, out var material)) return material;
            material = new Material(original) { name = "Dark Fountain black exhaust" };
            material.SetOverrideTag("RenderType", "Transparent");
            material.SetFloat("_Mode", 2f); material.SetFloat("_ColorMode", 0f);
            material.SetInt("_BlendOp", (int)UnityEngine.Rendering.BlendOp.Add);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetInt("_ZWrite", 0);
            material.DisableKeyword("_ALPHATEST_ON"); material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            material.DisableKeyword("_ALPHAMODULATE_ON"); material.DisableKeyword("_COLOROVERLAY_ON");
            material.DisableKeyword("_COLORCOLOR_ON"); material.DisableKeyword("_COLORADDSUBDIFF_ON"); material.EnableKeyword("_ALPHABLEND_ON");
            material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            material.SetColor("_Color", new Color(0.015f, 0.015f, 0.015f, 1f));
            if (original.mainTexture) material.mainTexture = RainbowEmissionTextures.DenseExhaust(original.mainTexture);
            materials.Add(original, material);
            return material;
        }

        internal void SetEnabled(bool value)
        {
            if (applied == value) return;
            foreach (var emitter in emitters) {
                if (!emitter.System || !emitter.Renderer) continue;
                if (value && emitter.Black == null) {
                    // Cloning leaves the saved original array untouched for restoring.
                    emitter.Black = (Material[])emitter.Original.Clone();
                    for (int i = 0; i < emitter.Black.Length; i++)
                        if (IsExhaust(emitter.Black[i])) emitter.Black[i] = BlackMaterial(emitter.Black[i]);
                }
                emitter.Renderer.sharedMaterials = value ? emitter.Black : emitter.Original;
                var main = emitter.System.main;
                // Keep the original motion, noise, spacing and color alpha—only make them bigger.
                var scale = value ? 1.45f : 1f;
                main.startSizeXMultiplier = emitter.Size.x * scale;
                if (main.startSize3D) { main.startSizeYMultiplier = emitter.Size.y * scale;
                    main.startSizeZMultiplier = emitter.Size.z * scale; }
            }
            applied = value;
        }

        internal void Dispose()
        {
            // Restoring first keeps renderers from pointing at materials about to be destroyed.
            SetEnabled(false);
            foreach (var material in materials.Values) UnityEngine.Object.Destroy(material);
            materials.Clear();
        }
    }
}
