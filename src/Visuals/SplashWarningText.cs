/*
 * Replaces the three lines of the splash warning notice with fixed parody text. The Awake postfix
 * needs all three text children; the attached component writes the copy at once and again every
 * LateUpdate.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace BribeZa.Visuals;

/// <summary>
/// Rewrites the game's splash warning notice with a parody of its warning copy.
/// </summary>
[HarmonyPatch(typeof(SplashScreenUI), "Awake")]
internal static class SplashWarningText
{
    private static void Postfix(SplashScreenUI __instance)
    {
        RectTransform stock = __instance.warningTransform;
        if (!stock) return;
        TextMeshProUGUI title = stock.Find("Text 1")?.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI subtitle = stock.Find("Text 2")?.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI body = stock.Find("Text 3")?.GetComponent<TextMeshProUGUI>();
        // If any of the three labels is missing, the stock notice stays unchanged.
        if (!title || !subtitle || !body) return;
        stock.gameObject.AddComponent<SplashWarningCopy>().Configure(title, subtitle, body);
        RainbowTextTheme.BindHeading(title);
    }
}

internal sealed class SplashWarningCopy : MonoBehaviour
{
    private TMP_Text heading;
    private TMP_Text subtitle;
    private TMP_Text body;

    internal void Configure(TMP_Text title, TMP_Text subheading, TMP_Text details)
    {
        heading = title;
        subtitle = subheading;
        body = details;
        // Writing at once covers the time before the first LateUpdate runs.
        LateUpdate();
    }

    private void LateUpdate()
    {
        SetText(heading, "KORVANES WARNING");
        SetText(subtitle, "This game is worthy of korvanes glory.");
        SetText(body, "Heretics may experience seizures when exposed to such strong korvane presence. If you are a heretic, banish yourself from this holy temple.");
    }

    private static void SetText(TMP_Text label, string copy)
    {
        // Assigns only on a difference, so unchanged frames do not mark the text for a rebuild.
        if (label && label.text != copy) label.text = copy;
    }
}
