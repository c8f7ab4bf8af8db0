/*
 * Runs an on-demand audio self-test from the main menu, alongside Harmony patches that route
 * specific game sounds through the plugin's clip catalog. The probe waits for the menu and plays
 * real and generated clips through Sound, logging what each resulting AudioSource carries. It then
 * checks pitch handling for every non-music catalog rule, watches player-head colours, and loads a
 * separate catalog from a fixture folder to test missing and unreadable files. The mine patches
 * share PlayReplacement, which borrows a game Sound's settings to play one catalog clip. Both the
 * trigger-entry patch and the instant-trigger patch call PlayActivation.
 */
namespace BribeZa.Audio;

using BepInEx;
using HarmonyLib;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.UI;

internal static class DevelopmentProbe
{
    /// <summary>
    /// Set while Run is in progress so a repeated request exits at once; the finally clears it when
    /// the nested routine ends.
    /// </summary>
    private static bool running;
    // Development-only verification of per-play variation and fallback handling.
    internal static IEnumerator Run()
    {
        if (running) yield break;
        running = true;
        try { yield return RunInMenu(); }
        finally { running = false; }
    }

    private static IEnumerator RunInMenu()
    {
        // Polls once per real-time second, for up to 60 tries, until the audio manager, a main
        // camera and the main menu page all exist; real-time waits keep advancing even when
        // Time.timeScale is zero.
        for (int i = 0; i < 60 && (!AudioManager.instance || !Camera.main || !UnityEngine.Object.FindObjectOfType<MenuPageMain>()); i++)
            yield return new WaitForSecondsRealtime(1f);
        // Checked again because the loop also exits when its 60 tries run out.
        if (!AudioManager.instance || !Camera.main || !UnityEngine.Object.FindObjectOfType<MenuPageMain>())
        {
            Plugin.Instance.Warn("Audio probe unavailable: open the main menu and press F9 with diagnostics enabled.");
            yield break;
        }
        if (!Plugin.Instance.Effects.Value)
        {
            Plugin.Instance.Warn("Audio probe skipped: enable SoundEffects first.");
            yield break;
        }

        AudioClip original = null;
        // Keeps the last loaded clip named menu hover, including clips not in the scene; if none
        // is found, original stays null, this block is skipped, and CheckFallback receives null.
        foreach (AudioClip clip in Resources.FindObjectsOfTypeAll<AudioClip>())
            if (clip.name == "menu hover") original = clip;
        if (original)
        {
            // Whether the catalog handled the play is judged by PlayHits rising across this single
            // Play call.
            int before = Plugin.Instance.Catalog.PlayHits;
            Sound sound = new() { Sounds = new[] { original }, Volume = 0.15f, VolumeRandom = 0f, Pitch = 1.2f, PitchRandom = 0f, SpatialBlend = 1f };
            Vector3 position = Camera.main.transform.position + Camera.main.transform.right * 4f;
            AudioSource source = sound.Play(position);
            Plugin.Instance.InfoLog($"PROBE oneshot: matched={Plugin.Instance.Catalog.PlayHits > before}, clip={source?.clip?.name}, pitch={source?.pitch}, spatial={source?.spatialBlend}, mixer={source?.outputAudioMixerGroup?.name}, position={source?.transform.position}");
            // Waits for the played clip's real duration, its length divided by pitch, plus 0.3 s:
            // a 0.6 s clip at pitch 1.2 gives 0.5 + 0.3 = 0.8 s; with no source or clip it waits
            // 1.3 s.
            float clipLife = source && source.clip ? source.clip.length / source.pitch : 1f;
            yield return new WaitForSecondsRealtime(clipLife + 0.3f);
            Plugin.Instance.InfoLog("PROBE oneshot source destroyed after replacement duration=" + (!source).ToString());
        }

        // Each generated clip is one second of silence (24000 samples at 24000 Hz, one channel);
        // only its name matters, since catalog rules are keyed by clip name.
        AudioClip loop = AudioClip.Create("enemy thin man tentacle grow loop", 24000, 1, 24000, false),
                  variation = AudioClip.Create("extraction point number field in", 24000, 1, 24000, false);
        GameObject fixture = null;
        // Every voice from the variation test is kept so the finally can destroy its GameObject
        // even if the test ends early.
        var voices = new System.Collections.Generic.List<AudioSource>();
        try
        {
            // Clones the audio manager's default audio object so the loop test drives a real
            // AudioSource that this routine owns and destroys.
            fixture = UnityEngine.Object.Instantiate(AudioManager.instance.AudioDefault, Camera.main.transform.position, Quaternion.identity);
            fixture.name = "VBR Development Loop Probe";
            AudioSource source = fixture.GetComponent<AudioSource>();
            Sound sound = new() { Sounds = new[] { loop }, Source = source, Volume = 0.10f, VolumeRandom = 0f, Pitch = 2.0f, PitchRandom = 0.2f, SpatialBlend = 1f };
            // Calls PlayLoop with true every frame for a quarter second of unscaled time, giving
            // the loop several frames to start before its state is logged.
            for (float start = 0f; start < 0.25f; start += Time.unscaledDeltaTime)
            {
                sound.PlayLoop(true, 1f, 10f, 1f, 1f);
                yield return null;
            }
            Plugin.Instance.InfoLog($"PROBE loop: clip={source.clip?.name}, looping={source.loop}, playing={source.isPlaying}, pitch={source.pitch}, spatial={source.spatialBlend}, mixer={source.outputAudioMixerGroup?.name}");
            // Then calls PlayLoop with false each frame until the source stops or two real seconds
            // pass; the log reports whether it stopped within that window.
            for (float end = 0f; end < 2f && source.isPlaying; end += Time.unscaledDeltaTime)
            {
                sound.PlayLoop(false, 1f, 10f, 1f, 1f);
                yield return null;
            }
            Plugin.Instance.InfoLog("PROBE loop faded and stopped=" + (!source.isPlaying).ToString());

            var hits = new System.Collections.Generic.Dictionary<string, int>();
            // One input clip is played 24 times, 0.04 s apart, and the resulting clip names are
            // tallied: 24 plays resolving to one name give one entry with count 24, and the final
            // check passes only when exactly two distinct names appeared.
            Sound varied = new() { Sounds = new[] { variation }, Volume = 0.02f, VolumeRandom = 0f, PitchRandom = 0f, SpatialBlend = 0f };
            for (int i = 0; i < 24; i++)
            {
                AudioSource voice = varied.Play(Camera.main.transform.position);
                if (voice)
                {
                    voices.Add(voice);
                    string name = voice.clip.name;
                    hits.TryGetValue(name, out int value);
                    hits[name] = value + 1;
                }
                yield return new WaitForSecondsRealtime(0.04f);
            }
            foreach (var hit in hits) Plugin.Instance.InfoLog($"PROBE per-play variant: {hit.Key} count={hit.Value}");
            Plugin.Instance.InfoLog("PROBE both extraction variants observed=" + (hits.Count == 2).ToString());
        }
        finally
        {
            // Cleanup runs whether the tests finish or throw; voices already destroyed fail the
            // Unity null check and are skipped.
            if (fixture) UnityEngine.Object.Destroy(fixture);
            foreach (AudioSource voice in voices)
                if (voice) UnityEngine.Object.Destroy(voice.gameObject);
            UnityEngine.Object.Destroy(loop);
            UnityEngine.Object.Destroy(variation);
        }

        // Waits one frame so the deferred Destroy calls above complete before the next checks run.
        yield return null;
        yield return CheckAllRates();
        yield return CheckHeadColors();
        yield return CheckFallback(original, "extraction point number field in");
        DevelopmentDiagnostics.WriteInventory();
    }

