// Stand-in for the engine's serialization-based Instantiate (deep clone with reference remapping) and
// for its part of loading a scene or prefab (EngineHost.Placeholder: blank placeholder objects and assets).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();
        static readonly Dictionary<Type, bool> serializableCache = new();
        static readonly object Skip = new();

        // Serialized fields: public or [SerializeField], not static/readonly/[NonSerialized], base classes too.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (serializableCache.TryGetValue(t, out var ok)) return ok;
            serializableCache[t] = false;
            // Nested containers such as a List of Lists or an array of arrays pass this check and
            // are copied here, whereas Unity does not serialize such multilevel types and leaves
            // those fields out of the clone.
            ok = t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsArray && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType()))
                || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]))
                || (!t.IsArray && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters && !typeof(Delegate).IsAssignableFrom(t)
                    && t != typeof(object) && !(t.Namespace ?? "").StartsWith("System") && (t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Assembly == typeof(Object).Assembly)));
            return serializableCache[t] = ok;
        }

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            // A null field stays null in the clone, whereas Unity's serializer gives a null field
            // of a plain serializable class, array or List a new empty value when it instantiates
            // (fields marked SerializeReference aside).
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var x = Copy(a.GetValue(i), map, depth); if (x != Skip) r.SetValue(x, i); }
                return r;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var x in list) { var y = Copy(x, map, depth); r.Add(y == Skip ? null : y); }
                return r;
            }
            if (depth > 10 || !IsSerializable(t)) return Skip;
            var copy = t.IsValueType ? v : CreateBlank(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        static object CreateBlank(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                var v = Copy(f.GetValue(from), map, depth);
                if (v != Skip) f.SetValue(to, v);
            }
        }

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return (T)asset;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(source, map);
            root.isPrefab = true;
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, pair.Value, map, 0);
            root.name = source.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            root.isPrefab = false;
            Refresh(root);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { activeSelfFlag = source.activeSelfFlag, tag = source.tag, layer = source.layer };
            go.isPrefab = true;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                if (child.go == null || child.go.destroyed) continue;
                var cc = CloneTree(child.go, map);
                cc.isPrefab = false;
                cc.transform.AttachSilently(go.transform);
            }
            return go;
        }

        public static T Placeholder<T>(string name, bool asPrefab = false) where T : Component =>
            Placeholder(typeof(T), name, asPrefab).GetComponent<T>();

        public static GameObject Placeholder(Type componentType, string name, bool asPrefab = false)
        {
            var go = new GameObject(name) { isPrefab = true };
            var c = go.AddComponent(componentType);
            Fill(c, 1);
            if (!asPrefab) { go.isPrefab = false; Refresh(go); }
            return go;
        }

        static void Fill(Component c, int level)
        {
            foreach (var f in SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) is not null) continue;
                var t = f.FieldType;
                string n = f.Name.StartsWith("<") ? f.Name.Substring(1, f.Name.IndexOf('>') - 1) : f.Name;
                object value = null;
                if (t == typeof(GameObject)) value = Child(c, n);
                else if (typeof(Transform).IsAssignableFrom(t)) value = Child(c, n).transform;
                else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                {
                    var cc = Child(c, n).AddComponent(t);
                    if (level < 3) Fill(cc, level + 1);
                    value = cc;
                }
                else if (t == typeof(Sprite)) value = Sprite.Create(new Texture2D(1, 1) { name = n }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
                else if (t == typeof(Material)) value = new Material((Shader)null);
                else if (t == typeof(AudioClip)) value = AudioClip.Create(n, 1, 1, 44100, false);
                else if (t == typeof(Texture) || t == typeof(Texture2D)) value = new Texture2D(1, 1);
                if (value == null) continue;
                if (value is Object o && o is not Component && o is not GameObject) o.name = n;
                f.SetValue(c, value);
            }
        }

        static GameObject Child(Component owner, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            return child;
        }
    }
}
