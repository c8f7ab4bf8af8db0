namespace BribeZa.Audio;

/// <summary>
/// Teardown hook called by Plugin.OnDestroy. It holds nothing yet.
/// </summary>
internal static class PlayerDeathSignal
{
    internal static void Dispose() { }
}
