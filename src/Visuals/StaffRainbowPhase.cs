/*
 * Gives a wizard staff a hue that cycles around the color wheel. Configure seeds the phase from
 * the clock, and Sample advances it at most once per frame and returns a fully saturated color.
 */
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals
{
    internal sealed class StaffRainbowPhase : MonoBehaviour
    {
        private static readonly AccessTools.FieldRef<ValuableWizardStaff, float> LaserTimer = AccessTools.FieldRefAccess<ValuableWizardStaff, float>("laserTimer");
        private ValuableWizardStaff owner;
        internal float Phase { get; private set; }
        internal float CyclesPerSecond { get; private set; } = 1f / 3f;

        internal void Configure(ValuableWizardStaff staff)
        {
            owner = staff;
            Phase = Mathf.Repeat(Time.time / 3f, 1f);
        }

        private int sampledFrame = -1;
        internal Color Sample()
        {
            if (sampledFrame != Time.frameCount)
            {
                sampledFrame = Time.frameCount;
                // A running laser timer speeds the cycle from one turn per three seconds to one
                // turn per second.
                CyclesPerSecond = owner && LaserTimer(owner) > 0f ? 1f : 1f / 3f;
                Phase = Mathf.Repeat(Phase + Time.deltaTime * CyclesPerSecond, 1f);
            }
            return Color.HSVToRGB(Phase, 1f, 1f);
        }
    }
}
