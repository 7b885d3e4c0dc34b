// Stand-in for Unity's serializer as JsonUtility (on Newtonsoft.Json) and Instantiate use it: public and
// [SerializeField] fields only, never properties. Instantiate remaps references into the copied hierarchy,
// shares other Objects, deep-copies [Serializable] data and gives UnityEvents fresh instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        // The fields Unity serializes: instance, not readonly or [NonSerialized], public or [SerializeField], of a type it keeps.
        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Kept(f.FieldType))
                        yield return f;
        }

        /// <summary>
        /// Nested collections such as List&lt;int[]&gt; pass this check, though Unity's serializer
        /// skips them.
        /// </summary>
        static bool Kept(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
            || (t.IsArray ? t.GetArrayRank() == 1 && Kept(t.GetElementType())
            : t.IsGenericType ? t.GetGenericTypeDefinition() == typeof(List<>) && Kept(t.GetGenericArguments()[0])
            : t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"));

        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t) => Fields(t)
                .Where(f => !typeof(Object).IsAssignableFrom(f.FieldType) && !typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
    }

    public partial class Object
    {
        // The project copies GameObjects only.
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            // A Component fails this cast and throws, whereas Unity copies its GameObject and
            // returns the copy's matching component.
            var src = (GameObject)(Object)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.hold++;
            try
            {
                var root = Make(src, map);
                foreach (var p in map.ToArray())
                    if (p.Key is Component c)
                    {
                        CopyFields(c, p.Value, map);
                        if (c is Behaviour b) ((Behaviour)p.Value).enabled = b.enabled;
                    }
                root.name = src.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, false);
                return (T)map[original];
            }
            finally { Engine.Release(); }
        }

        static GameObject Make(GameObject s, Dictionary<object, object> map)
        {
            var g = new GameObject(s.name) { tag = s.tag };
            g.SetActive(s.activeSelf);
            map[s] = g;
            map[s.transform] = g.transform;
            foreach (var c in s.comps) if (!(c is Transform)) map[c] = g.Add(c.GetType());
            foreach (Transform t in s.transform) Make(t.gameObject, map).transform.SetParent(g.transform, false);
            return g;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in JsonUtility.Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            // A null stays null; Unity's serializer gives a null array, List or [Serializable]
            // class field a new empty instance.
            if (v == null || v is string || v is Enum || v.GetType().IsPrimitive) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            // Persistent listeners are dropped here; Unity's Instantiate copies them to the new
            // UnityEvent.
            if (v is UnityEventBase) return Activator.CreateInstance(v.GetType());
            if (v is Array a)
            {
                var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList l)
            {
                var r = (IList)Activator.CreateInstance(l.GetType());
                foreach (var x in l) r.Add(Copy(x, map));
                return r;
            }
            var n = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, n, map);
            return n;
        }
    }
}
