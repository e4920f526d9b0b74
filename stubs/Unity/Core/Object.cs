// Stand-in for the Unity engine (not the engine): the base of every engine object, with Unity's
// "destroyed equals null" rule, Destroy, Instantiate and DontDestroyOnLoad.
using System;

namespace UnityEngine
{
    /// <summary>Object flags (data only).</summary>
    [Flags]
    public enum HideFlags
    {
        None = 0, HideAndDontSave = 61
    }

    /// <summary>Base of all engine objects. A destroyed object compares equal to null.</summary>
    public partial class Object
    {
        static int lastInstanceId;
        int instanceId;
        internal string m_Name;
        internal bool isDestroyed;

        /// <summary>The name; a component shares its GameObject's name.</summary>
        public string name
        {
            get => this is Component c && (object)c.m_GameObject != null ? c.m_GameObject.name : m_Name ?? "";
            set
            {
                if (this is Component c && (object)c.m_GameObject != null) c.m_GameObject.m_Name = value;
                else m_Name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId != 0 ? instanceId : (instanceId = ++lastInstanceId);

        public override int GetHashCode() => GetInstanceID();

        public override bool Equals(object other)
        {
            if (other != null && other is not Object) return false;
            return Compare(this, other as Object);
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Compare(Object a, Object b)
        {
            bool aNull = a is null, bNull = b is null;
            if (aNull && bNull) return true;
            if (bNull) return a.isDestroyed;
            if (aNull) return b.isDestroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) => Compare(a, b);
        public static bool operator !=(Object a, Object b) => !Compare(a, b);
        public static implicit operator bool(Object o) => !Compare(o, null);

        /// <summary>Destroys the object at the end of the frame (or after <paramref name="t"/> seconds).</summary>
        public static void Destroy(Object obj, float t = 0f) => EngineLoop.DestroyLater(obj, t);

        /// <summary>Destroys the object at once.</summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => EngineLoop.DestroyNow(obj);

        /// <summary>No scenes are unloaded here, so this does nothing.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, default);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Cloner.Clone(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>
(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);
    }
}
