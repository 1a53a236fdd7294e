/*
 * Builds one Gameplay action map in code with fixed keyboard, mouse and gamepad bindings, and
 * exposes it through a single persistent instance as per-frame reads such as Move, LookDelta and
 * the pressed or held flags. Awake must run its steps in order: the actions are created, the
 * keyboard and mouse rows that players may rebind are recorded against their binding indices,
 * saved overrides are reapplied from PlayerPrefs, and options are applied last. Rebinding keeps
 * every row on its own key by swapping with any row that already holds it, saves only non-default
 * keys under a per-row pref, and bumps the static KeyBindingsVersion. Each Update also pins the
 * menu-back cancel binding to the platform path and records whether a gamepad or the keyboard and
 * mouse were used last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class GameInputs : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy; later copies remove themselves, so reads
    /// see null before EnsureExists runs or after the owner is destroyed.
    /// </summary>
    public static GameInputs Instance { get; private set; }
    /// <summary>
    /// Records which device family last gave qualifying input; it starts false and is left
    /// unchanged on frames with no such input.
    /// </summary>
    public static bool IsUsingGamepad { get; private set; }

    [Header("Look Tuning")]
    public float mouseSensitivity = 0.12f;
    public float stickLookDegreesPerSecond = 180f;
    [Tooltip("Player's gamepad look multiplier over stickLookDegreesPerSecond (Options: " +
             "Gamepad Sensitivity). 1 = the authored speed.")]
    public float stickSensitivity = 1f;
    /// <summary>
    /// Flips the vertical part of the combined mouse and stick look in both LookDelta properties.
    /// </summary>
    public bool invertLookY;

    /// <summary>
    /// Example: 180 authored and a player sensitivity of 1.5 give 270 degrees per second.
    /// </summary>
    float StickDegreesPerSecond => stickLookDegreesPerSecond * stickSensitivity;

    /// <summary>
    /// Several actions share a key or button (space, r, q, e, tab, escape, start, right shoulder,
    /// left trigger), and each of them reports the same press.
    /// </summary>
    InputAction moveAction;
    InputAction mouseLookAction;
    InputAction stickLookAction;
    InputAction interactAction;
    InputAction dropAction;
    InputAction inventoryUpAction;
    InputAction inventoryDownAction;
    InputAction pauseAction;
    InputAction paintAction;
    InputAction swatchLeftAction;
    InputAction swatchRightAction;
    InputAction toggleSwatchAction;
    InputAction rerollAction;
    InputAction menuBackAction;
    InputAction progressAction;
    InputAction photoAction;
    InputAction flyUpAction;
    InputAction flyDownAction;
    InputAction focusAction;
    InputAction ejectAction;
    InputAction menuTabPrevAction;
    InputAction menuTabNextAction;
    InputAction flyFastAction;

    /// <summary>
    /// Created empty and filled by CreateActions while still disabled; OnDestroy disposes it.
    /// </summary>
    readonly InputActionMap gameplayActions = new InputActionMap("Gameplay");

    /// <summary>
    /// AddComponent runs Awake at once, so Instance is set before this returns, and
    /// DontDestroyOnLoad keeps the host across scene loads.
    /// </summary>
    public static void EnsureExists()
    {
        if (Instance != null)
        {
            return;
        }
        GameObject go = new GameObject("GameInputs");
        go.AddComponent<GameInputs>();
        DontDestroyOnLoad(go);
    }

    void Awake()
    {
        // A second copy destroys only its component, not its GameObject; Destroy is deferred, so
        // OnEnable and OnDestroy can still run on it, which the null check in OnEnable and the
        // Instance check in OnDestroy allow for.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
        // Order matters: the rows read bindings of the created actions, saved overrides need the
        // rows, and options come after the final bindings are set.
        CreateActions();
        RegisterKeyBindings();
        LoadSavedKeyBindings();
        GameOptions.ApplyInput(this);
    }

    void CreateActions()
    {
        moveAction = gameplayActions.AddAction("Move", InputActionType.Value);
        // The composite takes binding index 0 and its Up, Down, Left and Right parts take 1 to 4,
        // which is why the move rows register indices 1 to 4; the stick lands at index 5.
        moveAction.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
        moveAction.AddBinding("<Gamepad>/leftStick");

        mouseLookAction = gameplayActions.AddAction("MouseLook", InputActionType.Value, "<Mouse>/delta");
        stickLookAction = gameplayActions.AddAction("StickLook", InputActionType.Value, "<Gamepad>/rightStick");

        interactAction = gameplayActions.AddAction("Interact", InputActionType.Button, "<Mouse>/leftButton");
        interactAction.AddBinding("<Keyboard>/e");
        interactAction.AddBinding("<Gamepad>/buttonSouth");

        dropAction = gameplayActions.AddAction("Drop", InputActionType.Button, "<Keyboard>/q");
        dropAction.AddBinding("<Gamepad>/buttonEast");

        inventoryUpAction = gameplayActions.AddAction("InventoryUp", InputActionType.Button, "<Keyboard>/upArrow");
        inventoryUpAction.AddBinding("<Gamepad>/dpad/up");

        inventoryDownAction = gameplayActions.AddAction("InventoryDown", InputActionType.Button, "<Keyboard>/downArrow");
        inventoryDownAction.AddBinding("<Gamepad>/dpad/down");

        pauseAction = gameplayActions.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape");
        pauseAction.AddBinding("<Gamepad>/start");

        paintAction = gameplayActions.AddAction("Paint", InputActionType.Button, "<Keyboard>/f");
        paintAction.AddBinding("<Gamepad>/buttonNorth");

        swatchLeftAction = gameplayActions.AddAction("SwatchLeft", InputActionType.Button, "<Keyboard>/leftArrow");
        swatchLeftAction.AddBinding("<Gamepad>/dpad/left");

        swatchRightAction = gameplayActions.AddAction("SwatchRight", InputActionType.Button, "<Keyboard>/rightArrow");
        swatchRightAction.AddBinding("<Gamepad>/dpad/right");

        toggleSwatchAction = gameplayActions.AddAction("ToggleSwatch", InputActionType.Button, "<Keyboard>/space");
        toggleSwatchAction.AddBinding("<Gamepad>/buttonWest");

        rerollAction = gameplayActions.AddAction("Reroll", InputActionType.Button, "<Keyboard>/r");
        rerollAction.AddBinding("<Gamepad>/rightShoulder");

        // Index 1 has to stay the platform cancel binding, because Update re-pins bindings[1] to
        // PlatformMenuInput.CancelPath.
        menuBackAction = gameplayActions.AddAction("MenuBack", InputActionType.Button, "<Keyboard>/escape");
        menuBackAction.AddBinding(PlatformMenuInput.CancelPath);
        menuBackAction.AddBinding("<Gamepad>/start");

        progressAction = gameplayActions.AddAction("Progress", InputActionType.Button, "<Keyboard>/tab");
        progressAction.AddBinding("<Gamepad>/select");

        photoAction = gameplayActions.AddAction("Photo", InputActionType.Button, "<Keyboard>/p");
        photoAction.AddBinding("<Gamepad>/rightStickPress");

        flyUpAction = gameplayActions.AddAction("FlyUp", InputActionType.Button, "<Keyboard>/space");
        flyUpAction.AddBinding("<Gamepad>/rightTrigger");

        flyDownAction = gameplayActions.AddAction("FlyDown", InputActionType.Button, "<Keyboard>/leftCtrl");
        flyDownAction.AddBinding("<Gamepad>/leftTrigger");

        // No gamepad binding, so FlyFastHeld can only come from the keyboard.
        flyFastAction = gameplayActions.AddAction("FlyFast", InputActionType.Button, "<Keyboard>/leftShift");

        focusAction = gameplayActions.AddAction("Focus", InputActionType.Button, "<Mouse>/rightButton");
        focusAction.AddBinding("<Gamepad>/leftTrigger");

        ejectAction = gameplayActions.AddAction("Eject", InputActionType.Button, "<Keyboard>/r");
        ejectAction.AddBinding("<Gamepad>/rightShoulder");

        menuTabPrevAction = gameplayActions.AddAction("MenuTabPrev", InputActionType.Button, "<Keyboard>/q");
        menuTabPrevAction.AddBinding("<Gamepad>/leftShoulder");

        menuTabNextAction = gameplayActions.AddAction("MenuTabNext", InputActionType.Button, "<Keyboard>/e");
        menuTabNextAction.AddBinding("<Keyboard>/tab");
        menuTabNextAction.AddBinding("<Gamepad>/rightShoulder");
    }

    // -------- Key rebinding (computer only) --------

    // A key that can trigger a rebindable action.
    public class KeyBinding
    {
        public string id;
        public InputAction action;
        /// <summary>
        /// Index into action.bindings: 0 or 1 for the single bindings used here, 1 to 4 for the
        /// move composite's parts.
        /// </summary>
        public int bindingIndex;
        /// <summary>
        /// Authored path; choosing it again clears the override and deletes the saved pref.
        /// </summary>
        public string defaultPath;
        /// <summary>
        /// Carried for callers; nothing in this class reads it.
        /// </summary>
        public bool photoMode;
    }

    // One row per rebindable keyboard or mouse key.
    readonly List<KeyBinding> keyBindings = new List<KeyBinding>();

    /// <summary>
    /// Read-only view in the order AddKeyBinding was called.
    /// </summary>
    public IReadOnlyList<KeyBinding> KeyBindings => keyBindings;

    // Raised by a change of key binding, so open panels can redo their labels.
    public static int KeyBindingsVersion { get; private set; }

    /// <summary>
    /// Nineteen rows whose default keys are all different, so resetting to defaults never leaves
    /// two rows on one key.
    /// </summary>
    void RegisterKeyBindings()
    {
        AddKeyBinding("moveUp", moveAction, 1, false);
        AddKeyBinding("moveDown", moveAction, 2, false);
        AddKeyBinding("moveLeft", moveAction, 3, false);
        AddKeyBinding("moveRight", moveAction, 4, false);
        AddKeyBinding("interact", interactAction, 0, false);
        // Index 1 is the E key; index 0, the left mouse button, is its own row above.
        AddKeyBinding("interactAlt", interactAction, 1, false);
        AddKeyBinding("drop", dropAction, 0, false);
        AddKeyBinding("focus", focusAction, 0, false);
        AddKeyBinding("paint", paintAction, 0, false);
        AddKeyBinding("eject", ejectAction, 0, false);
        AddKeyBinding("cycleUp", inventoryUpAction, 0, false);
        AddKeyBinding("cycleDown", inventoryDownAction, 0, false);
        AddKeyBinding("progress", progressAction, 0, false);
        AddKeyBinding("photo", photoAction, 0, true);
        AddKeyBinding("flyUp", flyUpAction, 0, true);
        AddKeyBinding("flyDown", flyDownAction, 0, true);
        AddKeyBinding("flyFast", flyFastAction, 0, true);
        AddKeyBinding("adjustLeft", swatchLeftAction, 0, true);
        AddKeyBinding("adjustRight", swatchRightAction, 0, true);
    }

    void AddKeyBinding(string id, InputAction action, int bindingIndex, bool photoMode)
    {
        KeyBinding binding = new KeyBinding();
        binding.id = id;
        binding.action = action;
        binding.bindingIndex = bindingIndex;
        // Reads path rather than effectivePath, so the default is the authored key even if an
        // override were already applied.
        binding.defaultPath = action.bindings[bindingIndex].path;
        binding.photoMode = photoMode;
        keyBindings.Add(binding);
    }

    // The prefs key a rebound binding is saved under.
    static string KeyBindingPref(KeyBinding binding) => "bind_" + binding.id;

    /// <summary>
    /// Prefix test: "&lt;Keyboard&gt;/f" and "&lt;Mouse&gt;/leftButton" pass, while gamepad paths,
    /// null and empty fail.
    /// </summary>
    public static bool IsKeyboardOrMousePath(string path)
    {
        return !string.IsNullOrEmpty(path) &&
               (path.StartsWith("<Keyboard>/") || path.StartsWith("<Mouse>/"));
    }

    // Put back any key the player rebound, before anything reads the bindings.
    void LoadSavedKeyBindings()
    {
        if (PlatformCapabilities.IsConsole)
        {
            return;
        }
        bool anyLoaded = false;
        foreach (KeyBinding binding in keyBindings)
        {
            // The empty fallback fails the path test below, so a row with nothing saved keeps its
            // default.
            string saved = PlayerPrefs.GetString(KeyBindingPref(binding), "");
            if (!IsKeyboardOrMousePath(saved))
            {
                continue;
            }
            binding.action.ApplyBindingOverride(binding.bindingIndex, saved);
            anyLoaded = true;
        }
        // Saved bindings that share one key between two actions fall back to the defaults.
        if (anyLoaded && AnyTwoKeyBindingsShareAKey())
        {
            Debug.LogWarning("[GameInputs] saved key bindings clash; back to the defaults.");
            // The reset removes every override and deletes each pref, so the same clash is not
            // loaded again next start.
            ResetKeyBindings();
        }
        if (anyLoaded)
        {
            // Bumped after any load so label panels rebuild; after a clash the reset has already
            // bumped it once.
            KeyBindingsVersion++;
        }
    }

    /// <summary>
    /// Compares effective paths pairwise over the rows only, 171 pairs for 19 rows; a row sharing a
    /// key with an action outside the list, such as flyUp and ToggleSwatch on space, is not a
    /// clash.
    /// </summary>
    bool AnyTwoKeyBindingsShareAKey()
    {
        for (int i = 0; i < keyBindings.Count; i++)
        {
            for (int j = i + 1; j < keyBindings.Count; j++)
            {
                if (KeyPath(keyBindings[i]) == KeyPath(keyBindings[j]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public string KeyPath(KeyBinding binding)
    {
        // effectivePath is the override when one is applied, otherwise the authored path.
        return binding.action.bindings[binding.bindingIndex].effectivePath;
    }

    // Give the binding the given key. If another row already holds that key, it
    // takes over the key this one had, at once and without asking.
    public void Rebind(KeyBinding binding, string path)
    {
        string oldPath = KeyPath(binding);
        // Returns without a version bump when the key is unchanged or is not a keyboard or mouse
        // path.
        if (path == oldPath || !IsKeyboardOrMousePath(path))
        {
            return;
        }
        // Since rows hold different keys, at most one other row matches, and it takes the old key.
        // Example: drop on Q rebound to E hands interactAlt the Q key.
        foreach (KeyBinding other in keyBindings)
        {
            if (other != binding && KeyPath(other) == path)
            {
                SetKeyPath(other, oldPath);
            }
        }
        SetKeyPath(binding, path);
        KeyBindingsVersion++;
    }

    void SetKeyPath(KeyBinding binding, string path)
    {
        // Returning to the default stores nothing, so only changed keys live in PlayerPrefs.
        if (path == binding.defaultPath)
        {
            binding.action.RemoveBindingOverride(binding.bindingIndex);
            PlayerPrefs.DeleteKey(KeyBindingPref(binding));
        }
        else
        {
            binding.action.ApplyBindingOverride(binding.bindingIndex, path);
            PlayerPrefs.SetString(KeyBindingPref(binding), path);
        }
    }

    // Every keyboard and mouse binding back to what we ship, and forgotten.
    public void ResetKeyBindings()
    {
        foreach (KeyBinding binding in keyBindings)
        {
            // Overrides and prefs are both cleared, so a later start loads nothing for these rows.
            binding.action.RemoveBindingOverride(binding.bindingIndex);
            PlayerPrefs.DeleteKey(KeyBindingPref(binding));
        }
        KeyBindingsVersion++;
    }

    // The key an action is rebound to, or null while its default key still holds it.
    public static string ReboundKeyPath(string id)
    {
        if (Instance == null)
        {
            // Null also for an unknown id and for a row still on its default key.
            return null;
        }
        foreach (KeyBinding binding in Instance.keyBindings)
        {
            if (binding.id == id)
            {
                string path = Instance.KeyPath(binding);
                return path == binding.defaultPath ? null : path;
            }
        }
        return null;
    }

    void Update()
    {
        // Keep the menu-back cancel binding on the platform's cancel button.
        if (menuBackAction.bindings[1].effectivePath != PlatformMenuInput.CancelPath)
        {
            // Writes only when the returned cancel path differs from the current one, instead of
            // reapplying the override every frame.
            menuBackAction.ApplyBindingOverride(1, PlatformMenuInput.CancelPath);
        }
        TrackActiveDevice();
    }

    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            // Any change of cancel path that results is applied by the check in the next Update.
            PlatformMenuInput.RefreshPreference();
        }
    }

    /// <summary>
    /// Null while no gamepad is present.
    /// </summary>
    public static Gamepad CurrentGamepad => Gamepad.current;

    /// <summary>
    /// Gamepad input is checked first and keyboard or mouse last, so when both occur in one frame
    /// the flag ends false.
    /// </summary>
    void TrackActiveDevice()
    {
        Gamepad gamepad = CurrentGamepad;
        if (gamepad != null)
        {
            // A squared magnitude of 0.04 is a deflection of 0.2, so slight stick drift does not
            // switch the flag.
            bool sticks = gamepad.leftStick.ReadValue().sqrMagnitude > 0.04f ||
                          gamepad.rightStick.ReadValue().sqrMagnitude > 0.04f;
            // Progress counts only when its active control is on this gamepad, so a Tab press does
            // not mark gamepad use.
            bool buttonOrDpad = (progressAction.activeControl?.device == gamepad && progressAction.WasPressedThisFrame()) ||
                                gamepad.buttonSouth.wasPressedThisFrame ||
                                gamepad.buttonEast.wasPressedThisFrame ||
                                gamepad.buttonWest.wasPressedThisFrame ||
                                gamepad.buttonNorth.wasPressedThisFrame ||
                                gamepad.startButton.wasPressedThisFrame ||
                                gamepad.selectButton.wasPressedThisFrame ||
                                gamepad.leftShoulder.wasPressedThisFrame ||
                                gamepad.rightShoulder.wasPressedThisFrame ||
                                gamepad.leftTrigger.wasPressedThisFrame ||
                                gamepad.rightTrigger.wasPressedThisFrame ||
                                gamepad.leftStickButton.wasPressedThisFrame ||
                                gamepad.rightStickButton.wasPressedThisFrame ||
                                gamepad.dpad.ReadValue().sqrMagnitude > 0.04f;
            if (sticks || buttonOrDpad)
            {
                IsUsingGamepad = true;
            }
        }

        // Any key switches back, including keys bound to no action.
        if (Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame)
        {
            IsUsingGamepad = false;
        }
        if (Mouse.current != null &&
            (Mouse.current.delta.ReadValue().sqrMagnitude > 4f ||
            Mouse.current.leftButton.wasPressedThisFrame))
        {
            // Needs a delta longer than 2 units in one frame (squared 4) or a left click;
            // scrolling and right click do not switch.
            IsUsingGamepad = false;
        }
    }

    void OnEnable()
    {
        // Skips a duplicate whose Awake returned before any action was created.
        if (moveAction == null)
        {
            return;
        }
        moveAction.Enable();
        mouseLookAction.Enable();
        stickLookAction.Enable();
        interactAction.Enable();
        dropAction.Enable();
        inventoryUpAction.Enable();
        inventoryDownAction.Enable();
        pauseAction.Enable();
        paintAction.Enable();
        swatchLeftAction.Enable();
        swatchRightAction.Enable();
        toggleSwatchAction.Enable();
        rerollAction.Enable();
        menuBackAction.Enable();
        progressAction.Enable();
        photoAction.Enable();
        flyUpAction.Enable();
        flyDownAction.Enable();
        focusAction.Enable();
        ejectAction.Enable();
        menuTabPrevAction.Enable();
        menuTabNextAction.Enable();
        flyFastAction.Enable();
    }

    void OnDisable()
    {
        if (moveAction == null)
        {
            return;
        }
        moveAction.Disable();
        mouseLookAction.Disable();
        stickLookAction.Disable();
        interactAction.Disable();
        dropAction.Disable();
        inventoryUpAction.Disable();
        inventoryDownAction.Disable();
        pauseAction.Disable();
        paintAction.Disable();
        swatchLeftAction.Disable();
        swatchRightAction.Disable();
        toggleSwatchAction.Disable();
        rerollAction.Disable();
        menuBackAction.Disable();
        progressAction.Disable();
        photoAction.Disable();
        flyUpAction.Disable();
        flyDownAction.Disable();
        focusAction.Disable();
        ejectAction.Disable();
        menuTabPrevAction.Disable();
        menuTabNextAction.Disable();
        flyFastAction.Disable();
    }

    public void RestrictDevices(InputDevice[] devices)
    {
        // Limits which devices this map's actions take input from; it does not affect other maps.
        gameplayActions.devices = devices;
    }

    void OnDestroy()
    {
        // Runs on a duplicate too, but Instance is cleared only when the owner goes.
        gameplayActions.Dispose();
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public Vector2 Move => moveAction.ReadValue<Vector2>();

    public Vector2 LookDelta
    {
        get
        {
            // Mouse delta times sensitivity plus stick times degrees per second times frame time.
            // Example: full right stick at 180 with deltaTime 0.016 gives x = 2.88; at
            // Time.timeScale 0 deltaTime is 0, so only the mouse part remains.
            Vector2 mouse = mouseLookAction.ReadValue<Vector2>() * mouseSensitivity;
            Vector2 stick = stickLookAction.ReadValue<Vector2>() * StickDegreesPerSecond * Time.deltaTime;
            Vector2 result = mouse + stick;
            if (invertLookY)
            {
                result.y = -result.y;
            }
            return result;
        }
    }

    // Look delta that keeps working while Time.timeScale is 0.
    public Vector2 LookDeltaUnscaled
    {
        get
        {
            Vector2 mouse = mouseLookAction.ReadValue<Vector2>() * mouseSensitivity;
            // unscaledDeltaTime keeps the stick turning while the game is paused.
            Vector2 stick = stickLookAction.ReadValue<Vector2>() * StickDegreesPerSecond * Time.unscaledDeltaTime;
            Vector2 result = mouse + stick;
            if (invertLookY)
            {
                result.y = -result.y;
            }
            return result;
        }
    }

    /// <summary>
    /// The Pressed reads are true only on the frame a press starts; the Held reads stay true while
    /// the control is down.
    /// </summary>
    public bool InteractPressed => interactAction.WasPressedThisFrame();
    public bool ProgressHeld => progressAction.IsPressed();
    public bool PhotoPressed => photoAction.WasPressedThisFrame();
    public bool FlyUpHeld => flyUpAction.IsPressed();
    public bool FlyDownHeld => flyDownAction.IsPressed();
    public bool FlyFastHeld => flyFastAction.IsPressed();
    public bool FocusHeld => focusAction.IsPressed();
    public bool EjectPressed => ejectAction.WasPressedThisFrame();
    /// <summary>
    /// Arrow key or d-pad only; InventoryUpPressed also counts the scroll wheel.
    /// </summary>
    public bool ArrowUpPressed => inventoryUpAction.WasPressedThisFrame();
    public bool ArrowDownPressed => inventoryDownAction.WasPressedThisFrame();
    public bool PausePressed => pauseAction.WasPressedThisFrame();
    public bool DropPressed => dropAction.WasPressedThisFrame();
    public bool PaintPressed => paintAction.WasPressedThisFrame();
    public bool SwatchLeftPressed => swatchLeftAction.WasPressedThisFrame();
    public bool SwatchRightPressed => swatchRightAction.WasPressedThisFrame();
    public bool ToggleSwatchPressed => toggleSwatchAction.WasPressedThisFrame();
    public bool RerollPressed => rerollAction.WasPressedThisFrame();
    public bool MenuBackPressed => menuBackAction.WasPressedThisFrame();
    public bool MenuTabPrevPressed => menuTabPrevAction.WasPressedThisFrame();
    public bool MenuTabNextPressed => menuTabNextAction.WasPressedThisFrame();

    public bool AnyGamepadButtonPressed
    {
        get
        {
            Gamepad gamepad = CurrentGamepad;
            // Counts face buttons, start and shoulders only; select, triggers, stick clicks and
            // the d-pad do not count here, unlike TrackActiveDevice.
            return gamepad != null && (gamepad.buttonSouth.wasPressedThisFrame ||
                   gamepad.buttonEast.wasPressedThisFrame || gamepad.buttonWest.wasPressedThisFrame ||
                   gamepad.buttonNorth.wasPressedThisFrame || gamepad.startButton.wasPressedThisFrame ||
                   gamepad.leftShoulder.wasPressedThisFrame || gamepad.rightShoulder.wasPressedThisFrame);
        }
    }

    public bool ScrolledUpThisFrame => ScrolledUp();

    public bool ScrolledDownThisFrame => ScrolledDown();

    /// <summary>
    /// A button press and a wheel step in the same frame still give one true.
    /// </summary>
    public bool InventoryUpPressed => inventoryUpAction.WasPressedThisFrame() || ScrolledUp();

    public bool InventoryDownPressed => inventoryDownAction.WasPressedThisFrame() || ScrolledDown();

    bool ScrolledUp()
    {
        // Never true on consoles; the 0.01 threshold ignores tiny scroll values, and any larger
        // scroll counts once whatever its size.
        return !PlatformCapabilities.IsConsole && Mouse.current != null && Mouse.current.scroll.ReadValue().y > 0.01f;
    }

    bool ScrolledDown()
    {
        return !PlatformCapabilities.IsConsole && Mouse.current != null && Mouse.current.scroll.ReadValue().y < -0.01f;
    }
}
