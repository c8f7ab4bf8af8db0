using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BribeZa.Audio;

/// <summary>
/// sound-map.json: the rules that name a game clip and the files in sounds/ that replace it.
/// </summary>
internal sealed class ReplacementMap
{
    public List<ReplacementRule> Rules { get; set; } = new();

    /// <summary>
    /// Throws on a missing or unreadable file, and on a rule without a clip name or file list or with
    /// a null file name, so the catalog warns once instead of stopping halfway through its rules.
    /// </summary>
    internal static ReplacementMap Load(string path)
    {
        var map = JsonConvert.DeserializeObject<ReplacementMap>(File.ReadAllText(path))
            ?? throw new InvalidDataException("empty sound map: " + path);
        map.Rules ??= new();
        foreach (var rule in map.Rules)
            if (rule?.Clip is null || rule.Files is null || System.Array.IndexOf(rule.Files, null) >= 0)
                throw new InvalidDataException("a rule without Clip or Files in " + path);
        return map;
    }
}

/// <summary>
/// One game clip name, its replacement files, "music" or another category, and an optional pitch
/// that overrides the game's.
/// </summary>
internal sealed class ReplacementRule
{
    public string Clip { get; set; }
    public string[] Files { get; set; }
    public string Category { get; set; }
    public float? Pitch { get; set; }
}
