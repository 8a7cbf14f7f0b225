// Stand-in for Unity's engine (UnityEngine.Object): object identity, Unity's null rule, Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed, destroyQueued;

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override string ToString() => $"{name} ({GetType().Name})";

        static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !IsAlive(a), bNull = !IsAlive(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => IsAlive(o);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsAlive(obj)) return;
            if (t > 0f) { PlayerLoop.After(t, () => Destroy(obj)); return; }
            if (obj.destroyQueued) return;
            obj.destroyQueued = true;
            PlayerLoop.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj) { if (IsAlive(obj)) obj.DestroyNow(); }
        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.Kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.All.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = (T)Clone(original, parent, false, position, rotation);
            return copy;
        }

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position = null, Quaternion? rotation = null)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            using (PlayerLoop.Batch())
            {
                copy = ObjectCloner.CopyTree(source, map);
                copy.name = source.name + "(Clone)";
                if (parent != null) copy.transform.SetParent(parent, worldStays);
                if (position.HasValue) { copy.transform.position = position.Value; copy.transform.rotation = rotation.Value; }
                ObjectCloner.Remap(map);
            }
            return original is GameObject ? copy : (Object)map[original];
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)ObjectCloner.NewLike(original);
            ObjectCloner.CopyFields(original, copy, true);
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }

    // Copies a GameObject tree: Unity serializes the serialized fields, so these are copied and
    // references into the copied tree are pointed at the copies.
    static class ObjectCloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static object NewLike(object o) => Activator.CreateInstance(o.GetType(), true);

        internal static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, startInactive: !src.activeSelf);
            go.tag = src.tag; go.layer = src.layer;
            map[src] = go;
            var t = go.transform; var st = src.transform;
            if (st is RectTransform && !(t is RectTransform)) t = go.ReplaceTransformWithRect();
            CopyFields(st, t, true);
            map[st] = t;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var nc = (Component)NewLike(c);
                CopyFields(c, nc, c.GetType().Assembly == engine);
                go.AttachComponent(nc);
                map[c] = nc;
            }
            foreach (Transform child in st.children.ToArray())
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.SetParent(t, false);
                cc.transform.localPosition = child.localPosition;
                cc.transform.localRotation = child.localRotation;
                cc.transform.localScale = child.localScale;
            }
            return go;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        internal static void CopyFields(object from, object to, bool all)
        {
            foreach (var f in Fields(from.GetType()))
            {
                if (f.IsDefined(typeof(NoCopyAttribute))) continue;
                if (!all && (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, all));
            }
        }

        static object CopyValue(object v, Type type, bool all)
        {
            if (v == null || v is Object || v is string || type.IsPrimitive || type.IsEnum) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), a.GetType().GetElementType(), all), i);
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                var et = v.GetType().GetGenericArguments()[0];
                foreach (var e in l) nl.Add(CopyValue(e, et, all));
                return nl;
            }
            if (v.GetType().IsValueType) return v;
            if (v.GetType().IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate))
            {
                var n = NewLike(v);
                CopyFields(v, n, all);
                return n;
            }
            return v;
        }

        // After the tree is built, point every copied reference into the source tree at its copy.
        internal static void Remap(Dictionary<object, object> map)
        {
            foreach (var copy in map.Values.ToArray())
                if (copy is Component) RemapObject(copy, map, new HashSet<object>(ReferenceEqualityComparer.Instance));
        }

        static void RemapObject(object o, Dictionary<object, object> map, HashSet<object> seen)
        {
            if (!seen.Add(o)) return;
            foreach (var f in Fields(o.GetType()))
            {
                if (f.IsDefined(typeof(NoCopyAttribute))) continue;
                var v = f.GetValue(o);
                if (v == null) continue;
                if (v is Object && map.TryGetValue(v, out var m)) f.SetValue(o, m);
                else if (v is Array a && !(a.GetType().GetElementType().IsPrimitive))
                {
                    for (int i = 0; i < a.Length; i++)
                    {
                        var e = a.GetValue(i);
                        if (e != null && map.TryGetValue(e, out var me)) a.SetValue(me, i);
                        else if (e != null && !(e is Object) && !(e is string) && !e.GetType().IsValueType) RemapObject(e, map, seen);
                    }
                }
                else if (v is IList l && v.GetType().IsGenericType && !(v is Array))
                {
                    for (int i = 0; i < l.Count; i++)
                        if (l[i] != null && map.TryGetValue(l[i], out var ml)) l[i] = ml;
                }
                else if (!(v is Object) && !(v is string) && !v.GetType().IsValueType && v.GetType().IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate))
                    RemapObject(v, map, seen);
            }
        }
    }

    /// <summary>Marks a stand-in field that belongs to one object only and is not copied by Instantiate.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class NoCopyAttribute : Attribute { }
}
