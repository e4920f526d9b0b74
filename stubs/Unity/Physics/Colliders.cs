// Stand-in for the engine's colliders (not the engine): shapes as data, their world bounds worked out
// from the data; nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled = true;

        /// <summary>The body this collider moves with: on its own object or a parent.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The world-space box around the shape's local box (center, half extents).</summary>
        public Bounds bounds
        {
            get
            {
                LocalBox(out Vector3 c, out Vector3 e);
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                    for (int k = 0; k < 3; k++)
                    {
                        min[k] = Mathf.Min(min[k], p[k]);
                        max[k] = Mathf.Max(max[k], p[k]);
                    }
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        protected virtual void LocalBox(out Vector3 center, out Vector3 extents) { center = Vector3.zero; extents = Vector3.zero; }

        /// <summary>The colliders that take part in queries: alive, enabled, on active objects.</summary>
        internal static List<Collider> Active()
        {
            var found = new List<Collider>();
            foreach (GameObject g in EngineLoop.objects)
                if (g.activeInHierarchy)
                    foreach (Component c in g.components)
                        if (c is Collider collider && collider.enabled && !c.isDestroyed) found.Add(collider);
            return found;
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>Axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction = 1;

        protected override void LocalBox(out Vector3 c, out Vector3 e)
        {
            c = center;
            e = new Vector3(radius, radius, radius);
            e[direction] = Mathf.Max(height * 0.5f, radius);
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        protected override void LocalBox(out Vector3 c, out Vector3 e) { c = center; e = Vector3.one * radius; }
    }

    public partial struct ContactPoint
    {
        public Vector3 point;
    }

    /// <summary>What a collision message carries; nothing sends one (nothing is simulated).</summary>
    public partial class Collision
    {
        public ContactPoint[] contacts = new ContactPoint[0];
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }
}
