using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

// Puts a line of dialogue on screen. Each line's text lives in Resources/Text with the rest of the
// game's words; anything that speaks calls ShowKey(key, seconds) or PlayLine.
//
// It's a singleton: Subtitles.Instance. It builds its own canvas at a high sorting order so
// speech never hides behind a menu.
public class Subtitles : MonoBehaviour
{
    const int SortingOrder = 1002;
    const float MaxTextWidth = 1020f;   // wrap rather than run off the panel
    const float MinTextWidth = 220f;    // don't shrink the panel to a sliver
    const float SidePadding = 200f;     // inside each edge of the band, so the text doesn't sit on it
    const float BottomMargin = 64f;     // distance from the bottom of the screen
    const int FontSize = 38;
    const float FadeDuration = 0.3f;
    const float ClipTail = 0.6f;        // a little longer than the clip, so the last note actually lands

    static Subtitles instance;

    Canvas canvas;
    RectTransform band;
    CanvasGroup group;
    Text label;
    float remaining;     // seconds of caption left

    public static Subtitles Instance
    {
        get
        {
            // Built on first use; DontDestroyOnLoad keeps it across scene loads.
            if (instance == null)
                Create();
            return instance;
        }
    }

    static void Create()
    {
        GameObject go = new GameObject("Subtitles");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<Subtitles>();
        instance.Build();
    }

    // Shows text for a fixed time, then fades it out.
    public static void Show(string text, float seconds)
    {
        Instance.ShowText(text, seconds);
    }

    // Shows a line out of Resources/Text.
    public static void ShowKey(string textKey, float seconds)
    {
        Show(GameText.Get(textKey), seconds);
    }

    /// <summary>
    /// A small threshold rather than zero, so a fade that is almost done reads as not showing.
    /// </summary>
    public static bool IsShowing => instance != null && instance.group != null && instance.group.alpha > 0.01f;

    public static void Hide()
    {
        // Only zeroes the time left; Update then fades the band out rather than cutting it.
        if (instance != null)
            instance.remaining = 0f;
    }

    // Plays a voice clip and captions it for the clip's length; three seconds if the clip is missing.
    public static AudioSource PlayLine(string resourcePath, string mixerGroupName, string textKey)
    {
        AudioSource source = SimpleSound.Play(resourcePath, mixerGroupName, 1f);
        // SimpleSound.Play returns null for a missing clip, hence the fallback. A 2 s clip is
        // captioned for 2.6 s.
        float length = source != null && source.clip != null ? source.clip.length : 3f;
        ShowKey(textKey, length + ClipTail);
        return source;
    }

    // --- the backing band -------------------------------------------------

