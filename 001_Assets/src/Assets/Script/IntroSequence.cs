using System;
using UnityEngine;
using UnityEngine.Audio;

/// The opening: a letter held up before the player's eyes while a voice reads it aloud, then lowered.
///
/// The voice is Resources/Audio/Intro. The paper is the LetterPaper material on a quad. The handwriting is the
/// Letter_(language).txt under Resources/Intro in the Schoolbell font, on a world-space canvas in front of it.
/// The voice starts after a short delay so the letter is up before she speaks. The pause menu holds both the
/// clip and the letter. When the clip ends, or a second after the letter lowers if there is no clip, the
/// opening guidance plays and this component removes itself.
public class IntroSequence : MonoBehaviour
{
    [Header("Timing (seconds from clip start)")]
    [Tooltip("Silence before the voice starts, so the letter is up and the fade is done before she speaks.")]
    public float voiceDelay = 0.5f;
    /// <summary>
    /// Measured on the sequence clock, which starts at 0 when the voice starts. The voiceDelay does
    /// not count towards it.
    /// </summary>
    public float lowerAtSeconds = 12f;
    public float lowerDuration = 0.8f;

    [Header("Assets (Resources paths)")]
    public string clipResourcePath = "Audio/Intro";
    public string paperMaterialResourcePath = "Intro/LetterPaper";
    [Tooltip("The paper art, used only for its aspect here; the material references it itself.")]
    public string letterTextureResourcePath = "Intro/Letter";
    [Tooltip("Text comes from Letter_<language>.txt next to it, falling back to Letter_english.")]
    public string letterTextResourcePrefix = "Intro/Letter_";
    public string fontResourcePath = "Fonts/Schoolbell";

    [Header("Subtitles")]
    [Tooltip("Subtitle the voice line. The letter's own words are on the paper, but only the top half of it is on screen and the voice carries on after the paper drops.")]
    public bool subtitleLetter = true;

    /// <summary>
    /// One chunk of the voice line, timed to the gaps between her sentences: a cue fires as the gap begins and
    /// it is what is on screen until the next one.
    /// </summary>
    [Serializable]
    public struct SubtitleCue
    {
        /// <summary>
        /// Seconds into the clip. Cues must be in ascending order, because a cue is reached only
        /// after every cue before it has fired.
        /// </summary>
        public float time;
        /// <summary>Key of the subtitle text; it is looked up when the cue is shown.</summary>
        public string textKey;
        public SubtitleCue(float time, string textKey) { this.time = time; this.textKey = textKey; }
    }

    [Tooltip("One chunk of the line each, timed to the recording. Times are seconds into the clip; each chunk stays up until the next one, and a cue with no key clears the screen. Measured off Intro.wav's silences, so retime these if the VO is re-recorded.")]
    public SubtitleCue[] subtitleCues = new SubtitleCue[]
    {
        new SubtitleCue(0f, "subtitle.intro.auntie"),
        new SubtitleCue(0.8f, "subtitle.intro.spareKey"),
        new SubtitleCue(2.38f, "subtitle.intro.surprise"),
        new SubtitleCue(4.94f, "subtitle.intro.delivery"),
        new SubtitleCue(8.54f, "subtitle.intro.goodLuck"),
        new SubtitleCue(11.4f, "subtitle.intro.aww"),
        new SubtitleCue(12.4f, ""),
        new SubtitleCue(13.4f, "subtitle.intro.gasp"),
        new SubtitleCue(15.3f, "subtitle.intro.oh"),
    };

    [Header("Letter placement")]
    public float distanceFromCamera = 0.5f;
    [Tooltip("Letter height as a fraction of the screen height at that distance. Over 1 so the bottom edge is off screen, as if a hand holds it.")]
    public float heightFraction = 1.3f;
    [Tooltip("Width / height when there is no paper texture to take it from.")]
    public float aspect = 0.75f;
    [Tooltip("Where the top edge sits, as a fraction of screen height above centre (0.5 is the very top).")]
    public float topEdgeFraction = 0.46f;
    [Tooltip("Positive leans the top away from the eyes, like a page read from above.")]
    public float tiltDegrees = 6f;
    public float swayAmount = 0.004f;
    public float swaySpeed = 0.5f;

