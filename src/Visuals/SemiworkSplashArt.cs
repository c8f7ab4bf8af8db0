/*
 * Swaps the splash screen's Semiwork RawImage for a PNG loaded from the mod folder and puts the
 * stock image back when the component is destroyed. The Awake postfix attaches the component only
 * when the Logo setting is on and a RawImage is present; Configure loads the texture, snapshots
 * the image and resizes its rect, and OnDestroy undoes both.
 */
using System.IO;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace BribeZa.Visuals;

/// <summary>
/// Replaces the Semiwork splash supplied by the game with a bundled image,
/// sized to fit the stock element's rect, and restores the stock image on destroy.
/// </summary>
[HarmonyPatch(typeof(SplashScreenUI), "Awake")]
internal static class SemiworkSplashArtPatch
{
    private static void Postfix(SplashScreenUI __instance)
    {
        RectTransform semiwork = __instance.semiworkTransform;
        if (!Plugin.Instance.Logo.Value || !semiwork
            || !semiwork.TryGetComponent(out RawImage image)) return;
        semiwork.gameObject.AddComponent<SemiworkSplashArt>().Configure(image);
    }
}

internal sealed class SemiworkSplashArt : MonoBehaviour
{
    private RawImage image;
    private Texture original;
    private Texture2D replacement;
    private Vector2 originalSize;
    private Rect originalUv;
    private Color originalColor;

    internal void Configure(RawImage target)
    {
        RectTransform rect = target.rectTransform;
        Vector2 slot = rect.rect.size;
        // A zero-size slot would give a zero scale, so nothing is loaded.
        if (slot.x <= 0f || slot.y <= 0f) return;
        try
        {
            replacement = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            string path = Path.Combine(Plugin.Instance.ModDirectory, "textures", "semiwork_splash.png");
            if (!replacement.LoadImage(File.ReadAllBytes(path), true))
                throw new InvalidDataException("PNG decoding failed");
            replacement.name = "VBR/semiwork_splash.png";
            replacement.wrapMode = TextureWrapMode.Clamp;
        }
        catch (System.Exception exception)
        {
            // On failure the image is left untouched and the partly made texture freed.
            if (replacement) Destroy(replacement);
            replacement = null;
            Plugin.Instance.Warn("Semiwork splash image unavailable: " + exception.Message);
            return;
        }
        image = target;
        original = image.texture;
        originalSize = rect.sizeDelta;
        originalUv = image.uvRect;
        originalColor = image.color;
        // Fits the aspect inside the slot, then enlarges 1.5 times: a 400×200 slot and a 1000×500
        // image give 0.4 × 1.5 = 0.6, so 600×300.
        float scale = 1.5f * Mathf.Min(slot.x / replacement.width, slot.y / replacement.height);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, replacement.width * scale);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, replacement.height * scale);
        image.texture = replacement;
        image.uvRect = new Rect(0f, 0f, 1f, 1f);
        // White keeps the texture's own colours while preserving the stock alpha.
        image.color = new Color(1f, 1f, 1f, originalColor.a);
    }

    private void OnDestroy()
    {
        // Restores only if the image still shows this texture, so a later change by other code is
        // kept.
        if (image && image.texture == replacement)
        {
            image.texture = original;
            image.rectTransform.sizeDelta = originalSize;
            image.uvRect = originalUv;
            image.color = originalColor;
        }
        if (replacement) Destroy(replacement);
    }

}
