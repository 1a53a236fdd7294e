// Stand-in for Unity: the Input System's control kinds (buttons, keys, vectors, sticks, d-pads).
using System;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem.Controls
{
    // A button with a 0..1 value; pressed at or above the press point (0.5).
    public class ButtonControl : InputControl<float>
    {
        float value;
        int pressedFrame = -1;

        internal ButtonControl(string name, InputControl parent, params string[] aliases)
            : base(name, parent, aliases)
        {
        }

        public bool isPressed => value >= InputFeed.PressPoint;

        public bool wasPressedThisFrame => pressedFrame == InputFeed.frame;

        internal override float Read() => value;

        internal override float Magnitude => value;

        // Sets the value, noting a press in the current input frame.
        internal void Set(float newValue)
        {
            bool was = isPressed;
            value = newValue;
            if (isPressed && !was)
            {
                pressedFrame = InputFeed.frame;
            }
            if (device is Keyboard keyboard && !(this is AnyKeyControl))
            {
                keyboard.RefreshAnyKey();
            }
        }

        internal override void ResetState()
        {
            value = 0f;
            pressedFrame = -1;
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key, string name, InputControl parent, string[] aliases)
            : base(name, parent, aliases)
        {
            keyCode = key;
        }

        public Key keyCode { get; }
    }

    // Down while any key of the keyboard is down.
    public class AnyKeyControl : ButtonControl
    {
        internal AnyKeyControl(string name, InputControl parent)
            : base(name, parent)
        {
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;

        internal Vector2Control(string name, InputControl parent, params string[] aliases)
            : base(name, parent, aliases)
        {
        }

        internal override Vector2 Read() => value;

        internal override float Magnitude
        {
            get
            {
                Vector2 v = Read();
                return (float)Math.Sqrt(v.x * v.x + v.y * v.y);
            }
        }

        internal override void ResetState()
        {
            value = new Vector2(0f, 0f);
            base.ResetState();
        }
    }

    /// <summary>
    /// The stick value is read back exactly as set, with no dead zone and no up, down, left, right,
    /// x or y child controls. Unity's gamepad sticks apply a stick dead zone and have those
    /// children.
    /// </summary>
    public class StickControl : Vector2Control
    {
        internal StickControl(string name, InputControl parent)
            : base(name, parent)
        {
        }
    }

    // Four buttons read as one normalized vector.
    public class DpadControl : Vector2Control
    {
        internal DpadControl(string name, InputControl parent)
            : base(name, parent)
        {
            up = new ButtonControl("up", this);
            down = new ButtonControl("down", this);
            left = new ButtonControl("left", this);
            right = new ButtonControl("right", this);
        }

        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        internal override Vector2 Read()
        {
            return InputFeed.DigitalVector(up.isPressed, down.isPressed, left.isPressed, right.isPressed);
        }
    }
}
