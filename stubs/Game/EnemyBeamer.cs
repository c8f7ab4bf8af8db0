// Stand-in for the game's EnemyBeamer: the Beamer controller, which charges (nose glow) and then fires its laser ahead.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EnemyBeamer : MonoBehaviour
{
    public SemiLaser laser;
    public EnemyBeamerAnim anim;
    public float chargeTime = 1.5f, shootTime = 2f, restTime = 3f;
    private float timer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        if (!anim) anim = GetComponentInChildren<EnemyBeamerAnim>(true);
    }

    private void Update()
    {
        timer += Time.deltaTime;
        var cycle = timer % (chargeTime + shootTime + restTime);
        anim.noseEmission = cycle < chargeTime + shootTime;
        if (cycle < chargeTime || cycle >= chargeTime + shootTime || !laser) return;
        var start = laser.transform.position;
        laser.LaserActive(start, start + laser.transform.forward * 8f, true, 8f, 12f, -1f);
    }
}
