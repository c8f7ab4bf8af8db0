// Stand-in for the engine's ParticleSystem and ParticleSystemRenderer: module settings and a particle list that ages on the virtual clock; nothing is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum ParticleSystemSimulationSpace { Local, World, Custom }
public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }
public enum ParticleSystemNoiseQuality { Low, Medium, High }
public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
public enum ParticleSystemSortMode { None, Distance, OldestInFront, YoungestInFront }
public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
public enum ParticleSystemMeshDistribution { UniformRandom, NonUniformRandom }

[RequireComponent(typeof(ParticleSystemRenderer))]
public partial class ParticleSystem : Component
{
    bool playing, paused;
    List<Particle> parts = new();

    float duration = 5f, sizeY = 1f, sizeZ = 1f, noiseFrequency = .5f;
    bool loop = true, playOnAwake = true, size3D, emissionOn = true, shapeOn = true, colorOn, sizeOn, noiseOn, sheetOn;
    ParticleSystemSimulationSpace space;
    Transform customSpace;
    ParticleSystemScalingMode scaling = ParticleSystemScalingMode.Local;
    ParticleSystemCullingMode culling;
    ParticleSystemNoiseQuality noiseQuality = ParticleSystemNoiseQuality.High;
    int maxParticles = 1000, tilesX = 1, tilesY = 1;
    MinMaxGradient startColor = Color.white, lifetimeColor = Color.white;
    MinMaxCurve startSize = 1f, startLifetime = 5f, startSpeed = 5f, rate = 10f, lifetimeSize = 1f, noiseStrength = 1f, noiseScroll = 0f, frameOverTime = 0f, startFrame = 0f;

    public MainModule main => new(this);
    public EmissionModule emission => new(this);
    public ShapeModule shape => new(this);
    public ColorOverLifetimeModule colorOverLifetime => new(this);
    public SizeOverLifetimeModule sizeOverLifetime => new(this);
    public NoiseModule noise => new(this);
    public TextureSheetAnimationModule textureSheetAnimation => new(this);

