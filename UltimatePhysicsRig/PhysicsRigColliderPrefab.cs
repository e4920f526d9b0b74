/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using UltimateUtilities;

namespace UltimatePhysicsRig
{
    public class PhysicsRigColliderPrefab : MonoBehaviour
    {
    }
}
