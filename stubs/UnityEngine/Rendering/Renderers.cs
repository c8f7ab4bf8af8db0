// Stand-in for the engine's renderers, Camera and Light: plain state holders (materials, property blocks, settings); nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public enum LightType { Spot, Directional, Point, Area, Disc }
public enum LightShadows { None, Hard, Soft }
public enum LightShadowResolution { FromQualitySettings = -1, Low, Medium, High, VeryHigh }
public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }
public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

public partial class Renderer : Component
{
    Material[] mats = new Material[0];
    MaterialPropertyBlock block;
    MaterialPropertyBlock[] blocks = new MaterialPropertyBlock[0];

    public bool enabled { get; set; } = true;
    public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    public bool receiveShadows { get; set; } = true;
    public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
    public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
    public bool forceRenderingOff { get; set; }
    public bool allowOcclusionWhenDynamic { get; set; } = true;
    public int sortingOrder { get; set; }
    public string sortingLayerName { get; set; } = "Default";
    public uint renderingLayerMask { get; set; } = 1;
    /// <summary>
    /// Unity reports isVisible only when some camera actually renders this renderer. Here it is
    /// just enabled and active in the hierarchy, whatever the cameras or culling.
    /// </summary>
    public bool isVisible => enabled && gameObject.activeInHierarchy;

    public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
    public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = value == null ? new Material[0] : (Material[])value.Clone(); }
    public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(mats); }
    public void SetSharedMaterials(List<Material> materials) => mats = materials.ToArray();
    public Material material { get => Instance(0); set => sharedMaterial = value; }
    public Material[] materials { get { for (int i = 0; i < mats.Length; i++) Instance(i); return sharedMaterials; } set => sharedMaterials = value; }

    Material Instance(int i)
    {
        if (i >= mats.Length || !mats[i] || mats[i].owner == this) return i < mats.Length ? mats[i] : null;
        return mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)", owner = this };
    }

    static MaterialPropertyBlock Stored(MaterialPropertyBlock p)
    {
        if (p == null || p.isEmpty) return null;
        var c = new MaterialPropertyBlock(); c.CopyFrom(p); return c;
    }
    public void SetPropertyBlock(MaterialPropertyBlock properties) => block = Stored(properties);
    public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
    {
        if (blocks.Length <= materialIndex) Array.Resize(ref blocks, materialIndex + 1);
        blocks[materialIndex] = Stored(properties);
    }
    public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);
    public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => dest.CopyFrom(materialIndex < blocks.Length ? blocks[materialIndex] : null);
    public bool HasPropertyBlock() => block != null || Array.Exists(blocks, b => b != null);

    internal virtual Mesh BoundsMesh { get { var f = GetComponent<MeshFilter>(); return f ? f.sharedMesh : null; } }
    /// <summary>
    /// Assignments to localBounds are dropped and the getter always reads the mesh bounds, while
    /// Unity keeps an assigned value as an override.
    /// </summary>
    public Bounds localBounds { get => BoundsMesh ? BoundsMesh.bounds : default; set { } }
    public Bounds bounds
    {
        get
        {
            var m = BoundsMesh;
            if (!m) return new Bounds(transform.position, Vector3.zero);
            Bounds lb = m.bounds, wb = default;
            var mtx = transform.localToWorldMatrix;
            for (int i = 0; i < 8; i++)
            {
                var p = mtx.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                if (i == 0) wb = new Bounds(p, Vector3.zero); else wb.Encapsulate(p);
            }
            return wb;
        }
    }
}

public partial class MeshRenderer : Renderer { }

public partial class SkinnedMeshRenderer : Renderer
{
    public Mesh sharedMesh { get; set; }
    public Transform[] bones { get; set; } = new Transform[0];
    public Transform rootBone { get; set; }
    public bool updateWhenOffscreen { get; set; }
    internal override Mesh BoundsMesh => sharedMesh;
    /// <summary>
    /// The shared mesh is copied as is, with bones and rootBone not applied, unlike Unity, which
    /// bakes the current skinned pose.
    /// </summary>
    public void BakeMesh(Mesh mesh) => mesh.CopyFrom(sharedMesh);
}

