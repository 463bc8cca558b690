// Stand-in for the Unity engine: JsonUtility with Unity's rules (public and [SerializeField] fields of serializable types, enums as ints).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_opts = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
            return chain.SelectMany(b => b.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => !f.IsInitOnly && StandIn.Cloner.Serialized(f) && !(f.DeclaringType.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(f.DeclaringType)));
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            // A top-level array or list is written out as a JSON array here. Unity's JsonUtility
            // supports only objects at the top level.
            Write(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }
        static void Write(StringBuilder sb, object v, Type t, bool pretty, int depth)
        {
            string nl = pretty ? "\n" + new string(' ', 4 * (depth + 1)) : "", end = pretty ? "\n" + new string(' ', 4 * depth) : "";
            switch (v)
            {
                case string s: sb.Append(JsonSerializer.Serialize(s, s_opts)); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case Enum e: sb.Append(Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture)); return;
                case Object o: sb.Append("{\"instanceID\":").Append(o.GetInstanceID()).Append('}'); return;
            }
            if (t == typeof(string)) { sb.Append("\"\""); return; }
            if (t.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(t)) { sb.Append("{\"instanceID\":0}"); return; }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = v == null ? new object[0] : ((IEnumerable)v).Cast<object>().ToArray();
                sb.Append('[');
                for (int i = 0; i < items.Length; i++) { if (i > 0) sb.Append(','); sb.Append(nl); Write(sb, items[i], et, pretty, depth + 1); }
                sb.Append(items.Length > 0 ? end : "").Append(']');
                return;
            }
            v ??= Activator.CreateInstance(t, true);
            sb.Append('{');
            bool first = true;
            foreach (var f in Fields(t))
            {
                if (!first) sb.Append(',');
                first = false;
                sb.Append(nl).Append('"').Append(f.Name).Append(pretty ? "\": " : "\":");
                Write(sb, f.GetValue(v), f.FieldType, pretty, depth + 1);
            }
            sb.Append(first ? "" : end).Append('}');
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            // Malformed text throws System.Text.Json's JsonException here, where Unity throws an
            // ArgumentException.
            using var doc = JsonDocument.Parse(json);
            // A top-level array or list type is also read here, which Unity's JsonUtility does not
            // support.
            return Read(doc.RootElement, type, null);
        }
        static object Read(JsonElement e, Type t, object into)
        {
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ToString();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, e.ValueKind == JsonValueKind.Number ? e.GetInt64() : 0);
            if (t.IsPrimitive) return e.ValueKind == JsonValueKind.Number ? Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture) : Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t) && into == null) return null;
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(x => Read(x, et, null)).ToList() : new List<object>();
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < a.Length; i++) a.SetValue(items[i], i); return a; }
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in items) l.Add(x);
                return l;
            }
            into ??= Activator.CreateInstance(t, true);
            if (e.ValueKind != JsonValueKind.Object) return into;
            foreach (var f in Fields(t))
                if (e.TryGetProperty(f.Name, out var p)) f.SetValue(into, Read(p, f.FieldType, typeof(Object).IsAssignableFrom(f.FieldType) ? null : f.GetValue(into) is object cur && !f.FieldType.IsValueType && !f.FieldType.IsArray && !(cur is IList) ? cur : null));
            return into;
        }
    }
}
