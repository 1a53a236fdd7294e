using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The key bindings screen. Each binding is a row. Choosing a row waits for the next key or mouse button, which
/// becomes that binding. The menu's back input cancels the wait. Keys the system or the game keeps for itself
/// cannot be bound.
///
/// Changes go through GameInputs.
/// </summary>
public class KeyBindingsMenu : MonoBehaviour
{
    const float LeftColumnX = -330f;
    const float RightColumnX = 370f;
    const float FirstRowY = 322f;
    const float RowPitch = 48f;

    readonly List<GameInputs.KeyBinding> rowBindings = new List<GameInputs.KeyBinding>();
    readonly List<Text> rowKeyLabels = new List<Text>();

    Canvas canvas;
    RectTransform list;
    RectTransform waitingPrompt;
    Text waitingLabel;
    System.Action onClose;

    // While waiting for a key, the list is hidden behind the prompt. It comes back a frame later, so the key
    // that was pressed cannot still be held when the list reads its bindings again.
    GameInputs.KeyBinding waitingFor;
    int waitStartedFrame;
    int showListOnFrame = -1;

    public bool IsOpen => canvas != null;

    public void Show(int sortingOrder, System.Action onCloseCallback, bool showHints)
    {
        onClose = onCloseCallback;
        Build(sortingOrder, showHints);
    }

    void Build(int sortingOrder, bool showHints)
    {
        canvas = RuntimeUI.CreateCanvas("KeyBindingsCanvas", sortingOrder);
        canvas.transform.SetParent(transform, false);

        var panel = RuntimeUI.CreatePanel(canvas.transform, "KeyBindings");
        var scrim = panel.gameObject.AddComponent<Image>();
        scrim.color = new Color(0f, 0f, 0f, 0.88f);

        RuntimeUI.CreateCard(panel, new Vector2(1420f, 976f), new Vector2(0f, -18f),
            new Color(0.06f, 0.05f, 0.04f, 0.75f));
        RuntimeUI.CreateLabel(panel, GameText.Get("bind.title"), 48, new Vector2(0f, 412f), new Vector2(800f, 80f));

        list = RuntimeUI.CreatePanel(panel, "List");

        // Build runs again on each Show, so the row lists are emptied first. Otherwise indices
        // from an earlier opening would remain.
        rowBindings.Clear();
        rowKeyLabels.Clear();
        var leftColumn = new List<Selectable>();
        var rightColumn = new List<Selectable>();

        // Photo mode bindings fill the right column and the rest the left, each column from the top down.
        foreach (var binding in GameInputs.Instance.KeyBindings)
        {
            var column = binding.photoMode ? rightColumn : leftColumn;
            float x = binding.photoMode ? RightColumnX : LeftColumnX;
            // Rows step down 48 units from the top of their column. The fifth row in a column sits
            // at 322 − 4 × 48 = 130.
            float y = FirstRowY - column.Count * RowPitch;
            column.Add(CreateRow(binding, new Vector2(x, y)));
        }

        RuntimeUI.CreateLabel(list, GameText.Get("bind.note"), 22,
            new Vector2(RightColumnX, -130f), new Vector2(560f, 160f)).color = new Color(0.58f, 0.55f, 0.49f);

        var resetButton = RuntimeUI.CreateButton(list, GameText.Get("bind.reset"),
            new Vector2(-200f, -432f), new Vector2(360f, 64f), ResetToDefaults);
        var backButton = RuntimeUI.CreateButton(list, GameText.Get("menu.back"),
            new Vector2(200f, -432f), new Vector2(360f, 64f), Close);

        BuildWaitingPrompt(panel);

        if (showHints) MenuHintBar.Create(canvas.transform, true);

        LinkNavigation(leftColumn, rightColumn, resetButton, backButton);
        RefreshKeyLabels();

        // Focus starts on the first left-column row. At least one binding must be outside photo
        // mode.
        MenuNavigation.Attach(canvas.gameObject, list, leftColumn[0], Close);
    }

    /// <summary>A row that starts the rebinding. Its label and key name live in one row containing both.</summary>
    Selectable CreateRow(GameInputs.KeyBinding binding, Vector2 position)
    {
        Text keyLabel;
        var button = RuntimeUI.CreateKeyRow(list, GameText.Get("bind." + binding.id), position,
            () => WaitForKey(binding), out keyLabel);
        rowBindings.Add(binding);
        rowKeyLabels.Add(keyLabel);
        return button;
    }

    void BuildWaitingPrompt(RectTransform panel)
    {
        waitingPrompt = RuntimeUI.CreatePanel(panel, "WaitingForKey");

        waitingLabel = RuntimeUI.CreateLabel(waitingPrompt, "", 40,
            new Vector2(0f, 40f), new Vector2(1200f, 90f));
        RuntimeUI.CreateLabel(waitingPrompt, GameText.Get("bind.cancel"), 26,
            new Vector2(0f, -40f), new Vector2(1200f, 50f)).color = new Color(0.58f, 0.55f, 0.49f);

        waitingPrompt.gameObject.SetActive(false);
    }

