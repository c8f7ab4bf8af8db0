// Stand-in for the game's ValuableWizardStaff: a staff valuable that fires its laser from the jewel while laserTimer runs.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ValuableWizardStaff : MonoBehaviour
{
    public SemiLaser semiLaser;
    public ParticleSystem particleSwirl;
    public Transform jewel;
    private float laserTimer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        var swirl = transform.Find("Object/Mesh/Staff/Particle Swirl");
        particleSwirl = swirl ? swirl.GetComponent<ParticleSystem>() : null;
        jewel = transform.Find("Object/Mesh/GameObject");
    }

    public void ShootLaser(float _time) => laserTimer = _time;

    private void Update()
    {
        if (laserTimer <= 0f) return;
        laserTimer -= Time.deltaTime;
        var origin = jewel ? jewel : transform;
        semiLaser.LaserActive(origin.position, origin.position + origin.forward * 10f, true, 1f, 10f, -1f);
        if (particleSwirl && !particleSwirl.isPlaying) particleSwirl.Play();
        if (laserTimer <= 0f && particleSwirl) particleSwirl.Stop();
    }
}
