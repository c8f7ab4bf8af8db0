/*
 * Packs eight 8x8 particle sprites from the client archive into one 64x8 atlas with a
 * sprite-shader material. It also drives a ParticleSystem that never simulates on its own. Load
 * builds the atlas once, and Attach adds to a figure root a paused ParticleSystem that uses the
 * atlas as a texture sheet, plus an EndermanPortalParticles component. That component ages, spawns
 * and moves its own fixed pool of particles in LateUpdate and writes them into the system with
 * SetParticles every frame.
 */
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace BribeZa.Visuals
{
    internal sealed class EndermanPortalAssets : IDisposable
    {
        /// <summary>
        /// TileCount times TileSize gives the 64-texel atlas width, and the texture sheet in Attach
        /// uses the same TileCount, so each sheet frame is one sprite.
        /// </summary>
        private const int TileCount = 8;
        private const int TileSize = 8;

        private readonly Texture2D atlas;
        private readonly Material material;

        private EndermanPortalAssets(Texture2D atlas, Material material)
        {
            this.atlas = atlas;
            this.material = material;
        }

        /// <summary>
        /// Returns null when the shader or any of the eight sprites is missing or wrong, after
        /// logging a warning and destroying any atlas already made.
        /// </summary>
        internal static EndermanPortalAssets Load(ZipArchive client)
        {
            Texture2D atlas = null;
            try
            {
                Shader shader = Shader.Find("Sprites/Default");
                if (shader == null || !shader.isSupported)
                {
                    throw new InvalidOperationException("The sprite shader is unavailable.");
                }
                atlas = new Texture2D(TileSize * TileCount, TileSize, TextureFormat.RGBA32, false)
                {
                    name = "VBR Minecraft Portal Atlas",
                    filterMode = FilterMode.Point,
                    wrapMode = TextureWrapMode.Clamp
                };
                for (int index = 0; index < TileCount; index++)
                {
                    // Sprite index n fills texels x 8n to 8n+7, matching frame n of an
                    // eight-column sheet.
                    atlas.SetPixels(index * TileSize, 0, TileSize, TileSize, ReadSprite(client, index));
                }
                // Apply uploads the atlas and drops its CPU copy, so SetPixels cannot be used on
                // it after this.
                atlas.Apply(updateMipmaps: false, makeNoLongerReadable: true);
                Material material = new Material(shader)
                {
                    name = "VBR Minecraft Portal",
                    mainTexture = atlas
                };
                return new EndermanPortalAssets(atlas, material);
            }
            catch (Exception exception)
            {
                if (atlas != null)
                {
                    UnityEngine.Object.Destroy(atlas);
                }
                Plugin.Instance.Warn("Enderman portal particles unavailable. " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the 8x8 sprite generic_{index} and returns its 64 pixels. The entry size limit and
        /// the dimension check throw InvalidDataException. The temporary texture is destroyed in
        /// the finally block whether the read succeeds or not.
        /// </summary>
        private static Color[] ReadSprite(ZipArchive client, int index)
        {
            ZipArchiveEntry entry = client.GetEntry(string.Format(
                "assets/minecraft/textures/particle/generic_{0}.png", index));
            if (entry == null || entry.Length > 8192L)
            {
                throw new InvalidDataException(string.Format("Invalid portal sprite {0}.", index));
            }
            using (Stream stream = entry.Open())
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                try
                {
                    // LoadImage is called without marking the texture unreadable, so GetPixels can
                    // still copy the pixels out.
                    if (!ImageConversion.LoadImage(texture, bytes.ToArray())
                        || texture.width != TileSize || texture.height != TileSize)
                    {
                        throw new InvalidDataException(string.Format(
                            "Invalid portal sprite dimensions at index {0}.", index));
                    }
                    return texture.GetPixels();
                }
                finally
                {
                    UnityEngine.Object.Destroy(texture);
                }
            }
        }

        internal void Attach(Transform root)
        {
            // The emitter takes the root's layer and becomes a child of the root.
            GameObject emitter = new GameObject("VBR Portal Particles") { layer = root.gameObject.layer };
            emitter.transform.SetParent(root, false);
            ParticleSystem system = emitter.AddComponent<ParticleSystem>();
            var main = system.main;
            // Play on awake, emission and shape are all off, so the system itself never creates a
            // particle; every particle comes from SetParticles.
            main.playOnAwake = false;
            // World space matches the positions Spawn computes with TransformPoint, so moving the
            // root does not drag particles already spawned.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Shape;
            // Matches Capacity, so SetParticles never receives more particles than the system
            // holds.
            main.maxParticles = EndermanPortalParticles.Capacity;
            var emission = system.emission;
            emission.enabled = false;
            var shape = system.shape;
            shape.enabled = false;
            var animation = system.textureSheetAnimation;
            animation.enabled = true;
            animation.numTilesX = TileCount;
            animation.numTilesY = 1;
            // With no change over time, each particle keeps the frame picked for it from its
            // random seed.
            animation.frameOverTime = 0f;
            animation.startFrame = new ParticleSystem.MinMaxCurve(0f, 1f);
            ParticleSystemRenderer renderer = emitter.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = material;
            renderer.sortMode = ParticleSystemSortMode.Distance;
            renderer.maxParticleSize = 1f;
            emitter.AddComponent<EndermanPortalParticles>().Initialize(system, root);
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(material);
            UnityEngine.Object.Destroy(atlas);
        }
    }

    // Particles are simulated on the CPU at 20 ticks per second and written as
    // billboards each frame, so they advance at the same real-time rate at any frame rate.
    internal sealed class EndermanPortalParticles : MonoBehaviour
    {
        /// <summary>
        /// At two spawns per tick and at most 49 ticks of life, up to 98 particles are alive at
        /// once, which stays under this limit.
        /// </summary>
        internal const int Capacity = 100;

        /// <summary>
        /// One simulated particle. Origin and Drift are a world position and a world offset fixed
        /// at spawn, Age grows by real time, and Seed is handed back to the system every frame so
        /// the particle's random choices stay the same.
        /// </summary>
        private struct Portal
        {
            internal Vector3 Origin;
            internal Vector3 Drift;
            internal float Age;
            internal float Lifetime;
            internal float BlockSize;
            internal float Diameter;
            internal Color32 Color;
            internal uint Seed;
        }

        private const float Tick = 0.05f;
        private readonly Portal[] active = new Portal[Capacity];
        private readonly ParticleSystem.Particle[] billboards = new ParticleSystem.Particle[Capacity];
        private readonly System.Random random = new System.Random();
        private ParticleSystem system;
        private Transform modelRoot;
        private int count;
        private float elapsed;

        /// <summary>
        /// OnEnable already ran, and returned early, when AddComponent enabled this component
        /// before system was set. Calling it here starts the system once the fields exist.
        /// </summary>
        internal void Initialize(ParticleSystem system, Transform modelRoot)
        {
            this.system = system;
            this.modelRoot = modelRoot;
            if (isActiveAndEnabled) OnEnable();
        }

        private void OnEnable()
        {
            if (!system) return;
            // Play then Pause leaves the system drawing but not simulating, so it neither ages nor
            // moves the particles written to it.
            system.Play(false);
            system.Pause(false);
        }

        private void OnDisable()
        {
            // Clearing both the pool and the accumulated time means re-enabling starts with no
            // particles and no backlog of ticks.
            count = 0;
            elapsed = 0f;
            if (system)
            {
                system.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        private void LateUpdate()
        {
            float time = Time.deltaTime;
            int write = 0;
            // Ages every particle by real time and compacts the survivors to the front in their
            // original order. A particle is dropped once its Age reaches its Lifetime.
            for (int i = 0; i < count; i++)
            {
                Portal portal = active[i];
                portal.Age += time;
                if (portal.Age < portal.Lifetime) active[write++] = portal;
            }
            count = write;
            elapsed += time;
            // Each whole tick spawns two particles, passing the time left over after that tick as
            // their starting age. With 0.12 s to catch up from zero, the first tick leaves 0.07
            // and the second 0.02. Two particles start 0.07 s old, two start 0.02 s old, and 0.02
            // s carries over to the next frame.
            while (elapsed >= Tick)
            {
                elapsed -= Tick;
                Spawn(elapsed);
                Spawn(elapsed);
            }
            for (int i = 0; i < count; i++)
            {
                ref Portal portal = ref active[i];
                float progress = portal.Age / portal.Lifetime;
                // traveled is 1 at birth, peaks at 1.125 when progress is 0.25 and reaches 0 at
                // the end. The particle starts at Origin plus Drift, swings a little further out,
                // then closes on Origin, while the vertical term falls from one block to zero.
                float traveled = 1f + progress - 2f * progress * progress;
                // Size grows from 0 to the full diameter, reaching three quarters of it halfway
                // through the lifetime.
                billboards[i] = new ParticleSystem.Particle
                {
                    position = portal.Origin + portal.Drift * traveled
                               + Vector3.up * (portal.BlockSize * (1f - progress)),
                    startSize = portal.Diameter * (2f * progress - progress * progress),
                    startColor = portal.Color,
                    startLifetime = portal.Lifetime,
                    remainingLifetime = portal.Lifetime - portal.Age,
                    randomSeed = portal.Seed
                };
            }
            // Only the first count entries are sent, so stale entries beyond them are ignored.
            system.SetParticles(billboards, count);
        }

        /// <summary>
        /// Does nothing when the pool is full or when the starting age already reaches the lifetime
        /// drawn.
        /// </summary>
        private void Spawn(float age)
        {
            if (count == Capacity)
            {
                return;
            }
            // Next(40, 50) gives 40 to 49 ticks, a lifetime of 2.0 to 2.45 seconds.
            float lifetime = random.Next(40, 50) * Tick;
            if (age >= lifetime) return;
            // One block in world units at the root's current vertical scale, so offsets and sizes
            // follow the figure's scale.
            float blockSize = modelRoot.lossyScale.y * EndermanModel.UnitsPerBlock;
            // Local y -25 is the bottom of the legs, so particles are placed relative to the feet.
            Vector3 centre = modelRoot.TransformPoint(0f, -25f, 0f);
            float brightness = 0.4f + 0.6f * Next();
            // Origin lies within 0.3 blocks of the feet in x and z, from 0.25 blocks below to 2.65
            // above. Drift reaches up to one block sideways and one block down, and the diameter
            // is 0.1 to 0.14 blocks. A brightness between 0.4 and 1 scales the colour (0.9, 0.3,
            // 1).
            active[count++] = new Portal
            {
                Origin = centre + new Vector3((Next() - 0.5f) * 0.6f, Next() * 2.9f - 0.25f, (Next() - 0.5f) * 0.6f) * blockSize,
                Drift = new Vector3(2f * Next() - 1f, -Next(), 2f * Next() - 1f) * blockSize,
                Age = age,
                Lifetime = lifetime,
                BlockSize = blockSize,
                Diameter = (0.1f + 0.04f * Next()) * blockSize,
                Color = new Color(0.9f * brightness, 0.3f * brightness, brightness),
                Seed = (uint)(random.Next(1, int.MaxValue))
            };
        }

        /// <summary>
        /// A uniform float in [0, 1) from the component's single System.Random.
        /// </summary>
        private float Next() { return (float)random.NextDouble(); }
    }
}
