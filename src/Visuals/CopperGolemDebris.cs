/*
 * Swaps a particle system's renderer over to a single debris mesh with the golem body material for
 * the current stage, and later puts the recorded original meshes, weights, materials and
 * distribution back. Attach snapshots the renderer once. Set performs the swap while the feature
 * toggle is on and the debris should show. Update and ForceRestore undo it once the toggle is off,
 * or once nothing is showing and the particles have died. SetStage recolours the swapped material
 * in place.
 */
using System;
using UnityEngine;

namespace BribeZa.Visuals
{
    internal sealed class CopperGolemDebris : MonoBehaviour
    {
        internal void SetStage(int value)
        {
            // Stages run 0 to 3, matching the model's four material slots; a repeated stage does
            // nothing.
            value = Mathf.Clamp(value, 0, 3);
            if (stage == value) {
                return;
            }
            stage = value;
            // When the renderer is not swapped, only the stored stage changes, and Set applies it
            // on the next swap.
            if (owns && visual) {
                visual.sharedMaterial = model.BodyMaterialForStage(stage);
            }
        }
        internal static CopperGolemDebris Attach(ParticleSystem system, CopperGolemModel source)
        {
            CopperGolemDebris debris = system.GetComponent<CopperGolemDebris>();
            // An existing component is returned unchanged, so a second call with a different model
            // keeps the first one.
            if (debris) {
                return debris;
            }
            debris = system.gameObject.AddComponent<CopperGolemDebris>();
            debris.particles = system;
            debris.visual = system.GetComponent<ParticleSystemRenderer>();
            debris.model = source;
            // The arrays are sized by meshCount, then trimmed to the counts the getters report, so
            // ForceRestore writes back exactly what was captured.
            debris.originalMeshes = new Mesh[debris.visual.meshCount];
            int meshes = debris.visual.GetMeshes(debris.originalMeshes);
            if (meshes != debris.originalMeshes.Length) {
                Array.Resize(ref debris.originalMeshes, meshes);
            }
            debris.originalWeights = new float[meshes];
            int weights = debris.visual.GetMeshWeightings(debris.originalWeights);
            if (weights != debris.originalWeights.Length) {
                Array.Resize(ref debris.originalWeights, weights);
            }
            debris.originalMaterials = debris.visual.sharedMaterials;
            debris.originalDistribution = debris.visual.meshDistribution;
            // Starts disabled so Update does not run until Set enables it.
            debris.enabled = false;
            return debris;
        }

        private ParticleSystem particles;
        private ParticleSystemRenderer visual;
        private CopperGolemModel model;
        private Mesh[] originalMeshes;
        private float[] originalWeights;
        private Material[] originalMaterials;
        private ParticleSystemMeshDistribution originalDistribution;
        private bool showing;
        private bool owns;
        private int stage;

        private static bool FeatureOn { get { return Plugin.Instance && Plugin.Instance.CopperGolemRugrat.Value; } }

        internal void Set(bool visible)
        {
            showing = visible;
            if (visible && FeatureOn)
            {
                if (!owns) {
                    visual.SetMeshes(new[] { model.DebrisMesh });
                    visual.SetMeshWeightings(new[] { 1f });
                    visual.sharedMaterials = new[] { model.BodyMaterialForStage(stage) };
                    owns = true;
                }
                enabled = true;
            }
            else if (!FeatureOn || !particles.IsAlive(true)) {
                ForceRestore();
            }
            else {
                // Hidden while particles are still alive: the component stays enabled only if it
                // has already swapped, so Update can restore once they die.
                enabled = owns;
            }
        }
        private void Update()
        {
            if (!FeatureOn || !showing && !particles.IsAlive(true)) {
                ForceRestore();
            }
        }
        internal void ForceRestore()
        {
            if (owns && visual) {
                visual.SetMeshes(originalMeshes);
                if (originalWeights.Length != 0) {
                    visual.SetMeshWeightings(originalWeights);
                }
                visual.meshDistribution = originalDistribution;
                visual.sharedMaterials = originalMaterials;
            }
            owns = false;
            showing = false;
            enabled = false;
        }
        private void OnDestroy()
        {
            ForceRestore();
        }
    }
}
