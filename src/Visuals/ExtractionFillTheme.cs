/*
 * Attaches itself once to the fill cube of an extraction point's haul bar and, every frame while
 * enabled, either tints a private material copy or puts the shared material back, depending on
 * VisualTheme.Enabled.
 */
using UnityEngine;

namespace BribeZa.Visuals
{
    // Recolours a per-extraction copy of the haul bar fill material with the
    // theme colour, keeping the original alpha, and restores the shared
    // material when the theme is turned off or the component goes away.
    internal sealed class ExtractionFillTheme : MonoBehaviour
    {
        private Renderer target;
        private Material original;
        private Material owned;

        internal static void Bind(ExtractionPoint extraction)
        {
            // Returns without change when the haul bar, its child, or that child's MeshRenderer is
            // missing, or when the component is already there, so repeated calls add at most one.
            Transform fill = extraction.haulBar ? extraction.haulBar.Find("Cube (14)") : null;
            if (!fill || !fill.TryGetComponent(out MeshRenderer renderer)
                || renderer.GetComponent<ExtractionFillTheme>())
            {
                return;
            }
            ExtractionFillTheme theme = renderer.gameObject.AddComponent<ExtractionFillTheme>();
            theme.target = renderer;
            theme.original = renderer.sharedMaterial;
        }

        private void LateUpdate()
        {
            if (!target || !original)
            {
                return;
            }
            if (!VisualTheme.Enabled)
            {
                Restore();
                return;
            }
            // The copy is made once and reused until Restore destroys it; the colour is set every
            // frame so palette changes show at once.
            if (!owned)
            {
                owned = new Material(original)
                {
                    name = original.name + " (VBR Extraction Fill)"
                };
                target.sharedMaterial = owned;
            }
            owned.SetColor("_Color", ThemePalette.Alpha(
                ThemePalette.MainColor, original.color.a));
        }

        internal void Restore()
        {
            // The original is put back only if the renderer still uses the copy, so a material set
            // elsewhere in the meantime is left alone.
            if (target && owned && target.sharedMaterial == owned)
            {
                target.sharedMaterial = original;
            }
            if (owned)
            {
                Destroy(owned);
            }
            owned = null;
        }

        private void OnDisable() { Restore(); }
        private void OnDestroy() { Restore(); }
    }
}
