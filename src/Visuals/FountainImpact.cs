/*
 * Replaces a SemiLaser's hit effect with a pulsing two-shell sphere and white rim sparks. The
 * first Show hides the laser's hit meshes and any particle renderers the spark recolorer rejects,
 * hands the rest to a FountainParticles instance, saves the hit light's color and builds the
 * sphere under the hit transform. Each Show then pulses the sphere's scale and, while hitting,
 * emits a ring of sparks at most every 0.075 s. SetEnabled switches all overrides together and
 * restores saved values when turned off; before the first Show it does nothing.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals
{
    internal sealed class FountainImpact
    {
        /// <summary>
        /// Radius is the inner shell; the outer shell lies Outline further out.
        /// </summary>
        private const float Radius = 0.72f, Outline = 0.09f;
        /// <summary>
        /// Harmony field references to the laser's private hit meshes and hit light.
        /// </summary>
        private static readonly AccessTools.FieldRef<SemiLaser, List<MeshRenderer>> HitMeshes =
            AccessTools.FieldRefAccess<SemiLaser, List<MeshRenderer>>("hitMeshRenderers");
        private static readonly AccessTools.FieldRef<SemiLaser, Light> HitLight =
            AccessTools.FieldRefAccess<SemiLaser, Light>("hitLight");
        private MeshRenderer sphere;
        private Mesh mesh;
        private readonly List<(Renderer Renderer, bool Original)> originals =
            new List<(Renderer, bool)>();
        private readonly FountainParticles sparks = new FountainParticles(Color.white);
        private readonly List<(ParticleSystem System, Vector3 Size)> sparkSizes =
            new List<(ParticleSystem, Vector3)>();
        private Light light;
        private Color lightColor;
        private bool enabled;
        private float nextBurst;

        internal void Show(SemiLaser laser, Material material, bool hitting)
        {
            if (!sphere) {
                foreach (var hitMesh in HitMeshes(laser)) Remember(hitMesh);
                if (laser.hitParticlesTransform) foreach (var renderer in
                    laser.hitParticlesTransform.GetComponentsInChildren<ParticleSystemRenderer>(true)) {
                    // A returned system is now recolored and scaled; a renderer refused by
                    // sparks.Add is hidden instead.
                    var system = sparks.Add(renderer, true);
                    if (system) {
                        var main = system.main;
                        sparkSizes.Add((system, new Vector3(main.startSizeXMultiplier,
                            main.startSizeYMultiplier, main.startSizeZMultiplier)));
                    } else Remember(renderer);
                }
                light = HitLight(laser); if (light) lightColor = light.color;
                mesh = CreateMesh();
                sphere = DarkFountainBeam.CreateRenderer("Dark Fountain impact", laser.hitTransform,
                    mesh, material);
            }
            // Scale wobbles between 0.955 and 1.045.
            sphere.transform.localScale = Vector3.one * (1f + 0.045f * Mathf.Sin(Time.time * 32f));
            SetEnabled(true);
            // Resetting nextBurst makes the next hit burst at once.
            if (!hitting) { nextBurst = 0f; return; }
            if (Time.time >= nextBurst) {
                nextBurst = Time.time + 0.075f;
                // Emit sparks from just outside the sphere's rim.
                foreach (var (system, size) in sparkSizes) if (system && system.gameObject.activeInHierarchy)
                    EmitRimSparks(system);
            }
        }

        private void EmitRimSparks(ParticleSystem system)
        {
            var main = system.main;
            // Emit expects positions in the simulation space, so world points are converted for
            // Local and Custom spaces and left as they are for World.
            var space = main.simulationSpace == ParticleSystemSimulationSpace.Local ? system.transform :
                main.simulationSpace == ParticleSystemSimulationSpace.Custom ? main.customSimulationSpace : null;
            var sphere = this.sphere.transform;
            for (int i = 0; i < 6; i++) {
                // Angles step by a fixed offset per spark and rotate over time, spreading the six
                // around the rim.
                var angle = Time.time * 19f + i * 2.399963f;
                // Z grows from 0.16 to 0.81 across the six, tilting later sparks further along the
                // sphere's local z.
                var localNormal = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0.16f + 0.13f * i).normalized;
                // Radius + 2 × Outline is 0.9, beyond the outer shell at 0.81.
                var position = sphere.TransformPoint(localNormal * (Radius + 2f * Outline));
                // Speeds run from 7 to 11.
                var velocity = sphere.TransformDirection(localNormal) * (7f + 0.8f * i);
                system.Emit(new ParticleSystem.EmitParams {
                    position = space ? space.InverseTransformPoint(position) : position,
                    velocity = space ? space.InverseTransformVector(velocity) : velocity,
                    startLifetime = 0.24f + 0.025f * i, applyShapeToPosition = false}, 1);
            }
        }

        /// <summary>
        /// Saving the current forceRenderingOff keeps an already hidden renderer hidden after
        /// restore.
        /// </summary>
        private void Remember(Renderer renderer) { if (renderer) originals.Add((renderer, renderer.forceRenderingOff)); }

        internal void SetEnabled(bool value)
        {
            if (!sphere || enabled == value) return;
            foreach (var (renderer, original) in originals) if (renderer)
                renderer.forceRenderingOff = value || original;
            sparks.SetEnabled(value);
            foreach (var entry in sparkSizes) {
                var (system, size) = entry;
                if (!system) continue;
                // Scales from the saved sizes, so 0.3 becomes 0.66 while enabled.
                var main = system.main; var scale = value ? 2.2f : 1f;
                main.startSizeXMultiplier = size.x * scale;
                if (main.startSize3D) { main.startSizeYMultiplier = size.y * scale; main.startSizeZMultiplier = size.z * scale; }
            }
            // A black light adds nothing while staying enabled; the saved color returns on
            // disable.
            if (light) light.color = value ? Color.black : lightColor;
            if (sphere) sphere.enabled = value;
            enabled = value;
        }

        private static Mesh CreateMesh()
        {
            // Each shell has 24 × 17 = 408 vertices; the outer shell starts at index Half.
            const int Longitudes = 24, Latitudes = 17, Half = Longitudes * Latitudes;
            var vertices = new Vector3[Half * 2];
            var uv = new Vector2[vertices.Length];
            // Inner shell gets BlackUv and outer gets WhiteUv.
            Array.Fill(uv, DarkFountainBeam.BlackUv, 0, Half);
            Array.Fill(uv, DarkFountainBeam.WhiteUv, Half, Half);
            var triangles = new List<int>(Longitudes * (Latitudes - 1) * 12);
            for (int v = 0; v <= Latitudes - 1; v++) {
                // Rings run from the south pole to the north pole, so each pole ring is 24
                // coincident vertices.
                var phi = Mathf.PI * (v / (float)(Latitudes - 1) - 0.5f);
                var radius = Mathf.Cos(phi);
                var height = Mathf.Sin(phi);
                for (int u = 0; u < Longitudes; u++) {
                    var theta = Mathf.PI * 2f * u / Longitudes;
                    var normal = new Vector3(radius * Mathf.Cos(theta), height, radius * Mathf.Sin(theta));
                    var index = v * Longitudes + u; vertices[index] = normal * Radius;
                    vertices[Half + index] = normal * (Radius + Outline);
                    // The top ring has no ring above it to join.
                    if (v == Latitudes - 1) continue;
                    // Modulo wraps the last longitude back to the first, closing the seam.
                    var right = v * Longitudes + (u + 1) % Longitudes;
                    DarkFountainBeam.AddFace(triangles, index, index + Longitudes, right + Longitudes, right);
                    // The outer shell lists its corners in reverse order to the inner one, so the
                    // two shells face opposite ways.
                    DarkFountainBeam.AddFace(triangles, Half + right, Half + right + Longitudes,
                        Half + index + Longitudes, Half + index);
                }
            }
            var result = new Mesh { name = "Dark Fountain impact mesh", vertices = vertices, uv = uv };
            result.SetTriangles(triangles, 0, false); result.RecalculateBounds(); return result;
        }

        internal void Dispose()
        {
            // Restores the laser's own effect before destroying the sphere and mesh.
            SetEnabled(false);
            if (sphere) UnityEngine.Object.Destroy(sphere.gameObject);
            if (mesh) UnityEngine.Object.Destroy(mesh);
        }
    }
}
