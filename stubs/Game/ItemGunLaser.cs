// Stand-in for the game's ItemGunLaser (the Photon Blaster): drives its SemiLaser, particles and sounds from the ItemGun state.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemGunLaser : MonoBehaviour
{
    public SemiLaser semiLaser;
    public Transform muzzleTransform;
    public ParticleSystem particleOverHeat, muzzleFlashParticle, particleInitialCrack, particleBuildUp;
    public Sound soundBuildup;
    public float range = 15f;
    private ItemGun itemGun;
    private ItemGun.State previous;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        itemGun = GetComponent<ItemGun>();
        if (particleBuildUp) particleBuildUp.Stop();
    }

    private void Update()
    {
        if (!itemGun) return;
        var state = itemGun.StateCurrent;
        if (soundBuildup != null && soundBuildup.Source) soundBuildup.PlayLoop(state == ItemGun.State.Buildup, 2f, 2f, 1f, 1f);
        if (state != previous)
        {
            if (state == ItemGun.State.Buildup && particleBuildUp) particleBuildUp.Play();
            if (previous == ItemGun.State.Buildup && particleBuildUp) particleBuildUp.Stop();
            if (state == ItemGun.State.Shooting) { if (particleInitialCrack) particleInitialCrack.Play(); if (muzzleFlashParticle) muzzleFlashParticle.Play(); }
            if (previous == ItemGun.State.Shooting && particleOverHeat) particleOverHeat.Play();
            previous = state;
        }
        if (state == ItemGun.State.Shooting && semiLaser && muzzleTransform)
            semiLaser.LaserActive(muzzleTransform.position, muzzleTransform.position + muzzleTransform.forward * range, true, 1f, range, -1f);
    }
}
