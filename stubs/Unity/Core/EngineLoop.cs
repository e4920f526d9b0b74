// Stand-in for the Unity engine (not the engine): the player loop host. It sends the lifecycle
// messages (found by name, private too), runs coroutines and carries out deferred destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs frames: Start for new components, FixedUpdate (and WaitForFixedUpdate coroutines), Update,
    /// coroutines, LateUpdate, end-of-frame coroutines, then the pending destroys.
    /// </summary>
    public static class EngineLoop
    {
        enum Phase { Idle, Fixed, Update, Coroutines, Late, EndOfFrame, Destroy }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> updaters = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double time)> pendingDestroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static Phase phase;
        static long fixedSteps;

        /// <summary>Raised by Reset, so other areas of the stand-in can clear their static state (subscribe from a [ModuleInitializer]).</summary>
        internal static event Action Resetting;

        #region Loop

        /// <summary>Runs <paramref name="frames"/> frames (frames &lt; 0: until Application.Quit()).</summary>
        public static void Run(int frames)
        {
            for (int i = 0; (frames < 0 || i < frames) && !Application.quitRequested; i++) Step();
            if (Application.quitRequested && !Application.quitSent)
            {
                Application.quitSent = true;
                foreach (GameObject g in objects.ToArray())
                    foreach (Component c in g.components.ToArray()) Send(c, "OnApplicationQuit");
            }
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.BeginFrame();
            phase = Phase.Fixed;
            RunStarts();
            Time.fixedAccumulator += Time.unscaledStep * Time.timeScale;
            // At most 20 fixed steps run in one frame, and any time left stays in the accumulator
            // for later frames; Unity limits catch-up by Time.maximumDeltaTime instead of by a
            // step count.
            for (int n = 0; Time.fixedDeltaTime > 0f && Time.fixedAccumulator >= Time.fixedDeltaTime - 1e-6 && n < 20; n++)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                if (Math.Abs(Time.fixedAccumulator) < 1e-5) Time.fixedAccumulator = 0;
                Time.fixedD += Time.fixedDeltaTime;
                Time.inFixed = true;
                Broadcast("FixedUpdate");
                fixedSteps++;
                Resume(c => c.wait == Coroutine.Wait.FixedUpdate && c.fixedStep < fixedSteps);
                Time.inFixed = false;
            }
            phase = Phase.Update;
            RunStarts();
            Broadcast("Update");
            phase = Phase.Coroutines;
            Resume(c => (c.wait == Coroutine.Wait.Frame && c.frame <= Time.frames)
                || (c.wait == Coroutine.Wait.Seconds && c.frame <= Time.frames && Time.timeD + 1e-6 >= c.until)
                || (c.wait == Coroutine.Wait.Coroutine && c.waitingOn.done));
            phase = Phase.Late;
            Broadcast("LateUpdate");
            phase = Phase.EndOfFrame;
            Resume(c => c.wait == Coroutine.Wait.EndOfFrame && c.frame <= Time.frames);
            phase = Phase.Destroy;
            for (int guard = 0; guard < 100 && pendingDestroys.Exists(p => p.time <= Time.timeD + 1e-6); guard++)
            {
                var due = pendingDestroys.FindAll(p => p.time <= Time.timeD + 1e-6);
                pendingDestroys.RemoveAll(p => p.time <= Time.timeD + 1e-6);
                foreach (var p in due) DestroyNow(p.obj);
            }
            updaters.RemoveAll(c => c.isDestroyed);
            coroutines.RemoveAll(c => c.done);
            phase = Phase.Idle;
        }

        /// <summary>Destroys every object at once and clears all engine state (tests call it first).</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
                if (g.transform is null || g.transform.m_Parent is null) DestroyNow(g);
            objects.Clear();
            updaters.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            fixedSteps = 0;
            phase = Phase.Idle;
            Time.Reset();
            Application.quitRequested = Application.quitSent = false;
            Random.Reset();
            Resetting?.Invoke();
        }

        static void RunStarts()
        {
            for (int i = 0; i < updaters.Count; i++)
            {
                Component c = updaters[i];
                if (c.started || c.isDestroyed || !c.EnabledSelf || !c.m_GameObject.activeInHierarchy) continue;
                c.started = true;
                if (Send(c, "Start") is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
        }

        static void Broadcast(string message)
        {
            int count = updaters.Count;
            for (int i = 0; i < count; i++)
            {
                Component c = updaters[i];
                if (c.started && !c.isDestroyed && c.EnabledSelf && c.m_GameObject.activeInHierarchy) Send(c, message);
            }
        }

        #endregion

        #region Messages

        /// <summary>Calls the parameterless method of that name (private too, most derived first); exceptions are logged.</summary>
        internal static object Send(object target, string message)
        {
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        static MethodInfo FindMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
                found = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
            return messages[(type, message)] = found;
        }

        /// <summary>Adds a new component to the frame loop if it has Start, Update, FixedUpdate or LateUpdate.</summary>
        internal static void Register(Component c)
        {
            Type t = c.GetType();
            if (FindMessage(t, "Start") != null || FindMessage(t, "Update") != null
                || FindMessage(t, "FixedUpdate") != null || FindMessage(t, "LateUpdate") != null) updaters.Add(c);
        }

        /// <summary>The component's object became active (or it was added to an active one): Awake once, then OnEnable if enabled.</summary>
        internal static void Activate(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (!c.enableSent && !c.isDestroyed && c.EnabledSelf && c.m_GameObject.activeInHierarchy)
            {
                c.enableSent = true;
                Send(c, "OnEnable");
            }
        }

        /// <summary>OnDisable if OnEnable was sent; deactivation and destruction also stop the coroutines.</summary>
        internal static void Deactivate(Component c, bool stopCoroutines)
        {
            if (c.enableSent)
            {
                c.enableSent = false;
                Send(c, "OnDisable");
            }
            if (stopCoroutines && c is MonoBehaviour mb) StopCoroutines(mb, null, null);
        }

        static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                if (list[i].transform is not null)
                    foreach (Transform child in list[i].transform.children) list.Add(child.m_GameObject);
            return list;
        }

        /// <summary>Applies a change (SetActive, SetParent) and sends the activation messages it causes below <paramref name="root"/>.</summary>
        internal static void ChangeActivity(GameObject root, Action change)
        {
            List<GameObject> list = Subtree(root);
            bool[] before = list.ConvertAll(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < list.Count; i++)
            {
                bool now = list[i].activeInHierarchy;
                if (now == before[i]) continue;
                foreach (Component c in list[i].components.ToArray())
                {
                    if (c.isDestroyed) continue;
                    if (now) Activate(c);
                    else Deactivate(c, true);
                }
            }
        }

        #endregion

        #region Destroy

        internal static void DestroyLater(Object obj, float t)
        {
            if (obj is not null) pendingDestroys.Add((obj, Time.timeD + t));
        }

        /// <summary>Destroys at once: OnDisable, then OnDestroy for woken components; a GameObject takes its children along.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.isDestroyed) return;
            switch (obj)
            {
                case GameObject g:
                    List<GameObject> list = Subtree(g);
                    foreach (GameObject o in list)
                        foreach (Component c in o.components.ToArray()) Deactivate(c, true);
                    foreach (GameObject o in list)
                    {
                        foreach (Component c in o.components.ToArray())
                        {
                            if (c.awoken && !c.isDestroyed) Send(c, "OnDestroy");
                            c.isDestroyed = true;
                        }
                        o.isDestroyed = true;
                        objects.Remove(o);
                    }
                    g.transform?.m_Parent?.children.Remove(g.transform);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    Deactivate(c, true);
                    if (c.awoken) Send(c, "OnDestroy");
                    c.isDestroyed = true;
                    c.m_GameObject?.components.Remove(c);
                    break;
                case ScriptableObject so:
                    Send(so, "OnDisable");
                    Send(so, "OnDestroy");
                    so.isDestroyed = true;
                    break;
                default:
                    obj.isDestroyed = true;
                    break;
            }
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        /// <summary>Stops the owner's coroutines: the given one, the ones started from the given routine, or all.</summary>
        internal static void StopCoroutines(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines)
                if (ReferenceEquals(c.owner, owner) && (co is null ? routine is null || ReferenceEquals(c.routine, routine) : ReferenceEquals(c, co)))
                    Finish(c, false);
        }

        /// <summary>Runs the coroutine's top routine until it yields something to wait for, or it ends.</summary>
        static void Advance(Coroutine co)
        {
            co.wait = Coroutine.Wait.None;
            while (!co.done && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co, true);
                    return;
                }
                if (co.done) return;
                if (!more) co.stack.Pop();
                else if (WaitFor(co, top.Current)) return;
            }
            Finish(co, true);
        }

        /// <summary>Records what a yielded value waits for; false when the coroutine goes on at once (a nested routine, a finished coroutine).</summary>
        static bool WaitFor(Coroutine co, object value)
        {
            switch (value)
            {
                case WaitForSeconds w:
                    co.wait = Coroutine.Wait.Seconds;
                    co.frame = Time.frames + 1;
                    co.until = Time.timeD + w.seconds;
                    return true;
                case WaitForEndOfFrame:
                    co.wait = Coroutine.Wait.EndOfFrame;
                    co.frame = phase == Phase.Idle || phase >= Phase.EndOfFrame ? Time.frames + 1 : Time.frames;
                    return true;
                case WaitForFixedUpdate:
                    co.wait = Coroutine.Wait.FixedUpdate;
                    co.fixedStep = fixedSteps;
                    return true;
                case Coroutine other:
                    if (other.done) return false;
                    co.wait = Coroutine.Wait.Coroutine;
                    co.waitingOn = other;
                    return true;
                case IEnumerator nested:
                    co.stack.Push(nested);
                    return false;
                default:
                    co.wait = Coroutine.Wait.Frame;
                    co.frame = Time.frames + 1;
                    return true;
            }
        }

        static void Finish(Coroutine co, bool resumeWaiters)
        {
            if (co.done) return;
            co.done = true;
            co.stack.Clear();
            if (!resumeWaiters) return;
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.wait == Coroutine.Wait.Coroutine && ReferenceEquals(c.waitingOn, co)) Advance(c);
        }

        static void Resume(Predicate<Coroutine> due)
        {
            int count = coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine c = coroutines[i];
                if (c.done || !due(c)) continue;
                if (c.owner.isDestroyed || !c.owner.m_GameObject.activeInHierarchy) Finish(c, false);
                else Advance(c);
            }
        }

        #endregion
    }
}
