using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Options screen with up to four tabs (Game, Display, Controls, Audio). Each tab rebuilds its settings
// inside a content panel; closing the menu saves PlayerPrefs.
public class OptionsMenu : MonoBehaviour
{
    /// <summary>
    /// Stays true while the key-binding panel is up, since the canvas is only deactivated then, not
    /// destroyed.
    /// </summary>
    public bool IsOpen => canvas != null;

    /// <summary>
    /// Tabs is static, so it is already initialised here. Both layouts list Game first, so a fresh
    /// menu opens on the Game tab; reopening keeps the last tab shown.
    /// </summary>
    private Tab currentTab = Tabs[0];
    private Canvas canvas;
    private RectTransform panel;
    private RectTransform tabContent;
    private System.Action onClose;
    private int sortingOrder;
    private bool showHints;
    private bool rebuildingForLanguage;  // Language changed while open: rebuild so every label retranslates.

    // Shared grid for settings rows: the first row sits just below the tab-header row and the
    // rest stack downward.
    private const float FirstRowY = 232f;
    /// <summary>
    /// With TabRowY 318, the first row sits 86 below the tab buttons and rows then fall at 232,
    /// 180, 128, 76, 24.
    /// </summary>
    private const float RowPitch = 52f;
    private const float TabRowY = 318f;

    private readonly List<UnityEngine.UI.Button> tabButtons = new List<UnityEngine.UI.Button>();
    private readonly List<UnityEngine.UI.Image> tabUnderlines = new List<UnityEngine.UI.Image>();

    // The controls of the tab on screen, in layout order. Gamepad up/down walks this list.
    private readonly List<UnityEngine.UI.Selectable> tabControls = new List<UnityEngine.UI.Selectable>();

    // Tab headers are themselves stops in gamepad navigation. Selecting a tab header shows its
    // contents.
    private class TabHeader : MonoBehaviour, ISelectHandler
    {
        public OptionsMenu owner;
        public Tab tab;

        /// <summary>
        /// Fires for gamepad focus as well as for clicks, so moving focus onto a header switches
        /// the tab.
        /// </summary>
        public void OnSelect(BaseEventData eventData) => owner.OnTabHeaderSelected(tab);
    }

    // Platforms without desktop display options leave out the Display tab.
    private static readonly Tab[] Tabs = PlatformCapabilities.HasDesktopDisplayOptions
        ? new[] { Tab.Game, Tab.Display, Tab.Controls, Tab.Audio }
        : new[] { Tab.Game, Tab.Controls, Tab.Audio };
    private UnityEngine.UI.Button backButton;
    private MenuDropdown languageDropdown;
    private UnityEngine.UI.Button keyBindingsButton;
    private KeyBindingsMenu keyBindingsMenu;

    public void Show(int sortingOrder, System.Action onCloseCallback, bool showHints = true)
    {
        onClose = onCloseCallback;
        this.sortingOrder = sortingOrder;
        this.showHints = showHints;
        Build();
        GameLanguage.Changed += OnLanguageChanged;
    }
    private void Build()
    {
        canvas = RuntimeUI.CreateCanvas("OptionsCanvas", sortingOrder);
        canvas.transform.SetParent(transform, false);
        panel = RuntimeUI.CreatePanel(canvas.transform, "Options");
        panel.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.88f);
        RuntimeUI.CreateCard(panel, new Vector2(940f, 976f), new Vector2(0f, -18f), new Color(0.06f, 0.05f, 0.04f, 0.75f));
        RuntimeUI.CreateLabel(panel, GameText.Get("options.title"), 48, new Vector2(0f, 412f), new Vector2(600f, 80f));

        BuildTabRow();

        backButton = RuntimeUI.CreateButton(panel, GameText.Get("menu.back"), new Vector2(0f, -432f), new Vector2(360f, 64f), Close);

