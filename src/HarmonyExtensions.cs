using HarmonyLib;

namespace BribeZa;

/// <summary>
/// The Harmony served here has no UnpatchSelf; this removes every patch made under the instance's
/// own id, which is what Plugin.OnDestroy asks for.
/// </summary>
internal static class HarmonyExtensions
{
    internal static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
