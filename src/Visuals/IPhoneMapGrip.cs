/*
 * Per hand, FindSources looks for an enabled arm under the "Cosmetic Parent - Arm" hierarchy;
 * failing that, it takes the base arm mesh by name or else the first arm found. Tick is called
 * each frame by the device. It rescans at most every 0.4 s while a source is missing or no longer
 * selected, then either hides both hands or places them beside the phone, mirrored by the camera's
 * side and facing. Each Hand lazily owns one child object under the phone that copies its source's
 * mesh, materials and property block, and Dispose destroys those objects.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace BribeZa.Visuals;

// Shows copies of the current avatar's own arm meshes around the held phone.
internal sealed class IPhoneMapGrip : System.IDisposable
{
    private readonly MapToolController owner;
    private readonly Transform phone;
    private readonly Hand right = new("Right");
    private readonly Hand left = new("Left");
    private float nextFind;
    private bool disposed;
    private Camera viewCamera;

    internal MeshRenderer RightSource => right.Source;
    internal MeshRenderer LeftSource => left.Source;

    internal IPhoneMapGrip(MapToolController owner, Transform phoneRoot)
    {
        this.owner = owner;
        phone = phoneRoot;
        FindSources();
    }

    private void FindSources()
    {
        // The next allowed scan is scheduled even when this call returns early.
        nextFind = Time.unscaledTime + 0.4f;
        if (!owner || !owner.PlayerAvatar || !owner.PlayerAvatar.playerAvatarVisuals) return;
        MeshRenderer rightBest = null;
        MeshRenderer leftBest = null;
        MeshRenderer rightFallback = null;
        MeshRenderer leftFallback = null;
        foreach (PlayerMaterial player in owner.PlayerAvatar.playerAvatarVisuals.GetComponentsInChildren<PlayerMaterial>(true))
        {
            if (!player.TryGetComponent(out MeshRenderer renderer) ||
                !player.TryGetComponent(out MeshFilter meshFilter) || !meshFilter.sharedMesh) continue;
            if (player.cosmeticType == SemiFunc.CosmeticType.ARM_RIGHT)
            {
                // The fallback is the first arm seen until one named exactly "player_arm_R"
                // appears; for example, a glove seen first is replaced by player_arm_R, and a
                // later glove does not replace it again.
                if (!rightFallback || meshFilter.sharedMesh.name == "player_arm_R") rightFallback = renderer;
                // When several arms are selected, the last one in enumeration order wins.
                if (Selected(renderer)) rightBest = renderer;
            }
            else if (player.cosmeticType == SemiFunc.CosmeticType.ARM_LEFT)
            {
                if (!leftFallback || meshFilter.sharedMesh.name == "player_arm_L") leftFallback = renderer;
                if (Selected(renderer)) leftBest = renderer;
            }
        }
        MeshRenderer source = rightBest ? rightBest : rightFallback;
        MeshRenderer off = leftBest ? leftBest : leftFallback;
        if (source) right.Bind(source, source.GetComponent<MeshFilter>());
        if (off) left.Bind(off, off.GetComponent<MeshFilter>());
    }

    private static bool Selected(MeshRenderer renderer)
    {
        if (!renderer.enabled) return false;
        // Walks up from the renderer. At each object the name check comes before the active check,
        // so reaching a "Cosmetic Parent - Arm" object returns true even if that object is
        // inactive. Any inactive object below it returns false, and reaching the root returns
        // true.
        for (Transform item = renderer.transform; item; item = item.parent)
        {
            if (item.name.StartsWith("Cosmetic Parent - Arm", System.StringComparison.Ordinal)) return true;
            if (!item.gameObject.activeSelf) return false;
        }
        return true;
    }

    internal void Tick(bool enabled, bool localView)
    {
        if (disposed || !phone || !owner) return;
        // Rescans only when the throttle allows, so a missing arm costs at most one scan every 0.4
        // s.
        if ((!right.Source || !left.Source || !Selected(right.Source) || !Selected(left.Source)) && Time.unscaledTime >= nextFind) FindSources();
        if (!enabled || !localView || !phone.gameObject.activeInHierarchy)
        {
            right.Hide();
            left.Hide();
            return;
        }
        // The camera is resolved once and cached: the avatar's local camera child if present,
        // otherwise Camera.main.
        if (!viewCamera)
        {
            viewCamera = owner.PlayerAvatar && owner.PlayerAvatar.localCamera
                ? owner.PlayerAvatar.localCamera.GetComponentInChildren<Camera>(true) : Camera.main;
        }
        Camera reference = viewCamera;
        // side is -1 when the phone's right axis points against the camera's right, and front is
        // -1 when the camera lies behind the phone's local z; with no camera both are 1.
        float side = reference && Vector3.Dot(phone.right, reference.transform.right) < 0f ? -1f : 1f;
        float front = reference && phone.InverseTransformPoint(reference.transform.position).z < 0f ? -1f : 1f;
        int layer = owner.DisplayMesh.gameObject.layer;
        right.Show(phone, side, front, layer);
        // The left hand gets the opposite side sign, so the two hands sit on opposite edges of the
        // phone.
        left.Show(phone, -side, front, layer);
    }

    public void Dispose()
    {
        // Repeated calls are ignored.
        if (disposed) return;
        disposed = true;
        right.Dispose();
        left.Dispose();
    }

    private sealed class Hand : System.IDisposable
    {
        internal MeshRenderer Source;
        private readonly string label;
        private readonly MaterialPropertyBlock properties = new();
        private readonly System.Collections.Generic.List<Material> currentMaterials = new(4);
        private readonly System.Collections.Generic.List<Material> previousMaterials = new(4);
        private MeshFilter sourceFilter;
        private MeshRenderer visual;
        private MeshFilter filter;
        private Transform transform;

        internal Hand(string label) => this.label = label;
        internal void Bind(MeshRenderer source, MeshFilter meshFilter) { Source = source; sourceFilter = meshFilter; }

        internal void Show(Transform phone, float side, float cameraSide, int layer)
        {
            // A source that has vanished or is no longer selected hides the hand instead of
            // showing a stale arm.
            if (!Source || !sourceFilter || !sourceFilter.sharedMesh || !Selected(Source)) { Hide(); return; }
            if (!transform)
            {
                GameObject holder = new("VBR iPhone " + label + " Grip");
                transform = holder.transform;
                // Created once under the phone, so all the local offsets below are in phone space.
                transform.SetParent(phone, false);
                filter = holder.AddComponent<MeshFilter>();
                visual = holder.AddComponent<MeshRenderer>();
                visual.shadowCastingMode = ShadowCastingMode.Off;
                visual.receiveShadows = false;
                visual.lightProbeUsage = Source.lightProbeUsage;
                visual.reflectionProbeUsage = Source.reflectionProbeUsage;
            }
            transform.gameObject.SetActive(true);
            transform.gameObject.layer = layer;
            if (filter.sharedMesh != sourceFilter.sharedMesh) filter.sharedMesh = sourceFilter.sharedMesh;
            Source.GetSharedMaterials(currentMaterials);
            // Materials are reassigned only when the count or any slot differs from the last
            // frame.
            bool materialsChanged = currentMaterials.Count != previousMaterials.Count;
            for (int index = 0; !materialsChanged && index < currentMaterials.Count; index++)
            {
                materialsChanged = currentMaterials[index] != previousMaterials[index];
            }
            if (materialsChanged)
            {
                visual.SetSharedMaterials(currentMaterials);
                previousMaterials.Clear();
                previousMaterials.AddRange(currentMaterials);
            }
            // Per-renderer overrides such as colour are copied every frame.
            Source.GetPropertyBlock(properties);
            visual.SetPropertyBlock(properties);
            Bounds bounds = filter.sharedMesh.bounds;
            // The side the mesh extends farther along x counts as the wrist; for example, min x
            // -0.02 and max x 0.1 give a right-pointing arm with the wrist at 0.1 and the cap at
            // 0.0953.
            bool right = bounds.max.x > -bounds.min.x;
            Vector3 localAxis = right ? Vector3.right : Vector3.left;
            float wrist = right ? bounds.max.x : bounds.min.x;
            Vector3 localCap = new(wrist - (right ? 0.0047f : -0.0047f), bounds.center.y, bounds.center.z);
            // Points the arm mostly along the phone's up axis, tilted slightly in x by side and in
            // z by camera side.
            Vector3 authoredGrip = new Vector3(-side * 0.14f, 0.98f, -cameraSide * 0.12f).normalized;
            Quaternion align = Quaternion.FromToRotation(localAxis, authoredGrip);
            Vector3 gripPoint = new(side * 0.0415f, -0.052f, cameraSide * 0.005f);
            transform.localRotation = align;
            transform.localScale = Vector3.one * 0.32f;
            // Offsets the pivot so the rotated cap, scaled by 0.32 like the mesh, lands exactly on
            // the grip point.
            transform.localPosition = gripPoint - align * localCap * 0.32f;
        }

        internal void Hide()
        {
            if (transform && transform.gameObject.activeSelf) transform.gameObject.SetActive(false);
        }

        public void Dispose()
        {
            if (transform) Object.Destroy(transform.gameObject);
            transform = null;
            visual = null;
            filter = null;
        }
    }
}
