// The plug-in starts; live settings and F6 reload.
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace BribeZa.Tests;

public class StartTests
{
    [Fact]
    public void LoaderStartsThePluginWithEveryEntryPatchAndAsset()
    {
        // The session is disposed when the method returns, so each test starts from a fresh game
        // and plug-in.
        using var game = new Game();
        string[] lines = File.ReadAllLines(game.ConfigFile);
        // Only uncommented lines containing " = " are counted, so this counts the setting entries
        // written to the config file; adding or removing a setting changes the expected 23.
        Assert.Equal(23, lines.Count(line => line.Contains(" = ") && !line.StartsWith("#")));
        Assert.Contains("SoundEffects = true", lines);
        Assert.Contains("Diagnostics = false", lines);
        Assert.Contains("RunAudioProbe = false", lines);

        // Gathers the declaring class of every prefix, postfix, transpiler and finalizer whose
        // owner is Plugin.Id, across all patched methods.
        var patched = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
            .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers))
            .Where(patch => patch.owner == Plugin.Id).Select(patch => patch.PatchMethod.DeclaringType).ToHashSet();
        // Only attributes declared directly on a type count (inherit is false). NotEmpty stops the
        // All check from passing on an empty list.
        var patchClasses = typeof(Plugin).Assembly.GetTypes().Where(type => type.GetCustomAttributes<HarmonyPatch>(false).Any()).ToList();
        Assert.NotEmpty(patchClasses);
        Assert.All(patchClasses, type => Assert.Contains(type, patched));

        // The rule count is read from the repository's own sound map, so the expected log line
        // follows whatever that file holds; on failure the whole log becomes the message.
        int rules = JObject.Parse(File.ReadAllText(Path.Combine(GameHost.RepositoryRoot, "assets", "sound-map.json")))["Rules"].Count();
        Assert.True(game.Logged($"Assets ready: {rules} sound rules"), string.Join("\n", game.Log));
    }

    [Fact]
    public void MissingSoundMapWarnsAndTheStartCompletes()
    {
        // The constructor's callback gets the game folder and deletes the sound map from it, so
        // the start must warn and still report zero rules.
        using var game = new Game(folder => File.Delete(Path.Combine(folder, "sound-map.json")));
        Assert.True(game.Logged("Sound map unavailable"));
        Assert.True(game.Logged("Assets ready: 0 sound rules"));
    }

    [Fact]
    public void TheStartSkipsAMalformedLineEmptiesThePluginFolderRelinksMinecraftAndClicksIntoTheLab()
    {
        // A private temporary tree is used because this run writes a config, a stale plug-in file
        // and a link; the finally block deletes it recursively even when an assertion fails.
        string dir = Directory.CreateTempSubdirectory("bribeza-start").FullName;
        try
        {
            string folder = Path.Combine(dir, "bribeza-game", "BepInEx");
            string stale = Path.Combine(folder, "plugins", "BribeZa", "stale.txt"), config = Path.Combine(folder, "config", Plugin.Id + ".cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(stale));
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(stale, "");
            File.WriteAllText(config, "[Features]\nthis line has no value\nLogo = false\n");
            string minecraft = Path.Combine(dir, "bribeza-game", "appdata", ".minecraft");
            Directory.CreateDirectory(Path.GetDirectoryName(minecraft));
            // The link points into a checkout folder that is never created; the run must re-point
            // it at the repository's stubs.
            Directory.CreateSymbolicLink(minecraft, Path.Combine(dir, "gone-checkout", "stubs", "minecraft"));
            // Runs the example for 300 frames and clicks the two buttons named before each "@".
            string output = Game.RunExample(dir, "--frames", "300", "--click", "DEVELOPER ROOM [F10]@60", "--click", "ENTER DEVELOPER ROOM@90");
            Assert.Contains("Malformed line 2 in " + Plugin.Id + ".cfg: \"this line has no value\"; skipped", output);
            Assert.Contains("LAB READY: Room ready.", output);
            Assert.False(File.Exists(stale));
            Assert.Equal(Path.Combine(GameHost.RepositoryRoot, "stubs", "minecraft"), new FileInfo(minecraft).LinkTarget);
            Assert.Contains("Logo = false", File.ReadAllLines(config));
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void SettingASwitchRefreshesItsFeatureOnTheNextFrame()
    {
        using var game = new Game();
        var tower = GameWorld.SpawnHalloweenTower(Vector3.zero);
        game.Frames(1);
        Assert.Equal("VBR/halloween_moon_approves.png", tower.approvedMoonTexture.name);
        // The entry is changed in memory with no file write or F6, and one frame must be enough
        // for the texture to revert.
        Plugin.Instance.MoonArt.Value = false;
        game.Frames(1);
        Assert.Equal("halloween_moon_approved", tower.approvedMoonTexture.name);
    }

    [Fact]
    public void F6ReloadsTheEditedFileAndReportsAMalformedOne()
    {
        using var game = new Game();
        // The file on disk is edited behind the running plug-in; only the F6 press may bring the
        // new value in.
        File.WriteAllText(game.ConfigFile, File.ReadAllText(game.ConfigFile).Replace("Logo = true", "Logo = false"));
        game.Press(KeyCode.F6);
        Assert.False(Plugin.Instance.Logo.Value);
        Assert.True(game.Logged("Reloaded settings"));

        // At start a malformed line is skipped, but on F6 a file holding only a malformed line
        // must be reported as a failed reload.
        File.WriteAllText(game.ConfigFile, "[Features]\nthis line has no value\n");
        game.Press(KeyCode.F6);
        Assert.True(game.Logged("Settings reload failed"));
    }
}
