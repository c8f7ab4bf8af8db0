// Sound effects, music, the F8 inventory and the audio probe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BribeZa.Audio;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace BribeZa.Tests;

public class AudioTests
{
    /// <summary>
    /// Matches on the exact clip name and includes inactive objects, but never checks isPlaying, so
    /// a result lists every source that still exists; that is why a destroyed one-shot source drops
    /// out of it.
    /// </summary>
    static AudioSource[] Playing(string clip) =>
        UnityEngine.Object.FindObjectsOfType<AudioSource>(true).Where(source => source.clip && source.clip.name == clip).ToArray();

    /// <summary>
    /// 4410 mono samples at 44100 Hz make a 0.1 s clip, so only its name matters to the rules.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 4410, 1, 44100, false);

    /// <summary>
    /// Writes the given text as the plugin's .cfg in a config folder two levels above the folder
    /// passed in, then runs the optional extra edit on that same folder.
    /// </summary>
    static Game WithConfig(string config, Action<string> edit = null) => new(folder =>
    {
        string directory = Path.Combine(folder, "..", "..", "config");
        Directory.CreateDirectory(directory);
        File.WriteAllText(Path.Combine(directory, Plugin.Id + ".cfg"), config);
        edit?.Invoke(folder);
    });

    /// <summary>
    /// Diagnostics files are looked up under BepInEx/config/BribeZa-diagnostics in the game root.
    /// </summary>
    static string Diagnostics(Game game, string file) => Path.Combine(game.Root, "BepInEx", "config", "BribeZa-diagnostics", file);

    [Fact]
    public void MappedSoundsPlayARuleVariantAtTheRulesOrTheGamesPitchThroughTheGamesRouting()
    {
        using var game = new Game();
        MenuManager menu = MenuManager.instance;
        AudioClip hoverClip = menu.soundHover.Sounds[0];
        // Setting the game's pitch first lets the assertion below show that a rule without its own
        // pitch keeps the game's value of 1.25.
        menu.soundHover.Pitch = 1.25f;
        menu.MenuEffectHover();
        AudioSource hover = Assert.Single(Playing("VBR/hover.ogg"));
        Assert.Equal(1.25f, hover.pitch);
        Assert.Equal("Sound Effects", hover.outputAudioMixerGroup.name);
        Assert.Equal(menu.transform.position, hover.transform.position);
        // The game's Sounds list still holds only its own clip, so the replacement is picked per
        // play and is never swapped into the list.
        Assert.Same(hoverClip, Assert.Single(menu.soundHover.Sounds));
        // The source should live for clip length divided by pitch; the replacement must be at
        // least 0.2 s shorter than the game's clip, so the timing checks below can tell which
        // length was used.
        float life = hover.clip.length / hover.pitch;
        Assert.True(life < hoverClip.length / hover.pitch - 0.2f);
        // The count assumes 60 frames per second; for a life of 0.5 s the source must still exist
        // after 27 frames and be gone after 33.
        game.Frames((int)(life * 60) - 3);
        Assert.True(hover);
        game.Frames(6);
        Assert.False(hover);

        // The tick rule carries its own pitch, so the replacement plays at 0.8 although the call
        // passes 2, and the game's Sound keeps Pitch 2.
        menu.MenuEffectClick(MenuManager.MenuClickEffectType.Tick, null, 2f, 0.05f);
        Assert.Equal(0.8f, Assert.Single(Playing("VBR/tick.ogg")).pitch, 3);
        Assert.Equal(2f, menu.soundTick.Pitch);

        AudioClip number = Clip("extraction point number field in");
        var counter = new Sound { Sounds = new[] { number } };
        // Forty plays of a clip mapped to two variants are expected to produce both of them and
        // nothing else.
        var variants = Enumerable.Range(0, 40).Select(_ => counter.Play(Vector3.zero).clip.name).ToHashSet();
        Assert.Equal(new HashSet<string> { "VBR/number_in_a.ogg", "VBR/number_in_b.ogg" }, variants);

        var loop = new Sound { Sounds = new[] { number }, Source = new GameObject("Loop").AddComponent<AudioSource>() };
        int hits = Plugin.Instance.Catalog.PlayHits;
        // Calling PlayLoop again on each of the following frames must keep the first variant
        // chosen and still playing, and must count only one hit.
        loop.PlayLoop(true, 1f, 1f, 1f, 1f);
        AudioClip chosen = loop.Source.clip;
        for (int i = 0; i < 10; i++) { game.Frames(1); loop.PlayLoop(true, 1f, 1f, 1f, 1f); }
        Assert.StartsWith("VBR/number_in_", chosen.name);
        Assert.Same(chosen, loop.Source.clip);
        Assert.True(loop.Source.isPlaying && loop.Source.loop);
        Assert.Equal(hits + 1, Plugin.Instance.Catalog.PlayHits);
        Assert.Same(number, Assert.Single(loop.Sounds));

        // A clip with no rule plays as itself at the Sound's own pitch.
        AudioSource unmapped = new Sound { Sounds = new[] { Clip("VBR unmapped") }, Pitch = 1.5f }.Play(Vector3.zero);
        Assert.Equal("VBR unmapped", unmapped.clip.name);
        Assert.Equal(1.5f, unmapped.pitch);
        // With effects switched off, the game's tick clip plays at the pitch passed in the call.
        Plugin.Instance.Effects.Value = false;
        menu.MenuEffectClick(MenuManager.MenuClickEffectType.Tick, null, 2f, 0.05f);
        Assert.Equal(2f, Assert.Single(Playing("menu tick")).pitch);
    }

