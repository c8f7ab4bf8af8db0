/*
 * After a discovery graphic starts in the Discover state, each of its four corner images and its
 * middle image gets a configured GraphicTheme component.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace BribeZa.Visuals
{
    [HarmonyPatch(typeof(ValuableDiscoverGraphic), "Start")]
    internal static class ValuableDiscoveryTheme
    {
        private static void Postfix(ValuableDiscoverGraphic __instance, ValuableDiscoverGraphic.State ___state)
        {
            if (___state != ValuableDiscoverGraphic.State.Discover) return;
            Bind(__instance.topLeft);
            Bind(__instance.topRight);
            Bind(__instance.botLeft);
            Bind(__instance.botRight);
            Bind(__instance.middle);
        }

        private static void Bind(RectTransform target)
        {
            if (!target || !target.TryGetComponent<Image>(out var image)) return;
            // Reuses an existing GraphicTheme so repeated Start calls don't stack components. A
            // missing target or image is skipped.
            var theme = image.GetComponent<GraphicTheme>() ?? image.gameObject.AddComponent<GraphicTheme>();
            theme.Configure(image, false, false, false, false, true);
        }
    }
}
