// Stand-in for Unity's engine: GameObject, Component, Behaviour and MonoBehaviour with Unity's lifecycle
// (Awake/OnEnable on activation, Start before the first Update, OnDisable/OnDestroy), driven by PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        internal bool Kept, IsPrefab;
        internal string sceneName;

        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool startInactive)
        {
            this.name = name;
            active = !startInactive;
            sceneName = SceneManagement.SceneManager.ActiveSceneName;
            All.Add(this);
            transform = new Transform();
            AttachComponent(transform);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && !IsPrefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Stand-in only: makes this object a prefab asset, as the host supplies Inspector prefabs: it stays
        /// outside every scene (no messages, not found, not unloaded) and Instantiate gives live copies.</summary>
        // Active along the chain of parents; a prefab asset counts as active here, as Unity's GetComponent… calls see it.
        internal bool ActiveChain => active && !destroyed && (transform.parent == null || transform.parent.gameObject.ActiveChain);
        public GameObject AsPrefab() { IsPrefab = true; PlayerLoop.RefreshActivation(this); return this; }
        public GameObject gameObject => this;
        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.Kept ? "DontDestroyOnLoad" : transform.root.gameObject.sceneName);

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            active = value;
            PlayerLoop.RefreshActivation(this);
        }

        public bool CompareTag(string t) => tag == t;

        internal RectTransform ReplaceTransformWithRect()
        {
            var old = transform;
            var rt = new RectTransform();
            rt.go = this;
            rt.TakeOver(old);
            components[components.IndexOf(old)] = rt;
            transform = rt;
            return rt;
        }

        internal void AttachComponent(Component c)
        {
            c.go = this;
            if (!(c is Transform) && !(transform is RectTransform) && NeedsRect(c.GetType())) ReplaceTransformWithRect();
            if (c is Transform) { if (!components.Contains(c)) components.Insert(0, c); }
            else components.Add(c);
            if (c is MonoBehaviour mb) PlayerLoop.Register(mb);
        }

        static bool NeedsRect(Type t) => (t.Namespace ?? "").StartsWith("UnityEngine.UI") || t.Name == "Canvas";

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return transform as RectTransform ?? ReplaceTransformWithRect();
            if (type == typeof(Transform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => Walk(includeInactive).SelectMany(g => g.components).FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            foreach (var g in Walk(includeInactive))
                foreach (var c in g.components) if (!c.destroyed && c is T t) found.Add(t);
            return found.ToArray();
        }
        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.ActiveChain) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        // This object and its descendants, depth first; inactive branches only when asked for.
        internal List<GameObject> Walk(bool includeInactive)
        {
            var list = new List<GameObject>();
            Collect(list, includeInactive);
            return list;
        }
        void Collect(List<GameObject> list, bool includeInactive)
        {
            if (destroyed || (!includeInactive && !ActiveChain)) return;
            list.Add(this);
            foreach (var child in transform.children) child.gameObject.Collect(list, includeInactive);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in All.Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => All.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// An undefined tag gives an empty array in this stub, while Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => All.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb) PlayerLoop.Teardown(mb, wasActive);
            foreach (var c in components) c.destroyed = true;
            transform.parent?.children.Remove(transform);
            destroyed = true;
            All.Remove(this);
        }
    }

    public class Component : Object
    {
        [NoCopy] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
        public bool CompareTag(string t) => go.tag == t;

        internal override void DestroyNow()
        {
            if (destroyed || go == null) return;
            // Destroying a Transform destroys its whole game object in this stub, whereas Unity
            // refuses, logs an error and leaves the object alive.
            if (this is Transform) { go.DestroyNow(); return; }
            if (this is MonoBehaviour mb) PlayerLoop.Teardown(mb, go.activeInHierarchy);
            destroyed = true;
            go.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set { if (enabledField == value) return; enabledField = value; if (this is MonoBehaviour mb) PlayerLoop.RefreshBehaviour(mb); }
        }
        public bool isActiveAndEnabled => enabledField && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NoCopy] internal bool awoken, enabledCalled, started;
        [NoCopy] internal readonly List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return PlayerLoop.StartRoutine(this, routine);
        }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in routines.ToArray()) if (c.Root == routine) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in routines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => PlayerLoop.After(time, () => { if (this) PlayerLoop.Send(this, methodName); }, this, methodName);
        public void CancelInvoke() => PlayerLoop.CancelTimers(this, null);
        public void CancelInvoke(string methodName) => PlayerLoop.CancelTimers(this, methodName);
        public bool IsInvoking(string methodName) => PlayerLoop.HasTimer(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
