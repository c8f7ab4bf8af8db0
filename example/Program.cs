// The start: does the loader's and the game's part — lays out a game folder, loads the plug-in through the
// chainloader, shows the splash screen and main menu, and runs the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

public static class GameHost
{
    public static readonly string RepositoryRoot = typeof(GameHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepositoryRoot").Value;

    /// <summary>Lays out the game folder at root (plug-in DLL beside the mod's assets, config folder), points the
    /// application-data folder at the stand-in Minecraft install, and loads the plug-in as the game's executable.</summary>
    public static void Start(string root, Action<string> editPluginFolder = null)
    {
        EngineLoop.Reset();
        string plugin = Path.Combine(root, "BepInEx", "plugins", "BribeZa");
        Directory.CreateDirectory(plugin);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "BribeZa.dll"), Path.Combine(plugin, "BribeZa.dll"), true);
        Copy(Path.Combine(RepositoryRoot, "assets"), plugin);
        editPluginFolder?.Invoke(plugin);
        string appData = Path.Combine(root, "appdata");
        Directory.CreateDirectory(appData);
        string minecraft = Path.Combine(appData, ".minecraft");
        if (!Directory.Exists(minecraft)) { Directory.CreateSymbolicLink(minecraft, Path.Combine(RepositoryRoot, "stubs", "minecraft")); }
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        Paths.SetRoot(root, "REPO.exe");
        Chainloader.Start();
        GameWorld.ShowSplashScreen();
        EngineLoop.Run(30);
        GameWorld.ShowMainMenu();
    }

    static void Copy(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }

    public static int Main(string[] args)
    {
        int frames = 600;
        var keys = new List<(int frame, KeyCode key)>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length) { frames = int.Parse(args[++i]); }
            else if (args[i] == "--key" && i + 1 < args.Length)
            {
                string[] parts = args[++i].Split('@');
                keys.Add((parts.Length > 1 ? int.Parse(parts[1]) : 1, Enum.Parse<KeyCode>(parts[0], true)));
            }
        }
        string root = Path.Combine(Path.GetTempPath(), "bribeza-game");
        Start(root);
        int frame = 0;
        for (; frame < frames && !EngineLoop.QuitRequested; frame++)
        {
            foreach (var (at, key) in keys) { if (at == frame) { EngineLoop.PressKey(key); } }
            EngineLoop.Tick();
        }
        Console.WriteLine($"Ran {frame} frames{(EngineLoop.QuitRequested ? " (the game quit)" : "")}.");
        return 0;
    }
}