    public bool isPlaying => playing && !paused;
    public bool isEmitting => isPlaying && emissionOn;
    public bool isPaused => paused;
    public bool isStopped => !playing && !paused && particleCount == 0;
    public int particleCount { get { Prune(); return parts.Count; } }

    ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    public void Play(bool withChildren = true) { foreach (var s in Systems(withChildren)) { s.playing = true; s.paused = false; } }
    public void Pause(bool withChildren = true) { foreach (var s in Systems(withChildren)) if (s.playing) s.paused = true; }
    public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
    {
        foreach (var s in Systems(withChildren)) { s.playing = s.paused = false; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) s.parts.Clear(); }
    }
    public void Clear(bool withChildren = true) { foreach (var s in Systems(withChildren)) s.parts.Clear(); }
    public bool IsAlive(bool withChildren = true) => Array.Exists(Systems(withChildren), s => s.playing || s.particleCount > 0);

    /// <summary>
    /// Particles age only against Time.time, so they keep expiring while the system is paused or
    /// stopped; Unity freezes the lifetimes of a paused system.
    /// </summary>
    void Prune() { float now = Time.time; parts.RemoveAll(p => p.end <= now); }
    void Add(Particle p) { Prune(); if (parts.Count >= maxParticles) return; p.end = Time.time + p.remainingLifetime; parts.Add(p); }

    public void Emit(int count) => Emit(default, count);
    /// <summary>
    /// Velocity comes only from emitParams (zero by default) and applyShapeToPosition is ignored,
    /// whereas Unity gives particles that have no velocity override startSpeed along the shape's
    /// emission direction. Start size, lifetime and colour fall back to the system's values
    /// whenever the override is zero, so an explicit zero can't be emitted here the way it can in
    /// Unity.
    /// </summary>
    public void Emit(EmitParams emitParams, int count)
    {
        for (int i = 0; i < count; i++)
        {
            float life = emitParams.startLifetime > 0f ? emitParams.startLifetime : startLifetime.Evaluate(0f);
            Add(new Particle
            {
                position = emitParams.position == Vector3.zero && space == ParticleSystemSimulationSpace.World ? transform.position : emitParams.position,
                velocity = emitParams.velocity, rotation = emitParams.rotation, randomSeed = emitParams.randomSeed,
                startSize = emitParams.startSize > 0f ? emitParams.startSize : startSize.Evaluate(0f),
                startColor = emitParams.startColor.a > 0 ? emitParams.startColor : (Color32)startColor.Evaluate(0f),
                startLifetime = life, remainingLifetime = life
            });
        }
    }

    public void SetParticles(Particle[] particles, int size = -1, int offset = 0)
    {
        parts.Clear();
        int n = size < 0 ? particles.Length - offset : Math.Min(size, particles.Length - offset);
        for (int i = 0; i < n; i++) Add(particles[offset + i]);
    }

    public int GetParticles(Particle[] particles, int size = -1, int offset = 0)
    {
        Prune();
        int n = Math.Min(size < 0 ? particles.Length - offset : size, Math.Min(parts.Count, particles.Length - offset));
        // Positions come back exactly as they were emitted or set, because nothing moves particles
        // here, while Unity advances them by velocity each frame. Only remainingLifetime is
        // recomputed, from the stored end time.
        for (int i = 0; i < n; i++) { var p = parts[i]; p.remainingLifetime = p.end - Time.time; particles[offset + i] = p; }
        return n;
    }

    public struct Particle
    {
        internal float end;
        public Vector3 position, velocity;
        public float rotation, startSize, startLifetime, remainingLifetime;
        public Color32 startColor;
        public uint randomSeed;
    }

    public struct EmitParams
    {
        public Vector3 position, velocity;
        public float rotation, startSize, startLifetime;
        public Color32 startColor;
        public uint randomSeed;
        public bool applyShapeToPosition;
    }

    public struct MinMaxCurve
    {
        public ParticleSystemCurveMode mode;
        public float constantMin, constantMax, curveMultiplier;
        public AnimationCurve curve, curveMin, curveMax;
        public float constant { get => constantMax; set => constantMax = value; }

        public MinMaxCurve(float constant) { this = default; constantMax = constant; curveMultiplier = 1f; }
        public MinMaxCurve(float min, float max) { this = default; mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
        public MinMaxCurve(float multiplier, AnimationCurve curve) { this = default; mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
        public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) { this = default; mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max; }
        public static implicit operator MinMaxCurve(float constant) => new(constant);

        internal float multiplier
        {
            get => mode is ParticleSystemCurveMode.Constant or ParticleSystemCurveMode.TwoConstants ? constantMax : curveMultiplier;
            set { if (mode is ParticleSystemCurveMode.Constant or ParticleSystemCurveMode.TwoConstants) constantMax = value; else curveMultiplier = value; }
        }

        public float Evaluate(float time, float lerpFactor = 0f) => mode switch
        {
            ParticleSystemCurveMode.Constant => constantMax,
            ParticleSystemCurveMode.TwoConstants => Mathf.Lerp(constantMin, constantMax, lerpFactor),
            ParticleSystemCurveMode.TwoCurves => Mathf.Lerp(curveMin.Evaluate(time), curveMax.Evaluate(time), lerpFactor) * curveMultiplier,
            _ => curve.Evaluate(time) * curveMultiplier
        };
    }

    public struct MinMaxGradient
    {
        public ParticleSystemGradientMode mode;
        public Color colorMin, colorMax;
        public Gradient gradientMin, gradientMax;
        public Color color { get => colorMax; set => colorMax = value; }
        public Gradient gradient { get => gradientMax; set => gradientMax = value; }

        public MinMaxGradient(Color color) { this = default; colorMax = color; }
        public MinMaxGradient(Color min, Color max) { this = default; mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
        public MinMaxGradient(Gradient gradient) { this = default; mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
        public MinMaxGradient(Gradient min, Gradient max) { this = default; mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }
        public static implicit operator MinMaxGradient(Color color) => new(color);
        public static implicit operator MinMaxGradient(Gradient gradient) => new(gradient);

        public Color Evaluate(float time, float lerpFactor = 0f) => mode switch
        {
            ParticleSystemGradientMode.Color => colorMax,
            ParticleSystemGradientMode.TwoColors => Color.Lerp(colorMin, colorMax, lerpFactor),
            ParticleSystemGradientMode.TwoGradients => Color.Lerp(gradientMin.Evaluate(time), gradientMax.Evaluate(time), lerpFactor),
            _ => gradientMax.Evaluate(time)
        };
    }

    public struct MainModule
    {
        readonly ParticleSystem s;
        internal MainModule(ParticleSystem s) => this.s = s;
        public float duration { get => s.duration; set => s.duration = value; }
        public bool loop { get => s.loop; set => s.loop = value; }
        public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
        public ParticleSystemSimulationSpace simulationSpace { get => s.space; set => s.space = value; }
        public Transform customSimulationSpace { get => s.customSpace; set => s.customSpace = value; }
        public ParticleSystemScalingMode scalingMode { get => s.scaling; set => s.scaling = value; }
        public ParticleSystemCullingMode cullingMode { get => s.culling; set => s.culling = value; }
        public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
        public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
        public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
        public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
        public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
        public bool startSize3D { get => s.size3D; set => s.size3D = value; }
        public float startSizeMultiplier { get => s.startSize.multiplier; set => s.startSize.multiplier = value; }
        public float startSizeXMultiplier { get => s.startSize.multiplier; set => s.startSize.multiplier = value; }
        public float startSizeYMultiplier { get => s.sizeY; set => s.sizeY = value; }
        public float startSizeZMultiplier { get => s.sizeZ; set => s.sizeZ = value; }
    }

    public struct EmissionModule
    {
        readonly ParticleSystem s;
        internal EmissionModule(ParticleSystem s) => this.s = s;
        public bool enabled { get => s.emissionOn; set => s.emissionOn = value; }
        public MinMaxCurve rateOverTime { get => s.rate; set => s.rate = value; }
    }

    public struct ShapeModule
    {
        readonly ParticleSystem s;
        internal ShapeModule(ParticleSystem s) => this.s = s;
        public bool enabled { get => s.shapeOn; set => s.shapeOn = value; }
    }

    public struct ColorOverLifetimeModule
    {
        readonly ParticleSystem s;
        internal ColorOverLifetimeModule(ParticleSystem s) => this.s = s;
        public bool enabled { get => s.colorOn; set => s.colorOn = value; }
        public MinMaxGradient color { get => s.lifetimeColor; set => s.lifetimeColor = value; }
    }

    public struct SizeOverLifetimeModule
    {
        readonly ParticleSystem s;
        internal SizeOverLifetimeModule(ParticleSystem s) => this.s = s;
        public bool enabled { get => s.sizeOn; set => s.sizeOn = value; }
        public MinMaxCurve size { get => s.lifetimeSize; set => s.lifetimeSize = value; }
    }

    public struct NoiseModule
    {
        readonly ParticleSystem s;
        internal NoiseModule(ParticleSystem s) => this.s = s;
        public bool enabled { get => s.noiseOn; set => s.noiseOn = value; }
        public ParticleSystemNoiseQuality quality { get => s.noiseQuality; set => s.noiseQuality = value; }
        public MinMaxCurve strength { get => s.noiseStrength; set => s.noiseStrength = value; }
        public float frequency { get => s.noiseFrequency; set => s.noiseFrequency = value; }
        public MinMaxCurve scrollSpeed { get => s.noiseScroll; set => s.noiseScroll = value; }
    }

    public struct TextureSheetAnimationModule
    {
        readonly ParticleSystem s;
        internal TextureSheetAnimationModule(ParticleSystem s) => this.s = s;
        public bool enabled { get => s.sheetOn; set => s.sheetOn = value; }
        public int numTilesX { get => s.tilesX; set => s.tilesX = value; }
        public int numTilesY { get => s.tilesY; set => s.tilesY = value; }
        public MinMaxCurve frameOverTime { get => s.frameOverTime; set => s.frameOverTime = value; }
        public MinMaxCurve startFrame { get => s.startFrame; set => s.startFrame = value; }
    }
}

public partial class ParticleSystemRenderer : Renderer
{
    Mesh[] meshes = new Mesh[0];
    float[] weights = new float[0];

    public ParticleSystemRenderMode renderMode { get; set; }
    public ParticleSystemSortMode sortMode { get; set; }
    public ParticleSystemMeshDistribution meshDistribution { get; set; }
    public float minParticleSize { get; set; }
    public float maxParticleSize { get; set; } = .5f;
    public float sortingFudge { get; set; }
    public Material trailMaterial { get; set; }

    public Mesh mesh { get => meshes.Length > 0 ? meshes[0] : null; set => SetMeshes(value ? new[] { value } : new Mesh[0]); }
    public int meshCount => meshes.Length;
    public int GetMeshes(Mesh[] meshes) { int n = Math.Min(meshes.Length, this.meshes.Length); Array.Copy(this.meshes, meshes, n); return n; }
    public void SetMeshes(Mesh[] meshes) => SetMeshes(meshes, meshes.Length);
    public void SetMeshes(Mesh[] meshes, int size)
    {
        this.meshes = meshes[..size];
        int old = weights.Length;
        Array.Resize(ref weights, size);
        for (int i = old; i < size; i++) weights[i] = 1f;
    }
    public int GetMeshWeightings(float[] weightings) { int n = Math.Min(weightings.Length, weights.Length); Array.Copy(weights, weightings, n); return n; }
    public void SetMeshWeightings(float[] weightings) => Array.Copy(weightings, weights, Math.Min(weightings.Length, weights.Length));
}
