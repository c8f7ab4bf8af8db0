/*
 * Re-skins the game's menus and a few UI flashes through Harmony patches, and adds a helper that
 * builds a reddened, unlit copy of a skin texture. Most patches are postfixes that hand a newly
 * started menu element to a VisualTheme Bind method. The Update patches, the transpilers and the
 * flash prefixes instead recolour values each time the game reads or applies them, and the ones
 * that recolour here check VisualTheme.Enabled on every call. The mouse-coordinate transpiler has
 * nothing to do with colour: it swaps a per-call array allocation for a per-thread scratch array,
 * and it fails the patch unless that allocation is found exactly once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Photon.Pun;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BribeZa.Visuals;

/// <summary>
/// Builds hurt-flash assets from a skin: a tinted texture and an unlit material that shows it. Both
/// methods return new Unity objects that the caller owns and must destroy.
/// </summary>
internal static class MinecraftHurtFlash
{
    internal const float Duration = 0.5f;

    /// <summary>
    /// Each channel is scaled by 0.69803923, red also gets 77 added, and alpha is kept. For
    /// example, white (255,255,255) becomes (77+178=255, 178, 178) and black becomes (77, 0, 0), so
    /// the copy tints toward red and full red stays within byte range. The result uses point
    /// filtering and clamp wrapping, with no mipmaps.
    /// </summary>
    internal static Texture2D CreateSkin(Texture2D skin, string name)
    {
        var pixels = skin.GetPixels32();
        for (int i = 0; i < pixels.Length; i++)
        {
            var p = pixels[i];
            pixels[i] = new Color32((byte)Mathf.RoundToInt(77 + p.r * 0.69803923f),
                (byte)Mathf.RoundToInt(p.g * 0.69803923f), (byte)Mathf.RoundToInt(p.b * 0.69803923f), p.a);
        }
        var replacement = new Texture2D(skin.width, skin.height, TextureFormat.RGBA32, false) { name = name };
        replacement.filterMode = FilterMode.Point; replacement.wrapMode = TextureWrapMode.Clamp;
        // Apply with makeNoLongerReadable set uploads the pixels and drops the CPU copy, so the
        // returned texture can no longer be read with GetPixels.
        replacement.SetPixels32(pixels); replacement.Apply(false, true);
        return replacement;
    }

    // Unity's stock sprite shader is unlit; a missing or unsupported shader throws.
    internal static Material CreateMaterial(Texture2D skin, string name)
    {
        var shader = Shader.Find("Sprites/Default");
        if (shader == null || !shader.isSupported)
            throw new InvalidOperationException("The fullbright hurt shader is unavailable.");
        // The fixed render queue of 2990 is set on this material instance and overrides the
        // shader's own queue.
        return new Material(shader) { name = name, mainTexture = skin, renderQueue = 2990 };
    }
}

[HarmonyPatch]
internal static class ButtonStatePatch
{
    /// <summary>
    /// Harmony patches all three MenuButton state methods with the one transpiler below. If any of
    /// them is missing, MissingMethodException is thrown during patching, so the patch never covers
    /// only some of them.
    /// </summary>
    private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(MenuButton), "ButtonNormal") ?? throw new MissingMethodException(typeof(MenuButton).Name, "ButtonNormal");
        yield return AccessTools.Method(typeof(MenuButton), "ButtonHover") ?? throw new MissingMethodException(typeof(MenuButton).Name, "ButtonHover");
        yield return AccessTools.Method(typeof(MenuButton), "ButtonClicked") ?? throw new MissingMethodException(typeof(MenuButton).Name, "ButtonClicked");
    }

    // Every loaded MenuButton color field is passed through the theme.
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        foreach (var code in instructions)
        {
            yield return code;
            // Each matching ldfld is followed by ldarg.0 and a call, so the stack holds the field
            // value and then the button. VisualTheme.ButtonColor must therefore take those two
            // arguments in that order and return the value that replaces the field read. Only
            // ldfld is matched, so ldflda and stores are left alone and only reads are rewritten.
            if (code.opcode != OpCodes.Ldfld || code.operand is not FieldInfo field ||
                field.DeclaringType != typeof(MenuButton) ||
                !field.Name.StartsWith("color"))
                continue;

            yield return new CodeInstruction(OpCodes.Ldarg_0);
            yield return new CodeInstruction(OpCodes.Call,
                AccessTools.Method(typeof(VisualTheme), nameof(VisualTheme.ButtonColor)));
        }
    }
}

[HarmonyPatch(typeof(MenuBigButton), "Update")]
internal static class BigButtonPatch
{
    /// <summary>
    /// Runs after every Update and, when the theme is on, passes the current colour of both
    /// background images through ThemePalette.Accent. An image that is unassigned is skipped.
    /// </summary>
    private static void Postfix(MenuBigButton __instance)
    {
        if (!VisualTheme.Enabled) return;
        var mainBackground = __instance.mainButtonBG;
        var behindBackground = __instance.behindButtonBG;
        if (mainBackground) mainBackground.color = ThemePalette.Accent(mainBackground.color);
        if (behindBackground) behindBackground.color = ThemePalette.Accent(behindBackground.color);
    }
}

[HarmonyPatch(typeof(MenuTwoOptions), "Start")]
internal static class ToggleThemePatch
{
    private static void Postfix(MenuTwoOptions __instance) => VisualTheme.BindToggle(__instance);
}

[HarmonyPatch(typeof(MenuScrollBox), "Start")]
internal static class ScrollThemePatch
{
    private static void Postfix(MenuScrollBox __instance) => VisualTheme.BindScroll(__instance);
}

[HarmonyPatch(typeof(SemiFunc), "UIMousePosToUIPos", new Type[] { typeof(Vector2) })]
internal static class MouseCoordinatePatch
{
    // A ThreadStatic field is initialised only on the first thread, so the array is created lazily
    // by Corners on each thread that needs it rather than by a field initialiser.
    [ThreadStatic] private static Vector3[] corners;
    private static Vector3[] Corners() => corners ?? (corners = new Vector3[4]);

    // SemiFunc.UIMousePosToUIPos allocates a Vector3[4] on every call. Replace
    // that allocation with a reusable per-thread scratch array.
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var codes = new List<CodeInstruction>(instructions);
        int replaced = 0;
        // The allocation is Ldc_I4_4 followed by Newarr Vector3.
        for (int i = 0; i < codes.Count; i++)
        {
            // Matches the pair Ldc_I4_4, Newarr typeof(Vector3). The Ldc_I4_4 instruction object
            // is reused as the call, so any labels or exception blocks attached to it stay in
            // place, and i++ drops the Newarr. The call leaves a Vector3[] on the stack where
            // newarr would have left one.
            if (i + 1 < codes.Count && codes[i].opcode == OpCodes.Ldc_I4_4 &&
                codes[i + 1].opcode == OpCodes.Newarr &&
                Equals(codes[i + 1].operand, typeof(Vector3)))
            {
                var replacement = codes[i];
                replacement.opcode = OpCodes.Call;
                replacement.operand = AccessTools.Method(typeof(MouseCoordinatePatch), nameof(Corners));
                yield return replacement; i++; replaced++; continue;
            }
            yield return codes[i];
        }
        // This check runs after the last instruction has been yielded. Harmony enumerates the
        // whole sequence, so zero or several matches throw and abort the patch rather than leave a
        // partly rewritten method.
        if (replaced != 1) throw new InvalidOperationException(
            "Mouse coordinate allocation differs from verified v0.5.0; refusing unsafe patch.");
    }
}

[HarmonyPatch(typeof(MenuLoadingGraphics), "Start")]
internal static class LoadingThemePatch
{
    private static void Postfix(MenuLoadingGraphics __instance) => VisualTheme.BindLoading(__instance);
}

[HarmonyPatch(typeof(MenuElementRegion), "Start")]
internal static class RegionThemePatch
{
    /// <summary>
    /// ___regionCode is Harmony's injection of the instance's private regionCode field. Only the
    /// region with code "eu" gets its label replaced and forced left-to-right, and every region,
    /// that one included, is then bound to the theme.
    /// </summary>
    private static void Postfix(MenuElementRegion __instance, string ___regionCode)
    {
        if (___regionCode == "eu" && __instance.textName)
        {
            __instance.textName.text = "Europoor";
            __instance.textName.isRightToLeftText = false;
        }
        VisualTheme.BindRegion(__instance);
    }
}

[HarmonyPatch(typeof(MenuElementLanguage), "Start")]
internal static class LanguageThemePatch
{
    private static void Postfix(MenuElementLanguage __instance) => VisualTheme.BindLanguage(__instance);
}

[HarmonyPatch(typeof(MenuElementSaveFile), "Start")]
internal static class SaveThemePatch
{
    private static void Postfix(MenuElementSaveFile __instance) => VisualTheme.BindSave(__instance);
}

[HarmonyPatch(typeof(MenuElementButtonCosmeticCategory), "Update")]
internal static class CosmeticCategoryThemePatch
{
    /// <summary>
    /// Called with the bgColorMain value right after it is loaded, so that field must be a Color32.
    /// When the theme is on, the value goes through Accent and then SelectionAccent and is cast
    /// back to Color32; otherwise the authored value passes through unchanged.
    /// </summary>
    private static Color32 Background(Color32 authored)
    {
        return VisualTheme.Enabled
            ? (Color32)ThemePalette.SelectionAccent(ThemePalette.Accent(authored))
            : authored;
    }

    /// <summary>
    /// Inserts a call to Background after every read of bgColorMain in Update. Each use of that
    /// field in the method sees the themed colour, while the field itself is never written.
    /// </summary>
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        foreach (var code in instructions)
        {
            yield return code;
            if (code.opcode == OpCodes.Ldfld && code.operand is FieldInfo field &&
                field.DeclaringType == typeof(MenuElementButtonCosmeticCategory) &&
                field.Name == "bgColorMain")
                yield return new CodeInstruction(OpCodes.Call,
                    AccessTools.Method(typeof(CosmeticCategoryThemePatch), nameof(Background)));
        }
    }
}

[HarmonyPatch(typeof(MenuElementCosmeticSection), "Start")]
internal static class CosmeticSectionThemePatch
{
    private static void Postfix(MenuElementCosmeticSection __instance) => VisualTheme.BindSection(__instance);
}

[HarmonyPatch(typeof(MenuPagePassword), "Start")]
internal static class PasswordThemePatch
{
    private static void Postfix(MenuPagePassword __instance) => VisualTheme.BindPassword(__instance);
}

[HarmonyPatch(typeof(ChatUI), "Start")]
internal static class ChatThemePatch
{
    private static void Postfix(ChatUI __instance) => VisualTheme.BindChat(__instance);
}

[HarmonyPatch(typeof(StatsUI), "Start")]
internal static class UpgradeNamesThemePatch
{
    private static void Postfix(StatsUI __instance) => VisualTheme.BindUpgrades(__instance);
}

// Orange or yellow selection flashes take the theme's light colour, except on
// the colour page.
[HarmonyPatch(typeof(MenuSelectionBox), "SetClick")]
internal static class SelectionFlashThemePatch
{
    /// <summary>
    /// Reads AssetManager's colorYellow field by name, so the comparison below uses the exact
    /// yellow the game passes in.
    /// </summary>
    private static readonly AccessTools.FieldRef<AssetManager, Color> Yellow =
        AccessTools.FieldRefAccess<AssetManager, Color>("colorYellow");

    /// <summary>
    /// Runs before SetClick and rewrites its colour argument. Because &amp;&amp; binds tighter than
    /// ||, a colour matches when ThemePalette.IsOrange accepts it, or when an AssetManager instance
    /// exists and the colour equals its yellow exactly. The replacement keeps the incoming alpha.
    /// </summary>
    private static void Prefix(MenuSelectionBox __instance, ref Color color)
    {
        if (!VisualTheme.Enabled || __instance.GetComponentInParent<MenuPageColor>()) return;
        if (ThemePalette.IsOrange(color) ||
            AssetManager.instance && color == Yellow(AssetManager.instance))
            color = ThemePalette.Alpha(ThemePalette.LightColor, color.a);
    }
}

[HarmonyPatch(typeof(ChatManager), "TypeEffect")]
internal static class ChatTypingFlashPatch
{
    private static void Prefix(ref Color _color)
    {
        // Only an exact Color.yellow argument is replaced. Lerp at 0.70 gives 30% of the theme's
        // light colour and 70% white, so a light colour of (0,0,1) becomes (0.7,0.7,1).
        if (VisualTheme.Enabled && _color == Color.yellow)
            _color = Color.Lerp(ThemePalette.LightColor, Color.white, .70f);
    }
}
