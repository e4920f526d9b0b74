// Stand-in for the engine's JsonUtility (not the engine): an object's serialized fields written as
// JSON and read back over another object. Engine objects inside it are written by instance id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly Dictionary<int, Object> written = new Dictionary<int, Object>();

        /// <summary>The object's serialization callbacks run around the copy, as the engine's serializer runs them.</summary>
        public static string ToJson(object obj)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            // For a top-level array, list, number, enum or bool, this stub writes a JSON array or
            // plain value, because Write handles those kinds before it reads any fields. The
            // engine instead reads the public fields of such a value and so gives an empty object.
            return (Write(obj, 0) ?? new JsonObject()).ToJsonString();
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            ReadFields(JsonNode.Parse(json).AsObject(), objectToOverwrite);
            (objectToOverwrite as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static JsonNode Write(object value, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o when depth > 0:
                    written[o.GetInstanceID()] = o;
                    return new JsonObject { ["instanceID"] = o.GetInstanceID() };
                case string s: return s;
                case bool b: return b;
                case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case IConvertible c when value.GetType().IsPrimitive: return c.ToDouble(CultureInfo.InvariantCulture);
            }
            if (depth >= MaxDepth) return null;
            if (value is IList list)
            {
                JsonArray array = new JsonArray();
                foreach (object item in list) array.Add(Write(item, depth + 1));
                return array;
            }
            JsonObject json = new JsonObject();
            foreach (var field in Serializer.Fields(value.GetType())) json[field.Name] = Write(field.GetValue(value), depth + 1);
            return json;
        }

        static void ReadFields(JsonObject json, object target)
        {
            foreach (var field in Serializer.Fields(target.GetType()))
                if (json.TryGetPropertyValue(field.Name, out JsonNode node)) field.SetValue(target, Read(node, field.FieldType, field.GetValue(target)));
        }

        static object Read(JsonNode node, Type type, object existing)
        {
            if (node == null) return type.IsValueType ? existing : null;
            if (typeof(Object).IsAssignableFrom(type)) return written.TryGetValue(node["instanceID"].GetValue<int>(), out Object o) ? o : null;
            if (type == typeof(string)) return node.GetValue<string>();
            if (type == typeof(bool)) return node.GetValue<bool>();
            if (type.IsEnum) return Enum.ToObject(type, node.GetValue<long>());
            if (type.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), type, CultureInfo.InvariantCulture);
            if (node is JsonArray array)
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = type.IsArray ? Array.CreateInstance(element, array.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < array.Count; i++)
                {
                    object item = Read(array[i], element, null);
                    if (type.IsArray) list[i] = item; else list.Add(item);
                }
                return list;
            }
            object result = existing ?? Serializer.Create(type);
            ReadFields(node.AsObject(), result);
            return result;
        }
    }
}
