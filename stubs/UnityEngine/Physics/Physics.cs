// Stand-in for the engine's Physics queries: answered from the live colliders' world bounds (axis-aligned boxes), else "nothing".
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

public partial struct RaycastHit
{
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public float distance { get; set; }
    public Collider collider { get; internal set; }
    public Transform transform => collider ? collider.transform : null;
    public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
}

public partial struct ContactPoint
{
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public Collider thisCollider { get; set; }
    public Collider otherCollider { get; set; }
}

public partial class Collision
{
    readonly ContactPoint[] contactPoints;
    public Collision(Collider collider, Vector3 relativeVelocity, params ContactPoint[] contacts) { this.collider = collider; this.relativeVelocity = relativeVelocity; contactPoints = contacts; }
    public Collider collider { get; }
    public Vector3 relativeVelocity { get; }
    public GameObject gameObject => collider ? collider.gameObject : null;
    public Transform transform => collider ? collider.transform : null;
    public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    public int contactCount => contactPoints.Length;
    public ContactPoint GetContact(int index) => contactPoints[index];
}

public static partial class Physics
{
    public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = -1;
    public static Vector3 gravity = new(0f, -9.81f, 0f);
    public static bool queriesHitTriggers = true;
    static readonly HashSet<(Collider, Collider)> ignored = new();

    /// <summary>
    /// Empty here, as queries read the transforms on each call.
    /// </summary>
    public static void SyncTransforms() { }
    public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
    {
        if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); } else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
    }
    public static bool GetIgnoreCollision(Collider a, Collider b) => ignored.Contains((a, b));

    static Collider[] Candidates(int mask, QueryTriggerInteraction q)
    {
        bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
        return Object.live.OfType<Collider>().Where(c => c.Active && (mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)).ToArray();
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        hitInfo = default;
        if (direction.sqrMagnitude == 0f) return false;
        Vector3 dir = direction.normalized;
        float best = maxDistance;
        foreach (var c in Candidates(layerMask, queryTriggerInteraction))
        {
            Bounds b = c.bounds;
            if (b.Contains(origin) || !b.IntersectRay(origin, dir, out float d) || d > best) continue;
            Vector3 p = origin + dir * d, rel = p - b.center, e = b.extents, n = Vector3.zero;
            int axis = 0;
            for (int i = 1; i < 3; i++) if (Mathf.Abs(rel[i]) * e[axis] > Mathf.Abs(rel[axis]) * e[i]) axis = i;
            n[axis] = Mathf.Sign(rel[axis]);
            best = d;
            hitInfo = new RaycastHit { collider = c, point = p, normal = n, distance = d };
        }
        return hitInfo.collider;
    }
    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
    public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Raycast(start, end - start, out _, (end - start).magnitude, layerMask, queryTriggerInteraction);

    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Candidates(layerMask, queryTriggerInteraction).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();
    public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
    /// <summary>
    /// The rotated box is widened to its axis-aligned box, so unlike Unity this can report
    /// colliders just outside the turned box's corners.
    /// </summary>
    public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var box = new Bounds(center, Vector3.zero);
        for (int i = 0; i < 8; i++) box.Encapsulate(center + orientation * Vector3.Scale(halfExtents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
        return Candidates(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray();
    }
}
