using UnityEngine;

namespace UltimateSkin
{
    /// <summary>
    /// Managed-array forms of the SkinningUtilities jobs: the same maths on the main thread, for
    /// the plain CPU process option.
    /// </summary>
    public static class SkinningUtilities
    {
        #region Transforms
        /// <summary>
        /// Applies rotation, scale and translation to each point (no projective divide). dst needs
        /// at least src.Length elements.
        /// </summary>
        public static void TransformPoints(Vector3[] src, Vector3[] dst, Matrix4x4 transform)
        {
            for (int i = 0; i < src.Length; i++)
            {
                dst[i] = transform.MultiplyPoint3x4(src[i]);
            }
        }

        /// <summary>
        /// Applies the 3x3 part only, so translation is ignored and lengths are not renormalized.
        /// </summary>
        public static void TransformVectors(Vector3[] src, Vector3[] dst, Matrix4x4 transform)
        {
            for (int i = 0; i < src.Length; i++)
            {
                dst[i] = transform.MultiplyVector(src[i]);
            }
        }

        /// <summary>
        /// As the Vector3 form, but keeps each input w, which holds the tangent sign.
        /// </summary>
        public static void TransformVectors(Vector4[] src, Vector4[] dst, Matrix4x4 transform)
        {
            for (int i = 0; i < src.Length; i++)
            {
                Vector4 v = transform.MultiplyVector(src[i]);
                v.w = src[i].w;
                dst[i] = v;
            }
        }

        /// <summary>
        /// The axis-aligned box around the eight transformed corners of bounds.
        /// </summary>
        public static Bounds TransformBounds(Bounds bounds, Matrix4x4 transform)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            Bounds result = new Bounds(transform.MultiplyPoint3x4(min), Vector3.zero);
            for (int corner = 1; corner < 8; corner++)
            {
                Vector3 point = new Vector3((corner & 1) == 0 ? min.x : max.x, (corner & 2) == 0 ? min.y : max.y, (corner & 4) == 0 ? min.z : max.z);
                result.Encapsulate(transform.MultiplyPoint3x4(point));
            }
            return result;
        }

        /// <summary>
        /// Axis-aligned box around the points (the first point must exist).
        /// </summary>
        internal static Bounds BoundsOf(Vector3[] points)
        {
            Bounds bounds = new Bounds(points[0], Vector3.zero);
            for (int i = 1; i < points.Length; i++)
            {
                bounds.Encapsulate(points[i]);
            }
            return bounds;
        }
        #endregion

        #region Motion Vectors
        /// <summary>
        /// Records each vertex's movement since the last call, then stores the current positions
        /// for the next call.
        /// </summary>
        public static void ComputeMotionVectors(Vector3[] lastPositions, Vector3[] vertexPositions, Vector3[] motionVectors)
        {
            for (int i = 0; i < vertexPositions.Length; i++)
            {
                motionVectors[i] = vertexPositions[i] - lastPositions[i];
                lastPositions[i] = vertexPositions[i];
            }
        }
        #endregion
    }
}
