using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FrontEnd : MonoBehaviour
{
    public string defaultGameScene = "FlowerShop";
    public float fadeInDuration = 1f;
    public float fadeOutDuration = 1.5f;

    [Tooltip("Seconds to fade all mixer buses toward silence as we hand off to the game scene.")]
    public float audioFadeOutDuration = 1.5f;
    [Tooltip("How long the 'graphics set for this machine' note stays up on a first run.")]
    public float graphicsNoteSeconds = 12f;

    private Canvas canvas;
    private RectTransform mainPanel;
    private FrontEndLayout layout;
    private Button firstButton;
    private LoadMenu loadMenu;
    private OptionsMenu optionsMenu;
    private MenuNavigation navigation;
    private Button otherGamePromo;   // lives outside mainGroup so it survives submenu swaps
    private bool isLeaving;
    private readonly List<Selectable> activeButtons = new List<Selectable>();   // rebuilt each time the menu appears, so Quit only shows when it applies

    public static string version => Application.version;

    private System.Collections.IEnumerator Start()
    {
        GameInputs.EnsureExists();
        RuntimeUI.EnsureEventSystem();

        // Make sure the cursor is free before drawing the menu.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Save data must be ready before the menu is built, since button visibility depends on
        // whether any save exists.
        yield return SaveStartup.WaitUntilReady();

        layout = FindFirstObjectByType<FrontEndLayout>(FindObjectsInactive.Include);
        loadMenu = gameObject.AddComponent<LoadMenu>();
        optionsMenu = gameObject.AddComponent<OptionsMenu>();

        // Before the display settings are applied, so a first run starts on defaults suited to this machine.
        bool graphicsAutoSet = AutoGraphicsDefaults.ApplyOnFirstRun();

        GameOptions.ApplyDisplay();
        BuildMenu();
        AttachNavigation();

        // Black at once, then a 0.25 s hold before the fade in, so the menu is never seen half
        // built.
        ScreenFader.Instance.SetBlackInstant();
        yield return new WaitForSeconds(0.25f);
        yield return ScreenFader.Instance.FadeToClear(fadeInDuration);

        if (graphicsAutoSet)
        {
            StartCoroutine(ShowGraphicsNote(AutoGraphicsDefaults.PlayerFacingSummary()));
        }
    }

    /// <summary>
    /// Small on-screen note that fades out on its own.
    /// </summary>
    private System.Collections.IEnumerator ShowGraphicsNote(string message)
    {
        // Prefer the dressed layout's canvas; otherwise reuse or create the runtime canvas.
        Transform displayParent = null;
        if (layout != null)
        {
            Canvas layoutCanvas = layout.GetComponentInParent<Canvas>();
            if (layoutCanvas != null) displayParent = layoutCanvas.transform;
        }
        if (displayParent == null)
        {
            if (canvas == null)
            {
                canvas = RuntimeUI.CreateCanvas("FrontEndCanvas", 10);
                canvas.transform.SetParent(transform, false);
            }
            displayParent = canvas.transform;
        }

        Text note = RuntimeUI.CreateLabel(displayParent, message, 26,
            Vector2.zero, new Vector2(1400f, 44f));
        RectTransform noteRect = note.rectTransform;
        noteRect.anchorMin = new Vector2(0.5f, 0f);
        noteRect.anchorMax = new Vector2(0.5f, 0f);
        noteRect.pivot = new Vector2(0.5f, 0f);
        noteRect.anchoredPosition = new Vector2(0f, 24f);
        note.color = new Color(1f, 1f, 1f, 0.85f);

        yield return new WaitForSeconds(graphicsNoteSeconds);

        // Fades over one second from alpha 0.85; after 0.5 s it is at 0.425. The null check covers
        // a note destroyed with its canvas by a plain-menu rebuild.
        float fade = 1f;
        while (fade > 0f && note != null)
        {
            fade -= Time.deltaTime;
            note.color = new Color(1f, 1f, 1f, 0.85f * Mathf.Clamp01(fade));
            yield return null;
        }
        if (note != null) Destroy(note.gameObject);
    }

    private void AttachNavigation()
    {
        // Attached only once, and only once a panel exists to navigate.
        if (navigation != null || mainPanel == null) return;
        navigation = MenuNavigation.Attach(gameObject, mainPanel, firstButton, null);
    }

    private void BuildMenu()
    {
        // The dressed menu needs a bespoke scene. A project that has not been dressed yet still gets a
        // working menu rather than an empty scene.
        if (layout != null)
        {
            WireDressedMenu();
            return;
        }
        BuildPlainMenu();
    }

    /// <summary>
    /// Wires the menu laid out in the scene. No Text/Button components are created
    /// at runtime; buttons only get their callbacks and localised captions.
    /// </summary>
    private void WireDressedMenu()
    {
        mainPanel = layout.buttonColumn;

        if (layout.versionText != null) layout.versionText.text = version;

        bool hasSave = SaveManager.AnySaveExists();
        firstButton = null;
        activeButtons.Clear();

        WireButton(layout.continueButton, hasSave, OnClick_Continue, "menu.continue");
        WireButton(layout.newGameButton, true, OnClick_NewGame, "menu.newGame");
        WireButton(layout.loadButton, hasSave, OnClick_Load, "menu.load");
        WireButton(layout.optionsButton, true, OnClick_Options, "menu.options");
        WireButton(layout.quitButton, PlatformCapabilities.HasQuitButton, OnClick_Quit, "menu.quit");

        if (layout.titleText != null) LocalizedText.Attach(layout.titleText, "menu.title");

        // Inside the menu's own layout, but not inside the column it hangs off.
        AddOtherGamePromo(layout.transform, MenuColumnIsOnTheRight());

        RuntimeUI.LinkVerticalNavigation(activeButtons);
        // navigation is still null on the first build, because BuildMenu runs before
        // AttachNavigation, which takes firstButton itself. Later rebuilds refresh the selection
        // here.
        if (navigation != null) navigation.SetFirstSelected(firstButton);
    }

    /// <summary>
    /// Hangs the "other game" picture off the corner of the window, outside every column, on the opposite side
    /// to the main menu. Shared so the dressed and the plain build put it in exactly the same place.
    /// </summary>
    private void AddOtherGamePromo(Transform fullScreenParent, bool onLeft)
    {
        if (otherGamePromo == null)
        {
            otherGamePromo = OtherGamePromo.Create(fullScreenParent, onLeft);
        }
        // The promo is created once and reused, but activeButtons was cleared, so it is added
        // again on every build.
        if (otherGamePromo != null) activeButtons.Add(otherGamePromo);
    }

    /// <summary>
    /// The promo takes the same corner the menu does not, whichever side that turns out to be. Asked of the
    /// menu column rather than guessed, so a moved or resized column cannot put the two on the same corner.
    /// </summary>
    private bool MenuColumnIsOnTheRight()
    {
        // Positive local x means the column sits right of the layout's pivot. The result is passed
        // as onLeft, so a right-hand column puts the promo on the left.
        return layout.transform.InverseTransformPoint(layout.buttonColumn.position).x > 0f;
    }

    private void WireButton(Button button, bool available, UnityAction onClick, string textKey)
    {
        if (button == null) return;
        button.gameObject.SetActive(available);
        // Menus are rewired on every return from a submenu, so old listeners must go or each click
        // would fire once per rebuild.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onClick);

        Text label = button.GetComponentInChildren<Text>(true);
        if (label != null) LocalizedText.Attach(label, textKey);

        // Hidden buttons still get their callback and caption, but stay out of the navigation list
        // so selection never lands on them.
        if (!available) return;
        activeButtons.Add(button);
        if (firstButton == null) firstButton = button;
    }

    private void BuildPlainMenu()
    {
        if (canvas != null)
        {
            Destroy(canvas.gameObject);
            otherGamePromo = null;   // it hung off the old panel, so it goes with it
        }

        canvas = RuntimeUI.CreateCanvas("FrontEndCanvas", 10);
        canvas.transform.SetParent(transform, false);

        mainPanel = RuntimeUI.CreatePanel(canvas.transform, "MainMenu");
        RuntimeUI.CreateLabel(mainPanel, GameText.Get("menu.title"), 72, new Vector2(0f, 320f), new Vector2(1000f, 120f));
        RuntimeUI.CreateLabel(mainPanel, version, 20, new Vector2(0f, -500f), new Vector2(400f, 40f)).color = new Color(1f, 1f, 1f, 0.4f);

        Vector2 buttonSize = new Vector2(430f, 70f);
        // Rows step down 90 from y = 100; with all five buttons they sit at 100, 10, -80, -170 and
        // -260.
        float y = 100f;

        firstButton = null;
        activeButtons.Clear();

        if (SaveManager.AnySaveExists())
        {
            AddPlainButton(GameText.Get("menu.continue"), new Vector2(0f, y), buttonSize, OnClick_Continue);
            y -= 90f;
        }

        AddPlainButton(GameText.Get("menu.newGame"), new Vector2(0f, y), buttonSize, OnClick_NewGame);
        y -= 90f;

        if (SaveManager.AnySaveExists())
        {
            AddPlainButton(GameText.Get("menu.load"), new Vector2(0f, y), buttonSize, OnClick_Load);
            y -= 90f;
        }

        AddPlainButton(GameText.Get("menu.options"), new Vector2(0f, y), buttonSize, OnClick_Options);
        y -= 90f;

        if (PlatformCapabilities.HasQuitButton)
        {
            AddPlainButton(GameText.Get("menu.quit"), new Vector2(0f, y), buttonSize, OnClick_Quit);
        }

        // The plain menu always puts the promo on the right.
        AddOtherGamePromo(mainPanel, false);

        RuntimeUI.LinkVerticalNavigation(activeButtons);
        if (navigation != null) navigation.SetFirstSelected(firstButton);
    }

    private void AddPlainButton(string label, Vector2 anchoredPosition, Vector2 size, UnityAction onClick)
    {
        Button button = RuntimeUI.CreateButton(mainPanel, label, anchoredPosition, size, onClick);
        activeButtons.Add(button);
        if (firstButton == null) firstButton = button;
    }

    private void SetMainMenuVisible(bool visible)
    {
        if (layout != null && layout.mainGroup != null)
        {
            layout.mainGroup.SetActive(visible);
        }
        else if (mainPanel != null)
        {
            mainPanel.gameObject.SetActive(visible);
        }
        // Parked outside mainGroup so the picture survives this, so it has to be hidden with it; otherwise
        // the Options, Load and New Game submenus are drawn over the top of it.
        if (otherGamePromo != null) otherGamePromo.gameObject.SetActive(visible);
    }

    private void OnClick_Options()
    {
        SetMainMenuVisible(false);
        // Opened from the title screen without pausing time.
        optionsMenu.Show(12, ReturnToMainMenu);
    }

    // ------------------------------------------------------------------ buttons

    private void OnClick_Continue()
    {
        if (!SaveManager.AnySaveExists()) return;

        int slot = SaveManager.GetLastSelectedSlot();
        if (!SaveManager.SlotExists(slot))
        {
            // The remembered slot is gone; fall back to the first listed one.
            slot = SaveManager.GetAllSummaries()[0].index;
        }

        if (!SaveManager.Load(slot))
        {
            // The slot exists but will not read. Say so, and let the player pick a slot.
            SetMainMenuVisible(false);
            loadMenu.ShowLoadError(this);
            return;
        }

        StartGame();
    }

    private void OnClick_NewGame()
    {
        SaveManager.CreateNewSlotAndSelect();
        StartGame();
    }

    private void OnClick_Load()
    {
        SetMainMenuVisible(false);
        loadMenu.Show(this);
    }

    private void OnClick_Quit()
    {
        // Checked again here as well as when building, so the callback does nothing on platforms
        // without a quit button.
        if (!PlatformCapabilities.HasQuitButton) return;
        Application.Quit();
    }

    public void ReturnToMainMenu()
    {
        SetMainMenuVisible(true);
        // Rebuilt rather than just shown, so Continue and Load reflect saves added or removed in a
        // submenu.
        BuildMenu();
    }

    public void StartGame()
    {
        // isLeaving is never cleared here, so double clicks or Continue followed by New Game start
        // only one load.
        if (isLeaving) return;
        isLeaving = true;
        StartCoroutine(FadeOutAndLoad());
    }

    private System.Collections.IEnumerator FadeOutAndLoad()
    {
        string targetScene = SaveManager.currentSlot.gameSceneName;
        // An empty or unbuildable scene name in the slot falls back to defaultGameScene.
        if (string.IsNullOrEmpty(targetScene) || !Application.CanStreamedLevelBeLoaded(targetScene))
        {
            targetScene = defaultGameScene;
        }

        // Loading starts before the fade with activation held back, so the scene loads while the
        // screen darkens and cannot switch in over a half-faded menu.
        AsyncOperation async = SceneManager.LoadSceneAsync(targetScene);
        async.allowSceneActivation = false;

        // Fade the menu's music away before the screen goes black rather than cutting off to the start of the game scene's own.
        if (UnwiseAudioManager.instance != null)
            UnwiseAudioManager.FadeOutAllBuses(audioFadeOutDuration, 0f, -80f);

        yield return ScreenFader.Instance.FadeToBlack(fadeOutDuration);
        // Released only once the screen is fully black, so the swap to the game scene is never
        // seen.
        async.allowSceneActivation = true;
    }
}
