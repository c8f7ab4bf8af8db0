// Stand-in for the mod loader's plug-in base class, its attributes and its metadata.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new System.Version(Version); }
    public string GUID { get; }
    public string Name { get; }
    public System.Version Version { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInProcess : Attribute
{
    public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
    public string ProcessName { get; }
}

public sealed class PluginInfo
{
    public BepInPlugin Metadata { get; internal set; }
    public string Location { get; internal set; }
    public BaseUnityPlugin Instance { get; internal set; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    [ThreadStatic] internal static PluginInfo Loading;

    protected BaseUnityPlugin()
    {
        var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Info = Loading ?? new PluginInfo { Metadata = metadata, Location = GetType().Assembly.Location };
        Info.Instance = this;
        Logger = new ManualLogSource(metadata.Name);
        // BepInEx builds this ConfigFile with saveOnInit false. This stub passes true, so a
        // missing .cfg is written during construction.
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true, metadata);
    }

    public PluginInfo Info { get; }
    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }
}
