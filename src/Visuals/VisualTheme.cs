/*
 * Recolors the game's menu and HUD graphics from a loaded palette. It attaches small per-object
 * components that swap each element's authored color for a themed one every frame, and can put the
 * authored color back. Bootstrap loads the palette, then scans the scene, including inactive
 * objects, and binds known UI parts. Each menu page gets a PageTheme, which binds the page's
 * contents one frame after it starts and again whenever its children change. BindGraphic reuses an
 * existing GraphicTheme, so a graphic bound by several binders keeps every role it was given.
 * RestoreAll walks the live theme components and reverts them. LogoTheme swaps the logo texture
 * while its setting is on.
 */
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BribeZa.Visuals;

internal static class VisualTheme
{
    /// <summary>
    /// This is read on every call, so toggling the setting takes effect on the next LateUpdate of
    /// each theme component without any rebinding.
    /// </summary>
    internal static bool Enabled => Plugin.Instance.Theme.Value;
    /// <summary>
    /// The weak table keys on the button without keeping it alive. A button is in the table only
    /// after BindButton passed its guards, and ButtonColor uses that presence to decide whether to
    /// theme it.
    /// </summary>
    private static readonly ConditionalWeakTable<MenuButton, ButtonRole> Buttons = new();
    /// <summary>
    /// Harmony field refs read MenuButton's private "disabled" and "buttonText" fields by name.
    /// </summary>
    private static readonly AccessTools.FieldRef<MenuButton, bool> Disabled = AccessTools.FieldRefAccess<MenuButton, bool>("disabled");
    private static readonly AccessTools.FieldRef<MenuButton, TextMeshProUGUI> ButtonText = AccessTools.FieldRefAccess<MenuButton, TextMeshProUGUI>("buttonText");

