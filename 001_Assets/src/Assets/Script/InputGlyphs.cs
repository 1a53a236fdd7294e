/*
 * Turns Input System binding paths into labels a player can read and picks the label for each HUD
 * action. For checks whether a gamepad is in use: on a gamepad it names fixed buttons through
 * GamepadPath, and on the keyboard KeyboardName either names fixed keys or asks Bound, which scans
 * GameInputs.Instance.KeyBindings for the binding's current path. Every label ends in KeyName,
 * which tries the Names table first and otherwise builds words from the control name. Joined
 * merges several keys into one label.
 */
using System.Collections.Generic;
using System.Text;

// Input System binding paths as the player reads them: "<Keyboard>/e" is E, "<Mouse>/leftButton"
// is Left Click, gamepad controls by their printed names. For(action) names the key an action is on
// now (rebound keys included) for the device in use.
public static class InputGlyphs
{
    // Controls whose path name is not how they are read.
    static readonly Dictionary<string, string> Names = new Dictionary<string, string>
    {
        { "<Keyboard>/escape", "Esc" },
        { "<Keyboard>/backquote", "`" },
        { "<Keyboard>/minus", "-" },
        { "<Keyboard>/equals", "=" },
        { "<Keyboard>/leftBracket", "[" },
        { "<Keyboard>/rightBracket", "]" },
        { "<Keyboard>/semicolon", ";" },
        { "<Keyboard>/quote", "'" },
        { "<Keyboard>/comma", "," },
        { "<Keyboard>/period", "." },
        { "<Keyboard>/slash", "/" },
        { "<Keyboard>/backslash", "\\" },
        { "<Keyboard>/upArrow", "Up" },
        { "<Keyboard>/downArrow", "Down" },
        { "<Keyboard>/leftArrow", "Left" },
        { "<Keyboard>/rightArrow", "Right" },
        { "<Mouse>/leftButton", "Left Click" },
        { "<Mouse>/rightButton", "Right Click" },
        { "<Mouse>/middleButton", "Middle Click" },
        { "<Mouse>/forwardButton", "Mouse Forward" },
        { "<Mouse>/backButton", "Mouse Back" },
        { "<Mouse>/delta", "Mouse" },
        { "<Mouse>/scroll", "Scroll Wheel" },
        { "<Gamepad>/buttonSouth", "A" },
        { "<Gamepad>/buttonEast", "B" },
        { "<Gamepad>/buttonWest", "X" },
        { "<Gamepad>/buttonNorth", "Y" },
        { "<Gamepad>/leftShoulder", "LB" },
        { "<Gamepad>/rightShoulder", "RB" },
        { "<Gamepad>/leftTrigger", "LT" },
        { "<Gamepad>/rightTrigger", "RT" },
        { "<Gamepad>/leftStickPress", "L3" },
        { "<Gamepad>/rightStickPress", "R3" },
        { "<Gamepad>/dpad", "D-Pad" },
        { "<Gamepad>/dpad/up", "D-Pad Up" },
        { "<Gamepad>/dpad/down", "D-Pad Down" },
        { "<Gamepad>/dpad/left", "D-Pad Left" },
        { "<Gamepad>/dpad/right", "D-Pad Right" },
    };

    /// <summary>
    /// Null or empty paths give an empty label, and table entries win over the built name.
    /// </summary>
    public static string KeyName(string bindingPath)
    {
        if (string.IsNullOrEmpty(bindingPath))
        {
            return "";
        }
        string name;
        if (Names.TryGetValue(bindingPath, out name))
        {
            return name;
        }
        // The control name is everything after the first slash, so "<Keyboard>/leftShift" gives
        // "leftShift"; with no slash, IndexOf returns -1 and the whole path is used.
        string control = bindingPath.Substring(bindingPath.IndexOf('/') + 1);
        // Numpad keys get a "Num" prefix: "numpad7" becomes "Num 7" and "numpadEnter" becomes "Num
        // Enter".
        if (control.StartsWith("numpad"))
        {
            return "Num " + Words(control.Substring("numpad".Length));
        }
        return Words(control);
    }

    // "leftShift" -> "Left Shift", "e" -> "E".
    static string Words(string control)
    {
        var words = new StringBuilder();
        for (int i = 0; i < control.Length; i++)
        {
            char c = control[i];
            if (i == 0)
            {
                words.Append(char.ToUpperInvariant(c));
                continue;
            }
            // Only capitals open a new word, so digits stay attached: "f12" reads "F12" and
            // "leftStick" reads "Left Stick". An empty control gives an empty label.
            if (char.IsUpper(c))
            {
                words.Append(' ');
            }
            words.Append(c);
        }
        return words.ToString();
    }

    public static string For(HudAction action)
    {
        // On the keyboard, MenuTabs and the paired actions are handled inside KeyboardName.
        if (!GameInputs.IsUsingGamepad)
        {
            return KeyboardName(action);
        }
        // The tabs step back on one shoulder and on with the other, as Q and E do on the keyboard.
        if (action == HudAction.MenuTabs)
        {
            return KeyName("<Gamepad>/leftShoulder") + "/" + KeyName("<Gamepad>/rightShoulder");
        }
        return KeyName(GamepadPath(action));
    }

