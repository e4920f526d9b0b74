// Stand-in for the engine's physics queries (not the engine): rays and spheres are tested against the
// colliders' world bounds with simple maths; nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SimulationMode { FixedUpdate, Script = 2 }

    public partial struct LayerMask
    {
        int mask;

        public int value { get => mask; set => mask = value; }

        public static implicit operator int(LayerMask mask) => mask.mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };
    }

    public partial struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        /// <summary>The hit body's transform, else the collider's.</summary>
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static int defaultSolverIterations = 6;
        public static SimulationMode simulationMode = SimulationMode.FixedUpdate;

        static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void SubscribeReset() => EngineLoop.Resetting += () =>
        {
            ignoredPairs.Clear();
            simulationMode = SimulationMode.FixedUpdate;
            defaultSolverIterations = 6;
        };

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredPairs.Add((collider1, collider2));
            }
            else
            {
                ignoredPairs.Remove((collider1, collider2));
                ignoredPairs.Remove((collider2, collider1));
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) =>
            ignoredPairs.Contains((collider1, collider2)) || ignoredPairs.Contains((collider2, collider1));

        /// <summary>Every collider whose bounds the ray enters within maxDistance (not those it starts in).</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Collider.Active())
            {
                // Only each collider's axis-aligned world bounds are tested, so hits land on the
                // faces of that box, while Unity tests the collider's own shape.
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && EnterBox(ray, c.bounds, out float d, out Vector3 n) && d <= maxDistance)
                {
                    hits.Add(new RaycastHit { point = ray.origin + ray.direction * d, normal = n, distance = d, collider = c });
                }
            }
            return hits.ToArray();
        }

        /// <summary>Every collider whose bounds come within radius of position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            // Distance is measured to the bounds box rather than to the collider's shape as in
            // Unity, so a sphere near a rotated or round collider can count as overlapping here.
            return Collider.Active().FindAll(c => (layerMask & (1 << c.gameObject.layer)) != 0 && SqrDistance(c.bounds, position) <= radius * radius).ToArray();
        }

        static float SqrDistance(Bounds b, Vector3 p)
        {
            Vector3 min = b.min, max = b.max;
            float sum = 0f;
            for (int i = 0; i < 3; i++)
            {
                float d = Mathf.Max(Mathf.Max(min[i] - p[i], p[i] - max[i]), 0f);
                sum += d * d;
            }
            return sum;
        }

        /// <summary>Slab test: the distance at which the ray enters the box and the face normal there.</summary>
        static bool EnterBox(Ray ray, Bounds b, out float enter, out Vector3 normal)
        {
            enter = float.NegativeInfinity;
            normal = Vector3.zero;
            float exit = float.PositiveInfinity;
            Vector3 min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], dir = ray.direction[i];
                if (Mathf.Abs(dir) < 1e-8f)
                {
                    if (o < min[i] || o > max[i]) return false;
                    continue;
                }
                float t0 = (min[i] - o) / dir, t1 = (max[i] - o) / dir;
                if (t0 > t1) (t0, t1) = (t1, t0);
                if (t0 > enter)
                {
                    enter = t0;
                    normal = Vector3.zero;
                    normal[i] = dir > 0 ? -1f : 1f;
                }
                exit = Mathf.Min(exit, t1);
            }
            return enter >= 0f && enter <= exit;
        }
    }
}