    private static IEnumerator CheckHeadColors()
    {
        // Collects every RawImage under every player head, inactive ones included, and snapshots
        // its current colour.
        MenuPlayerHead[] heads = UnityEngine.Object.FindObjectsOfType<MenuPlayerHead>(true);
        var graphics = new System.Collections.Generic.Dictionary<RawImage, Color>();
        foreach (MenuPlayerHead head in heads)
            foreach (RawImage image in head.GetComponentsInChildren<RawImage>(true))
                graphics[image] = image.color;

        // Both counters add once per image per frame over 240 frames, so a single image carrying a
        // theme component the whole time contributes 240 to bindings; images destroyed meanwhile
        // are skipped.
        int bindings = 0, colorChanges = 0;
        for (int frame = 0; frame < 240; frame++)
        {
            foreach (var item in graphics)
            {
                if (!item.Key) continue;
                if (item.Key.GetComponent<BribeZa.Visuals.GraphicTheme>()) bindings++;
                if (item.Key.color != item.Value) colorChanges++;
            }
            yield return null;
        }
        Plugin.Instance.InfoLog($"PROBE player-head isolation: heads={heads.Length}, graphics={graphics.Count}, frames=240, themeBindings={bindings}, observedColorChanges={colorChanges}");
    }

    private static IEnumerator CheckAllRates()
    {
        var rows = new System.Collections.Generic.List<object>();
        var controls = new System.Collections.Generic.List<object>();
        int tested = 0, failed = 0;
        // Each non-music rule is tested with a silent clip named after its key, played at zero
        // volume at pitches 0.7, 1 and 2.
        foreach (var pair in Plugin.Instance.Catalog.Rules)
        {
            if (pair.Value.Music) continue;
            AudioClip original = AudioClip.Create(pair.Key, 24000, 1, 24000, false);
            try
            {
                foreach (float requested in new[] { 0.7f, 1f, 2f })
                {
                    Sound sound = new() { Sounds = new[] { original }, Pitch = requested, PitchRandom = 0f, Volume = 0f, VolumeRandom = 0f, SpatialBlend = 0f };
                    AudioSource source = sound.Play(Camera.main.transform.position);
                    // A play matches when the source holds a catalog-owned clip and its pitch
                    // equals the rule's fixed Pitch, or the requested pitch if the rule sets none,
                    // within 0.001; a rule with Pitch 1 played at 2 must report 1.
                    bool matched = source && Plugin.Instance.Catalog.IsOwned(source.clip) && Mathf.Abs(source.pitch - (pair.Value.Pitch ?? requested)) < 0.001f;
                    rows.Add(new { Effect = pair.Key, requested, actual = source ? source.pitch : 0f, replacement = source ? source.clip?.name : null, matched });
                    tested++; if (!matched) failed++;
                    // Each test source is destroyed and one frame passes before the next play; the
                    // generated clip itself is destroyed in the finally.
                    if (source) UnityEngine.Object.Destroy(source.gameObject);
                    yield return null;
                }
            }
            finally { UnityEngine.Object.Destroy(original); }
        }

        // Two controls must come back with their own clip at pitch 2: a name with no rule, and
        // menu tick played while SoundEffects is off. Saving on config set is switched off first
        // so the temporary toggle is not written to disk, and both settings are restored in the
        // finally. Control failures raise failed but not tested.
        foreach (string name in new[] { "VBR unmapped control", "menu tick" })
        {
            bool effects = Plugin.Instance.Effects.Value, save = Plugin.Instance.Config.SaveOnConfigSet; AudioClip original = AudioClip.Create(name, 24000, 1, 24000, false);
            try { Plugin.Instance.Config.SaveOnConfigSet = false; if (name == "menu tick") Plugin.Instance.Effects.Value = false;
                Sound sound = new() { Sounds = new[] { original }, Pitch = 2f, PitchRandom = 0f, Volume = 0f, VolumeRandom = 0f, SpatialBlend = 0f };
                AudioSource source = sound.Play(Camera.main.transform.position);
                bool matched = source && source.clip == original && Mathf.Abs(source.pitch - 2f) < 0.001f;
                controls.Add(new { clip = name, actual = source ? source.pitch : 0f, originalClip = source && source.clip == original, matched });
                if (!matched) failed++;
                if (source) UnityEngine.Object.Destroy(source.gameObject);
            } finally { Plugin.Instance.Effects.Value = effects; Plugin.Instance.Config.SaveOnConfigSet = save; UnityEngine.Object.Destroy(original); }
        }

        // Invokes the real menu tick with requested pitch 2, then writes back the Pitch and Volume
        // read beforehand so the menu Sound keeps its prior values.
        Sound tick = MenuManager.instance.soundTick;
        float p = tick.Pitch, v = tick.Volume;
        MenuManager.instance.MenuEffectClick(MenuManager.MenuClickEffectType.Tick, null, 2f, 0.05f);
        tick.Pitch = p; tick.Volume = v;
        // Every row and control is written to audio-rate-probe.json under the BepInEx config
        // folder; the directory is created if it is absent.
        string directory = global::System.IO.Path.Combine(Paths.ConfigPath, "BribeZa-diagnostics"); Directory.CreateDirectory(directory);
        File.WriteAllText(Path.Combine(directory, "audio-rate-probe.json"), JsonConvert.SerializeObject(new { tested, failed, controls, rows }, Formatting.Indented));
        Plugin.Instance.InfoLog($"PROBE mapped playback rates: tested={tested}, failed={failed}; invoked real menu Tick at requested pitch 2.");
    }

