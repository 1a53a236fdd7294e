// Stand-in for Unity: input actions, maps, assets, references and bindings.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        // The override when one is set, else the path.
        public string effectivePath => overridePath ?? path;
    }

    // Reads its bindings' controls while enabled; the most actuated binding drives it.
    public sealed class InputAction
    {
        internal InputBinding[] bindingArray = new InputBinding[0];
        internal readonly InputActionMap map;
        bool pressed;
        int pressedFrame = -1;

        internal InputAction(InputActionMap map, string name, InputActionType type)
        {
            this.map = map;
            this.name = name;
            this.type = type;
        }

        public string name { get; }

        /// <summary>
        /// The type is stored but never changes how this action reads its bindings, whereas in
        /// Unity a PassThrough action, for one, skips the conflict resolution between bindings that
        /// Value and Button actions do.
        /// </summary>
        public InputActionType type { get; }

        public bool enabled { get; private set; }

        public ReadOnlyArray<InputBinding> bindings => bindingArray;

        public InputControl activeControl => enabled ? Drive(out _, out _) : null;

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            InputFeed.enabledActions.Add(this);
            pressedFrame = -1;
            pressed = IsPressed();
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
            InputFeed.enabledActions.Remove(this);
            pressed = false;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            object value = null;
            InputControl control = enabled ? Drive(out value, out _) : null;
            if (control == null)
            {
                return default(TValue);
            }
            if (value is TValue typed)
            {
                return typed;
            }
            throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name +
                "' from control '" + control.path + "' bound to action '" + name + "'");
        }

        public bool IsPressed()
        {
            if (!enabled)
            {
                return false;
            }
            float magnitude;
            Drive(out _, out magnitude);
            return magnitude >= InputFeed.PressPoint;
        }

        public bool WasPressedThisFrame() => enabled && pressedFrame == InputFeed.frame;

        // Called by the feed after each input change: notes when the press point is crossed.
        internal void Evaluate()
        {
            bool now = IsPressed();
            if (now && !pressed)
            {
                pressedFrame = InputFeed.frame;
            }
            pressed = now;
        }

        // Takes the current state as the starting point without reporting a press.
        internal void Rebaseline(bool clearFrames)
        {
            if (clearFrames)
            {
                pressedFrame = -1;
            }
            pressed = IsPressed();
        }

        internal void InsertBinding(int index, InputBinding binding)
        {
            List<InputBinding> list = new List<InputBinding>(bindingArray);
            list.Insert(index, binding);
            bindingArray = list.ToArray();
        }

        // The control that drives the action now (null at rest), with its value and magnitude.
        InputControl Drive(out object value, out float magnitude)
        {
            value = null;
            magnitude = 0f;
            InputControl best = null;
            for (int i = 0; i < bindingArray.Length; i++)
            {
                InputBinding binding = bindingArray[i];
                if (binding.isPartOfComposite)
                {
                    continue;
                }
                InputControl control;
                object controlValue;
                float controlMagnitude;
                if (binding.isComposite)
                {
                    Vector2 vector;
                    control = Composite(i, out vector);
                    controlValue = vector;
                    controlMagnitude = control != null ? 1f : 0f;
                }
                else
                {
                    control = Control(binding.effectivePath);
                    if (control == null)
                    {
                        continue;
                    }
                    controlValue = control.BoxedValue;
                    controlMagnitude = control.Magnitude;
                }
                if (control != null && controlMagnitude > magnitude)
                {
                    best = control;
                    value = controlValue;
                    magnitude = controlMagnitude;
                }
            }
            return best;
        }

        // A path's control, unless the map's device list leaves its device out.
        InputControl Control(string path)
        {
            InputControl control = InputFeed.Resolve(path);
            if (control == null || map == null || !map.devices.HasValue)
            {
                return control;
            }
            foreach (InputDevice device in map.devices.Value)
            {
                if (device == control.device)
                {
                    return control;
                }
            }
            return null;
        }

        // A 2DVector (or Dpad) composite in digital normalized mode: parts are on at the press point.
        // Returns the first part control that is on, or null when the vector is zero.
        InputControl Composite(int index, out Vector2 vector)
        {
            vector = new Vector2(0f, 0f);
            string kind = bindingArray[index].path;
            // Only 2DVector and Dpad composites are read, and always in digital normalized mode.
            // Unity also evaluates other composite kinds such as 1DAxis, and the other 2DVector
            // modes, which read as at rest here.
            if (!string.Equals(kind, "2DVector", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(kind, "Dpad", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            bool up = false, down = false, left = false, right = false;
            InputControl first = null;
            for (int i = index + 1; i < bindingArray.Length && bindingArray[i].isPartOfComposite; i++)
            {
                InputControl control = Control(bindingArray[i].effectivePath);
                if (control == null || control.Magnitude < InputFeed.PressPoint)
                {
                    continue;
                }
                switch ((bindingArray[i].name ?? "").ToLowerInvariant())
                {
                    case "up": up = true; break;
                    case "down": down = true; break;
                    case "left": left = true; break;
                    case "right": right = true; break;
                    default: continue;
                }
                if (first == null)
                {
                    first = control;
                }
            }
            vector = InputFeed.DigitalVector(up, down, left, right);
            return vector.x != 0f || vector.y != 0f ? first : null;
        }
    }

    public sealed class InputActionMap : IDisposable
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        public ReadOnlyArray<InputAction> actions => actionList.ToArray();

        // When set, the actions read only these devices.
        public ReadOnlyArray<InputDevice>? devices { get; set; }

        public bool enabled => actionList.Exists(a => a.enabled);

        public void Enable()
        {
            foreach (InputAction action in actionList)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in actionList)
            {
                action.Disable();
            }
        }

        public void Dispose() => Disable();
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();

        public void Enable()
        {
            foreach (InputActionMap map in maps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputActionMap map in maps)
            {
                map.Disable();
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }
}
