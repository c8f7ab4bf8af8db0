// iPhone map device and Maps interface (and the flashlight hidden while the phone is held).
using System.Linq;
using BribeZa.Visuals;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace BribeZa.Tests;

/// <summary>
/// Exercises, in a live game, the phone-style device that replaces the player's map tool and the
/// restyled Maps interface. The checks cover the phone model, its screen texture, the vitals and
/// haul labels, level-dependent labels, restyled room geometry, marker tracking and map camera
/// rendering. Start builds the game and waits two frames, and Hold changes the tool's input and
/// waits two more. The flashlight must be hidden while the phone is held and come back when it is
/// put away, and the last test walks all four combinations of the device and interface switches.
/// </summary>
public class MapTests
{
    static Camera MapCamera => Map.Instance.ActiveParent.transform.Find("Player/Dirt Finder Map Camera").GetComponent<Camera>();
    static Renderer MapPart(string path) => Map.Instance.ActiveParent.transform.Find("Player/" + path).GetComponent<Renderer>();
    /// <summary>
    /// counterLabel is private, so it is read by reflection; the as-cast gives null if the value is
    /// not a string.
    /// </summary>
    static string Counter(IPhoneMapScreen screen) => AccessTools.Field(typeof(IPhoneMapScreen), "counterLabel").GetValue(screen) as string;

    /// <summary>
    /// With ledOff, the stock tool is destroyed at once and the player gets a fresh tool with its
    /// LED renderer disabled, so the last test can check that the LED stays off when the native
    /// tool returns.
    /// </summary>
    static (Game game, MapToolController tool, IPhoneMapDevice device) Start(bool ledOff = false)
    {
        var game = new Game();
        var tool = PlayerAvatar.instance.mapToolController;
        if (ledOff)
        {
            Object.DestroyImmediate(tool.gameObject);
            tool = GameWorld.GiveMapTool(PlayerAvatar.instance);
            tool.ledMesh.enabled = false;
        }
        game.Frames(2);
        return (game, tool, tool.GetComponent<IPhoneMapDevice>());
    }

    static void Hold(Game game, MapToolController tool, bool held) { tool.HoldInput = held; game.Frames(2); }