    private static IEnumerator CheckFallback(AudioClip original, string variationKey)
    {
        // Builds a throwaway mod layout under the config folder: a copied real sound, a text file
        // named as audio, and a map whose three rules point at a missing file, a
        // present-plus-missing pair, and the unreadable file.
        string root = global::System.IO.Path.Combine(Paths.ConfigPath, "BribeZa-diagnostics", "fallback-fixture");
        Directory.CreateDirectory(global::System.IO.Path.Combine(root, "sounds"));
        File.Copy(global::System.IO.Path.Combine(Plugin.Instance.ModDirectory, "sounds", "multhit1.ogg"), global::System.IO.Path.Combine(root, "sounds", "present.ogg"), true);
        File.WriteAllText(global::System.IO.Path.Combine(root, "sounds", "corrupt.ogg"), "Deliberately invalid audio for the opt-in VBR fallback test.");
        File.WriteAllText(global::System.IO.Path.Combine(root, "sound-map.json"), JsonConvert.SerializeObject(new ReplacementMap { Rules = { new ReplacementRule { Clip = "menu hover", Files = new[] { "missing-fixture.ogg" } }, new ReplacementRule { Clip = variationKey, Files = new[] { "present.ogg", "missing-fixture.ogg" } }, new ReplacementRule { Clip = "menu dud", Files = new[] { "corrupt.ogg" } } } }));
        // These short clips exist only to carry the rule names into Resolve.
        AudioClip partial = AudioClip.Create(variationKey, 100, 1, 24000, false);
        AudioClip corrupt = AudioClip.Create("menu dud", 100, 1, 24000, false);
        using ClipCatalog catalog = new(Plugin.Instance, root);
        // The separate catalog is fully loaded before it is queried. The expected results are the
        // vanilla clip for the missing and unreadable rules, an owned clip for the partly present
        // rule, and no logo. The using declaration disposes this catalog when the routine ends.
        try { yield return catalog.Load(); Plugin.Instance.InfoLog($"PROBE fallback: missingKeepsVanilla={ReferenceEquals(catalog.Resolve(original), original)}, partialUsesRemaining={catalog.IsOwned(catalog.Resolve(partial))}, corruptKeepsVanilla={ReferenceEquals(catalog.Resolve(corrupt), corrupt)}, missingLogoUsesVanilla={!catalog.Logo}"); }
        finally { UnityEngine.Object.Destroy(partial); UnityEngine.Object.Destroy(corrupt); }
    }
}

