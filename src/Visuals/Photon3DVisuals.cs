/*
 * Recolours the laser gun, its inventory icon and the beamer enemy's charge glow, and supplies
 * greyscale particle colours. RainbowEmissionTextures makes edited CPU copies of textures through
 * a GPU blit and caches one per source texture; PhotonInventoryIcon, PhotonFountainCharge and
 * RainbowBeamerCharge all draw from those caches. PhotonFountainCharge is added to a gun by Bind
 * and then repaints it through per-renderer property blocks in LateUpdate. It puts the captured
 * blocks back when the dark fountain beam setting is off or the component is disabled. The static
 * Dispose methods empty the caches, either destroying the copies they made or putting original
 * textures back, and later calls rebuild them.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace BribeZa.Visuals;

// Cached, recoloured CPU copies of textures used by the rainbow and blue
// fountain effects.
internal static class RainbowEmissionTextures
{
    /// <summary>
    /// Each cache maps a source texture to the copy made from it and owns that copy until Dispose.
    /// A repeat call with the same source returns the same object, so callers must not edit it.
    /// </summary>
    private static readonly Dictionary<Texture, Texture2D> neutral = new();
    private static readonly Dictionary<Texture, Texture2D> masked = new();
    private static readonly Dictionary<Texture, Texture2D> photonPaint = new();
    private static readonly Dictionary<Texture, Texture2D> exhaust = new();

    /// <summary>
    /// Blits into a temporary linear ARGB32 render texture, reads that back into a new linear
    /// RGBA32 texture and keeps the source's wrap and filter modes. The finally block restores
    /// RenderTexture.active and releases the temporary texture, so a failing blit or read leaves
    /// the global render target as it was. The returned copy is readable and owned by the caller.
    /// </summary>
    private static Texture2D Read(Texture source)
    {
        var previous = RenderTexture.active;
        // A GPU blit lets textures that are not CPU-readable be copied.
        var rt = RenderTexture.GetTemporary(source.width, source.height, 0,
            RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        try
        {
            Graphics.Blit(source, rt);
            RenderTexture.active = rt;
            var copy = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false, true);
            copy.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
            copy.Apply();
            copy.wrapMode = source.wrapMode; copy.filterMode = source.filterMode;
            return copy;
        }
        finally { RenderTexture.active = previous; RenderTexture.ReleaseTemporary(rt); }
    }

    // Greyscale copy that keeps each pixel's brightest channel.
    internal static Texture2D Neutral(Texture source)
    {
        if (neutral.TryGetValue(source, out var cached)) return cached;
        var copy = Read(source);
        var pixels = copy.GetPixels();
        // For example, a pixel (0.8, 0.3, 0.1, 0.5) becomes (0.8, 0.8, 0.8, 0.5).
        for (int i = 0; i < pixels.Length; i++) { var p = pixels[i]; var gray = Mathf.Max(p.r, Mathf.Max(p.g, p.b)); pixels[i] = new Color(gray, gray, gray, p.a); }
        copy.SetPixels(pixels); copy.Apply(); neutral.Add(source, copy); return copy;
    }

    // Darken the base wherever the emission mask is lit; the mask owns the colour.
    internal static Texture2D StaffBase(Texture source, Texture emission)
    {
        // The cache is keyed by the base texture alone, so a second call with the same base and a
        // different emission texture returns the first result. The mask is the greyscale emission
        // copy shared with Neutral, and its red channel is the strength: 0.5 turns (0.6, 0.4, 0.2)
        // into (0.3, 0.2, 0.1) with alpha kept. When the two textures differ in pixel count, the
        // copy is cached unchanged.
        if (masked.TryGetValue(source, out var cached)) return cached;
        var copy = Read(source); var pixels = copy.GetPixels(); var light = Neutral(emission); var lightPixels = light.GetPixels();
        if (lightPixels.Length == pixels.Length)
            for (int i = 0; i < pixels.Length; i++)
            {
                var strength = Mathf.Clamp01(lightPixels[i].r);
                pixels[i] = Color.Lerp(pixels[i], new Color(0, 0, 0, pixels[i].a), strength);
            }
        copy.SetPixels(pixels); copy.Apply(); masked.Add(source, copy); return copy;
    }

    // Repaint only the saturated orange-yellow paint blue. Selection is the
    // product of three smooth factors and keeps brightness, so antialiased
    // edges and shading stay soft.
    internal static Texture2D PhotonPaint(Texture source)
    {
        if (photonPaint.TryGetValue(source, out var cached)) return cached;
        var copy = Read(source); var pixels = copy.GetPixels();
        for (int i = 0; i < pixels.Length; i++)
        {
            var p = pixels[i];
            Color.RGBToHSV(p, out var hue, out var saturation, out var value);
            // Mathf.SmoothStep clamps its input, so each factor is 0 or 1 outside its ramp. The
            // hue factor rises from 0 at 0.075 to 1 at 0.11, the second hue factor falls from 1 at
            // 0.195 to 0 at 0.235, and the saturation factor rises from 0 at 0.4 to 1 at 0.6. Hue
            // 0.15 with saturation 0.8 gives mask 1 and is fully replaced. Hue 0.0925 gives a
            // first factor of SmoothStep at 0.5, which is 0.5, so that pixel is blended halfway.
            var mask = Mathf.SmoothStep(0f, 1f, (hue - 0.075f) / 0.035f) *
                       Mathf.SmoothStep(0f, 1f, (0.235f - hue) / 0.04f) *
                       Mathf.SmoothStep(0f, 1f, (saturation - 0.4f) / 0.2f);
            // Multiplying a Color by a float scales alpha too, so alpha is reset to the source
            // pixel's before blending.
            var target = FountainParticles.NeonBlue * value;
            target.a = p.a; pixels[i] = Color.Lerp(p, target, mask);
        }
        copy.SetPixels(pixels); copy.Apply(); photonPaint.Add(source, copy); return copy;
    }

    // Raise alpha so thin exhaust sprites read denser.
    internal static Texture2D DenseExhaust(Texture source)
    {
        if (exhaust.TryGetValue(source, out var cached)) return cached;
        var copy = Read(source); var pixels = copy.GetPixels();
        // Raising alpha to the power 0.65 lifts partial alpha while keeping 0 and 1 fixed; 0.25
        // becomes about 0.41. This copy is applied with makeNoLongerReadable, which frees its CPU
        // pixels. The neutral copies must stay readable because StaffBase reads them back.
        for (int i = 0; i < pixels.Length; i++) pixels[i].a = Mathf.Pow(pixels[i].a, 0.65f);
        copy.SetPixels(pixels); copy.Apply(false, true); exhaust.Add(source, copy); return copy;
    }

    /// <summary>
    /// Destroys every cached copy and empties all four caches, so the next request reads its source
    /// again.
    /// </summary>
    internal static void Dispose()
    {
        foreach (var tex in neutral.Values) UnityEngine.Object.Destroy(tex);
        foreach (var tex in masked.Values) UnityEngine.Object.Destroy(tex);
        foreach (var tex in photonPaint.Values) UnityEngine.Object.Destroy(tex);
        foreach (var tex in exhaust.Values) UnityEngine.Object.Destroy(tex);
        neutral.Clear(); masked.Clear(); photonPaint.Clear(); exhaust.Clear();
    }
}

// Greyscale versions of particle colours, keeping each colour's brightest channel.
internal static class ParticlePalette
{
    private static Color Neutral(Color color)
    {
        var gray = color.maxColorComponent;
        return new Color(gray, gray, gray, color.a);
    }

    /// <summary>
    /// colorKeys returns a copy of the keys, so editing it leaves the source untouched. The new
    /// gradient keeps the source's blend mode and alpha keys.
    /// </summary>
    private static Gradient Neutral(Gradient source)
    {
        var keys = source.colorKeys;
        for (int i = 0; i < keys.Length; i++) keys[i].color = Neutral(keys[i].color);
        var gradient = new Gradient { mode = source.mode };
        gradient.SetKeys(keys, source.alphaKeys);
        return gradient;
    }

    /// <summary>
    /// The struct copy keeps the mode and every field that is not replaced. Each case rewrites only
    /// the members its mode uses, and default covers the single-gradient modes, Gradient and
    /// RandomColor, which both read gradient.
    /// </summary>
    internal static ParticleSystem.MinMaxGradient Neutral(ParticleSystem.MinMaxGradient original)
    {
        var result = original;
        switch (original.mode)
        {
            case ParticleSystemGradientMode.Color:
                result.color = Neutral(original.color);
                break;
            case ParticleSystemGradientMode.TwoColors:
                result.colorMin = Neutral(original.colorMin);
                result.colorMax = Neutral(original.colorMax);
                break;
            case ParticleSystemGradientMode.TwoGradients:
                result.gradientMin = Neutral(original.gradientMin);
                result.gradientMax = Neutral(original.gradientMax);
                break;
            default:
                result.gradient = Neutral(original.gradient);
                break;
        }
        return result;
    }
}

// With the dark fountain beam on, a Photon Blaster slot shows a blue-painted
// copy of the item's inventory icon.
[HarmonyPatch(typeof(InventorySpot), "SetEmoji")]
internal static class PhotonInventoryIcon
{
    /// <summary>
    /// Maps each original icon sprite to its blue copy. The copy's texture belongs to the
    /// RainbowEmissionTextures cache and is not destroyed here.
    /// </summary>
    private static readonly Dictionary<Sprite, Sprite> replacements = new();

    /// <summary>
    /// Swaps the sprite argument before SetEmoji runs. This happens only when the setting is on,
    /// the slot holds an ItemGunLaser and the incoming sprite is that item's own icon, so any other
    /// sprite passes through.
    /// </summary>
    private static void Prefix(InventorySpot __instance, ref Sprite emoji)
    {
        if (!emoji || !Plugin.Instance.DarkFountainBeam.Value ||
            !IsPhotonSlot(__instance)) return;
        var item = __instance.CurrentItem.GetComponent<ItemAttributes>();
        if (!item || item.icon != emoji || !emoji.texture) return;
        if (!replacements.TryGetValue(emoji, out var sprite))
        {
            var texture = RainbowEmissionTextures.PhotonPaint(emoji.texture);
            var rect = emoji.rect;
            // Keep the original pivot, pixels per unit and border.
            var pivot = new Vector2(emoji.pivot.x / rect.width, emoji.pivot.y / rect.height);
            sprite = Sprite.Create(texture, rect, pivot, emoji.pixelsPerUnit,
                0, SpriteMeshType.FullRect, emoji.border);
            // If creation fails, the original sprite is kept and nothing is cached, so the next
            // call tries again.
            if (!sprite) return; sprite.name = "Photon Blaster blue inventory icon";
            replacements.Add(emoji, sprite);
        }
        emoji = sprite;
    }

    private static bool IsPhotonSlot(InventorySpot slot) =>
        slot.CurrentItem && slot.CurrentItem.GetComponent<ItemGunLaser>();

    /// <summary>
    /// Calls UpdateUI on each occupied slot holding an ItemGunLaser. FindObjectsOfType without
    /// includeInactive skips inactive slots.
    /// </summary>
    internal static void Refresh()
    {
        // Update only occupied Photon Blaster slots.
        foreach (var slot in UnityEngine.Object.FindObjectsOfType<InventorySpot>())
            if (slot.IsOccupied() && IsPhotonSlot(slot)) slot.UpdateUI();
    }

    internal static void Dispose()
    {
        foreach (var sprite in replacements.Values) if (sprite) UnityEngine.Object.Destroy(sprite);
        replacements.Clear();
    }
}

/// <summary>
/// Per-gun component that, while the dark fountain beam setting is on, paints the laser gun's body
/// blue and drives blue build-up particles and a swirl. It undoes all of this when the setting
/// turns off or the component is disabled or destroyed.
/// </summary>
internal sealed class PhotonFountainCharge : MonoBehaviour
{
    private static readonly int Albedo = Shader.PropertyToID("_MainTex");
    private static readonly int Emission = Shader.PropertyToID("_EmissionColor");
    private static readonly AccessTools.FieldRef<ItemGun, ItemGun.State> State =
        AccessTools.FieldRefAccess<ItemGun, ItemGun.State>("stateCurrent");

    /// <summary>
    /// One renderer material slot to repaint. Brightness starts at -1 so the first LateUpdate never
    /// treats the slot as current, and Original holds the slot's property block captured just
    /// before the first repaint.
    /// </summary>
    private sealed class PaintBinding
    {
        internal MeshRenderer Renderer;
        internal Material Material;
        internal int Slot;
        internal Texture Texture;
        internal float Brightness = -1f;
        internal readonly MaterialPropertyBlock Original = new();
    }

    private readonly List<PaintBinding> paint = new();
    private readonly MaterialPropertyBlock working = new();
    private readonly FountainParticles nativeCharge = new(FountainParticles.NeonBlue);
    private readonly FountainChargeSwirl swirl = new();
    private ItemGun gun;
    private ItemGunLaser owner;
    /// <summary>
    /// True while property blocks are overridden. It decides whether Restore has anything to put
    /// back and whether Original still needs capturing.
    /// </summary>
    private bool applied;

    /// <summary>
    /// Adds the component once per gun: it needs an ItemGun beside the ItemGunLaser and does
    /// nothing if a controller already exists. Slots are collected under the child path Mesh/Laser
    /// gun, inactive renderers included. Only slots whose material has both _MainTex and
    /// _EmissionColor and whose base texture has the stock name are kept. The build-up particles
    /// start enabled or disabled according to the current setting.
    /// </summary>
    internal static void Bind(ItemGunLaser owner)
    {
        var gun = owner.GetComponent<ItemGun>();
        if (!gun || owner.GetComponent<PhotonFountainCharge>()) return;
        var controller = owner.gameObject.AddComponent<PhotonFountainCharge>();
        controller.gun = gun; controller.owner = owner;
        // Collect the gun body's material slots that use the stock base colour texture.
        var laser = owner.transform.Find("Mesh/Laser gun");
        if (laser)
            foreach (var renderer in laser.GetComponentsInChildren<MeshRenderer>(true))
            {
                var materials = renderer.sharedMaterials;
                for (int slot = 0; slot < materials.Length; slot++)
                {
                    var material = materials[slot];
                    if (!material || !material.HasProperty(Albedo) || !material.HasProperty(Emission)) continue;
                    var texture = material.GetTexture(Albedo);
                    if (!texture || texture.name != "laser gun_DefaultMaterial_BaseColor") continue;
                    controller.paint.Add(new PaintBinding { Renderer = renderer, Material = material, Slot = slot, Texture = texture });
                }
            }
        if (owner.particleBuildUp) controller.nativeCharge.Add(owner.particleBuildUp.transform);
        controller.nativeCharge.SetEnabled(Plugin.Instance.DarkFountainBeam.Value);
    }

    private void LateUpdate()
    {
        // If the gun parts or the plugin are missing, or the setting is off, the repaint is undone
        // and the method stops here.
        if (!gun || !owner || !Plugin.Instance || !Plugin.Instance.DarkFountainBeam.Value) { Restore(); return; }
        nativeCharge.SetEnabled(true);
        foreach (var binding in paint)
        {
            if (!binding.Renderer || !binding.Material) continue;
            // Brightness comes from the shared material's emission colour, so the game's own
            // emission changes are followed. A slot is rewritten only on the first pass or when
            // that brightness changes.
            var brightness = binding.Material.GetColor(Emission).maxColorComponent;
            if (applied && Mathf.Approximately(binding.Brightness, brightness)) continue;
            if (!applied) binding.Renderer.GetPropertyBlock(binding.Original, binding.Slot);
            // The current block is read first so other per-renderer properties survive. The
            // emission is neon blue scaled by the material's brightness with alpha forced to 1, so
            // brightness 0.5 gives half-strength blue.
            binding.Renderer.GetPropertyBlock(working, binding.Slot);
            working.SetTexture(Albedo, RainbowEmissionTextures.PhotonPaint(binding.Texture));
            var emission = FountainParticles.NeonBlue * brightness; emission.a = 1f;
            working.SetColor(Emission, emission);
            binding.Renderer.SetPropertyBlock(working, binding.Slot); binding.Brightness = brightness;
        }
        applied = true;
        // Show the swirl from the build-up particles to the muzzle while charging.
        if (State(gun) == ItemGun.State.Buildup && owner.particleBuildUp && owner.muzzleTransform)
            swirl.Show(owner.particleBuildUp.transform, owner.muzzleTransform);
        else swirl.Hide();
    }

    /// <summary>
    /// Always switches the particles off and hides the swirl, but puts the blocks back only if a
    /// repaint was applied. An empty captured block is restored as null, which clears the slot's
    /// override, and clearing applied makes the next repaint capture the originals again.
    /// </summary>
    private void Restore()
    {
        nativeCharge.SetEnabled(false);
        swirl.Hide();
        if (!applied) return;
        foreach (var binding in paint)
            if (binding.Renderer) binding.Renderer.SetPropertyBlock(binding.Original.isEmpty ? null : binding.Original, binding.Slot);
        applied = false;
    }

    private void OnDisable() => Restore();
    /// <summary>
    /// Only destruction disposes the swirl; a disabled component keeps it for when it is enabled
    /// again.
    /// </summary>
    private void OnDestroy() { Restore(); swirl.Dispose(); }
}

[HarmonyPatch(typeof(EnemyBeamerAnim), "Update")]
internal static class RainbowBeamerCharge
{
    /// <summary>
    /// Maps each torso material to the emission texture it had when first seen, so repeated swaps
    /// never lose the original.
    /// </summary>
    private static readonly Dictionary<Material, Texture> originals = new();
    private static readonly AccessTools.FieldRef<EnemyBeamerAnim, Color> NativeColor =
        AccessTools.FieldRefAccess<EnemyBeamerAnim, Color>("emissionColor");
    private static readonly AccessTools.FieldRef<EnemyHealth, List<Material>> Materials =
        AccessTools.FieldRefAccess<EnemyHealth, List<Material>>("instancedMaterials");

    /// <summary>
    /// Runs after every Update of the beamer's animator and treats the first instanced material of
    /// its EnemyHealth as the torso. It sets both the texture and the emission colour from the
    /// current setting each frame, so turning rainbow off brings back the game's texture and colour
    /// on the next frame.
    /// </summary>
    private static void Postfix(EnemyBeamerAnim __instance)
    {
        if (!__instance.enemy) return;
        var health = __instance.enemy.GetComponent<EnemyHealth>();
        if (!health) return;
        var materials = Materials(health);
        if (materials == null || materials.Count == 0 || !materials[0]) return;

        var torso = materials[0];
        if (!torso.HasProperty("_EmissionTexture")) return;
        if (!originals.TryGetValue(torso, out var original))
        {
            original = torso.GetTexture("_EmissionTexture");
            if (!original) return;
            originals.Add(torso, original);
        }

        var rainbow = Plugin.Instance.RainbowLaser.Value;
        torso.SetTexture("_EmissionTexture", rainbow ? RainbowEmissionTextures.Neutral(original) : original);
        var native = NativeColor(__instance);
        // The hue cycles once per second and is scaled by the game's emission intensity. At
        // Time.time 2.25 the hue is 0.25 and HSVToRGB gives (0.5, 1, 0); a native colour whose
        // largest channel is 2 then yields (1, 2, 0).
        var rainbowColor = Color.HSVToRGB(Mathf.Repeat(Time.time, 1f), 1f, 1f) * native.maxColorComponent;
        torso.SetColor("_EmissionColor", rainbow ? rainbowColor : native);
    }

    internal static void Dispose()
    {
        // Puts the original texture back on every torso material still alive, then forgets them
        // all. Emission colours are left as they were last set.
        foreach (var pair in originals) if (pair.Key) pair.Key.SetTexture("_EmissionTexture", pair.Value);
        originals.Clear();
    }
}
