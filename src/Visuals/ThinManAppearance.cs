/*
 * Replaces the thin man enemy's mesh with a separately loaded model while keeping its animation. A
 * Harmony postfix on EnemyThinManAnim.Awake attaches this component. Each LateUpdate binds lazily,
 * copies the rig's bone rotations onto the model parts, then layers arm poses, a head opening, a
 * shake and a hurt flash on top. Show swaps which renderers draw and restores the originals when
 * hidden. One model is shared by every instance until Dispose tears them all down.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals
{
    [HarmonyPatch(typeof(EnemyThinManAnim), "Awake")]
    internal sealed class ThinManAppearance : MonoBehaviour
    {
        private EnemyThinManAnim animationOwner;
        private static EndermanModel model;
        private static bool loadAttempted;
        private static readonly Quaternion RigToModel = Quaternion.Euler(0f, 90f, 0f);
        /// <summary>
        /// The angles are -0.5 and 0.05 radians expressed in degrees. These fixed poses hold the
        /// arms while attacking.
        /// </summary>
        private static readonly Quaternion CarryRight = ArmRotation(-28.64789f, 2.864789f);
        private static readonly Quaternion CarryLeft = ArmRotation(-28.64789f, -2.864789f);
        private static readonly HashSet<ThinManAppearance> Instances = new();
        private EnemyThinMan controller;
        private EnemyHealth health;
        private readonly System.Random shakeRandom = new();
        private GameObject replacement;
        private Transform[] parts;
        private Transform[] bones;
        private Renderer[] originals;
        private MeshRenderer[] hurtRenderers;
        private bool[] previousVisibility;
        private bool showing;
        private bool showingHurt;
        private float hurtUntil;
        private Vector3 modelRestPosition;
        private float strikeOpen;
        private float ageTicks;
        private float idleBlend;
        private Light faceLight;
        private bool faceLightWasEnabled;

        private static void Postfix(EnemyThinManAnim __instance)
        {
            var appearance = __instance.gameObject.AddComponent<ThinManAppearance>();
            appearance.animationOwner = __instance;
            appearance.controller = __instance.controller;
            // Both hurt and death start trigger FlashHurt, and OnDestroy removes the same
            // listeners.
            appearance.health = appearance.controller ? appearance.controller.GetComponent<EnemyHealth>() : null;
            if (appearance.health)
            {
                appearance.health.onHurt.AddListener(appearance.FlashHurt);
                appearance.health.onDeathStart.AddListener(appearance.FlashHurt);
            }
            Instances.Add(appearance);
        }

        private bool Bind()
        {
            var legacy = animationOwner.mesh;
            if (!legacy) return false;
            var body = legacy.transform.Find("Thin man body");
            if (!body || !controller) return false;
            bones = new[]
            {
                body.Find("Thin man head"),
                body.Find("Thin man arm top"), body.Find("Thin man arm top (1)"),
                body.Find("Thin man leg top"), body.Find("Thin man leg top (1)")
            };
            // Any missing bone, renderer or model makes Bind fail, and LateUpdate then disables
            // the component.
            foreach (var bone in bones) if (!bone) return false;
            originals = legacy.GetComponentsInChildren<MeshRenderer>(true);
            if (originals.Length == 0) return false;
            previousVisibility = new bool[originals.Length];
            // The load is tried only once until Dispose, so a failed load is not retried by every
            // new enemy.
            if (!loadAttempted) { loadAttempted = true; model = EndermanModel.Load(); }
            if (model == null) return false;

            replacement = new GameObject("VBR Enderman") { layer = body.gameObject.layer };
            replacement.SetActive(false);
            var root = replacement.transform;
            root.SetParent(body, false);
            // The root is turned by the inverse of RigToModel, and ModelRotation re-expresses each
            // bone rotation in that turned frame.
            root.localRotation = Quaternion.Inverse(RigToModel);
            modelRestPosition = new Vector3(0f, -0.40217504f, 0f);
            root.localPosition = modelRestPosition;
            root.localScale = Vector3.one * 0.23538728f;
            parts = model.Attach(root, body.gameObject.layer, out hurtRenderers);
            faceLight = transform.Find("Light - Face")?.GetComponent<Light>();
            return true;
        }

        private void LateUpdate()
        {
            if (!Plugin.Instance.EndermanAppearance.Value) { Show(false); return; }
            // Bind runs until it succeeds once. A failure disables the component, and OnDisable
            // then finds no replacement to hide.
            if (!replacement && !Bind()) { enabled = false; return; }
            parts[0].localRotation = ModelRotation(bones[0], false);
            // Bones 1 to 4 map to parts 3 to 6. The second arm and second leg bones (i of 2 and 4)
            // are mirrored.
            for (var i = 1; i < bones.Length; i++) parts[i + 2].localRotation = ModelRotation(bones[i], i % 2 == 0);
            var state = controller.currentState;
            var exerting = state is EnemyThinMan.State.Attack or EnemyThinMan.State.ChargePlus;
            var attacking = exerting || state == EnemyThinMan.State.ReturnFromExert;
            ApplyArmPose(state, attacking);
            // Holds fully open during an exert state, then closes at 5 per second, which takes 0.2
            // seconds after the attack ends.
            strikeOpen = exerting ? 1f
                : Mathf.MoveTowards(strikeOpen, 0f, 5f * Time.deltaTime);
            var opening = Mathf.Max(strikeOpen, Mathf.Clamp01(controller.tentacleLerp));
            // The head rises by HeadLift times the opening while parts[1] drops by the same
            // amount. At an opening of 0.5, each moves half of HeadLift.
            var lift = EndermanModel.HeadLift * opening;
            parts[0].localPosition = new Vector3(0f, 13f + lift, 0f);
            parts[1].localPosition = Vector3.down * lift;
            // ReturnFromExert shakes at full strength even after strikeOpen has decayed.
            ApplyShake(attacking ? 1f : opening);
            ShowHurt(Time.time < hurtUntil);
            Show(true);
        }

        private void FlashHurt()
        {
            hurtUntil = Time.time + MinecraftHurtFlash.Duration;
            // When the model is hidden, the next LateUpdate shows the flash if time remains.
            if (showing) ShowHurt(true);
        }

        private void ShowHurt(bool visible)
        {
            if (showingHurt == visible) return;
            showingHurt = visible;
            foreach (var renderer in hurtRenderers) if (renderer) renderer.enabled = visible;
        }

        private void ApplyShake(float strength)
        {
            var root = replacement.transform;
            if (strength == 0f) { root.localPosition = modelRestPosition; return; }
            var amount = 0.32f * root.lossyScale.y * strength;
            // A Box-Muller radius over a uniform angle gives a Gaussian offset in the horizontal
            // plane. Using 1 minus NextDouble keeps the log argument above zero.
            var radius = Mathf.Sqrt(-2f * (float)System.Math.Log(1.0 - shakeRandom.NextDouble()));
            var angle = (float)shakeRandom.NextDouble() * Mathf.PI * 2f;
            var displacement = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * (radius * amount);
            // Each frame offsets from the rest point rather than accumulating, so the model never
            // drifts. The spread follows the world height scale.
            root.position = root.parent.TransformPoint(modelRestPosition) + displacement;
        }

        private void ApplyArmPose(EnemyThinMan.State state, bool attacking)
        {
            ageTicks += Time.deltaTime * 20f;
            var idle = state is EnemyThinMan.State.Idle or EnemyThinMan.State.Wander;
            // idleBlend moves 8 per second, so the idle pose eases in or out over one eighth of a
            // second.
            idleBlend = Mathf.MoveTowards(idleBlend, idle ? 1f : 0f, 8f * Time.deltaTime);
            if (attacking)
            {
                parts[3].localRotation = CarryRight;
                parts[4].localRotation = CarryLeft;
                return;
            }
            // Outside idle states, once idleBlend reaches zero the arms keep the rotations copied
            // from the rig.
            if (idleBlend == 0f) return;
            var bob = Mathf.Sin(ageTicks * 0.067f) * 0.025f * Mathf.Rad2Deg;
            // Sway ranges from 0 to 0.1 radians. The second arm gets the negated bob and sway.
            var sway = (Mathf.Cos(ageTicks * 0.09f) * 0.05f + 0.05f) * Mathf.Rad2Deg;
            // Blends from the rig's copied rotation toward the idle pose by idleBlend.
            parts[3].localRotation = Quaternion.Slerp(parts[3].localRotation, ArmRotation(bob, sway), idleBlend);
            parts[4].localRotation = Quaternion.Slerp(parts[4].localRotation, ArmRotation(-bob, -sway), idleBlend);
        }

        private static Quaternion ArmRotation(float pitch, float roll)
            => Quaternion.AngleAxis(roll, Vector3.forward) * Quaternion.AngleAxis(pitch, Vector3.right);

        private static Quaternion ModelRotation(Transform bone, bool mirrored)
        {
            var local = bone.localRotation;
            // Negating x and y mirrors the rotation across the local XY plane, for the limbs on
            // the other side.
            if (mirrored) local = new Quaternion(-local.x, -local.y, local.z, local.w);
            // Conjugating by RigToModel re-expresses the rig rotation about the model's axes.
            return RigToModel * local * Quaternion.Inverse(RigToModel);
        }

        private void Show(bool visible)
        {
            // The early return keeps each save paired with exactly one restore, so the originals
            // regain their prior forceRenderingOff.
            if (!replacement || showing == visible) return;
            showing = visible;
            for (var i = 0; i < originals.Length; i++)
            {
                var renderer = originals[i];
                if (!renderer) continue;
                if (visible) previousVisibility[i] = renderer.forceRenderingOff;
                // While showing, the originals are forced off. When hiding, each returns to the
                // value saved before.
                renderer.forceRenderingOff = visible || previousVisibility[i];
            }
            if (faceLight)
            {
                if (visible) faceLightWasEnabled = faceLight.enabled;
                // The face light is off while the model shows and regains its saved state
                // afterwards.
                faceLight.enabled = !visible && faceLightWasEnabled;
            }
            if (!visible) ShowHurt(false);
            replacement.SetActive(visible);
        }

        private void OnDisable() => Show(false);

        private void OnDestroy()
        {
            if (health)
            {
                health.onHurt.RemoveListener(FlashHurt);
                health.onDeathStart.RemoveListener(FlashHurt);
            }
            // Show runs first so the originals are restored before the replacement is destroyed.
            Show(false);
            if (replacement) UnityEngine.Object.Destroy(replacement);
            Instances.Remove(this);
        }

        internal static void Dispose()
        {
            foreach (var appearance in Instances)
                if (appearance)
                {
                    // Disabling runs OnDisable at once, restoring the original renderers before
                    // the deferred destroy.
                    appearance.enabled = false;
                    UnityEngine.Object.Destroy(appearance);
                }
            Instances.Clear();
            model?.Dispose();
            model = null;
            // Clearing the flag lets the next Bind load the model again.
            loadAttempted = false;
        }
    }
}
