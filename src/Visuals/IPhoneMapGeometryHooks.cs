/*
 * Harmony postfixes on whichever of Map's AddFloor, AddWall and AddRoomVolume methods exist; each
 * one flags that map's IPhoneMapView to rescan its renderers.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace BribeZa.Visuals;

[HarmonyPatch]
static class IPhoneMapGeometryHooks
{
    static IEnumerable<MethodBase> TargetMethods()
    {
        foreach (string name in new[]{"AddFloor", "AddWall", "AddRoomVolume"})
            if (AccessTools.Method(typeof(Map), name) is { } method) yield return method;
    }

    static void Postfix(Map __instance) => IPhoneMapView.MarkDirty(__instance);
}
