/*
 * Restyles what the in-game map camera draws. It recolours map materials by name, hides overlay
 * renderers, tints the player arrow, and can send the orthographic camera into a taller portrait
 * render texture. On its first call, Ensure attaches one component to the Map instance and records
 * the camera's original target, size and aspect, plus decor and plane state; Apply then switches
 * style and portrait mode. Apply rescans renderers only when the style changes or MarkDirty has
 * flagged new geometry. SyncNativeTarget copies the centre band of the portrait texture back into
 * the original texture, and OnDestroy or Dispose put the recorded values back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BribeZa.Visuals;

sealed class IPhoneMapView : MonoBehaviour
{
    /// <summary>
    /// Holds the last view returned by Ensure; Dispose, and OnDestroy on that view, clear it.
    /// </summary>
    internal static IPhoneMapView Current;

    Map map;
    internal Camera SourceCamera;
    RenderTexture originalTarget;
    RenderTexture target;
    float originalSize, originalAspect;
    /// <summary>
    /// Lists renderers that had at least one recognised material, each with its untouched array and
    /// a copy whose matching slots point at recoloured clones.
    /// </summary>
    readonly List<(Renderer renderer, Material[] original, Material[] styled)> renderers = [];
    /// <summary>
    /// Keeps one recoloured clone per source material, shared by every renderer that uses it, so
    /// each source is cloned only once and all clones can be destroyed together.
    /// </summary>
    readonly Dictionary<Material, Material> materials = [];
    /// <summary>
    /// Holds every renderer ever scanned, matched or not, so that BindRenderers only looks at newly
    /// created ones.
    /// </summary>
    readonly HashSet<Renderer> known = [];
    /// <summary>
    /// Overlay and scanline renderers, each with its enabled state at attach time.
    /// </summary>
    readonly List<(Renderer renderer, bool enabled)> decor = [];
    readonly List<(Transform transform, Vector3 scale)> planes = [];
    SpriteRenderer playerArrow;
    Color originalPlayerArrowColor;
    Vector3 originalPlayerArrowScale;
    /// <summary>
    /// dirty starts true, so the first Apply always scans and assigns materials.
    /// </summary>
    bool dirty = true, styled, portrait;
    internal IPhoneMapRefresh Refresh;
    /// <summary>
    /// Returns the texture that holds the current map image: the portrait target while portrait
    /// mode is on and the target exists, otherwise the camera's original texture.
    /// </summary>
    internal Texture Source => portrait && target ? target : originalTarget;

    internal static IPhoneMapView Ensure(bool style, bool phone)
    {
        Map instance = Map.Instance;
        // Returns null when no Map exists yet, and callers must handle that.
        if (!instance) return null;
        if (!instance.TryGetComponent(out IPhoneMapView view))
        {
            Transform source = instance.ActiveParent ? instance.ActiveParent.transform.Find("Player/Dirt Finder Map Camera") : null;
            // Gives up without attaching anything unless the child camera is orthographic and
            // renders into the expected texture, so nothing is recorded for a camera already
            // pointed elsewhere.
            if (!source || !source.TryGetComponent(out Camera camera) || !camera.orthographic ||
                !camera.targetTexture || camera.targetTexture.name != "Dirt Finder Map Texture")
                return null;
            view = instance.gameObject.AddComponent<IPhoneMapView>();
            view.map = instance;
            view.SourceCamera = camera;
            view.originalTarget = camera.targetTexture;
            view.originalSize = camera.orthographicSize;
            view.originalAspect = camera.aspect;
            view.Refresh = IPhoneMapRefresh.Bind(instance, camera);
            // Tracks the arrow only when its sprite is the expected one; otherwise the arrow is
            // never changed.
            if (instance.PlayerGraphicTransform && instance.PlayerGraphicTransform.TryGetComponent(out SpriteRenderer arrow) &&
                arrow.sprite && arrow.sprite.name == "Map Player")
            {
                view.playerArrow = arrow;
                view.originalPlayerArrowColor = arrow.color;
                view.originalPlayerArrowScale = arrow.transform.localScale;
            }
            foreach (string decorPath in new[]{"Active/Player/Overlay", "Active/Player/Scanlines/Graphic 1", "Active/Player/Scanlines/Graphic 2"})
            {
                // The listed paths start with "Active/"; slicing off those seven characters makes
                // them relative to ActiveParent, so "Active/Player/Overlay" becomes
                // "Player/Overlay".
                Transform decor = instance.ActiveParent.transform.Find(decorPath[7..]);
                if (decor && decor.TryGetComponent(out Renderer renderer)) view.decor.Add((renderer, renderer.enabled));
            }
            foreach (string path in new[]{"Active/Player/Fog", "Active/Player/Background"})
            {
                Transform plane = instance.ActiveParent.transform.Find(path[7..]);
                // Records the scales so that portrait mode can stretch these planes and restore
                // them later.
                if (plane) view.planes.Add((plane, plane.localScale));
            }
        }
        Current = view;
        // Turns Refresh on whenever either mode is requested, even when the view already existed.
        view.Refresh?.SetEnabled(style || phone);
        // Portrait mode is only used together with styling; phone alone keeps the normal texture
        // and aspect.
        view.Apply(style, style && phone);
        return view;
    }

    void Apply(bool style, bool phone)
    {
        // Toggling the style forces the material pass below even when no geometry changed.
        if (styled != style) { styled = style; dirty = true; }
        if (portrait != phone)
        {
            if (phone)
            {
                // Creates the portrait texture once and reuses it on later switches; Create runs
                // on every switch into portrait mode.
                target ??= new(IPhoneMapScreen.Width, IPhoneMapScreen.MapHeight, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear)
                    {name = "VBR Portrait Native Map", filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp};
                target.Create();
                SourceCamera.targetTexture = target;
                SourceCamera.aspect = 0.54817986f;
                // Keeps the horizontal extent fixed, since orthographicSize times aspect is the
                // half-width, and makes the view taller. With size 10 and aspect 1, the size
                // becomes about 18.24 at this aspect.
                SourceCamera.orthographicSize = originalSize * originalAspect / SourceCamera.aspect;
            }
            else
            {
                SourceCamera.targetTexture = originalTarget;
                SourceCamera.aspect = originalAspect;
                SourceCamera.orthographicSize = originalSize;
            }
            foreach ((Transform transform, Vector3 scale) in planes)
                if (transform) transform.localScale = phone ? Vector3.Scale(scale, new(1f, 1f, 1.25f)) : scale;
            portrait = phone;
        }
        // The material, decor and arrow work below runs only after a style change or a MarkDirty.
        if (!dirty) return;
        // Picks up renderers added since the last scan before applying the current mode to all of
        // them.
        BindRenderers();
        foreach ((Renderer renderer, Material[] original, Material[] replacement) in renderers)
            if (renderer) renderer.sharedMaterials = styled ? replacement : original;
        foreach ((Renderer renderer, bool enabled) in decor)
            if (renderer) renderer.enabled = !styled && enabled;
        if (playerArrow)
        {
            // While styled, the arrow turns red, keeps its original alpha and grows by 15%.
            playerArrow.color = styled ? new(1f, 0.12f, 0.12f, originalPlayerArrowColor.a) : originalPlayerArrowColor;
            playerArrow.transform.localScale = styled ? originalPlayerArrowScale * 1.15f : originalPlayerArrowScale;
        }
        dirty = false;
    }

    /// <summary>
    /// Scans every renderer under the map's parent, inactive ones included, and records a
    /// replacement array for each renderer that has a material whose name TryColor recognises.
    /// </summary>
    void BindRenderers()
    {
        // The map rig contains runtime-created renderers after the initial scan.
        foreach (Renderer renderer in map.transform.parent.GetComponentsInChildren<Renderer>(true))
        {
            // Skips renderers already seen, including ones with no recognised material, so those
            // are never rechecked.
            if (!known.Add(renderer)) continue;
            Material[] original = renderer.sharedMaterials;
            Material[] replacement = null;
            for (int i = 0; i < original.Length; i++)
                if (original[i] && TryColor(original[i].name, out Color color))
                {
                    if (!materials.TryGetValue(original[i], out Material material))
                    {
                        material = new Material(original[i]) {name = "VBR Maps " + original[i].name};
                        if (material.HasProperty("_Color"))
                        {
                            // The clone keeps the source's alpha and takes only the palette's RGB,
                            // while emission gets the palette colour unchanged.
                            color.a = original[i].GetColor("_Color").a;
                            material.SetColor("_Color", color);
                        }
                        if (material.HasProperty("_EmissionColor")) material.SetColor("_EmissionColor", color);
                        materials.Add(original[i], material);
                    }
                    // Copies the array lazily on the first match, so a renderer with no match
                    // allocates nothing and is not listed.
                    replacement ??= (Material[])original.Clone();
                    replacement[i] = material;
                }
            if (replacement != null) renderers.Add((renderer, original, replacement));
        }
    }

    /// <summary>
    /// Returns true only for the five recognised names. In the first three arms the assigned colour
    /// is compared to default, which gives true because each colour is non-zero; the fallback
    /// assigns default and compares it to itself, which gives false.
    /// </summary>
    static bool TryColor(string name, out Color color) => name switch
    {
        "Dirt Finder Map - Background" => (color = new(0.045f, 0.065f, 0.052f)) != default,
        "Dirt Finder Map - Floor" => (color = new(0.22f, 0.29f, 0.25f)) != default,
        "Dirt Finder Map - Room Volume" => (color = new(0.025f, 0.035f, 0.03f)) != default,
        "Dirt Finder Map - Wall" or "Dirt Finder Map - Room Volume Outline" =>
            (color = new(0.67f, 0.75f, 0.69f), true).Item2,
        _ => (color = default) != default
    };

    internal static void MarkDirty(Map instance)
    {
        // Only sets the flag, so the rescan waits until the next Apply.
        if (instance && instance.TryGetComponent(out IPhoneMapView view)) view.dirty = true;
    }

    internal void SyncNativeTarget()
    {
        // Does nothing outside portrait mode or once either texture is gone.
        if (!portrait || !target || !originalTarget) return;
        // Computes the fraction of the portrait image's height that matches the original view.
        // With an original aspect of 1, crop is about 0.548 and the offset about 0.226, so the
        // Blit samples the middle 54.8% vertically and the full width.
        float crop = SourceCamera.aspect / originalAspect;
        var active = RenderTexture.active;
        bool sRGB = GL.sRGBWrite;
        // Blit changes the active render texture, so both it and sRGB writing are restored even if
        // the copy throws.
        try
        {
            GL.sRGBWrite = false;
            Graphics.Blit(target, originalTarget, new Vector2(1f, crop), new Vector2(0f, (1f - crop) * .5f));
        }
        finally
        {
            GL.sRGBWrite = sRGB;
            RenderTexture.active = active;
        }
    }

    void OnDestroy()
    {
        // Puts back every recorded value, checking each target first because Unity objects may
        // already be destroyed.
        Refresh?.SetEnabled(false);
        if (playerArrow)
        {
            playerArrow.color = originalPlayerArrowColor;
            playerArrow.transform.localScale = originalPlayerArrowScale;
        }
        if (SourceCamera)
        {
            SourceCamera.targetTexture = originalTarget;
            SourceCamera.aspect = originalAspect;
            SourceCamera.orthographicSize = originalSize;
        }
        foreach ((Transform transform, Vector3 scale) in planes) if (transform) transform.localScale = scale;
        foreach ((Renderer renderer, bool enabled) in decor) if (renderer) renderer.enabled = enabled;
        foreach ((Renderer renderer, Material[] original, _) in renderers) if (renderer) renderer.sharedMaterials = original;
        // Destroys only the clones made here; the source materials stay with their renderers.
        foreach (Material material in materials.Values) if (material) Destroy(material);
        if (target)
        {
            target.Release();
            Destroy(target);
        }
        if (Current == this) Current = null;
    }

    /// <summary>
    /// Reverts the current view's style and portrait changes through Apply, then destroys the
    /// component, whose OnDestroy restores the rest.
    /// </summary>
    internal static void Dispose()
    {
        if (Current)
        {
            Current.Refresh?.SetEnabled(false);
            Current.Apply(false, false);
            Destroy(Current);
        }
        Current = null;
    }
}
