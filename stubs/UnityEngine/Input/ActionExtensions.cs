// Stand-in for Unity: building actions in code (InputActionSetupExtensions) and binding overrides.
using System;

namespace UnityEngine.InputSystem
{
    public static class InputActionSetupExtensions
    {
        /// <summary>
        /// Unity rejects a second map with the same name in an asset; here duplicates are added as
        /// they are.
        /// </summary>
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            InputActionMap map = new InputActionMap(name);
            asset.maps.Add(map);
            return map;
        }

        public static InputAction AddAction(this InputActionMap map, string name,
            InputActionType type = default(InputActionType), string binding = null, string interactions = null,
            string processors = null, string groups = null, string expectedControlLayout = null)
        {
            InputAction action = new InputAction(map, name, type);
            map.actionList.Add(action);
            if (!string.IsNullOrEmpty(binding))
            {
                action.AddBinding(binding, interactions, processors, groups);
            }
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null,
            string processors = null, string groups = null)
        {
            InputBinding binding = new InputBinding();
            binding.path = path;
            binding.interactions = interactions;
            binding.processors = processors;
            binding.groups = groups;
            action.InsertBinding(action.bindingArray.Length, binding);
            action.Rebaseline(false);
            return default;
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite,
            string interactions = null, string processors = null)
        {
            InputBinding binding = new InputBinding();
            binding.name = composite;
            binding.path = composite;
            binding.interactions = interactions;
            binding.processors = processors;
            binding.isComposite = true;
            action.InsertBinding(action.bindingArray.Length, binding);
            return new CompositeSyntax(action, action.bindingArray.Length - 1);
        }

        // Returned as Unity does; the game reads nothing from it.
        public struct BindingSyntax
        {
        }

        public struct CompositeSyntax
        {
            readonly InputAction action;
            readonly int index;

            internal CompositeSyntax(InputAction action, int index)
            {
                this.action = action;
                this.index = index;
            }

            // Adds a part ("Up", "Down", "Left", "Right") after the composite's other parts.
            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                int at = index + 1;
                while (at < action.bindingArray.Length && action.bindingArray[at].isPartOfComposite)
                {
                    at++;
                }
                InputBinding part = new InputBinding();
                part.name = name;
                part.path = binding;
                part.groups = groups;
                part.processors = processors;
                part.isPartOfComposite = true;
                action.InsertBinding(at, part);
                action.Rebaseline(false);
                return this;
            }
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            Binding(action, bindingIndex).overridePath = path;
            action.Rebaseline(false);
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            Binding(action, bindingIndex).overridePath = null;
            action.Rebaseline(false);
        }

        static ref InputBinding Binding(InputAction action, int bindingIndex)
        {
            if (bindingIndex < 0 || bindingIndex >= action.bindingArray.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            }
            return ref action.bindingArray[bindingIndex];
        }
    }
}
