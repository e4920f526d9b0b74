using System.Runtime.InteropServices;
using UnityEngine;

namespace UltimateSkin
{
    /// <summary>
    /// Unit dual quaternion of a rigid transform: the rotation quaternion qrot and the dual part
    /// qdual = ½·(t, 0)·qrot carrying the translation t. Both are (x, y, z, w) in a Vector4, so
    /// the struct is eight floats (32 bytes), rotation first, as the GPU kernels read it. Scale is
    /// not represented; skinning passes it separately.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DualQuaternion
    {
        public Vector4 qrot;
        public Vector4 qdual;

        #region Construction

        /// <summary>
        /// Takes the rotation (with any scale divided out) and the translation of a transform matrix.
        /// </summary>
        public DualQuaternion(Matrix4x4 m)
        {
            qrot = default;
            qdual = default;
            Set(m);
        }

        /// <summary>
        /// Overwrites this dual quaternion with the rigid part of the matrix.
        /// </summary>
        public void Set(Matrix4x4 m)
        {
            Quaternion r = m.rotation;
            Vector3 t = m.GetPosition();
            qrot = new Vector4(r.x, r.y, r.z, r.w);
            // (t, 0) * qrot, halved
            Vector3 v = new Vector3(r.x, r.y, r.z);
            Vector3 dv = r.w * t + Vector3.Cross(t, v);
            qdual = new Vector4(dv.x, dv.y, dv.z, -Vector3.Dot(t, v)) * 0.5f;
        }

        #endregion

        #region Blending

        public static DualQuaternion operator *(DualQuaternion dq, float w)
        {
            dq.qrot *= w;
            dq.qdual *= w;
            return dq;
        }

        public static DualQuaternion operator +(DualQuaternion a, DualQuaternion b)
        {
            a.qrot += b.qrot;
            a.qdual += b.qdual;
            return a;
        }

        /// <summary>
        /// Divides both parts by the length of the rotation part, making a blend a unit dual
        /// quaternion again.
        /// </summary>
        public void Normalize()
        {
            float length = qrot.magnitude;
            qrot /= length;
            qdual /= length;
        }

        #endregion

        #region Transforming

        /// <summary>
        /// Rotates the vector by the rotation part only.
        /// </summary>
        public Vector3 Rotate(Vector3 v)
        {
            Vector3 u = new Vector3(qrot.x, qrot.y, qrot.z);
            Vector3 t = 2f * Vector3.Cross(u, v);
            return v + qrot.w * t + Vector3.Cross(u, t);
        }

        /// <summary>
        /// Rotates the point, then adds the translation 2·(qdual·conjugate(qrot)).
        /// </summary>
        public Vector3 Transform(Vector3 point)
        {
            Vector3 u = new Vector3(qrot.x, qrot.y, qrot.z);
            Vector3 d = new Vector3(qdual.x, qdual.y, qdual.z);
            Vector3 translation = 2f * (qrot.w * d - qdual.w * u + Vector3.Cross(u, d));
            return Rotate(point) + translation;
        }

        #endregion
    }
}