    [Fact]
    public void HeldMapToolIsAPhoneShowingTheMapsScreenWithVitalsAndQuota()
    {
        var (game, tool, device) = Start();
        using var _ = game;
        var avatar = PlayerAvatar.instance;
        // These inputs show the label formatting. Energy 12.2 shows as 13/40, so stamina rounds
        // up. The remaining haul, 5000 - 3000 = 2000, shows as $2,000 with a thousands separator.
        avatar.playerHealth.health = 20;
        PlayerController.instance.EnergyCurrent = 12.2f;
        RoundDirector.instance.extractionHaulGoal = 5000;
        RoundDirector.instance.currentHaul = 3000;
        var phone = tool.DisplayMesh.transform.Find("VBR iPhone Map");
        Assert.Equal("VBR iPhone body", phone.Find("Phone body").GetComponent<MeshFilter>().sharedMesh.name);
        Assert.Same(device.Screen.Texture, phone.Find("OLED").GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
        Assert.NotNull(tool.LocalShadowsParent.Find("main unit_1x1/VBR iPhone Map Shadow/Phone shadow"));
        // All four native renderers are disabled even before the tool is held, and the display
        // light is white.
        Assert.All(new Renderer[] { tool.MainUnitMesh, tool.DisplayMesh, tool.StickMesh, tool.ledMesh }, r => Assert.False(r.enabled));
        Assert.Equal(Color.white, tool.displaySpringTransform.Find("Light").GetComponent<Light>().color);

        Hold(game, tool, true);
        Assert.True(device.IsHolding);
        Assert.Equal("player_arm_R", phone.Find("VBR iPhone Right Grip").GetComponent<MeshFilter>().sharedMesh.name);
        // The flashlight is hidden by disabling its mesh, not through the game's hideFlashlight
        // flag.
        Assert.False(avatar.flashlightController.mesh.enabled);
        Assert.False(avatar.flashlightController.hideFlashlight);
        Assert.Equal("VBR Portrait Native Map", MapCamera.targetTexture.name);
        Assert.Equal("VBR Maps Dirt Finder Map - Background", MapPart("Background").sharedMaterial.name);
        Assert.False(MapPart("Overlay").enabled);
        Assert.Equal(("20/100", "13/40", "$2,000"), (device.Screen.HealthLabel, device.Screen.StaminaLabel, device.Screen.RemainingLabel));

        var scale = phone.localScale;
        // With showSelf on, the phone grows by a factor of 1.5 and the flashlight mesh is kept
        // from rendering through forceRenderingOff; on release both flashlight flags return and
        // the right-hand grip is hidden.
        avatar.playerAvatarVisuals.showSelf = true;
        game.Frames(1);
        Assert.Equal(scale * 1.5f, phone.localScale);
        Assert.True(avatar.flashlightController.mesh.forceRenderingOff);

        Hold(game, tool, false);
        Assert.True(avatar.flashlightController.mesh.enabled);
        Assert.False(avatar.flashlightController.mesh.forceRenderingOff);
        Assert.False(phone.Find("VBR iPhone Right Grip").gameObject.activeSelf);
    }
    /// <summary>
    /// A haul of 6200 against a goal of 5000 gives $0 rather than a negative amount, and "Players
    /// 1" comes from upgradeMapPlayerCount. With all extraction points completed and no haul the
    /// label still reads $0.
    /// </summary>
    [Fact]
    public void ScreenModeFollowsTheLevelState()
    {
        var (game, tool, device) = Start();
        using var _ = game;
        var run = RunManager.instance;
        PlayerAvatar.instance.upgradeMapPlayerCount = 1;
        RoundDirector.instance.extractionHaulGoal = 5000;
        RoundDirector.instance.currentHaul = 6200;
        Hold(game, tool, true);
        Assert.Equal(("$0", "Players 1"), (device.Screen.RemainingLabel, Counter(device.Screen)));
        RoundDirector.instance.currentHaul = 0;
        RoundDirector.instance.allExtractionPointsCompleted = true;
        game.Frames(4);
        Assert.Equal("$0", device.Screen.RemainingLabel);

        // In the shop, lobby and arena the remaining label is '--' and the counter is empty;
        // health reads 100/100 because this test never lowers it.
        foreach (var level in new[] { run.levelShop, run.levelLobby, run.levelArena })
        {
            run.levelCurrent = level;
            game.Frames(4);
            Assert.Equal(("--", "", "100/100"), (device.Screen.RemainingLabel, Counter(device.Screen), device.Screen.HealthLabel));
        }
    }

    /// <summary>
    /// New room geometry gets the Maps materials in the order Floor, Wall, Room Volume, Room Volume
    /// Outline, and a valuable's marker follows the valuable after it moves.
    /// </summary>
    [Fact]
    public void AddedGeometryIsRestyledAndAddedMarkersFollowEveryFrame()
    {
        var (game, tool, _) = Start();
        using var __ = game;
        Hold(game, tool, true);
        var room = new GameObject("Room").transform;
        room.position = new Vector3(8f, 0f, 8f);
        GameWorld.MapRoom(room, new Vector3(4f, 1f, 4f));
        game.Frames(1);
        Assert.Equal(new[] { "Floor", "Wall", "Room Volume", "Room Volume Outline" }.Select(name => "VBR Maps Dirt Finder Map - " + name),
            Map.Instance.OverLayerParent.GetComponentsInChildren<MeshRenderer>(true).Select(r => r.sharedMaterial.name));

        var valuable = GameWorld.SpawnValuable("Valuable Diamond", new Vector3(2f, 0f, 2f));
        game.Frames(1);
        var marker = Map.Instance.OverLayerParent.GetComponentInChildren<MapValuable>();
        valuable.transform.position = new Vector3(6f, 0f, -4f);
        var update = MapCamera.GetComponent<CameraUpdate>();
        int renders = update.renderCount;
        game.Frames(6);
        // The marker sits at the overlay origin plus the valuable's world position times the map
        // scale: for (6, 0, -4) and scale s, the offset is (6s, 0, -4s).
        Assert.Equal(Map.Instance.OverLayerParent.position + valuable.transform.position * Map.Instance.Scale, marker.transform.position);
        // The map camera must render once on each of the six frames while the phone is held.
        Assert.Equal(renders + 6, update.renderCount);
    }

    [Fact]
    public void EachSwitchAloneAndBothOffBringTheNativeToolBack()
    {
        var (game, tool, device) = Start(ledOff: true);
        using var _ = game;
        var natives = new Renderer[] { tool.MainUnitMesh, tool.DisplayMesh, tool.StickMesh, tool.ledMesh, tool.LocalShadowsParent.Find("main unit_1x1").GetComponent<Renderer>() };
        var phone = tool.DisplayMesh.transform.Find("VBR iPhone Map").gameObject;
        var light = tool.displaySpringTransform.Find("Light").GetComponent<Light>();
        var arrow = Map.Instance.PlayerGraphicTransform.GetComponent<SpriteRenderer>();
        var update = MapCamera.GetComponent<CameraUpdate>();
        Hold(game, tool, true);
        // Expected state for one combination. The native renderers come back only when the device
        // is off, except the LED, which Start disabled and which must stay off. The portrait
        // target, the 1.25 fog depth and the larger orthographic size apply only when both
        // switches are on, and the scanlines show only without Maps.
        void Expect(bool device, bool maps)
        {
            Assert.Equal(device, phone.activeSelf);
            Assert.All(natives, r => Assert.Equal(!device && r != tool.ledMesh, r.enabled));
            Assert.Equal(device ? Color.white : new Color(0.3f, 1f, 0.5f), light.color);
            Assert.Equal(!device && maps ? "VBR Maps on native device" : "Dirt Finder Map Display", tool.DisplayMesh.sharedMaterial.name);
            Assert.Equal((maps ? "VBR Maps " : "") + "Dirt Finder Map - Background", MapPart("Background").sharedMaterial.name);
            Assert.Equal(!maps, MapPart("Scanlines/Graphic 1").enabled);
            Assert.Equal(maps ? new Color(1f, 0.12f, 0.12f) : Color.white, arrow.color);
            Assert.Equal(device && maps ? "VBR Portrait Native Map" : "Dirt Finder Map Texture", MapCamera.targetTexture.name);
            Assert.Equal(device && maps ? 1.25f : 1f, MapPart("Fog").transform.localScale.z);
            Assert.Equal(device && maps ? 1.5f / 0.54817986f : 1.5f, MapCamera.orthographicSize, 4);
        }
        Expect(true, true);
        Plugin.Instance.IPhoneMapInterface.Value = false;
        game.Frames(2);
        Expect(true, false);
        Plugin.Instance.IPhoneMapDevice.Value = false;
        Plugin.Instance.IPhoneMapInterface.Value = true;
        game.Frames(2);
        Expect(false, true);
        Plugin.Instance.IPhoneMapInterface.Value = false;
        game.Frames(2);
        Expect(false, false);
        // With both switches off, the map camera is expected to render only 1 to 3 times over 30
        // frames, not once per frame as while the phone was held.
        int renders = update.renderCount;
        game.Frames(30);
        Assert.InRange(update.renderCount - renders, 1, 3);
        // The same device component survives every toggle; switching off does not remove it.
        Assert.Same(device, tool.GetComponent<IPhoneMapDevice>());
    }
}