    [Fact]
    public void MissingAndCorruptFilesWarnOnceAndARuleKeepsItsOtherFiles()
    {
        using var game = new Game(folder =>
        {
            File.Copy(Path.Combine(folder, "sounds", "hover.ogg"), Path.Combine(folder, "sounds", "good.ogg"));
            File.WriteAllText(Path.Combine(folder, "sounds", "bad.ogg"), "not audio");
            File.WriteAllText(Path.Combine(folder, "sound-map.json"), """
                {"Rules":[{"Clip":"menu hover","Files":["gone.ogg","good.ogg"]},
                          {"Clip":"menu tick","Files":["bad.ogg","gone.ogg"]},
                          {"Clip":"extraction point number field in","Files":["bad.ogg","good.ogg"]}]}
                """);
        });
        // gone.ogg and bad.ogg each appear in two rules, yet each one is expected to be warned
        // about only once.
        Assert.Single(game.Log, line => line.Contains("Missing sound") && line.Contains("gone.ogg"));
        Assert.Single(game.Log, line => line.Contains("Cannot load bad.ogg"));
        // The tick rule has no usable file and is dropped, and the other two rules share good.ogg,
        // which gives 2 rules and 1 file.
        Assert.True(game.Logged("Assets ready: 2 sound rules, 1 unique audio files"));
        MenuManager.instance.MenuEffectHover();
        Assert.Single(Playing("VBR/good.ogg"));
        MenuManager.instance.MenuEffectClick(MenuManager.MenuClickEffectType.Tick);
        Assert.Single(Playing("menu tick"));
        // The rule for the number clip falls back to its only loadable file.
        Assert.Equal("VBR/good.ogg", new Sound { Sounds = new[] { Clip("extraction point number field in") } }.Play(Vector3.zero).clip.name);

        // A file restored before the catalog is disposed and loaded again is used.
        File.Copy(Path.Combine(game.PluginFolder, "sounds", "hover.ogg"), Path.Combine(game.PluginFolder, "sounds", "gone.ogg"));
        Plugin.Instance.Catalog.Dispose();
        Plugin.Instance.StartCoroutine(Plugin.Instance.Catalog.Load());
        game.Frames(5);
        // Once gone.ogg exists, the tick rule loads as well, and the three rules together use
        // good.ogg and gone.ogg.
        Assert.True(game.Logged("Assets ready: 3 sound rules, 2 unique audio files"));
    }

