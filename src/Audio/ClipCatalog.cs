/*
 * Loads replacement audio clips named by a sound map in the mod folder, plus an optional menu logo
 * texture, and swaps the game's clips for them at play time. Load is a Unity coroutine that
 * decodes each referenced file once and caches it by file name, so rules that share a file also
 * share one clip. It records failed files so they are not retried. Each rule is keyed by the
 * original clip's name, so Resolve, ResolvePitch and EnabledFor look up by that name and honour
 * the plugin's music or effects toggle. Dispose destroys the clips and logo texture the catalog
 * created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Profiling;

namespace BribeZa.Audio;

internal sealed class ClipCatalog : IDisposable
{
    /// <summary>
    /// Holds the decoded variants for one original clip name. Music selects which plugin toggle
    /// enables the rule, and a null Pitch keeps the vanilla pitch.
    /// </summary>
    internal sealed class LoadedRule
    {
        internal readonly bool Music;
        internal readonly AudioClip[] Clips;
        internal readonly float? Pitch;
        internal LoadedRule(bool music, AudioClip[] clips, float? pitch)
        { Music = music; Clips = clips; Pitch = pitch; }
    }
    private readonly VariantPicker picker = new();
    private readonly Dictionary<string, LoadedRule> rules = new(StringComparer.Ordinal);
    /// <summary>
    /// Case-insensitive, so map entries that differ only in letter case reuse one decoded clip.
    /// </summary>
    private readonly Dictionary<string, AudioClip> files =
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Clips this catalog created; IsOwned checks against this set and Dispose destroys its
    /// members.
    /// </summary>
    private readonly HashSet<AudioClip> owned = new();
    /// <summary>
    /// Names already logged as matched, so the diagnostics line appears once per name, for at most
    /// 128 names.
    /// </summary>
    private readonly HashSet<string> reported = new(StringComparer.Ordinal);
    private readonly HashSet<string> failed = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Per-name hit tally, kept only with diagnostics on. Once 128 names are tracked, new names are
    /// no longer added, but tracked names keep counting.
    /// </summary>
    private readonly Dictionary<string, int> hitCounts = new(StringComparer.Ordinal);
    private readonly Plugin plugin;
    private readonly string directory;

    internal bool Ready { get; private set; }
    internal Texture2D Logo { get; private set; }
    internal int PlayHits { get; private set; }
    internal int UniqueFileCount => files.Count;
    internal int RuleCount => rules.Count;
    internal IEnumerable<KeyValuePair<string, LoadedRule>> Rules => rules;
    internal IReadOnlyDictionary<string, int> HitCounts => hitCounts;

    /// <summary>
    /// When no directory is given, the plugin's mod directory becomes the root for the map, sounds
    /// and textures folders.
    /// </summary>
    internal ClipCatalog(Plugin plugin, string directory = null) =>
        (this.plugin, this.directory) = (plugin, directory ?? plugin.ModDirectory);

    internal IEnumerator Load()
    {
        ReplacementMap map = null;
        // A missing or malformed map leaves rules empty, so Resolve hands back every original clip
        // unchanged, and the logo is still attempted.
        try { map = ReplacementMap.Load(Path.Combine(directory, "sound-map.json")); }
        catch (Exception e) { plugin.Warn("Sound map unavailable; using vanilla audio: " + e.Message); }
        if (map is not null)
            foreach (var rule in map.Rules)
            {
                var available = new List<AudioClip>();
                foreach (var name in rule.Files)
                {
                    // A name that already failed in this load is skipped silently, so one bad file
                    // is warned about once even if several rules list it.
                    if (failed.Contains(name)) continue;
                    if (!files.TryGetValue(name, out var clip))
                    {
                        var path = Path.Combine(directory, "sounds", name);
                        if (!File.Exists(path)) { failed.Add(name);
                            plugin.Warn("Missing sound; vanilla/remaining variants will be used: " + name); continue; }
                        // The local path becomes a file URI so UnityWebRequest can decode it, and
                        // the yield below suspends the coroutine until decoding finishes.
                        using var request = UnityWebRequestMultimedia.GetAudioClip(
                            new Uri(path).AbsoluteUri, AudioType.OGGVORBIS);
                        var handler = (DownloadHandlerAudioClip)request.downloadHandler;
                        // Music is requested compressed and streamed while effects are fully
                        // decoded; the music log line below records what Unity actually reported.
                        handler.compressed = rule.Category == "music";
                        handler.streamAudio = rule.Category == "music";
                        yield return request.SendWebRequest();
                        if (request.result != UnityWebRequest.Result.Success)
                        { plugin.Warn("Cannot load " + name + "; keeping vanilla: " + request.error);
                            failed.Add(name); continue; }
                        clip = DownloadHandlerAudioClip.GetContent(request);
                        if (!clip) { failed.Add(name); plugin.Warn("No decoded clip for " + name); continue; }
                        clip.name = "VBR/" + name;
                        if (rule.Category == "music")
                            plugin.InfoLog($"Music load: {name}; requestedStream={handler.streamAudio}, requestedCompressed={handler.compressed}, reportedLoadType={clip.loadType}, nativeObjectBytes={Profiler.GetRuntimeMemorySizeLong(clip)}");
                        files.Add(name, clip); owned.Add(clip);
                    }
                    available.Add(clip);
                }
                // A rule whose files all failed is dropped, so the game keeps its own clip. A
                // later rule with the same Clip key overwrites an earlier one.
                if (available.Count > 0) rules[rule.Clip] = new LoadedRule(
                    rule.Category == "music", available.ToArray(), rule.Pitch);
            }
        try
        {
            var logoPath = Path.Combine(directory, "textures", "new_logo.png");
            if (File.Exists(logoPath))
            {
                // LoadImage resizes the texture to the PNG's dimensions; if it returns false, the
                // texture is destroyed and Logo stays unset.
                var logo = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (logo.LoadImage(File.ReadAllBytes(logoPath))) { logo.name = "VBR/MenuLogo"; Logo = logo; }
                else UnityEngine.Object.Destroy(logo);
            }
            else plugin.Warn("Custom logo missing; keeping the game's logo.");
        }
        catch (Exception e) { plugin.Warn("Custom logo unavailable: " + e.Message); }
        // Ready is set even when the map or logo failed, so it only signals that loading has
        // finished.
        Ready = true;
        plugin.InfoLog($"Assets ready: {rules.Count} sound rules, {files.Count} unique audio files; logo {(Logo ? Logo.width + "x" + Logo.height : "vanilla")}.");
    }

    internal AudioClip Resolve(AudioClip original)
    {
        // Null clips, unmapped names and rules whose toggle is off all fall through to the
        // original clip.
        if (!original || !rules.TryGetValue(original.name, out var rule) || !Enabled(rule)) return original;
        PlayHits++;
        if (plugin.Diagnostics.Value && (hitCounts.Count < 128 ||
            hitCounts.ContainsKey(original.name)))
            hitCounts[original.name] = hitCounts.TryGetValue(original.name, out var hits) ? hits + 1 : 1;
        if (plugin.Diagnostics.Value && reported.Count < 128 && reported.Add(original.name))
            plugin.InfoLog("Audio matched: " + original.name + " (" + rule.Clips.Length + " variant(s))");
        // The picker chooses an index from the variant count on every call, so rules with several
        // files vary from play to play.
        return rule.Clips[picker.Next(rule.Clips.Length)];
    }

    /// <summary>Resolves a native one-shot effect by the game's asset key.</summary>
    internal AudioClip GetEffect(string key)
    {
        // A music rule never yields an effect, and an enabled effect rule always returns its first
        // variant without using the picker.
        if (!rules.TryGetValue(key, out var rule) || rule.Music || !Enabled(rule)) return null;
        return rule.Clips[0];
    }
    internal bool IsMusic(string key) => rules.TryGetValue(key, out var rule) && rule.Music;
    /// <summary>
    /// A rule's Pitch overrides the game's value only while the rule is enabled; otherwise, or when
    /// Pitch is null, the vanilla value passes through.
    /// </summary>
    internal float ResolvePitch(AudioClip original, float vanilla) =>
        original && rules.TryGetValue(original.name, out var rule) && Enabled(rule) ? rule.Pitch ?? vanilla : vanilla;
    internal bool IsOwned(AudioClip clip) => clip && owned.Contains(clip);
    internal bool EnabledFor(string key) => rules.TryGetValue(key, out var rule) && Enabled(rule);
    private bool Enabled(LoadedRule rule) => rule.Music ? plugin.Music.Value : plugin.Effects.Value;
    public void Dispose()
    {
        // Destroying runs before the sets are cleared, while every created clip is still reachable
        // through owned.
        foreach (var clip in owned) if (clip) UnityEngine.Object.Destroy(clip);
        if (Logo) UnityEngine.Object.Destroy(Logo);
        // Clearing files and failures means a later Load decodes everything again.
        owned.Clear(); files.Clear(); rules.Clear(); failed.Clear();
    }
}
