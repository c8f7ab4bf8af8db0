/*
 * Names the laser cannon clips by their catalog keys and records, for each ItemGunLaser, which
 * Sound objects are its beam loop and charge-up, so callers can ask whether a Sound belongs to a
 * laser.
 */
namespace BribeZa.Audio;

using HarmonyLib;
using System.Runtime.CompilerServices;
using UnityEngine;

internal static class LaserBeamAudio
{
    internal const float RangeMultiplier = 2f;
    internal const string Charge = "item laser cannon buildup loop", BeamLoop = "item laser cannon shoot loop";
    internal static bool IsBeamOneShot(string name) => name is "item laser cannon shoot start" or "item laser cannon shoot stop" or "item laser cannon shoot start global" or "item laser cannon shoot stop global";
}

[HarmonyPatch(typeof(ItemGunLaser), "Start")]
internal static class PhotonBlasterAudio
{
    /// <summary>
    /// Weak tables key on the Sound instance without keeping it alive; GetValue adds an entry only
    /// when the Sound is absent, so the first gun registered for a shared Sound stays recorded.
    /// </summary>
    private static readonly ConditionalWeakTable<Sound, ItemGunLaser> Loops = new();
    private static readonly ConditionalWeakTable<Sound, ItemGunLaser> Charges = new();

    private static void Postfix(ItemGunLaser __instance)
    {
        if (__instance.semiLaser && __instance.semiLaser.soundLaserLoop is Sound loop)
            Loops.GetValue(loop, _ => __instance);
        if (__instance.soundBuildup is Sound charge)
            Charges.GetValue(charge, _ => __instance);
    }

    internal static bool OwnsLoop(Sound sound) => Loops.TryGetValue(sound, out _);
    internal static bool OwnsCharge(Sound sound) => Charges.TryGetValue(sound, out _);
}