    [Fact]
    public void ABadSoundMapIsRefusedAndEveryClipStaysTheGames()
    {
        // A single rule without Files is enough for the whole map to be refused, and every clip
        // stays the game's.
        using var game = new Game(folder => File.WriteAllText(Path.Combine(folder, "sound-map.json"), """{"Rules":[{"Clip":"menu hover"}]}"""));
        Assert.True(game.Logged("Sound map unavailable"));
        Assert.True(game.Logged("Assets ready: 0 sound rules"));
        MenuManager.instance.MenuEffectHover();
        Assert.Single(Playing("menu hover"));

        string path = Path.Combine(game.Root, "map.json");
        // In order: malformed JSON, a null document, a rule with no Clip, a null rule and a null
        // file name, and each one must throw.
        foreach (string bad in new[] { "{", "null", """{"Rules":[{"Files":["a.ogg"]}]}""", """{"Rules":[null]}""", """{"Rules":[{"Clip":"x","Files":[null]}]}""" })
        {
            File.WriteAllText(path, bad);
            Assert.ThrowsAny<Exception>(() => ReplacementMap.Load(path));
        }
        // A missing map file surfaces as an IOException subtype rather than a parse error.
        Assert.ThrowsAny<IOException>(() => ReplacementMap.Load(Path.Combine(game.Root, "none.json")));
        // Lower-case property names are accepted, and null category and pitch values do not reject
        // a rule.
        File.WriteAllText(path, """{"rules":[{"clip":"x","files":["a.ogg"],"category":null,"pitch":null}]}""");
        Assert.Equal("x", Assert.Single(ReplacementMap.Load(path).Rules).Clip);
    }

    [Fact]
    public void EnemySightingStingerAndExplosiveMineCuesPlayTheVbrKeys()
    {
        using var game = new Game();
        MusicEnemySighting sighting = GameWorld.SpawnEnemySightingMusic();
        game.Frames(1);
        sighting.Sighted();
        game.Frames(1);
        Assert.Equal("VBR/enemy_sighting.ogg", sighting.audioSource.clip.name);
        Assert.True(sighting.audioSource.isPlaying);

        // The second mine is spawned with false, and the checks below expect its cues to stay the
        // game's.
        ItemMine mine = GameWorld.SpawnMine(Vector3.right * 3), plain = GameWorld.SpawnMine(Vector3.left * 3, false);
        game.Frames(1);
        mine.StateSetRPC(ItemMine.States.Triggering);
        plain.StateSetRPC(ItemMine.States.Triggering);
        Assert.Equal(mine.transform.position, Assert.Single(Playing("VBR/mine_trigger.ogg")).transform.position);
        game.Frames(20);
        // Every beep source of the plain mine must sit at that mine's position, which is why the
        // positions must collapse to a single distinct value.
        Assert.Equal(plain.transform.position, Assert.Single(Playing("item mine beep").Select(s => s.transform.position).Distinct()));
        // Waits up to 120 frames for the triggered mine to reach Triggered before checking its
        // blast cues.
        for (int i = 0; i < 120 && mine.state != ItemMine.States.Triggered; i++) game.Frames(1);
        Assert.Single(Playing("VBR/mine_blast.ogg"));
        Assert.Single(Playing("VBR/mine_blast_global.ogg"));
        // Neither of the game's explosion clips may appear once the replacement blasts have
        // played.
        Assert.Empty(Playing("explosion big"));
        Assert.Empty(Playing("explosion big global"));

        ItemMine instant = GameWorld.SpawnMine(Vector3.forward * 3);
        // The Single checks below can only pass if the earlier mine's trigger and blast sources
        // are gone by the end of these 60 frames.
        game.Frames(60);
        // Calling OnTriggered directly skips the Triggering state, yet the trigger cue must still
        // play at this mine's position.
        instant.GetComponent<ItemMineExplosive>().OnTriggered();
        Assert.Equal(instant.transform.position, Assert.Single(Playing("VBR/mine_trigger.ogg")).transform.position);
        Assert.Single(Playing("VBR/mine_blast.ogg"));
    }

