// Stand-in for Unity: UnityEngine.Object (identity, null semantics, Destroy, Instantiate, Find) and its enums.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }
    public enum FindObjectsSortMode { None = 0 }

    public class Object
    {
        internal static int nextId;
        int id = ++nextId;
        string objectName = "";
        internal bool isDestroyed;

        public string name { get => GetName(); set => SetName(value); }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // A destroyed object compares equal to null, like Unity's.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.isDestroyed, bNull = b is null || b.isDestroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.isDestroyed;

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            // The root of any object's hierarchy is marked, so calling this on a child keeps its
            // whole tree across loads. Unity applies DontDestroyOnLoad only to root objects and
            // their components, and for a child it ignores the call with a warning.
            go.Root().dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Clone(original, true, position, rotation);

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            var found = Find<T>(findObjectsInactive == FindObjectsInactive.Include, true);
            return found.Count > 0 ? found[0] : null;
        }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => Find<T>(false, false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Find<T>(findObjectsInactive == FindObjectsInactive.Include, false).ToArray();

        static List<T> Find<T>(bool includeInactive, bool firstOnly) where T : Object
        {
            var list = new List<T>();
            foreach (var g in Engine.gameObjects)
            {
                if (g.isDestroyed || g.constructing || (!includeInactive && !g.activeInHierarchy)) continue;
                if (g is T asT) list.Add(asT);
                else foreach (var c in g.components) if (c is T ct && !c.isDestroyed) list.Add(ct);
                if (firstOnly && list.Count > 0) break;
            }
            return list;
        }

        // Instantiate: copies the hierarchy, then each component's serialized fields; references into the copy are remapped.
        static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (original is null || original.isDestroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                // An object outside a hierarchy, such as a ScriptableObject, is copied shallowly
                // here, so reference-type fields like lists and arrays stay shared with the
                // original. Unity's Instantiate gives the copy its own serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.id = ++nextId;
                copy.objectName = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var made = new List<GameObject>();
            var root = CloneTree(source, null, map, made);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
            if (place) root.transform.SetPositionAndRotation(position, rotation);
            else if (!(source.transform.parent is null)) root.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            foreach (var g in made) g.constructing = false;
            Engine.RefreshTree(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
        {
            var go = GameObject.Raw(src.name);
            go.constructing = true;
            go.selfActive = src.selfActive;
            go.layer = src.layer;
            go.tag = src.tag;
            go.hideFlags = src.hideFlags;
            made.Add(go);
            var st = src.transform;
            Transform t = st is RectTransform ? new RectTransform() : new Transform();
            go.Attach(t);
            map[src] = go;
            map[st] = t;
            if (!(parent is null)) t.SetParent(parent, false);
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (st is RectTransform sr && t is RectTransform r)
            {
                r.anchorMin = sr.anchorMin;
                r.anchorMax = sr.anchorMax;
                r.pivot = sr.pivot;
                r.sizeDelta = sr.sizeDelta;
                r.anchoredPosition = sr.anchoredPosition;
            }
            for (int i = 1; i < src.components.Count; i++)
            {
                var sc = src.components[i];
                var c = (Component)Activator.CreateInstance(sc.GetType(), true);
                go.Attach(c);
                map[sc] = c;
            }
            for (int i = 0; i < st.childCount; i++) CloneTree(st.GetChild(i).gameObject, t, map, made);
            return go;
        }

        // Engine types copy all their non-readonly fields; game types copy what Unity would serialize.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); !Serialization.IsCoreBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engine ? !f.IsInitOnly : Serialization.IsSerialized(f, true))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
            if (src is Behaviour sb) ((Behaviour)dst).enabledFlag = sb.enabledFlag;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                var b = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) b.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return b;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) l.Add(CopyValue(x, map, depth));
                return l;
            }
            // Runtime listeners are not copied (Unity copies only persistent ones).
            if (v is UnityEventBase) return Activator.CreateInstance(t, true);
            if (depth < 8 && Serialization.IsSerializableType(t, false, true) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var c = Activator.CreateInstance(t, true);
                CopyFields(v, c, map, depth + 1);
                return c;
            }
            return v;
        }
    }
}
