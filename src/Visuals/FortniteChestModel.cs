/*
 * Replaces one valuable's mesh and material with a model read from disk, and animates a two-layer
 * smoke sheet that trails drifting haze particles. A Harmony postfix on ValuableObject.Awake
 * recognises the prefab by its name, child layout, mesh name and shader. It loads the shared mesh,
 * material and textures once into static fields. It then swaps the renderer and switches ambient
 * audio and effect children on or off according to a plugin setting. The flow component keeps
 * every smoke vertex in world space and has it chase a target built from the current transform and
 * a ring buffer of past poses, so movement leaves a bounded trail.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace BribeZa.Visuals;

/// <summary>
/// Deforms two copies of a smoke mesh every frame and scrolls their UVs through a 16 by 16
/// flipbook, while emitting haze from selected low vertices at negative z; nothing per-frame runs
/// until Initialize sets ready, and Velocity, MaximumLag and Frame are refreshed in LateUpdate for
/// other code to read.
/// </summary>
internal sealed class FortniteChestFlow : MonoBehaviour
{
    /// <summary>
    /// 256 flipbook cells in 16 columns; the offset math below places each cell on a 2048-pixel
    /// atlas in 128-pixel steps.
    /// </summary>
    private const int Frames = 16 * 16;
    private const int Columns = 16;
    private readonly Mesh[] sheets = new Mesh[2];
    private readonly Vector2[][] uv = new Vector2[2][];
    /// <summary>
    /// authored holds the source vertices in mesh space, world holds smoothed world positions that
    /// persist between frames, and local is world converted back each frame and uploaded to both
    /// sheets.
    /// </summary>
    private Vector3[] authored = Array.Empty<Vector3>();
    private Vector3[] world = Array.Empty<Vector3>();
    private Vector3[] local = Array.Empty<Vector3>();
    private Vector2[] authoredUV = Array.Empty<Vector2>();
    /// <summary>
    /// Ring buffer of transform samples taken at most once per 1/60 s, so once full its 96 entries
    /// span at least about 1.6 s, more than the 0.65 s maximum age PastPose is asked for.
    /// </summary>
    private readonly Vector3[] posePositions = new Vector3[96];
    private readonly Quaternion[] poseRotations = new Quaternion[96];
    private readonly float[] poseTimes = new float[96];
    private readonly System.Random random = new();
    /// <summary>
    /// Vertex indices of the main layer that serve as haze spawn points.
    /// </summary>
    private readonly List<int> mistSources = new();
    private Vector3 previous;
    private int poseHead, poseCount;
    private float nextPose;
    private ParticleSystem wake;
    private bool ready;
    /// <summary>
    /// Fractional particle count carried from frame to frame so the emission rate holds at any
    /// frame rate.
    /// </summary>
    private float wakeBudget;

    internal Vector3 Velocity { get; private set; }
    internal float MaximumLag { get; private set; }
    internal int Frame { get; private set; }

    /// <summary>
    /// The source mesh's uv array must match its vertex count, because LateUpdate indexes
    /// authoredUV by vertex; call this once, after AddComponent.
    /// </summary>
    internal void Initialize(Mesh source, Material main, Material secondary, Material wisp, int layer)
    {
        authored = source.vertices;
        authoredUV = source.uv;
        // Computed once and applied to both layers.
        float[] baseFade = BoundaryFade(source);
        world = new Vector3[authored.Length];
        local = new Vector3[authored.Length];
        Material[] materials = { main, secondary };
        for (int layerIndex = 0; layerIndex < 2; layerIndex++)
        {
            var child = new GameObject(layerIndex == 0 ? "Fortnite Smoke Main" : "Fortnite Smoke Secondary") { layer = layer };
            child.transform.SetParent(transform, false);
            // Each layer gets its own copy, so per-frame vertex and UV writes never touch the
            // source mesh; OnDestroy destroys these copies.
            Mesh mesh = Instantiate(source);
            mesh.name = "VBR Fortnite authored smoke layer " + layerIndex;
            Color[] sourceColors = source.colors;
            for (int i = 0; i < sourceColors.Length; i++)
            {
                // Fades the top away: at z of -0.15 or below lid is 1, at 0.1 or above it is 0,
                // and at z -0.025 InverseLerp gives 0.5, SmoothStep keeps 0.5, so lid is 0.5.
                float lid = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(-0.15f, 0.1f, authored[i].z));
                // Colour is forced to white and alpha becomes sqrt(source alpha) times lid times
                // border fade, so a source alpha of 0.25 with lid and fade at 1 gives 0.5.
                sourceColors[i] = new Color(1f, 1f, 1f, Mathf.Sqrt(Mathf.Clamp01(sourceColors[i].a)) * lid * baseFade[i]);
            }
            mesh.colors = sourceColors;
            // Both layers compute identical colours, so spawn points are gathered once, on the
            // main pass.
            if (layerIndex == 0)
            {
                for (int i = 0; i < sourceColors.Length; i++)
                    if (sourceColors[i].a > .12f && authored[i].z < -.22f && authored[i].y < .3f)
                        mistSources.Add(i);
            }
            // Hints that vertices and UVs are rewritten every frame.
            mesh.MarkDynamic();
            sheets[layerIndex] = mesh;
            uv[layerIndex] = new Vector2[authored.Length];
            child.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = child.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = materials[layerIndex];
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
        }
        var wakeObject = new GameObject("Fortnite drifting haze") { layer = layer };
        // The object stays inactive while the particle system is added and configured, and is
        // activated and played only at the end.
        wakeObject.SetActive(false);
        wakeObject.transform.SetParent(transform, false);
        wake = wakeObject.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule mainModule = wake.main;
        mainModule.playOnAwake = false;
        // World simulation keeps emitted particles where they spawned while the chest moves on.
        mainModule.simulationSpace = ParticleSystemSimulationSpace.World;
        mainModule.scalingMode = ParticleSystemScalingMode.Shape;
        mainModule.maxParticles = 128;
        mainModule.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;
        ParticleSystem.EmissionModule emitter = wake.emission;
        // Emission and shape are off, so particles come only from the explicit Emit calls in
        // LateUpdate.
        emitter.enabled = false;
        ParticleSystem.ShapeModule shape = wake.shape;
        shape.enabled = false;
        ParticleSystem.ColorOverLifetimeModule color = wake.colorOverLifetime;
        color.enabled = true;
        var gradient = new Gradient();
        // Alpha rises to full over the first 20% of a particle's life and falls to zero at its
        // end.
        gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) }, new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(0f, 1f) });
        color.color = gradient;
        ParticleSystem.SizeOverLifetimeModule size = wake.sizeOverLifetime;
        size.enabled = true;
        // The size multiplier eases from 0.7 to 1.4 over a particle's life.
        size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, .7f, 1f, 1.4f));
        ParticleSystem.NoiseModule noise = wake.noise;
        noise.enabled = true;
        noise.quality = ParticleSystemNoiseQuality.Medium;
        // Noise strength follows the x scale as it is at this call only; later scale changes don't
        // update it.
        noise.strength = .08f * Mathf.Abs(transform.lossyScale.x);
        noise.frequency = 1.8f;
        noise.scrollSpeed = .2f;
        ParticleSystemRenderer particleRenderer = wakeObject.GetComponent<ParticleSystemRenderer>();
        particleRenderer.sharedMaterial = wisp;
        particleRenderer.renderMode = ParticleSystemRenderMode.Billboard;
        particleRenderer.shadowCastingMode = ShadowCastingMode.Off;
        particleRenderer.receiveShadows = false;
        wakeObject.SetActive(true);
        wake.Play(withChildren: false);
        ready = true;
        // ResetPose seeds the history and world positions, and the direct LateUpdate call deforms
        // and UV-maps the sheets before the first render whenever Time.deltaTime is positive.
        ResetPose();
        LateUpdate();
    }

    /// <summary>
    /// Weights each vertex from 0 to 1 by its distance to the mesh's open border; edges used by
    /// exactly one triangle form that border, and the weight is SmoothStep of distance/0.16, so
    /// 0.08 gives 0.5 and a border vertex gives 0; a closed mesh leaves the distance infinite,
    /// which clamps to 1. The cost is vertices times edges.
    /// </summary>
    private static float[] BoundaryFade(Mesh source)
    {
        Vector3[] v = source.vertices;
        var key = new Dictionary<Vector3Int, int>();
        var positions = new List<Vector3>();
        var remap = new int[v.Length];
        for (int i = 0; i < v.Length; i++)
        {
            // Positions are welded by rounding to 1e-5, so split vertices at UV seams share one
            // index and the seam is not taken for a border.
            var k = new Vector3Int(Mathf.RoundToInt(v[i].x * 100000), Mathf.RoundToInt(v[i].y * 100000), Mathf.RoundToInt(v[i].z * 100000));
            if (!key.TryGetValue(k, out int root)) { root = positions.Count; key[k] = root; positions.Add(v[i]); }
            remap[i] = root;
        }
        var edgeUses = new Dictionary<(int,int),int>();
        int[] tris = source.triangles;
        for (int t = 0; t < tris.Length; t += 3)
            for (int e = 0; e < 3; e++)
            {
                int a = remap[tris[t + e]], b = remap[tris[t + (e + 1) % 3]];
                // Orders the endpoints so both windings of an edge count under one key.
                if (a > b) (a, b) = (b, a);
                edgeUses.TryGetValue((a,b), out int uses);
                edgeUses[(a,b)] = uses + 1;
            }
        var result = new float[v.Length];
        for (int i = 0; i < v.Length; i++)
        {
            float nearest = float.PositiveInfinity;
            foreach (var edge in edgeUses)
            {
                if (edge.Value != 1) continue;
                Vector3 from = positions[edge.Key.Item1], to = positions[edge.Key.Item2], edgeDirection = to - from;
                // Projects the vertex onto the segment, clamped to its ends; a degenerate edge
                // uses its start point.
                float along = edgeDirection.sqrMagnitude > 1e-7f ? Mathf.Clamp01(Vector3.Dot(v[i] - from, edgeDirection) / edgeDirection.sqrMagnitude) : 0f;
                nearest = Mathf.Min(nearest, Vector3.Distance(v[i], from + edgeDirection * along));
            }
            result[i] = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(nearest / .16f));
        }
        return result;
    }

    /// <summary>
    /// Collapses the history to the current pose and snaps every world vertex to rest with no
    /// wobble, so no trail carries over after enabling or a jump.
    /// </summary>
    private void ResetPose()
    {
        previous = transform.position;
        Velocity = Vector3.zero;
        MaximumLag = 0f;
        wakeBudget = 0f;
        poseHead = 0;
        // One entry guarantees PastPose always has a sample to fall back on.
        poseCount = 1;
        posePositions[0] = transform.position;
        poseRotations[0] = transform.rotation;
        poseTimes[0] = Time.time;
        nextPose = Time.time + 1f / 60f;
        for (int i = 0; i < authored.Length; i++) world[i] = transform.TransformPoint(authored[i]);
    }

    private void RecordPose()
    {
        // Throttled to 60 Hz; when the buffer is full the oldest sample is overwritten.
        if (Time.time < nextPose) return;
        poseHead = (poseHead + 1) % posePositions.Length;
        poseCount = Mathf.Min(poseCount + 1, posePositions.Length);
        posePositions[poseHead] = transform.position;
        poseRotations[poseHead] = transform.rotation;
        poseTimes[poseHead] = Time.time;
        nextPose = Time.time + 1f / 60f;
    }

    /// <summary>
    /// Walks from newest to oldest and interpolates between the first sample at or before the
    /// target time and the next newer one, or the live transform; with samples at 1.000 and 1.0167,
    /// a time of 1.03 and an age of 0.02, the target is 1.01 and t is about 0.6. If every sample is
    /// newer, the oldest is returned.
    /// </summary>
    private void PastPose(float age, out Vector3 position, out Quaternion rotation)
    {
        float target = Time.time - age;
        Vector3 newerPosition = transform.position;
        Quaternion newerRotation = transform.rotation;
        float newerTime = Time.time;
        for (int offset = 0; offset < poseCount; offset++)
        {
            int index = (poseHead - offset + posePositions.Length) % posePositions.Length;
            if (target >= poseTimes[index])
            {
                float t = Mathf.InverseLerp(poseTimes[index], newerTime, target);
                position = Vector3.Lerp(posePositions[index], newerPosition, t);
                rotation = Quaternion.Slerp(poseRotations[index], newerRotation, t);
                return;
            }
            newerPosition = posePositions[index];
            newerRotation = poseRotations[index];
            newerTime = poseTimes[index];
        }
        position = newerPosition;
        rotation = newerRotation;
    }

    /// <summary>
    /// OnEnable already runs during AddComponent, before Initialize has built the arrays.
    /// </summary>
    private void OnEnable() { if (ready) ResetPose(); }

    private void OnDisable()
    {
        // Clears live particles so world-space haze doesn't linger where the object used to be.
        if (wake) wake.Stop(withChildren: false, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    private void OnDestroy()
    {
        // Only the copies made in Initialize are destroyed here; the materials and the source mesh
        // are left alone.
        foreach (Mesh sheet in sheets) if (sheet) Destroy(sheet);
    }

    private void LateUpdate()
    {
        if (!ready) return;
        float deltaTime = Time.deltaTime;
        // A zero deltaTime, as when time is paused, would divide by zero in the velocity below.
        if (deltaTime <= 0f) return;
        // A jump of more than 3 units in one frame (9 is 3 squared).
        if ((transform.position - previous).sqrMagnitude > 9f)
        {
            // World space means intentional teleports must start a new visual
            // history. Continuous movement is left to memory and buoyancy.
            ResetPose();
            wake.Clear(withChildren: false);
        }
        // The velocity is clamped to 8 units/s and then smoothed with factor 1-exp(-12·dt), which
        // is about 0.18 per frame at 60 fps.
        Velocity = Vector3.Lerp(Velocity, Vector3.ClampMagnitude((transform.position - previous) / deltaTime, 8f), 1f - Mathf.Exp(-deltaTime * 12f));
        previous = transform.position;
        MaximumLag = 0f;
        float scale = Mathf.Abs(transform.lossyScale.x);
        RecordPose();
        for (int i = 0; i < authored.Length; i++)
        {
            // raise is 0 at a uv.y of 0.03 or below and 1 at 0.65 or above; it scales the wobble,
            // the noise and the response rate.
            float raise = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.03f, .65f, authoredUV[i].y));
            float wave = authoredUV[i].x * 10f + authoredUV[i].y * 13f - Time.time * 1.3f;
            Vector3 motion = new Vector3(
                Mathf.Sin(wave * .7f) * .004f,
                Mathf.Sin(wave) * .008f,
                Mathf.Cos(wave) * .005f) * raise;
            Vector3 target = transform.TransformPoint(authored[i] + motion);
            // lag is 0 below a uv.y of 0.22, so the lower smoke follows rigidly; from 0.65 up it
            // is 1 and reads the pose from 0.65 s ago.
            float lag = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.22f, .65f, authoredUV[i].y));
            PastPose(lag * .65f, out Vector3 pastPosition, out Quaternion pastRotation);
            // Follow the rigid delayed pose, then add only a cosmetic, limited
            // local lag and turbulence, mostly at the swept front.
            pastPosition = transform.position + Vector3.ClampMagnitude(pastPosition - transform.position, .65f * scale);
            // Pivot on a line at y 0.40, z -0.22, with x clamped to ±0.40; each vertex offset is
            // turned about it using the past rotation.
            Vector3 frontPivot = new(Mathf.Clamp(authored[i].x, -.40f, .40f), .40f, -.22f);
            Vector3 frontOffset = authored[i] + motion - frontPivot;
            // 0 while the past up axis matches world up, and 1 at 90° of tilt or more.
            float tilt = 1f - Mathf.Clamp01(Vector3.Dot(pastRotation * Vector3.up, Vector3.up));
            float tiltBlend = lag * tilt;
            // In proportion to lag times tilt, the vertical part of the offset is moved onto world
            // up, so the upper smoke keeps rising rather than leaning over with the chest.
            Vector3 laggedOffset = pastRotation * new Vector3(frontOffset.x, frontOffset.y * (1f - tiltBlend), frontOffset.z) + Vector3.up * (frontOffset.y * tiltBlend);
            float noiseTime = Time.time * .65f;
            Vector3 noise = new Vector3(
                Mathf.PerlinNoise(authoredUV[i].x * 3f + noiseTime, authoredUV[i].y * 3f) - .5f,
                Mathf.PerlinNoise(authoredUV[i].x * 3f, authoredUV[i].y * 3f + noiseTime) - .5f,
                Mathf.PerlinNoise(authoredUV[i].x * 3f - noiseTime, authoredUV[i].y * 3f + 2f) - .5f) * ((.012f + tilt * .04f) * raise);
            Vector3 softenedTarget = pastPosition + (pastRotation * frontPivot + laggedOffset + noise) * scale;
            target = Vector3.Lerp(target, softenedTarget, lag);
            // Chase rate runs from 38/s at the base to 11/s at the top, which at 60 fps is a
            // per-frame factor of about 0.47 against 0.17.
            float response = Mathf.Lerp(38f, 11f, raise);
            world[i] = Vector3.Lerp(world[i], target, 1f - Mathf.Exp(-deltaTime * response));
            // Intentional movement without a discontinuity must not create a
            // permanent, accumulating lag. Keep only the small cloud memory.
            world[i] = target + Vector3.ClampMagnitude(world[i] - target, .30f * scale);
            // Bounded by the clamp above to 0.30 times the scale.
            MaximumLag = Mathf.Max(MaximumLag, Vector3.Distance(world[i], target));
            // Converted back to mesh space because the sheets render through this transform.
            local[i] = transform.InverseTransformPoint(world[i]);
        }
        // Cycles all 256 cells every 10 s; at a time of 3.7, 94.72 truncates to cell 94, which is
        // column 14 and row 5 from the top.
        Frame = (int)(Mathf.Repeat(Time.time, 10f) / 10f * Frames);
        const float tile = 124f / 2048f;
        // Rows are flipped because UV y grows upward; the 2-pixel inset plus the 124-pixel tile
        // keeps sampling inside each 128-pixel cell, so cell 94 starts at (1794, 1282)/2048.
        Vector2 offset = new((Frame % Columns * 128 + 2) / 2048f, ((15 - Frame / Columns) * 128 + 2) / 2048f);
        for (int layer = 0; layer < 2; layer++)
        {
            for (int i = 0; i < authoredUV.Length; i++) uv[layer][i] = authoredUV[i] * tile + offset;
            // Both sheets share the local positions, and each has its own UV array.
            sheets[layer].vertices = local; sheets[layer].uv = uv[layer];
        }
        if (mistSources.Count > 0)
        {
            if (!wake.isPlaying) wake.Play(withChildren: false);
            // 90 particles per second, with deltaTime capped at 0.1 so one long frame emits at
            // most 9; at 60 fps the count alternates between 1 and 2.
            wakeBudget += Mathf.Min(deltaTime, .1f) * 90f;
            while (wakeBudget >= 1f)
            {
                wakeBudget--;
                // A random spawn vertex; the velocity pushes back along the chest and up, both
                // scaled by size, plus 12% of the smoothed Velocity.
                int sourceIndex = mistSources[random.Next(mistSources.Count)];
                wake.Emit(new ParticleSystem.EmitParams
                {
                    position = transform.TransformPoint(local[sourceIndex]),
                    velocity = transform.TransformDirection(Vector3.back) * (.06f * scale) + Vector3.up * (.09f * scale) + Velocity * .12f,
                    startLifetime = .7f + (float)random.NextDouble() * .4f,
                    startSize = (.25f + (float)random.NextDouble() * .15f) * scale,
                    rotation = (float)random.NextDouble() * 360f,
                    startColor = new Color(1f, 1f, 1f, .8f),
                    randomSeed = (uint)random.Next(1, int.MaxValue),
                    applyShapeToPosition = false
                }, 1);
            }
        }
        else wakeBudget = 0f;
    }
}

/// <summary>
/// Harmony postfix on ValuableObject.Awake, and also the per-instance component that remembers the
/// original mesh and material so they can be restored; the statics hold the shared assets.
/// </summary>
[HarmonyPatch(typeof(ValuableObject), "Awake")]
internal sealed class FortniteChestModel : MonoBehaviour
{
    private const string PrefabName = "Valuable Arctic Sample Cooler";
    private static readonly Texture2D[] Textures = new Texture2D[3];
    private static Mesh replacement;
    private static Material finish;
    /// <summary>
    /// Set before loading, so a failed load is not retried until Dispose clears it.
    /// </summary>
    private static bool attempted;
    /// <summary>
    /// Maps source-mesh coordinates into the owner's local space as point·sourceScale +
    /// sourceOffset, and is handed to the effects.
    /// </summary>
    private static Vector3 sourceOffset;
    private static float sourceScale;
    private MeshFilter filter;
    private MeshRenderer meshRenderer;
    private Mesh originalMesh;
    private Material originalMaterial;
    private FortniteChestEffects effects;
    private GameObject ambient;

    /// <summary>
    /// Any failed check leaves the object untouched; the fit needs a solid box collider, and the
    /// finish material is built on the matched Standard shader.
    /// </summary>
    private static void Postfix(ValuableObject __instance)
    {
        string name = __instance.gameObject.name;
        if (name != PrefabName && name != PrefabName + "(Clone)") return;
        Transform visual = __instance.transform.Find("Object/Mesh"), anchor = __instance.transform.Find("Object/Valuable Collider");
        if (!visual || !anchor || !visual.TryGetComponent(out MeshFilter meshFilter) ||
            !visual.TryGetComponent(out MeshRenderer meshRenderer) ||
            !anchor.TryGetComponent(out BoxCollider collider) || collider.isTrigger ||
            !meshFilter.sharedMesh || meshFilter.sharedMesh.name != PrefabName ||
            !meshRenderer.sharedMaterial || meshRenderer.sharedMaterial.shader.name != "Standard") return;
        FortniteChestModel model = __instance.gameObject.AddComponent<FortniteChestModel>();
        model.filter = meshFilter; model.meshRenderer = meshRenderer;
        model.originalMesh = meshFilter.sharedMesh; model.originalMaterial = meshRenderer.sharedMaterial;
        // The fit is baked from the first matching instance's transforms, and later instances
        // reuse the static assets.
        if (!attempted) Load(__instance.transform, meshFilter.transform, collider, model.originalMaterial.shader);
        model.Apply(Plugin.Instance.FortniteChestModel.Value);
    }

    /// <summary>
    /// Enabling swaps only while the renderer still shows the originals, so mesh or material set by
    /// other code is never overwritten; disabling reverts only what is still a replacement. Ambient
    /// audio and effects follow whether the replacement is actually showing, so after a failed load
    /// they stay off.
    /// </summary>
    private void Apply(bool enabled)
    {
        if (!filter || !meshRenderer) return;
        if (enabled && replacement && finish && filter.sharedMesh == originalMesh &&
            meshRenderer.sharedMaterial == originalMaterial) { filter.sharedMesh = replacement; meshRenderer.sharedMaterial = finish; }
        else if (!enabled)
        {
            if (replacement && filter.sharedMesh == replacement) filter.sharedMesh = originalMesh;
            if (finish && meshRenderer.sharedMaterial == finish) meshRenderer.sharedMaterial = originalMaterial;
        }
        if (enabled && replacement && filter.sharedMesh == replacement)
        {
            if (!ambient)
            {
                ambient = new GameObject("VBR Fortnite Chest Ambient");
                ambient.transform.SetParent(transform, false);
                ambient.transform.localPosition = new Vector3(0, .35f, 0);
                ambient.AddComponent<BribeZa.Audio.FortniteChestAmbient>();
            }
            ambient.SetActive(true);
            // Created lazily once and reused; the result is null-checked before use.
            if (!effects) effects = FortniteChestEffects.Create(transform, sourceOffset, sourceScale, meshRenderer.gameObject.layer);
            if (effects) effects.gameObject.SetActive(true);
        }
        else
        {
            if (effects) effects.gameObject.SetActive(false);
            if (ambient) ambient.SetActive(false);
        }
    }

    internal static void Refresh()
    {
        // Passing true includes inactive objects, so hidden instances follow the setting too.
        foreach (FortniteChestModel model in FindObjectsOfType<FortniteChestModel>(true)) model.Apply(Plugin.Instance.FortniteChestModel.Value);
    }

    /// <summary>
    /// Any exception from file reading, mesh validation or image decoding reaches the catch, where
    /// Release frees partial results, leaving replacement null so Apply keeps the originals.
    /// </summary>
    private static void Load(Transform owner, Transform visual, BoxCollider collider, Shader shader)
    {
        attempted = true;
        try
        {
            string directory = System.IO.Path.Combine(Plugin.Instance.ModDirectory, "models", "fortnite-chest");
            replacement = ReadMesh(System.IO.Path.Combine(directory, "chest.mesh"), owner, visual, collider);
            finish = new Material(shader) { name = "VBR Fortnite Chest Finish", color = Color.white };
            string[] names = { "base", "normal", "metallic-smoothness" };
            string[] properties = { "_MainTex", "_BumpMap", "_MetallicGlossMap" };
            for (int i = 0; i < names.Length; i++)
            {
                // The linear flag is false only for the base colour, so it is read as sRGB while
                // the normal and metallic maps stay linear; the 2×2 size is replaced by LoadImage.
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true, i != 0) { name = "VBR Fortnite Chest " + names[i], filterMode = FilterMode.Trilinear, anisoLevel = 4 };
                Textures[i] = texture;
                // Passing true for markNonReadable drops the CPU copy after upload.
                if (!ImageConversion.LoadImage(texture, System.IO.File.ReadAllBytes(System.IO.Path.Combine(directory, names[i] + ".png")), true))
                    throw new System.IO.InvalidDataException("Invalid chest texture " + names[i]);
                finish.SetTexture(properties[i], texture);
            }
            finish.SetFloat("_BumpScale", 1f); finish.SetFloat("_GlossMapScale", 1f);
            finish.EnableKeyword("_NORMALMAP"); finish.EnableKeyword("_METALLICGLOSSMAP");
            // The base texture is reused as the emission map, tinted by a fixed colour.
            finish.SetTexture("_EmissionMap", Textures[0]); finish.SetColor("_EmissionColor", new Color(.65f, .31f, .025f, 1f));
            finish.EnableKeyword("_EMISSION");
            // Writes the Standard shader's opaque-mode blend, depth and queue values directly.
            finish.SetFloat("_Mode", 0); finish.SetInt("_SrcBlend", (int)BlendMode.One);
            finish.SetInt("_DstBlend", (int)BlendMode.Zero); finish.SetInt("_ZWrite", 1);
            finish.SetOverrideTag("RenderType", "Opaque"); finish.renderQueue = (int)RenderQueue.Geometry;
        }
        catch (Exception error) { Release(); Plugin.Instance.Warn("Could not load the Fortnite chest cooler model: " + error.Message); }
    }

    /// <summary>
    /// Layout: a uint32 header, int32 vertex and index counts, then 8 floats per vertex (position,
    /// normal, uv), then int32 indices; with 1,000 vertices and 3,000 indices the file must be
    /// exactly 44,012 bytes.
    /// </summary>
    private static Mesh ReadMesh(string path, Transform owner, Transform visual, BoxCollider collider)
    {
        using var reader = new System.IO.BinaryReader(System.IO.File.OpenRead(path));
        if (reader.ReadUInt32() != 844251734u)
            throw new System.IO.InvalidDataException("Invalid chest mesh header.");
        int vertexCount = reader.ReadInt32();
        int indexCount = reader.ReadInt32();
        // Bound attacker-authored counts before allocation. They must also
        // match the exact byte size so truncated or padded payloads fail early.
        if (vertexCount is < 3 or > 500000 || indexCount is < 3 or > 3000000 ||
            indexCount % 3 != 0 || reader.BaseStream.Length != 12L + 32L * vertexCount + 4L * indexCount)
            throw new System.IO.InvalidDataException("Invalid chest mesh size.");
        var vertices = new Vector3[vertexCount];
        var normals = new Vector3[vertexCount];
        var uv = new Vector2[vertexCount];
        for (int i = 0; i < vertexCount; i++)
        {
            vertices[i] = new Vector3(ReadFinite(reader), ReadFinite(reader), ReadFinite(reader));
            normals[i] = new Vector3(ReadFinite(reader), ReadFinite(reader), ReadFinite(reader));
            uv[i] = new Vector2(ReadFinite(reader), ReadFinite(reader));
            // Normals are accepted only with a squared length between 0.9 and 1.1.
            if (normals[i].sqrMagnitude is < .9f or > 1.1f)
                throw new System.IO.InvalidDataException("Invalid chest normal.");
        }
        var triangles = new int[indexCount];
        for (int i = 0; i < indexCount; i++)
        {
            triangles[i] = reader.ReadInt32();
            if (triangles[i] < 0 || triangles[i] >= vertexCount)
                throw new System.IO.InvalidDataException("Invalid chest triangle.");
        }
        // Starts from the first vertex so the origin isn't forced into the bounds.
        var bounds = new Bounds(vertices[0], Vector3.zero);
        foreach (Vector3 vertex in vertices) bounds.Encapsulate(vertex);
        // Derive one uniform fit from the Valuable collider's dimensions.
        Matrix4x4 anchorToVisual = owner.worldToLocalMatrix * collider.transform.localToWorldMatrix;
        var target = new Bounds(anchorToVisual.MultiplyPoint3x4(collider.center), Vector3.zero);
        // Each bit of i picks minus or plus half the size on one axis, giving the 8 box corners in
        // the owner's local space.
        for (int i = 0; i < 8; i++)
            target.Encapsulate(anchorToVisual.MultiplyPoint3x4(collider.center + Vector3.Scale(
                collider.size, new Vector3((i & 1) == 0 ? -.5f : .5f, (i & 2) == 0 ? -.5f : .5f, (i & 4) == 0 ? -.5f : .5f))));
        // The smallest per-axis ratio fits the model inside the box without distortion: a target
        // of 1×0.5×0.8 over a model of 2×2×2 gives ratios 0.5, 0.25 and 0.4, so the scale is 0.25.
        float scale = Mathf.Min(target.size.x / bounds.size.x, Mathf.Min(target.size.y / bounds.size.y, target.size.z / bounds.size.z));
        if (scale <= 0f || !float.IsFinite(scale)) throw new System.IO.InvalidDataException("Invalid chest bounds.");
        // Seat the original footprint on the Valuable anchor.
        var desiredCenter = new Vector3(target.center.x, target.min.y + bounds.extents.y * scale, target.center.z);
        sourceScale = scale;
        sourceOffset = desiredCenter - bounds.center * scale;
        // meshSpace maps the visual's local space to the owner's; its inverse returns the fitted
        // points to the MeshFilter's space, and normals use the transpose, which is the
        // inverse-transpose of that inverse.
        Matrix4x4 meshSpace = owner.worldToLocalMatrix * visual.localToWorldMatrix;
        Matrix4x4 inverse = meshSpace.inverse, normalMatrix = meshSpace.transpose;
        for (int i = 0; i < vertexCount; i++) { vertices[i] = inverse.MultiplyPoint3x4(desiredCenter + (vertices[i] - bounds.center) * scale); normals[i] = normalMatrix.MultiplyVector(normals[i]).normalized; }
        // A 32-bit index format allows more than 65,535 vertices, up to the 500,000 limit;
        // tangents are recomputed for the normal map.
        var mesh = new Mesh { name = "VBR Fortnite Chest", indexFormat = IndexFormat.UInt32, vertices = vertices, normals = normals, uv = uv, triangles = triangles };
        mesh.RecalculateBounds(); mesh.RecalculateTangents();
        return mesh;
    }
    /// <summary>
    /// Rejects NaN and infinity; running past the end of the stream throws inside BinaryReader, and
    /// Load catches it.
    /// </summary>
    private static float ReadFinite(System.IO.BinaryReader reader) { float value = reader.ReadSingle(); if (!float.IsFinite(value)) throw new System.IO.InvalidDataException("Non-finite chest vertex."); return value; }

    /// <summary>
    /// Destroys the shared assets and nulls the statics; used after a failed load and by Dispose.
    /// </summary>
    private static void Release()
    {
        if (replacement) UnityEngine.Object.Destroy(replacement);
        if (finish) UnityEngine.Object.Destroy(finish);
        replacement = null; finish = null;
        foreach (Texture2D texture in Textures) if (texture) UnityEngine.Object.Destroy(texture);
        Array.Clear(Textures, 0, Textures.Length);
    }

    /// <summary>
    /// Restores every instance, inactive ones included, destroys their children and components,
    /// frees the shared assets and clears attempted so a later Awake loads afresh.
    /// </summary>
    internal static void Dispose()
    {
        foreach (FortniteChestModel model in FindObjectsOfType<FortniteChestModel>(true))
        {
            model.Apply(false);
            if (model.effects) UnityEngine.Object.Destroy(model.effects.gameObject);
            if (model.ambient) UnityEngine.Object.Destroy(model.ambient);
            UnityEngine.Object.Destroy(model);
        }
        Release(); FortniteChestEffects.DisposeAssets(); BribeZa.Audio.FortniteChestAmbient.DisposeAssets(); attempted = false;
    }
}
