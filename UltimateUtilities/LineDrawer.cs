/*
 * Builds a line mesh from a list of points owned by the caller and renders it with
 * Graphics.DrawMesh, without any renderer component. LineDrawer keeps a reference to that list, so
 * the caller edits points in place, calls Update to push them into the mesh, then calls Draw each
 * frame. Destroy releases the mesh. LineDrawerTransforms uses it to draw one segment from its own
 * transform to a target transform, in edit mode as well as play mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

//For using UnityEngine specific features:
using UnityEngine;


namespace UltimateUtilities
{
    public class LineDrawer
    {
        public Material material = null;

        /// <summary>
        /// The values equal the MeshTopology values, so SetIndices can cast the enum directly.
        /// </summary>
        public enum LineType
        {
            Lines = MeshTopology.Lines,
            LineStrip = MeshTopology.LineStrip,
        }

        /// <summary>
        /// This is the caller's list, not a copy; edits to it appear in the mesh at the next
        /// Update.
        /// </summary>
        protected List<Vector3> linePoints = null;
        protected LineType typeChoice = LineType.LineStrip;

        protected Mesh mesh = null;
        public Matrix4x4 drawMatrix = Matrix4x4.identity;

        protected List<int> indices = null;

        public LineDrawer(LineType type, List<Vector3> points, Material m)
        {
            mesh = new Mesh();
            drawMatrix = Matrix4x4.identity;
            material = m;
            typeChoice = type;
            linePoints = points;
            Update();
        }

        //For auto translated Monobehaviours, call these at the right time.
        public void Update()
        {
            if (linePoints == null) { return; }
            int linePointCount = linePoints.Count;

            if (linePointCount <= 0) { return; }

            if (indices == null)
            {
                indices = new List<int>();
            }
            // Indices are simply 0..n-1 and are rebuilt only when the point count changes; for
            // example, 2 points give [0, 1].
            if (indices.Count != linePointCount)
            {
                indices.Clear();
                for (int i = 0; i < linePointCount; i++)
                {
                    indices.Add(i);
                }
            }

            // Old index data is cleared before the vertices are replaced, so a shrinking point
            // list never leaves indices pointing past the new vertex count.
            mesh.triangles = new int[] { };
            mesh.SetVertices(linePoints);
            mesh.SetIndices(indices, (MeshTopology)typeChoice, 0);
        }
        public void Draw(int layer = 0)
        {
            if (linePoints == null) { return; }
            if (linePoints.Count <= 0) { return; }
            if (material == null) { return; }

            // DrawMesh renders for the current frame only, so Draw must be called every frame;
            // shadows are off both ways.
            Graphics.DrawMesh(mesh, drawMatrix, material, layer, null, 0, null, castShadows: false, receiveShadows: false);
        }

        public void Destroy()
        {
            if (mesh != null)
            {
                // Object.Destroy is deferred and is for play mode; edit mode needs
                // DestroyImmediate.
                if (Application.isPlaying)
                {
                    UnityEngine.Object.Destroy(mesh);
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(mesh);
                }
                mesh = null;
            }
        }
    }

    [ExecuteInEditMode]
    public class LineDrawerTransforms : MonoBehaviour
    {
        public Transform transformToDrawLineTo = null;
        public Material lineDrawerMaterial = null;
        protected List<Vector3> lineDrawerPoints = null;
        protected LineDrawer lineDrawer = null;

        private void OnEnable()
        {
            // The two-point list is created once and kept across disable and enable, but every
            // enable creates a new LineDrawer and mesh.
            if (lineDrawerPoints == null)
            {
                lineDrawerPoints = new List<Vector3>();
                lineDrawerPoints.Add(Vector3.zero);
                lineDrawerPoints.Add(Vector3.zero);
            }
            lineDrawer = new LineDrawer(LineDrawer.LineType.Lines, lineDrawerPoints, lineDrawerMaterial);
        }
        private void OnDisable()
        {
            // Releasing the mesh here keeps repeated enable and disable cycles in the editor from
            // piling up meshes.
            lineDrawer.Destroy();
            lineDrawer = null;
        }

        private void LateUpdate()
        {
            if (lineDrawer != null && transformToDrawLineTo != null)
            {
                // The material is re-read every frame, so inspector changes show up immediately.
                lineDrawer.material = lineDrawerMaterial;

                // Points 0 and 1 are the segment ends in world space. The identity draw matrix and
                // Lines topology with indices [0, 1] produce one segment.
                lineDrawerPoints[0] = transform.position;
                lineDrawerPoints[1] = transformToDrawLineTo.position;
                lineDrawer.Update();

                lineDrawer.Draw();
            }
        }
    }
}
