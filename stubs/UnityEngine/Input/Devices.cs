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
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl backquoteKey => this[Key.Backquote];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl aKey => this[Key.A];
        public KeyControl bKey => this[Key.B];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl gKey => this[Key.G];
        public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I];
        public KeyControl jKey => this[Key.J];
        public KeyControl kKey => this[Key.K];
        public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M];
        public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y];
        public KeyControl zKey => this[Key.Z];
        public KeyControl digit0Key => this[Key.Digit0];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7];
        public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl f1Key => this[Key.F1];
        public KeyControl f2Key => this[Key.F2];
        public KeyControl f3Key => this[Key.F3];
        public KeyControl f4Key => this[Key.F4];
        public KeyControl f5Key => this[Key.F5];
        public KeyControl f6Key => this[Key.F6];
        public KeyControl f7Key => this[Key.F7];
        public KeyControl f8Key => this[Key.F8];
        public KeyControl f9Key => this[Key.F9];
        public KeyControl f10Key => this[Key.F10];
        public KeyControl f11Key => this[Key.F11];
        public KeyControl f12Key => this[Key.F12];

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
