/*
 * Holds a SkinnedMeshRenderer reference, a start and stop index, and a handle size.
 */
using UnityEngine;

namespace UltimateSkin
{
    public class SkinnedMeshRendererVertexHighlight : MonoBehaviour
    {
        public SkinnedMeshRenderer skinnedMeshRenderer;

        public int startIndex;
        public int stopIndex;

        public float handleSize = 0.001f;
    }
}
