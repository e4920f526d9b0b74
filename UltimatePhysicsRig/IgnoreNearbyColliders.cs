using System.Collections.Generic;
using UnityEngine;

namespace UltimatePhysicsRig
{
    /// <summary>
    /// Makes this object's colliders (its own and those of its collider-prefab children) ignore the
    /// colliders of the objects up to searchUpDepth levels above it and searchDownDepth levels below
    /// it, so the overlapping capsules of neighbouring rig nodes do not push each other apart.
    /// A joint already keeps a node from colliding with the body it connects to; this reaches further.
    /// </summary>
    public class IgnoreNearbyColliders : MonoBehaviour
    {
        #region settings
        /// <summary>
        /// Number of ancestor levels whose colliders are ignored.
        /// </summary>
        public int searchUpDepth = 0;
        /// <summary>
        /// Number of descendant levels whose colliders are ignored.
        /// </summary>
        public int searchDownDepth = 0;
        #endregion

        #region lifecycle
        // Runs after the rig has set the depths and synced the neighbouring nodes' colliders.
        protected void Start()
        {
            IgnoreNearby();
        }
        #endregion

        #region ignore
        /// <summary>
        /// Sets every pair of this object's colliders and a nearby object's colliders to ignore each other.
        /// </summary>
        public void IgnoreNearby()
        {
            List<Collider> own = new List<Collider>();
            CollectColliders(transform, own);
            if (own.Count == 0)
            {
                return;
            }

            List<Collider> nearby = new List<Collider>();
            Transform t = transform.parent;
            for (int i = 0; i < searchUpDepth && t != null; ++i, t = t.parent)
            {
                CollectColliders(t, nearby);
            }
            CollectDescendantColliders(transform, searchDownDepth, nearby);

            foreach (Collider a in own)
            {
                foreach (Collider b in nearby)
                {
                    if (a != b)
                    {
                        Physics.IgnoreCollision(a, b, true);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the colliders of t and of its collider-prefab children.
        /// </summary>
        protected static void CollectColliders(Transform t, List<Collider> colliders)
        {
            colliders.AddRange(t.GetComponents<Collider>());
            foreach (Transform child in t)
            {
                if (child.GetComponent<PhysicsRigColliderPrefab>() != null)
                {
                    colliders.AddRange(child.GetComponentsInChildren<Collider>());
                }
            }
        }

        /// <summary>
        /// Adds the colliders of the children of t, down to depth levels (collider-prefab children
        /// belong to their parent and are skipped as levels of their own).
        /// </summary>
        protected static void CollectDescendantColliders(Transform t, int depth, List<Collider> colliders)
        {
            if (depth <= 0)
            {
                return;
            }
            foreach (Transform child in t)
            {
                if (child.GetComponent<PhysicsRigColliderPrefab>() == null)
                {
                    CollectColliders(child, colliders);
                    CollectDescendantColliders(child, depth - 1, colliders);
                }
            }
        }
        #endregion
    }
}
