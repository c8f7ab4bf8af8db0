/*
 * Harmony postfixes attach theme components when loading screens, spectator lists, cart screens
 * and extraction points start. RainbowTextTheme decides each LateUpdate whether its text
 * qualifies. When it does, it swaps an orange face material for a white copy and repaints vertex
 * colors as a hue sweep that scrolls over unscaled time. Its OnPreRenderText hook repaints
 * whenever the text mesh is rebuilt. Restore undoes the material swap and rebuilds the mesh.
 * SpectatorLabelTheme keeps its label at a fixed string and puts the last game text back on
 * destroy.
 */
using HarmonyLib;
using Photon.Pun;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BribeZa.Visuals;

[HarmonyPatch(typeof(LoadingUI), "Start")] internal static class LevelThemePatch { private static void Postfix(LoadingUI __instance) => VisualTheme.BindLevel(__instance); }
[HarmonyPatch(typeof(SemiUI), "Start")]
internal static class SpectatorThemePatch
{
    private static void Postfix(SemiUI __instance)
    {
        // Among SemiUI instances, only the spectate list is themed.
        if (__instance is MenuSpectateList list) VisualTheme.BindSpectators(list);
    }
}

/// <summary>Applies custom money and fill surfaces as soon as their screen panels initialize.</summary>
[HarmonyPatch(typeof(PhysGrabCart), "Start")]
internal static class CartMoneyThemePatch { private static void Postfix(PhysGrabCart __instance) => RainbowTextTheme.Bind(__instance.valueScreen ? __instance.valueScreen.displayText : null); }
[HarmonyPatch(typeof(ExtractionPoint), "Start")]
internal static class ExtractionMoneyThemePatch { private static void Postfix(ExtractionPoint __instance) { RainbowTextTheme.Bind(__instance.haulGoalScreen); ExtractionFillTheme.Bind(__instance); } }

/// <summary>Applies rainbow coloring to money and heading text during their draw pass.</summary>
internal sealed class RainbowTextTheme : MonoBehaviour
{
    /// <summary>
    /// Link ID matched against &lt;link&gt; tags; in truck sender mode only those ranges are
    /// painted.
    /// </summary>
    internal const string TruckSenderLink = "VBR_TRUCK_SENDER";
    private TMP_Text text;
    private Color original;
    private bool rainbow, heading, truckSender;
    private MenuButton button;
    private Material originalMaterial, ownedMaterial;

    internal static void Bind(TMP_Text target)
    {
        // One theme per text; a second Bind keeps the color and material captured the first time.
        if (!target || target.GetComponent<RainbowTextTheme>()) return;
        var theme = target.gameObject.AddComponent<RainbowTextTheme>();
        theme.text = target; theme.original = target.color; theme.originalMaterial = target.fontSharedMaterial;
        target.OnPreRenderText += theme.Paint;
    }

    internal static void BindCustomize(TMP_Text target, MenuButton owner) { Bind(target); target.GetComponent<RainbowTextTheme>().button = owner; }
    internal static void BindHeading(TMP_Text target)
    {
        if (!target) return;
        Bind(target);
        target.GetComponent<RainbowTextTheme>().heading = true;
    }

    internal static void BindTruckSender(TMP_Text target)
    {
        if (!target) return;
        Bind(target);
        target.GetComponent<RainbowTextTheme>().truckSender = true;
    }

