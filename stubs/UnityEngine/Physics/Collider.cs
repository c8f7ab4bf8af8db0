// Stand-in for the engine's colliders: shapes whose world bounds are computed from the transform (no simulation).
namespace UnityEngine;

public partial class Collider : Component
{
    public bool enabled = true, isTrigger;
    public Rigidbody attachedRigidbody => go ? GetComponentInParent<Rigidbody>() : null;
    internal virtual Bounds LocalBounds => default;
    internal bool Active => this && enabled && go && go.activeInHierarchy;

    /// <summary>
    /// Computed even for a disabled collider or an inactive object, where Unity gives empty bounds.
    /// </summary>
    public Bounds bounds
    {
        get
        {
            Bounds l = LocalBounds;
            Matrix4x4 m = transform.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(l.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(l.center + Vector3.Scale(l.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
            return b;
        }
    }
    /// <summary>
    /// Nearest point on the world box, not on the true shape as in Unity.
    /// </summary>
    public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
}

public partial class BoxCollider : Collider
{
    public Vector3 center, size = Vector3.one;
    internal override Bounds LocalBounds => new(center, size);
}

public partial class SphereCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f;
    internal override Bounds LocalBounds => new(center, Vector3.one * (radius * 2f));
}

public partial class CapsuleCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f, height = 2f;
    public int direction = 1;
    internal override Bounds LocalBounds
    {
        get { Vector3 s = Vector3.one * (radius * 2f); s[direction] = Mathf.Max(height, radius * 2f); return new Bounds(center, s); }
    }
}

public partial class MeshCollider : Collider
{
    public Mesh sharedMesh;
    public bool convex;
    internal override Bounds LocalBounds => sharedMesh ? sharedMesh.bounds : default;
}
