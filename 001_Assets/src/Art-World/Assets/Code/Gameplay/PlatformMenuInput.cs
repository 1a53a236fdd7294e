using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

// Gives a menu's UI input module its own submit and cancel actions. On a
// gamepad, submit is the south button and cancel the east one, swapped
// when CircleIsConfirm is set; the keyboard's Enter and Escape are bound
// as well.
public sealed class PlatformMenuInput : MonoBehaviour
{
    /// <summary>
    /// Lets CircleIsConfirm be read before any Awake has called RefreshPreference.
    /// </summary>
    static bool initialized;
    static bool circle;

    public static bool CircleIsConfirm
    {
        get
        {
            if (!initialized)
            {
                RefreshPreference();
            }
            return circle;
        }
    }

    public static string SubmitPath
        => CircleIsConfirm ? "<Gamepad>/buttonEast" : "<Gamepad>/buttonSouth";

    public static string CancelPath
        => CircleIsConfirm ? "<Gamepad>/buttonSouth" : "<Gamepad>/buttonEast";

    public static void RefreshPreference()
    {
        // The east button is never confirm: submit stays on south.
        circle = false;
        initialized = true;
    }

    // Binds nothing; the module's actions are set up in Awake.
    public static void Configure(InputSystemUIInputModule module)
    {
    }

    /// <summary>
    /// Made and owned here; OnDestroy destroys it together with the two references.
    /// </summary>
    InputActionAsset ownedActions;
    InputAction submit;
    InputAction cancel;
    InputActionReference submitReference;
    InputActionReference cancelReference;
    bool appliedCircle;

    void Awake()
    {
        RefreshPreference();

        ownedActions = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap map = ownedActions.AddActionMap("PlatformMenu");

        // The gamepad path is the action's first binding, index 0, which Update's overrides rely
        // on; the keyboard binding follows at index 1.
        submit = map.AddAction("Submit", InputActionType.Button, SubmitPath);
        submit.AddBinding("<Keyboard>/enter");

        cancel = map.AddAction("Cancel", InputActionType.Button, CancelPath);
        cancel.AddBinding("<Keyboard>/escape");

        // The UI module takes action references rather than actions, so each action is wrapped.
        submitReference = InputActionReference.Create(submit);
        cancelReference = InputActionReference.Create(cancel);
        // Expects an InputSystemUIInputModule on the same object.
        InputSystemUIInputModule module = GetComponent<InputSystemUIInputModule>();
        module.submit = submitReference;
        module.cancel = cancelReference;

        map.Enable();
        appliedCircle = CircleIsConfirm;
    }

    // Re-read the preference whenever the game regains focus.
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            RefreshPreference();
        }
    }

    // Rebind the gamepad buttons when the preference has changed.
    void Update()
    {
        if (appliedCircle == CircleIsConfirm)
        {
            return;
        }

        // Index 0 is the gamepad binding; the keyboard bindings are left as they are.
        submit.ApplyBindingOverride(0, SubmitPath);
        cancel.ApplyBindingOverride(0, CancelPath);
        appliedCircle = CircleIsConfirm;
    }

    void OnDestroy()
    {
        // Nothing to release if no asset was made.
        if (ownedActions == null)
        {
            return;
        }
        ownedActions.Disable();
        Destroy(submitReference);
        Destroy(cancelReference);
        Destroy(ownedActions);
    }
}
