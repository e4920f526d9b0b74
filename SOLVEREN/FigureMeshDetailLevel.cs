/*
 * Holds a serialized base flag and a detail level number for one figure mesh.
 */
using UnityEngine;

namespace SOLVEREN {
    public class FigureMeshDetailLevel : MonoBehaviour {
        public bool isBase;
        public int detailLevel;
    }
}
