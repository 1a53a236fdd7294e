// Stand-in for Unity: UnityEngine.EventSystems (EventSystem, event data, handler interfaces, BaseInputModule).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        GameObject m_CurrentSelected;
        internal bool alreadySelecting;

        // The first enabled event system.
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null || !s.isActiveAndEnabled);
                return systems.Count > 0 ? systems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        // Deselects the old object (IDeselectHandler), then selects the new one (ISelectHandler).
        internal void SetSelectedGameObject(GameObject selected, BaseEventData eventData)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected) return;
            alreadySelecting = true;
            try
            {
                UIEvents.Execute<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(eventData));
                m_CurrentSelected = selected;
                UIEvents.Execute<ISelectHandler>(m_CurrentSelected, h => h.OnSelect(eventData));
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        void OnEnable()
        {
            if (!systems.Contains(this)) systems.Add(this);
        }

        void OnDisable()
        {
            systems.Remove(this);
        }

        // Only the current event system runs its input module.
        void Update()
        {
            if (current != this) return;
            // Unity ticks every module and picks one through ShouldActivateModule, activating and
            // deactivating modules as it switches; here the first active and enabled module simply
            // runs Process.
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
            {
                if (module.isActiveAndEnabled)
                {
                    module.Process();
                    return;
                }
            }
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : MonoBehaviour
    {
        public abstract void Process();
    }

    // Sends an event to the handlers on an object, as ExecuteEvents does.
    internal static class UIEvents
    {
        static bool Live(Component component)
        {
            if (component == null) return false;
            // A component that is not a Behaviour needs an active GameObject here; Unity's
            // ExecuteEvents sends to such components regardless.
            return component is Behaviour behaviour ? behaviour.isActiveAndEnabled : component.gameObject.activeInHierarchy;
        }

        internal static bool Execute<T>(GameObject target, Action<T> send) where T : class
        {
            if (target == null) return false;
            bool handled = false;
            foreach (Component component in target.components.ToArray())
            {
                if (component is T handler && Live(component))
                {
                    // An exception from a handler propagates and stops the remaining handlers
                    // here; Unity's ExecuteEvents catches it, logs it and goes on.
                    send(handler);
                    handled = true;
                }
            }
            return handled;
        }

        // The object itself or its nearest ancestor with a live T handler.
        internal static GameObject Handler<T>(GameObject target) where T : class
        {
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                foreach (Component component in t.gameObject.components)
                {
                    if (component is T && Live(component)) return t.gameObject;
                }
            }
            return null;
        }

        internal static GameObject ExecuteHierarchy<T>(GameObject target, Action<T> send) where T : class
        {
            GameObject handler = Handler<T>(target);
            Execute(handler, send);
            return handler;
        }
    }
}
