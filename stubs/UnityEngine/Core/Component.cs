// Stand-in for Unity: Component, Behaviour and MonoBehaviour (lifecycle messages and coroutines).
using System;
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string tag) => owner.CompareTag(tag);

        internal override string GetName() => owner is null ? base.GetName() : owner.name;
        internal override void SetName(string value)
        {
            if (owner is null) base.SetName(value);
            else owner.name = value;
        }

        // Brings the component's enabled/awake state in line with its object (MonoBehaviour only).
        internal virtual void Refresh() { }

        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Refresh();
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !isDestroyed && !(owner is null) && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // awoken: Awake sent; live: OnEnable sent without a matching OnDisable; started: Start sent.
        internal bool awoken, live, started, startQueued;

        internal override void Refresh()
        {
            if (isDestroyed || owner is null || owner.constructing || owner.isDestroyed) return;
            if (!awoken && owner.activeInHierarchy)
            {
                awoken = true;
                Engine.Invoke(this, "Awake");
                if (isDestroyed) return;
            }
            bool active = owner.activeInHierarchy, want = active && enabledFlag && awoken;
            if (want && !live)
            {
                live = true;
                if (!startQueued)
                {
                    startQueued = true;
                    Engine.starting.Add(this);
                }
                Engine.Invoke(this, "OnEnable");
            }
            else if (!want && live)
            {
                live = false;
                Engine.Invoke(this, "OnDisable");
            }
            // Deactivating the object stops its coroutines; disabling the behaviour does not.
            if (!active) Engine.StopCoroutines(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (isDestroyed || owner is null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this)) routine.Stop();
        }
    }
}
