// Stand-in for the Unity engine: physics queries over the colliders of live objects; there is no level geometry.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Every query scans the active objects on each call and treats each enabled collider as a
    /// sphere around its world centre. So a capsule ignores its height and direction, and Rigidbody
    /// only holds its settings with nothing simulated, whereas Unity tests the real collider shapes
    /// in its physics world.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public struct LayerMask
    {
        // The game's layer names are filled in by RoR2.LayerIndex.
        internal static readonly string[] layerNames = new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" }.Concat(Enumerable.Repeat("", 26)).ToArray();

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? layerNames[layer] ?? "" : "";
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    // A collider counts as a sphere of its radius (times its largest scale) around its world centre.
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;

        internal virtual float LocalRadius => 0f;
        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return LocalRadius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override float LocalRadius => radius;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override float LocalRadius => radius;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyInterpolation interpolation;
    }

    public static class Physics
    {
        public const int AllLayers = ~0;
        public const int DefaultRaycastLayers = ~(1 << 2);

        // Enabled colliders of objects active in hierarchy whose layer is in the mask.
        static List<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            var found = new List<Collider>();
            foreach (GameObject g in GameObject.ActiveObjects())
            {
                if ((layerMask & (1 << g.layer)) == 0) continue;
                found.AddRange(g.components.OfType<Collider>().Where(c => c.enabled && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)));
            }
            return found;
        }

        // Distance along the unit direction to where the ray enters the sphere; negative when it misses or starts inside.
        static float Enter(Vector3 origin, Vector3 dir, Vector3 center, float radius)
        {
            Vector3 oc = origin - center;
            float c = oc.sqrMagnitude - radius * radius;
            if (c <= 0f) return -1f;
            float b = Vector3.Dot(oc, dir), disc = b * b - c;
            return disc < 0f ? -1f : -b - Mathf.Sqrt(disc);
        }

        // The nearest hit; a ray that starts inside a collider does not hit it.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            bool found = false;
            if (dir == Vector3.zero) return false;
            foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
            {
                Vector3 center = c.WorldCenter;
                float t = Enter(origin, dir, center, c.WorldRadius);
                if (t < 0f || t > maxDistance || found && t >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { point = origin + dir * t, distance = t, collider = c };
                found = true;
            }
            return found;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // Every collider the swept sphere touches, nearest first; one it already touches at the start has distance 0.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
            {
                Vector3 center = c.WorldCenter;
                float r = c.WorldRadius, reach = r + radius;
                float t = (origin - center).sqrMagnitude <= reach * reach ? 0f : Enter(origin, dir, center, reach);
                if (t < 0f || t > maxDistance) continue;
                // For a collider the sphere already touches at the start, this point lies on the
                // collider's sphere toward the origin, whereas Unity gives the zero vector for
                // such hits.
                hits.Add(new RaycastHit { point = center + (origin + dir * t - center).normalized * r, distance = t, collider = c });
            }
            // Sorted nearest first here, while Unity's SphereCastAll promises no order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders(layerMask, queryTriggerInteraction).Where(c => Vector3.Distance(c.WorldCenter, position) <= c.WorldRadius + radius).ToArray();
        }

        // Fills results with colliders whose sphere meets the oriented box, up to the buffer's length.
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            Quaternion toBox = Quaternion.Inverse(orientation);
            int count = 0;
            foreach (Collider c in Colliders(mask, queryTriggerInteraction))
            {
                if (count >= results.Length) break;
                Vector3 local = toBox * (c.WorldCenter - center);
                Vector3 outside = new Vector3(Mathf.Max(0f, Mathf.Abs(local.x) - halfExtents.x), Mathf.Max(0f, Mathf.Abs(local.y) - halfExtents.y),
                    Mathf.Max(0f, Mathf.Abs(local.z) - halfExtents.z));
                float r = c.WorldRadius;
                if (outside.sqrMagnitude <= r * r) results[count++] = c;
            }
            return count;
        }
    }
}
