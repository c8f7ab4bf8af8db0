/*
 * Recolors a cart cannon's parts blue while the dark fountain beam setting is on, and shows a
 * charge swirl at the muzzle during the shoot state. Bind gathers the targets once: hatch emission
 * and meter materials go into fixedTints, the main mesh into poweredTint, and meter lights are
 * saved with their colors. Each LateUpdate reads the cannon's private state, switches fixedTints
 * with the setting and poweredTint with any non-idle state, and holds the main light blue while
 * powered. Tints use MaterialPropertyBlocks so shared materials are never edited, and disabling
 * the component undoes every override.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals
{
    /// <summary>
    /// Tints the cart cannon's emissive panels, buildup meter and light blue while the beam option is on.
    /// </summary>
    internal sealed class FountainCartAccents : MonoBehaviour
    {
        /// <summary>
        /// One renderer override: the property to set, its blue value, an optional main texture to
        /// neutralize, and the renderer's previous property block for restoring.
        /// </summary>
        private sealed class Tint
        {
            internal Renderer Renderer;
            internal int Property;
            internal Color Color;
            internal Texture Texture;
            /// <summary>
            /// Filled by Apply on enable; if it is still empty on restore, the renderer had no
            /// block and is cleared instead.
            /// </summary>
            internal readonly MaterialPropertyBlock Original = new MaterialPropertyBlock();
        }
        private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        private static readonly int EmissionMapId = Shader.PropertyToID("_EmissionMap");
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int TextureId = Shader.PropertyToID("_MainTex");
        /// <summary>
        /// Harmony field reference to the cannon's private stateCurrent field, read every
        /// LateUpdate.
        /// </summary>
        private static readonly AccessTools.FieldRef<ItemCartCannonMain, ItemCartCannonMain.state> State =
            AccessTools.FieldRefAccess<ItemCartCannonMain, ItemCartCannonMain.state>("stateCurrent");

        private ItemCartCannonMain cannon;
        private Transform muzzle;
        private readonly List<Tint> fixedTints = new List<Tint>();
        private Tint poweredTint;
        private readonly List<(Light Light, Color Original)> meterLights =
            new List<(Light Light, Color Original)>();
        private readonly MaterialPropertyBlock working = new MaterialPropertyBlock();
        private readonly FountainChargeSwirl swirl = new FountainChargeSwirl();
        private Color originalMainLight;
        private bool applied;
        private bool powered;

        /// <summary>
        /// Adds at most one instance, only to a laser cart that also has a cart cannon; otherwise
        /// nothing is added or collected.
        /// </summary>
        internal static void Bind(ItemCartLaser owner)
        {
            var cannon = owner.GetComponent<ItemCartCannonMain>();
            if (!cannon || owner.GetComponent<FountainCartAccents>()) return;
            var component = owner.gameObject.AddComponent<FountainCartAccents>();
            component.cannon = cannon;
            component.muzzle = owner.muzzleTransform;
            // Null unless the main mesh uses the expected emissive map; SetPowered then skips it.
            component.poweredTint = Emissive(cannon.mainMesh, cannon.mainOnColor);
            // Protect only the panels' native emission. Their body color follows the same
            // charge gauge in vanilla, so retinting unconditionally would also recolor metal.
            foreach (var hatch in new[]
            {
                owner.hatch1Left, owner.hatch1Right, owner.hatch2Left, owner.hatch2Right
            }) if (hatch) foreach (var renderer in hatch.GetComponentsInChildren<MeshRenderer>(true))
            {
                var material = renderer.sharedMaterial;
                if (!material || !material.HasProperty(EmissionId)) continue;
                // The tint keeps the panel's current emission brightness, only in blue, and
                // Emissive again demands the expected emissive map.
                var tint = Emissive(renderer, material.GetColor(EmissionId));
                if (tint != null) component.fixedTints.Add(tint);
            }
            // Keep the buildup meter and its light blue.
            foreach (var meter in owner.GetComponentsInChildren<ItemCartLaserBuildupMeter>(true))
            {
                var renderer = meter.GetComponentInChildren<MeshRenderer>(true);
                var material = renderer ? renderer.sharedMaterial : null;
                // Accepts both the asset name and the name Unity gives an instantiated copy.
                if (!material || material.name != "Cart Laser Meter" &&
                    material.name != "Cart Laser Meter (Instance)") continue;
                component.fixedTints.Add(new Tint
                {
                    Renderer = renderer,
                    Property = ColorId,
                    Color = Blue(material.GetColor(ColorId)),
                    Texture = material.GetTexture(TextureId)
                });
                var meterLight = meter.GetComponentInChildren<Light>(true);
                if (meterLight) component.meterLights.Add((meterLight, meterLight.color));
            }
        }

        /// <summary>
        /// Returns a tint that swaps emission for a blue of equal brightness, or null when the
        /// renderer, its emission properties or the named emissive map are absent.
        /// </summary>
        private static Tint Emissive(MeshRenderer renderer, Color original)
        {
            var material = renderer ? renderer.sharedMaterial : null;
            if (!material || !material.HasProperty(EmissionId) ||
                !material.HasProperty(EmissionMapId)) return null;
            var texture = material.GetTexture(EmissionMapId);
            if (!texture || texture.name != "laser cannon_DefaultMaterial_Emissive") return null;
            return new Tint { Renderer = renderer, Property = EmissionId, Color = Blue(original) };
        }

        private static Color Blue(Color original)
        {
            // Scales neon blue by the brightest channel so intensity carries over: an original of
            // (2, 0.5, 0, 1) gives NeonBlue times 2, alpha 1.
            var color = FountainParticles.NeonBlue * original.maxColorComponent; color.a = original.a;
            return color;
        }

        private void LateUpdate()
        {
            // Without a cannon, a plugin or the setting, the state counts as Idle, which turns off
            // both tint layers and the swirl.
            var active = cannon && Plugin.Instance && Plugin.Instance.DarkFountainBeam.Value;
            var state = active ? State(cannon) : ItemCartCannonMain.state.Idle;
            SetEnabled(active);
            SetPowered(state != ItemCartCannonMain.state.Idle);
            // Reapplied each frame while powered; SetPowered stored the previous color first, on
            // the frame power came on.
            if (powered && cannon.mainLight) cannon.mainLight.color = FountainParticles.NeonBlue;
            // The swirl exists only during Shoot; the muzzle serves as both its center and its
            // orientation.
            if (state == ItemCartCannonMain.state.Shoot && muzzle)
                swirl.Show(muzzle, muzzle);
            else swirl.Hide();
        }

        private void SetEnabled(bool value)
        {
            // Acting only on change matters: Apply saves the renderer's block as Original, so
            // reapplying while on would save our own tint as the original.
            if (applied == value) return;
            foreach (var tint in fixedTints) Apply(tint, value);
            foreach (var meter in meterLights)
                if (meter.Light) meter.Light.color = value ? FountainParticles.NeonBlue : meter.Original;
            applied = value;
        }

        private void SetPowered(bool value)
        {
            if (powered == value) return;
            if (poweredTint != null) Apply(poweredTint, value);
            if (cannon && cannon.mainLight) {
                // Restore the light only if it still shows our color.
                if (value) originalMainLight = cannon.mainLight.color;
                else if (cannon.mainLight.color == FountainParticles.NeonBlue)
                    cannon.mainLight.color = originalMainLight;
            }
            powered = value;
        }

        /// <summary>
        /// Enabling copies the renderer's current block into Original and working, then overrides
        /// only this tint's property and texture, so other per-renderer overrides survive;
        /// disabling puts Original back.
        /// </summary>
        private void Apply(Tint tint, bool value)
        {
            if (!tint.Renderer) return;
            if (!value) { tint.Renderer.SetPropertyBlock(tint.Original.isEmpty ? null : tint.Original, 0); return; }
            tint.Renderer.GetPropertyBlock(tint.Original, 0); tint.Renderer.GetPropertyBlock(working, 0);
            working.SetColor(tint.Property, tint.Color);
            if (tint.Texture) working.SetTexture(TextureId, RainbowEmissionTextures.Neutral(tint.Texture));
            tint.Renderer.SetPropertyBlock(working, 0);
        }

        /// <summary>
        /// Leaves powered and applied false, so the next LateUpdate after re-enabling reapplies
        /// everything from scratch.
        /// </summary>
        private void OnDisable() { swirl.Hide(); SetPowered(false); SetEnabled(false); }
        private void OnDestroy() { swirl.Dispose(); }
    }
}