        if (showHints)
        {
            MenuHintBar.Create(canvas.transform,
                (HudAction.MenuNavigate, GameText.Get("hint.navigate")),
                (HudAction.MenuTabs, GameText.Get("hint.tabs")),
                (HudAction.MenuSelect, GameText.Get("hint.select")),
                (HudAction.MenuBack, GameText.Get("hint.back")));
        }

        // Must run after the tab row and Back exist, because LinkNavigation wires both of them.
        ShowTab(currentTab);

        // Navigation starts on the first setting of the tab (or its header when it has none),
        // with Close as the back action.
        MenuNavigation.Attach(canvas.gameObject, panel, tabControls.Count > 0 ? tabControls[0] : tabButtons[0], Close);
    }

    // Header row: one tab button per tab side by side. The selected tab gets an underline.
    private void BuildTabRow()
    {
        tabButtons.Clear();
        tabUnderlines.Clear();
        float tabWidth = 200f;
        float spacing = 12f;
        // Centres the row. Four tabs give -318, -106, 106, 318; three give -212, 0, 212.
        float startX = -((Tabs.Length - 1) * (tabWidth + spacing)) * 0.5f;
        for (int index = 0; index < Tabs.Length; index++)
        {
            Tab tab = Tabs[index];
            float x = startX + index * (tabWidth + spacing);
            // tab is a fresh local on each pass, so each button's lambda keeps its own tab.
            var button = RuntimeUI.CreateButton(panel, TabName(tab), new Vector2(x, TabRowY), new Vector2(tabWidth, 56f), () => ShowTab(tab));
            tabButtons.Add(button);

            var header = button.gameObject.AddComponent<TabHeader>();
            header.owner = this;
            header.tab = tab;

            var underline = new GameObject("Underline").AddComponent<RectTransform>();
            underline.SetParent(panel, false);
            underline.anchoredPosition = new Vector2(x, TabRowY - 36f);
            underline.sizeDelta = new Vector2(tabWidth * 0.55f, 5f);
            var image = underline.gameObject.AddComponent<Image>();
            image.color = RuntimeUI.PlaqueTextColor;
            // Keeps the underline from swallowing clicks meant for the tab button it sits under.
            image.raycastTarget = false;
            tabUnderlines.Add(image);
        }
    }

    private static string TabName(Tab tab) => tab switch
    {
        Tab.Display => GameText.Get("options.tab.display"),
        Tab.Controls => GameText.Get("options.tab.controls"),
        Tab.Audio => GameText.Get("options.tab.audio"),
        _ => GameText.Get("options.tab.game")
    };

    private void ShowTab(Tab tab)
    {
        // Guards against a tab button or header event arriving after the menu has closed.
        if (canvas == null) return;
        currentTab = tab;
        // Any open dropdown is closed before the content it may belong to is destroyed.
        MenuDropdown.CloseOpen();
        if (tabContent != null) Destroy(tabContent.gameObject);
        tabContent = RuntimeUI.CreatePanel(panel, "Tab_" + tab.ToString());
        tabControls.Clear();
        // Only the Game tab sets this again, so it is null whenever the language row is not on
        // screen.
        languageDropdown = null;

        float y = FirstRowY;
        switch (tab)
        {
            case Tab.Display: BuildDisplayTab(ref y); break;
            case Tab.Controls: BuildControlsTab(ref y); break;
            case Tab.Audio: BuildAudioTab(ref y); break;
            default: BuildGameTab(ref y); break;
        }

        // The underlines were built in the same loop as Tabs, so the indices match.
        for (int index = 0; index < tabUnderlines.Count; index++)
            tabUnderlines[index].enabled = Tabs[index] == tab;
        LinkNavigation();
    }

    private void BuildDisplayTab(ref float y)
    {
        AddRow(CreateResolutionRow(NextRow(ref y)));
        AddRow(CreateQualityRow(NextRow(ref y)));
        AddRow(RuntimeUI.CreateToggle(tabContent, GameText.Get("options.fullscreen"), NextRow(ref y), GameOptions.Fullscreen, value => GameOptions.Fullscreen = value));
        AddRow(RuntimeUI.CreateToggle(tabContent, GameText.Get("options.vsync"), NextRow(ref y), GameOptions.VSync, value => GameOptions.VSync = value));
        AddRow(RuntimeUI.CreateToggle(tabContent, GameText.Get("options.motionBlur"), NextRow(ref y), GameOptions.MotionBlur, value => GameOptions.MotionBlur = value));
    }

    private void BuildControlsTab(ref float y)
    {
        if (!PlatformCapabilities.IsConsole)
        {
            AddRow(RuntimeUI.CreateSlider(tabContent, GameText.Get("options.mouseSensitivity"), NextRow(ref y), 0.02f, 0.4f, GameOptions.MouseSensitivity, value => GameOptions.MouseSensitivity = value));
        }
        AddRow(RuntimeUI.CreateSlider(tabContent, GameText.Get("options.gamepadSensitivity"), NextRow(ref y), 0.25f, 2.5f, GameOptions.GamepadSensitivity, value => GameOptions.GamepadSensitivity = value));
        AddRow(RuntimeUI.CreateToggle(tabContent, GameText.Get("options.invertY"), NextRow(ref y), GameOptions.InvertY, value => GameOptions.InvertY = value));

        // Key rebinding is not offered on consoles.
        if (!PlatformCapabilities.IsConsole)
        {
            // Adds extra space to set the button apart from the settings rows above it.
            y -= 18f;
            keyBindingsButton = RuntimeUI.CreateButton(tabContent, GameText.Get("options.keyBindings"), NextRow(ref y), new Vector2(360f, 56f), OpenKeyBindings);
            AddRow(keyBindingsButton);
        }
    }

    // Hides this panel and shows the key-binding panel; returning from it rebuilds this menu.
    private void OpenKeyBindings()
    {
        if (GameInputs.Instance == null) return;
        if (keyBindingsMenu == null) keyBindingsMenu = gameObject.AddComponent<KeyBindingsMenu>();
        // The canvas is deactivated, not destroyed, and Update skips tab input while it is hidden.
        canvas.gameObject.SetActive(false);
        keyBindingsMenu.Show(sortingOrder, ReturnFromKeyBindings, showHints);
    }

    private void ReturnFromKeyBindings()
    {
        if (canvas == null) return;
        // currentTab survives the rebuild, so the menu comes back on the Controls tab.
        Destroy(canvas.gameObject);
        canvas = null;
        Build();
        // keyBindingsButton now refers to the rebuilt Controls tab, so gamepad focus lands back on
        // it.
        if (keyBindingsButton != null && EventSystem.current != null && GameInputs.IsUsingGamepad)
            EventSystem.current.SetSelectedGameObject(keyBindingsButton.gameObject);
    }

    private void BuildAudioTab(ref float y)
    {
        AddRow(RuntimeUI.CreateSlider(tabContent, GameText.Get("options.masterVolume"), NextRow(ref y), 0f, 1f, GameOptions.MasterVolume, value => GameOptions.MasterVolume = value));
        AddRow(RuntimeUI.CreateSlider(tabContent, GameText.Get("options.musicVolume"), NextRow(ref y), 0f, 1f, GameOptions.MusicVolume, value => GameOptions.MusicVolume = value));
        AddRow(RuntimeUI.CreateSlider(tabContent, GameText.Get("options.sfxVolume"), NextRow(ref y), 0f, 1f, GameOptions.SfxVolume, value => GameOptions.SfxVolume = value));
        AddRow(RuntimeUI.CreateSlider(tabContent, GameText.Get("options.ambienceVolume"), NextRow(ref y), 0f, 1f, GameOptions.AmbienceVolume, value => GameOptions.AmbienceVolume = value));
        AddRow(RuntimeUI.CreateToggle(tabContent, GameText.Get("options.subtitles"), NextRow(ref y), GameOptions.Subtitles, value => GameOptions.Subtitles = value));
    }

    private void BuildGameTab(ref float y)
    {
        languageDropdown = CreateLanguageRow(NextRow(ref y));
        AddRow(languageDropdown);
        AddRow(RuntimeUI.CreateToggle(tabContent, GameText.Get("options.showTimer"), NextRow(ref y), GameOptions.ShowRunTime, value => GameOptions.ShowRunTime = value));
        AddRow(CreateWrongBasketAlertsRow(NextRow(ref y)));
    }

    // Grid position for the next row; each call advances one pitch down the tab.
    private static Vector2 NextRow(ref float y)
    {
        // For example, y = 232 returns (0, 232) and leaves y at 180.
        var position = new Vector2(0f, y);
        y -= RowPitch;
        return position;
    }

    private void AddRow(Selectable control) => tabControls.Add(control);

    // Row navigation: the tab buttons form the top row, every setting is a row of its own, and
    // the back button is the last row.
    private void LinkNavigation()
    {
        var rows = new List<Selectable[]> { tabButtons.ToArray() };
        foreach (var control in tabControls) rows.Add(new Selectable[] { control });
        rows.Add(new Selectable[] { backButton });
        RuntimeUI.LinkGridNavigation(rows);

        // Up from the first setting returns to the current tab's header; down from Back does too.
        var currentTabButton = tabButtons[System.Array.IndexOf(Tabs, currentTab)];
        // With no settings, Back is the first row under the headers and takes the up link.
        var firstControl = tabControls.Count > 0 ? tabControls[0] : (Selectable)backButton;
        var firstNav = firstControl.navigation;
        firstNav.selectOnUp = currentTabButton;
        firstControl.navigation = firstNav;
        var backNav = backButton.navigation;
        backNav.selectOnDown = currentTabButton;
        backButton.navigation = backNav;
    }

    // The previous/next tab inputs switch tabs, unless a dropdown is open or this panel is hidden.
    private void Update()
    {
        // Holding off while a dropdown is open stops the tab inputs from rebuilding the content
        // beneath it.
        if (canvas == null || GameInputs.Instance == null || MenuDropdown.AnyOpen) return;
        if (!canvas.gameObject.activeSelf) return;
        if (GameInputs.Instance.MenuTabPrevPressed) StepTab(-1);
        else if (GameInputs.Instance.MenuTabNextPressed) StepTab(1);
    }

    private void StepTab(int direction)
    {
        // Adding Tabs.Length keeps the operand non-negative, since C# % keeps the sign. For
        // example, index 0 stepping -1 with four tabs gives (0 - 1 + 4) % 4 = 3.
        int index = (System.Array.IndexOf(Tabs, currentTab) + direction + Tabs.Length) % Tabs.Length;

        // With a gamepad, focus stays on the tab header if it was on one; otherwise it moves to
        // the first control of the new tab.
        bool focusedOnTabHeader = EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null
            && EventSystem.current.currentSelectedGameObject.GetComponent<TabHeader>() != null;

        ShowTab(Tabs[index]);
        MenuSounds.PlayPress();

        if (EventSystem.current != null && GameInputs.IsUsingGamepad)
        {
            GameObject next = focusedOnTabHeader || tabControls.Count == 0
                ? tabButtons[index].gameObject
                : tabControls[0].gameObject;
            EventSystem.current.SetSelectedGameObject(next);
        }
    }

    // Selecting a tab header shows its tab, unless it is already showing.
    private void OnTabHeaderSelected(Tab tab)
    {
        // Focus returns to the current header when moving up from the first setting. Rebuilding
        // then would destroy the controls being navigated.
        if (tab != currentTab) ShowTab(tab);
    }

    private UnityEngine.UI.Selectable CreateResolutionRow(Vector2 anchoredPosition)
    {
        var sizes = GameOptions.AvailableResolutions();
        var labels = new List<string>();
        foreach (var size in sizes) labels.Add(size.x + " x " + size.y);

        // IndexOf gives -1 when the stored resolution is not listed, and the clamp below then
        // shows the first entry.
        int current = sizes.IndexOf(GameOptions.Resolution);
        return RuntimeUI.CreateDropdown(tabContent, GameText.Get("options.resolution"), anchoredPosition, labels, Mathf.Max(0, current),
            index => GameOptions.Resolution = sizes[index]);
    }

    private UnityEngine.UI.Selectable CreateQualityRow(Vector2 anchoredPosition)
    {
        var labels = new List<string>(GameOptions.QualityLevelNames());
        return RuntimeUI.CreateDropdown(tabContent, GameText.Get("options.quality"), anchoredPosition, labels, GameOptions.QualityLevel,
            index => GameOptions.QualityLevel = index);
    }

    private UnityEngine.UI.Selectable CreateWrongBasketAlertsRow(Vector2 anchoredPosition)
    {
        var labels = new List<string>(GameOptions.WrongBasketAlertsNames());
        return RuntimeUI.CreateDropdown(tabContent, GameText.Get("options.wrongBasketAlerts"), anchoredPosition, labels, GameOptions.WrongBasketAlerts,
            index => GameOptions.WrongBasketAlerts = index);
    }

    // Language choices are each language named in that language, drawn in the font that
    // language needs.
    private MenuDropdown CreateLanguageRow(Vector2 anchoredPosition)
    {
        var labels = new List<string>();
        var fonts = new List<Font>();
        foreach (var info in GameLanguage.All)
        {
            labels.Add(info.nativeName);
            fonts.Add(GameFonts.ForLanguage(info.code));
        }
        int current = GameLanguage.IndexOf(GameLanguage.Current);
        return RuntimeUI.CreateDropdown(tabContent, GameText.Get("options.language"), anchoredPosition, labels, current,
            index => GameLanguage.SetOverride(GameLanguage.All[index].code), fonts);
    }

    // Rebuilding instead of restyling keeps every label in the new language without hunting
    // down each one.
    private void OnLanguageChanged()
    {
        // Ignores a Changed raised again during the rebuild, so Build never runs inside itself.
        if (canvas == null || rebuildingForLanguage) return;
        rebuildingForLanguage = true;

        Destroy(canvas.gameObject);
        canvas = null;
        // Remove the old navigation component so the rebuilt menu attaches a fresh one.
        var navigation = GetComponent<MenuNavigation>();
        if (navigation != null) Destroy(navigation);

        Build();

        // Put gamepad users back on the language control.
        if (languageDropdown != null && EventSystem.current != null && GameInputs.IsUsingGamepad)
            EventSystem.current.SetSelectedGameObject(languageDropdown.gameObject);

        rebuildingForLanguage = false;
    }

    public void Close()
    {
        // Unsubscribes first so a later language change cannot rebuild a menu that is closing.
        GameLanguage.Changed -= OnLanguageChanged;
        PlayerPrefs.Save();
        FinishClose();
    }

    private void FinishClose()
    {
        if (canvas != null)
        {
            Destroy(canvas.gameObject);
            canvas = null;
        }
        // Runs even when the canvas was already gone.
        onClose?.Invoke();
    }

    /// <summary>
    /// Covers destruction without Close. Removing a handler that is not subscribed does nothing.
    /// </summary>
    private void OnDestroy() => GameLanguage.Changed -= OnLanguageChanged;

    /// <summary>
    /// The declaration order is not the display order, which comes from Tabs. Unmatched switch
    /// cases fall back to Game.
    /// </summary>
    private enum Tab
    {
        Display,
        Controls,
        Audio,
        Game
    }
}
