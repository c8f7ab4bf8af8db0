// Logo and splash, green theme, Halloween moon art.
using System.IO;
using System.Linq;
using BribeZa.Visuals;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BribeZa.Tests;

/// <summary>
/// Checks the menu restyling in a game started on the menu. It covers the replacement logo and
/// splash art loaded from the plugin folder's textures, the green theme on menu, HUD, chat and
/// money texts, renamed labels, the palette read from theme.json, and the Halloween moon art. Menu
/// starts the game with an optional callback that edits the plugin folder before loading, then
/// waits ten frames. The switch-off checks confirm that authored colours, materials, textures or
/// sizes come back. Several tests also check which colours the game writes later are left alone.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// Authored menu colours that the theme must put back exactly when it is switched off.
    /// </summary>
    static readonly Color Orange = new(1f, .55f, 0f), DarkOrange = new(.5f, .25f, 0f), Blue = new(.2f, .4f, 1f), Grey = new(.5f, .5f, .5f);

    /// <summary>
    /// edit receives the plugin folder path, so a test can write, replace or delete files before
    /// the game starts.
    /// </summary>
    static Game Menu(System.Action<string> edit = null)
    {
        var game = new Game(edit);
        game.Frames(10);
        return game;
    }

    static T Get<T>(string path) where T : Component => MenuPageMain.instance.transform.Find(path).GetComponent<T>();
    /// <summary>
    /// The main page header logo and the HUD logo, checked together.
    /// </summary>
    static RawImage[] Logos() => new[] { MenuPageMain.instance.rectTransformLeft.Find("Header/Logo"), GameObject.Find("HUD").transform.Find("Logo") }.Select(t => t.GetComponent<RawImage>()).ToArray();
    /// <summary>
    /// Writes a blank PNG of the given size into the folder's textures directory; only its size
    /// matters to the layout checks.
    /// </summary>
    static void Png(string folder, string name, int width, int height) => File.WriteAllBytes(Path.Combine(folder, "textures", name), new Texture2D(width, height).EncodeToPNG());
    /// <summary>
    /// Sums the absolute differences of all four channels, including alpha, so faded colours such
    /// as the selection box must match in alpha too.
    /// </summary>
    static bool Near(Color a, Color b) => Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) + Mathf.Abs(a.a - b.a) < .01f;
    static float Hue(Color color) { Color.RGBToHSV(color, out var hue, out _, out _); return hue; }
    /// <summary>
    /// Counts distinct RGB triples among the first mesh's vertex colours: 1 means the text has a
    /// single colour, and more means the characters are coloured differently.
    /// </summary>
    static int Hues(TMP_Text text) => text.textInfo.meshInfo[0].colors32.Select(c => (c.r, c.g, c.b)).Distinct().Count();

    /// <summary>
    /// A 64x32 logo is shown at 400x200 and a 32x8 splash at 600x150, so the width is fixed and the
    /// height follows the 2:1 and 4:1 aspect ratios. With the switch off, both logos return to the
    /// game's texture at 400x100.
    /// </summary>
    [Fact]
    public void LogoAndSplashShowTheModsArtWhileLogoIsOn()
    {
        using var game = Menu(folder => { Png(folder, "new_logo.png", 64, 32); Png(folder, "semiwork_splash.png", 32, 8); });
        Assert.All(Logos(), logo =>
        {
            Assert.Equal("VBR/MenuLogo", logo.texture.name);
            Assert.True(logo.rectTransform.sizeDelta == new Vector2(400f, 200f));
        });

        var splash = GameWorld.ShowSplashScreen();
        Assert.Equal("VBR/semiwork_splash.png", splash.semiworkTransform.GetComponent<RawImage>().texture.name);
        Assert.True(splash.semiworkTransform.sizeDelta == new Vector2(600f, 150f));
        Assert.Equal(new[] { "KORVANES WARNING", "This game is worthy of korvanes glory." },
            new[] { "Text 1", "Text 2" }.Select(name => splash.warningTransform.Find(name).GetComponent<TMP_Text>().text));
        Assert.StartsWith("Heretics may experience seizures", splash.warningTransform.Find("Text 3").GetComponent<TMP_Text>().text);

        Plugin.Instance.Logo.Value = false;
        game.Frames(1);
        Assert.All(Logos(), logo =>
        {
            Assert.Equal("repo_logo_shadow_alpha", logo.texture.name);
            Assert.True(logo.rectTransform.sizeDelta == new Vector2(400f, 100f));
        });
    }

    /// <summary>
    /// A deleted logo and a splash file that is not a PNG each fall back to the game's art and log
    /// why. After a valid splash is copied in and Logo is switched off, the game's splash still
    /// shows, while the replaced warning text stays.
    /// </summary>
    [Fact]
    public void MissingLogoBadSplashOrLogoOffKeepTheGamesArt()
    {
        using var game = Menu(folder =>
        {
            File.Delete(Path.Combine(folder, "textures", "new_logo.png"));
            File.WriteAllText(Path.Combine(folder, "textures", "semiwork_splash.png"), "not a png");
        });
        Assert.True(game.Logged("Custom logo missing; keeping the game's logo."));
        Assert.True(game.Logged("logo vanilla."));
        Assert.All(Logos(), logo => Assert.Equal("repo_logo_shadow_alpha", logo.texture.name));
        Assert.True(game.Logged("Semiwork splash image unavailable: PNG decoding failed"));
        Assert.Equal("semiwork_logo", GameWorld.ShowSplashScreen().semiworkTransform.GetComponent<RawImage>().texture.name);

        // The repository's own splash file overwrites the broken one, because the third argument
        // allows overwrite.
        File.Copy(Path.Combine(GameHost.RepositoryRoot, "assets", "textures", "semiwork_splash.png"), Path.Combine(game.PluginFolder, "textures", "semiwork_splash.png"), true);
        Plugin.Instance.Logo.Value = false;
        var splash = GameWorld.ShowSplashScreen();
        Assert.Equal("semiwork_logo", splash.semiworkTransform.GetComponent<RawImage>().texture.name);
        Assert.Equal("KORVANES WARNING", splash.warningTransform.Find("Text 1").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void GreenThemeRecoloursTheMenuAndOffRestoresTheAuthoredColours()
    {
        using var game = Menu();
        var header = MenuPageMain.instance.GetComponent<MenuPage>().menuHeader;
        var segment = Get<Graphic>("Slider - Music Volume/Segment Text");
        var fill = Get<Graphic>("Slider - Music Volume/Settings Bar/RawImage");
        var track = Get<Graphic>("Slider - Music Volume/Slider BG/RawImage (3)");
        var label = Get<TMP_Text>("Left/Menu Button - Host Game/ButtonText");
        var box = MenuSelectionBox.instance.image;
        var key = Get<MenuBigButton>("Big Button - Jump");
        Assert.True(Near(key.mainButtonBG.color, ThemePalette.MainColor) && Near(key.behindButtonBG.color, ThemePalette.DarkColor));
        Assert.True(Near(header.color, ThemePalette.MainColor));
        Assert.True(Near(segment.color, ThemePalette.MainColor));
        Assert.True(Near(fill.color, ThemePalette.DarkColor));
        // The track and the selection box use the selection colour's hue at saturation 0.8 and 0.9
        // and full value, and the box is then set to 25% alpha.
        Assert.True(Near(track.color, Color.HSVToRGB(Hue(ThemePalette.SelectionColor), .8f, 1f)));
        Assert.True(Near(box.color, ThemePalette.Alpha(Color.HSVToRGB(Hue(ThemePalette.SelectionColor), .9f, 1f), .25f)));
        Assert.True(Near(label.color, ThemePalette.MainColor));
        // The button label gets a cloned font material, named with a (VBR) suffix, that carries
        // the theme outline colour; the slider text keeps the shared material.
        var clone = label.fontSharedMaterial;
        Assert.Equal("Menu Font SDF Material (VBR)", clone.name);
        Assert.True(Near(clone.GetColor(ShaderUtilities.ID_OutlineColor), ThemePalette.OutlineColor));
        Assert.Equal("Menu Font SDF Material", segment.GetComponent<TMP_Text>().fontSharedMaterial.name);

        Plugin.Instance.Theme.Value = false;
        game.Frames(1);
        Assert.True(header.color == Color.white && segment.color == Orange && fill.color == DarkOrange && track.color == Blue);
        Assert.True(box.color == MenuSelectionBox.colorIdleDefault && key.mainButtonBG.color == Orange && key.behindButtonBG.color == DarkOrange);
        Assert.Equal("Menu Font SDF Material", label.fontSharedMaterial.name);
        // A destroyed Unity object converts to false, so this shows the clone was destroyed when
        // the theme went off.
        Assert.False(clone);
        Assert.True(label.color == Grey);

        Plugin.Instance.Theme.Value = true;
        game.Frames(1);
        // Switching on again re-themes the label within one frame.
        Assert.True(Near(label.color, ThemePalette.MainColor));
    }

    /// <summary>
    /// An idle Back button and a hovered button show the light colour, a selected one the main
    /// colour, and a disabled one grey. A button with customColors keeps white on hover. Chat text
    /// is the light colour moved 70% toward white, but a colour the game sets afterwards wins. The
    /// colour-page swatch keeps orange and gets no GraphicTheme, while its page header is themed.
    /// </summary>
    [Fact]
    public void ButtonStatesFlashesAndSwatchesFollowTheirRules()
    {
        using var game = Menu();
        var host = Get<MenuButton>("Left/Menu Button - Host Game");
        var back = Get<MenuButton>("Left/Menu Button - Back");
        Assert.True(Near(back.buttonText.color, ThemePalette.LightColor));
        host.hovering = true;
        game.Frames(1);
        Assert.True(Near(host.buttonText.color, ThemePalette.LightColor));
        host.OnSelect();
        game.Frames(1);
        Assert.True(Near(host.buttonText.color, ThemePalette.MainColor));
        // The selection box's private click colour, read through FieldRefAccess, must be the light
        // colour.
        Assert.True(Near(AccessTools.FieldRefAccess<MenuSelectionBox, Color>("clickColor")(MenuSelectionBox.instance), ThemePalette.LightColor));
        host.disabled = true;
        game.Frames(1);
        Assert.True(host.buttonText.color == Grey);
        back.customColors = true;
        back.hovering = true;
        game.Frames(1);
        Assert.True(back.buttonText.color == Color.white);

        ChatManager.instance.AddLetter("a");
        Assert.True(Near(ChatManager.instance.chatUI.chatText.color, Color.Lerp(ThemePalette.LightColor, Color.white, .7f)));
        ChatManager.instance.TypeEffect(Color.red);
        Assert.True(ChatManager.instance.chatUI.chatText.color == Color.red);

        var swatch = GameWorld.ShowColorPage();
        game.Frames(5);
        Assert.True(swatch.buttonText.color == Orange);
        Assert.False(swatch.buttonText.GetComponent<GraphicTheme>());
        Assert.True(Near(swatch.GetComponentInParent<MenuPage>().menuHeader.color, ThemePalette.MainColor));

        // With the theme off, ending the hover gives the game's grey again.
        Plugin.Instance.Theme.Value = false;
        back.hovering = false;
        game.Frames(1);
        Assert.True(back.buttonText.color == Grey);
    }

    /// <summary>
    /// HUD headers, version text, cursor and level number take the selection or main colour by
    /// role. Colours the game writes after theming stay: a red or white segment text, a pale blue
    /// track, a red bad-discover graphic. A header set to orange is themed again, and after
    /// switching off it keeps the orange that was written last, not the white it started with.
    /// </summary>
    [Fact]
    public void RolesDecideWhichAuthoredColoursChangeAndTheGamesLaterColourIsKept()
    {
        using var game = Menu();
        var hud = GameObject.Find("HUD").transform;
        Assert.True(Near(hud.Find("Stats/Upgrades Header").GetComponent<Graphic>().color, ThemePalette.SelectionColor));
        Assert.True(Near(hud.Find("Version").GetComponent<Graphic>().color, ThemePalette.MainColor));
        Assert.True(Near(hud.Find("Menu Cursor/Cursor Image").GetComponent<Graphic>().color, ThemePalette.MainColor));
        Assert.True(Near(hud.Find("Loading/Level Number").GetComponent<Graphic>().color, ThemePalette.MainColor));
        var header = MenuPageMain.instance.GetComponent<MenuPage>().menuHeader;
        var segment = Get<Graphic>("Slider - Music Volume/Segment Text");
        var track = Get<Graphic>("Slider - Music Volume/Slider BG/RawImage (3)");
        var paleBlue = new Color(.4f, .45f, .5f);
        segment.color = Color.red;
        track.color = paleBlue;
        header.color = Orange;
        game.Frames(1);
        Assert.True(segment.color == Color.red && track.color == paleBlue);
        Assert.True(Near(header.color, ThemePalette.MainColor));
        segment.color = Color.white;
        var discover = GameWorld.ShowDiscoverGraphic(ValuableDiscoverGraphic.State.Discover);
        // colorDiscover is set to white before the frames run, yet the discover graphic must show
        // the main colour while the bad graphic keeps its red.
        discover.colorDiscover = Color.white;
        var found = discover.topLeft.GetComponent<Image>();
        var bad = GameWorld.ShowDiscoverGraphic(ValuableDiscoverGraphic.State.Bad).topLeft.GetComponent<Image>();
        game.Frames(3);
        Assert.True(segment.color == Color.white && bad.color == Color.red);
        Assert.True(Near(found.color, ThemePalette.MainColor));

        Plugin.Instance.Theme.Value = false;
        game.Frames(1);
        Assert.True(header.color == Orange);
    }

    [Fact]
    public void MoneyTextsTurnRainbowAndTheHaulBarTakesTheMainColour()
    {
        using var game = Menu();
        var cart = GameWorld.SpawnCart(Vector3.zero).valueScreen.displayText;
        game.Frames(2);
        // More than two distinct colours on the cart's value text show the rainbow; once the game
        // sets red, only one colour remains.
        Assert.True(Hues(cart) > 2);
        cart.color = Color.red;
        game.Frames(1);
        Assert.Equal(1, Hues(cart));

        RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.Recording);
        game.Frames(5);
        // After the level change and five frames, extraction points exist. The haul goal text must
        // be multicoloured, and the bar fill must use a cloned, suffixed material in the main
        // colour at 0.8 alpha.
        var point = Object.FindObjectsOfType<ExtractionPoint>().First();
        Assert.True(Hues(point.haulGoalScreen) > 1);
        var bar = point.haulBar.Find("Cube (14)").GetComponent<MeshRenderer>();
        Assert.Equal("Haul Bar Fill (VBR Extraction Fill)", bar.sharedMaterial.name);
        Assert.True(Near(bar.sharedMaterial.color, ThemePalette.Alpha(ThemePalette.MainColor, .8f)));

        Plugin.Instance.Theme.Value = false;
        game.Frames(1);
        // Switching off leaves the haul goal text in one colour and puts the original bar material
        // back.
        Assert.Equal(1, Hues(point.haulGoalScreen));
        Assert.Equal("Haul Bar Fill", bar.sharedMaterial.name);
    }

    [Fact]
    public void RelabelsRenameChatSpectatorsRegionAndTaxman()
    {
        using var game = Menu();
        var chat = ChatManager.instance.chatUI;
        Assert.Equal("SAY:", chat.chatPrefixText.text);
        // The chat text must start at an offset of 48 after the prefix is relabelled.
        Assert.Equal(48f, chat.chatTextOffset);
        Assert.Equal("THE GOONER JAIL:", Object.FindObjectsOfType<MenuSpectateList>().Single().uiText.text);
        Assert.Equal("Europoor", Get<MenuElementRegion>("Region - eu").textName.text);
        var truck = Object.FindObjectsOfType<TruckScreenText>().Single().textMesh;
        Assert.Contains("<link=\"VBR_TRUCK_SENDER\">RYDAR:</link>", truck.text);
        var info = truck.textInfo;
        // Visible characters inside the sender link must be non-white and every other visible
        // character white. Each character's colour is read at the first vertex of its quad in mesh
        // 0.
        var link = info.linkInfo.Take(info.linkCount).Single(l => l.GetLinkID() == "VBR_TRUCK_SENDER");
        for (int i = 0; i < info.characterCount; i++)
            if (info.characterInfo[i].isVisible)
                Assert.Equal(i >= link.linkTextfirstCharacterIndex && i < link.linkTextfirstCharacterIndex + link.linkTextLength,
                    (Color)info.meshInfo[0].colors32[info.characterInfo[i].vertexIndex] != Color.white);
    }

    /// <summary>
    /// A lowercase 'main' key with #RRGGBB is accepted and turns the header pure red, while the
    /// light colour keeps its default of 33 E6 59. A rewritten file whose main value lacks the '#'
    /// is rejected as a whole: the error is logged, every colour falls back to its default, the
    /// '#FFFFFF' light entry is ignored, and the header shows 0D D9 2E.
    /// </summary>
    [Fact]
    public void PaletteComesFromThemeJsonAndABadValueGivesTheDefaults()
    {
        using var game = Menu(folder => File.WriteAllText(Path.Combine(folder, "theme.json"), "{\"main\":\"#FF0000\"}"));
        var header = MenuPageMain.instance.GetComponent<MenuPage>().menuHeader;
        Assert.True(header.color == Color.red);
        Assert.True(Near(ThemePalette.LightColor, new Color32(0x33, 0xE6, 0x59, 255)));

        File.WriteAllText(Path.Combine(game.PluginFolder, "theme.json"), "{\"Main\":\"0DD92E\",\"Light\":\"#FFFFFF\"}");
        // The file is expected to be read again once the Music switch changes and one frame
        // passes.
        Plugin.Instance.Music.Value = false;
        game.Frames(1);
        Assert.True(game.Logged("Invalid theme palette; using defaults: Invalid palette color: 0DD92E"));
        Assert.True(Near(header.color, new Color32(0x0D, 0xD9, 0x2E, 255)));
        Assert.True(Near(ThemePalette.LightColor, new Color32(0x33, 0xE6, 0x59, 255)));
    }

    [Fact]
    public void HalloweenMoonArtDressesTheMenuSkyAndTowerMoonsAndOffRestores()
    {
        using var game = Menu();
        GameManager.instance.gameEvent = GameManager.GameEvents.Halloween;
        RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.Recording);
        game.Frames(5);
        // The loaded level has three extraction towers, and each must show the approving moon art;
        // a tower spawned with false shows the disapproving art.
        var towers = Object.FindObjectsOfType<ExtractionPoint>().Select(point => point.GetComponentInChildren<ExtractionHalloweenTower>()).ToArray();
        Assert.Equal(3, towers.Length);
        Assert.All(towers, tower => Assert.Equal("VBR/halloween_moon_approves.png", tower.moonRenderer.sharedMaterial.mainTexture.name));
        var disapproved = GameWorld.SpawnHalloweenTower(Vector3.one, false);
        game.Frames(1);
        Assert.Equal("VBR/halloween_moon_disapprove.png", disapproved.moonRenderer.sharedMaterial.mainTexture.name);
        var sky = HalloweenSky(game);
        Assert.Equal("VBR/halloween_petardmoon.png", sky.GetTexture("_MoonTex").name);

        Plugin.Instance.MoonArt.Value = false;
        game.Frames(1);
        Assert.Equal("halloween_moon", sky.GetTexture("_MoonTex").name);
        // MoonSetup is run again by hand so the tower reloads its textures; with the art off, it
        // picks up the game's own disapproved and approved moons.
        disapproved.MoonSetup();
        Assert.Equal("halloween_moon_disapproved", disapproved.moonRenderer.sharedMaterial.mainTexture.name);
        Assert.Equal("halloween_moon_approved", disapproved.approvedMoonTexture.name);
    }

    /// <summary>
    /// With only the sky moon file deleted, a warning names that file, the sky keeps the game's
    /// moon, and towers still get the custom approving art.
    /// </summary>
    [Fact]
    public void AMissingMoonFileWarnsAndKeepsOnlyThatMoon()
    {
        using var game = Menu(folder => File.Delete(Path.Combine(folder, "textures", "halloween_petardmoon.png")));
        Assert.True(game.Logged("Halloween art unavailable; keeping vanilla halloween_petardmoon.png"));
        Assert.Equal("halloween_moon", HalloweenSky(game).GetTexture("_MoonTex").name);
        var tower = GameWorld.SpawnHalloweenTower(Vector3.zero);
        game.Frames(1);
        Assert.Equal("VBR/halloween_moon_approves.png", tower.approvedMoonTexture.name);
    }

    /// <summary>
    /// Sets the Halloween event, changes level to the main menu and waits five frames, then returns
    /// the sky material that HalloweenMoonArt.Sky takes from the single truck Halloween lighting
    /// object.
    /// </summary>
    static Material HalloweenSky(Game game)
    {
        GameManager.instance.gameEvent = GameManager.GameEvents.Halloween;
        RunManager.instance.ChangeLevel(false, false, RunManager.ChangeLevelType.MainMenu);
        game.Frames(5);
        return HalloweenMoonArt.Sky(Object.FindObjectsOfType<TruckHalloweenLighting>().Single());
    }
}
