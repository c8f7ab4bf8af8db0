/*
 * Gives one enemy animation component a separate set of replacement sounds, read from another
 * game's locally installed asset store, and swaps them in only while RugratAppearance reports that
 * enemy as active. Bind maps each Sound field of an EnemyValuableThrowerAnim to a cue. Load runs
 * once as a coroutine: it reads the asset index, checks each file's SHA-1, decodes the clips and
 * raises quiet ones. TryResolve, Pitch and PlaybackGain then answer per Sound. Loading is
 * all-or-nothing: any failure or missing cue discards every clip and leaves Ready false. A Harmony
 * prefix mutes the stun loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using BribeZa.Visuals;

namespace BribeZa.Audio;

/// <summary>Original Minecraft Java cues supplied only to REPO's rendered Rugrat.</summary>
internal static class CopperGolemAudio
{
    /// <summary>
    /// The first nine cues each correspond to one sound event read by ReadInputs. SilentLoop never
    /// gets clips and only marks the stun loop for muting.
    /// </summary>
    private enum Cue
    {
        Step, Hurt, Death, Spawn, Spin, Get, NoGet, Drop, NoDrop,
        SilentLoop
    }
    private sealed class Binding
    {
        internal readonly EnemyValuableThrowerAnim Owner;
        internal readonly Cue Event;
        internal Binding(EnemyValuableThrowerAnim owner, Cue cue)
        { Owner = owner; Event = cue; }
    }
    private sealed class Input
    {
        internal readonly Cue Event; internal readonly List<(string, string)> Files = new();
        internal Input(Cue cue) => Event = cue;
    }
    /// <summary>
    /// Weak keys let a bound Sound be collected along with its owner. The field is not readonly so
    /// that Dispose can replace the whole table.
    /// </summary>
    private static ConditionalWeakTable<Sound, Binding> bindings = new();
    private static readonly Dictionary<Cue, AudioClip[]> clips = new();
    private static readonly HashSet<AudioClip> owned = new();
    private static readonly VariantPicker picker = new();
    /// <summary>
    /// Set by the first Load, so later calls return at once even after a failure; only Dispose
    /// resets it.
    /// </summary>
    private static bool attempted;
    internal static bool Ready { get; private set; }
    internal static int LoadedCount => owned.Count;

    internal static void Bind(EnemyValuableThrowerAnim owner)
    {
        // Remove comes before Add because ConditionalWeakTable.Add throws on an existing key, so
        // calling Bind again replaces the earlier cue.
        void bind(Sound sound, Cue cue)
        {
            if (sound is null) return;
            bindings.Remove(sound);
            bindings.Add(sound, new(owner, cue));
        }

        // Several fields share a cue; for example, footsteps, small footsteps and landing all draw
        // from the step clips, and stun maps to SilentLoop for muting.
        bind(owner.footstepSound, Cue.Step);
        bind(owner.footstepSmallSound, Cue.Step);
        bind(owner.moveShortSound, Cue.Spin);
        bind(owner.moveLongSound, Cue.Spin);
        bind(owner.spawnSound, Cue.Spawn);
        bind(owner.despawnSound, Cue.NoDrop);
        bind(owner.jumpSound, Cue.Spin);
        bind(owner.landSound, Cue.Step);
        bind(owner.noticeSound, Cue.NoGet);
        bind(owner.pickupIntroSound, Cue.Get);
        bind(owner.pickupOutroTellSound, Cue.NoDrop);
        bind(owner.pickupOutroThrowSound, Cue.Drop);
        bind(owner.stunSound, Cue.SilentLoop);
        bind(owner.stunStopSound, Cue.Spin);
        bind(owner.hurtSound, Cue.Hurt);
        bind(owner.deathSound, Cue.Death);
    }
    /// <summary>
    /// Requires a successful load, a live owner (Unity's bool conversion is false once it is
    /// destroyed), the effects toggle, and the alternate appearance being active on that owner.
    /// </summary>
    private static bool Enabled(Binding binding) =>
        Ready && binding.Owner && Plugin.Instance.Effects.Value &&
        RugratAppearance.IsActive(binding.Owner);
    internal static bool TryResolve(AudioClip original, Sound owner, out AudioClip replacement)
    {
        // Defaults to the original, so callers can use replacement even when false is returned.
        replacement = original;
        if (!bindings.TryGetValue(owner, out var binding) || !Enabled(binding) ||
            !clips.TryGetValue(binding.Event, out var values)) return false;
        replacement = values[picker.Next(values.Length)];
        return true;
    }
    internal static float Pitch(Sound owner, float vanilla)
    {
        if (!bindings.TryGetValue(owner, out var binding) || !Enabled(binding) ||
            !clips.ContainsKey(binding.Event)) return vanilla;
        // A fixed pitch of 1 plays the replacement at its recorded speed, whatever pitch the game
        // chose.
        return 1f;
    }
    internal static float PlaybackGain(Sound owner)
    {
        if (!bindings.TryGetValue(owner, out var binding) || !Enabled(binding)) return 1f;
        // Hurt and Death, which NormalizeCue leaves untouched, play at 2.5 and 3 times gain. Other
        // cues, and unbound or disabled sounds, get 1.
        return binding.Event switch
        { Cue.Hurt => 2.5f, Cue.Death => 3f, _ => 1f };
    }
    internal static bool IsOwned(AudioClip clip) => clip && owned.Contains(clip);
    /// <summary>
    /// True only for an enabled stun-loop binding, so the native stun loop still plays when the
    /// replacement is off.
    /// </summary>
    internal static bool SuppressLoop(Sound owner) =>
        bindings.TryGetValue(owner, out var binding) &&
        binding.Event == Cue.SilentLoop && Enabled(binding);
    internal static IEnumerator Load()
    {
        if (attempted) yield break;
        attempted = true;
        List<Input> inputs = null;
        try { inputs = ReadInputs(); }
        catch (Exception e) { Plugin.Instance.Warn("Copper Golem audio unavailable; using native Rugrat sounds. " + e.Message); }
        // If ReadInputs threw, inputs is null and the coroutine ends with Ready false; attempted
        // stays true, so no retry happens.
        if (inputs is null) yield break;
        var failed = false;
        foreach (var input in inputs)
        {
            var available = new List<AudioClip>();
            foreach (var file in input.Files)
            {
                // Item1 is the sound identity used for naming and logging, and Item2 is the
                // verified local object path returned by Hash.
                var uri = new Uri(file.Item2).AbsoluteUri;
                using var request = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.OGGVORBIS);
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                { failed = true; Plugin.Instance.Warn("Copper Golem clip failed to decode: " + file.Item1 + ": " + request.error); continue; }
                var clip = DownloadHandlerAudioClip.GetContent(request);
                // Reject absent, empty, overly long or multichannel clips.
                if (!clip || clip.samples <= 0 || clip.length <= 0 || clip.length > 30f || clip.channels > 2)
                {
                    // A decoded but rejected clip is destroyed here because it never enters owned.
                    if (clip) UnityEngine.Object.Destroy(clip);
                    failed = true; continue;
                }
                // NormalizeCue may return a new clip and destroy the decoded one, so only its
                // result is named and tracked.
                clip = NormalizeCue(clip, input.Event, file.Item1);
                clip.name = "VBR/Minecraft/" + file.Item1;
                available.Add(clip);
                owned.Add(clip);
            }
            // Any file missing from a cue's list marks the whole load as failed.
            if (available.Count != input.Files.Count) failed = true;
            if (available.Count > 0) clips[input.Event] = available.ToArray();
        }
        // ReadInputs adds nine cues. Anything short of all nine, or any failed file, discards
        // everything, so Enabled stays false and playback remains fully native.
        if (failed || clips.Count != 9)
        {
            ClearClips();
            Plugin.Instance.Warn("Copper Golem audio was incomplete; retaining native Rugrat audio. Restart after repairing the Minecraft Java 1.21.11 assets.");
        }
        else
        {
            Ready = true;
            Plugin.Instance.InfoLog($"Copper Golem audio ready: {owned.Count} original local Minecraft Java 1.21.11 clips; native Sound owners, pitch 1.");
        }
    }
    private static AudioClip NormalizeCue(AudioClip source, Cue cue, string name)
    {
        // Only the spin and item cues are peak-normalised; every other cue is returned unchanged.
        if (cue is not (Cue.Spin or Cue.Get or Cue.NoGet or Cue.Drop or Cue.NoDrop)) return source;
        AudioClip gained = null;
        try
        {
            // GetData fills interleaved samples for all channels, so the buffer needs samples
            // times channels entries.
            var samples = new float[source.samples * source.channels];
            if (!source.GetData(samples, 0))
            { Plugin.Instance.Warn("Copper Golem cue gain unavailable; using original decoded samples: " + name); return source; }
            var peak = 0f;
            foreach (var sample in samples)
            {
                if (float.IsNaN(sample) || float.IsInfinity(sample))
                    return source; // Preserve original data if decoding supplies invalid samples.
                peak = Mathf.Max(peak, Mathf.Abs(sample));
            }
            if (peak <= 0f) return source;
            const float Target = .7f, MaxGain = 12f;
            // Example: a peak of 0.1 gives 0.7 / 0.1 = 7x. A peak of 0.02 would need 35x and is
            // clamped to 12x. A peak of 0.9 gives about 0.78, clamped up to 1, so the clip is
            // returned unchanged.
            var gain = Mathf.Clamp(Target / peak, 1f, MaxGain);
            if (gain <= 1f) return source;
            for (var index = 0; index < samples.Length; index++) samples[index] *= gain;
            // A new clip with the same length, channel count and frequency receives the scaled
            // samples, and the source is destroyed only after SetData succeeds.
            gained = AudioClip.Create("VBR/Minecraft/" + name, source.samples, source.channels, source.frequency, false);
            if (!gained.SetData(samples, 0))
            { UnityEngine.Object.Destroy(gained); Plugin.Instance.Warn("Copper Golem cue gain could not be applied; using original decoded samples: " + name); return source; }
            UnityEngine.Object.Destroy(source);
            Plugin.Instance.InfoLog($"Copper Golem cue gain: {name}, {gain:F2}x, peak {peak * gain:F3}; original local file unchanged.");
            return gained;
        }
        catch (Exception e)
        {
            // On an exception, any partly built clip is destroyed and the untouched source is
            // kept.
            if (gained) UnityEngine.Object.Destroy(gained);
            Plugin.Instance.Warn("Copper Golem cue gain unavailable; using original decoded samples: " + name + ": " + e.Message);
            return source;
        }
    }
    private static List<Input> ReadInputs()
    {
        string assets;
        JObject objects;
        // All paths below derive from the other game's launcher folder under the user's
        // application-data directory.
        var mcRoot = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.ApplicationData), ".minecraft");
        var assetIndexId = (string)ReadJson(Path.Combine(mcRoot, "versions", "1.21.11", "1.21.11.json"))
            ["assetIndex"]?["id"] ?? throw new InvalidDataException("Minecraft asset index missing.");
        // The index id becomes part of a file name, so it is limited to 16 characters with no
        // slash, backslash or colon.
        if (assetIndexId.Length > 16 || assetIndexId.IndexOfAny(new[] { '/', '\\', ':' }) >= 0)
            throw new InvalidDataException("Invalid Minecraft asset index.");
        assets = Path.Combine(mcRoot, "assets");
        var index = ReadJson(Path.Combine(assets, "indexes", assetIndexId + ".json"));
        objects = index["objects"] as JObject ?? throw new InvalidDataException("Minecraft asset objects missing.");
        // The sound-event manifest is itself a hashed object, so it is located and
        // checksum-verified through Hash, as each clip is.
        var sounds = ReadJson(Hash("minecraft/sounds.json"));
        var result = new List<Input>();
        void add(Cue cue, string suffix)
        {
            // Each event must list 1 to 32 sounds, and each entry may be a bare string or an
            // object with a name.
            if (sounds["entity.copper_golem." + suffix]?["sounds"] is not JArray arr || arr.Count == 0 || arr.Count > 32)
                throw new InvalidDataException("Missing Copper Golem sound event: " + suffix);
            var input = new Input(cue);
            foreach (var token in arr)
            {
                var n = token.Type == JTokenType.String ? (string)token : (string)token["name"];
                // Only clips inside the Copper Golem sound folder are accepted.
                if (n is null || !n.StartsWith("mob/coppergolem/", StringComparison.Ordinal) || n.Contains("..")) throw new InvalidDataException("Unexpected Copper Golem clip identity.");
                input.Files.Add((n, Hash("minecraft/sounds/" + n + ".ogg")));
            }
            result.Add(input);
        }
        // Exactly nine events are added, one per cue, matching the count checked after loading.
        add(Cue.Step, "step"); add(Cue.Hurt, "hurt"); add(Cue.Death, "death");
        add(Cue.Spawn, "spawn"); add(Cue.Spin, "spin"); add(Cue.Get, "no_item_get");
        add(Cue.NoGet, "no_item_no_get"); add(Cue.Drop, "item_drop"); add(Cue.NoDrop, "item_no_drop");
        return result;

        JObject ReadJson(string path)
        {
            var file = new FileInfo(path);
            // No Minecraft cue manifest or asset index is anywhere near this size.
            if (!file.Exists || file.Length > 8L * 1024 * 1024)
                throw new FileNotFoundException("Missing or invalid Minecraft resource metadata: " + file.Name);
            return JObject.Parse(File.ReadAllText(path));
        }
        string Hash(string identity)
        {
            var hash = (string)objects[identity]?["hash"] ?? throw new FileNotFoundException("Minecraft asset is not indexed: " + identity);
            if (hash.Length != 40 || !System.Text.RegularExpressions.Regex.IsMatch(hash, "^[a-f0-9]{40}$"))
                throw new InvalidDataException("Invalid Minecraft asset hash.");
            // Objects live in a folder named by the hash's first two characters; for example, a
            // hash starting "ab" lives at objects/ab/<full hash>.
            var path = Path.Combine(assets, "objects", hash.Substring(0, 2), hash);
            var info = new FileInfo(path);
            if (!info.Exists || info.Length <= 0 || info.Length > 8L * 1024 * 1024)
                throw new FileNotFoundException("Missing or invalid local Minecraft asset: " + identity);
            // The file is hashed with SHA-1, and the result is compared with the indexed hash as
            // lowercase hex without dashes.
            using var stream = File.OpenRead(path);
            using var sha1 = SHA1.Create();
            // Detects a modified asset before bytes become audible.
            if (BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "").ToLowerInvariant() != hash)
                throw new InvalidDataException("Minecraft asset hash mismatch: " + identity);
            return path;
        }
    }
    private static void ClearClips()
    {
        // Ready is cleared first so the resolve methods stop returning clips before those clips
        // are destroyed.
        Ready = false;
        foreach (var clip in owned) if (clip) UnityEngine.Object.Destroy(clip);
        clips.Clear(); owned.Clear();
    }
    internal static void Dispose()
    {
        ClearClips();
        // A new table drops every binding, and resetting attempted lets the next Load read the
        // assets again.
        bindings = new();
        attempted = false;
    }
}

[HarmonyPatch(typeof(Sound), nameof(Sound.PlayLoop))]
internal static class CopperGolemStunLoopPatch
{
    /// <summary>
    /// Rewrites the playing argument to false before PlayLoop runs, whenever the stun-loop binding
    /// is enabled.
    /// </summary>
    private static void Prefix(Sound __instance, ref bool playing)
    {
        if (CopperGolemAudio.SuppressLoop(__instance)) playing = false;
    }
}
