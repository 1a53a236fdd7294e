/*
 * Builds a modal choice menu at runtime. Show creates a host object, and Build draws a dimmed
 * panel, a card sized to the option count and one button per option, then links vertical
 * navigation and maps backing out to -1. While it is open, the menu holds an overlay and an
 * unlocked cursor on GameFlow when one exists. Pick releases both, destroys the canvas and the
 * host, then hands the index to the caller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A canvas menu with one button per option; the picked index goes to the
/// caller, or -1 when backed out.
/// </summary>
public class ChoiceMenu : MonoBehaviour
{
    Canvas canvas;
    Action<int> onPicked;

    public static void Show(string title, string[] options, Action<int> onPicked)
    {
        var host = new GameObject("ChoiceMenu");
        var menu = host.AddComponent<ChoiceMenu>();
        menu.Build(title, options, onPicked);
    }

    void Build(string title, string[] options, Action<int> pickedCallback)
    {
        onPicked = pickedCallback;
        // Free the cursor while the menu is up; the matching lock is in Pick
        if (GameFlow.instance != null)
        {
            GameFlow.instance.BeginOverlay();
            GameFlow.instance.UnlockCursor();
        }
        canvas = RuntimeUI.CreateCanvas("ChoiceCanvas", 30);
        canvas.transform.SetParent(transform, false);
        var panel = RuntimeUI.CreatePanel(canvas.transform, "Choice");
        panel.gameObject.AddComponent<Image>().color =
            new Color(0f, 0f, 0f, 0.7f);

        float rowHeight = 84f;
        // The card grows with the options: three options give 150 + 3 * 84 = 402 pixels of height.
        float cardHeight = 150f + options.Length * rowHeight;
        AddCard(panel, new Vector2(760, cardHeight));

        float top = cardHeight * 0.5f;
        RuntimeUI.CreateLabel(panel, title, 40, new Vector2(0, top - 60),
            new Vector2(700, 70)).color = RuntimeUI.PlaqueTextColor;

        var buttons = new System.Collections.Generic.List<Selectable>();
        for (int i = 0; i < options.Length; i++)
        {
            // Copy the loop variable so each closure reports its own index rather than a shared
            // one.
            int index = i;
            // The first button sits 140 pixels below the card's top edge, and each later one sits
            // a row lower.
            float y = top - 140f - i * rowHeight;
            var button = RuntimeUI.CreateButton(panel, options[i],
                new Vector2(0, y), new Vector2(560, 64),
                () => { Pick(index); });
            buttons.Add(button);
        }

        RuntimeUI.LinkVerticalNavigation(buttons);
        MenuHintBar.Create(canvas.transform, true);

        // Backing out closes the menu and reports -1 to the caller
        MenuNavigation.Attach(canvas.gameObject, panel, buttons[0], () => { Pick(-1); });
    }

    void AddCard(RectTransform panel, Vector2 size)
    {
        RuntimeUI.CreateCard(panel, size, Vector2.zero,
            new Color(0.06f, 0.05f, 0.04f, 0.8f));
    }

    void Pick(int index)
    {
        // The canvas guard turns a second Pick, such as a click and a back in the same frame, into
        // a no-op, so the callback runs at most once.
        if (canvas == null) return;
        Destroy(canvas.gameObject);
        canvas = null;
        if (GameFlow.instance != null)
        {
            GameFlow.instance.EndOverlay();
            GameFlow.instance.LockCursor();
        }
        // Invoking last, after the overlay is ended and both objects are queued for destruction,
        // lets a callback open a new menu from released state.
        var callback = onPicked;
        onPicked = null;
        Destroy(gameObject);
        callback?.Invoke(index);
    }
}
