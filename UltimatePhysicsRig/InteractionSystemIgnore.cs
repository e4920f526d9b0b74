/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace UltimatePhysicsRig
{
    public class InteractionSystemIgnore : MonoBehaviour
    {
    }
}
