/*
 * Builds the load screen from code. BuildList asks SaveManager for every save summary and shows
 * one page of up to five slot rows, then optional pager controls and a Back button, all wired into
 * grid navigation. Each rebuild destroys the previous canvas first, so paging and deleting just
 * call BuildList again. Loading a slot either hands control to FrontEnd.StartGame or replaces the
 * list with an error screen whose Back returns to the main menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Runtime load menu: lists the save slots in pages. A slot that fails to load
// shows an error screen with Back. Rebuilt fresh on every open.
public class LoadMenu : MonoBehaviour
{
    private Canvas canvas;
    private FrontEnd owner;

    /// <summary>
    /// Holds one entry per visual row, top to bottom. LinkGridNavigation uses it for gamepad
    /// movement, and rows[0][0] gets first focus.
    /// </summary>
    private List<Selectable[]> rows = new List<Selectable[]>();
    private const int RowsPerPage = 5; // beyond this, show < > paging controls
    private int page;

    public void Show(FrontEnd frontEnd)
    {
        owner = frontEnd;
        page = 0;
        BuildList();
    }

    private void BuildList()
    {
        Hide();

        canvas = RuntimeUI.CreateCanvas("LoadMenuCanvas", 11);
        canvas.transform.SetParent(transform, false);
        RectTransform panel = RuntimeUI.CreatePanel(canvas.transform, "LoadMenu");

        RuntimeUI.CreateLabel(panel, GameText.Get("load.title"), 48, new Vector2(0f, 400f), new Vector2(600f, 80f));

        List<SaveSummary> summaries = SaveManager.GetAllSummaries();
        // Ceiling division with a minimum of one page: 12 saves give (12 + 4) / 5 = 3 pages, and
        // no saves still give 1 page.
        int pageCount = Mathf.Max(1, (summaries.Count + RowsPerPage - 1) / RowsPerPage);
        // Clamping pulls the page back when a delete empties the last page. For example, 11 saves
        // make 3 pages; deleting the only save on page index 2 leaves 10 saves and 2 pages, so
        // page becomes 1.
        page = Mathf.Clamp(page, 0, pageCount - 1);
        rows = new List<Selectable[]>();

        float y = 280f;
        int first = page * RowsPerPage;
        int last = Mathf.Min(summaries.Count, first + RowsPerPage);
        for (int i = first; i < last; i++)
        {
            AddSlotRow(panel, summaries[i], y);
            y -= 80f;
        }

        if (pageCount > 1)
        {
            RuntimeUI.CreateLabel(panel, (page + 1) + " / " + pageCount, 28,
                new Vector2(0f, y), new Vector2(180f, 64f));
            List<Selectable> pagerRow = new List<Selectable>();
            if (page > 0)
                pagerRow.Add(RuntimeUI.CreateButton(panel, "<", new Vector2(-210f, y), new Vector2(120f, 64f),
                    delegate { page--; BuildList(); }));
            if (page + 1 < pageCount)
                pagerRow.Add(RuntimeUI.CreateButton(panel, ">", new Vector2(210f, y), new Vector2(120f, 64f),
                    delegate { page++; BuildList(); }));
            // When pageCount is above one, at least one arrow exists, so this row is never empty.
            rows.Add(pagerRow.ToArray());
            y -= 80f;
        }

        if (summaries.Count == 0)
        {
            RuntimeUI.CreateLabel(panel, GameText.Get("load.noSaves"), 28, new Vector2(0f, y), new Vector2(600f, 60f));
            y -= 80f;
        }

        Button back = RuntimeUI.CreateButton(panel, GameText.Get("menu.back"), new Vector2(0f, y - 40f), new Vector2(360f, 64f), OnClick_Back);
        rows.Add(new Selectable[] { back });
        RuntimeUI.LinkGridNavigation(rows);

        // Focus starts on the first slot's load button, or on Back when there are no saves.
        MenuNavigation.Attach(canvas.gameObject, panel, rows[0][0], OnClick_Back);
    }

    private void AddSlotRow(RectTransform panel, SaveSummary summary, float y)
    {
        // Slot numbers are shown one-based, so index 0 appears as slot 1.
        string label = GameText.Get("load.slot", summary.index + 1) +
                       "   " + summary.lastWrite.ToString("yyyy-MM-dd HH:mm") +
                       "   " + FormatPlaytime(summary.totalPlayTimeSeconds);
        int slotIndex = summary.index; // captured per row for the closures

        Button load = RuntimeUI.CreateButton(panel, label, new Vector2(-50f, y), new Vector2(620f, 64f),
            delegate { OnClick_Load(slotIndex); });

        Button delete = RuntimeUI.CreateButton(panel, "X", new Vector2(320f, y), new Vector2(64f, 64f),
            delegate { OnClick_Delete(slotIndex); });
        delete.image.color = new Color(0.4f, 0.12f, 0.12f, 0.85f);

        rows.Add(new Selectable[] { load, delete });
    }

    private void OnClick_Load(int slotIndex)
    {
        // A failed load tears down the list and shows the error screen instead of starting the
        // game.
        if (!SaveManager.Load(slotIndex))
        {
            ShowLoadError(owner);
            return;
        }

        Hide();
        owner.StartGame();
    }

    /// <summary>
    /// Replaces whatever canvas this menu has with an error panel at sort order 12. Its Back goes
    /// to the main menu, not back to the slot list.
    /// </summary>
    public void ShowLoadError(FrontEnd frontEnd)
    {
        owner = frontEnd;
        Hide();

        canvas = RuntimeUI.CreateCanvas("LoadError", 12);
        canvas.transform.SetParent(transform, false);
        RectTransform panel = RuntimeUI.CreatePanel(canvas.transform, "LoadErrorPanel");

        RuntimeUI.CreateLabel(panel, GameText.Get("load.failed"), 36, new Vector2(0f, 90f), new Vector2(1050f, 320f));

        Button back = RuntimeUI.CreateButton(panel, GameText.Get("menu.back"), new Vector2(0f, -160f), new Vector2(360f, 64f), OnClick_Back);

        MenuNavigation.Attach(canvas.gameObject, panel, back, OnClick_Back);
    }

    private void OnClick_Delete(int slotIndex)
    {
        SaveManager.DeleteSlot(slotIndex);
        BuildList();
    }

    private void OnClick_Back()
    {
        Hide();
        owner.ReturnToMainMenu();
    }

    private void Hide()
    {
        if (canvas != null)
        {
            // Destroying the canvas also removes the MenuNavigation attached to it, so no old
            // cancel handler outlives a rebuild.
            Destroy(canvas.gameObject);
            canvas = null;
        }
    }

    private static string FormatPlaytime(float seconds)
    {
        // Partial minutes are dropped: 3725 seconds gives 62 whole minutes, shown as 1 hour 2
        // minutes.
        int totalMinutes = Mathf.FloorToInt(seconds / 60f);
        int hours = totalMinutes / 60;
        int minutes = totalMinutes % 60;
        return GameText.Get("time.hoursMinutes", hours, minutes);
    }
}
