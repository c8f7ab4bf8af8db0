// Stand-in for the game's EnemyValuableThrowerAnim: the Rugrat visuals, animator states, their pickup and throw events, particles and sounds.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EnemyValuableThrowerAnim : MonoBehaviour
{
    public Transform followTarget;
    public EnemyValuableThrower controller;
    public Enemy enemy;
    public ParticleSystem particleBits, particleDirectionalBits;
    public Sound footstepSound, footstepSmallSound, moveShortSound, moveLongSound, spawnSound, despawnSound, jumpSound, landSound,
        noticeSound, pickupIntroSound, pickupOutroTellSound, pickupOutroThrowSound, stunSound, stunStopSound, hurtSound, deathSound;
    public Animator animator;
    public MeshRenderer[] renderers;
    private EnemyHealth health;
    private EnemyRigidbody physical;
    private string playing;
    private bool wasStunned;
    private float stepTimer, clipTime;
    private int clip;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        animator = GetComponent<Animator>();
        var mesh = transform.Find("Mesh");
        renderers = mesh ? mesh.GetComponentsInChildren<MeshRenderer>(true) : new MeshRenderer[0];
        physical = followTarget ? followTarget.GetComponent<EnemyRigidbody>() : null;
        health = controller ? controller.GetComponent<EnemyHealth>() : null;
        if (health)
        {
            health.onHurt.AddListener(OnHurt);
            health.onDeathStart.AddListener(OnDeath);
        }
        if (animator) animator.Play("Idle", 0, 0f);
    }

    private void OnHurt() => hurtSound?.Play(transform.position);

    private void OnDeath()
    {
        deathSound?.Play(transform.position);
        foreach (var bits in new[] { particleBits, particleDirectionalBits })
            if (bits) { bits.transform.position = transform.position; bits.Play(); }
    }

    private void Update()
    {
        if (followTarget) { transform.position = followTarget.position; transform.rotation = followTarget.rotation; }
        var stunned = enemy && enemy.IsStunned();
        if (stunSound != null && (stunned || wasStunned)) stunSound.PlayLoop(stunned, 2f, 2f, 1f, 1f);
        if (wasStunned && !stunned) stunStopSound?.Play(transform.position);
        wasStunned = stunned;
        if (animator && controller) AnimationEvents();
        if (!animator || !controller || !controller.isActiveAndEnabled) return;
        var moving = physical && new Vector2(physical.velocity.x, physical.velocity.z).magnitude > 0.2f;
        var state = stunned ? "Stun" : controller.currentState switch
        {
            EnemyValuableThrower.State.PickupStart => "Pickup Intro",
            EnemyValuableThrower.State.PickupIdle => moving ? "Pickup Move" : "Pickup Idle",
            EnemyValuableThrower.State.ItemPointMove => "Pickup Move",
            EnemyValuableThrower.State.ThrownItemWait => "Pickup Outro",
            _ => moving ? "Move" : "Idle"
        };
        if (state != playing) { playing = state; animator.Play(state, 0, 0f); }
        if (moving && (stepTimer -= Time.deltaTime) <= 0f) { stepTimer = 0.4f; footstepSound?.Play(transform.position); }
    }

    // The clips' events: pickup half a second into "Pickup Intro", the release 0.3 s into "Pickup Outro".
    private void AnimationEvents()
    {
        var info = animator.GetCurrentAnimatorStateInfo(0);
        if (info.shortNameHash != clip) { clip = info.shortNameHash; clipTime = 0f; }
        float before = clipTime;
        clipTime += Time.deltaTime;
        if (info.IsName("Pickup Intro") && before < .5f && clipTime >= .5f) controller.PickupEvent();
        if (info.IsName("Pickup Outro") && before < .3f && clipTime >= .3f) controller.ThrowEvent();
    }
}
