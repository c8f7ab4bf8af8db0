/*
 * Replaces a SemiLaser's stock beam visuals with a mesh built in code: a tapered glowing core, a
 * slightly larger dark shell around it, and two helical ribbons on opposite sides that spin along
 * the beam. Bind attaches one component per laser and registers particle sources. Each LateUpdate
 * reads the laser's private state through Harmony field refs, builds the mesh and material on
 * first need, and rewrites the vertex positions in beam space. On first use it also hides the
 * stock line renderers and whitens the laser's lights. Restore undoes those changes whenever the
 * effect stops, and the applied flag keeps Apply and Restore paired.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace BribeZa.Visuals;

internal sealed class DarkFountainBeam : MonoBehaviour {
    private const int Segments = 160, CoreSides = 12, CoreRings = 6;
    private const float Turn = Mathf.PI * 2f, RibbonTurnsPerSecond = 3.6f, EmissionGain = 2f;
    /// <summary>
    /// Vertex layout in the shared array: 72 core vertices, then 72 shell vertices, then two
    /// ribbons of (160+1)*6 = 966 vertices each, giving 2076 in all.
    /// </summary>
    private const int CoreVertices = CoreSides * CoreRings, RibbonStride = 6, RibbonVertices = (Segments + 1) * RibbonStride;
    /// <summary>
    /// These UVs pick the right (grey) or left (black) pixel of the 2×1 point-filtered palette used
    /// as the emission map.
    /// </summary>
    internal static readonly Vector2 WhiteUv = new(0.75f, 0.5f), BlackUv = new(0.25f, 0.5f);
    /// <summary>
    /// These refs read private SemiLaser fields by name through Harmony, so the beam can follow the
    /// stock laser's end point, hit and firing state, lines and lights.
    /// </summary>
    private static readonly AccessTools.FieldRef<SemiLaser, Vector3> EndPoint = AccessTools.FieldRefAccess<SemiLaser, Vector3>("endPosition");
    private static readonly AccessTools.FieldRef<SemiLaser, bool> IsHitting = AccessTools.FieldRefAccess<SemiLaser, bool>("isHitting");
    private static readonly AccessTools.FieldRef<SemiLaser, bool> IsFiring = AccessTools.FieldRefAccess<SemiLaser, bool>("isActive");
    private static readonly AccessTools.FieldRef<SemiLaser, System.Collections.Generic.List<LineRenderer>> Lines = AccessTools.FieldRefAccess<SemiLaser, System.Collections.Generic.List<LineRenderer>>("lineRenderers");
    private static readonly AccessTools.FieldRef<SemiLaser, System.Collections.Generic.List<Light>> BeamLights = AccessTools.FieldRefAccess<SemiLaser, System.Collections.Generic.List<Light>>("pointLights");

    private SemiLaser laser; private Transform muzzle;
    /// <summary>
    /// Each stock line is stored with its earlier forceRenderingOff value, and each light with its
    /// earlier colour, so Restore can put back exactly what Apply changed.
    /// </summary>
    private readonly System.Collections.Generic.List<(LineRenderer line, bool wasOff)> hiddenLines = [];
    private readonly System.Collections.Generic.List<(Light light, Color color)> tintedLights = [];
    private readonly FountainParticles muzzleParticles = new(FountainParticles.NeonBlue);
    private readonly FountainExhaust exhaust = new();
    private readonly FountainParticles graceSparks = new(Color.white);
    private readonly FountainImpact impact = new();
    private readonly FountainMotes motes = new();
    private Mesh mesh; private MeshRenderer surface; private Material material; private Texture2D palette;
    /// <summary>
    /// ribbonUp is kept between frames so the ribbons' roll stays steady while the beam turns.
    /// Restore zeroes it so the next beam picks a fresh up vector.
    /// </summary>
    private Vector3[] vertices; private Vector3 ribbonUp; private bool applied, unsupported;

    internal static void Bind(SemiLaser laser, Transform muzzle, Transform[] overheat,
                              params Transform[] weaponParticles) {
        // Returns early when the laser already has one, so repeated calls never stack components.
        if (!laser || !muzzle || laser.GetComponent<DarkFountainBeam>()) return;
        var beam = laser.gameObject.AddComponent<DarkFountainBeam>();
        beam.laser = laser; beam.muzzle = muzzle;
        foreach (var exhaust in overheat) beam.exhaust.Add(exhaust);
        foreach (var particles in weaponParticles) beam.muzzleParticles.Add(particles);
        beam.muzzleParticles.Add(laser.shootTransform);
        beam.muzzleParticles.SetEnabled(Plugin.Instance.DarkFountainBeam.Value);
        beam.exhaust.SetEnabled(Plugin.Instance.DarkFountainBeam.Value);
        beam.graceSparks.Add(laser.graceTransform);
        beam.graceSparks.SetEnabled(Plugin.Instance.DarkFountainBeam.Value);
    }
    private void LateUpdate() {
        var enabled = Plugin.Instance && Plugin.Instance.DarkFountainBeam.Value;
        muzzleParticles.SetEnabled(enabled); exhaust.SetEnabled(enabled); graceSparks.SetEnabled(enabled);
        // Any missing piece, or a shader failure recorded earlier, hides the whole effect and
        // gives the stock visuals back.
        if (!enabled || !laser || !muzzle || !laser.isActiveAndEnabled || !laser.enableLaser || unsupported) {
            impact.SetEnabled(false); motes.Clear(); Restore(); return;
        }
        var lit = laser.enableLaser.activeInHierarchy;
        var hit = laser.hitTransform && laser.hitTransform.gameObject.activeInHierarchy;
        // The surface is built only once something must be drawn. If building fails, unsupported
        // is set, so later frames take the restore path above.
        if (!surface && (lit || hit) && !CreateSurface()) return;
        if (surface) { if (hit) impact.Show(laser, material, IsHitting(laser)); else impact.SetEnabled(false); }
        if (!lit) { Restore(); return; }
        var start = muzzle.position; var delta = EndPoint(laser) - start;

        var length = delta.magnitude;
        if (length < 0.01f || laser.beamThickness <= 0f) { Restore(); return; }

        var forward = delta / length;

        // Projects last frame's up onto the plane across the beam. If that is nearly zero (after a
        // restore, or when the beam lines up with it), it falls back to world up, or to world
        // right when the beam is within about 25° of vertical.
        var up = Vector3.ProjectOnPlane(ribbonUp, forward);
        if (up.sqrMagnitude < 0.001f)
            up = Vector3.ProjectOnPlane(Mathf.Abs(forward.y) < .9f ? Vector3.up : Vector3.right, forward);
        ribbonUp = up.normalized;
        // Maps beam space (origin at the muzzle, +z toward the end point) into this object's local
        // space, since the surface is a child of this transform.
        var beamToLocal = transform.worldToLocalMatrix *
                          Matrix4x4.TRS(start, Quaternion.LookRotation(forward, ribbonUp), Vector3.one);

        // The tip tapers only when the beam is not hitting anything.
        UpdateMesh(beamToLocal, length, laser.beamThickness, !IsHitting(laser));
        if (IsFiring(laser)) motes.Emit(transform, material, start, forward, ribbonUp, length);
        if (!applied) Apply();
    }

    private bool CreateSurface() {
        var shader = Shader.Find("Standard");
        if (!shader || !shader.isSupported) {
            unsupported = true;
            Plugin.Instance.Warn("Dark Fountain beam: deferred-compatible shader unavailable. Using the stock beam.");
            return false;
        }
        palette = new Texture2D(2, 1, TextureFormat.RGBA32, false, true) { name = "Dark Fountain palette" };
        palette.filterMode = FilterMode.Point; palette.wrapMode = TextureWrapMode.Clamp;
        palette.SetPixels([Color.black, new Color(.7f, .7f, .7f)]); palette.Apply(false, true);
        // The material's base colour is black, so the look comes from emission: the palette times
        // white×2 gives 1.4 on grey-UV faces and 0 on black-UV faces.
        material = CreateGlowMaterial(shader, "Dark Fountain opaque palette", Color.white * EmissionGain);
        material.SetTexture("_EmissionMap", palette);
        vertices = new Vector3[(CoreVertices + RibbonVertices) * 2];
        mesh = new Mesh { name = "Dark Fountain beam mesh" };
        // Vertices are assigned before the triangles, because Unity rejects indices beyond the
        // current vertex count.
        mesh.MarkDynamic(); mesh.vertices = vertices;
        var uvs = new Vector2[vertices.Length];
        System.Array.Fill(uvs, WhiteUv, 0, CoreVertices); System.Array.Fill(uvs, BlackUv, CoreVertices, CoreVertices);
        var tris = new System.Collections.Generic.List<int>();
        for (var ring = 0; ring < CoreRings - 1; ring++)
            for (var side = 0; side < CoreSides; side++) {
                int a = ring * CoreSides + side, b = ring * CoreSides + (side + 1) % CoreSides;
                int c = a + CoreSides, d = b + CoreSides;
                // Core quads get both windings so the core draws from inside and out. The shell
                // quad is added once, wound the opposite way from the core's first face, so only
                // one side of it draws.
                AddQuad(tris, a, b, d, c);
                AddFace(tris, CoreVertices + b, CoreVertices + a, CoreVertices + c, CoreVertices + d);
            }

        // Fan caps close the first and last core rings, with both windings. The shell is left
        // open.
        foreach (var vertex in new[] { 0, CoreSides * (CoreRings - 1) })
            for (var side = 1; side < CoreSides - 1; side++) tris.AddRange([vertex, vertex + side, vertex + side + 1,
                                                                            vertex, vertex + side + 1, vertex + side]);
        for (var ribbon = 0; ribbon < 2; ribbon++) {
            var offset = CoreVertices * 2 + ribbon * RibbonVertices;
            for (var segment = 0; segment <= Segments; segment++) {
                var vertex = offset + segment * RibbonStride;
                // The cross-section has six vertices. Vertices 1–2 and 3–4 sit at the same
                // positions but carry different UVs, so each band's dark middle strip meets its
                // glowing edges with a hard line.
                uvs[vertex] = uvs[vertex + 1] = uvs[vertex + 4] = uvs[vertex + 5] = WhiteUv;
                uvs[vertex + 2] = uvs[vertex + 3] = BlackUv;
                // The last segment only ends the strips and starts no quads.
                if (segment == Segments) continue;
                for (var face = 0; face < RibbonStride; face += 2) {
                    var a = vertex + face;
                    AddQuad(tris, a, a + 1, a + RibbonStride + 1, a + RibbonStride);
                }
            }
        }

        // Bounds are skipped here because every UpdateMesh recalculates them after moving the
        // vertices.
        mesh.uv = uvs; mesh.SetTriangles(tris, 0, false);
        surface = CreateRenderer("Dark Fountain beam", transform, mesh, material);
        return true;
    }
    internal static Material CreateGlowMaterial(Shader shader, string name, Color emission) {
        var glow = new Material(shader) { name = name, color = Color.black, renderQueue = (int)RenderQueue.Geometry };
        glow.SetFloat("_Metallic", 1f); glow.SetFloat("_Glossiness", 0f);
        emission.a = 1f; glow.SetColor("_EmissionColor", emission);
        glow.EnableKeyword("_EMISSION"); glow.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
        glow.EnableKeyword("_GLOSSYREFLECTIONS_OFF");
        return glow;
    }

    internal static MeshRenderer CreateRenderer(string name, Transform parent, Mesh mesh,
                                                Material material) {
        // The child uses the parent's layer and starts disabled, so nothing draws until Apply.
        var owner = new GameObject(name) { layer = parent.gameObject.layer };
        owner.transform.SetParent(parent, false);
        owner.AddComponent<MeshFilter>().sharedMesh = mesh;
        var renderer = owner.AddComponent<MeshRenderer>(); renderer.enabled = false;
        renderer.shadowCastingMode = ShadowCastingMode.Off; renderer.receiveShadows = false;
        renderer.sharedMaterial = material;
        return renderer;
    }

    private static void AddQuad(System.Collections.Generic.List<int> indices, int a, int b, int c, int d) {
        // Adds the quad with both windings, making it visible from either side.
        AddFace(indices, a, b, c, d); AddFace(indices, a, d, c, b);
    }

    internal static void AddFace(System.Collections.Generic.List<int> indices, int a, int b, int c, int d) =>
        indices.AddRange([a, b, c, a, c, d]);
    /// <summary>
    /// Shrinks the radius from 1 toward 0.045 along taper². For example, taper 0.5 gives 1 −
    /// 0.955·0.25 ≈ 0.761.
    /// </summary>
    private static float TipRadius(float taper) => Mathf.Lerp(1f, .045f, taper * taper);

    private void UpdateMesh(Matrix4x4 beamToLocal, float length, float thickness, bool freeEnd) {
        var radius = .18f * thickness;
        // Since halo ≤ 0.45·length and tailStart ≥ 0.77·length, the core rings always stay in
        // order along z.
        var halo = Mathf.Min(.5f * thickness, length * .45f);
        var rim = Mathf.Min(length * .23f, 4f);
        var tailStart = length - rim;

        for (var ring = 0; ring < CoreRings; ring++) {
            var ratio = (ring - 2) / (float)(CoreRings - 3);
            // Ring 0 sits at the muzzle at half radius and ring 1 at halo. Rings 2–5 spread over
            // the tail at ratios 0, ⅓, ⅔ and 1. For thickness 1 and length 10, the z values are 0,
            // 0.5, 7.7, 8.47, 9.23 and 10, and a free end narrows the last ring to about 0.008.
            var z = ring switch { 0 => 0f, 1 => halo, _ => Mathf.Lerp(tailStart, length, ratio) };
            var r = radius * (ring == 0 ? .5f : (freeEnd && ring >= 2 ? TipRadius(ratio) : 1f));
            var ghost = r * .22f;
            for (var side = 0; side < CoreSides; side++) {
                var angle = Turn * side / CoreSides; var x = Mathf.Cos(angle); var y = Mathf.Sin(angle);
                var index = ring * CoreSides + side;
                vertices[index] = beamToLocal.MultiplyPoint3x4(new Vector3(x * r, y * r, z));
                vertices[CoreVertices + index] = beamToLocal.MultiplyPoint3x4(new Vector3(x * (r + ghost), y * (r + ghost), z));
            }
        }

        // The phase wraps once per 1/3.6 s, so the ribbons spin 3.6 turns a second. The number of
        // twists along the beam grows with length; a length of 10 gives about 3.57.
        var phase = -Turn * (Time.time * RibbonTurnsPerSecond % 1f);
        var turns = Mathf.Clamp(length / 2.8f, .7f, 16f);
        var shell = freeEnd ? rim : Mathf.Min(length * .23f, .75f * thickness);
        for (var ribbon = 0; ribbon < 2; ribbon++) {
            var ribbonRadius = (ribbon == 0 ? .49f : .42f) * thickness;
            var shellDepth = (ribbon == 0 ? .42f : .32f) * thickness;
            var offset = CoreVertices * 2 + ribbon * RibbonVertices;
            for (var segment = 0; segment <= Segments; segment++) {
                var ratio = segment / (float)Segments;
                var progress = ratio * length;
                var angle = phase + Turn * turns * ratio + ribbon * Mathf.PI;
                // Band width eases to zero at both ends and wobbles by ±12% with twice the spiral
                // angle.
                var lifeEdge = Mathf.SmoothStep(0f, 1f, Mathf.Min(progress, length - progress) / Mathf.Max(.1f, shellDepth * 2f));
                var shellHalf = shellDepth * lifeEdge * (1f + .12f * Mathf.Sin(angle * 2f));
                // Mathf.SmoothStep eases between its first two arguments, so the ribbon radius
                // grows from 20% at the muzzle to full at 2·halo, which is 1 unit for thickness 1.
                var coreFade = Mathf.SmoothStep(.2f, 1f, progress / Mathf.Max(.01f, halo * 2f));
                var tail = Mathf.InverseLerp(length - shell, length, progress);
                var tailRadius = radius * (freeEnd ? TipRadius(tail) : 1f) * .6f;
                // Across the last shell length, the ribbons ease onto 60% of the core radius. They
                // arrive fully once tail reaches about 0.83, following the same taper as the core.
                var shellOuter = Mathf.Lerp(ribbonRadius * coreFade, tailRadius, Mathf.SmoothStep(0f, 1f, tail * 1.2f));
                var cross = new Vector3(Mathf.Cos(angle) * shellOuter, Mathf.Sin(angle) * shellOuter, 0f);
                var vertex = offset + segment * RibbonStride;
                // The z values are clamped to [0, length] so the bands never reach behind the
                // muzzle or past the end point.
                cross.z = Mathf.Max(0f, progress - shellHalf); vertices[vertex] = beamToLocal.MultiplyPoint3x4(cross);
                cross.z = Mathf.Max(0f, progress - shellHalf * .68f); vertices[vertex + 1] = vertices[vertex + 2] = beamToLocal.MultiplyPoint3x4(cross);
                cross.z = Mathf.Min(length, progress + shellHalf * .68f); vertices[vertex + 3] = vertices[vertex + 4] = beamToLocal.MultiplyPoint3x4(cross);
                cross.z = Mathf.Min(length, progress + shellHalf); vertices[vertex + 5] = beamToLocal.MultiplyPoint3x4(cross);
            }
        }
        mesh.SetVertices(vertices); mesh.RecalculateBounds();
    }

    private void Apply() {
        // Hides each stock line and remembers its earlier flag.
        foreach (var line in Lines(laser)) if (line) { hiddenLines.Add((line, line.forceRenderingOff)); line.forceRenderingOff = true; }
        foreach (var light in BeamLights(laser))
            if (light && light != laser.laserSpotLight && (!laser.hitTransform || !light.transform.IsChildOf(laser.hitTransform)))
                Tint(light);
        Tint(laser.laserSpotLight);
        surface.enabled = true; applied = true;
    }
    private void Tint(Light light) { if (!light) return; tintedLights.Add((light, light.color)); light.color = Color.white; }

    private void Restore() {
        // Without this check, a second call would reapply stale saved values.
        if (!applied) return;
        // Saved objects may have been destroyed since Apply, so each one is checked before it is
        // written back.
        foreach (var item in hiddenLines) if (item.line) item.line.forceRenderingOff = item.wasOff;
        foreach (var item in tintedLights) if (item.light) item.light.color = item.color;
        hiddenLines.Clear(); tintedLights.Clear(); if (surface) surface.enabled = false;
        ribbonUp = Vector3.zero; applied = false;
    }

    private void OnDisable() {
        muzzleParticles.SetEnabled(false);
        exhaust.SetEnabled(false);
        graceSparks.SetEnabled(false);
        impact.SetEnabled(false);
        motes.Clear();
        Restore();
    }

    private void OnDestroy() {
        // Restore runs first, while the stock lines and lights can still be put back, and only
        // then are the created mesh, material, palette and child object destroyed.
        Restore(); impact.Dispose(); exhaust.Dispose(); motes.Dispose();
        if (surface) Destroy(surface.gameObject);
        if (mesh) Destroy(mesh); if (material) Destroy(material); if (palette) Destroy(palette);
    }
}