    [Fact]
    public void PhotonBlasterBeamAndChargeSoundsGetTwiceTheRangeButTheCartLasersDoNot()
    {
        using var game = new Game();
        GameObject blaster = GameWorld.SpawnPhotonBlaster(Vector3.zero), cart = GameWorld.SpawnCartLaser(Vector3.right * 20);
        game.Frames(1);
        blaster.GetComponent<ItemGun>().Shoot();
        cart.GetComponent<ItemCartCannonMain>().Shoot();
        var ranges = new Dictionary<string, HashSet<float>>();
        // Over 240 frames every maxDistance seen per clip is collected, and the cart spawned at x
        // = 20 is told apart from the blaster at x = 0 by x > 10.
        for (int i = 0; i < 240; i++)
        {
            game.Frames(1);
            foreach (var source in UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip.name.StartsWith("item laser cannon")))
            {
                string key = (source.transform.position.x > 10 ? "cart " : "blaster ") + source.clip.name;
                if (!ranges.TryGetValue(key, out var set)) ranges[key] = set = new();
                set.Add(source.maxDistance);
            }
        }
        // Each expected set has exactly one value, so a range may never change mid-sound, and the
        // blaster's values are the cart's doubled (500 becomes 1000, 30 becomes 60).
        var expected = new Dictionary<string, HashSet<float>> { ["blaster item laser cannon buildup loop"] = new() { 1000f } };
        foreach (string side in new[] { "blaster ", "cart " })
        {
            float factor = side == "blaster " ? 2f : 1f;
            expected[side + "item laser cannon shoot loop"] = new() { 500f * factor };
            foreach (string name in new[] { "start", "start global", "stop", "stop global" })
                expected[side + "item laser cannon shoot " + name] = new() { 30f * factor };
        }
        // Both sides are compared as sorted key=value strings, so a missing key, an extra key or
        // an extra value all fail the comparison.
        Assert.Equal(expected.OrderBy(p => p.Key).Select(p => p.Key + "=" + string.Join(",", p.Value)),
            ranges.OrderBy(p => p.Key).Select(p => p.Key + "=" + string.Join(",", p.Value)));
    }

    [Fact]
    public void MenuMusicPlaysTheReplacementWhileMusicIsOnAndTheGamesClipWhenOffOrUnloaded()
    {
        using var game = new Game();
        // The replacement must be looping from the start without any toggle.
        AudioSource music = ConstantMusic.instance.GetComponent<AudioSource>();
        Assert.Equal("VBR/menu_music.ogg", music.clip.name);
        Assert.True(music.isPlaying && music.loop);
        Plugin.Instance.Music.Value = false;
        game.Frames(1);
        Assert.Equal("main menu music", music.clip.name);
        Assert.True(music.isPlaying);
        Plugin.Instance.Music.Value = true;
        game.Frames(1);
        Assert.Equal("VBR/menu_music.ogg", music.clip.name);
        // Destroying the plugin must put the game's clip back, keep it playing and remove the
        // MusicBinding component.
        UnityEngine.Object.Destroy(Plugin.Instance);
        game.Frames(1);
        Assert.Equal("main menu music", music.clip.name);
        Assert.True(music.isPlaying);
        Assert.False(music.GetComponent<MusicBinding>());
    }

    [Fact]
    public void DeveloperRoomPlaysItsLoopThroughTheGamesMusicMixer()
    {
        using var game = new Game();
        game.Press(KeyCode.F10);
        EngineLoop.Click("ENTER DEVELOPER ROOM");
        // Waits up to 1200 frames for the LAB READY log line, then gives two more frames before
        // looking for the source.
        for (int i = 0; i < 1200 && !game.Logged("LAB READY"); i++) game.Frames(1);
        game.Frames(2);
        AudioSource lab = Assert.Single(Playing("VBR/DeveloperRoomMusic"));
        Assert.True(lab.isPlaying && lab.loop);
        // The developer room loop must be routed into the game's own music master group rather
        // than a group of its own.
        Assert.Same(AudioManager.instance.MusicMasterGroup, lab.outputAudioMixerGroup);
        Plugin.Instance.Music.Value = false;
        game.Frames(1);
        Assert.False(lab.isPlaying);
    }

    [Fact]
    public void F8WritesTheInventoryOnlyWithDiagnosticsOn()
    {
        using var game = new Game();
        string inventory = Diagnostics(game, "inventory.json");
        game.Press(KeyCode.F8);
        // F8 writes nothing while diagnostics are off.
        Assert.False(File.Exists(inventory));
        Plugin.Instance.Diagnostics.Value = true;
        MenuManager.instance.MenuEffectHover();
        // The two hovers are counted under the menu hover rule in hitRules.
        MenuManager.instance.MenuEffectHover();
        game.Press(KeyCode.F8);
        JObject json = JObject.Parse(File.ReadAllText(inventory));
        Assert.Equal(2, (int)json["hitRules"]["menu hover"]);
        Assert.Equal(Plugin.Instance.Catalog.PlayHits, (int)json["hits"]);
        Assert.Equal(9, json["ownedClips"].Count());
        Assert.Contains(json["ownedClips"], clip => (string)clip["name"] == "VBR/hover.ogg");
        Assert.Contains(json["renderedGraphics"], graphic => ((string)graphic["path"]).EndsWith("Menu Page Main/Left/Menu Button - Host Game/ButtonText"));
        // A source records its original clip together with its mixer group, which here is the menu
        // music replacement on the Music group.
        Assert.Contains(json["sources"], source => (string)source["originalClip"] == "VBR/menu_music.ogg" && (string)source["mixerGroup"] == "Music");
    }

    [Fact]
    public void AudioProbeRunsToItsEndAtStartAndOnF9()
    {
        // The config turns on both the audio probe and diagnostics before the plugin starts.
        using var game = WithConfig("[Development]\nRunAudioProbe = true\nDiagnostics = true\n");
        int Saved() => game.Log.Count(line => line.Contains("UI/audio inventory saved"));
        // Waits up to 3000 frames for the first audio inventory save, which marks the end of the
        // probe.
        for (int i = 0; i < 3000 && Saved() == 0; i++) game.Frames(1);
        var probe = game.Log.Where(line => line.Contains("] PROBE ")).ToList();
        foreach (string line in new[] { "oneshot: matched=True", "oneshot source destroyed after replacement duration=True", "loop: ",
            "loop faded and stopped=True", "both extraction variants observed=True", "mapped playback rates: tested=21, failed=0", "player-head isolation: heads=1, graphics=3, frames=240, themeBindings=0, observedColorChanges=0",
            "fallback: missingKeepsVanilla=True, partialUsesRemaining=True, corruptKeepsVanilla=True, missingLogoUsesVanilla=True" })
            Assert.Contains(probe, l => l.Contains("PROBE " + line));
        // A single check reported as False anywhere in the probe output fails the test.
        Assert.DoesNotContain(probe, l => l.Contains("=False"));
        Assert.Equal(0, (int)JObject.Parse(File.ReadAllText(Diagnostics(game, "audio-rate-probe.json")))["failed"]);
        Assert.True(File.Exists(Diagnostics(game, "inventory.json")));

        game.Press(KeyCode.F9);
        for (int i = 0; i < 3000 && Saved() == 1; i++) game.Frames(1);
        Assert.Equal(2, Saved());
        // F9 must run the whole probe again, which leaves a second save line and a second fallback
        // line in the log.
        Assert.Equal(2, game.Log.Count(line => line.Contains("PROBE fallback: missingKeepsVanilla=True")));
    }
}
