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
    /// <summary>
    /// RepositoryRoot comes from an assembly-level AssemblyMetadata entry with that key. First
    /// throws when there is no such entry, so the type initializer fails before Start can run.
    /// </summary>
    public static readonly string RepositoryRoot = typeof(GameHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepositoryRoot").Value;

    /// <summary>Lays out the game folder at root (plug-in DLL beside the mod's assets, config folder), points the
    /// application-data folder at the stand-in Minecraft install, and loads the plug-in as the game's executable.</summary>
    public static void Start(string root, Action<string> editPluginFolder = null)
    {
        EngineLoop.Reset();
        string plugin = Path.Combine(root, "BepInEx", "plugins", "BribeZa");
        // The plug-in folder is deleted and rebuilt on each Start, so files left by an earlier run
        // or by editPluginFolder never carry over. The config folder and appdata are kept between
        // runs.
        if (Directory.Exists(plugin)) Directory.Delete(plugin, true);
        Directory.CreateDirectory(plugin);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "BribeZa.dll"), Path.Combine(plugin, "BribeZa.dll"), true);
        Copy(Path.Combine(RepositoryRoot, "assets"), plugin);
        // The callback sees the folder after the DLL and assets are copied but before the
        // chainloader scans it, so it can add, change or delete files there.
        editPluginFolder?.Invoke(plugin);
        string appData = Path.Combine(root, "appdata");
        Directory.CreateDirectory(appData);
        string minecraft = Path.Combine(appData, ".minecraft");
        // LinkTarget is non-null only for a link. Deleting an existing link makes the next line
        // recreate it, pointing at this repository's stubs/minecraft. A plain directory at that
        // path is left as it is.
        if (new FileInfo(minecraft).LinkTarget != null) { File.Delete(minecraft); }
        if (!Directory.Exists(minecraft)) { Directory.CreateSymbolicLink(minecraft, Path.Combine(RepositoryRoot, "stubs", "minecraft")); }
        // On Linux, .NET resolves the application-data folder from XDG_CONFIG_HOME, so that folder
        // becomes appdata, with the link above inside it as .minecraft.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        Paths.SetRoot(root, "REPO.exe");
        Chainloader.Start();
        GameWorld.ShowSplashScreen();
        EngineLoop.Run(30);
        GameWorld.ShowMainMenu();
    }

    /// <summary>
    /// Copies every file under from into to, keeping relative paths and overwriting existing files.
    /// Only files are walked, so empty directories are not recreated.
    /// </summary>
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
        var inputs = new List<(int frame, Action input)>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length) { frames = int.Parse(args[++i]); }
            else if ((args[i] == "--key" || args[i] == "--click") && i + 1 < args.Length)
            {
                bool key = args[i] == "--key";
                string value = args[++i];
                // LastIndexOf lets the name itself contain '@'. For example, "a@b@12" gives name
                // "a@b" and frame 12, and "--key space@5" gives KeyCode.Space at frame 5, because
                // the parse ignores case.
                int at = value.LastIndexOf('@');
                string name = at < 0 ? value : value.Substring(0, at);
                KeyCode code = key ? Enum.Parse<KeyCode>(name, true) : KeyCode.None;
                Action input = key ? () => EngineLoop.PressKey(code) : () => EngineLoop.Click(name);
                inputs.Add((at < 0 ? 1 : int.Parse(value.Substring(at + 1)), input));
            }
        }
        string root = Path.Combine(Path.GetTempPath(), "bribeza-game");
        Start(root);
        int frame = 0;
        // The loop stops at the frame limit or once the game asks to quit, so frame ends as the
        // number of ticks run.
        for (; frame < frames && !EngineLoop.QuitRequested; frame++)
        {
            // Inputs fire before that frame's Tick, in argument order. An input at 0 fires before
            // the first tick, and one at or past the limit never fires.
            foreach (var (at, input) in inputs) { if (at == frame) { input(); } }
            EngineLoop.Tick();
        }
        Console.WriteLine($"Ran {frame} frames{(EngineLoop.QuitRequested ? " (the game quit)" : "")}.");
        return 0;
    }
}
