// Stand-in for the Unity engine (not the engine): an emulation of what Unity's serializer does to
// objects: it fills serialized fields (never-null UnityEvents, lists, arrays, [Serializable] classes)
// and copies them for Instantiate. Script types: public or [SerializeField] fields; the stand-in's own
// types: all fields (their native data), except [NonSerialized] engine bookkeeping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serializer
    {
        const int MaxDepth = 10;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> plainCache = new Dictionary<Type, bool>();

        #region Fields and types

        /// <summary>The serialized fields of a type, its bases' included (the engine's base classes excluded).</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(ValueType); t = t.BaseType)
            {
                bool native = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(flags))
                {
#pragma warning disable SYSLIB0050 // [NonSerialized] is what marks a field as not serialized
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || (!native && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))))) continue;
#pragma warning restore SYSLIB0050
                    if (IsSerializable(f.FieldType, true)) list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t, bool collections)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return !t.IsAbstract;
            if (t.IsArray) return collections && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return collections && IsSerializable(t.GetGenericArguments()[0], false);
            if (t.IsPointer || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t)) return false;
            string ns = t.Namespace ?? "";
            if (ns.StartsWith("System") || ns.StartsWith("Unity.")) return false;
            return (t.IsValueType && t.Assembly == engine) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>True when a value of the type is copied whole by assignment (no references inside).</summary>
        static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            if (!t.IsValueType) return false;
            if (plainCache.TryGetValue(t, out bool known)) return known;
            plainCache[t] = true;
            bool plain = true;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!IsPlain(f.FieldType)) { plain = false; break; }
            return plainCache[t] = plain;
        }

        internal static object Create(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }

        #endregion

        #region Fill

        /// <summary>Makes the null serialized UnityEvent, list, array and [Serializable] class fields non-null, as loading does.</summary>
        internal static void Fill(object obj, int depth)
        {
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                Type t = f.FieldType;
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsPlain(t)) continue;
                object value = f.GetValue(obj);
                if (value == null)
                {
                    if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (depth < MaxDepth) value = Create(t);
                    else continue;
                    if (!t.IsArray && !(value is IList) && !(value is UnityEventBase)) Fill(value, depth + 1);
                    f.SetValue(obj, value);
                }
                else if (depth < MaxDepth && !(value is IList) && !(value is UnityEventBase))
                {
                    Fill(value, depth + 1);
                    if (t.IsValueType) f.SetValue(obj, value);
                }
            }
        }

        #endregion

        #region Copy

        /// <summary>Copies the serialized fields of <paramref name="source"/> into <paramref name="target"/>, references into the copied objects redirected by <paramref name="map"/>.</summary>
        internal static void CopyFields(object source, object target, IDictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), map, depth));
        }

        static object Copy(object value, IDictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || IsPlain(t)) return value;
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is UnityEventBase e) return e.CloneFor();
            if (depth >= MaxDepth) return t.IsValueType ? value : null;
            if (value is Array a)
            {
                Type element = t.GetElementType();
                if (IsPlain(element)) return a.Clone();
                Array array = Array.CreateInstance(element, a.Length);
                for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return array;
            }
            if (value is IList list)
            {
                var newList = (IList)Activator.CreateInstance(t);
                foreach (object item in list) newList.Add(Copy(item, map, depth + 1));
                return newList;
            }
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            object result = t.IsValueType ? value : Create(t);
            CopyFields(value, result, map, depth + 1);
            (result as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return result;
        }

        #endregion
    }
}
