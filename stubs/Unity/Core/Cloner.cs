// Stand-in for the Unity engine (not the engine): Instantiate. A GameObject tree is copied with its
// components; references into the copied tree are pointed at the copies; active copies wake.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloner
    {
        /// <summary>Copies <paramref name="original"/>: a GameObject or component copies the GameObject and its children; other objects are copied alone.</summary>
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                (original as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                var copy = (Object)Serializer.Create(original.GetType());
                map[original] = copy;
                Serializer.CopyFields(original, copy, map, 0);
                copy.m_Name = original.name + "(Clone)";
                Serializer.Fill(copy, 0);
                (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                if (copy is ScriptableObject)
                {
                    EngineLoop.Send(copy, "Awake");
                    EngineLoop.Send(copy, "OnEnable");
                }
                return copy;
            }

            var sources = new List<GameObject> { source };
            for (int i = 0; i < sources.Count; i++)
                foreach (Transform child in sources[i].transform.children) sources.Add(child.m_GameObject);
            foreach (GameObject g in sources)
                foreach (Component c in g.components.ToArray()) (c as ISerializationCallbackReceiver)?.OnBeforeSerialize();

            var copies = new List<GameObject>();
            foreach (GameObject g in sources)
            {
                var cg = new GameObject(g.m_Name, true) { m_Active = g.m_Active, tag = g.tag, layer = g.layer, hideFlags = g.hideFlags };
                map[g] = cg;
                copies.Add(cg);
                foreach (Component c in g.components)
                {
                    var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
                    cc.hideFlags = c.hideFlags;
                    cg.Attach(cc);
                    map[c] = cc;
                }
            }
            for (int i = 1; i < sources.Count; i++)
            {
                Transform t = copies[i].transform;
                t.m_Parent = (Transform)map[sources[i].transform.m_Parent];
                t.m_Parent.children.Add(t);
            }
            for (int i = 0; i < sources.Count; i++)
                for (int k = 0; k < sources[i].components.Count; k++)
                    Serializer.CopyFields(sources[i].components[k], copies[i].components[k], map, 0);

            GameObject root = copies[0];
            root.m_Name += "(Clone)";
            Transform rt = root.transform, st = source.transform;
            rt.m_Parent = parent;
            parent?.children.Add(rt);
            if (position.HasValue) rt.SetPositionAndRotation(position.Value, rotation);
            else if (parent is null || worldStays)
            {
                rt.SetPositionAndRotation(st.position, st.rotation);
                Vector3 ws = st.lossyScale, ps = parent is null ? Vector3.one : parent.lossyScale;
                rt.localScale = new Vector3(Transform.Div(ws.x, ps.x), Transform.Div(ws.y, ps.y), Transform.Div(ws.z, ps.z));
            }

            foreach (GameObject cg in copies)
            {
                EngineLoop.objects.Add(cg);
                foreach (Component c in cg.components)
                {
                    Serializer.Fill(c, 0);
                    (c as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                    EngineLoop.Register(c);
                }
            }
            foreach (GameObject cg in copies)
                if (cg.activeInHierarchy)
                    foreach (Component c in cg.components.ToArray())
                        if (!c.isDestroyed) EngineLoop.Activate(c);
            return map[original];
        }
    }
}
