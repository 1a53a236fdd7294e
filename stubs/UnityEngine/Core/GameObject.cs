// Stand-in for Unity: GameObject (components, active state through the hierarchy, tags, layers, primitives).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum PrimitiveType { Quad = 5 }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool selfActive = true, constructing, dontDestroy, isAsset;
        internal string sceneName;

        /// <summary>
        /// Any integer is stored as the layer here. Unity accepts only 0 to 31 and logs an error
        /// for anything else.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as the tag, and CompareTag is a plain string comparison. Unity
        /// throws when a tag that is not defined in the project is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(true, name) { }

        public GameObject(string name, params Type[] components) : this(true, name)
        {
            foreach (var t in components) AddComponent(t);
        }

        GameObject(bool withTransform, string name)
        {
            this.name = name;
            sceneName = Engine.activeScene;
            if (withTransform) Attach(new Transform());
            Engine.gameObjects.Add(this);
        }

        // A bare object without a Transform (Instantiate attaches its own).
        internal static GameObject Raw(string name) => new GameObject(false, name);

        public Transform transform => (Transform)components[0];
        public bool activeSelf => selfActive;
        public bool activeInHierarchy
        {
            get
            {
                if (!selfActive || isAsset) return false;
                var p = transform.parent;
                return p is null || p.gameObject.activeInHierarchy;
            }
        }
        public Scene scene => new Scene(Root().dontDestroy ? "DontDestroyOnLoad" : Root().sceneName);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Engine.RefreshTree(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
        }

        internal GameObject Root()
        {
            var t = transform;
            while (!(t.parent is null)) t = t.parent;
            return t.gameObject;
        }

        // Called by Transform after any parent change.
        internal void OnTransformParentChanged()
        {
            if (!constructing && !isDestroyed) Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return transform;
            if (componentType == typeof(RectTransform))
            {
                if (transform is RectTransform existing) return existing;
                var old = transform;
                var rt = new RectTransform();
                rt.owner = this;
                components[0] = rt;
                rt.AdoptFrom(old);
                old.isDestroyed = true;
                return rt;
            }
            // Only the first type named by each RequireComponent is added here. Unity also adds
            // the second and third types the attribute can name.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && !req.m_Type0.IsAbstract && GetComponent(req.m_Type0) is null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            c.Refresh();
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.isDestroyed) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.isDestroyed) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t && !c.isDestroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; !(t is null); t = t.parent)
            {
                var g = t.gameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (var c in g.components) if (c is T found && !c.isDestroyed) return found;
            }
            return default;
        }

        static void Collect<T>(GameObject g, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (c is T t && !c.isDestroyed) list.Add(t);
            var tr = g.transform;
            for (int i = 0; i < tr.childCount; i++) Collect(tr.GetChild(i).gameObject, list, includeInactive);
        }

        // Only the quad is used: a 1x1 mesh in the XY plane with MeshFilter, MeshRenderer and MeshCollider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = new Mesh();
            mesh.name = type.ToString();
            mesh.SetVertices(new List<Vector3>
            {
                new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f)
            });
            mesh.SetUVs(0, new List<Vector2> { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) });
            mesh.SetTriangles(new List<int> { 0, 2, 1, 2, 3, 1 }, 0);
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<MeshCollider>();
            return go;
        }
    }
}
