using System.Text;
using UnityEngine;
using UnityEngine.UI;

// The in-game HUD, built in code on its own canvas: the crosshair with the prompt for what it
// rests on and a line still teaching the keys the player has not used yet, the carried flowers,
// the sorted count, the run timer, the per-species progress while its key is held, toasts in
// the middle of the screen, and sign captions.
public class HudController : MonoBehaviour
{
    public static HudController Instance { get; private set; }

    [Tooltip("The warm white the HUD's chalk (icons, names, the paint card's drawing) is drawn in.")]
    public Color chalkColor = new Color(1f, 0.96f, 0.88f);
    public int sortingOrder = 10;
    public float savedToastSeconds = 1.6f;
    [Tooltip("Seconds between recounts while the progress panel is held open.")]
    public float progressRefreshInterval = 0.5f;

    public HudCarousel carousel;

    const float ToastFade = 0.3f;
    const float ProgressLineHeight = 36f;
    const string Gap = "      ";

    Canvas canvas;
    CanvasGroup group;
    Image crosshair;
    Text prompt;
    Text teaching;
    Text toast;
    Text savedNotice;
    Text timer;
    RectTransform progressPanel;
    Text progressTitle;
    Text progressLines;
    SortedCounterUI sortedCounter;
    PlayerCarry carry;
    float toastRemaining;
    float savedRemaining;
    float progressTimer;
    int shownSeconds = -1;
    string shownPrompt;
    string shownTeaching;

    void Awake()
    {
        Instance = this;
        Build();
    }