[HarmonyPatch(typeof(MusicEnemySighting), "Logic", MethodType.Enumerator)]
internal static class EnemySightingAudioPatch
{
    /// <summary>
    /// Finds the AudioSource.clip setter in the Logic coroutine, which must appear exactly once and
    /// be fed by an array element load, and inserts a call to Resolve just before it so the clip on
    /// the stack is swapped first. Labels move to the inserted call so any branch that targeted the
    /// setter still passes through Resolve. Any other layout leaves the method unchanged and logs a
    /// warning.
    /// </summary>
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var code = instructions.ToList();
        MethodInfo setClip = AccessTools.PropertySetter(typeof(AudioSource), nameof(AudioSource.clip));
        var clipSetters = code.Where(instruction => instruction.Calls(setClip)).ToArray();
        int storeIndex = clipSetters.Length == 1 ? code.IndexOf(clipSetters[0]) : -1;
        if (storeIndex < 1 || code[storeIndex - 1].opcode != OpCodes.Ldelem_Ref)
        { Plugin.Instance.Warn("Enemy sighting audio layout changed; retaining the stock stinger."); return code; }
        CodeInstruction replace = CodeInstruction.Call(typeof(EnemySightingAudioPatch), nameof(Resolve));
        code[storeIndex].MoveLabelsTo(replace);
        code.Insert(storeIndex, replace);
        return code;
    }
    /// <summary>
    /// Keeps the stock clip when the catalog has no enemy sighting effect.
    /// </summary>
    private static AudioClip Resolve(AudioClip original) => Plugin.Instance.Catalog.GetEffect("vbr enemy sighting") ?? original;
}

