// Stand-in for the engine's navigation: built NavMeshSurfaces cover their colliders' bounds; agents and paths are plain state.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }

    public partial struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public partial class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static partial class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// areaMask is ignored here, unlike Unity; any point on a built surface's covered boxes
        /// counts as on the mesh, with the normal always up.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = maxDistance;
            foreach (var s in Object.live.OfType<Unity.AI.Navigation.NavMeshSurface>().Where(s => s.built && s.isActiveAndEnabled))
                foreach (Bounds b in s.Coverage())
                {
                    Vector3 p = b.ClosestPoint(sourcePosition);
                    float d = (p - sourcePosition).magnitude;
                    if (d <= best) { best = d; hit = new NavMeshHit { position = p, normal = Vector3.up, distance = d, hit = true }; }
                }
            return hit.hit;
        }
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            // Gives a straight two-corner path whenever both ends lie within 1 of coverage,
            // ignoring obstacles, unlike Unity's pathfinding.
            bool ok = SamplePosition(sourcePosition, out var a, 1f, areaMask) & SamplePosition(targetPosition, out var b, 1f, areaMask);
            path.corners = ok ? new[] { a.position, b.position } : new Vector3[0];
            path.status = ok ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return ok;
        }
    }

    public partial class NavMeshAgent : Behaviour
    {
        Vector3 target;
        public float speed = 3.5f, angularSpeed = 120f, acceleration = 8f, stoppingDistance, radius = 0.5f, height = 2f;
        public bool isStopped, updatePosition = true, updateRotation = true;
        public Vector3 velocity;
        public bool hasPath { get; private set; }
        public bool isOnNavMesh => isActiveAndEnabled;
        public Vector3 destination { get => target; set => SetDestination(value); }
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, target) : 0f;

        /// <summary>
        /// Only stores the target and always reports success; unlike Unity, the agent never moves.
        /// </summary>
        public bool SetDestination(Vector3 target) { this.target = target; return hasPath = true; }
        public bool Warp(Vector3 newPosition) { transform.position = target = newPosition; hasPath = false; return true; }
        public void ResetPath() => hasPath = false;
    }
}

namespace Unity.AI.Navigation
{
    public enum CollectObjects { All, Volume, Children }

    public partial class NavMeshSurface : MonoBehaviour
    {
        public CollectObjects collectObjects;
        public LayerMask layerMask = -1;
        public NavMeshCollectGeometry useGeometry;
        public Vector3 size = new(10f, 10f, 10f), center = new(0f, 2f, 0f);
        internal bool built;

        public void BuildNavMesh() => built = true;
        public void RemoveData() => built = false;

        internal IEnumerable<Bounds> Coverage()
        {
            if (collectObjects == CollectObjects.Volume) return new[] { new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)) };
            var colliders = collectObjects == CollectObjects.Children ? GetComponentsInChildren<Collider>() : Object.live.OfType<Collider>();
            return colliders.Where(c => c.Active && !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0).Select(c => c.bounds);
        }
    }

    public partial class NavMeshModifier : MonoBehaviour
    {
        public bool overrideArea, ignoreFromBuild;
        public int area;
    }
}
