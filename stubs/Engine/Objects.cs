// Stand-in for UnityEngine's object model: Object (a destroyed object compares equal to null), GameObject,
// Component, Behaviour, MonoBehaviour, ScriptableObject, TextAsset. The loop that sends their messages is Loop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        string _name = "";
        internal bool dead;

        public virtual string name { get => _name; set => _name = value; }
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object o) => o is Object x ? this == x : o == null && dead;
        public override int GetHashCode() => base.GetHashCode();

        static bool Alive(Object o) => (object)o != null && !o.dead;
        public static bool operator ==(Object a, Object b) =>
            (object)a == null || (object)b == null ? !Alive(a) && !Alive(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        // Goes at the end of the frame. Only GameObjects are destroyed in the project.
        public static void Destroy(Object obj) { if (obj) Engine.doomed.Add((GameObject)obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            if (g) g.kept = true;
        }

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        /// <summary>
        /// Only components are searched, so asking for GameObject yields nothing here, whereas
        /// Unity returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        // Components of active scene objects only (no assets), as Unity does.
        public static Object[] FindObjectsOfType(Type type) =>
            Engine.all.Where(g => !g.Asset && g.activeInHierarchy).SelectMany(g => g.comps.Where(type.IsInstanceOfType)).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool kept, asset;
        bool self = true;

        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            Attach(transform = new RectTransform());
            Engine.all.Add(this);
        }

        public bool activeSelf => self;
        public bool activeInHierarchy => self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool Asset => asset || transform.parent != null && transform.parent.gameObject.Asset;
        internal bool Live => !dead && activeInHierarchy && !Asset;

        public void SetActive(bool value)
        {
            if (value == self) return;
            bool was = Live;
            self = value;
            if (Live != was) Engine.Activate(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            return Add(type);
        }

        internal Component Add(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour b && Live) Engine.Wake(b);
            return c;
        }

        void Attach(Component c) { c.go = this; comps.Add(c); }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            if (!includeInactive && !activeInHierarchy) return r.ToArray();
            r.AddRange(comps.OfType<T>());
            foreach (Transform t in transform) r.AddRange(t.gameObject.GetComponentsInChildren<T>(includeInactive));
            return r.ToArray();
        }

        /// <summary>
        /// A name containing '/' is compared whole here, whereas Unity treats it as a path down the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.all.FirstOrDefault(g => g.name == name && g.Live);
        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.all.FirstOrDefault(g => g.tag == tag && g.Live);
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour b && go.Live) { if (value) Engine.Wake(b); else Engine.Sleep(b); }
            }
        }
        public bool isActiveAndEnabled => on && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started; // live: OnEnable sent, OnDisable not yet

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() => Engine.StopRoutines(this);
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity sends Awake and OnEnable to a new ScriptableObject, but this stub only runs the
        /// constructor.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    // No scene or prefab of the project holds one.
    public class TextAsset : Object
    {
        public string text { get; }
    }
}
