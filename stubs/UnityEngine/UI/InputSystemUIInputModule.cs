// Stand-in for Unity: the Input System's UI input module (moves the selection, steps sliders, submits).
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }

        Vector2 lastStick;

        // Submit (Enter / gamepad south) goes to ISubmitHandler; arrows, d-pad and a left-stick flick
        // go to IMoveHandler (Selectable follows its explicit navigation, Slider steps on left/right).
        public override void Process()
        {
            // Unlike Unity's module, which works from the actions assigned to it, this stub
            // ignores submit and cancel and polls Keyboard.current and Gamepad.current directly.
            // It sends no cancel or pointer events, and a held direction does not repeat.
            MoveDirection direction = ReadMove();
            bool submitPressed = ReadSubmit();

            EventSystem eventSystem = GetComponent<EventSystem>();
            GameObject selected = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
            if (selected == null || !selected.activeInHierarchy) return;

            if (submitPressed)
            {
                UIEvents.Execute<ISubmitHandler>(selected, h => h.OnSubmit(new BaseEventData(eventSystem)));
                return;
            }
            if (direction != MoveDirection.None)
            {
                var axis = new AxisEventData(eventSystem) { moveDir = direction, moveVector = Vector(direction) };
                UIEvents.Execute<IMoveHandler>(selected, h => h.OnMove(axis));
            }
        }

        bool ReadSubmit()
        {
            Keyboard keyboard = Keyboard.current;
            Gamepad gamepad = Gamepad.current;
            return (keyboard != null && keyboard.enterKey.wasPressedThisFrame) ||
                   (gamepad != null && gamepad.buttonSouth.wasPressedThisFrame);
        }

        MoveDirection ReadMove()
        {
            MoveDirection direction = MoveDirection.None;
            Gamepad gamepad = Gamepad.current;
            if (gamepad != null)
            {
                // A flick: the stick crosses half way out this frame.
                Vector2 stick = gamepad.leftStick.ReadValue();
                bool wasOut = lastStick.sqrMagnitude >= 0.25f;
                lastStick = stick;
                if (!wasOut && stick.sqrMagnitude >= 0.25f)
                {
                    direction = Mathf.Abs(stick.x) > Mathf.Abs(stick.y)
                        ? (stick.x > 0f ? MoveDirection.Right : MoveDirection.Left)
                        : (stick.y > 0f ? MoveDirection.Up : MoveDirection.Down);
                }
                if (gamepad.dpad.up.wasPressedThisFrame) direction = MoveDirection.Up;
                else if (gamepad.dpad.down.wasPressedThisFrame) direction = MoveDirection.Down;
                else if (gamepad.dpad.left.wasPressedThisFrame) direction = MoveDirection.Left;
                else if (gamepad.dpad.right.wasPressedThisFrame) direction = MoveDirection.Right;
            }
            Keyboard keyboard = Keyboard.current;
            if (keyboard != null)
            {
                if (keyboard.upArrowKey.wasPressedThisFrame) direction = MoveDirection.Up;
                else if (keyboard.downArrowKey.wasPressedThisFrame) direction = MoveDirection.Down;
                else if (keyboard.leftArrowKey.wasPressedThisFrame) direction = MoveDirection.Left;
                else if (keyboard.rightArrowKey.wasPressedThisFrame) direction = MoveDirection.Right;
            }
            return direction;
        }

        static Vector2 Vector(MoveDirection direction)
        {
            switch (direction)
            {
                case MoveDirection.Up: return new Vector2(0f, 1f);
                case MoveDirection.Down: return new Vector2(0f, -1f);
                case MoveDirection.Left: return new Vector2(-1f, 0f);
                default: return new Vector2(1f, 0f);
            }
        }
    }
}
