// Stand-in for the Unity engine (not the engine): Transform with a real hierarchy and local/world pose.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The space a rotation or translation is given in.</summary>
    public enum Space { Self = 1 }


    /// <summary>Position, rotation and scale of a GameObject, and its place in the hierarchy.</summary>
    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        bool m_HasChanged = true;

        internal Transform() { }

        #region Hierarchy

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves the transform under <paramref name="p"/>, keeping its world pose or its local values.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            for (Transform a = p; a is not null; a = a.m_Parent)
                if (ReferenceEquals(a, this)) { Debug.LogError("Cannot make a transform a child of itself."); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            EngineLoop.ChangeActivity(m_GameObject, () =>
            {
                m_Parent?.children.Remove(this);
                m_Parent = p;
                p?.children.Add(this);
            });
            if (worldPositionStays)
            {
                Vector3 ps = p is null ? Vector3.one : p.lossyScale;
                SetPositionAndRotation(wp, wr);
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            MarkChanged();
        }

        internal static float Div(float a, float b) => b == 0f ? 0f : a / b;


        /// <summary>Finds a child by name, or a descendant by a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.m_GameObject.m_Name == part);
                if (t is null) return null;
            }
            return t;
        }


        /// <summary>Enumerates the children by index, as Unity does (changes during the loop show).</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        #endregion

        #region Pose

        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
        internal virtual void SetLocalPosition(Vector3 v) => m_LocalPosition = v;

        public bool hasChanged { get => m_HasChanged; set => m_HasChanged = value; }

        void MarkChanged()
        {
            m_HasChanged = true;
            foreach (Transform c in children) c.MarkChanged();
        }

        public Vector3 localPosition { get => GetLocalPosition(); set { SetLocalPosition(value); MarkChanged(); } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; MarkChanged(); } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; MarkChanged(); } }

        public Vector3 position
        {
            get => m_Parent is null ? localPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = m_Parent is null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent is null) return m_LocalScale;
                Vector3 p = m_Parent.lossyScale;
                // This multiplies the parent's and own scales axis by axis and ignores any
                // rotation between them, while Unity derives lossyScale from the world matrix. For
                // a child turned 90° about y under a parent scaled (2,1,1), this gives (2,1,1)
                // where Unity gives (1,1,2). SetParent uses this value to keep the world scale, so
                // it differs from Unity in the same case.
                return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
            }
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return m_Parent is null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }


        public Vector3 TransformPoint(Vector3 point) => localToWorldMatrix.MultiplyPoint3x4(point);
        public Vector3 InverseTransformPoint(Vector3 point) => worldToLocalMatrix.MultiplyPoint3x4(point);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) =>
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) rotation = rotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        /// <summary>Turns the transform about <paramref name="axis"/> through <paramref name="point"/> (world space).</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }



        #endregion
    }
}