    [Header("Handwriting")]
    [Tooltip("Font size in canvas units; the canvas is 1000 units across the paper's width.")]
    public int fontSize = 46;
    public float lineSpacing = 1.15f;
    [Tooltip("Margins as a fraction of the paper width: left, top, right.")]
    public Vector3 margins = new Vector3(0.09f, 0.08f, 0.09f);
    [Tooltip("A slight anticlockwise lean, the way a child's lines wander uphill.")]
    public float textLeanDegrees = 1.5f;
    public Color inkColor = new Color(0.16f, 0.2f, 0.42f, 1f);

    /// <summary>1000 canvas units across the paper, whatever the paper's size is in the world.</summary>
    const float CanvasWidthUnits = 1_000f;
    /// <summary>How long the last subtitle stays up past the end of the clip.</summary>
    const float LastCueTail = 0.4f;

    AudioSource source;
    Transform letter;
    Vector3 restPosition;
    Quaternion restRotation;
    float letterHeight;
    float clock;
    float endTime;
    float delayRemaining;
    bool pausedByMenu;
    int nextCue;

    /// <summary>True while the letter is up and the voice has not finished.</summary>
    public bool IsPlaying { get; private set; }

    /// <summary>
    /// Nothing runs until this is called. Until then IsPlaying stays false and Update returns at
    /// once.
    /// </summary>
    public void Begin()
    {
        var clip = Resources.Load<AudioClip>(clipResourcePath);
        if (clip == null) Debug.LogWarning("IntroSequence: no clip at Resources/" + clipResourcePath + "; the letter will lower at " + lowerAtSeconds + "s and end a second later.");
        // Sets when the sequence finishes, counted on the same clock as the cues. With a clip that
        // is its length. Without one it is lowerAtSeconds + 1, so 13s with the default 12s.
        endTime = clip != null ? clip.length : lowerAtSeconds + 1f;
        BuildLetter(FindPlayerCamera());
        StartAudio(clip);
        IsPlaying = true;
    }

    Camera FindPlayerCamera()
    {
        var player = FindFirstObjectByType<FirstPersonController>();
        if (player != null && player.cameraRoot != null)
        {
            var cam = player.cameraRoot.GetComponentInChildren<Camera>();
            if (cam != null) return cam;
        }
        return Camera.main;
    }

    void BuildLetter(Camera cam)
    {
        if (cam == null) { Debug.LogWarning("IntroSequence: no camera to hang the letter on."); return; }

        // Size at its starting distance, so it does not grow as it moves closer.
        float viewHeight = 2f * distanceFromCamera * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        // For example, a 60° field of view at 0.5 gives viewHeight = 2 × 0.5 × tan 30° ≈ 0.577.
        // Times 1.3, that makes a letter about 0.75 tall.
        letterHeight = heightFraction * viewHeight;

        var paperTexture = Resources.Load<Texture2D>(letterTextureResourcePath);
        // The texture's width over its height. A 3:4 texture gives 0.75, so a 0.75-tall letter is
        // 0.5625 wide.
        float a = paperTexture != null ? (float)paperTexture.width / paperTexture.height : aspect;
        float width = letterHeight * a;

        var root = new GameObject("IntroLetter");
        letter = root.transform;
        letter.SetParent(cam.transform, false);

        BuildPaper(letter, paperTexture, width, letterHeight);
        BuildHandwriting(letter, width, letterHeight);

        // Top edge at topEdgeFraction of the screen height, tilted so the paper reads from above.
        float topEdge = topEdgeFraction * viewHeight;
        // With viewHeight 0.577, the top edge sits at 0.265. The centre is half a letter lower:
        // 0.265 − 0.375 ≈ −0.11.
        float centreY = topEdge - letterHeight * 0.5f;
        restPosition = new Vector3(0f, centreY, distanceFromCamera);
        restRotation = Quaternion.Euler(tiltDegrees, 0f, 0f);
        letter.localPosition = restPosition;
        letter.localRotation = restRotation;
    }

