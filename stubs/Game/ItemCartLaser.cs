// Stand-in for the game's ItemCartLaser (the C.A.R.T. Laser): fires its SemiLaser and particles while the cannon shoots.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemCartLaser : MonoBehaviour
{
    public SemiLaser semiLaser;
    public Transform muzzleTransform, shootParticlesTransform;
    public ParticleSystem hatchLeft, hatchRight;
    public Transform hatch1Left, hatch1Right, hatch2Left, hatch2Right;
    public float range = 15f;
    private ItemCartCannonMain cannon;
    private ItemCartCannonMain.state previous;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        cannon = GetComponent<ItemCartCannonMain>();
    }

    private void Update()
    {
        if (!cannon) return;
        var state = cannon.StateCurrent;
        if (state != previous)
        {
            if (previous == ItemCartCannonMain.state.Shoot) { if (hatchLeft) hatchLeft.Play(); if (hatchRight) hatchRight.Play(); }
            previous = state;
        }
        if (state == ItemCartCannonMain.state.Shoot && semiLaser && muzzleTransform)
            semiLaser.LaserActive(muzzleTransform.position, muzzleTransform.position + muzzleTransform.forward * range, true, 1f, range, -1f);
    }
}
