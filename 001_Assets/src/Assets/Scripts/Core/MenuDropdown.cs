using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A value box that opens its options as a small panel of rows hanging below it. Choosing a row sets the
// value and reports it; backing out, or clicking anywhere else, closes the list unchanged. One list is
// open at a time, and menus ask AnyOpen so their own inputs (tabs, back) leave it alone.
public class MenuDropdown : Selectable, IPointerClickHandler, ISubmitHandler
{
    const float RowHeight = 44f;
    const float ListWidth = 300f;

    static MenuDropdown open;

    public Text valueLabel;

    List<string> options = new List<string>();
    List<Font> fonts;
    Action<int> onChanged;
    int value;
    RectTransform list;
    readonly List<Selectable> rows = new List<Selectable>();

    // The list hangs on the dropdown's canvas, so a menu torn down takes both and leaves nothing open.
    public static bool AnyOpen => open != null && open.list != null;

    // Closes the open list without changing its value; true when there was one.
    public static bool CloseOpen()
    {
        if (!AnyOpen)
        {
            return false;
        }
        open.CloseList();
        return true;
    }

    public void SetOptions(List<string> options, int startIndex, Action<int> onChanged, List<Font> fonts)
    {
        this.options = options != null ? new List<string>(options) : new List<string>();
        this.fonts = fonts;
        this.onChanged = onChanged;
        value = Mathf.Clamp(startIndex, 0, Mathf.Max(0, this.options.Count - 1));
        ShowValue();
    }

    public void OnPointerClick(PointerEventData eventData) => Toggle();

    public void OnSubmit(BaseEventData eventData) => Toggle();

    void Toggle()
    {
        if (list != null)
        {
            CloseList();
            return;
        }
        CloseOpen();
        if (options.Count > 0) OpenList();
    }

    void OpenList()
    {
        // On the menu's canvas rather than inside this row, so it draws over the rows below.
        Canvas canvas = GetComponentInParent<Canvas>();
        list = RuntimeUI.CreatePanel(canvas != null ? canvas.transform : transform.parent, "DropdownList");
        open = this;

        // A clear full-screen catcher: a click that misses the rows closes the list.
        Image catcher = list.gameObject.AddComponent<Image>();
        catcher.color = new Color(0f, 0f, 0f, 0f);
        Button catcherButton = list.gameObject.AddComponent<Button>();
        catcherButton.transition = Selectable.Transition.None;
        catcherButton.onClick.AddListener(CloseList);

        RectTransform panel = new GameObject("Options").AddComponent<RectTransform>();
        panel.SetParent(list, false);
        panel.position = transform.position;
        float height = options.Count * RowHeight + 12f;
        float top = -24f;
        RuntimeUI.CreateCard(panel, new Vector2(ListWidth + 12f, height), new Vector2(0f, top - height * 0.5f),
            new Color(0.06f, 0.05f, 0.04f, 0.96f));

        rows.Clear();
        for (int i = 0; i < options.Count; i++)
        {
            int index = i;
            Button row = RuntimeUI.CreateButton(panel, options[i], new Vector2(0f, top - 6f - RowHeight * (i + 0.5f)),
                new Vector2(ListWidth, RowHeight - 4f), () => Choose(index));
            Font font = FontFor(i);
            if (font != null) row.GetComponentInChildren<Text>().font = font;
            rows.Add(row);
        }
        RuntimeUI.LinkVerticalNavigation(rows);

        // Focus moves into the list only when focus is how the menu is being driven (pad or keys);
        // then the arrows walk the rows.
        EventSystem events = EventSystem.current;
        if (events != null && events.currentSelectedGameObject == gameObject)
        {
            events.SetSelectedGameObject(rows[value].gameObject);
        }
    }

    void CloseList()
    {
        if (list == null) return;
        EventSystem events = EventSystem.current;
        bool focusInList = false;
        foreach (Selectable row in rows)
        {
            if (events != null && row != null && events.currentSelectedGameObject == row.gameObject) focusInList = true;
        }

        Destroy(list.gameObject);
        list = null;
        rows.Clear();
        if (open == this)
        {
            open = null;
        }
        // Hand focus back to the box so navigation carries on from here.
        if (focusInList) events.SetSelectedGameObject(gameObject);
    }

    void Choose(int index)
    {
        CloseList();
        if (index == value) return;
        value = index;
        ShowValue();
        onChanged?.Invoke(index);
    }

    void ShowValue()
    {
        if (valueLabel == null) return;
        Font font = FontFor(value);
        if (font != null) valueLabel.font = font;
        RuntimeUI.SetText(valueLabel, value < options.Count ? options[value] : "");
    }

    Font FontFor(int index) => fonts != null && index < fonts.Count ? fonts[index] : null;
}
