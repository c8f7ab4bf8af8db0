using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace BribeZa.Tests;

public class AudioTests
{
    readonly ITestOutputHelper output;
    public AudioTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void Scratch()
    {
        using var game = new Game(folder => { var cfg = Path.Combine(folder, "..", "..", "config"); Directory.CreateDirectory(cfg); File.WriteAllText(Path.Combine(cfg, Plugin.Id + ".cfg"), "[Development]\nRunAudioProbe = true\nDiagnostics = true\n"); });
        game.Frames(1200);
        foreach (var l in game.Log) output.WriteLine(l);
        var dir = Path.Combine(game.Root, "BepInEx", "config", "BribeZa-diagnostics");
        if (Directory.Exists(dir)) foreach (var f in Directory.GetFiles(dir)) output.WriteLine(f + "\n" + File.ReadAllText(f).Substring(0, System.Math.Min(3000, File.ReadAllText(f).Length)));
    }
}
