/*
 * Builds a six-part, four-stage copper golem model from textures read out of a game jar, and
 * attaches it as a hierarchy of mesh renderers. Load opens the archive and creates a body, hurt
 * and eye material per stage plus one mesh per part. If any step throws, Load disposes whatever it
 * built and returns null. Attach creates renderer objects for a new instance and returns a
 * CopperGolemRig, which holds pose buffers that callers fill and then push to the transforms with
 * ApplyPose, and which swaps all materials when the stage changes. The model owns every mesh,
 * texture and material until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Rendering;

namespace BribeZa.Visuals
{
    internal sealed class CopperGolemModel : IDisposable
    {
        internal Material BodyMaterial { get { return BodyMaterialForStage(0); } }
        /// <summary>
        /// Stage indexes are clamped into 0 to 3, so out-of-range stages reuse the nearest end
        /// instead of throwing.
        /// </summary>
        internal Material BodyMaterialForStage(int stage) { return bodyMaterials[Mathf.Clamp(stage, 0, 3)]; }
        internal Material HurtMaterialForStage(int stage) { return hurtMaterials[Mathf.Clamp(stage, 0, 3)]; }
        internal Material EyeMaterialForStage(int stage) { return eyeMaterials[Mathf.Clamp(stage, 0, 3)]; }
        internal Mesh DebrisMesh { get; private set; }
        internal static CopperGolemModel Load()
        {
            CopperGolemModel model = new CopperGolemModel();
            try {
                // The jar is read from a fixed location under the roaming application-data folder.
                // Any failure from here on, including a missing file, falls through to the catch.
                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".minecraft", "versions", "1.21.11", "1.21.11.jar"))) {
                    Shader shader = Shader.Find("Standard");
                    Shader overlayShader = Shader.Find("Sprites/Default");
                    // Both shaders must exist and be supported before any material is created.
                    if (!shader || !shader.isSupported || !overlayShader || !overlayShader.isSupported) {
                        throw new InvalidOperationException("Copper Golem shaders are unavailable.");
                    }
                    for (int stage = 0; stage < Skins.Length; stage++) {
                        // The skin stays readable while CreateSkin receives it; only afterwards
                        // does Apply(false, true) upload it and mark it no longer readable, so
                        // this order must stay.
                        model.skins[stage] = LoadTexture(archive, Skins[stage], true);
                        // Eye textures are marked unreadable as they load, since nothing here
                        // reads their pixels afterwards.
                        model.eyes[stage] = LoadTexture(archive, Skins[stage] + "_eyes", false);
                        model.hurtSkins[stage] = MinecraftHurtFlash.CreateSkin(model.skins[stage], "VBR " + Skins[stage] + " red overlay");
                        model.skins[stage].Apply(false, true);
                        Material body = new Material(shader) {
                            name = "VBR " + Skins[stage],
                            mainTexture = model.skins[stage],
                            renderQueue = (int)RenderQueue.AlphaTest
                        };
                        model.bodyMaterials[stage] = body;
                        // These settings put the Standard shader into its cutout mode: the tag,
                        // mode 1, the alpha-test keyword and the AlphaTest queue set above.
                        body.SetOverrideTag("RenderType", "TransparentCutout");
                        body.SetFloat("_Mode", 1f);
                        body.SetFloat("_Glossiness", 0f);
                        body.EnableKeyword("_ALPHATEST_ON");
                        model.hurtMaterials[stage] = MinecraftHurtFlash.CreateMaterial(model.hurtSkins[stage], "VBR " + Skins[stage] + " Hurt");
                        // Eye overlays use the sprite shader in a queue later than the body's, so
                        // they draw after it.
                        model.eyeMaterials[stage] = new Material(overlayShader) {
                            name = "VBR " + Skins[stage] + " Eyes",
                            mainTexture = model.eyes[stage],
                            renderQueue = (int)RenderQueue.AlphaTest + 541
                        };
                    }
                    // Meshes are built in PartNames order, the same index that Attach and the rig
                    // use for each part.
                    for (int part = 0; part < Cubes.Length; part++) {
                        model.meshes[part] = CreateMesh(Cubes[part], PartNames[part]);
                    }
                    // A 0.12-unit cube centred on the origin, kept readable unlike the part
                    // meshes; it is the mesh that CopperGolemDebris swaps into particle renderers.
                    model.DebrisMesh = CreateMesh(new[] { new Cube(new Vector3(-0.06f, -0.06f, -0.06f), new Vector3(0.12f, 0.12f, 0.12f), 4, 18) }, "chip", true);
                    model.eyeMesh = CreateEyes();
                    return model;
                }
            } catch (Exception e) {
                // Dispose skips empty slots, so it clears whatever a partial load created.
                model.Dispose();
                Plugin.Instance.Warn("Copper Golem resources unavailable; keeping native Rugrat. " + e.Message);
                return null;
            }
        }
        internal CopperGolemRig Attach(Transform parent, int layer)
        {
            // Every created object takes the caller's layer, and the root is parented without
            // keeping its world position.
            Transform root = new GameObject("VBR Copper Golem") { layer = layer }.transform;
            root.SetParent(parent, false);
            Transform[] transforms = new Transform[6];
            MeshRenderer[] renderers = new MeshRenderer[6];
            MeshRenderer[] hurtRenderers = new MeshRenderer[6];
            for (int index = 0; index < transforms.Length; index++) {
                GameObject gameObject = new GameObject(PartNames[index]) { layer = layer };
                transforms[index] = gameObject.transform;
                // The head and both arms (indexes 1 to 3) hang under the body, so they follow its
                // pose; the body and legs hang under the root.
                transforms[index].SetParent(index >= 1 && index <= 3 ? transforms[0] : root, false);
                gameObject.AddComponent<MeshFilter>().sharedMesh = meshes[index];
                renderers[index] = gameObject.AddComponent<MeshRenderer>();
                // Each part gets a child that shares its mesh, casts no shadows and starts
                // disabled; SetHurt turns it on to draw the hurt material over the body.
                GameObject overlay = new GameObject("Hurt overlay") { layer = layer };
                overlay.transform.SetParent(transforms[index], false);
                overlay.AddComponent<MeshFilter>().sharedMesh = meshes[index];
                hurtRenderers[index] = overlay.AddComponent<MeshRenderer>();
                hurtRenderers[index].shadowCastingMode = ShadowCastingMode.Off;
                hurtRenderers[index].enabled = false;
            }
            GameObject eyesObject = new GameObject("Minecraft eyes") { layer = layer };
            // The eye quads are parented to the head so they move with it.
            eyesObject.transform.SetParent(transforms[1], false);
            eyesObject.AddComponent<MeshFilter>().sharedMesh = eyeMesh;
            MeshRenderer eyes = eyesObject.AddComponent<MeshRenderer>();
            eyes.shadowCastingMode = ShadowCastingMode.Off;
            CopperGolemRig rig = new CopperGolemRig(root, transforms, renderers, hurtRenderers, eyes, this);
            // The rig starts at stage -1, so this first call always assigns all materials; the
            // pose reset and apply then place each part at its pivot.
            rig.SetStage(0);
            rig.ResetPose();
            rig.ApplyPose();
            return rig;
        }
        private static Texture2D LoadTexture(ZipArchive archive, string name, bool readable)
        {
            ZipArchiveEntry entry = archive.GetEntry("assets/minecraft/textures/entity/copper_golem/" + name + ".png");
            // Rejects a missing entry, or one whose uncompressed length exceeds 64 KiB, before
            // reading it into memory.
            if (entry == null || entry.Length > 65536L) {
                throw new InvalidDataException("Invalid Copper Golem texture " + name);
            }
            using (Stream source = entry.Open())
            using (MemoryStream memory = new MemoryStream()) {
                source.CopyTo(memory);
                // LoadImage resizes the texture to the decoded image. Anything other than 64 by 64
                // is destroyed and fails the load, since every UV here divides texel coordinates
                // by 64.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "VBR " + name };
                // Point filtering and clamping keep each texel sharp and stop samples bleeding
                // across the sheet edge.
                texture.filterMode = FilterMode.Point;
                texture.wrapMode = TextureWrapMode.Clamp;
                if (!texture.LoadImage(memory.ToArray(), !readable) || texture.width != 64 || texture.height != 64) {
                    UnityEngine.Object.Destroy(texture);
                    throw new InvalidDataException("Invalid Copper Golem texture dimensions.");
                }
                return texture;
            }
        }
        private static Mesh CreateEyes()
        {
            // Two 2-by-2 quads at z 5.018, just past the head's inflated face at 5.015, each
            // mapped to a 2-by-2 texel patch of the eye texture.
            Mesh mesh = new Mesh {
                name = "VBR Copper Golem eyes",
                vertices = new[] { new Vector3(3f, 3f, 5.018f), new Vector3(1f, 3f, 5.018f), new Vector3(1f, 1f, 5.018f), new Vector3(3f, 1f, 5.018f), new Vector3(-1f, 3f, 5.018f), new Vector3(-3f, 3f, 5.018f), new Vector3(-3f, 1f, 5.018f), new Vector3(-1f, 1f, 5.018f) },
                uv = new[] { Uv(11f, 12f), Uv(13f, 12f), Uv(13f, 14f), Uv(11f, 14f), Uv(15f, 12f), Uv(17f, 12f), Uv(17f, 14f), Uv(15f, 14f) },
                colors = new[] { Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white },
                triangles = new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 }
            };
            mesh.RecalculateBounds();
            mesh.UploadMeshData(true);
            return mesh;
        }
        private static Vector2 Uv(float u, float v)
        {
            // Converts texel coordinates on a 64-pixel sheet to UVs, flipping v because texel rows
            // count down from the top while UV v counts up; for example, Uv(32, 16) gives (0.5,
            // 0.75).
            return new Vector2(u / 64f, 1f - v / 64f);
        }
        private static Mesh CreateMesh(Cube[] cubes, string name, bool keepReadable = false)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();
            for (int c = 0; c < cubes.Length; c++) {
                Cube cube = cubes[c];
                // Inflate grows the box on every side (negative values shrink it) without changing
                // its UV layout.
                Vector3 min = cube.Origin - Vector3.one * cube.Inflate;
                Vector3 max = cube.Origin + cube.Size + Vector3.one * cube.Inflate;
                Vector3[] corners = {
                    new Vector3(min.x, min.y, min.z), new Vector3(max.x, min.y, min.z), new Vector3(max.x, max.y, min.z), new Vector3(min.x, max.y, min.z),
                    new Vector3(min.x, min.y, max.z), new Vector3(max.x, min.y, max.z), new Vector3(max.x, max.y, max.z), new Vector3(min.x, max.y, max.z)
                };
                // Emits one face as four vertices and two triangles, pairing the corners with the
                // rectangle's right-top, left-top, left-bottom and right-bottom texels.
                void Quad(int p0, int p1, int p2, int p3, float left, float top, float right, float bottom)
                {
                    int i = vertices.Count;
                    // Every corner is negated, which mirrors the box through the origin on all
                    // three axes.
                    vertices.Add(-corners[p0]); vertices.Add(-corners[p1]); vertices.Add(-corners[p2]); vertices.Add(-corners[p3]);
                    uv.Add(Uv(right, top)); uv.Add(Uv(left, top)); uv.Add(Uv(left, bottom)); uv.Add(Uv(right, bottom));
                    triangles.Add(i); triangles.Add(i + 2); triangles.Add(i + 1);
                    triangles.Add(i); triangles.Add(i + 3); triangles.Add(i + 2);
                }
                // Along u the unwrap lays strips of depth, width, width, depth and width; along v,
                // a top band as high as the depth sits over a side band as high as the height. For
                // the body cube, size (8, 6, 6) at (0, 15), this gives south 6, east 14, north 22,
                // right 20, end 28, side 21 and bottom 27.
                float left = cube.U, south = left + cube.Size.z, east = south + cube.Size.x, north = east + cube.Size.x, right = east + cube.Size.z, end = right + cube.Size.x;
                float top = cube.V, side = top + cube.Size.z, bottom = side + cube.Size.y;
                // The first two faces take the top band, and the remaining four sit side by side
                // in the lower band.
                Quad(5, 4, 0, 1, south, top, east, side);
                Quad(2, 3, 7, 6, east, side, north, top);
                Quad(0, 4, 7, 3, left, side, south, bottom);
                Quad(1, 0, 3, 2, south, side, east, bottom);
                Quad(5, 1, 2, 6, east, side, right, bottom);
                Quad(4, 5, 6, 7, right, side, end, bottom);
            }
            Mesh mesh = new Mesh { name = "VBR Copper Golem " + name };
            mesh.SetVertices(vertices); mesh.SetUVs(0, uv); mesh.SetTriangles(triangles, 0);
            Color32[] colors = new Color32[vertices.Count];
            for (int i = 0; i < colors.Length; i++) {
                colors[i] = new Color32(255, 255, 255, 255);
            }
            mesh.colors32 = colors;
            // Part meshes are uploaded and marked unreadable; only keepReadable meshes keep their
            // CPU data.
            mesh.RecalculateNormals(); mesh.RecalculateBounds(); mesh.UploadMeshData(!keepReadable);
            return mesh;
        }
        public void Dispose()
        {
            // Destroys each owned asset that exists; any rig made by Attach shares these assets.
            foreach (Mesh mesh in meshes) { if (mesh) { UnityEngine.Object.Destroy(mesh); } }
            if (DebrisMesh) { UnityEngine.Object.Destroy(DebrisMesh); }
            if (eyeMesh) { UnityEngine.Object.Destroy(eyeMesh); }
            for (int i = 0; i < Skins.Length; i++) {
                if (bodyMaterials[i]) { UnityEngine.Object.Destroy(bodyMaterials[i]); }
                if (hurtMaterials[i]) { UnityEngine.Object.Destroy(hurtMaterials[i]); }
                if (eyeMaterials[i]) { UnityEngine.Object.Destroy(eyeMaterials[i]); }
                if (skins[i]) { UnityEngine.Object.Destroy(skins[i]); }
                if (hurtSkins[i]) { UnityEngine.Object.Destroy(hurtSkins[i]); }
                if (eyes[i]) { UnityEngine.Object.Destroy(eyes[i]); }
            }
        }

        /// <summary>
        /// One box in texel units: Origin and Size place it, U and V give the top-left texel of its
        /// unwrap, and Inflate pads it on every side.
        /// </summary>
        private readonly struct Cube
        {
            internal readonly Vector3 Origin;
            internal readonly Vector3 Size;
            internal readonly int U;
            internal readonly int V;
            internal readonly float Inflate;

            internal Cube(Vector3 origin, Vector3 size, int u, int v, float inflate = 0f)
            {
                Origin = origin; Size = size; U = u; V = v; Inflate = inflate;
            }
        }
        private readonly Material[] bodyMaterials = new Material[Skins.Length];
        private readonly Material[] hurtMaterials = new Material[Skins.Length];
        private readonly Material[] eyeMaterials = new Material[Skins.Length];
        private readonly Texture2D[] skins = new Texture2D[Skins.Length];
        private readonly Texture2D[] hurtSkins = new Texture2D[Skins.Length];
        private readonly Texture2D[] eyes = new Texture2D[Skins.Length];
        private readonly Mesh[] meshes = new Mesh[PartNames.Length];
        /// <summary>
        /// Boxes per part, in PartNames order. The head entry holds four boxes: the first is
        /// inflated slightly and the last two are shrunk slightly.
        /// </summary>
        private static readonly Cube[][] Cubes = {
            new[] { new Cube(new Vector3(-4f, -6f, -3f), new Vector3(8f, 6f, 6f), 0, 15) },
            new[] {
                new Cube(new Vector3(-4f, -5f, -5f), new Vector3(8f, 5f, 10f), 0, 0, .015f),
                new Cube(new Vector3(-1f, -2f, -6f), new Vector3(2f, 3f, 2f), 56, 0),
                new Cube(new Vector3(-1f, -9f, -1f), new Vector3(2f, 4f, 2f), 37, 8, -.015f),
                new Cube(new Vector3(-2f, -13f, -2f), new Vector3(4f, 4f, 4f), 37, 0, -.015f)
            },
            new[] { new Cube(new Vector3(-3f, -1f, -2f), new Vector3(3f, 10f, 4f), 36, 16) },
            new[] { new Cube(new Vector3(0f, -1f, -2f), new Vector3(3f, 10f, 4f), 50, 16) },
            new[] { new Cube(new Vector3(-4f, 0f, -2f), new Vector3(4f, 5f, 4f), 0, 27) },
            new[] { new Cube(new Vector3(0f, 0f, -2f), new Vector3(4f, 5f, 4f), 16, 27) }
        };
        /// <summary>
        /// The starting local position of each part, in PartNames order, written by ResetPose.
        /// </summary>
        internal static readonly Vector3[] Pivots = { new Vector3(0, 5, 0), new Vector3(0, 6, 0), new Vector3(4, 6, 0), new Vector3(-4, 6, 0), new Vector3(0, 5, 0), new Vector3(0, 5, 0) };
        internal static readonly string[] PartNames = { "body", "head", "right_arm", "left_arm", "right_leg", "left_leg" };
        /// <summary>
        /// One skin per stage, from stage 0 to stage 3; each name also selects the matching eye
        /// texture by suffix.
        /// </summary>
        internal static readonly string[] Skins = { "copper_golem", "exposed_copper_golem", "weathered_copper_golem", "oxidized_copper_golem" };
        internal const float Height = 24f;
        private Mesh eyeMesh;
    }
    /// <summary>
    /// A per-instance handle over the parts that Attach built, holding pose buffers indexed like
    /// PartNames.
    /// </summary>
    internal sealed class CopperGolemRig
    {
        internal readonly Transform[] Parts;
        private readonly MeshRenderer[] bodies;
        private readonly MeshRenderer[] hurt;
        private readonly MeshRenderer eyes;
        private readonly CopperGolemModel model;
        internal Transform Root { get; }
        internal Transform Body { get { return Parts[0]; } }
        internal Transform Head { get { return Parts[1]; } }
        internal Transform RightArm { get { return Parts[2]; } }
        internal Transform LeftArm { get { return Parts[3]; } }
        internal Transform RightLeg { get { return Parts[4]; } }
        internal Transform LeftLeg { get { return Parts[5]; } }
        /// <summary>
        /// Pose buffers: callers write these directly or through Apply, SetRotation and
        /// AddRotation, and nothing moves until ApplyPose.
        /// </summary>
        internal readonly Vector3[] Positions = new Vector3[6];
        internal readonly Vector3[] Rotations = new Vector3[6];
        internal readonly Vector3[] Scales = new Vector3[6];
        /// <summary>
        /// Starts at -1 so the first SetStage never matches and always assigns materials.
        /// </summary>
        internal int Stage { get; private set; } = -1;

        internal CopperGolemRig(Transform root, Transform[] parts, MeshRenderer[] bodies, MeshRenderer[] hurt, MeshRenderer eyes, CopperGolemModel model)
        {
            Root = root;
            Parts = parts;
            this.bodies = bodies;
            this.hurt = hurt;
            this.eyes = eyes;
            this.model = model;
        }
        internal void SetStage(int stage)
        {
            // A repeated stage returns early; otherwise every body, hurt and eye renderer gets
            // that stage's material.
            stage = Mathf.Clamp(stage, 0, 3);
            if (Stage == stage) {
                return;
            }
            Stage = stage;
            foreach (MeshRenderer renderer in bodies) { if (renderer) { renderer.sharedMaterial = model.BodyMaterialForStage(stage); } }
            foreach (MeshRenderer renderer in hurt) { if (renderer) { renderer.sharedMaterial = model.HurtMaterialForStage(stage); } }
            if (eyes) { eyes.sharedMaterial = model.EyeMaterialForStage(stage); }
        }
        internal void ResetPose()
        {
            for (int i = 0; i < 6; i++) {
                // Resets each part to its pivot with no rotation and unit scale; ApplyPose must
                // follow for the transforms to change.
                Positions[i] = CopperGolemModel.Pivots[i];
                Rotations[i] = Vector3.zero;
                Scales[i] = Vector3.one;
            }
        }
        internal void Apply(CopperGolemAnimations.Clip clip, float seconds, float weight = 1f)
        {
            CopperGolemAnimations.Apply(this, clip, seconds, weight);
        }
        internal void SetRotation(Transform part, Vector3 minecraftDegrees)
        {
            // Finds the part by reference; a transform outside the rig is ignored.
            for (int i = 0; i < 6; i++) {
                if (Parts[i] == part) {
                    Rotations[i] = minecraftDegrees;
                    return;
                }
            }
        }
        internal void AddRotation(Transform part, Vector3 minecraftDegrees)
        {
            for (int i = 0; i < 6; i++) {
                if (Parts[i] == part) {
                    Rotations[i] += minecraftDegrees;
                    return;
                }
            }
        }
        internal void ApplyPose()
        {
            for (int i = 0; i < 6; i++) {
                Parts[i].localPosition = Positions[i];
                Parts[i].localScale = Scales[i];
                Vector3 r = Rotations[i];
                // Angles are in degrees and composed Z·Y·X, so a vector is turned about x first,
                // then y, then z, all about the part's parent axes.
                Parts[i].localRotation = Quaternion.AngleAxis(r.z, Vector3.forward)
                    * Quaternion.AngleAxis(r.y, Vector3.up)
                    * Quaternion.AngleAxis(r.x, Vector3.right);
            }
        }
        internal void SetHurt(bool enabled)
        {
            // Only the overlays toggle; the body renderers stay visible underneath.
            foreach (MeshRenderer renderer in hurt) { if (renderer) { renderer.enabled = enabled; } }
        }
    }
}