    /// <summary>
    /// The palette is loaded before anything is bound, so theme components find colors ready on
    /// their first LateUpdate. Passing true to FindObjectsOfType includes inactive objects, so
    /// hidden pages and HUD parts are bound too.
    /// </summary>
    internal static void Bootstrap()
    {
        ThemePalette.Load(Plugin.Instance.ModDirectory);
        // Pages only receive a PageTheme here; their child elements are bound a frame later
        // through BindPage.
        foreach (MenuPage page in UnityEngine.Object.FindObjectsOfType<MenuPage>(true)) Queue(page);
        foreach (MenuCursor cursor in UnityEngine.Object.FindObjectsOfType<MenuCursor>(true)) BindCursor(cursor);
        foreach (ChatUI chat in UnityEngine.Object.FindObjectsOfType<ChatUI>(true)) BindChat(chat);
        foreach (LoadingUI loading in UnityEngine.Object.FindObjectsOfType<LoadingUI>(true))
            BindLevel(loading);
        foreach (StatsUI stats in UnityEngine.Object.FindObjectsOfType<StatsUI>(true))
            BindUpgrades(stats);
        foreach (TruckScreenText truck in UnityEngine.Object.FindObjectsOfType<TruckScreenText>(true))
            RainbowTextTheme.BindTruckSender(truck.textMesh);
        foreach (MenuSpectateList list in UnityEngine.Object.FindObjectsOfType<MenuSpectateList>(true))
            BindSpectators(list);
        foreach (PhysGrabCart cart in UnityEngine.Object.FindObjectsOfType<PhysGrabCart>(true))
            RainbowTextTheme.Bind(cart.valueScreen ? cart.valueScreen.displayText : null);
        foreach (ExtractionPoint extraction in UnityEngine.Object.FindObjectsOfType<ExtractionPoint>(true))
        {
            RainbowTextTheme.Bind(extraction.haulGoalScreen);
            ExtractionFillTheme.Bind(extraction);
        }
        // The two checks run independently. A HUD cursor texture gets a plain non-primary theme,
        // and an image named "Logo" carrying the shadow logo texture gets a LogoTheme.
        foreach (RawImage raw in UnityEngine.Object.FindObjectsOfType<RawImage>(true))
        {
            if (raw.texture && raw.texture.name == "cursor" && HasAncestor(raw.transform, "HUD"))
                BindGraphic(raw, false);
            if (raw.name.Equals("Logo", System.StringComparison.OrdinalIgnoreCase) && raw.texture
                && raw.texture.name == "repo_logo_shadow_alpha" && HasAncestor(raw.transform, "HUD"))
                BindLogo(raw);
        }
        // Only version labels under a "HUD" ancestor are themed, and they count as primary text.
        foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>(true))
        {
            if (text.name == "Version" || text.name == "Version Text")
                if (HasAncestor(text.transform, "HUD")) BindGraphic(text, true);
        }
    }
    /// <summary>
    /// The walk starts at the transform itself, so its own name counts. Unity's bool conversion
    /// ends the loop once a root's null parent is reached.
    /// </summary>
    private static bool HasAncestor(Transform transform, string name)
    {
        for (Transform current = transform; current; current = current.parent)
            if (current.name == name) return true;
        return false;
    }
    /// <summary>
    /// Returns early when a PageTheme is already present, so repeated calls add at most one per
    /// page.
    /// </summary>
    internal static void Queue(MenuPage page)
    {
        if (!page || page.GetComponent<PageTheme>()) return;
        page.gameObject.AddComponent<PageTheme>();
    }

    /// <summary>
    /// This runs again every time a page's children change, so each binder it calls must tolerate
    /// rebinding. BindGraphic reuses an existing GraphicTheme, and the logo and chat binders check
    /// for their component before adding one.
    /// </summary>
    internal static void BindPage(MenuPage page)
    {
        if (!page) return;
        if (page.menuHeader) BindGraphic(page.menuHeader, true);
        foreach (MenuButton button in page.GetComponentsInChildren<MenuButton>(true)) BindButton(button);
        foreach (MenuSlider slider in page.GetComponentsInChildren<MenuSlider>(true)) BindSlider(slider);
        foreach (MenuBigButton keybind in page.GetComponentsInChildren<MenuBigButton>(true)) BindKeybind(keybind);
        foreach (MenuTextInput input in page.GetComponentsInChildren<MenuTextInput>(true)) BindInput(input);
        BindSettingHeadings(page);
        foreach (MenuTwoOptions toggle in page.GetComponentsInChildren<MenuTwoOptions>(true)) BindToggle(toggle);
        foreach (MenuScrollBox scroll in page.GetComponentsInChildren<MenuScrollBox>(true)) BindScroll(scroll);
        MenuPageCosmetics cosmetics = page.GetComponent<MenuPageCosmetics>();
        // The divider and toolbar bindings apply only on the cosmetics page.
        if (cosmetics)
        {
            BindSelectionGraphic(cosmetics.topDivider);
            BindSelectionGraphic(page.transform.Find("DividerBottom"));
            foreach (MenuElementCosmeticButtonPopup popup in page.GetComponentsInChildren<MenuElementCosmeticButtonPopup>(true))
                BindCosmeticToolbar(popup);
        }
        foreach (MenuLoadingGraphics loading in page.GetComponentsInChildren<MenuLoadingGraphics>(true)) BindLoading(loading);
        foreach (MenuElementRegion region in page.GetComponentsInChildren<MenuElementRegion>(true)) BindRegion(region);
        foreach (MenuElementLanguage language in page.GetComponentsInChildren<MenuElementLanguage>(true)) BindLanguage(language);
        foreach (MenuElementSaveFile save in page.GetComponentsInChildren<MenuElementSaveFile>(true)) BindSave(save);
        foreach (MenuElementCosmeticSection section in page.GetComponentsInChildren<MenuElementCosmeticSection>(true)) BindSection(section);
        MenuPagePassword password = page.GetComponent<MenuPagePassword>();
        if (password) BindPassword(password);
        MenuPageSaves saves = page.GetComponent<MenuPageSaves>();
        if (saves)
        {
            if (saves.gameModeHeader) BindGraphic(saves.gameModeHeader, true);
            if (saves.saveFileHeader) BindGraphic(saves.saveFileHeader, true);
            if (saves.saveInfoDefault)
            {
                TMP_Text text = saves.saveInfoDefault.GetComponentInChildren<TMP_Text>(true);
                if (text) BindGraphic(text, true);
            }
        }
        // The build name and logo are found by fixed child paths under the main page's left panel.
        // A path that is absent is simply skipped.
        MenuPageMain main = page.GetComponent<MenuPageMain>();
        if (main) RainbowTextTheme.BindHeading(main.marketingTitleText);
        if (main && main.rectTransformLeft)
        {
            Transform build = main.rectTransformLeft.Find("Header/Build Name");
            if (build && build.TryGetComponent(out TMP_Text text)) BindGraphic(text, true);
            Transform logo = main.rectTransformLeft.Find("Header/Logo");
            if (logo && logo.TryGetComponent(out RawImage raw) && raw.texture
                && raw.texture.name == "repo_logo_shadow_alpha") BindLogo(raw);
        }
    }

    /// <summary>
    /// Buttons that carry their own MenuButtonColor, or sit outside any MenuPage, are left alone.
    /// The Back role is a case-insensitive name match, so "Menu Button - Back" gets true. The role
    /// is recorded even when the button has no text. Customize buttons on the main, escape and
    /// lobby pages, and the cosmetics Confirm button, get rainbow text. Every other button's text
    /// gets a GraphicTheme flagged as a button.
    /// </summary>
    internal static void BindButton(MenuButton button)
    {
        if (!button || button.GetComponent<MenuButtonColor>() || !button.GetComponentInParent<MenuPage>()) return;
        Buttons.GetOrCreateValue(button).Back = button.name.IndexOf("Back", System.StringComparison.OrdinalIgnoreCase) >= 0;
        TextMeshProUGUI text = ButtonText(button);
        if (!text) return;
        MenuPage page = button.GetComponentInParent<MenuPage>();
        MenuPageMain main = page.GetComponent<MenuPageMain>();
        MenuPageEsc esc = page.GetComponent<MenuPageEsc>();
        MenuPageLobby lobby = page.GetComponent<MenuPageLobby>();
        MenuPageCosmetics cosmetics = page.GetComponent<MenuPageCosmetics>();
        if ((main && main.customizeButton == button) || (esc && esc.customizeButton == button)
            || (lobby && lobby.customizeButton == button) || (cosmetics && button.gameObject.name == "Menu Button - Confirm"))
            RainbowTextTheme.BindCustomize(text, button);
        else BindGraphic(text, false, true);
    }

    internal static bool IsDisabled(MenuButton button) => Disabled(button);

    /// <summary>
    /// Returns the authored color unchanged when the button has its own color component, the theme
    /// is off, the button was never bound, or it is disabled. Otherwise a palette accent wins if it
    /// differs from the authored color. For buttons without custom colors, mid-grey (each channel
    /// within .01 of .5, e.g. 0.505) becomes LightColor for Back buttons and MainColor for the
    /// rest, while near-white (each channel above .98) becomes LightColor. Alpha is kept in both
    /// cases.
    /// </summary>
    internal static Color ButtonColor(Color authored, MenuButton button)
    {
        if (button.GetComponent<MenuButtonColor>() || !Enabled || !Buttons.TryGetValue(button, out ButtonRole role) || Disabled(button)) return authored;
        Color accent = ThemePalette.Accent(authored);
        if (accent != authored) return accent;
        if (!button.customColors)
        {
            if (Mathf.Abs(authored.r - .5f) < .01f && Mathf.Abs(authored.g - .5f) < .01f && Mathf.Abs(authored.b - .5f) < .01f)
                return ThemePalette.Alpha(role.Back ? ThemePalette.LightColor : ThemePalette.MainColor, authored.a);
            if (authored.r > .98f && authored.g > .98f && authored.b > .98f) return ThemePalette.Alpha(ThemePalette.LightColor, authored.a);
        }
        return authored;
    }

    /// <summary>
    /// Segment texts and the big setting labels are bound, and the bars and pointer get control
    /// themes. The two slider background pieces found by fixed child names get the selection accent
    /// instead.
    /// </summary>
    internal static void BindSlider(MenuSlider slider)
    {
        if (!slider || !slider.GetComponentInParent<MenuPage>()) return;
        if (slider.segmentText) BindGraphic(slider.segmentText, false);
        if (slider.segmentMaskText) BindGraphic(slider.segmentMaskText, false);
        foreach (MenuBigSettingText part in slider.GetComponentsInChildren<MenuBigSettingText>(true))
            if (part.TryGetComponent(out TMP_Text text)) BindGraphic(text, true);
        BindControlGraphic(slider.settingsBar);
        if (slider.sliderBG)
        {
            BindSelectionGraphic(slider.sliderBG.Find("RawImage (3)"));
            BindSelectionGraphic(slider.sliderBG.Find("RawImage (1)"));
        }
        if (slider.settingsBar) BindControlGraphic(slider.settingsBar.Find("RawImage"));
        BindControlGraphic(slider.barPointer);
        BindControlGraphic(slider.barSize);
        BindControlGraphic(slider.extraBar);
        if (slider.extraBar) BindControlGraphic(slider.extraBar.Find("RawImage (1)"));
        // On a microphone slider, the live level bar is themed as well.
        if (slider.TryGetComponent(out MenuSliderMicrophone microphone) && microphone.micLevelBar) BindGraphic(microphone.micLevelBar, false);
    }

    /// <summary>
    /// Every Graphic under the root is bound as non-primary, including the root itself and inactive
    /// children.
    /// </summary>
    private static void BindOwnedGraphic(Transform root)
    {
        if (!root) return;
        foreach (Graphic graphic in root.GetComponentsInChildren<Graphic>(true)) BindGraphic(graphic, false);
    }

    /// <summary>
    /// This is called only from BindPage, with toggles found under that page.
    /// </summary>
    internal static void BindToggle(MenuTwoOptions toggle)
    {
        BindOwnedGraphic(toggle.optionsBoxBehind);
        BindSelectionGraphic(toggle.optionsBox);
        BindSelectionGraphic(toggle.transform.Find("RawImage"));
        BindSelectionGraphic(toggle.transform.Find("SliderBG/RawImage (3)"));
    }

    /// <summary>
    /// Every graphic in the scrollbar is bound with the selection flag, so GraphicTheme runs it
    /// through SelectionAccent.
    /// </summary>
    internal static void BindScroll(MenuScrollBox scroll)
    {
        if (!scroll.GetComponentInParent<MenuPage>()) return;
        if (scroll.scrollBar)
        {
            foreach (Graphic graphic in scroll.scrollBar.GetComponentsInChildren<Graphic>(true))
                BindGraphic(graphic, false, false, true);
        }
        BindSelectionGraphic(scroll.scrollHandle);
    }
    internal static void BindKeybind(MenuBigButton keybind)
    {
        if (!keybind.GetComponentInParent<MenuPage>()) return;
        // These are fixed child paths. Any that do not exist are skipped by BindSelectionGraphic's
        // null check.
        string[] paths = { "Main Bg/RawImage (3)", "Main Bg/RawImage (6)", "Main Bg/RawImage (1)" };
        foreach (string path in paths) BindSelectionGraphic(keybind.transform.Find(path));
    }
    internal static void BindCosmeticToolbar(MenuElementCosmeticButtonPopup popup)
    {
        // Applies only inside the cosmetics page. Dropdown options that carry their own
        // MenuButtonColor keep their colors.
        if (!popup.GetComponentInParent<MenuPageCosmetics>()) return;
        if (popup.mainBgObj) BindSelectionGraphic(popup.mainBgObj.transform);
        if (popup.toggleButton) BindSelectionGraphic(popup.toggleButton.transform.Find("Background"));
        if (popup.dropdownObj) BindSelectionGraphic(popup.dropdownObj.transform.Find("PopupBg"));
        if (popup.dropdownObj)
        {
            foreach (MenuButton option in popup.dropdownObj.GetComponentsInChildren<MenuButton>(true))
                if (option && !option.GetComponent<MenuButtonColor>())
                    BindSelectionGraphic(option.transform.Find("Animation/Background"));
        }
    }
    internal static void BindLoading(MenuLoadingGraphics loading)
    {
        BindOwnedGraphic(loading.loadingCircle);
        BindOwnedGraphic(loading.loadingHourglass);
    }
    internal static void BindRegion(MenuElementRegion region)
    {
        if (region.textName) BindGraphic(region.textName, true);
    }
    internal static void BindLanguage(MenuElementLanguage language)
    {
        if (language.textName) BindGraphic(language.textName, true);
        if (language.border) BindGraphic(language.border, false, false, true);
        if (language.background) BindGraphic(language.background, false, false, true);
    }
    internal static void BindSave(MenuElementSaveFile save)
    {
        if (save.saveFileHeader) BindGraphic(save.saveFileHeader, true);
    }
    /// <summary>
    /// Headings are themed only on the controls and gamepad settings pages. Each is found under the
    /// scroll box by its section name.
    /// </summary>
    private static void BindSettingHeadings(MenuPage page)
    {
        if (!page.GetComponent<MenuPageSettingsControls>() && !page.GetComponent<MenuPageSettingsGamepad>()) return;
        string[] names = { "Header Movement", "Header Grabbing", "Header UI", "Header Other", "Header Vehicle",
            "Header Player Expressions", "Debug Keybinds/Header Debug" };
        foreach (string name in names)
        {
            Transform heading = page.transform.Find("Scroll Box/Mask/Scroller/" + name + "/Text (TMP)");
            if (heading && heading.TryGetComponent(out TMP_Text text)) BindGraphic(text, true);
        }
    }
    internal static void BindSection(MenuElementCosmeticSection section)
    {
        if (section.headerText) BindGraphic(section.headerText, true);
    }
    internal static void BindPassword(MenuPagePassword password)
    {
        if (password.passwordInput) BindOwnedGraphic(password.passwordInput.transform);
        BindControlGraphic(password.transform.Find("Underline"));
        BindControlGraphic(password.transform.Find("Panel"));
        if (password.showImage) BindGraphic(password.showImage, false);
        if (password.showUI) BindOwnedGraphic(password.showUI.transform);
        if (password.copyUI) BindOwnedGraphic(password.copyUI.transform);
    }
    /// <summary>
    /// The chat prefix is primary text, and the ChatLabelTheme is added and configured only once
    /// per chat.
    /// </summary>
    internal static void BindChat(ChatUI chat)
    {
        if (!chat.chatPrefixText) return;
        BindGraphic(chat.chatPrefixText, true);
        if (!chat.GetComponent<ChatLabelTheme>()) chat.gameObject.AddComponent<ChatLabelTheme>().Configure(chat);
    }
    internal static void BindInput(MenuTextInput input)
    {
        if (!input || !input.GetComponentInParent<MenuPage>()) return;
        if (input.textMain) BindGraphic(input.textMain, false);
        if (input.textCursor) BindGraphic(input.textCursor, false);
    }
    internal static void BindCursor(MenuCursor cursor)
    {
        if (!cursor) return;
        foreach (RawImage raw in cursor.GetComponentsInChildren<RawImage>(true))
            if (raw.texture && raw.texture.name == "cursor") BindGraphic(raw, false);
    }
    /// <summary>
    /// Control and selection bindings differ only in the selection flag passed to BindGraphic.
    /// </summary>
    private static void BindControlGraphic(Transform target)
    {
        if (target && target.TryGetComponent(out Graphic graphic)) BindGraphic(graphic, false);
    }
    private static void BindSelectionGraphic(Transform target)
    {
        if (target && target.TryGetComponent(out Graphic graphic)) BindGraphic(graphic, false, false, true);
    }
    /// <summary>
    /// Graphics under a MenuButtonColor, player head or cosmetic highlight are skipped, which
    /// leaves those colors alone. Reusing an existing GraphicTheme lets later binds add roles
    /// rather than reset them.
    /// </summary>
    private static void BindGraphic(Graphic graphic, bool primary, bool button = false, bool selection = false)
    {
        if (graphic.GetComponentInParent<MenuButtonColor>() || graphic.GetComponentInParent<MenuPlayerHead>()
            || graphic.GetComponentInParent<MenuElementCosmeticHighlight>()) return;
        GraphicTheme theme = graphic.GetComponent<GraphicTheme>() ?? graphic.gameObject.AddComponent<GraphicTheme>();
        theme.Configure(graphic, primary, button, selection);
    }
    private static void BindLogo(RawImage raw)
    {
        if (!raw.GetComponent<LogoTheme>()) raw.gameObject.AddComponent<LogoTheme>().Configure(raw);
    }
    /// <summary>
    /// Only the palette is reloaded. Running theme components pick up the new colors on their next
    /// LateUpdate, because they read ThemePalette every frame.
    /// </summary>
    internal static void Refresh()
    {
        ThemePalette.Load(Plugin.Instance.ModDirectory);
    }

    internal static void BindLevel(LoadingUI loading)
    {
        if (loading.levelNumberText) BindGraphic(loading.levelNumberText, true);
    }

    /// <summary>
    /// The StatsUI's own text is primary. The "Upgrades Header" child is configured with the purple
    /// flag, so it always takes SelectionColor with its authored alpha.
    /// </summary>
    internal static void BindUpgrades(StatsUI stats)
    {
        TextMeshProUGUI name = stats.GetComponent<TextMeshProUGUI>();
        if (name) BindGraphic(name, true);
        Transform header = stats.transform.Find("Upgrades Header");
        if (header && header.TryGetComponent(out TextMeshProUGUI text))
        {
            GraphicTheme theme = text.GetComponent<GraphicTheme>() ?? text.gameObject.AddComponent<GraphicTheme>();
            theme.Configure(text, false, false, false, true);
        }
    }

    /// <summary>
    /// The spectator list text is primary and gets one SpectatorLabelTheme.
    /// </summary>
    internal static void BindSpectators(MenuSpectateList list)
    {
        if (!list.uiText) return;
        BindGraphic(list.uiText, true);
        if (!list.uiText.GetComponent<SpectatorLabelTheme>()) list.uiText.gameObject.AddComponent<SpectatorLabelTheme>();
    }

    /// <summary>
    /// The components stay attached. A GraphicTheme reapplies on its next LateUpdate if the theme
    /// is still enabled, and a LogoTheme does the same if its logo setting still holds.
    /// </summary>
    internal static void RestoreAll()
    {
        foreach (GraphicTheme theme in UnityEngine.Object.FindObjectsOfType<GraphicTheme>(true)) theme.Restore();
        foreach (LogoTheme logo in UnityEngine.Object.FindObjectsOfType<LogoTheme>(true)) logo.Restore();
        foreach (RainbowTextTheme rainbow in UnityEngine.Object.FindObjectsOfType<RainbowTextTheme>(true)) rainbow.Restore();
        foreach (ExtractionFillTheme extraction in UnityEngine.Object.FindObjectsOfType<ExtractionFillTheme>(true)) extraction.Restore();
    }

    /// <summary>
    /// This holds the per-button role that BindButton records and ButtonColor reads.
    /// </summary>
    private sealed class ButtonRole
    {
        internal bool Back;
    }
}

