/*
 * Lets a lab-spawned enemy show or hide Halloween content whatever the real game event is. A
 * LabEnemyVariant on the enemy holds the wanted flag and maps its gnome voices back to itself. The
 * prefix on a fixed list of Halloween-related methods finds the owning variant and opens a scope
 * that sets a static override. The getter patch returns that override while it is set, and the
 * finalizer restores the earlier value even when the method throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Development;

internal sealed class LabEnemyVariant : MonoBehaviour
{
    /// <summary>
    /// Weak keys mean this mapping does not keep voices alive.
    /// </summary>
    static readonly ConditionalWeakTable<EnemyGnomeVoice, LabEnemyVariant> Voices = new();
    internal bool Halloween;

    /// <summary>
    /// Scans instance fields declared directly on each behaviour's type, including inactive
    /// children. Remove comes before Add because Add rejects an existing key, so a later
    /// registration moves the voice to this variant.
    /// </summary>
    internal void RegisterVoices()
    {
        foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (!behaviour) continue;
            foreach (var field in AccessTools.GetDeclaredFields(behaviour.GetType()))
            {
                if (field.IsStatic || field.FieldType != typeof(EnemyGnomeVoice)) continue;
                if (field.GetValue(behaviour) is not EnemyGnomeVoice voice) continue;
                Voices.Remove(voice);
                Voices.Add(voice, this);
            }
        }
    }

    internal static LabEnemyVariant Owner(object instance)
    {
        // Components are resolved through their parents, including inactive ones. A destroyed
        // component, or a destroyed owner found in the table, yields null.
        if (instance is Component component)
            return component ? component.GetComponentInParent<LabEnemyVariant>(true) : null;
        return instance is EnemyGnomeVoice voice && Voices.TryGetValue(voice, out var owner) && owner ? owner : null;
    }
}

internal sealed class LabEnemyEventScope : IDisposable
{
    internal static GameManager.GameEvents? Override;
    readonly GameManager.GameEvents? original;

    internal LabEnemyEventScope(bool halloween)
    {
        // Saving the previous value lets nested scopes restore the outer override when they are
        // disposed in reverse order.
        original = Override;
        Override = halloween ? GameManager.GameEvents.Halloween : GameManager.GameEvents.None;
    }

    public void Dispose() => Override = original;
}

[HarmonyPatch]
internal static class LabEnemyEventPatch
{
    static IEnumerable<MethodBase> TargetMethods()
    {
        foreach (var name in new[]
        {
            "GameEventObjectSwap:Awake", "EnemyFloater:HalloweenAwake", "EnemyFloaterHalloweenState:Awake",
            "EnemyHeadHalloween:Awake", "EnemyShadowHalloween:Awake", "EnemyGnomeVoice:Play",
            "EnemyGnomeVoice:LoopSetup", "EnemyUpscreamAnim:SfxAttack", "EnemyValuable:HalloweenVisualsSetup"
        })
        {
            var parts = name.Split(':');
            yield return AccessTools.Method(AccessTools.TypeByName(parts[0]), parts[1]);
        }
    }

    static void Prefix(object __instance, out LabEnemyEventScope __state)
    {
        // State stays null outside the lab or without an owner, so the finalizer then does
        // nothing.
        __state = null;
        if (!LabSession.InMap || !GameManager.instance) return;
        var owner = LabEnemyVariant.Owner(__instance);
        if (owner) __state = new(owner.Halloween);
    }

    static Exception Finalizer(Exception __exception, LabEnemyEventScope __state)
    {
        __state?.Dispose();
        // Returning the incoming exception rethrows it unchanged.
        return __exception;
    }
}

[HarmonyPatch(typeof(GameManager), "get_currentGameEvent")]
internal static class LabEnemyEventQueryPatch
{
    static bool Prefix(ref GameManager.GameEvents __result)
    {
        // A null override means no scope is open, so the real getter runs.
        if (!LabSession.InMap || LabEnemyEventScope.Override is not { } value) return true;
        __result = value;
        return false;
    }
}