    // Fixed gamepad buttons, as GameInputs and PlatformMenuInput bind them.
    static string GamepadPath(HudAction action)
    {
        // Paths missing from Names, such as "<Gamepad>/start", "<Gamepad>/select" and
        // "<Gamepad>/leftStick", fall through to Words and read "Start", "Select" and "Left
        // Stick".
        switch (action)
        {
            case HudAction.Interact: return "<Gamepad>/buttonSouth";
            case HudAction.Drop: return "<Gamepad>/buttonEast";
            case HudAction.CycleUp: return "<Gamepad>/dpad/up";
            case HudAction.CycleDown: return "<Gamepad>/dpad/down";
            case HudAction.Pause: return "<Gamepad>/start";
            case HudAction.Paint: return "<Gamepad>/buttonNorth";
            case HudAction.ToggleSwatch: return "<Gamepad>/buttonWest";
            case HudAction.Reroll: return "<Gamepad>/rightShoulder";
            case HudAction.MenuSelect: return PlatformMenuInput.SubmitPath;
            case HudAction.MenuBack: return PlatformMenuInput.CancelPath;
            case HudAction.Progress: return "<Gamepad>/select";
            case HudAction.Photo: return "<Gamepad>/rightStickPress";
            case HudAction.FlyUp: return "<Gamepad>/rightTrigger";
            case HudAction.FlyDown: return "<Gamepad>/leftTrigger";
            case HudAction.Move: return "<Gamepad>/leftStick";
            case HudAction.Focus: return "<Gamepad>/leftTrigger";
            case HudAction.Eject: return "<Gamepad>/rightShoulder";
            case HudAction.MenuNavigate: return "<Gamepad>/leftStick";
            // Every action not listed, such as CycleVertical and CycleSideways, shows the whole
            // D-Pad.
            default: return "<Gamepad>/dpad";
        }
    }

    // Rebindable actions read their key from GameInputs; the rest are fixed there.
    static string KeyboardName(HudAction action)
    {
        switch (action)
        {
            case HudAction.Interact: return Bound("interactAlt");
            case HudAction.Drop: return Bound("drop");
            case HudAction.CycleUp: return Bound("cycleUp");
            case HudAction.CycleDown: return Bound("cycleDown");
            // Paired actions show both keys with a slash, for example "Up/Down" when the cycle
            // keys are bound to the arrows.
            case HudAction.CycleVertical: return Bound("cycleUp") + "/" + Bound("cycleDown");
            case HudAction.CycleSideways: return Bound("adjustLeft") + "/" + Bound("adjustRight");
            case HudAction.Paint: return Bound("paint");
            case HudAction.Progress: return Bound("progress");
            case HudAction.Photo: return Bound("photo");
            case HudAction.FlyUp: return Bound("flyUp");
            case HudAction.FlyDown: return Bound("flyDown");
            case HudAction.Focus: return Bound("focus");
            case HudAction.Eject: return Bound("eject");
            // The order up, left, down, right makes the default letters read as WASD.
            case HudAction.Move: return Joined(Bound("moveUp"), Bound("moveLeft"), Bound("moveDown"), Bound("moveRight"));
            case HudAction.ToggleSwatch: return KeyName("<Keyboard>/space");
            case HudAction.Reroll: return KeyName("<Keyboard>/r");
            case HudAction.MenuTabs: return KeyName("<Keyboard>/q") + "/" + KeyName("<Keyboard>/e");
            case HudAction.MenuNavigate: return KeyName("<Mouse>/delta");
            case HudAction.MenuSelect: return KeyName("<Mouse>/leftButton");
            default: return KeyName("<Keyboard>/escape");   // Pause, MenuBack
        }
    }

    /// <summary>
    /// The label is empty when there is no GameInputs instance or no binding has this id.
    /// </summary>
    static string Bound(string bindingId)
    {
        if (GameInputs.Instance == null)
        {
            return "";
        }
        // Only the first binding whose id matches is used, and KeyPath supplies the key it is on
        // now.
        foreach (GameInputs.KeyBinding binding in GameInputs.Instance.KeyBindings)
        {
            if (binding.id == bindingId)
            {
                return KeyName(GameInputs.Instance.KeyPath(binding));
            }
        }
        return "";
    }

    // Single letters read as one word (WASD); longer names keep a separator.
    static string Joined(params string[] names)
    {
        // W, A, S and D give "WASD". If any name is not exactly one character, for example "Up" or
        // an empty one, all names are joined with slashes, so the arrows read
        // "Up/Left/Down/Right".
        foreach (string name in names)
        {
            if (name.Length != 1)
            {
                return string.Join("/", names);
            }
        }
        return string.Concat(names);
    }
}
