// Stand-in for the mod loader's configuration file: entries bound by section and key, kept in a .cfg text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration;

public sealed class ConfigDefinition
{
    public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    public string Section { get; }
    public string Key { get; }
}

public sealed class SettingChangedEventArgs : EventArgs
{
    public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    public ConfigEntryBase ChangedSetting { get; }
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, string description)
    {
        ConfigFile = file; Definition = definition; SettingType = settingType; DefaultValue = defaultValue; Description = description;
    }

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public string Description { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => Format(BoxedValue);
    public void SetSerializedValue(string value) { BoxedValue = Parse(value); }

    internal string Format(object value) => SettingType == typeof(bool) ? value.ToString().ToLowerInvariant() : Convert.ToString(value, CultureInfo.InvariantCulture);

    internal object Parse(string value) => SettingType.IsEnum ? Enum.Parse(SettingType, value.Trim(), true)
        : SettingType == typeof(bool) ? bool.Parse(value.Trim())
        : Convert.ChangeType(value.Trim(), SettingType, CultureInfo.InvariantCulture);
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    T value;

    internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, string description)
        : base(file, definition, typeof(T), defaultValue, description) { value = defaultValue; }

    public event EventHandler SettingChanged;

    public T Value
    {
        get => value;
        set
        {
            if (EqualityComparer<T>.Default.Equals(this.value, value)) { return; }
            this.value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
            ConfigFile.OnSettingChanged(this);
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }
}

public sealed class ConfigFile
{
    static readonly ManualLogSource log = new("BepInEx");
    readonly Dictionary<(string, string), ConfigEntryBase> entries = new();
    readonly List<ConfigEntryBase> order = new();
    readonly Dictionary<(string, string), string> orphans = new();
    readonly BepInPlugin owner;

    public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
    {
        ConfigFilePath = configPath; owner = ownerMetadata;
        if (File.Exists(configPath)) { Read(false); }
        else if (saveOnInit) { Save(); }
    }

    public string ConfigFilePath { get; }
    public bool SaveOnConfigSet { get; set; } = true;
    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        if (entries.TryGetValue((section, key), out var existing)) { return (ConfigEntry<T>)existing; }
        var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, description);
        if (orphans.Remove((section, key), out string stored))
        {
            // A stored value that fails to parse is dropped here without a log line. BepInEx logs
            // a warning and keeps the default.
            try { entry.SetSerializedValue(stored); } catch (Exception) { }
        }
        entries[(section, key)] = entry; order.Add(entry);
        if (SaveOnConfigSet) { Save(); }
        return entry;
    }

    /// <summary>Re-reads the file; entries whose value changed raise SettingChanged. Throws on a malformed file.</summary>
    public void Reload() => Read(true);

    // At load (strict false) a line that cannot be read is reported in the log and skipped rather than thrown.
    void Read(bool strict)
    {
        var values = new Dictionary<(string, string), string>();
        string section = "";
        int number = 0;
        foreach (string raw in File.ReadAllLines(ConfigFilePath))
        {
            number++;
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) { continue; }
            if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
            int equals = line.IndexOf('=');
            // BepInEx skips a line without '=' silently, both at load and on Reload. This stub
            // warns at load and throws from Reload, and it also rejects a line that starts with
            // '='.
            if (equals <= 0)
            {
                string error = $"Malformed line {number} in {Path.GetFileName(ConfigFilePath)}: \"{line}\"";
                if (strict) { throw new FormatException(error); }
                log.LogWarning(error + "; skipped");
                continue;
            }
            values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
        }
        var parsed = new List<(ConfigEntryBase, object)>();
        foreach (var pair in values)
        {
            if (!entries.TryGetValue(pair.Key, out var entry)) { orphans[pair.Key] = pair.Value; continue; }
            try { parsed.Add((entry, entry.Parse(pair.Value))); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException)
            {
                // BepInEx logs and ignores a value it cannot parse. Here a bad value throws even
                // while the constructor loads the file, so building the ConfigFile fails.
                throw new FormatException($"Invalid value \"{pair.Value}\" for {pair.Key.Item1}.{pair.Key.Item2}", e);
            }
        }
        bool save = SaveOnConfigSet;
        SaveOnConfigSet = false;
        try { foreach (var (entry, value) in parsed) { entry.BoxedValue = value; } }
        finally { SaveOnConfigSet = save; }
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        var text = new StringBuilder();
        if (owner != null) { text.AppendLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}").AppendLine($"## Plugin GUID: {owner.GUID}").AppendLine(); }
        string section = null;
        // Only bound entries are written, in bind order, so values held in orphans disappear from
        // the file on the next save. BepInEx writes orphaned values back and groups entries by
        // sorted section.
        foreach (var entry in order)
        {
            if (entry.Definition.Section != section) { section = entry.Definition.Section; text.AppendLine($"[{section}]").AppendLine(); }
            text.AppendLine("## " + entry.Description)
                .AppendLine("# Setting type: " + entry.SettingType.Name)
                .AppendLine("# Default value: " + entry.Format(entry.DefaultValue))
                .AppendLine(entry.Definition.Key + " = " + entry.GetSerializedValue()).AppendLine();
        }
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    internal void OnSettingChanged(ConfigEntryBase entry)
    {
        SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        if (SaveOnConfigSet) { Save(); }
    }
}