    void Build()
    {
        canvas = RuntimeUI.CreateCanvas("SubtitleCanvas", SortingOrder);
        canvas.transform.SetParent(transform, false);
        Destroy(canvas.GetComponent<GraphicRaycaster>());   // captions take no clicks

        // The band's width is set from the text when a line is shown; the ContentSizeFitter
        // fits its height to however many lines the text wraps to.
        GameObject panel = new GameObject("Band");
        band = panel.AddComponent<RectTransform>();
        band.SetParent(canvas.transform, false);
        band.anchorMin = new Vector2(0.5f, 0f);
        band.anchorMax = new Vector2(0.5f, 0f);
        band.pivot = new Vector2(0.5f, 0f);
        band.anchoredPosition = new Vector2(0f, BottomMargin);
        // Starts at the widest band, 1020 + 2 × 200 = 1420; the fitter replaces the zero height.
        band.sizeDelta = new Vector2(MaxTextWidth + SidePadding * 2f, 0f);

        Image image = panel.AddComponent<Image>();
        image.sprite = ChalkSprites.SoftWash;
        image.color = new Color(0f, 0f, 0f, 0.62f);
        image.raycastTarget = false;

        VerticalLayoutGroup layout = panel.AddComponent<VerticalLayoutGroup>();
        // Horizontal padding must equal SidePadding, or FitBandToText's width sums no longer line
        // up.
        layout.padding = new RectOffset((int)SidePadding, (int)SidePadding, 26, 30);
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        // Forcing width makes the text wrap at the band's inner width.
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;

        ContentSizeFitter fitter = panel.AddComponent<ContentSizeFitter>();
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        group = panel.AddComponent<CanvasGroup>();
        // Starts invisible; ShowText raises the alpha.
        group.alpha = 0f;
        group.blocksRaycasts = false;
        group.interactable = false;

        GameObject caption = new GameObject("Text");
        RectTransform captionRect = caption.AddComponent<RectTransform>();
        captionRect.SetParent(band, false);
        label = caption.AddComponent<Text>();
        label.font = RuntimeUI.DefaultFont;
        label.fontSize = FontSize;
        label.alignment = TextAnchor.MiddleCenter;
        label.color = Color.white;
        label.horizontalOverflow = HorizontalWrapMode.Wrap;
        // Vertical overflow keeps extra wrapped lines visible while the fitter grows the band.
        label.verticalOverflow = VerticalWrapMode.Overflow;
        label.raycastTarget = false;

        // An outline keeps the white text readable against pale backgrounds.
        Outline outline = caption.AddComponent<Outline>();
        outline.effectColor = new Color(0f, 0f, 0f, 0.7f);
        outline.effectDistance = new Vector2(1.6f, 1.6f);

        // A dark drop shadow helps the white read against a pale wall as well.
        Shadow shadow = caption.AddComponent<Shadow>();
        shadow.effectColor = new Color(0f, 0f, 0f, 0.8f);
        shadow.effectDistance = new Vector2(2f, -2f);
    }

    // Size the band to fit its text: at least MinTextWidth and no more than MaxTextWidth wide,
    // plus the side padding. The ContentSizeFitter takes care of the height.
    void FitBandToText()
    {
        // A 300-wide line gives a 700 band; a 2000-wide one is capped at 1020, wraps, and gives
        // 1420.
        float textWidth = Mathf.Clamp(label.preferredWidth, MinTextWidth, MaxTextWidth);
        band.sizeDelta = new Vector2(textWidth + SidePadding * 2f, band.sizeDelta.y);
    }

    void ShowText(string text, float seconds)
    {
        // With subtitles off or no text, remaining is zeroed so any caption already up fades out.
        if (!GameOptions.Subtitles || string.IsNullOrEmpty(text))
        {
            remaining = 0f;
            return;
        }

        // Line breaks and runs of whitespace are collapsed so the text wraps to the band's width.
        string clean = Regex.Replace(text.Trim(), @"\s+", " ");
        // Reassigned on every line so the label follows the current RuntimeUI.DefaultFont.
        label.font = RuntimeUI.DefaultFont;
        label.text = clean;
        // Must come after the text is set, since preferredWidth measures the new text.
        FitBandToText();
        if (GameLanguage.IsRightToLeft)
        {
            // Inner width is the band width minus both side paddings, set before RtlText.Apply
            // runs.
            label.rectTransform.sizeDelta = new Vector2(band.sizeDelta.x - SidePadding * 2f, label.rectTransform.sizeDelta.y);
            RtlText.Apply(label, clean);
        }
        remaining = seconds;
        // Appears at full opacity at once; only the fade-out is gradual.
        group.alpha = 1f;
    }

    void Update()
    {
        // Idle once the time is spent and fully faded.
        if (remaining <= 0f && group.alpha <= 0f)
            return;

        // Scaled time, so the countdown and fade stop while Time.timeScale is 0.
        remaining -= Time.deltaTime;
        if (remaining > 0f)
        {
            group.alpha = 1f;
            return;
        }

        // Alpha falls by deltaTime / 0.3 each frame, so a full fade takes 0.3 s.
        group.alpha = Mathf.MoveTowards(group.alpha, 0f, Time.deltaTime / FadeDuration);
    }
}
