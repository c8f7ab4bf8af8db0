/*
 * Swaps the Wizard Cauldron Box valuable's mesh and material for a block model loaded from the mod
 * folder, and keeps the chat prefix label replaced. A Harmony postfix on ValuableCauldronBox.Start
 * adds a WizardCauldronBoxModel to each box that matches the expected prefab layout and records
 * its original mesh and material. One loaded mesh and material are shared by every instance
 * through static fields; Refresh reapplies the current setting to all instances and Dispose
 * reverts them and frees the shared assets.
 */
using System;
using System.IO;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BribeZa;

namespace BribeZa.Visuals
{
    /// <summary>
    /// Keeps the chat prefix reading SAY:, putting back the game's last text when destroyed.
    /// </summary>
    internal sealed class ChatLabelTheme : MonoBehaviour
    {
        private ChatUI owner;
        private string original = "";
        internal void Configure(ChatUI chat) { owner = chat; original = chat.chatPrefixText.text; }
        private void LateUpdate()
        {
            // Whenever the game writes a different prefix, that text becomes the one to restore
            // before it is overwritten again and the text offset recomputed.
            if (!owner || !owner.chatPrefixText || owner.chatPrefixText.text == "SAY:") return;
            original = owner.chatPrefixText.text; owner.chatPrefixText.text = "SAY:"; owner.SetChatTextOffset();
        }
        /// <summary>
        /// Restores only while the label still shows SAY:, so text set by something else is left
        /// alone.
        /// </summary>
        private void OnDestroy() { if (owner && owner.chatPrefixText && owner.chatPrefixText.text == "SAY:") owner.chatPrefixText.text = original; }
    }

#pragma warning disable S6640
    [HarmonyPatch(typeof(ValuableCauldronBox), "Start")]
    internal sealed class WizardCauldronBoxModel : MonoBehaviour
    {
        private static void Postfix(ValuableCauldronBox __instance)
        {
            string name = __instance.gameObject.name;
            // Only the prefab or its clone is changed; other cauldron box valuables return here
            // untouched.
            if (name != PrefabName && name != "Valuable Wizard Cauldron Box(Clone)") return;
            Transform visual = __instance.transform.Find("Object/Mesh (Box)");
            // The mesh name and Standard shader checks confirm the visual is still the expected
            // asset before anything is replaced.
            if (!visual || visual.gameObject != __instance.box || !visual.TryGetComponent(out MeshFilter filter) ||
                !visual.TryGetComponent(out MeshRenderer shell) || !filter.sharedMesh || filter.sharedMesh.name != PrefabName ||
                !shell.sharedMaterial || shell.sharedMaterial.shader.name != "Standard") return;
            Transform collider = visual.Find("Semi Box Collider");
            // The collider must be unrotated because Load maps vertices with scale and offset
            // only, ignoring rotation.
            if (!collider || collider.localRotation != Quaternion.identity || !collider.TryGetComponent(out BoxCollider hitbox)) return;

            var model = __instance.gameObject.AddComponent<WizardCauldronBoxModel>();
            model.filter = filter; model.shellRenderer = shell; model.hitbox = hitbox;
            model.originalMesh = filter.sharedMesh; model.originalMaterial = shell.sharedMaterial;
            model.Apply(Plugin.Instance.WizardCauldronBoxModel.Value);
        }

        private void Apply(bool enabled)
        {
            if (!filter || !shellRenderer) return;
            // The model is applied only while the original mesh and material are still in place,
            // so replacements made by anything else are not overwritten.
            if (enabled && filter.sharedMesh == originalMesh && shellRenderer.sharedMaterial == originalMaterial)
            {
                // Loading is tried once per process; after a failure attempted stays true and
                // nothing loads again until Dispose resets it.
                if (!attempted) Load(hitbox, originalMaterial.shader);
                if (mesh && material) { filter.sharedMesh = mesh; shellRenderer.sharedMaterial = material; return; }
            }
            else if (!enabled)
            {
                // Each part is put back only if it currently holds this class's asset.
                if (mesh && filter.sharedMesh == mesh) filter.sharedMesh = originalMesh;
                if (material && shellRenderer.sharedMaterial == material) shellRenderer.sharedMaterial = originalMaterial;
            }
        }

        private const string PrefabName = "Valuable Wizard Cauldron Box";
        /// <summary>
        /// Shared by all instances; the geometry is fitted to the hitbox of whichever box loaded
        /// first.
        /// </summary>
        private static Mesh mesh;
        private static Material material;
        private static Texture2D atlas;
        private static bool attempted;

        internal static void Refresh()
        {
            foreach (WizardCauldronBoxModel owner in FindObjectsOfType<WizardCauldronBoxModel>(true))
                owner.Apply(Plugin.Instance.WizardCauldronBoxModel.Value);
        }

        private UnityEngine.MeshFilter filter;
        private UnityEngine.MeshRenderer shellRenderer;
        private UnityEngine.BoxCollider hitbox;
        private Mesh originalMesh;
        private Material originalMaterial;

        private static void Load(BoxCollider hitbox, Shader shader)
        {
            attempted = true;
            try
            {
                string directory = Path.Combine(Plugin.Instance.ModDirectory, "models", "wizard-cauldron-box");
                mesh = Vbr2Mesh.Read(Path.Combine(directory, "block.mesh"), "VBR Minecraft Grass Block");
                Vector3[] points = mesh.vertices;
                Transform collider = hitbox.transform;
                // Vertices are scaled by the collider size and offset to its centre, so a unit
                // cube centred on the origin fills the hitbox. For example size 1, scale 0.5,
                // centre (0, 0.5, 0) and position (0, 0.2, 0) map the corner (0.5, 0.5, 0.5) to
                // (0.25, 0.7, 0.25).
                Vector3 size = Vector3.Scale(hitbox.size, collider.localScale);
                Vector3 offset = collider.localPosition + Vector3.Scale(hitbox.center, collider.localScale);
                for (int i = 0; i < points.Length; i++)
                    points[i] = offset + Vector3.Scale(points[i], size);
                mesh.vertices = points; mesh.RecalculateBounds(); mesh.RecalculateTangents();
                // Point filtering and clamping keep the atlas texels sharp and stop edges sampling
                // the opposite side.
                atlas = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = "VBR Grass Block Atlas", filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
                if (!ImageConversion.LoadImage(atlas, File.ReadAllBytes(Path.Combine(directory, "grass.png")), true))
                    throw new InvalidDataException("Invalid grass block atlas.");
                // The material reuses the original box shader, with smoothness set to 0.
                material = new Material(shader) { name = "VBR Grass Block Surface", color = Color.white, mainTexture = atlas };
                material.SetFloat(s_glossiness, 0f);
            }
            catch (Exception e) { Release(); Plugin.Instance.Warn("Wizard Cauldron Box replacement unavailable: " + e.Message); }
        }
        private static void Release()
        {
            if (mesh) Destroy(mesh); if (material) Destroy(material); if (atlas) Destroy(atlas);
            mesh = null; material = null; atlas = null;
        }
        private static readonly int s_glossiness = Shader.PropertyToID("_Glossiness");
        /// <summary>
        /// Reverts and removes every instance, inactive ones included, frees the shared assets and
        /// clears attempted so a later Start can load again.
        /// </summary>
        internal static void Dispose()
        {
            foreach (WizardCauldronBoxModel owner in FindObjectsOfType<WizardCauldronBoxModel>(true))
            {
                owner.Apply(false); Destroy(owner);
            }
            Release(); attempted = false;
        }
    }
#pragma warning restore S6640
}
