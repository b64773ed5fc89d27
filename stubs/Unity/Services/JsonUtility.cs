// Stand-in for UnityEngine's JsonUtility: FromJson/ToJson over the serializable fields (public or [SerializeField],
// base classes first) of [Serializable] structs and classes, arrays and lists; missing keys keep the default,
// unknown keys and unsupported field types (object, interfaces, collections other than T[]/List<T>) are skipped.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                return (T)ReadObject(typeof(T), doc.RootElement, 0);
            }
        }

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static bool IsSimple(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

        static Type ElementType(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool IsComposite(Type t) =>
            t.IsSerializable && !t.IsAbstract && !t.IsArray && !t.IsPrimitive && !t.IsPointer && t != typeof(object)
            && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
            && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);

        static bool IsSupported(Type t)
        {
            if (t == typeof(IntPtr) || t == typeof(UIntPtr)) return false;
            if (IsSimple(t) || IsComposite(t)) return true;
            Type e = ElementType(t);
            return e != null && ElementType(e) == null && (IsSimple(e) || IsComposite(e));
        }

        static FieldInfo[] Fields(Type t) => fieldCache.GetOrAdd(t, type =>
        {
            var chain = new List<Type>();
            for (Type b = type; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
            var list = new List<FieldInfo>();
            foreach (Type b in chain)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsNotSerialized && IsSupported(f.FieldType))
                        list.Add(f);
            return list.ToArray();
        });

        static object Create(Type t) => t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);

        static object ReadObject(Type t, JsonElement e, int depth)
        {
            object target = Create(t);
            var props = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
            foreach (var p in e.EnumerateObject()) props[p.Name] = p.Value;
            if (depth > MaxDepth) return target;
            foreach (var f in Fields(t))
                if (props.TryGetValue(f.Name, out var v) && TryRead(f.FieldType, v, depth, out object value))
                    f.SetValue(target, value);
            return target;
        }

        static bool TryRead(Type t, JsonElement e, int depth, out object value)
        {
            value = null;
            switch (e.ValueKind)
            {
                case JsonValueKind.String when t == typeof(string): value = e.GetString(); return true;
                case JsonValueKind.True or JsonValueKind.False when t == typeof(bool): value = e.GetBoolean(); return true;
                case JsonValueKind.Number when t.IsEnum:
                    if (!e.TryGetInt64(out long el)) return false;
                    value = Enum.ToObject(t, el); return true;
                case JsonValueKind.Number when t.IsPrimitive && t != typeof(bool) && t != typeof(char):
                    try
                    {
                        if (t == typeof(float)) value = (float)e.GetDouble();
                        else if (t == typeof(double)) value = e.GetDouble();
                        else if (e.TryGetInt64(out long l)) value = Convert.ChangeType(l, t);
                        else if (e.TryGetUInt64(out ulong ul)) value = Convert.ChangeType(ul, t);
                        else value = Convert.ChangeType(Math.Truncate(e.GetDouble()), t);
                        return true;
                    }
                    catch (OverflowException) { return false; }
                case JsonValueKind.Array when ElementType(t) != null:
                    Type et = ElementType(t);
                    var items = new List<object>();
                    foreach (var item in e.EnumerateArray())
                        items.Add(TryRead(et, item, depth, out object iv) ? iv : (et.IsValueType ? Activator.CreateInstance(et) : null));
                    if (t.IsArray)
                    {
                        var arr = Array.CreateInstance(et, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        value = arr;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(t);
                        foreach (var item in items) list.Add(item);
                        value = list;
                    }
                    return true;
                case JsonValueKind.Object when IsComposite(t): value = ReadObject(t, e, depth + 1); return true;
                default: return false;
            }
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth <= MaxDepth)
                foreach (var f in Fields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.FieldType, f.GetValue(obj), depth);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t == typeof(char)) w.WriteNumberValue((char)v);
            else if (t.IsPrimitive || t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (ElementType(t) is Type et)
            {
                w.WriteStartArray();
                if (v != null) foreach (var item in (IEnumerable)v) WriteValue(w, et, item, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? Create(t), depth + 1);
        }
    }
}
