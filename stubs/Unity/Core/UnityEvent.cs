// Stand-in for the Unity engine (not the engine): UnityEvent and UnityAction with real listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>Listeners of an event (AddListener); Instantiate does not copy them, as in Unity.</summary>
    [Serializable]
    public abstract partial class UnityEventBase
    {
        /// <summary>
        /// Only listeners added at run time are kept and invoked. Unity also invokes the persistent
        /// listeners saved with the event, which this stub does not hold.
        /// </summary>
        [NonSerialized] internal List<Delegate> runtime = new List<Delegate>();

        internal Delegate[] Calls() => runtime.ToArray();

        internal void Add(Delegate call) => runtime.Add(call);
        internal void Remove(Delegate call) => runtime.RemoveAll(d => d.Equals(call));

        /// <summary>Removes the listeners.</summary>
        public void RemoveAllListeners() => runtime.Clear();

        /// <summary>A copy for Instantiate: a new event without the listeners.</summary>
        internal UnityEventBase CloneFor() => (UnityEventBase)Activator.CreateInstance(GetType(), true);
    }


    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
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
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in Calls()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }
}
