/*
 * After each cart laser's Start, hands its laser, muzzle, both hatch transforms and shoot-particle
 * transform to DarkFountainBeam, then binds FountainCartAccents to the same cart.
 */
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals
{
    [HarmonyPatch(typeof(ItemCartLaser), "Start")]
    internal static class CartFountainBeamPatch
    {
        private static void Postfix(ItemCartLaser __instance)
        {
            DarkFountainBeam.Bind(__instance.semiLaser, __instance.muzzleTransform,
                new Transform[] { __instance.hatchLeft?.transform, __instance.hatchRight?.transform },
                new Transform[] { __instance.shootParticlesTransform });
            FountainCartAccents.Bind(__instance);
        }
    }
}