    private void LateUpdate()
    {
        if (!text) return;
        // Sender and heading text always qualify, and button text while its button is not
        // disabled. Other text qualifies only while it contains "$" and still has the color
        // captured at Bind.
        var eligible = truckSender || heading || (button ? !VisualTheme.IsDisabled(button) : text.text.Contains("$") && text.color == original);
        if (!VisualTheme.Enabled || !eligible) { Restore(); return; }
        rainbow = true;
        // The white copy is made once, and only for an orange face. TextMeshPro multiplies vertex
        // colors by the face color, so an orange face would tint every hue.
        if (!truckSender && !ownedMaterial && originalMaterial && ThemePalette.IsOrange(originalMaterial.GetColor(ShaderUtilities.ID_FaceColor)))
        {
            ownedMaterial = new Material(originalMaterial) { name = originalMaterial.name + " (VBR Rainbow)" };
            ownedMaterial.SetColor(ShaderUtilities.ID_FaceColor, Color.white);
            text.fontSharedMaterial = ownedMaterial;
        }
        // Rebuilds first if the text changed so textInfo matches, then uploads only the colors.
        if (text.havePropertiesChanged) text.ForceMeshUpdate();
        Paint(text.textInfo);
        text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }

    private void Paint(TMP_TextInfo info)
    {
        if (!rainbow) return;
        if (truckSender)
        {
            for (var i = 0; i < info.linkCount; i++)
            {
                var link = info.linkInfo[i];
                // The painted character range is [first, first + length).
                if (link.GetLinkID() == TruckSenderLink) PaintRange(info, link.linkTextfirstCharacterIndex, link.linkTextfirstCharacterIndex + link.linkTextLength);
            }
            return;
        }
        PaintRange(info, 0, info.characterCount);
    }

    private static void PaintRange(TMP_TextInfo info, int start, int end)
    {
        end = Mathf.Min(end, info.characterCount);
        // Normalize across the visible glyph extent.
        var left = float.PositiveInfinity;
        var right = float.NegativeInfinity;
        for (var i = start; i < end; i++)
        {
            var character = info.characterInfo[i];
            if (!character.isVisible) continue;
            left = Mathf.Min(left, character.bottomLeft.x);
            right = Mathf.Max(right, character.topRight.x);
        }
        // With no visible glyph, or zero width, colors are left alone, which also avoids dividing
        // by zero.
        if (right <= left) return;
        for (var i = start; i < end; i++)
        {
            var character = info.characterInfo[i];
            if (!character.isVisible) continue;
            var mesh = info.meshInfo[character.materialReferenceIndex];
            for (var v = 0; v < 4; v++)
            {
                var vertex = character.vertexIndex + v;
                // Hue is the position across the width × 0.45 minus time × 0.25, wrapped to 0–1. A
                // line therefore spans under half the wheel, and the sweep cycles every 4 s.
                // Example: at time 0 the left edge is hue 0 and the right edge 0.45; each vertex
                // keeps its own alpha.
                var color = (Color32)Color.HSVToRGB(Mathf.Repeat((mesh.vertices[vertex].x - left) / (right - left) * 0.45f - Time.unscaledTime * 0.25f, 1f), 1f, 1f);
                color.a = mesh.colors32[vertex].a;
                mesh.colors32[vertex] = color;
            }
        }
    }

    internal void Restore()
    {
        if (!text) return;
        var wasRainbow = rainbow; rainbow = false;
        if (ownedMaterial && text.fontSharedMaterial == ownedMaterial) text.fontSharedMaterial = originalMaterial;
        // The copy is destroyed even if the text has since switched to another material.
        if (ownedMaterial) Destroy(ownedMaterial); ownedMaterial = null;
        // The mesh is rebuilt only if it was painted, which regenerates the original vertex
        // colors.
        if (wasRainbow) text.ForceMeshUpdate();
    }

    private void OnDisable()
    {
        Restore();
    }

    private void OnDestroy()
    {
        if (text) text.OnPreRenderText -= Paint;
        Restore();
    }
}

internal sealed class SpectatorLabelTheme : MonoBehaviour
{
    private TMP_Text text;
    private string original = "";
    private void Awake() { text = GetComponent<TMP_Text>(); original = text.text; }
    private void LateUpdate()
    {
        // Whenever the game writes new text, it is saved as the original before being replaced.
        if (text.text == "THE GOONER JAIL:") return;
        original = text.text;
        text.text = "THE GOONER JAIL:";
    }
    private void OnDestroy() { if (text && text.text == "THE GOONER JAIL:") text.text = original; }
}
