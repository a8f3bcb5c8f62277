// Stand-in for UnityEngine.JsonUtility over Newtonsoft.Json, with Unity's serializer rules:
// public and [SerializeField] instance fields only (no properties, statics, readonly or
// [NonSerialized] fields, no dictionaries or nested lists), enums as ints, nested
// [Serializable] classes and structs, arrays and lists of them; a null string is written "",
// a null class as a default instance, a null list as []; a UnityEngine.Object reference is
// written {"instanceID":..} and not read back. FromJsonOverwrite keeps fields absent from the
// JSON; invalid JSON throws ArgumentException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsEnum || obj is IEnumerable) return "{}";
            var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                WriteObject(w, obj, 0);
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var instance = NewInstance(type);
            Overwrite(Parse(json), instance, 0);
            return instance;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            Overwrite(Parse(json), objectToOverwrite, 0);
        }

        static JObject Parse(string json)
        {
            try
            {
                if (JToken.Parse(json) is JObject o) return o;
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            throw new ArgumentException("JSON parse error: The document root must be an object.");
        }

        static object NewInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>The fields Unity writes, base class first (for a UnityEngine.Object, only the game's own).</summary>
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                if (!(typeof(Object).IsAssignableFrom(type) && t.Assembly == typeof(Object).Assembly)) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (ObjectCloner.IsSerialized(f) && !f.IsLiteral && IsSerializable(f.FieldType, true)) yield return f;
        }

        static Type ElementType(Type type) =>
            type.IsArray ? (type.GetArrayRank() == 1 ? type.GetElementType() : null)
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;

        static bool IsSerializable(Type type, bool allowCollection)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            var element = ElementType(type);
            if (element != null) return allowCollection && IsSerializable(element, false);
            if (type.IsAbstract || type.IsInterface || typeof(IEnumerable).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type)) return false;
            return type.IsSerializable || (type.IsValueType && type.Namespace == "UnityEngine");
        }

        static void WriteObject(JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                if (depth >= MaxDepth && !f.FieldType.IsPrimitive && f.FieldType != typeof(string) && !f.FieldType.IsEnum) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth);
            }
            w.WriteEndObject();
        }

        static void WriteValue(JsonWriter w, object value, Type type, int depth)
        {
            if (type == typeof(string)) w.WriteValue((string)value ?? "");
            else if (type.IsEnum) w.WriteValue(Convert.ToInt64(value));
            else if (type.IsPrimitive) w.WriteValue(value);
            else if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WritePropertyName("instanceID");
                w.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (ElementType(type) is Type element)
            {
                w.WriteStartArray();
                if (value != null) foreach (var item in (IEnumerable)value) WriteValue(w, item, element, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, value ?? NewInstance(type), depth + 1);
        }

        static void Overwrite(JObject json, object target, int depth)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (!json.TryGetValue(f.Name, out var token)) continue;
                if (ReadValue(token, f.FieldType, f.GetValue(target), depth, out var value)) f.SetValue(target, value);
            }
        }

        /// <summary>Converts a token to a field's type; false leaves the field as it was (a mismatch or an object reference).</summary>
        static bool ReadValue(JToken token, Type type, object current, int depth, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string))
                {
                    value = token.Type == JTokenType.Null ? "" : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
                    return true;
                }
                if (type.IsEnum)
                {
                    // Besides numbers, this stub also reads an enum from its name,
                    // case-insensitively, while Unity's JsonUtility reads enums only as their
                    // integer values.
                    if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float) value = Enum.ToObject(type, token.ToObject<long>());
                    else if (token.Type == JTokenType.String) value = Enum.Parse(type, (string)token, true);
                    else return false;
                    return true;
                }
                if (type.IsPrimitive)
                {
                    if (token.Type == JTokenType.Object || token.Type == JTokenType.Array || token.Type == JTokenType.Null) return false;
                    value = token.ToObject(type);
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(type)) return false;
                if (ElementType(type) is Type element)
                {
                    if (!(token is JArray array)) return false;
                    var items = new List<object>();
                    foreach (var item in array) items.Add(ReadValue(item, element, null, depth, out var v) ? v : (element.IsValueType ? Activator.CreateInstance(element) : null));
                    if (type.IsArray)
                    {
                        var result = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++) result.SetValue(items[i], i);
                        value = result;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(type);
                        foreach (var item in items) list.Add(item);
                        value = list;
                    }
                    return true;
                }
                if (!(token is JObject obj) || depth >= MaxDepth) return false;
                value = current ?? NewInstance(type);
                Overwrite(obj, value, depth + 1);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is JsonException)
            {
                return false;
            }
        }
    }
}
