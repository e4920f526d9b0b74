// Stand-in for the Unity engine (not the engine): GameObject, the holder of components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A scene object: a name, a Transform, a list of components and an active flag.</summary>
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            EngineLoop.objects.Add(this);
            foreach (Type type in components)
                if (type != typeof(Transform) && type != typeof(RectTransform)) AddComponent(type);
        }

        /// <summary>A bare object for Instantiate: no Transform, not registered yet.</summary>
        internal GameObject(string name, bool bare) { m_Name = name; }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here, while Unity's tag setter throws an exception for a tag that
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => m_Active;
        public bool activeInHierarchy =>
            m_Active && !isDestroyed && (m_Transform?.m_Parent is null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined just gives false,
        /// whereas Unity reports an error for such a tag.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            components.Add(c);
            if (c is Transform t && m_Transform is null) m_Transform = t;
        }

        /// <summary>Activates or deactivates the object, sending OnEnable/OnDisable (and Awake on first activation).</summary>
        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            EngineLoop.ChangeActivity(this, () => m_Active = value);
        }

        #region Components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component (and the ones it requires); on an active object it wakes at once.</summary>
        public Component AddComponent(Type componentType)
        {
            // Only the first type named by each RequireComponent is added here. Unity also adds
            // the second and third types that the attribute can name.
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);

            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType == typeof(RectTransform) && m_Transform is not RectTransform ? SwapToRectTransform() : null;
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            Serializer.Fill(c, 0);
            EngineLoop.Register(c);
            if (activeInHierarchy) EngineLoop.Activate(c);
            return c;
        }

        RectTransform SwapToRectTransform()
        {
            Transform old = m_Transform;
            var rt = new RectTransform { m_GameObject = this, m_LocalRotation = old.m_LocalRotation, m_LocalScale = old.m_LocalScale };
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent is not null) old.m_Parent.children[old.m_Parent.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (Transform child in rt.children) child.m_Parent = rt;
            components[components.IndexOf(old)] = rt;
            m_Transform = rt;
            old.isDestroyed = true;
            rt.localPosition = old.m_LocalPosition;
            return rt;
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }


        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (Component c in g.components) if (c is T t) list.Add(t);
            foreach (Transform child in g.m_Transform.children) CollectInChildren(child.m_GameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = m_Transform; t is not null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                foreach (Component c in t.m_GameObject.components) if (c is T found) list.Add(found);
            }
            return list.ToArray();
        }

        #endregion

        /// <summary>Finds an active object by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            string first = name.TrimStart('/').Split('/')[0];
            foreach (GameObject g in EngineLoop.objects.ToArray())
            {
                if (!g.activeInHierarchy || g.m_Name != first || (name.StartsWith("/") && g.transform.m_Parent is not null)) continue;
                Transform found = first.Length == name.TrimStart('/').Length ? g.transform : g.transform.Find(name.TrimStart('/').Substring(first.Length + 1));
                if (found is not null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }
    }
}
