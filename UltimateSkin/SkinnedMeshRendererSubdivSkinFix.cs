/*
 * Holds inspector settings: a base mesh and, for each of two levels, a source mesh, a
 * SkinnedMeshRenderer and an output mesh, plus five boolean processing and logging flags.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;
using UnityEngine.Jobs;

namespace UltimateSkin
{
    public class SkinnedMeshRendererSubdivSkinFix : MonoBehaviour
    {
        public Mesh baseMesh;

        public Mesh subdivL1Mesh;
        public SkinnedMeshRenderer subdivL1SkinnedMeshRenderer;
        public Mesh fixedSubdivL1Mesh;

        public Mesh subdivL2Mesh;
        public SkinnedMeshRenderer subdivL2SkinnedMeshRenderer;
        public Mesh fixedSubdivL2Mesh;

        public bool keepQuads = true;
        public bool optimizeOutputMesh = true;
        public bool processL2Mesh = true;
        public bool useJobSystem = true;
        public bool logTimeStats = true;
    }
}