public partial class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    public bool flipX { get; set; }
    public bool flipY { get; set; }
}

public partial class LineRenderer : Renderer
{
    Vector3[] points = new Vector3[2];

    public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
    public bool useWorldSpace { get; set; } = true;
    public bool loop { get; set; }
    public float widthMultiplier { get; set; } = 1f;
    public float startWidth { get; set; } = 1f;
    public float endWidth { get; set; } = 1f;
    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;
    public Gradient colorGradient { get; set; }
    public int numCapVertices { get; set; }
    public int numCornerVertices { get; set; }
    public void SetPosition(int index, Vector3 position) => points[index] = position;
    public Vector3 GetPosition(int index) => points[index];
    public void SetPositions(Vector3[] positions) => points = (Vector3[])positions.Clone();
    public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, points.Length); Array.Copy(points, positions, n); return n; }
}

public partial class Camera : Behaviour
{
    public delegate void CameraCallback(Camera cam);
    public static CameraCallback onPreCull, onPreRender, onPostRender;

    float? aspectOverride;

    public float fieldOfView { get; set; } = 60f;
    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5f;
    public float nearClipPlane { get; set; } = .3f;
    public float farClipPlane { get; set; } = 1000f;
    public RenderTexture targetTexture { get; set; }
    public int cullingMask { get; set; } = -1;
    public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
    public Color backgroundColor { get; set; }
    public float depth { get; set; }
    public CameraType cameraType { get; set; } = CameraType.Game;
    /// <summary>
    /// Without a target texture the size is fixed at 1920 by 1080, whereas Unity uses the screen or
    /// game view size; aspect and the screen-point conversions below inherit these fixed numbers.
    /// </summary>
    public int pixelWidth => targetTexture ? targetTexture.width : 1920;
    public int pixelHeight => targetTexture ? targetTexture.height : 1080;
    public float aspect { get => aspectOverride ?? pixelWidth / (float)pixelHeight; set => aspectOverride = value; }
    public void ResetAspect() => aspectOverride = null;

    public static Camera[] allCameras => Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled);
    public static int allCamerasCount => allCameras.Length;
    public static Camera main => Array.Find(allCameras, c => c.CompareTag("MainCamera"));

    public void Render() { onPreCull?.Invoke(this); onPreRender?.Invoke(this); onPostRender?.Invoke(this); }

    public void CopyFrom(Camera other)
    {
        fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
        nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; targetTexture = other.targetTexture;
        cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; depth = other.depth;
        aspectOverride = other.aspectOverride;
        transform.position = other.transform.position; transform.rotation = other.transform.rotation;
    }

    Vector2 Half(float z)
    {
        float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * .5f * Mathf.Deg2Rad) * z;
        return new Vector2(h * aspect, h);
    }
    public Vector3 WorldToViewportPoint(Vector3 position)
    {
        var l = transform.InverseTransformPoint(position); var h = Half(l.z);
        return new Vector3(l.x / h.x * .5f + .5f, l.y / h.y * .5f + .5f, l.z);
    }
    public Vector3 ViewportToWorldPoint(Vector3 position)
    {
        var h = Half(position.z);
        return transform.TransformPoint(new Vector3((position.x - .5f) * 2f * h.x, (position.y - .5f) * 2f * h.y, position.z));
    }
    public Vector3 WorldToScreenPoint(Vector3 position) { var v = WorldToViewportPoint(position); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
    public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
}

public partial class Light : Behaviour
{
    public LightType type { get; set; } = LightType.Point;
    public Color color { get; set; } = Color.white;
    public float intensity { get; set; } = 1f;
    public float range { get; set; } = 10f;
    public float spotAngle { get; set; } = 30f;
    public LightShadows shadows { get; set; }
    public float shadowStrength { get; set; } = 1f;
    public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
    public LightRenderMode renderMode { get; set; }
    public int cullingMask { get; set; } = -1;
}
