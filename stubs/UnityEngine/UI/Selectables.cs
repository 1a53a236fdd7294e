// Stand-in for Unity: uGUI controls (Selectable, Button, Toggle, Slider) and their data structs.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public float fadeDuration;

        internal static ColorBlock Default => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            fadeDuration = 0.1f
        };
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite;
        public Sprite pressedSprite;
        public Sprite selectedSprite;
    }

    // Navigation follows explicit links only (the game links every menu by hand).
    public class Selectable : MonoBehaviour, IMoveHandler, IPointerDownHandler, IPointerEnterHandler,
                              IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        Graphic m_TargetGraphic;

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        /// <summary>
        /// Transition, colors and spriteState are only stored here; unlike Unity, no tint or sprite
        /// swap is ever applied on hover, press or selection.
        /// </summary>
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.Default;
        public SpriteState spriteState { get; set; }
        public bool interactable { get; set; } = true;

        // Unity fills an unset target graphic with the object's own Graphic on Awake.
        public Graphic targetGraphic
        {
            get
            {
                if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
                return m_TargetGraphic;
            }
            set => m_TargetGraphic = value;
        }

        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        internal bool hasSelection;
        internal bool isPointerInside;

        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable) return false;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting) return;
            eventSystem.SetSelectedGameObject(gameObject);
        }

        internal Selectable Neighbour(MoveDirection direction)
        {
            // Only Explicit mode yields a neighbour here; Unity also searches for the nearest
            // selectable in Automatic, Horizontal and Vertical modes.
            if (navigation.mode != Navigation.Mode.Explicit) return null;
            switch (direction)
            {
                case MoveDirection.Up: return navigation.selectOnUp;
                case MoveDirection.Down: return navigation.selectOnDown;
                case MoveDirection.Left: return navigation.selectOnLeft;
                case MoveDirection.Right: return navigation.selectOnRight;
                default: return null;
            }
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = Neighbour(eventData.moveDir);
            if (next != null && next.isActiveAndEnabled)
            {
                eventData.selectedObject = next.gameObject;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            onClick.Invoke();
        }

        /// <summary>
        /// Any pointer button presses the button here; Unity's Button reacts to the left button
        /// only.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => Press();
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    // The graphic (check mark) shows only while on; ScreenDump hides it otherwise.
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                // Unlike Unity's Toggle, this setter neither fades the graphic nor consults a
                // ToggleGroup.
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        void InternalToggle()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            isOn = !isOn;
        }

        /// <summary>
        /// As with Button, any pointer button toggles here, where Unity accepts only the left one.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => InternalToggle();
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float m_MinValue;
        float m_MaxValue = 1f;
        float m_Value;

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { m_MaxValue = value; Set(m_Value); }
        }

        public virtual float value
        {
            get => m_Value;
            set => Set(value);
        }

        /// <summary>
        /// Unity also moves fillRect and handleRect to match the value; this stub never touches
        /// them.
        /// </summary>
        void Set(float input)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == clamped) return;
            m_Value = clamped;
            onValueChanged.Invoke(clamped);
        }

        // Left/right step the value by a tenth of the range instead of moving the selection.
        public override void OnMove(AxisEventData eventData)
        {
            // Horizontal moves always step the value here; Unity's horizontal Slider steps only
            // when no selectable lies that way, and otherwise moves the selection.
            bool horizontal = eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Right;
            if (!horizontal || !isActiveAndEnabled || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            float step = (m_MaxValue - m_MinValue) * 0.1f;
            Set(m_Value + (eventData.moveDir == MoveDirection.Left ? -step : step));
        }
    }
}