    void BuildPaper(Transform parent, Texture2D paperTexture, float width, float height)
    {
        // Its pivot is the middle, so the lift-and-fall is about its own centre.
        var paper = GameObject.CreatePrimitive(PrimitiveType.Quad);
        paper.name = "Paper";
        // The primitive comes with a collider. The letter is only seen, never touched, so the
        // collider is removed.
        Destroy(paper.GetComponent<Collider>());
        var r = paper.GetComponent<MeshRenderer>();
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;

        var mat = Resources.Load<Material>(paperMaterialResourcePath);
        // With no material found, the quad keeps the primitive's default material.
        if (mat != null)
        {
            r.sharedMaterial = mat;
        }

        paper.transform.SetParent(parent, false);
        paper.transform.localScale = new Vector3(width, height, 1f);
    }

    void BuildHandwriting(Transform parent, float width, float height)
    {
        var text = LoadLetterText();
        if (string.IsNullOrEmpty(text)) return;

        // 1000 canvas units to the paper's width, so the canvas is as tall as the paper and the lines are as
        // clean at any size. Scaling a Text for size does not scale its anti-aliasing; that is why this one
        // is 1000 wide rather than sized in world units.
        float px = width / CanvasWidthUnits;
        // This works out to 1000 / aspect, so the canvas is always 1000 wide whatever the world
        // size. An aspect of 0.75 gives a canvas about 1333 units tall.
        float canvasHeight = height / px;

        var canvasGo = new GameObject("Handwriting", typeof(RectTransform), typeof(Canvas));
        var canvas = canvasGo.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        var canvasRect = canvasGo.GetComponent<RectTransform>();
        canvasRect.SetParent(parent, false);
        canvasRect.sizeDelta = new Vector2(CanvasWidthUnits, canvasHeight);
        canvasRect.localScale = Vector3.one * px;
        // Just in front of the paper, so it draws over it and nothing else moves.
        canvasRect.localPosition = new Vector3(0f, 0f, -0.002f);

        var textGo = new GameObject("Text", typeof(RectTransform));
        var rect = textGo.GetComponent<RectTransform>();
        rect.SetParent(canvasRect, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        // The margins are fractions of the width turned into canvas units: 0.09 gives 90 units
        // left and right, and 0.08 gives 80 from the top. The bottom margin is 0, and lines past
        // the paper's bottom are dropped by Truncate.
        rect.offsetMin = new Vector2(margins.x * CanvasWidthUnits, 0f);
        rect.offsetMax = new Vector2(-margins.z * CanvasWidthUnits, -margins.y * CanvasWidthUnits);
        rect.localRotation = Quaternion.Euler(0f, 0f, textLeanDegrees);

        var t = textGo.AddComponent<UnityEngine.UI.Text>();
        t.font = GameFonts.ForText(fontResourcePath, text);
        t.fontSize = fontSize;
        t.lineSpacing = lineSpacing;
        t.color = inkColor;
        t.alignment = TextAnchor.UpperLeft;
        t.horizontalOverflow = HorizontalWrapMode.Wrap;
        t.verticalOverflow = VerticalWrapMode.Truncate;
        t.raycastTarget = false;

        // Right-to-left languages need their text laid out for their script.
        RtlText.Apply(t, text);
    }

    string LoadLetterText()
    {
        var asset = Resources.Load<TextAsset>(letterTextResourcePrefix + GameLanguage.Current);
        if (asset == null) asset = Resources.Load<TextAsset>(letterTextResourcePrefix + "english");
        return asset != null ? asset.text.Trim() : null;
    }

    void StartAudio(AudioClip clip)
    {
        if (clip == null) return;
        source = gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.playOnAwake = false;
        source.spatialBlend = 0f;
        source.outputAudioMixerGroup = FindMixerGroup("UI");

        // A delay of zero or less starts the voice now. Otherwise WaitingForVoice counts it down
        // in Update.
        delayRemaining = voiceDelay;
        if (delayRemaining <= 0f) StartVoice();
    }

    void StartVoice()
    {
        source.Play();
    }

    void ShowDueSubtitles()
    {
        if (!subtitleLetter || subtitleCues == null) return;
        // A loop, so every cue due in one frame fires in order. The last one fired is what stays
        // on screen.
        while (nextCue < subtitleCues.Length && clock >= subtitleCues[nextCue].time)
        {
            // Held until the next sentence; the last one stays a little past the end of the clip.
            string key = subtitleCues[nextCue].textKey;
            if (string.IsNullOrEmpty(key))
            {
                Subtitles.Hide();
            }
            else
            {
                // Each subtitle is held until the next cue time, or until endTime + 0.4 for the
                // last cue, with at least 0.5s. A cue at 0.8 shown at 0.8 with the next at 2.38 is
                // held 1.58s.
                float next = nextCue + 1 < subtitleCues.Length ? subtitleCues[nextCue + 1].time : endTime + LastCueTail;
                Subtitles.ShowKey(key, Mathf.Max(0.5f, next - clock));
            }
            nextCue++;
        }
    }

    AudioMixerGroup FindMixerGroup(string groupName)
    {
        if (UnwiseAudioManager.instance == null || UnwiseAudioManager.instance.mainMixer == null) return null;
        var groups = UnwiseAudioManager.instance.mainMixer.FindMatchingGroups(groupName);
        // The first matching group is used. Null leaves the source on Unity's default output.
        return groups.Length > 0 ? groups[0] : null;
    }

    void Update()
    {
        if (!IsPlaying) return;
        // The pause menu holds the clip and the letter where they are.
        if (HoldForPauseMenu()) return;
        // While waiting, the clock stays at 0, so the letter holds its rest pose and only sways.
        if (WaitingForVoice())
        {
            PoseLetter();
            return;
        }
        AdvanceClock();
        ShowDueSubtitles();
        PoseLetter();
        if (clock >= endTime) Finish();
    }

    /// <returns>True while the game is paused; the clip is paused with it and resumed after.</returns>
    bool HoldForPauseMenu()
    {
        bool paused = GameFlow.instance != null && GameFlow.instance.IsPaused;
        if (paused && !pausedByMenu)
        {
            pausedByMenu = true;
            if (source != null) source.Pause();
        }
        else if (!paused && pausedByMenu)
        {
            pausedByMenu = false;
            if (source != null) source.UnPause();
        }
        return paused;
    }

    /// <returns>True while the clip is on its startup delay: the letter stays up and the clock holds.</returns>
    bool WaitingForVoice()
    {
        if (delayRemaining <= 0f) return false;
        // This counts down only on frames that get past the pause check, so the delay does not run
        // out during pause.
        delayRemaining -= Time.deltaTime;
        if (delayRemaining <= 0f && source != null) StartVoice();
        return true;
    }

    void AdvanceClock()
    {
        // While the clip plays, the clock follows the clip's own time, so the subtitles stay on
        // the audio. Once it stops, or with no clip, the clock carries on with frame time from
        // where it was.
        if (source != null && source.isPlaying)
        {
            clock = source.time;
            return;
        }
        clock += Time.deltaTime;
    }

    void PoseLetter()
    {
        if (letter == null) return;
        // The lowering runs from 0 to 1 over lowerDuration, starting at lowerAtSeconds. The 0.01
        // floor avoids a division by zero. At clock 12.4 with the defaults, t is 0.5 and e is
        // 0.25.
        float t = Mathf.Clamp01((clock - lowerAtSeconds) / Mathf.Max(0.01f, lowerDuration));
        // Starts slow (she reaches for it), ends quickest as it falls.
        float e = t * t;
        // The sway uses Time.time rather than the clock, so it keeps moving during the voice
        // delay. The vertical sway runs at 0.7 of the speed, so the path does not repeat quickly.
        float sway = Time.time * swaySpeed * Mathf.PI * 2f;
        Vector3 drift = new Vector3(Mathf.Sin(sway) * swayAmount, Mathf.Cos(sway * 0.7f) * swayAmount * 0.6f, 0f);
        // The fall is 1.1 letter heights, a little more than its own height.
        Vector3 fall = Vector3.down * (letterHeight * 1.1f * e);
        letter.localPosition = restPosition + drift + fall;
        letter.localRotation = restRotation * Quaternion.Euler(25f * e, 0f, 0f);

        // Hidden once fully lowered. It is destroyed later, in Finish.
        if (t >= 1f) letter.gameObject.SetActive(false);
    }

    void Finish()
    {
        IsPlaying = false;
        if (GameFlow.instance != null) GameFlow.instance.PlayOpeningGuidance();
        if (letter != null) Destroy(letter.gameObject);
        if (source != null) Destroy(source);
        // This removes only this component, not the GameObject it is on.
        Destroy(this);
    }
}