[HarmonyPatch(typeof(ItemMine), "StateTriggering")]
internal static class ExplosiveMineAudioPatch
{
    /// <summary>
    /// Each call to the five-argument Sound.Play is replaced: the mine instance is pushed after the
    /// existing arguments, and the call goes to Play below, which takes the same values plus the
    /// mine and returns an AudioSource just as the original did.
    /// </summary>
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        MethodInfo play = AccessTools.Method(typeof(Sound), nameof(Sound.Play), new[] { typeof(Vector3), typeof(float), typeof(float), typeof(float), typeof(float) });
        foreach (CodeInstruction instruction in instructions)
        {
            if (instruction.Calls(play)) { yield return new CodeInstruction(OpCodes.Ldarg_0); yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(ExplosiveMineAudioPatch), nameof(Play))); }
            else yield return instruction;
        }
    }

    /// <summary>
    /// Returns null instead of playing the stock sound when a trigger replacement exists and the
    /// mine is explosive, because PlayActivation plays the replacement; other mines keep the stock
    /// call.
    /// </summary>
    private static AudioSource Play(Sound sound, Vector3 position, float volume, float falloff, float offscreenVolume, float offscreenFalloff, ItemMine mine)
        => Plugin.Instance.Catalog.GetEffect("vbr explosive mine trigger") && mine.GetComponent<ItemMineExplosive>()
            ? null : sound.Play(position, volume, falloff, offscreenVolume, offscreenFalloff);

    /// <summary>
    /// Plays one clip with a shared game Sound's volume and falloff but at pitch 1 with no
    /// randomness. The finally then restores that Sound's clips and pitch settings so later stock
    /// plays are unaffected.
    /// </summary>
    internal static AudioSource PlayReplacement(Sound sound, AudioClip clip, Vector3 position, float volume = 1f, float falloff = 1f, float offscreenVolume = 1f, float offscreenFalloff = 1f)
    {
        AudioClip[] clips = sound.Sounds; float pitch = sound.Pitch, random = sound.PitchRandom;
        try { sound.Sounds = new[] { clip }; sound.Pitch = 1f; sound.PitchRandom = 0f; return sound.Play(position, volume, falloff, offscreenVolume, offscreenFalloff); }
        finally { sound.Sounds = clips; sound.Pitch = pitch; sound.PitchRandom = random; }
    }
}

