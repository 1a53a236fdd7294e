using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Added to a menu canvas: keeps a gamepad selection alive and routes the back input to onCancel.
/// </summary>
public class MenuNavigation : MonoBehaviour
{
    public RectTransform root;
    public Selectable firstSelected;

    private Action onCancel;
    private GameObject lastSelected;

    // Cancel is detected from the Update after the menu opens, not the opening one,
    // so the press that opened the panel does not also back out of it.
    private int openedFrame;

    public static MenuNavigation Attach(GameObject owner, RectTransform root, Selectable firstSelected, Action onCancel)
    {
        MenuNavigation navigation = owner.AddComponent<MenuNavigation>();
        navigation.root = root;
        navigation.firstSelected = firstSelected;
        navigation.onCancel = onCancel;
        navigation.openedFrame = Time.frameCount;
        return navigation;
    }

    public void SetFirstSelected(Selectable selectable)
    {
        firstSelected = selectable;
        // Forget the old selection so the next restore lands on the new first selectable.
        lastSelected = null;
    }

    private void Start()
    {
        // Attach() sets the frame after AddComponent, before the first Update.
        if (openedFrame == 0)
            openedFrame = Time.frameCount;
    }

    private void Update()
    {
        // While the menu is hidden, neither the selection nor the back input is handled.
        if (root == null || !root.gameObject.activeInHierarchy)
            return;

        // Runs on the opening frame too, so a gamepad gets a highlighted control at once.
        KeepSelectionAlive();

        if (Time.frameCount == openedFrame)
            return;

        if (GameInputs.Instance != null && GameInputs.Instance.MenuBackPressed)
        {
            // An open dropdown closes first; a second press backs out of the menu.
            if (MenuDropdown.CloseOpen())
                return;
            // With no onCancel, back only closes an open dropdown.
            if (onCancel != null)
                onCancel();
        }
    }

    // Gamepad: an empty selection is restored to the last (or first) selectable.
    // Keyboard/mouse: empty is the normal state, so any selection is cleared.
    private void KeepSelectionAlive()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null)
            return;

        GameObject current = eventSystem.currentSelectedGameObject;
        // Only active objects are remembered, so a restore never selects something hidden.
        if (current != null && current.activeInHierarchy)
            lastSelected = current;

        if (GameInputs.IsUsingGamepad)
        {
            if (current == null || !current.activeInHierarchy)
                eventSystem.SetSelectedGameObject(SelectionToRestore());
        }
        else if (current != null)
        {
            // Mouse took over from a gamepad session: silence gamepad highlights.
            eventSystem.SetSelectedGameObject(null);
        }
    }

    private GameObject SelectionToRestore()
    {
        if (lastSelected != null && lastSelected.activeInHierarchy)
            return lastSelected;
        // May be null, which leaves nothing selected.
        return firstSelected != null ? firstSelected.gameObject : null;
    }
}
