/*
 * Draws 32 tiny octahedra that spiral inward toward the muzzle, all held in one dynamic mesh of
 * six vertices per mote. Show builds the mesh, material and renderer lazily on first use, restarts
 * the clock whenever the renderer goes from hidden to shown, and rewrites every vertex from the
 * elapsed time. Hide only disables the renderer; Dispose destroys what CreateSwirl made.
 */
using UnityEngine;

namespace BribeZa.Visuals
{
    /// <summary>
    /// Draws small octahedral motes swirling around the barrel.
    /// </summary>
    internal sealed class FountainChargeSwirl
    {
        private const int MoteCount = 32;
        private const float Turn = Mathf.PI * 2f;
        /// <summary>
        /// The six tips of an octahedron; each mote's vertices are its center plus each axis times
        /// its half size.
        /// </summary>
        private static readonly Vector3[] MoteAxes = {
            Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back
        };
        /// <summary>
        /// Eight triangles, as index triples into MoteAxes, forming the octahedron's faces.
        /// </summary>
        private static readonly int[] MoteFaces = {
            0, 2, 4, 4, 2, 1, 1, 2, 5, 5, 2, 0, 4, 3, 0, 1, 3, 4, 5, 3, 1, 0, 3, 5
        };
        /// <summary>
        /// Per-mote random parameters, fixed once in CreateSwirl.
        /// </summary>
        private readonly (float Phase, float Speed, float Offset, float Radius, float Size)[] motes =
            new (float, float, float, float, float)[MoteCount];
        private MeshRenderer swirl;
        private Mesh mesh;
        private Material glow;
        private Vector3[] vertices;
        /// <summary>
        /// Set when Standard is unavailable, so later calls give up at once without searching
        /// again.
        /// </summary>
        private bool shaderMissing;
        private float chargeStarted;

        internal void Show(Transform anchor, Transform muzzle)
        {
            // Returns without drawing when the shader is missing.
            if (!swirl && !CreateSwirl(anchor)) return;
            // Restart the motion each time the swirl appears.
            if (!swirl.enabled) { chargeStarted = Time.time; swirl.enabled = true; }
            UpdateSwirl(anchor.position, muzzle, Time.time - chargeStarted);
        }

        internal void Hide() { if (swirl) swirl.enabled = false; }

        private bool CreateSwirl(Transform anchor)
        {
            if (shaderMissing) return false;
            var shader = Shader.Find("Standard");
            if (!shader || !shader.isSupported) { shaderMissing = true; return false; }
            glow = DarkFountainBeam.CreateGlowMaterial(shader, "Fountain charge mote glow",
                FountainParticles.NeonBlue * 2f);
            glow.SetTexture("_EmissionMap", Texture2D.whiteTexture);
            vertices = new Vector3[MoteCount * MoteAxes.Length];
            var indices = new int[MoteCount * MoteFaces.Length];
            var random = new System.Random();
            for (int i = 0; i < MoteCount; i++) {
                // Even spread with jitter: mote 5 gets a phase between 5/32 and 6/32.
                var phase = (i + (float)random.NextDouble()) / MoteCount;
                // Speed falls in 0.75 to 1.1, offset within plus or minus 0.35, radius 0.28 to
                // 0.47 and size 0.008 to 0.015.
                motes[i] = (phase, 0.75f + 0.35f * (float)random.NextDouble(),
                    0.7f * ((float)random.NextDouble() - 0.5f),
                    0.28f + 0.19f * (float)random.NextDouble(), 0.008f + 0.007f * (float)random.NextDouble());
                // Shifts the shared face pattern to mote i's block of six vertices.
                for (int j = 0; j < MoteFaces.Length; j++)
                    indices[i * MoteFaces.Length + j] = i * MoteAxes.Length + MoteFaces[j];
            }
            // Zero UVs are enough because the emission map is plain white.
            mesh = new Mesh { name = "Fountain charge swirl", vertices = vertices,
                uv = new Vector2[vertices.Length] };
            // Marked dynamic since UpdateSwirl rewrites the vertices every frame.
            mesh.MarkDynamic(); mesh.SetTriangles(indices, 0, false);
            swirl = DarkFountainBeam.CreateRenderer("Fountain charge swirl", anchor, mesh, glow);
            return true;
        }

        private void UpdateSwirl(Vector3 center, Transform muzzle, float elapsed)
        {
            // Positions are worked out in world space around the muzzle, then converted into the
            // renderer's local space.
            var worldToLocal = swirl.transform.worldToLocalMatrix;
            for (int i = 0; i < MoteCount; i++) {
                var (phase, speed, offset, radius, size) = motes[i];
                // Fade each speck in with a small stagger.
                var fadeInStart = phase * 0.22f;
                // A mote with phase 0.5 starts fading in at 0.11 s and is fully visible at 0.25 s;
                // SmoothStep clamps before and after.
                var visibility = Mathf.SmoothStep(0f, 1f, (elapsed - fadeInStart) / 0.14f);
                var life = Mathf.Repeat(phase + elapsed * speed, 1f);
                // Size follows this pulse, which is zero at both ends of life, so a mote shrinks
                // to nothing before it wraps to its start.
                var pulse = Mathf.Sin(life * Mathf.PI);
                var tremor = Mathf.Sin(Turn * (elapsed * 0.65f + phase)) * pulse;
                // Alternate motes start on opposite sides of the barrel.
                var angle = Turn * (life * 0.72f + elapsed * 0.16f) + (i % 2) * Mathf.PI + offset + tremor * 0.16f;
                // Over one life the orbit shrinks from the mote's radius to 0.014 while the
                // forward offset falls from 0.2 to 0, spiraling it in toward the center.
                var orbit = Mathf.Lerp(radius, 0.014f, Mathf.SmoothStep(0f, 1f, life)) + tremor * 0.022f;
                var orbitDirection = muzzle.right * Mathf.Cos(angle) + muzzle.up * Mathf.Sin(angle);
                var position = center + orbitDirection * orbit +
                    muzzle.forward * (0.2f * (1f - life) + tremor * 0.035f);
                var half = size * pulse * visibility;
                for (int j = 0; j < MoteAxes.Length; j++)
                    vertices[i * MoteAxes.Length + j] = worldToLocal.MultiplyPoint3x4(position + MoteAxes[j] * half);
            }
            mesh.SetVertices(vertices);
            // Bounds must follow the moved vertices or the mesh may be culled wrongly.
            mesh.RecalculateBounds();
        }

        internal void Dispose()
        {
            if (swirl) Object.Destroy(swirl.gameObject);
            if (mesh) Object.Destroy(mesh); if (glow) Object.Destroy(glow);
        }
    }
}