internal sealed class PageTheme : MonoBehaviour
{
    /// <summary>
    /// Binding is deferred by one frame after Start.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        yield return null;
        VisualTheme.BindPage(GetComponent<MenuPage>());
    }

    /// <summary>
    /// Rebinding on child changes picks up elements added to the page later. Nothing happens while
    /// the component is inactive or disabled.
    /// </summary>
    private void OnTransformChildrenChanged()
    {
        if (isActiveAndEnabled) VisualTheme.BindPage(GetComponent<MenuPage>());
    }
}

/// <summary>
/// Themes one Graphic by recoloring it each frame and, for TMP text, optionally using a cloned font
/// material. It remembers the authored color so it can be restored.
/// </summary>
internal sealed class GraphicTheme : MonoBehaviour
{
    private Graphic graphic;
    private TMP_Text text;
    private Color authored, applied;
    private bool primary, isButton, initialized, hasApplied, selection;
    private Material originalMaterial, ownedMaterial;
    /// <summary>
    /// The role flags are OR-ed, so calls from several binders combine. The target graphic,
    /// authored color and original material are captured only on the first call, and later calls
    /// cannot retarget the component.
    /// </summary>
    internal void Configure(Graphic graphic, bool primary, bool button, bool selection, bool purple = false, bool green = false)
    {
        this.primary |= primary;
        isButton |= button;
        this.selection |= selection;
        this.purple |= purple;
        this.green |= green;
        if (initialized) return;
        this.graphic = graphic;
        text = graphic as TMP_Text;
        authored = graphic.color;
        applied = authored;
        initialized = true;
        if (text) originalMaterial = text.fontSharedMaterial;
    }
    /// <summary>
    /// Green forces MainColor and purple forces SelectionColor, both keeping the authored alpha.
    /// When both are set, green wins.
    /// </summary>
    private bool purple;
    private bool green;
    /// <summary>
    /// If the current color differs from what was applied last frame, the game changed it, and it
    /// becomes the new authored color. For example, the game sets red on hover, so current no
    /// longer equals applied, authored becomes red, and the desired color is computed from red.
    /// </summary>
    private void LateUpdate()
    {
        if (!initialized || !graphic) return;
        Color current = graphic.color;
        if (!hasApplied || current != applied) authored = current;
        if (!VisualTheme.Enabled) { Restore(); return; }
        Color desired = green ? ThemePalette.Alpha(ThemePalette.MainColor, authored.a)
            : purple ? ThemePalette.Alpha(ThemePalette.SelectionColor, authored.a) : ThemePalette.Accent(authored);
        if (selection) desired = ThemePalette.SelectionAccent(desired);
        // Near-white primary text (each channel above .9) becomes MainColor. This runs last, so it
        // overrides the green, purple and selection results.
        if (primary && authored.r > .9f && authored.g > .9f && authored.b > .9f)
            desired = ThemePalette.Alpha(ThemePalette.MainColor, authored.a);
        if (current != desired) graphic.color = desired;
        applied = desired;
        hasApplied = true;

        // The shared font material is cloned once rather than edited, so other texts that share it
        // are unaffected. The clone is made only for purple, primary or button text, or when the
        // face color is orange.
        if (text && originalMaterial && !ownedMaterial
            && (purple || primary || isButton || ThemePalette.IsOrange(originalMaterial.GetColor(ShaderUtilities.ID_FaceColor))))
        {
            ownedMaterial = new Material(originalMaterial) { name = originalMaterial.name + " (VBR)" };
            // TMP multiplies the vertex color by the face color, so a white face lets the palette
            // color set on the graphic show through.
            if (purple || ThemePalette.IsOrange(ownedMaterial.GetColor(ShaderUtilities.ID_FaceColor)))
                ownedMaterial.SetColor(ShaderUtilities.ID_FaceColor, Color.white);
            ownedMaterial.SetColor(ShaderUtilities.ID_OutlineColor, ThemePalette.OutlineColor);
            text.fontSharedMaterial = ownedMaterial;
        }
        // The outline is checked every frame, so it follows a reloaded palette.
        if (ownedMaterial && ownedMaterial.GetColor(ShaderUtilities.ID_OutlineColor) != ThemePalette.OutlineColor)
            ownedMaterial.SetColor(ShaderUtilities.ID_OutlineColor, ThemePalette.OutlineColor);
    }
    /// <summary>
    /// The authored color is put back only while the graphic still shows the applied one, so a
    /// color the game has set since then is kept. The original material is swapped back and the
    /// clone destroyed. If the theme is still enabled, LateUpdate makes a new clone.
    /// </summary>
    internal void Restore()
    {
        if (!initialized || !graphic) return;
        if (hasApplied && graphic.color == applied) graphic.color = authored;
        hasApplied = false;
        if (text && ownedMaterial && text.fontSharedMaterial == ownedMaterial) text.fontSharedMaterial = originalMaterial;
        if (ownedMaterial) Destroy(ownedMaterial);
        ownedMaterial = null;
    }
    /// <summary>
    /// Frees the cloned material along with the component.
    /// </summary>
    private void OnDestroy() { if (ownedMaterial) Destroy(ownedMaterial); }
}

