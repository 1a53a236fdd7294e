/*
 * Runs a play session from scene start until it leaves for the front end. Start keeps the screen
 * black and waits for the save system. If no slot is selected, it creates or loads one. It then
 * applies the slot to the scene and plays a door arrival, a hold or a fade before it sets
 * startupReady, and Update does nothing until that flag is set. After that, Update handles the
 * pause key, the photo shortcut, cursor relocking and the autosave timer. It stands aside while
 * the pause menu, the options menu or any overlay counted by BeginOverlay/EndOverlay is open.
 * Saves go through SaveManager.SaveAsync, and a failed save opens an overlay that freezes time and
 * restores the earlier state when it closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// Coordinates the whole run of the game: pausing, the pause menu, cursor locking and
// scene flow.
public class GameFlow : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the GameFlow that woke most recently.
    /// </summary>
    public static GameFlow instance;
    public bool IsPaused { get { return isPaused; } }
    public bool StartupReady { get { return startupReady; } }
    /// <summary>
    /// Also true while the save-failure overlay exists, even though that overlay never sets
    /// isPaused.
    /// </summary>
    public bool RequiresPausedClock { get { return isPaused || saveFailureCanvas != null; } }
    public bool IsOverlayOpen { get { return overlayCount > 0; } }
    public bool SavingSuspended { get; private set; }
    /// <summary>
    /// Frame number recorded by EndOverlay and LockCursor; it stays -1 until either has run.
    /// </summary>
    public int InputResumedFrame { get; private set; } = -1;

    // Stops all saving for the rest of this session.
    public void SuspendSaving()
    {
        // Nothing in this class clears it again; SaveGame, SaveAndQuitToMenu and OnApplicationQuit
        // all check it before writing.
        SavingSuspended = true;
    }

    /// <summary>
    /// Acts only when Application.isEditor is true, and then forces both the intro and the door
    /// arrival.
    /// </summary>
    [Tooltip("Play the letter intro on every entry, not just a slot's first. For tuning it in the editor.")]
    public bool alwaysPlayIntro;
    /// <summary>
    /// StartIntro writes this key into the slot's customKeys, and its presence makes
    /// ShouldPlayIntro return false on later entries.
    /// </summary>
    const string IntroSeenKey = "introSeen";

    public string frontEndSceneName = "FrontEnd";
    /// <summary>
    /// TickAutosave measures this in scaled time and Update skips it while any menu or overlay is
    /// open, so with 60 a save comes after about 60 seconds of free play.
    /// </summary>
    public float autosaveIntervalSeconds = 60f;
    public float fadeInDuration = 0.75f;

    /// <summary>
    /// Set by Start when no slot was selected; it turns off the intro and the door arrival, except
    /// when alwaysPlayIntro applies in the editor.
    /// </summary>
    bool enteredWithoutFrontEnd;
    /// <summary>
    /// Stays true unless ApplySaveState teleports the player to a saved position;
    /// ShouldArriveThroughDoor reads it.
    /// </summary>
    bool startedAtAuthoredPosition = true;
    bool isPaused;
    bool startupReady;
    IntroSequence intro;
    bool isQuittingToMenu;
    float autosaveTimer;
    Canvas pauseCanvas;
    /// <summary>
    /// This label is destroyed along with the pause canvas. Unity's null comparison treats a
    /// destroyed object as null, so the checks on it skip a stale label.
    /// </summary>
    Text pauseSaveStatus;
    /// <summary>
    /// Non-null exactly while the save-failure overlay is open; ShowSaveFailure uses it to refuse a
    /// second overlay.
    /// </summary>
    Canvas saveFailureCanvas;
    OptionsMenu optionsMenu;
    // Open overlays that take the player's input.
    int overlayCount;
    public bool ControlsLocked
    {
        // The pause menu alone does not lock controls, because isPaused is not part of this test;
        // Update returns early while it is open anyway.
        get { return !startupReady || (intro != null && intro.IsPlaying) || overlayCount > 0; }
    }

    public void BeginOverlay()
    {
        // Overlays may nest. For example, with two open the count is 2, and closing one leaves 1,
        // so controls stay locked.
        overlayCount++;
    }

    public void EndOverlay()
    {
        // Clamped at zero so that an unmatched EndOverlay cannot leave a negative count that a
        // later BeginOverlay would fail to lift above zero.
        overlayCount = Mathf.Max(0, overlayCount - 1);
        InputResumedFrame = Time.frameCount;
    }

    void Awake()
    {
        instance = this;
    }

    IEnumerator Start()
    {
        // The screen stays black until the save system is ready and the scene is set up.
        ScreenFader.Instance.SetBlackInstant();
        // Input and the event system are created before the wait, so they exist even if startup
        // ends early.
        GameInputs.EnsureExists();
        RuntimeUI.EnsureEventSystem();
        yield return SaveStartup.WaitUntilReady();

        // Added only after the wait; this is safe because Update returns before reading
        // optionsMenu until startupReady is set.
        optionsMenu = gameObject.AddComponent<OptionsMenu>();
        EnsureLaunchSystems();

        if (SaveManager.currentSlot == null)
        {
            // Started the game scene directly, rather than through the front end.
            enteredWithoutFrontEnd = true;
            if (!SaveManager.AnySaveExists())
            {
                SaveManager.CreateNewSlotAndSelect();
            }
            else if (!SaveManager.Load(SaveManager.SlotExists(SaveManager.GetLastSelectedSlot())
                ? SaveManager.GetLastSelectedSlot()
                : SaveManager.GetAllSummaries()[0].index))
            {
                // The loaded slot is the last selected one if it still exists, otherwise the first
                // summary. If loading fails, the session leaves for the front end and startupReady
                // is never set.
                QuitToMenuWithoutSaving();
                yield break;
            }
        }

        // Decide once, before the save state can teleport the player away from the spot
        // they opted to play from.
        bool playIntro = ShouldPlayIntro();
        // The intro decision also serves as the stay-at-the-authored-spot flag, so when the intro
        // plays, the saved position is not applied.
        ApplySaveState(playIntro);

        LockCursor();
        // Black again before the arrival, so the first frame shown is a finished one.
        ScreenFader.Instance.SetBlackInstant();
        // EnsureLaunchSystems has already added an ArrivalSequence, so arrival is not null here.
        ArrivalSequence arrival = GetComponent<ArrivalSequence>();
        // The three branches are: door arrival; a resumed slot from the front end, which holds
        // while the scene settles; and a direct entry, which waits one frame and fades in.
        if (ShouldArriveThroughDoor())
        {
            yield return arrival.Play();
        }
        else if (!enteredWithoutFrontEnd)
        {
            yield return arrival.HoldWhileSceneSettles();
        }
        else
        {
            yield return null;
            yield return ScreenFader.Instance.FadeToClear(fadeInDuration);
        }
        if (playIntro)
        {
            // Begins only after the arrival or fade has finished, so the intro starts on a clear
            // screen.
            StartIntro();
        }
        // Set last, so Update and ControlsLocked keep everything locked through the whole startup.
        startupReady = true;
    }

    bool ShouldArriveThroughDoor()
    {
        if (alwaysPlayIntro && Application.isEditor)
        {
            return true;
        }
        // Pressing Play inside the editor almost always follows making a change, so it
        // resumes exactly where the saved slot was left rather than through the arrival.
        if (enteredWithoutFrontEnd)
        {
            return false;
        }
        // From the front end, the door arrival plays whenever the player was not teleported, for
        // example on a new slot with no saved transform, or when the position was saved in another
        // scene.
        return startedAtAuthoredPosition;
    }

    bool ShouldPlayIntro()
    {
        if (alwaysPlayIntro && Application.isEditor)
        {
            return true;
        }
        // Started the scene directly, skipping the front end, so the intro is left out.
        if (enteredWithoutFrontEnd)
        {
            return false;
        }
        SaveSlot slot = SaveManager.currentSlot;
        if (slot == null)
        {
            return false;
        }
        // A saved position means this game is being resumed, so the story is already in hand.
        if (slot.hasSavedPlayerTransform)
        {
            return false;
        }
        // The intro plays only for a slot that has no saved position and no IntroSeenKey.
        return !slot.customKeys.ContainsKey(IntroSeenKey);
    }

    void StartIntro()
    {
        // Marked before the intro begins, so the next save records it even if the player leaves
        // during the intro.
        SaveManager.currentSlot.customKeys[IntroSeenKey] = "1";
        GameProgress.MarkNoteRead("niece");

        intro = gameObject.AddComponent<IntroSequence>();
        intro.Begin();
    }

    // The intro has finished talking, so the player gets her guidance straight away.
    public void PlayOpeningGuidance()
    {
        StartCoroutine(OpeningGuidance());
    }

    IEnumerator OpeningGuidance()
    {
        // PlayLine may return null, in which case there is nothing to play or track.
        AudioSource voice = Subtitles.PlayLine("Audio/CheckMap", "UI", "subtitle.checkMap");
        if (voice == null)
        {
            yield break;
        }
        // It plays out rather than being cut off after a few seconds.
        Destroy(voice.GetComponent<DestroyAfterTime>());
        // The line is held while the game is paused and carries on once it resumes.
        float remaining = voice.clip.length + 0.5f;
        bool paused = false;
        // Time.deltaTime is 0 while timeScale is 0, so remaining only shrinks in unpaused time; a
        // 4 second clip lasts 4.5 seconds of play. Pause and UnPause are called only when the
        // state changes, and the loop also ends if the voice object is destroyed elsewhere.
        while (voice != null && remaining > 0f)
        {
            bool holdForPause = Time.timeScale == 0f;
            if (holdForPause && !paused)
            {
                voice.Pause();
            }
            else if (!holdForPause && paused)
            {
                voice.UnPause();
            }
            paused = holdForPause;
            remaining -= Time.deltaTime;
            yield return null;
        }
        if (voice != null)
        {
            // The timed destroyer was removed above, so the voice object has to be destroyed here.
            Destroy(voice.gameObject);
        }
    }

    /// <summary>
    /// Each component is added only if missing, so a copy placed on the object in the scene is kept
    /// and not duplicated.
    /// </summary>
    void EnsureLaunchSystems()
    {
        if (GetComponent<StragglerHelper>() == null)
        {
            gameObject.AddComponent<StragglerHelper>();
        }
        if (GetComponent<EndingSequence>() == null)
        {
            gameObject.AddComponent<EndingSequence>();
        }
        if (GetComponent<PhotoMode>() == null)
        {
            gameObject.AddComponent<PhotoMode>();
        }
        if (GetComponent<InteractionHighlight>() == null)
        {
            gameObject.AddComponent<InteractionHighlight>();
        }
        if (GetComponent<ArrivalSequence>() == null)
        {
            gameObject.AddComponent<ArrivalSequence>();
        }
    }

    /// <summary>
    /// Start calls this only after a slot is selected or loaded, so slot is not null.
    /// </summary>
    void ApplySaveState(bool startAtAuthoredPosition)
    {
        SaveSlot slot = SaveManager.currentSlot;
        FirstPersonController player = FindFirstObjectByType<FirstPersonController>();
        PlayerCarry carry = FindFirstObjectByType<PlayerCarry>();
        string currentScene = SceneManager.GetActiveScene().name;

        // The comparison is taken before the slot's scene name is overwritten, so a position saved
        // in a different scene is ignored.
        bool sceneMatches = slot.gameSceneName == currentScene;
        slot.gameSceneName = currentScene;
        startedAtAuthoredPosition = true;

        if (player != null && slot.hasSavedPlayerTransform && sceneMatches && !startAtAuthoredPosition)
        {
            TeleportPlayer(player, slot.playerPosition, slot.playerRotation);
            startedAtAuthoredPosition = false;
        }

        // Containers and FlowerProgress are refreshed after ApplyFrom so that they work from the
        // restored flower state.
        if (FlowerSaveSystem.instance != null)
        {
            FlowerSaveSystem.instance.ApplyFrom(slot, carry);
        }
        foreach (FlowerContainer container in FindObjectsByType<FlowerContainer>(FindObjectsSortMode.None))
        {
            container.RefreshAfterRestore();
        }
        FlowerProgress.Rescan();

        ApplyProgressState();

        // Hints for a first visit.
        if (GetComponent<FirstVisitHints>() == null)
        {
            gameObject.AddComponent<FirstVisitHints>();
        }
    }

    void ApplyProgressState()
    {
        // Inactive too, so hidden objects also pick up the saved progress.
        foreach (Interactable interactable in FindObjectsByType<Interactable>(FindObjectsInactive.Include,
                     FindObjectsSortMode.None))
        {
            interactable.RefreshFromProgress();
        }
        EndingSequence ending = GetComponent<EndingSequence>();
        if (ending != null)
        {
            ending.RefreshFromProgress();
        }
    }

    void TeleportPlayer(FirstPersonController player, Vector3 position, Quaternion rotation)
    {
        // An enabled CharacterController overrides direct transform changes, so it is switched off
        // around the move.
        CharacterController controller = player.GetComponent<CharacterController>();
        controller.enabled = false;
        player.transform.SetPositionAndRotation(position, rotation);
        controller.enabled = true;
    }

    void Update()
    {
        if (!startupReady || GameInputs.Instance == null || isQuittingToMenu)
        {
            return;
        }

        // Autosave does not tick while any of these is open, so menu time never counts toward the
        // interval.
        if (isPaused || optionsMenu.IsOpen || IsOverlayOpen)
        {
            return; // the open panel owns the keyboard while it is open
        }

        if (GameInputs.Instance.PausePressed)
        {
            Pause();
            return;
        }

        // Photo mode shortcut.
        if (GameInputs.Instance.PhotoPressed && !ControlsLocked
            && Cursor.lockState == CursorLockMode.Locked)
        {
            // This is reached only with the cursor locked and controls free. If there is no
            // PhotoMode component, the code falls through to relocking and autosave.
            PhotoMode photo = GetComponent<PhotoMode>();
            if (photo != null)
            {
                photo.Enter();
                return;
            }
        }

        RelockCursorOnInput();
        TickAutosave();
    }

    void RelockCursorOnInput()
    {
        if (Cursor.lockState == CursorLockMode.Locked)
        {
            return;
        }
        // A left click or any gamepad button takes the cursor back, and LockCursor records that
        // frame in InputResumedFrame.
        if ((Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
            || GameInputs.Instance.AnyGamepadButtonPressed)
        {
            LockCursor();
        }
    }

    void TickAutosave()
    {
        autosaveTimer += Time.deltaTime;
        if (autosaveTimer >= autosaveIntervalSeconds)
        {
            SaveGame();
        }
    }

    void SaveGame()
    {
        // Reset before the checks, so a save skipped because saving is suspended, busy or not
        // ready waits a full interval again.
        autosaveTimer = 0f;
        if (SavingSuspended)
        {
            return;
        }
        if (SaveManager.IsSaving || !SaveManager.StorageReady)
        {
            return;
        }
        if (pauseSaveStatus != null)
        {
            RuntimeUI.SetText(pauseSaveStatus, GameText.Get("pause.save") + "…");
        }
        StartCoroutine(SaveManager.SaveAsync(success =>
        {
            // The callback can arrive after this component is destroyed, for example after a scene
            // change, and the Unity null check catches that.
            if (this == null) return;
            if (success) ShowSavedToast();
            else ShowSaveFailure(ShowSavedToast);
        }));
    }

    void ShowSavedToast()
    {
        if (pauseSaveStatus != null)
        {
            RuntimeUI.SetText(pauseSaveStatus, GameText.Get("hud.saved"));
        }
        if (HudController.Instance != null)
        {
            HudController.Instance.ShowSavedToast();
        }
    }

    public void ShowSaveFailure(System.Action afterRetry = null)
    {
        if (pauseSaveStatus != null)
        {
            RuntimeUI.SetText(pauseSaveStatus, "");
        }
        // Only one overlay can exist at a time, so a second failure while it is open only clears
        // the status label, and its afterRetry is dropped.
        if (saveFailureCanvas != null)
        {
            return;
        }

        // The time scale, cursor state, UI selection and pause menu visibility are captured here
        // so that close can restore them exactly.
        float previousTimeScale = Time.timeScale;
        CursorLockMode previousCursor = Cursor.lockState;
        bool previousCursorVisible = Cursor.visible;
        GameObject previousSelection = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        bool hadPauseCanvas = pauseCanvas != null && pauseCanvas.gameObject.activeSelf;
        if (hadPauseCanvas)
        {
            pauseCanvas.gameObject.SetActive(false);
        }

        BeginOverlay();
        Time.timeScale = 0f;
        UnlockCursor();
        // Created with 100, above the 20 and 21 given to the pause, options and notes canvases.
        saveFailureCanvas = RuntimeUI.CreateCanvas("SaveFailure", 100);
        RectTransform panel = RuntimeUI.CreatePanel(saveFailureCanvas.transform, "SaveFailurePanel");
        panel.gameObject.AddComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.85f);
        RuntimeUI.CreateLabel(panel, GameText.Get("save.failed"), 36, new Vector2(0f, 100f), new Vector2(1050f, 180f));

        System.Action close = null;
        close = () =>
        {
            // Refuses to close while a save is running, so Back does nothing during a retry.
            if (SaveManager.IsSaving)
            {
                return;
            }
            Destroy(saveFailureCanvas.gameObject);
            saveFailureCanvas = null;
            // Restores the captured value: 0 if the failure came from the pause menu, 1 if it came
            // from an autosave during play.
            Time.timeScale = previousTimeScale;
            Cursor.lockState = previousCursor;
            Cursor.visible = previousCursorVisible;
            EndOverlay();
            // The pause canvas is reshown only if it still exists and was visible when the overlay
            // opened.
            if (hadPauseCanvas && pauseCanvas != null)
            {
                pauseCanvas.gameObject.SetActive(true);
            }
            if (EventSystem.current != null && previousSelection != null)
            {
                EventSystem.current.SetSelectedGameObject(previousSelection);
            }
        };
        Button retry = RuntimeUI.CreateButton(panel, GameText.Get("save.retry"), new Vector2(0f, -50f), new Vector2(440f, 64f), () =>
        {
            if (SaveManager.IsSaving)
            {
                return;
            }
            // A failed retry leaves the overlay open so the player can try again.
            StartCoroutine(SaveManager.SaveAsync(success =>
            {
                if (success && this != null)
                {
                    // The overlay closes before afterRetry runs; in the save-and-quit path,
                    // afterRetry is FinishSaveAndQuitToMenu.
                    close();
                    afterRetry?.Invoke();
                }
            }));
        });
        Button stop = RuntimeUI.CreateButton(panel, GameText.Get("menu.back"), new Vector2(0f, -130f), new Vector2(440f, 64f), () =>
        {
            // Back closes without running afterRetry, which abandons a pending save-and-quit and
            // returns to the pause menu.
            close();
        });
        List<Selectable> buttons = new List<Selectable> { retry, stop };
        RuntimeUI.LinkVerticalNavigation(buttons);
        // Retry is selected first, and the cancel input closes the overlay.
        MenuNavigation.Attach(saveFailureCanvas.gameObject, panel, retry, () => close());
    }

    void Pause()
    {
        // Setting isPaused stops Update from handling input until Resume clears it.
        isPaused = true;
        Time.timeScale = 0f;
        UnlockCursor();
        BuildPauseMenu();
    }

    void Resume()
    {
        isPaused = false;
        // Sets the time scale to 1 rather than to any value captured earlier.
        Time.timeScale = 1f;
        LockCursor();
        if (pauseCanvas != null)
        {
            Destroy(pauseCanvas.gameObject);
        }
    }

    void BuildPauseMenu()
    {
        // Rebuilt from scratch each time the game pauses and whenever options or notes close.
        pauseCanvas = RuntimeUI.CreateCanvas("PauseCanvas", 20);
        RectTransform panel = RuntimeUI.CreatePanel(pauseCanvas.transform, "PauseMenu");
        panel.gameObject.AddComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.6f);

        RuntimeUI.CreateLabel(panel, GameText.Get("pause.title"), 56, new Vector2(0f, 280f), new Vector2(600f, 90f));
        // Starts empty; SaveGame and the save callbacks write their progress into this label.
        pauseSaveStatus = RuntimeUI.CreateLabel(panel, "", 30, new Vector2(0f, -310f), new Vector2(700f, 60f));

        Vector2 buttonSize = new Vector2(360f, 64f);
        List<Selectable> buttons = new List<Selectable>();
        buttons.Add(RuntimeUI.CreateButton(panel, GameText.Get("pause.resume"), new Vector2(0f, 180f), buttonSize, Resume));
        buttons.Add(RuntimeUI.CreateButton(panel, GameText.Get("pause.save"), new Vector2(0f, 100f), buttonSize, SaveGame));
        buttons.Add(RuntimeUI.CreateButton(panel, GameText.Get("pause.notes"), new Vector2(0f, 20f), buttonSize, OpenCollectedNotes));
        buttons.Add(RuntimeUI.CreateButton(panel, GameText.Get("pause.photoMode"), new Vector2(0f, -60f), buttonSize, OpenPhotoMode));
        buttons.Add(RuntimeUI.CreateButton(panel, GameText.Get("menu.options"), new Vector2(0f, -140f), buttonSize, OpenOptions));
        buttons.Add(RuntimeUI.CreateButton(panel, GameText.Get("pause.saveAndQuit"), new Vector2(0f, -220f), buttonSize, SaveAndQuitToMenu));
        RuntimeUI.LinkVerticalNavigation(buttons);
        MenuHintBar.Create(pauseCanvas.transform, true);
        // The first button, Resume, is selected, and the cancel input resumes play.
        MenuNavigation.Attach(pauseCanvas.gameObject, panel, buttons[0], Resume);
    }

    void OpenPhotoMode()
    {
        // Resume runs first so that photo mode starts with time running and the cursor locked.
        Resume();
        PhotoMode photoMode = GetComponent<PhotoMode>();
        if (photoMode != null)
        {
            photoMode.Enter();
        }
    }

    void OpenOptions()
    {
        if (pauseCanvas != null)
        {
            Destroy(pauseCanvas.gameObject);
            // Cleared here, so a save failure while options is open finds no pause canvas to hide
            // or reshow.
            pauseCanvas = null;
        }
        // Options opens above where the pause menu was and rebuilds it when closed.
        optionsMenu.Show(21, BuildPauseMenu, true);
    }

    void OpenCollectedNotes()
    {
        if (pauseCanvas != null)
        {
            Destroy(pauseCanvas.gameObject);
        }
        // The notes list reuses the pauseCanvas field, so Resume and the save-failure overlay
        // treat it like the pause menu.
        pauseCanvas = RuntimeUI.CreateCanvas("CollectedNotesCanvas", 21);
        RectTransform panel = RuntimeUI.CreatePanel(pauseCanvas.transform, "CollectedNotes");
        panel.gameObject.AddComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.6f);
        RuntimeUI.CreateLabel(panel, GameText.Get("pause.notes"), 48, new Vector2(0f, 365f), new Vector2(850f, 80f));

        string[] noteIds = { "dad", "sister", "neighbour", "friend", "uncle", "mum" };
        List<Selectable> buttons = new List<Selectable>();
        float y = 265f;
        for (int i = 0; i < noteIds.Length; i++)
        {
            string id = noteIds[i];
            // The note at index i maps to NoteAuthor value i + 1, so the array order must follow
            // the enum order starting at 1.
            NoteAuthor author = (NoteAuthor)(i + 1);
            if (!GameProgress.NoteRead(id))
            {
                continue;
            }
            // id and author are declared inside the loop, so each button's lambda captures its own
            // values. With two notes read, the buttons sit at y 265 and 193 and Back sits at 101.
            buttons.Add(RuntimeUI.CreateButton(panel, GameText.Get("notes." + id), new Vector2(0f, y), new Vector2(480f, 60f), () => ReviewNote(id, author)));
            y -= 72f;
        }
        if (buttons.Count == 0)
        {
            RuntimeUI.CreateLabel(panel, GameText.Get("notes.empty"), 30, new Vector2(0f, y), new Vector2(850f, 70f));
            y -= 72f;
        }
        buttons.Add(RuntimeUI.CreateButton(panel, GameText.Get("menu.back"), new Vector2(0f, y - 20f), new Vector2(480f, 60f), CloseCollectedNotes));
        RuntimeUI.LinkVerticalNavigation(buttons);
        MenuHintBar.Create(pauseCanvas.transform, true);
        // buttons[0] is the first read note, or Back when none has been read.
        MenuNavigation.Attach(pauseCanvas.gameObject, panel, buttons[0], CloseCollectedNotes);
    }

    void ReviewNote(string id, NoteAuthor author)
    {
        // The notes list is only hidden under the note viewer, and is rebuilt when the
        // viewer closes.
        pauseCanvas.gameObject.SetActive(false);
        // On close, OpenCollectedNotes destroys the hidden list and builds it again.
        NoteViewer.Show(id, author, "", () => OpenCollectedNotes());
    }

    void CloseCollectedNotes()
    {
        if (pauseCanvas != null)
        {
            Destroy(pauseCanvas.gameObject);
        }
        BuildPauseMenu();
    }

    void SaveAndQuitToMenu()
    {
        if (isQuittingToMenu)
        {
            return;
        }
        // A save-and-quit requested while another save is running is simply ignored.
        if (SaveManager.IsSaving)
        {
            return;
        }
        if (SavingSuspended)
        {
            // With saving suspended, the game leaves for the menu without writing anything.
            FinishSaveAndQuitToMenu();
            return;
        }
        StartCoroutine(SaveManager.SaveAsync(success =>
        {
            if (this == null)
            {
                return;
            }
            if (success)
            {
                FinishSaveAndQuitToMenu();
            }
            else
            {
                ShowSaveFailure(FinishSaveAndQuitToMenu);
            }
        }));
    }

    void FinishSaveAndQuitToMenu()
    {
        // This flag stops Update, blocks later quit requests and prevents the save in
        // OnApplicationQuit.
        isQuittingToMenu = true;
        // The quit starts from the paused menu, so time is set running again before the fade and
        // scene load.
        Time.timeScale = 1f;
        StartCoroutine(FadeOutAndLoadFrontEnd());
    }

    // Leaves for the front end without writing the save, e.g. when the slot failed to load.
    public void QuitToMenuWithoutSaving()
    {
        if (isQuittingToMenu)
        {
            return;
        }
        isQuittingToMenu = true;
        Time.timeScale = 1f;
        StartCoroutine(FadeOutAndLoadFrontEnd());
    }

    IEnumerator FadeOutAndLoadFrontEnd()
    {
        // Every audio bus fades out along with the picture.
        if (UnwiseAudioManager.instance != null)
        {
            // The audio fade is started without waiting, so it runs alongside the picture fade.
            UnwiseAudioManager.FadeOutAllBuses(1f, 0f, -80f);
        }
        yield return ScreenFader.Instance.FadeToBlack(1f);
        SceneManager.LoadScene(frontEndSceneName);
    }

    void OnApplicationQuit()
    {
        // Uses a blocking Save, skipped when already leaving for the menu or when saving is
        // suspended.
        if (SaveManager.currentSlot != null && !isQuittingToMenu && !SavingSuspended)
        {
            SaveManager.Save();
        }
    }

    public void LockCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        InputResumedFrame = Time.frameCount;
    }

    public void UnlockCursor()
    {
        // Unlike LockCursor, this does not change InputResumedFrame.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
