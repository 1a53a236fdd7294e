// Stand-in for Unity: InputFeed, how the host drives the Input System devices frame by frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.StandIn
{
    // Input the host queues is applied at the next BeginFrame, so it is seen for that whole frame.
    public static class InputFeed
    {
        internal const float PressPoint = 0.5f;

        internal static readonly Keyboard keyboard = new Keyboard();
        internal static readonly Mouse mouse = new Mouse();
        internal static readonly Gamepad gamepad = new Gamepad();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        // Input frames so far; a control's press belongs to the frame it was applied in.
        internal static int frame;

        static readonly InputDevice[] devices = { keyboard, mouse, gamepad };
        static readonly Dictionary<string, InputControl> paths = new Dictionary<string, InputControl>();
        static readonly List<Action> pending = new List<Action>();
        static readonly List<ButtonControl> releaseNextFrame = new List<ButtonControl>();
        static float deltaX, deltaY, scrollY;

        // Down for the next frame, up the frame after.
        public static void Press(string path)
        {
            ButtonControl button = Button(path);
            pending.Add(() =>
            {
                button.Set(1f);
                if (!releaseNextFrame.Contains(button))
                {
                    releaseNextFrame.Add(button);
                }
            });
        }

        // Down from the next frame until released.
        public static void Hold(string path)
        {
            ButtonControl button = Button(path);
            pending.Add(() =>
            {
                button.Set(1f);
                releaseNextFrame.Remove(button);
            });
        }

        public static void Release(string path)
        {
            ButtonControl button = Button(path);
            pending.Add(() =>
            {
                button.Set(0f);
                releaseNextFrame.Remove(button);
            });
        }

        // Mouse delta for the next frame only.
        public static void MoveMouse(float dx, float dy)
        {
            deltaX += dx;
            deltaY += dy;
        }

        // Scroll wheel for the next frame only.
        public static void Scroll(float y)
        {
            scrollY += y;
        }

        // Puts a stick ("<Gamepad>/leftStick") at x, y from the next frame on.
        public static void MoveStick(string path, float x, float y)
        {
            Vector2Control stick = Resolve(path) as StickControl;
            if (stick == null)
            {
                throw new ArgumentException("InputFeed: no stick at " + path);
            }
            pending.Add(() => stick.value = new Vector2(x, y));
        }

        internal static void BeginFrame()
        {
            frame++;
            mouse.delta.value = new Vector2(deltaX, deltaY);
            mouse.scroll.value = new Vector2(0f, scrollY);
            deltaX = deltaY = scrollY = 0f;
            foreach (ButtonControl button in releaseNextFrame.ToArray())
            {
                button.Set(0f);
            }
            releaseNextFrame.Clear();
            EvaluateActions();
            foreach (Action change in pending.ToArray())
            {
                change();
                EvaluateActions();
            }
            pending.Clear();
        }

        internal static void Reset()
        {
            pending.Clear();
            releaseNextFrame.Clear();
            deltaX = deltaY = scrollY = 0f;
            foreach (InputDevice device in devices)
            {
                device.ResetState();
            }
            foreach (InputAction action in enabledActions)
            {
                action.Rebaseline(true);
            }
        }

        // The control at an Input System path ("<Keyboard>/e", "<Gamepad>/dpad/up"), or null.
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            InputControl control;
            if (paths.TryGetValue(path, out control))
            {
                return control;
            }
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string layout = parts.Length > 0 ? parts[0].Trim('<', '>') : "";
            control = Array.Find(devices, d => d.IsLayout(layout) || d.Answers(layout));
            for (int i = 1; i < parts.Length && control != null; i++)
            {
                control = control.Child(parts[i]);
            }
            paths[path] = control;
            return control;
        }

        // Four on/off directions as one vector, diagonals normalized.
        internal static Vector2 DigitalVector(bool up, bool down, bool left, bool right)
        {
            float x = (right ? 1f : 0f) - (left ? 1f : 0f);
            float y = (up ? 1f : 0f) - (down ? 1f : 0f);
            float length = (float)Math.Sqrt(x * x + y * y);
            return length > 0f ? new Vector2(x / length, y / length) : new Vector2(0f, 0f);
        }

        static ButtonControl Button(string path)
        {
            ButtonControl button = Resolve(path) as ButtonControl;
            if (button == null || button is AnyKeyControl)
            {
                throw new ArgumentException("InputFeed: no button at " + path);
            }
            return button;
        }

        static void EvaluateActions()
        {
            foreach (InputAction action in enabledActions.ToArray())
            {
                action.Evaluate();
            }
        }
    }
}
