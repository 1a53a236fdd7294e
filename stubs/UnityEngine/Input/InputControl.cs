// Stand-in for Unity: InputControl and InputControl<TValue>, the nodes of a device's control tree.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    // A named control of a device. Paths find children by name or alias, ignoring case.
    public abstract class InputControl
    {
        readonly List<InputControl> children = new List<InputControl>();
        readonly InputControl parent;
        readonly string[] aliases;

        internal InputControl(string name, InputControl parent, params string[] aliases)
        {
            this.name = name;
            this.parent = parent;
            this.aliases = aliases;
            device = parent == null ? this as InputDevice : parent.device;
            parent?.children.Add(this);
        }

        public string name { get; }

        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        public InputDevice device { get; }

        // How far the control is actuated (0 at rest); the strongest control drives an action.
        internal virtual float Magnitude => 0f;

        internal virtual object BoxedValue => null;

        // Back to rest.
        internal virtual void ResetState()
        {
            foreach (InputControl child in children)
            {
                child.ResetState();
            }
        }

        internal bool Answers(string segment)
        {
            if (string.Equals(name, segment, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return Array.Exists(aliases, a => string.Equals(a, segment, StringComparison.OrdinalIgnoreCase));
        }

        internal InputControl Child(string segment) => children.Find(c => c.Answers(segment));
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string name, InputControl parent, params string[] aliases)
            : base(name, parent, aliases)
        {
        }

        public TValue ReadValue() => Read();

        internal abstract TValue Read();

        internal override object BoxedValue => Read();
    }
}
