/*
 * After each ItemGunLaser's Start, passes its laser, muzzle, overheat particle, muzzle-flash
 * particle and crack particle transforms to DarkFountainBeam, then binds PhotonFountainCharge to
 * the gun.
 */
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals
{
    [HarmonyPatch(typeof(ItemGunLaser), "Start")]
    internal static class PhotonFountainBeamPatch
    {
        private static void Postfix(ItemGunLaser __instance)
        {
            DarkFountainBeam.Bind(__instance.semiLaser, __instance.muzzleTransform,
                new Transform[] { __instance.particleOverHeat?.transform },
                new Transform[] { __instance.muzzleFlashParticle?.transform, __instance.particleInitialCrack?.transform });
            PhotonFountainCharge.Bind(__instance);
        }
    }
}
