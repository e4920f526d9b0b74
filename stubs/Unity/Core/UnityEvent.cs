// Stand-in for the Unity engine (not the engine): UnityEvent and UnityAction with real listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>
    /// Listeners of an event. Persistent listeners stand for the ones wired in the inspector: they are
    /// serialized (Instantiate copies them, pointed at the copies) and called first. Runtime listeners
    /// (AddListener) are not copied, as in Unity.
    /// </summary>
    [Serializable]
    public abstract partial class UnityEventBase
    {
        internal List<Delegate> persistent = new List<Delegate>();
        [NonSerialized] internal List<Delegate> runtime = new List<Delegate>();

        internal Delegate[] Calls()
        {
            var all = new Delegate[persistent.Count + runtime.Count];
            persistent.CopyTo(all, 0);
            runtime.CopyTo(all, persistent.Count);
            return all;
        }

        internal void AddPersistent(Delegate call) => persistent.Add(call);
        internal void Add(Delegate call) => runtime.Add(call);
        internal void Remove(Delegate call) => runtime.RemoveAll(d => d.Equals(call));

        /// <summary>Removes the runtime listeners (persistent ones stay).</summary>
        public void RemoveAllListeners() => runtime.Clear();

        /// <summary>A copy for Instantiate: persistent listeners aimed at copied objects are aimed at the copies.</summary>
        internal UnityEventBase CloneFor(IDictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Delegate d in persistent)
                copy.persistent.Add(d.Target is Object o && map.TryGetValue(o, out Object c) ? Delegate.CreateDelegate(d.GetType(), c, d.Method) : d);
            return copy;
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        /// <summary>Stand-in for a listener wired in the inspector (scene building in code uses it).</summary>
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);
        public void Invoke()
        {
            foreach (Delegate d in Calls()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        /// <summary>Stand-in for a listener wired in the inspector (scene building in code uses it).</summary>
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Calls()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        /// <summary>Stand-in for a listener wired in the inspector (scene building in code uses it).</summary>
        public void AddPersistentListener(UnityAction<T0, T1> call) => AddPersistent(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Calls()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        /// <summary>Stand-in for a listener wired in the inspector (scene building in code uses it).</summary>
        public void AddPersistentListener(UnityAction<T0, T1, T2> call) => AddPersistent(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in Calls()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }
}
