// Stand-in for the mod loader's chainloader: loads plug-in DLLs from BepInEx/plugins into one manager GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    static readonly ManualLogSource log = new("BepInEx");

    public static GameObject ManagerObject { get; private set; }
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

    /// <summary>Loads every plug-in DLL under Paths.PluginPath whose BepInProcess list (if any) names this executable.</summary>
    public static void Start()
    {
        PluginInfos.Clear();
        ManagerObject = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
        string process = Path.GetFileName(Paths.ExecutablePath);
        // Plug-ins load in path order only. Unlike BepInEx, this stub does no dependency sorting
        // or incompatibility checks.
        foreach (string dll in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
        {
            Assembly assembly = Load(dll);
            foreach (Type type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                if (metadata == null) { continue; }
                var processes = type.GetCustomAttributes<BepInProcess>().ToList();
                if (processes.Count > 0 && !processes.Any(p => string.Equals(p.ProcessName, process, StringComparison.OrdinalIgnoreCase)))
                {
                    log.LogWarning($"Skipping [{metadata.Name} {metadata.Version}]: it is not meant for {process}");
                    continue;
                }
                log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                var info = new PluginInfo { Metadata = metadata, Location = dll };
                BaseUnityPlugin.Loading = info;
                // A plug-in that throws while being added ends Start here. BepInEx instead logs
                // the error and goes on to the next plug-in.
                try { ManagerObject.AddComponent(type); }
                finally { BaseUnityPlugin.Loading = null; }
                PluginInfos[metadata.GUID] = info;
            }
        }
        log.LogMessage($"Chainloader startup complete");
    }

    // An assembly the host process already resolves by name is used rather than loaded twice.
    static Assembly Load(string path)
    {
        try { return Assembly.Load(AssemblyName.GetAssemblyName(path)); }
        catch (FileNotFoundException) { return Assembly.LoadFrom(path); }
    }
}
