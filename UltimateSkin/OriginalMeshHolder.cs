/*
 * Component that stores a single mesh reference on a GameObject.
 */
using UnityEngine;

namespace UltimateSkin
{
    public class OriginalMeshHolder : MonoBehaviour
    {
        public Mesh originalMesh;
    }
}
