/*
 * When a walkie box tracked by the lab map's restock system comes out of the store, the
 * walkie-talkies that appeared during OutOfStore are handed to that restock system. The prefix
 * snapshots every existing ItemWalkieTalkie into Harmony's __state, but only for tracked boxes.
 * The postfix compares a fresh scan with that set and passes the new ones to AdoptWalkies. A null
 * state makes the postfix do nothing for untracked boxes or outside the lab map.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Development;

[HarmonyPatch(typeof(ItemWalkieBox), nameof(ItemWalkieBox.OutOfStore))]
internal static class LabWalkieConversion
{
    private static void Prefix(ItemWalkieBox __instance,
        out HashSet<ItemWalkieTalkie> __state)
    {
        __state = null;
        if (LabSession.InMap && LabSession.Instance.Map &&
            LabSession.Instance.Map.Restock.Tracks(__instance.gameObject))
            __state = new(UnityEngine.Object.FindObjectsOfType<ItemWalkieTalkie>());
    }

    private static void Postfix(ItemWalkieBox __instance,
        HashSet<ItemWalkieTalkie> __state)
    {
        if (__state == null || !LabSession.InMap || !LabSession.Instance.Map)
            return;
        var walkies = UnityEngine.Object.FindObjectsOfType<ItemWalkieTalkie>().Where(x => !__state.Contains(x))
            .Select(x => x.gameObject).ToArray();
        LabSession.Instance.Map.Restock.AdoptWalkies(__instance.gameObject, walkies);
    }
}
