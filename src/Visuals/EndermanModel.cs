/*
 * Builds a textured box-model figure from textures read out of a jar under the user's application
 * data folder, and builds GameObject hierarchies that use it. Load reads the skin and eye
 * textures, makes the cutout body, hurt and eye materials, one mesh per Part and the eye mesh,
 * then loads the portal particle assets from the same open archive. Any failure disposes what was
 * made and returns null. Attach can then be called for each figure, and those figures share the
 * meshes and materials. Part coordinates are negated on all three axes when used, for pivots and
 * vertices alike.
 */
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace BribeZa.Visuals
{
    internal sealed class EndermanModel : IDisposable
    {
        /// <summary>
        /// One box of the figure. Pivot is the joint in model units, and Origin and Size give the
        /// box relative to that joint. U and V are the top-left texel of its unwrap in the 64x32
        /// skin. Inflate grows the box on every side, or shrinks it when negative, and Mirror
        /// reflects it in x.
        /// </summary>
        private readonly struct Part
        {
            internal readonly string Name;
            internal readonly Vector3 Pivot;
            internal readonly Vector3 Origin;
            internal readonly Vector3 Size;
            internal readonly int U;
            internal readonly int V;
            internal readonly float Inflate;
            internal readonly bool Mirror;

            internal Part(
                string name,
                Vector3 pivot,
                Vector3 origin,
                Vector3 size,
                int u,
                int v,
                float inflate = 0f,
                bool mirror = false)
            {
                Name = name;
                Pivot = pivot;
                Origin = origin;
                Size = size;
                U = u;
                V = v;
                Inflate = inflate;
                Mirror = mirror;
            }
        }

        internal const float HeadLift = 5f;
        /// <summary>
        /// Model units per block. The particles multiply the root's world y scale by this to get
        /// one block in world units, e.g. a lossy scale of 0.0625 gives 1.
        /// </summary>
        internal const float UnitsPerBlock = 16f;

        /// <summary>
        /// Order matters: Attach parents index 1, the hat, under pivots[0], so the head must stay
        /// first and the hat second. With the negation applied, the legs run from local y 5 down to
        /// -25 and the head sits between y 13 and 21.
        /// </summary>
        private static readonly Part[] Parts =
        {
            new Part("head", new Vector3(0f, -13f, 0f), new Vector3(-4f, -8f, -4f), new Vector3(8f, 8f, 8f), 0, 0),
            new Part("hat", Vector3.zero, new Vector3(-4f, -8f, -4f), new Vector3(8f, 8f, 8f), 0, 16, -0.5f),
            new Part("body", new Vector3(0f, -14f, 0f), new Vector3(-4f, 0f, -2f), new Vector3(8f, 12f, 4f), 32, 16),
            new Part("right_arm", new Vector3(-5f, -12f, 0f), new Vector3(-1f, -2f, -1f), new Vector3(2f, 30f, 2f), 56, 0),
            new Part("left_arm", new Vector3(5f, -12f, 0f), new Vector3(-1f, -2f, -1f), new Vector3(2f, 30f, 2f), 56, 0, mirror: true),
            new Part("right_leg", new Vector3(-2f, -5f, 0f), new Vector3(-1f, 0f, -1f), new Vector3(2f, 30f, 2f), 56, 0),
            new Part("left_leg", new Vector3(2f, -5f, 0f), new Vector3(-1f, 0f, -1f), new Vector3(2f, 30f, 2f), 56, 0, mirror: true)
        };
        /// <summary>
        /// Index-aligned with Parts and shared by every hierarchy that Attach builds.
        /// </summary>
        private readonly Mesh[] meshes = new Mesh[Parts.Length];
        private Mesh eyeMesh;
        private Material BodyMaterial { get; set; }
        private Material HurtMaterial { get; set; }
        private Texture2D skin;
        private Texture2D eyes;
        private Texture2D hurtSkin;
        private Material eyeMaterial;
        private EndermanPortalAssets portalAssets;

        internal static EndermanModel Load()
        {
            EndermanModel model = new EndermanModel();
            try
            {
                string jarPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    ".minecraft",
                    "versions",
                    "1.21.11",
                    "1.21.11.jar");
                // The archive stays open for every read, including EndermanPortalAssets.Load. It
                // is closed when the using block ends, whether by return or by exception.
                using (ZipArchive jar = ZipFile.OpenRead(jarPath))
                {
                    // The skin keeps its CPU copy so it is still readable when CreateSkin receives
                    // it. Only afterwards does Apply upload it and drop that copy, after which its
                    // pixels can no longer be read from script.
                    model.skin = LoadTexture(jar, "enderman", readable: true);
                    model.hurtSkin = MinecraftHurtFlash.CreateSkin(model.skin, "VBR Enderman Hurt Skin");
                    model.skin.Apply(updateMipmaps: false, makeNoLongerReadable: true);
                    model.eyes = LoadTexture(jar, "enderman_eyes", readable: false);
                    Shader shader = Shader.Find("Standard");
                    if (shader == null || !shader.isSupported)
                    {
                        throw new InvalidOperationException("The Standard cutout shader is unavailable.");
                    }
                    // Setting _Mode alone does not switch the Standard shader at run time. The
                    // AlphaTest queue, the RenderType tag and the _ALPHATEST_ON keyword make it
                    // draw as cutout, so transparent skin texels are discarded, and zero
                    // glossiness removes the shine.
                    model.BodyMaterial = new Material(shader)
                    {
                        name = "VBR Enderman",
                        renderQueue = (int)UnityEngine.Rendering.RenderQueue.AlphaTest
                    };
                    model.BodyMaterial.SetOverrideTag("RenderType", "TransparentCutout");
                    model.BodyMaterial.SetFloat("_Mode", 1f);
                    model.BodyMaterial.SetFloat("_Glossiness", 0f);
                    model.BodyMaterial.EnableKeyword("_ALPHATEST_ON");
                    model.BodyMaterial.mainTexture = model.skin;
                    model.HurtMaterial = MinecraftHurtFlash.CreateMaterial(model.hurtSkin, "VBR Enderman Fullbright Hurt");
                    // Shader.Find returns null when a shader is not found, so the second name is
                    // tried only then. A found but unsupported shader still throws.
                    Shader eyeShader = Shader.Find("Unlit/Texture") ?? Shader.Find("Sprites/Default");
                    if (eyeShader == null || !eyeShader.isSupported)
                    {
                        throw new InvalidOperationException("An unlit eye shader is unavailable.");
                    }
                    model.eyeMaterial = new Material(eyeShader)
                    {
                        name = "VBR Enderman Eyes",
                        mainTexture = model.eyes
                    };
                    model.eyeMesh = CreateEyes();
                    for (int i = 0; i < Parts.Length; i++)
                    {
                        model.meshes[i] = CreateMesh(Parts[i]);
                    }
                    // May be null when the particle assets fail to load. That failure is logged
                    // there and does not fail the model, and Attach then adds no particles.
                    model.portalAssets = EndermanPortalAssets.Load(jar);
                    return model;
                }
            }
            catch (Exception exception)
            {
                // Dispose checks each asset before destroying it, so it can run on a model that
                // failed part way. The null return tells the caller nothing was loaded.
                model.Dispose();
                Plugin.Instance.Warn("Enderman appearance unavailable. Using the native Thin Man. " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads a texture from the fixed entity folder of the jar. Entries larger than 8192 bytes,
        /// or that decode to anything but 64x32, are rejected with InvalidDataException. With
        /// readable false, the decoded texture keeps no CPU copy.
        /// </summary>
        private static Texture2D LoadTexture(ZipArchive archive, string name, bool readable = false)
        {
            ZipArchiveEntry entry = archive.GetEntry(
                "assets/minecraft/textures/entity/enderman/" + name + ".png");
            if (entry == null || entry.Length > 8192L)
            {
                throw new InvalidDataException("Invalid " + name + " texture in the Minecraft client.");
            }
            using (Stream stream = entry.Open())
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
                {
                    name = "VBR " + name,
                    filterMode = FilterMode.Point,
                    wrapMode = TextureWrapMode.Clamp
                };
                // LoadImage resizes the 2x2 placeholder to the PNG's own size, which is why the
                // dimensions are checked after decoding. A rejected texture is destroyed before
                // throwing so it is not left behind.
                if (ImageConversion.LoadImage(texture, bytes.ToArray(), !readable)
                    && texture.width == 64 && texture.height == 32)
                {
                    return texture;
                }
                UnityEngine.Object.Destroy(texture);
                throw new InvalidDataException("Invalid " + name + " texture dimensions.");
            }
        }

        // Returns head pivot first, then one child pivot per remaining part.
        internal Transform[] Attach(Transform root, int layer, out MeshRenderer[] hurtRenderers)
        {
            // Each call builds a fresh hierarchy under root on the given layer; meshes and
            // materials are shared, not copied.
            Transform[] pivots = new Transform[Parts.Length];
            hurtRenderers = new MeshRenderer[Parts.Length];
            for (int i = 0; i < Parts.Length; i++)
            {
                GameObject part = new GameObject(Parts[i].Name) { layer = layer };
                Transform pivot = part.transform;
                // pivots[0] is filled on the first pass, so the hat follows every rotation of the
                // head.
                pivot.SetParent(i == 1 ? pivots[0] : root, false);
                // Pivots are negated like the vertices, so the head's (0,-13,0) becomes local
                // (0,13,0) under root.
                pivot.localPosition = -Parts[i].Pivot;
                part.AddComponent<MeshFilter>().sharedMesh = meshes[i];
                part.AddComponent<MeshRenderer>().sharedMaterial = BodyMaterial;
                pivots[i] = pivot;
                // Each part gets a hidden twin with the same mesh and the hurt material. The
                // caller shows the flash by enabling the renderers returned in hurtRenderers,
                // which come one per part in Parts order.
                GameObject overlay = new GameObject("Hurt Overlay") { layer = layer };
                overlay.transform.SetParent(pivot, false);
                overlay.AddComponent<MeshFilter>().sharedMesh = meshes[i];
                MeshRenderer overlayRenderer = overlay.AddComponent<MeshRenderer>();
                overlayRenderer.sharedMaterial = HurtMaterial;
                overlayRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                overlayRenderer.enabled = false;
                hurtRenderers[i] = overlayRenderer;
            }
            // The eyes use their own unlit material and hang under the head pivot, so they turn
            // with it.
            GameObject eyes = new GameObject("eyes") { layer = layer };
            eyes.transform.SetParent(pivots[0], false);
            eyes.AddComponent<MeshFilter>().sharedMesh = eyeMesh;
            MeshRenderer eyeRenderer = eyes.AddComponent<MeshRenderer>();
            eyeRenderer.sharedMaterial = eyeMaterial;
            eyeRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            portalAssets?.Attach(root);
            return pivots;
        }

        /// <summary>
        /// Builds two 3x1 quads in head-pivot space. Unlike CreateMesh, the vertices are not
        /// negated, so z 4 is the head's front face after its own negation. The extra 0.002 keeps
        /// the eyes just in front of that face instead of fighting it for depth. Their texels, x 8
        /// to 16 and y 12 to 13, fall inside the head's front-face region of the unwrap.
        /// </summary>
        private static Mesh CreateEyes()
        {
            // Image rows count down from the top while UV v counts up, so v is flipped: texel row
            // 12 gives 1 - 12/32 = 0.625.
            Vector2 EyeUv(float u, float v) => new Vector2(u / 64f, 1f - v / 32f);

            Mesh mesh = new Mesh
            {
                name = "VBR Enderman Eyes",
                vertices = new[]
                {
                    new Vector3(4f, 4f, 4f + 0.002f), new Vector3(1f, 4f, 4f + 0.002f),
                    new Vector3(1f, 3f, 4f + 0.002f), new Vector3(4f, 3f, 4f + 0.002f),
                    new Vector3(-1f, 4f, 4f + 0.002f), new Vector3(-4f, 4f, 4f + 0.002f),
                    new Vector3(-4f, 3f, 4f + 0.002f), new Vector3(-1f, 3f, 4f + 0.002f)
                },
                uv = new[]
                {
                    EyeUv(8, 12), EyeUv(11, 12), EyeUv(11, 13), EyeUv(8, 13),
                    EyeUv(13, 12), EyeUv(16, 12), EyeUv(16, 13), EyeUv(13, 13)
                },
                colors = new[]
                {
                    Color.white, Color.white, Color.white, Color.white,
                    Color.white, Color.white, Color.white, Color.white
                },
                triangles = new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 }
            };
            mesh.RecalculateBounds();
            mesh.UploadMeshData(markNoLongerReadable: true);
            return mesh;
        }

        /// <summary>
        /// Gives each face its own four vertices, 24 in all with 36 indices, so RecalculateNormals
        /// yields flat faces and each face carries its own UVs.
        /// </summary>
        private static Mesh CreateMesh(Part part)
        {
            // Inflate moves every side outward. For the hat, -0.5 turns the 8-unit cube from -4 to
            // 4 into a 7-unit cube from -3.5 to 3.5 in x and z.
            Vector3 min = part.Origin - Vector3.one * part.Inflate;
            Vector3 max = part.Origin + part.Size + Vector3.one * part.Inflate;
            // Swapping the x bounds reflects the box, so the same texels appear mirrored on the
            // left limbs.
            if (part.Mirror)
            {
                (min.x, max.x) = (max.x, min.x);
            }
            Vector3[] corners =
            {
                new Vector3(min.x, min.y, min.z), new Vector3(max.x, min.y, min.z),
                new Vector3(max.x, max.y, min.z), new Vector3(min.x, max.y, min.z),
                new Vector3(min.x, min.y, max.z), new Vector3(max.x, min.y, max.z),
                new Vector3(max.x, max.y, max.z), new Vector3(min.x, max.y, max.z)
            };
            Vector3[] vertices = new Vector3[24];
            Vector2[] uv = new Vector2[24];
            int[] triangles = new int[36];
            int face = 0;
            // Writes one face, giving corners a to d the texel rectangle's top-right, top-left,
            // bottom-left and bottom-right in that order. face advances by one per call, so the
            // six calls fill the arrays exactly.
            void Quad(int a, int b, int c, int d, float left, float top, float right, float bottom)
            {
                int i = face * 4, t = face++ * 6;
                // Every corner is negated through the pivot, which turns the box upside down and
                // front to back, consistent with the pivot negation in Attach.
                vertices[i] = -corners[a];
                vertices[i + 1] = -corners[b];
                vertices[i + 2] = -corners[c];
                vertices[i + 3] = -corners[d];
                uv[i] = new Vector2(right / 64f, 1f - top / 32f);
                uv[i + 1] = new Vector2(left / 64f, 1f - top / 32f);
                uv[i + 2] = new Vector2(left / 64f, 1f - bottom / 32f);
                uv[i + 3] = new Vector2(right / 64f, 1f - bottom / 32f);
                // A reflection reverses the winding of every face, so mirrored parts list each
                // triangle in the opposite order to keep their faces pointing outward.
                triangles[t] = i; triangles[t + 1] = i + (part.Mirror ? 1 : 2); triangles[t + 2] = i + (part.Mirror ? 2 : 1);
                triangles[t + 3] = i; triangles[t + 4] = i + (part.Mirror ? 2 : 3); triangles[t + 5] = i + (part.Mirror ? 3 : 2);
            }
            // Lays out the box unwrap from (U, V): a top strip of two x-wide faces starting z
            // texels in, and below it four side faces of widths z, x, z and x. For the arms, U 56,
            // V 0 and size 2 by 30 by 2 give columns 56, 58, 60, 62 and 64 and rows 0, 2 and 32.
            // The unwrap therefore ends exactly at the right and bottom edges of the 64x32 skin.
            float depth = part.U, width = depth + part.Size.z, faceRight = width + part.Size.x;
            float left = faceRight + part.Size.x, back = faceRight + part.Size.z, right = back + part.Size.x;
            float top = part.V, bottomTexel = top + part.Size.z, bottom = bottomTexel + part.Size.y;
            // The min.y face, which the negation turns into the top, takes the first top-strip
            // rectangle. The next call maps the max.y face with top and bottom swapped in its UVs.
            Quad(5, 4, 0, 1, width, top, faceRight, bottomTexel);
            Quad(2, 3, 7, 6, faceRight, bottomTexel, left, top);
            Quad(0, 4, 7, 3, depth, bottomTexel, width, bottom);
            Quad(1, 0, 3, 2, width, bottomTexel, faceRight, bottom);
            Quad(5, 1, 2, 6, faceRight, bottomTexel, back, bottom);
            Quad(4, 5, 6, 7, back, bottomTexel, right, bottom);
            Mesh mesh = new Mesh { name = "VBR Enderman " + part.Name, vertices = vertices, uv = uv, triangles = triangles };
            Color32[] vertexColours = new Color32[vertices.Length];
            for (int i = 0; i < vertexColours.Length; i++) vertexColours[i] = new Color32(255, 255, 255, 255);
            mesh.colors32 = vertexColours;
            // UploadMeshData with markNoLongerReadable frees the CPU copy, so these meshes cannot
            // be read or edited from script afterwards.
            mesh.RecalculateNormals(); mesh.RecalculateBounds(); mesh.UploadMeshData(markNoLongerReadable: true);
            return mesh;
        }

        /// <summary>
        /// Uses Destroy, so the objects go at the end of the frame, and each check skips anything
        /// Load never created.
        /// </summary>
        public void Dispose()
        {
            foreach (Mesh mesh in meshes)
            {
                if (mesh) UnityEngine.Object.Destroy(mesh);
            }
            if (eyeMesh) UnityEngine.Object.Destroy(eyeMesh);
            if (BodyMaterial) UnityEngine.Object.Destroy(BodyMaterial);
            if (HurtMaterial) UnityEngine.Object.Destroy(HurtMaterial);
            if (eyeMaterial) UnityEngine.Object.Destroy(eyeMaterial);
            if (skin) UnityEngine.Object.Destroy(skin);
            if (hurtSkin) UnityEngine.Object.Destroy(hurtSkin);
            if (eyes) UnityEngine.Object.Destroy(eyes);
            portalAssets?.Dispose();
        }
    }
}
