using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Blocks scene work until SaveManager.InitializeStorage succeeds, offering a retry on failure.
// Shared by the scenes that need a ready storage path before any save read/write.
public static class SaveStartup
{
    /// <summary>
    /// Seconds an attempt may run before the panel appears, so a quick success never flashes it on
    /// screen.
    /// </summary>
    const float ShowPanelAfterSeconds = 0.4f;
    class Panel
    {
        public Canvas canvas;
        public Text status;
        public Button retry;
        public MenuNavigation navigation;
        public bool retryRequested;
    }
    // Returns immediately if storage is already ready — the common case outside the
    // first boot after install, and cheap for the rare relaunch that still runs a
    // slow first Directory.CreateDirectory.
    public static IEnumerator WaitUntilReady()
    {
        if (SaveManager.StorageReady) yield break;
        Panel panel = null;
        // The finally removes the panel however the loop ends, whether by success or by the
        // enumerator being disposed.
        try
        {
            while (!SaveManager.StorageReady)
            {
                // Retry stays hidden while an attempt runs, so it cannot be pressed mid-attempt.
                if (panel != null) panel.retry.gameObject.SetActive(false);
                var started = Time.realtimeSinceStartup;
                var init = SaveManager.InitializeStorage();
                while (init.MoveNext())
                {
                    // The panel is built only once an attempt has outlasted the delay, and never
                    // twice.
                    if (panel == null && Time.realtimeSinceStartup - started > ShowPanelAfterSeconds) panel = BuildPanel();
                    yield return init.Current;
                }
                if (SaveManager.StorageReady) break;
                Debug.LogError("Storage initialization failed: " + SaveManager.StorageError);
                if (panel == null) panel = BuildPanel();
                panel.status.text = GameText.Get("load.failed");
                // Cleared before retry is shown, so an earlier press cannot skip this wait.
                panel.retryRequested = false;
                panel.retry.gameObject.SetActive(true);
                panel.navigation.SetFirstSelected(panel.retry);
                while (!panel.retryRequested) yield return null;
                panel.status.text = GameText.Get("platform.loading");
            }
        }
        finally { if (panel != null && panel.canvas != null) Object.Destroy(panel.canvas.gameObject); }
    }
    static Panel BuildPanel()
    {
        var panel = new Panel();
        // Sort order 2000 keeps this blocker above canvases that use lower orders.
        panel.canvas = RuntimeUI.CreateCanvas("StorageStartup", 2000);
        var root = RuntimeUI.CreatePanel(panel.canvas.transform, "StorageStartupPanel");
        // Opaque black hides the scene underneath while storage is unavailable.
        root.gameObject.AddComponent<Image>().color = Color.black;
        panel.status = RuntimeUI.CreateLabel(root, GameText.Get("platform.loading"), 36, new Vector2(0f, 90f), new Vector2(1050f, 180f));
        panel.retry = RuntimeUI.CreateButton(root, GameText.Get("save.retry"), new Vector2(0f, -100f), new Vector2(440f, 64f),
            () => panel.retryRequested = true);
        panel.retry.gameObject.SetActive(false);
        panel.navigation = MenuNavigation.Attach(panel.canvas.gameObject, root, panel.retry, null);
        return panel;
    }
}