/// <summary>
/// Swaps a RawImage logo for the catalog logo while the logo setting is on. It keeps the original
/// texture and size so they can be restored.
/// </summary>
internal sealed class LogoTheme : MonoBehaviour
{
    private RawImage raw;
    private Texture original;
    private Vector2 size;
    private bool lastEnabled;
    internal void Configure(RawImage raw)
    {
        this.raw = raw;
        original = raw.texture;
        size = raw.rectTransform.sizeDelta;
    }
    /// <summary>
    /// Acts only when the enabled state flips, not every frame. The state is on only when the
    /// setting is set and a logo texture is loaded.
    /// </summary>
    private void LateUpdate()
    {
        if (!raw) return;
        Texture2D logo = Plugin.Instance.Catalog.Logo;
        bool enabled = Plugin.Instance.Logo.Value && logo;
        if (lastEnabled == enabled) return;
        lastEnabled = enabled;
        if (!enabled) { Restore(); return; }
        raw.texture = logo;
        float width = raw.rectTransform.rect.width;
        // With equal anchors the rect is not stretched, so the height is set to keep the logo's
        // aspect ratio. For example, a width of 400 with a 1024x256 logo gives a height of 100.
        if (raw.rectTransform.anchorMin == raw.rectTransform.anchorMax && width > 0f)
            raw.rectTransform.sizeDelta = new Vector2(size.x, width * logo.height / logo.width);
    }
    /// <summary>
    /// Clearing lastEnabled means a later enable swaps the logo in again.
    /// </summary>
    internal void Restore()
    {
        if (raw) { raw.texture = original; raw.rectTransform.sizeDelta = size; }
        lastEnabled = false;
    }
}
