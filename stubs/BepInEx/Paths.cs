// Stand-in for the mod loader's paths: the game folder and the BepInEx folders under it.
using System.IO;

namespace BepInEx;

public static class Paths
{
    public static string GameRootPath { get; private set; } = Directory.GetCurrentDirectory();
    public static string ExecutablePath { get; private set; } = Path.Combine(GameRootPath, "REPO.exe");
    public static string ProcessName => Path.GetFileNameWithoutExtension(ExecutablePath);
    public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
    public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");

    /// <summary>Host-facing: the game folder and the executable name the loader runs under.</summary>
    public static void SetRoot(string gameRoot, string executableName)
    {
        GameRootPath = Path.GetFullPath(gameRoot);
        ExecutablePath = Path.Combine(GameRootPath, executableName);
        Directory.CreateDirectory(ConfigPath);
        Directory.CreateDirectory(PluginPath);
    }
}
