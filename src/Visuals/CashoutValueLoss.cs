/*
 * Reports value lost when a cooler with a CashoutActivity breaks. The prefix records the activity,
 * the valuable and its current dollar value before BreakRPC runs. The postfix calls Damage only if
 * the value dropped, the activity reported being held, and SemiFunc.MasterOnlyRPC passed for the
 * call.
 */
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

[HarmonyPatch(typeof(PhysGrabObjectImpactDetector), nameof(PhysGrabObjectImpactDetector.BreakRPC))]
internal static class CashoutValueLoss
{
    private static readonly AccessTools.FieldRef<ValuableObject, float> Value =
        AccessTools.FieldRefAccess<ValuableObject, float>("dollarValueCurrent");

    private static void Prefix(PhysGrabObjectImpactDetector __instance, Photon.Pun.PhotonMessageInfo _info,
        out (CashoutActivity Activity, ValuableObject Valuable, float Value, bool Local) __state)
    {
        var activity = __instance.GetComponent<CashoutActivity>();
        var valuable = activity ? __instance.GetComponent<ValuableObject>() : null;
        __state = (activity, valuable, valuable ? Value(valuable) : 0f, activity && activity.IsHeld && SemiFunc.MasterOnlyRPC(_info));
    }

    private static void Postfix((CashoutActivity Activity, ValuableObject Valuable, float Value, bool Local) __state)
    {
        // Example: a value of 1000 before the break and 950 after leads to one Damage call.
        if (__state.Local && __state.Activity && __state.Valuable &&
            Value(__state.Valuable) < __state.Value)
        {
            __state.Activity.Damage();
        }
    }
}