    void LinkNavigation(List<Selectable> leftColumn, List<Selectable> rightColumn,
        Selectable resetButton, Selectable backButton)
    {
        var grid = new List<Selectable[]>();
        // Each grid row pairs the left and right rows at the same index. The reset and back
        // buttons make the last row.
        for (int row = 0; row < leftColumn.Count; row++)
        {
            if (row < rightColumn.Count)
                grid.Add(new Selectable[] { leftColumn[row], rightColumn[row] });
            else
                grid.Add(new Selectable[] { leftColumn[row] });
        }
        grid.Add(new Selectable[] { resetButton, backButton });
        RuntimeUI.LinkGridNavigation(grid);
    }

    void RefreshKeyLabels()
    {
        // rowBindings and rowKeyLabels are filled together in CreateRow, so index i names the same
        // row in both.
        for (int i = 0; i < rowBindings.Count; i++)
        {
            string path = GameInputs.Instance.KeyPath(rowBindings[i]);
            RuntimeUI.SetText(rowKeyLabels[i], InputGlyphs.KeyName(path));
        }
    }

    void WaitForKey(GameInputs.KeyBinding binding)
    {
        waitingFor = binding;
        waitStartedFrame = Time.frameCount;
        showListOnFrame = -1;

        RuntimeUI.SetText(waitingLabel, string.Format(GameText.Get("bind.press"),
            GameText.Get("bind." + binding.id)));
        list.gameObject.SetActive(false);
        waitingPrompt.gameObject.SetActive(true);
    }

    void StopWaiting()
    {
        waitingFor = null;
        waitingPrompt.gameObject.SetActive(false);
        // Set one frame ahead, so Update shows the list again on the following frame and not on
        // this one.
        showListOnFrame = Time.frameCount + 1;
    }

    void Update()
    {
        if (canvas == null) return;

        if (waitingFor == null)
        {
            if (showListOnFrame >= 0 && Time.frameCount >= showListOnFrame)
            {
                showListOnFrame = -1;
                RefreshKeyLabels();
                list.gameObject.SetActive(true);
            }
            return;
        }

        // The frame the row was chosen on may still see that same press; skip it.
        if (Time.frameCount == waitStartedFrame) return;

        // Back is checked before any key is read, so the back input cancels rather than being
        // bound.
        if (GameInputs.Instance.MenuBackPressed) { StopWaiting(); return; }

        string keyPath = PressedKeyOrMouseButton();
        if (keyPath != null)
        {
            GameInputs.Instance.Rebind(waitingFor, keyPath);
            StopWaiting();
        }
    }

    /// <summary>
    /// The first key or mouse button pressed this frame, as its Input System path. Keys with fixed jobs are
    /// refused.
    /// </summary>
    static string PressedKeyOrMouseButton()
    {
        var keyboard = Keyboard.current;
        if (keyboard != null)
        {
            // If several keys go down in one frame, the first in allKeys order wins. Keys are
            // checked before mouse buttons.
            foreach (var key in keyboard.allKeys)
            {
                if (key == null) continue;
                if (!key.wasPressedThisFrame) continue;
                if (HasAFixedJob(key.keyCode)) continue;

                return "<Keyboard>/" + key.name;
            }
        }

        var mouse = Mouse.current;
        if (mouse != null)
        {
            if (mouse.leftButton.wasPressedThisFrame) return "<Mouse>/leftButton";
            if (mouse.rightButton.wasPressedThisFrame) return "<Mouse>/rightButton";
            if (mouse.middleButton.wasPressedThisFrame) return "<Mouse>/middleButton";
            if (mouse.forwardButton.wasPressedThisFrame) return "<Mouse>/forwardButton";
            if (mouse.backButton.wasPressedThisFrame) return "<Mouse>/backButton";
        }

        return null;
    }

    static bool HasAFixedJob(Key key)
    {
        // These keys are never returned. Pressing one during the wait is ignored and the wait goes
        // on.
        return key == Key.Escape || key == Key.Backquote || key == Key.F8
            || key == Key.LeftMeta || key == Key.RightMeta || key == Key.ContextMenu || key == Key.PrintScreen;
    }

    void ResetToDefaults()
    {
        GameInputs.Instance.ResetKeyBindings();
        RefreshKeyLabels();
    }

    public void Close()
    {
        if (canvas == null) return;

        // Pending PlayerPrefs changes are written to disk when the screen closes.
        PlayerPrefs.Save();

        // Destroy takes effect at the end of the frame. Deactivating first hides the screen
        // immediately.
        canvas.gameObject.SetActive(false);
        Destroy(canvas.gameObject);
        // With the canvas null, IsOpen turns false, Update does nothing, and a second Close
        // returns early.
        canvas = null;
        waitingFor = null;
        showListOnFrame = -1;

        onClose?.Invoke();
    }
}
