// Test host: starts the game folder and the plug-in through the example's GameHost, collects the log; runs the example itself.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BribeZa.Tests;

/// <summary>
/// One running game per instance in its own temp folder; disposing it resets the engine loop before
/// the next test starts one.
/// </summary>
sealed class Game : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps each game's folder apart from any other, including folders
    /// left behind.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "bribeza-test-" + Guid.NewGuid().ToString("N"));
    public readonly List<string> Log = new();

    public Game(Action<string> editPluginFolder = null)
    {
        // Subscribing before Start captures the lines logged during startup; the five frames
        // afterwards let the plug-in finish loading.
        ManualLogSource.LineWritten += Collect;
        GameHost.Start(Root, editPluginFolder);
        Frames(5);
    }

    public string PluginFolder => Path.Combine(Root, "BepInEx", "plugins", "BribeZa");
    public string ConfigFile => Path.Combine(Root, "BepInEx", "config", Plugin.Id + ".cfg");
    public void Frames(int count) { EngineLoop.Run(count); }
    /// <summary>
    /// One tick follows the press so it is handled before the call returns.
    /// </summary>
    public void Press(KeyCode key) { EngineLoop.PressKey(key); EngineLoop.Tick(); }
    /// <summary>
    /// Substring match over every line collected since the game started.
    /// </summary>
    public bool Logged(string text) => Log.Any(line => line.Contains(text));
    void Collect(LogLevel level, string line) { lock (Log) { Log.Add(line); } }

    /// <summary>Runs the example as its own process with its temp folder (and so its game folder) under dir.</summary>
    public static string RunExample(string dir, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        foreach (string arg in args) start.ArgumentList.Add(arg);
        start.Environment["TMPDIR"] = dir;
        using Process process = Process.Start(start);
        // Standard error is read asynchronously while standard output is read to the end, so
        // neither pipe can fill up and block the child process.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        // Waits at most 300,000 ms, five minutes, for the example to exit.
        Assert.True(process.WaitForExit(300_000), "example timed out");
        return output + error.Result;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        ManualLogSource.LineWritten -= Collect;
        // IOException during cleanup is ignored, so a folder that cannot be deleted does not fail
        // the test.
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
