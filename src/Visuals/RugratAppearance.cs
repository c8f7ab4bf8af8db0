/*
 * Swaps the stock Rugrat visuals for a rigged golem model and poses that model each frame from the
 * thrower's animator state, rigidbody and health. A Harmony postfix on the animator's Awake adds
 * one component per enemy, wires health events and registers it in a static set. The first
 * LateUpdate binds by loading the shared model once and building the replacement object and debris
 * emitters. Later frames reset the rig, pick a base pose, layer idle spins and jump, land and
 * spawn offsets on top, apply it, then raise carry arms toward the pickup target. Show hides or
 * restores the stock renderers, and Dispose tears everything down.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

/// <summary>Displays the rigged golem in place of the stock Rugrat.</summary>
[HarmonyPatch(typeof(EnemyValuableThrowerAnim), "Awake")]
internal sealed class RugratAppearance : MonoBehaviour
{
    /// <summary>
    /// Every live component, so Dispose can reach them all.
    /// </summary>
    private static readonly HashSet<RugratAppearance> Instances = [];
    private static CopperGolemModel model;
    /// <summary>
    /// Set once the model load has run, even if it failed, so a failed load is not retried until
    /// Dispose clears it.
    /// </summary>
    private static bool attempted;
    /// <summary>
    /// Field references that read the rigidbody's private frozen and velocity fields each frame.
    /// </summary>
    private static readonly AccessTools.FieldRef<EnemyRigidbody, bool> Frozen =
        AccessTools.FieldRefAccess<EnemyRigidbody, bool>("frozen");
    private static readonly AccessTools.FieldRef<EnemyRigidbody, Vector3> Velocity =
        AccessTools.FieldRefAccess<EnemyRigidbody, Vector3>("velocity");
    /// <summary>
    /// Seeded per instance from a new Guid so golems created together get different idle spin
    /// schedules.
    /// </summary>
    private readonly System.Random idleRandom = new(Guid.NewGuid().GetHashCode());

    private EnemyValuableThrowerAnim owner;
    private EnemyRigidbody physical;
    private EnemyHealth health;
    private CopperGolemHealth healthStage;
    private Animator animator;
    private GameObject replacement;
    private CopperGolemRig rig;
    private MeshRenderer[] originals;
    private bool[] visibility;
    private CopperGolemDebris[] debris;
    private bool showing, dead;
    private float age, hurtUntil, nextIdleSpin = -1f, idleSpinStarted = -1f;
    private bool idleSpinSoundPlayed;
    private Vector3 restPosition;
    internal bool Showing => showing;
    internal GameObject Replacement => replacement;
    internal CopperGolemRig Rig => rig;

    private static void Postfix(EnemyValuableThrowerAnim __instance)
    {
        RugratAppearance appearance = __instance.gameObject.AddComponent<RugratAppearance>();
        appearance.owner = __instance;
        appearance.physical = __instance.followTarget.GetComponent<EnemyRigidbody>();
        appearance.health = __instance.controller.GetComponent<EnemyHealth>();
        appearance.animator = __instance.GetComponent<Animator>();
        if (appearance.health)
        {
            appearance.healthStage = CopperGolemHealth.For(appearance.health);
            appearance.health.onHurt.AddListener(appearance.Hurt);
            appearance.health.onDeathStart.AddListener(appearance.Death);
        }
        BribeZa.Audio.CopperGolemAudio.Bind(__instance);
        Instances.Add(appearance);
    }

    internal static bool IsActive(EnemyValuableThrowerAnim animationOwner)
    {
        RugratAppearance appearance = animationOwner ? animationOwner.GetComponent<RugratAppearance>() : null;
        // True only when the component is enabled, the golem is currently shown and the setting is
        // on.
        return appearance && appearance.isActiveAndEnabled && appearance.showing && Plugin.Instance.CopperGolemRugrat.Value;
    }

    private bool Bind()
    {
        Transform stock = owner.transform.Find("Mesh");
        // Missing pieces make LateUpdate disable this component, leaving the stock visuals.
        if (!stock || !physical || !animator || !owner.controller.pickupTarget) return false;
        originals = stock.GetComponentsInChildren<MeshRenderer>(true);
        // Binding requires exactly 13 stock mesh renderers; any other count keeps the stock look.
        if (originals.Length != 13)
        {
            Plugin.Instance.Warn("Copper Golem: Rugrat visual layout differs from verified v0.5.0; retaining stock visuals.");
            return false;
        }
        visibility = new bool[originals.Length];
        if (!attempted) { attempted = true; model = CopperGolemModel.Load(); }
        if (model == null) return false;
        replacement = new GameObject("VBR Copper Golem") { layer = stock.gameObject.layer };
        // Created inactive; Show activates it on the first visible frame.
        replacement.SetActive(false);
        replacement.transform.SetParent(owner.transform, false);
        restPosition = new Vector3(0f, -0.5f, 0f);
        replacement.transform.localPosition = restPosition;
        replacement.transform.localScale = Vector3.one * 0.055f;
        rig = model.Attach(replacement.transform, stock.gameObject.layer);
        debris = [
            CopperGolemDebris.Attach(owner.particleBits, model),
            CopperGolemDebris.Attach(owner.particleDirectionalBits, model)];
        return true;
    }

    private void LateUpdate()
    {
        if (!Plugin.Instance.CopperGolemRugrat.Value) { Show(false); return; }
        // Bind runs lazily on the first frame with the setting on; if it fails the component turns
        // itself off.
        if (!replacement && !Bind()) { enabled = false; return; }
        if (!owner || !owner.controller) { Show(false); return; }
        bool throwFrozen = Frozen(physical);
        if (!throwFrozen) age += Time.deltaTime;
        AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(0);
        EnemyValuableThrower.State state = owner.controller.currentState;
        bool stunned = owner.enemy.IsStunned();
        // The Disabled state clears dead, so the slumped pose set by Death does not carry over
        // once the enemy is disabled.
        if (state == EnemyValuableThrower.State.Disabled) dead = false;
        // Pose and position are reset every frame so the rotations below start from rest instead
        // of stacking.
        rig.ResetPose();
        replacement.transform.localPosition = restPosition;
        bool carrying = current.IsName("Pickup Idle") || current.IsName("Pickup Move") || current.IsName("Pickup Move Slow") || current.IsName("Pickup Jump") || current.IsName("Pickup Fall") || current.IsName("Pickup Land") || state == EnemyValuableThrower.State.ItemPointMove;
        bool carryGet = current.IsName("Pickup Intro");
        bool dropOut = current.IsName("Pickup Outro");
        float progress = Mathf.Clamp01(current.normalizedTime);
        bool walking = new Vector2(Velocity(physical).x, Velocity(physical).z).magnitude > 0.2f;
        bool restIdle = !dead && !stunned && !carrying && !carryGet && !dropOut && (current.IsName("Idle") || current.IsName("Move") || current.IsName("Move Slow"));
        float spinProgress = UpdateIdleSpin(restIdle, throwFrozen);
        // Base poses are chosen in priority order: dead or stunned, drop, pick-up, carrying, then
        // walking; the idle spin and state offsets below are layered on top.
        if (dead | stunned)
        {
            rig.SetRotation(rig.Body, new Vector3(20f, 0f, 10f));
            rig.SetRotation(rig.Head, new Vector3(25f, 0f, -15f));
            rig.SetRotation(rig.RightArm, new Vector3(-20f, 0f, 18f));
            rig.SetRotation(rig.LeftArm, new Vector3(-15f, 0f, -18f));
            rig.SetRotation(rig.RightLeg, new Vector3(-25f, 0f, 0f));
            rig.SetRotation(rig.LeftLeg, new Vector3(20f, 0f, 0f));
        }
        else if (dropOut)
        {
            const float sequenceStart = 0.41071427f;
            // Before sequenceStart the arms lerp from -105 to -155 degrees, afterwards from -20 to
            // 0: at progress 0.2 the pitch is about -129, at 0.7 about -10, with the body at 12 ×
            // 0.3 = 3.6.
            float pickToCrossed = Mathf.Lerp(-105f, -155f, Mathf.Clamp01(progress / sequenceStart));
            float crossedToHip = Mathf.Lerp(-20f, 0f, Mathf.Clamp01((progress - sequenceStart) / (1f - sequenceStart)));
            float armPitch = progress < sequenceStart ? pickToCrossed : crossedToHip;
            rig.SetRotation(rig.RightArm, new Vector3(armPitch, 0f, 8f));
            rig.SetRotation(rig.LeftArm, new Vector3(armPitch, 0f, -8f));
            rig.SetRotation(rig.Body, new Vector3(progress < sequenceStart ? -10f : 12f * (1f - progress), 0f, 0f));
        }
        else if (carryGet) rig.Apply(CopperGolemAnimations.Clip.ItemGet, Mathf.Min(2.9999f, progress * 3f));
        else if (carrying || state == EnemyValuableThrower.State.ItemPointMove)
        {
            if (walking) rig.Apply(CopperGolemAnimations.Clip.WalkItem, current.normalizedTime * 0.8333333f);
            else
            {
                rig.SetRotation(rig.RightArm, new Vector3(-50f, -6.5f, -3.7f));
                rig.SetRotation(rig.LeftArm, new Vector3(-50f, 6.5f, 3.7f));
            }
        }
        else if (current.IsName("Move") || current.IsName("Move Slow")) rig.Apply(CopperGolemAnimations.Clip.Walk, current.normalizedTime * 0.8333333f);
        // Applied after the base pose so a running spin overrides it; spinProgress is -1 when no
        // spin runs.
        if (spinProgress >= 0f) rig.Apply(CopperGolemAnimations.Clip.Idle, spinProgress);
        if (!stunned && !dead)
        {
            if (current.IsName("Jump") || current.IsName("Fall") || current.IsName("Pickup Jump") || current.IsName("Pickup Fall"))
            {
                rig.AddRotation(rig.RightLeg, new Vector3(-25f, 0f, 0f));
                rig.AddRotation(rig.LeftLeg, new Vector3(20f, 0f, 0f));
            }
            if (current.IsName("Land") || current.IsName("Pickup Land")) rig.AddRotation(rig.Body, new Vector3(15f * (1f - progress), 0f, 0f));
            if (current.IsName("Notice")) rig.AddRotation(rig.Head, new Vector3(-8f * Mathf.Sin(progress * Mathf.PI), 12f * Mathf.Sin(progress * Mathf.PI), 0f));
            // Spawn rises from 0.2 below rest up to rest; Despawn sinks up to 0.6 as progress goes
            // to 1.
            if (current.IsName("Spawn")) replacement.transform.localPosition += Vector3.down * 0.2f * (1f - progress);
            if (current.IsName("Despawn")) replacement.transform.localPosition += Vector3.down * 0.6f * progress;
        }
        rig.ApplyPose();
        // Done after ApplyPose because RaiseCarryArm edits the arm transforms directly; during the
        // drop only the part before sequenceStart keeps the arms up.
        if (!stunned && !dead && (carrying || carryGet || (dropOut && progress < 0.41071427f)))
        {
            // Pick-up eases the arms in with SmoothStep; carrying and dropping hold them fully
            // raised.
            float blend = carrying || dropOut ? 1f : Mathf.SmoothStep(0f, 1f, progress);
            RaiseCarryArm(rig.RightArm, 1f, blend);
            RaiseCarryArm(rig.LeftArm, -1f, blend);
        }
        rig.SetHurt(Time.time < hurtUntil);
        UpdateHealthStage();
        Show(true);
    }

    private float UpdateIdleSpin(bool eligible, bool frozen)
    {
        // Returns seconds since the current spin began, or -1 when none runs; leaving rest idle
        // cancels any schedule.
        if (!eligible) { ResetIdleSpin(); return -1f; }
        // While frozen, age does not advance and no new spin is scheduled.
        if (frozen) return idleSpinStarted < 0f ? -1f : age - idleSpinStarted;
        // The first spin waits 10 to 11.95 seconds: Next(200, 240) yields 200..239, divided by 20.
        if (nextIdleSpin < 0f) nextIdleSpin = age + idleRandom.Next(200, 240) / 20f;
        // PositiveInfinity blocks re-triggering until the sound step below schedules the next
        // spin.
        if (age >= nextIdleSpin) { idleSpinStarted = nextIdleSpin; nextIdleSpin = float.PositiveInfinity; idleSpinSoundPlayed = false; }
        if (idleSpinStarted < 0f) return -1f;
        float progress = age - idleSpinStarted;
        if (!idleSpinSoundPlayed && progress >= 0.5f)
        {
            idleSpinSoundPlayed = true;
            // The next spin starts 0.55 plus 10..11.95 seconds after this one began, e.g. a spin
            // at age 30 schedules the next between 40.55 and 42.5.
            nextIdleSpin = idleSpinStarted + 0.55f + idleRandom.Next(200, 240) / 20f;
            if (showing && BribeZa.Audio.CopperGolemAudio.Ready
                && Plugin.Instance.Effects.Value && owner.moveLongSound != null)
                owner.moveLongSound.Play(owner.transform.position);
        }
        if (progress >= CopperGolemAnimations.Length(CopperGolemAnimations.Clip.Idle)) { idleSpinStarted = -1f; return -1f; }
        return progress;
    }

    private void ResetIdleSpin()
    {
        nextIdleSpin = -1f;
        idleSpinStarted = -1f;
        idleSpinSoundPlayed = false;
    }

    private void RaiseCarryArm(Transform arm, float side, float blend)
    {
        // Vector from the arm to the pickup target in the arm's parent space.
        Vector3 toCarry = arm.parent.InverseTransformPoint(owner.controller.pickupTarget.position) - arm.localPosition;
        if (toCarry.sqrMagnitude < 0.001f) return;
        // Forward distance is floored at 0.45 and the pitch clamped to -175..-25: a target
        // straight ahead (z 1, y 0) gives -90, one straight below gives about -24, which clamps to
        // -25.
        float pitch = -Mathf.Atan2(Mathf.Max(0.45f, toCarry.z), -toCarry.y) * Mathf.Rad2Deg;
        pitch = Mathf.Clamp(pitch, -175f, -25f);
        Quaternion raise = Quaternion.AngleAxis(-side * 12f, Vector3.forward) * Quaternion.AngleAxis(pitch, Vector3.right);
        Vector3 rest = arm.localPosition;
        // Arms slide sideways toward x = ±4.25 in proportion to blend.
        rest.x = Mathf.Lerp(rest.x, side * 4.25f, blend);
        arm.localPosition = rest;
        arm.localRotation = Quaternion.Slerp(arm.localRotation, raise, blend);
    }

    private void UpdateHealthStage()
    {
        // Nothing to update before Bind has built the replacement or when no health stage exists.
        if (!replacement || !healthStage) return;
        int stage = healthStage.Stage;
        rig.SetStage(stage);
        foreach (CopperGolemDebris emitter in debris)
        {
            if (emitter) emitter.SetStage(stage);
        }
    }

    private void Hurt()
    {
        hurtUntil = Time.time + MinecraftHurtFlash.Duration;
        UpdateHealthStage();
        if (showing) rig.SetHurt(true);
    }

    private void Death()
    {
        dead = true;
        Hurt();
    }

    private void Show(bool visible)
    {
        // Hiding always cancels idle spins, even if already hidden.
        if (!visible) ResetIdleSpin();
        // Returning on an unchanged state keeps the saved visibility from being overwritten by the
        // forced-off value.
        if (!replacement || showing == visible) return;
        showing = visible;
        for (var i = 0; i < originals.Length; i++)
        {
            if (originals[i])
            {
                // Remembers each stock renderer's own forceRenderingOff so hiding the golem
                // restores it rather than turning every renderer on.
                if (visible) visibility[i] = originals[i].forceRenderingOff;
                originals[i].forceRenderingOff = visible || visibility[i];
            }
        }
        foreach (CopperGolemDebris emitter in debris)
        {
            if (emitter) emitter.Set(visible);
        }
        replacement.SetActive(visible);
    }

    private void OnDisable() { Show(false); }
    private void OnDestroy()
    {
        Show(false);
        if (health)
        {
            health.onHurt.RemoveListener(Hurt);
            health.onDeathStart.RemoveListener(Death);
        }
        if (replacement) Destroy(replacement); Instances.Remove(this);
    }

    internal static void Dispose()
    {
        // Each component is disabled, its debris forcibly restored, then destroyed; the model is
        // released and attempted cleared so a later Bind loads it again.
        foreach (RugratAppearance appearance in Instances)
        {
            if (!appearance) continue;
            appearance.enabled = false;
            if (appearance.debris != null)
            {
                foreach (CopperGolemDebris emitter in appearance.debris)
                    if (emitter) emitter.ForceRestore();
            }
            Destroy(appearance);
        }
        Instances.Clear();
        model?.Dispose();
        model = null;
        attempted = false;
    }
}
