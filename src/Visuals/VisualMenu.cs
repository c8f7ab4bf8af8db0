/*
 * Harmony postfixes hand each menu element to VisualTheme once its Start or Awake has run. Pages
 * are queued, while buttons, sliders, keybind buttons, cosmetic popup toolbars, text inputs and
 * the cursor go to the matching Bind method.
 */
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

[HarmonyPatch(typeof(MenuPage), "Start")]
static class PagePatch
{
    static void Postfix(MenuPage __instance) => VisualTheme.Queue(__instance);
}

/// <summary>
/// Buttons are bound after Awake, unlike the other elements, which are handled after Start.
/// </summary>
[HarmonyPatch(typeof(MenuButton), "Awake")]
static class ButtonPatch
{
    static void Postfix(MenuButton __instance) => VisualTheme.BindButton(__instance);
}

[HarmonyPatch(typeof(MenuSlider), "Start")]
static class SliderPatch
{
    static void Postfix(MenuSlider __instance) => VisualTheme.BindSlider(__instance);
}

[HarmonyPatch(typeof(MenuBigButton), "Start")]
static class KeybindThemePatch
{
    static void Postfix(MenuBigButton __instance) => VisualTheme.BindKeybind(__instance);
}

[HarmonyPatch(typeof(MenuElementCosmeticButtonPopup), "Start")]
static class CosmeticToolbarThemePatch
{
    static void Postfix(MenuElementCosmeticButtonPopup __instance) => VisualTheme.BindCosmeticToolbar(__instance);
}

[HarmonyPatch(typeof(MenuTextInput), "Start")]
static class InputPatch
{
    static void Postfix(MenuTextInput __instance) => VisualTheme.BindInput(__instance);
}

[HarmonyPatch(typeof(MenuCursor), "Start")]
static class CursorPatch
{
    static void Postfix(MenuCursor __instance) => VisualTheme.BindCursor(__instance);
}
