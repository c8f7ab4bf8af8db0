// Stand-in for the mod loader's log source: prints "[Level  :Source] message" lines and hands them to listeners.
using System;

namespace BepInEx.Logging;

public enum LogLevel { Fatal, Error, Warning, Message, Info, Debug }

public sealed class ManualLogSource
{
    /// <summary>Host-facing: every line written by any source, as printed.</summary>
    public static event Action<LogLevel, string> LineWritten;

    public ManualLogSource(string sourceName) { SourceName = sourceName; }
    public string SourceName { get; }

    public void Log(LogLevel level, object data)
    {
        string line = $"[{level,-7}:{SourceName}] {data}";
        Console.WriteLine(line);
        LineWritten?.Invoke(level, line);
    }

    public void LogInfo(object data) { Log(LogLevel.Info, data); }
    public void LogWarning(object data) { Log(LogLevel.Warning, data); }
    public void LogError(object data) { Log(LogLevel.Error, data); }
    public void LogMessage(object data) { Log(LogLevel.Message, data); }
    public void LogDebug(object data) { Log(LogLevel.Debug, data); }
}
