// Stand-in for the Unity engine (not the engine): Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>A part of a GameObject.</summary>
    public partial class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool awoken, started, enableSent;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        /// <summary>Whether the engine treats the component as enabled (Behaviour.enabled; always for others).</summary>
        internal virtual bool EnabledSelf => true;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public partial class Behaviour : Component
    {
        [NonSerialized] internal bool m_Enabled = true;

        internal override bool EnabledSelf => m_Enabled;

        /// <summary>Enabling or disabling an active object's behaviour sends OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject is null || !m_GameObject.activeInHierarchy || isDestroyed) return;
                if (value) EngineLoop.Activate(this);
                else EngineLoop.Deactivate(this, false);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject is not null && m_GameObject.activeInHierarchy;
    }

    /// <summary>The base of scripts: receives the lifecycle messages and runs coroutines.</summary>
    public partial class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield at once, then on as its yields say. Fails on an inactive object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (m_GameObject is null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        /// <summary>Stops the given coroutine of this behaviour.</summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null) EngineLoop.StopCoroutines(this, routine, null);
        }

    }
}