[HarmonyPatch(typeof(ItemMine), nameof(ItemMine.StateSetRPC))]
internal static class ExplosiveMineTriggerEntryPatch
{
    /// <summary>
    /// Reads ItemMine's private state field, so the state can be compared before and after a
    /// change.
    /// </summary>
    internal static readonly AccessTools.FieldRef<ItemMine, ItemMine.States> State = AccessTools.FieldRefAccess<ItemMine, ItemMine.States>("state");

    /// <summary>
    /// The prefix stores the state from before StateSetRPC runs. The postfix compares it with the
    /// state afterwards, so the activation plays only on a change into Triggering, not when
    /// Triggering is set again, and only for explosive mines.
    /// </summary>
    private static void Prefix(ItemMine.States ___state, out ItemMine.States __state) => __state = ___state;
    private static void Postfix(ItemMine __instance, ItemMine.States ___state, ItemMine.States __state)
    {
        if (__state != ItemMine.States.Triggering && ___state == ItemMine.States.Triggering && __instance.GetComponent<ItemMineExplosive>())
            PlayActivation(__instance);
    }

    internal static void PlayActivation(ItemMine mine)
    {
        // Does nothing when the catalog has no trigger effect; otherwise plays it with the mine's
        // beep Sound settings at the mine's position.
        AudioClip clip = Plugin.Instance.Catalog.GetEffect("vbr explosive mine trigger");
        if (clip) ExplosiveMineAudioPatch.PlayReplacement(mine.soundTriggereringBeep, clip, mine.transform.position);
    }
}

[HarmonyPatch(typeof(ItemMineExplosive), nameof(ItemMineExplosive.OnTriggered))]
internal static class ExplosiveMineInstantTriggerPatch
{
    /// <summary>
    /// Runs before OnTriggered, so the state read is the one the mine had before that method ran.
    /// </summary>
    private static void Prefix(ItemMineExplosive __instance)
    {
        ItemMine mine = __instance.GetComponent<ItemMine>();
        // A mine triggered straight from the armed state skips the Triggering
        // entry, so play the activation beep here.
        if (mine && ExplosiveMineTriggerEntryPatch.State(mine) == ItemMine.States.Armed) ExplosiveMineTriggerEntryPatch.PlayActivation(mine);
    }
}

// Suppress the stock blast sound only for the explosive mine and play the
// remapped local and paired global clips at that blast's position.
[HarmonyPatch(typeof(ParticleScriptExplosion), nameof(ParticleScriptExplosion.Spawn))]
internal static class ExplosiveMineBlastPatch
{
    private static void Prefix(ParticleScriptExplosion __instance, Vector3 position, float size, ref bool disableSound)
    {
        // Keeps the stock sound when sound is already disabled, for explosions smaller than 0.5,
        // and for explosion objects without an explosive mine component.
        if (disableSound || size < 0.5f || !__instance.GetComponent<ItemMineExplosive>()) return;
        ClipCatalog catalog = Plugin.Instance.Catalog;
        AudioClip blast = catalog.GetEffect("vbr explosive mine blast");
        AudioClip global = catalog.GetEffect("vbr explosive mine blast global");
        // Both clips and a preset are required; if any is missing, nothing is replaced and the
        // stock sound plays.
        if (!blast || !global || !__instance.explosionPreset) return;
        ExplosionPreset preset = __instance.explosionPreset;
        ExplosiveMineAudioPatch.PlayReplacement(preset.explosionSoundBig, blast, position);
        ExplosiveMineAudioPatch.PlayReplacement(preset.explosionSoundBigGlobal, global, position);
        // Set only after both replacements have played, so a missing clip never leaves the blast
        // silent.
        disableSound = true;
    }
}
