// Stand-in for Unity: the input devices (InputDevice, Keyboard, Pointer, Mouse, Gamepad), fed by InputFeed.
using System;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        internal InputDevice(string name)
            : base(name, null)
        {
        }

        // True when a path's "<Layout>" names this device's kind (or a base kind, as Pointer for Mouse).
        internal bool IsLayout(string layout)
        {
            for (Type t = GetType(); t != typeof(InputControl); t = t.BaseType)
            {
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class Keyboard : InputDevice
    {
        readonly KeyControl[] keys = new KeyControl[(int)Key.OEM5 + 1];

        internal Keyboard()
            : base("Keyboard")
        {
            anyKey = new AnyKeyControl("anyKey", this);
            for (int i = 1; i < keys.Length; i++)
            {
                string[] aliases;
                string keyName = KeyName((Key)i, out aliases);
                keys[i] = new KeyControl((Key)i, keyName, this, aliases);
            }
            allKeys = new ReadOnlyArray<KeyControl>(keys, 1, keys.Length - 1);
        }

        public static Keyboard current => InputFeed.keyboard;

        public AnyKeyControl anyKey { get; }

        public ReadOnlyArray<KeyControl> allKeys { get; }

        public KeyControl this[Key key]
        {
            get
            {
                if (key <= Key.None || (int)key >= keys.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(key));
                }
                return keys[(int)key];
            }
        }

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl eKey => this[Key.E];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl tKey => this[Key.T];
        public KeyControl xKey => this[Key.X];

        internal void RefreshAnyKey()
        {
            bool any = false;
            for (int i = 1; i < keys.Length && !any; i++)
            {
                any = keys[i].isPressed;
            }
            anyKey.Set(any ? 1f : 0f);
        }

        // Unity's control name for a key: the enum name with a lowercase first letter ("leftShift"),
        // digits as "1".."0" (alias "digit1"), the OEM keys as "OEM1".
        static string KeyName(Key key, out string[] aliases)
        {
            aliases = Array.Empty<string>();
            if (key >= Key.Digit1 && key <= Key.Digit0)
            {
                string digit = key == Key.Digit0 ? "0" : (key - Key.Digit1 + 1).ToString();
                aliases = new[] { "digit" + digit };
                return digit;
            }
            if (key >= Key.OEM1 && key <= Key.OEM5)
            {
                return "OEM" + (key - Key.OEM1 + 1);
            }
            switch (key)
            {
                case Key.RightAlt:
                    aliases = new[] { "altGr" };
                    return "rightAlt";
                case Key.LeftMeta:
                    aliases = new[] { "leftWindows", "leftApple", "leftCommand" };
                    return "leftMeta";
                case Key.RightMeta:
                    aliases = new[] { "rightWindows", "rightApple", "rightCommand" };
                    return "rightMeta";
            }
            string text = key.ToString();
            return char.ToLowerInvariant(text[0]) + text.Substring(1);
        }
    }

    public class Pointer : InputDevice
    {
        internal Pointer(string name)
            : base(name)
        {
            // Only delta exists on this Pointer. Unity's Pointer also has position, press,
            // pressure and radius controls, so a Mouse here has no position.
            delta = new Vector2Control("delta", this);
        }

        // Movement over the last frame.
        public Vector2Control delta { get; }
    }

    public class Mouse : Pointer
    {
        internal Mouse()
            : base("Mouse")
        {
            scroll = new Vector2Control("scroll", this);
            leftButton = new ButtonControl("leftButton", this);
            rightButton = new ButtonControl("rightButton", this);
            middleButton = new ButtonControl("middleButton", this);
            forwardButton = new ButtonControl("forwardButton", this);
            backButton = new ButtonControl("backButton", this);
        }

        public static Mouse current => InputFeed.mouse;

        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public ButtonControl forwardButton { get; }
        public ButtonControl backButton { get; }
    }

    /// <summary>
    /// Unlike Unity's Gamepad, this one has no motor rumble (SetMotorSpeeds) and no indexer by
    /// GamepadButton.
    /// </summary>
    public class Gamepad : InputDevice
    {
        internal Gamepad()
            : base("Gamepad")
        {
            buttonSouth = new ButtonControl("buttonSouth", this, "a", "cross");
            buttonEast = new ButtonControl("buttonEast", this, "b", "circle");
            buttonWest = new ButtonControl("buttonWest", this, "x", "square");
            buttonNorth = new ButtonControl("buttonNorth", this, "y", "triangle");
            leftShoulder = new ButtonControl("leftShoulder", this);
            rightShoulder = new ButtonControl("rightShoulder", this);
            leftTrigger = new ButtonControl("leftTrigger", this);
            rightTrigger = new ButtonControl("rightTrigger", this);
            startButton = new ButtonControl("start", this, "startButton");
            selectButton = new ButtonControl("select", this, "selectButton");
            leftStickButton = new ButtonControl("leftStickPress", this, "leftStickButton");
            rightStickButton = new ButtonControl("rightStickPress", this, "rightStickButton");
            dpad = new DpadControl("dpad", this);
            leftStick = new StickControl("leftStick", this);
            rightStick = new StickControl("rightStick", this);
        }

        // One pad is always connected in the stand-in.
        public static Gamepad current => InputFeed.gamepad;

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public DpadControl dpad { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
    }
}