    void Start()
    {
        // The scene's flowers and icons are all in place by the first frame.
        carousel.iconSet = FindFirstObjectByType<FlowerIconSet>();
        sortedCounter.Recount();
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void Build()
    {
        canvas = RuntimeUI.CreateCanvas("HudCanvas", sortingOrder);
        canvas.transform.SetParent(transform, false);
        Destroy(canvas.GetComponent<GraphicRaycaster>());   // the HUD takes no clicks
        group = canvas.gameObject.AddComponent<CanvasGroup>();
        group.blocksRaycasts = false;
        group.interactable = false;
        Transform root = canvas.transform;

        GameObject dot = new GameObject("Crosshair");
        RectTransform dotRect = dot.AddComponent<RectTransform>();
        dotRect.SetParent(root, false);
        dotRect.sizeDelta = new Vector2(14f, 14f);
        crosshair = dot.AddComponent<Image>();
        crosshair.sprite = RuntimeUI.RingSprite;
        crosshair.color = new Color(chalkColor.r, chalkColor.g, chalkColor.b, 0.7f);
        crosshair.raycastTarget = false;

        Vector2 middle = new Vector2(0.5f, 0.5f);
        prompt = Label(root, "Prompt", middle, new Vector2(0f, -70f), new Vector2(1000f, 44f), 30, TextAnchor.MiddleCenter);
        teaching = Label(root, "Teaching", middle, new Vector2(0f, -108f), new Vector2(1100f, 34f), 24, TextAnchor.MiddleCenter);
        teaching.color = new Color(chalkColor.r, chalkColor.g, chalkColor.b, 0.75f);
        SignCaptionUI.Create(root, new Vector2(0f, -165f), new Vector2(1000f, 56f));
        toast = Label(root, "Toast", middle, new Vector2(0f, 150f), new Vector2(1300f, 64f), 42, TextAnchor.MiddleCenter);
        toast.enabled = false;

        savedNotice = Label(root, "Saved", new Vector2(0f, 0f), new Vector2(48f, 40f), new Vector2(320f, 36f), 26, TextAnchor.MiddleLeft);
        savedNotice.enabled = false;
        timer = Label(root, "RunTime", new Vector2(1f, 1f), new Vector2(-48f, -36f), new Vector2(320f, 44f), 30, TextAnchor.MiddleRight);
        timer.enabled = false;

        // SortedCounterUI keeps its own label up to date; it only needs one to write into.
        Text counterLabel = Label(root, "SortedCounter", new Vector2(0f, 1f), new Vector2(48f, -36f), new Vector2(560f, 44f), 30, TextAnchor.MiddleLeft);
        sortedCounter = counterLabel.gameObject.AddComponent<SortedCounterUI>();
        sortedCounter.label = counterLabel;

        progressPanel = RuntimeUI.CreateCard(root, new Vector2(440f, 200f), Vector2.zero, new Color(0f, 0f, 0f, 0.6f)).rectTransform;
        progressPanel.name = "Progress";
        progressPanel.anchorMin = progressPanel.anchorMax = progressPanel.pivot = new Vector2(0f, 0.5f);
        progressPanel.anchoredPosition = new Vector2(40f, 0f);
        progressTitle = Label(progressPanel, "Title", new Vector2(0.5f, 1f), new Vector2(0f, -22f), new Vector2(380f, 40f), 32, TextAnchor.MiddleCenter);
        progressLines = Label(progressPanel, "Lines", new Vector2(0.5f, 1f), new Vector2(0f, -66f), new Vector2(360f, 100f), 28, TextAnchor.UpperLeft);
        progressLines.resizeTextForBestFit = false;
        progressPanel.gameObject.SetActive(false);

        carousel = HudCarousel.Create(root, chalkColor);
    }

    Text Label(Transform parent, string name, Vector2 anchor, Vector2 position, Vector2 size, int fontSize, TextAnchor alignment)
    {
        Text text = RuntimeUI.CreateLabel(parent, "", fontSize, position, size);
        text.name = name;
        RectTransform rect = text.rectTransform;
        rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
        rect.anchoredPosition = position;
        text.alignment = alignment;
        text.color = chalkColor;
        // A dark drop shadow keeps the chalk readable against the pale shop walls.
        Shadow shadow = text.gameObject.AddComponent<Shadow>();
        shadow.effectColor = new Color(0f, 0f, 0f, 0.8f);
        shadow.effectDistance = new Vector2(2f, -2f);
        return text;
    }

    // -------- What the game calls --------

    // A line in the middle of the screen, where the player is already looking.
    public void ShowToast(string message, float seconds)
    {
        toastRemaining = seconds;
        RuntimeUI.SetText(toast, message);
        Fade(toast, toastRemaining);
    }

    // A quiet word in the corner: saves come every minute and must not interrupt.
    public void ShowSavedToast()
    {
        savedRemaining = savedToastSeconds;
        RuntimeUI.SetText(savedNotice, GameText.Get("hud.saved"));
        Fade(savedNotice, savedRemaining);
    }

    // -------- Every frame --------

    void Update()
    {
        if (carry == null) carry = FindFirstObjectByType<PlayerCarry>();
        group.alpha = PhotoMode.IsActive ? 0f : 1f;

        GameFlow flow = GameFlow.instance;
        bool inPlay = flow == null || (!flow.ControlsLocked && !flow.IsPaused);
        UpdatePrompt(inPlay);
        UpdateProgress(inPlay);
        UpdateTimer();

        // Unscaled, so a toast shown as the game pauses still leaves.
        toastRemaining -= Time.unscaledDeltaTime;
        savedRemaining -= Time.unscaledDeltaTime;
        Fade(toast, toastRemaining);
        Fade(savedNotice, savedRemaining);
    }

    static void Fade(Text label, float remaining)
    {
        label.enabled = remaining > 0f;
        Color color = label.color;
        color.a = Mathf.Clamp01(remaining / ToastFade);
        label.color = color;
    }

    void UpdatePrompt(bool inPlay)
    {
        // The same conditions PlayerCarry reads the aim under.
        bool aiming = inPlay && carry != null && !carry.IsPainting && !FlowerPainter.HoldsPreview
                      && Cursor.lockState == CursorLockMode.Locked;
        crosshair.enabled = aiming;
        SetIfChanged(prompt, ref shownPrompt, aiming ? PromptLine() : "");
        SetIfChanged(teaching, ref shownTeaching, aiming ? TeachingLine() : "");
    }

    // What the interact key does on what the crosshair rests on, in PlayerCarry's own order,
    // and the eject key when the aimed basket holds a wrong flower.
    string PromptLine()
    {
        string line = "";
        if (carry.CanPlaceInAimedContainer)
            line = Action(HudAction.Interact, GameText.Get("verb.place"));
        else if (carry.AimedInteractable != null)
            line = Action(HudAction.Interact, carry.AimedInteractable.PromptVerb);
        else if (carry.AimedItem != null)
            line = carry.IsArmsFull ? GameText.Get("carry.armsFull") : Action(HudAction.Interact, GameText.Get("verb.pickUp"));

        if (carry.CanEjectFromAimedContainer)
            line = Join(line, Action(HudAction.Eject, GameText.Get("verb.eject")));
        return line;
    }

    // The other keys, each only while it would do something and until the player has used it.
    string TeachingLine()
    {
        string line = "";
        bool holding = carry.Selected != null;
        if (!PromptTutor.HasUsed(HudAction.Paint) && (carry.AimedContainer != null || (carry.AimedItem == null && holding)))
            line = Join(line, Action(HudAction.Paint, GameText.Get("verb.paint")));
        if (!PromptTutor.HasUsed(HudAction.Drop) && holding)
            line = Join(line, Action(HudAction.Drop, GameText.Get("verb.drop")));
        if (!PromptTutor.HasUsed(HudAction.CycleDown) && carry.CarriedItems.Count >= 2)
            line = Join(line, Action(HudAction.CycleDown, GameText.Get("verb.nextFlower")));
        if (line.Length == 0 && !PromptTutor.HasUsed(HudAction.Progress))
            line = Action(HudAction.Progress, GameText.Get("verb.progress"));
        return line;
    }

    static string Join(string line, string more)
    {
        return line.Length == 0 ? more : line + Gap + more;
    }

    // The action's key as the player has it bound, or its button while a pad is in use.
    static string Action(HudAction action, string verb)
    {
        string key = InputGlyphs.For(action);
        return string.IsNullOrEmpty(key) ? verb : "[" + key + "]  " + verb;
    }

    void UpdateProgress(bool inPlay)
    {
        bool held = inPlay && GameInputs.Instance != null && GameInputs.Instance.ProgressHeld;
        if (held && !progressPanel.gameObject.activeSelf)
        {
            progressTimer = 0f;
            RuntimeUI.SetText(progressTitle, GameText.Get("hud.progress"));
            PromptTutor.Used(HudAction.Progress);
        }
        progressPanel.gameObject.SetActive(held);
        if (!held) return;

        progressTimer -= Time.unscaledDeltaTime;
        if (progressTimer > 0f) return;
        progressTimer = progressRefreshInterval;

        FlowerProgress.Rescan();
        StringBuilder lines = new StringBuilder();
        int count = 0;
        foreach (var species in FlowerProgress.Species)
        {
            if (species.total <= 0) continue;
            if (count > 0) lines.Append('\n');
            lines.Append(FlowerProgress.DisplayName(species.type)).Append(Gap)
                 .Append(species.placed).Append(" / ").Append(species.total);
            count++;
        }
        progressLines.rectTransform.sizeDelta = new Vector2(360f, count * ProgressLineHeight);
        progressPanel.sizeDelta = new Vector2(440f, 100f + count * ProgressLineHeight);
        RuntimeUI.SetText(progressLines, lines.ToString());
    }

    void UpdateTimer()
    {
        bool show = GameOptions.ShowRunTime && SaveManager.currentSlot != null;
        timer.enabled = show;
        if (!show) return;
        int seconds = Mathf.FloorToInt(SaveManager.CurrentPlayTimeSeconds);
        if (seconds == shownSeconds) return;
        shownSeconds = seconds;
        RuntimeUI.SetText(timer, string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60));
    }

    static void SetIfChanged(Text label, ref string shown, string value)
    {
        if (value == shown) return;
        shown = value;
        RuntimeUI.SetText(label, value);
    }
}
