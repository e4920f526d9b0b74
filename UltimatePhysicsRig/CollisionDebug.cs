using System.Collections.Generic;
using UltimateUtilities;
using UnityEngine;

namespace UltimatePhysicsRig
{
    /// <summary>
    /// Shows where this object's colliders touch others: a small wire cube is drawn at every contact
    /// point of the last physics step. Added to rig nodes while PhysicsRig.DebugCollision is on.
    /// </summary>
    public class CollisionDebug : MonoBehaviour
    {
        #region settings
        /// <summary>
        /// Material of the contact cubes.
        /// </summary>
        public Material debugCubeMaterial;
        /// <summary>
        /// Half the edge length of a contact cube.
        /// </summary>
        public float cubeSize = 0.005f;
        #endregion

        #region state
        protected List<WireCubeDrawer> cubes = new List<WireCubeDrawer>();
        protected int contactCount;
        #endregion

        #region lifecycle
        // Contacts are gathered anew each physics step.
        protected void FixedUpdate()
        {
            contactCount = 0;
        }

        protected void OnCollisionStay(Collision collision)
        {
            for (int i = 0; i < collision.contactCount; ++i)
            {
                if (contactCount == cubes.Count)
                {
                    cubes.Add(new WireCubeDrawer(cubeSize, debugCubeMaterial));
                }
                WireCubeDrawer cube = cubes[contactCount++];
                cube.SetMaterial(debugCubeMaterial);
                cube.Position = collision.GetContact(i).point;
            }
        }

        protected void OnCollisionEnter(Collision collision)
        {
            OnCollisionStay(collision);
        }

        protected void LateUpdate()
        {
            for (int i = 0; i < contactCount; ++i)
            {
                cubes[i].Draw(gameObject.layer);
            }
        }

        protected void OnDestroy()
        {
            foreach (WireCubeDrawer cube in cubes)
            {
                cube.Destroy();
            }
            cubes.Clear();
        }
        #endregion
    }
}
