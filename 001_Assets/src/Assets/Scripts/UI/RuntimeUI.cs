/*
 * Builds the menu UI from code alone: an overlay canvas, panels and cards, labels, buttons and
 * settings rows. Each settings row (slider, toggle, dropdown, key row) is a 560 by 40 row with a
 * right-aligned label, a control area on the right, and a hidden backing and marker that a
 * MenuRowHighlight component shows when the control is focused. Buttons use plaque sprites from
 * Resources when they load, and a flat tint otherwise. Sprites are cached in static fields on
 * first use; the ring and outline box are drawn into textures here. Call LinkGridNavigation or
 * LinkVerticalNavigation after every control in a menu exists, because it links each control to
 * its neighbours from the lists it is given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>Creates the simple runtime UI pieces without needing prefabs.</summary>
public static class RuntimeUI
{
    public const string ChalkFontResource = "Fonts/Caveat";

    /// <summary>
    /// Resources paths, relative to a Resources folder and without extension, loaded lazily by the
    /// PlaqueNormal and PlaqueHighlighted getters.
    /// </summary>
    public const string PlaqueNormalResource = "UI/FrontEndButton_n";
    public const string PlaqueHighlightedResource = "UI/FrontEndButton_h";

    /// <summary>
    /// Both colours are handed to each PlaqueButton, which switches the label between them; the
    /// first is also the label's starting colour.
    /// </summary>
    public static readonly Color PlaqueTextColor = new Color(1f, 0.94f, 0.84f);
    public static readonly Color PlaqueHighlightedTextColor = new Color(0.29f, 0.17f, 0.09f);

    /// <summary>
    /// White, so the ColorBlock tint from StyleSelectionTint shows unchanged, since a Selectable's
    /// tint multiplies with the graphic's own colour.
    /// </summary>
    static readonly Color ControlGraphicColor = Color.white;
    static readonly Color TrackColor = new Color(0.02f, 0.02f, 0.02f, 0.9f);

    /// <summary>
    /// Lazy caches behind the properties below. Unity's == null is also true for a destroyed
    /// object, so a destroyed sprite is loaded or drawn again on the next access.
    /// </summary>
    static Sprite plaqueNormal;
    static Sprite plaqueHighlighted;
    static Sprite ringSprite;
    static Sprite outlineBoxSprite;

    public static Sprite PlaqueNormal
    {
        get
        {
            if (plaqueNormal == null)
            {
                // Resources.Load returns null when the asset is missing, and CreateButton reads
                // that null as "use the flat style". A null result is not cached, so the load is
                // retried on the next access.
                plaqueNormal = Resources.Load<Sprite>(PlaqueNormalResource);
            }
            return plaqueNormal;
        }
    }

    public static Sprite PlaqueHighlighted
    {
        get
        {
            if (plaqueHighlighted == null)
            {
                plaqueHighlighted = Resources.Load<Sprite>(PlaqueHighlightedResource);
            }
            return plaqueHighlighted;
        }
    }

    public static Sprite RingSprite
    {
        get
        {
            if (ringSprite == null)
            {
                // Drawn once and shared by every slider handle.
                ringSprite = MakeRingSprite();
            }
            return ringSprite;
        }
    }

    public static Sprite OutlineBoxSprite
    {
        get
        {
            if (outlineBoxSprite == null)
            {
                outlineBoxSprite = MakeOutlineBoxSprite();
            }
            return outlineBoxSprite;
        }
    }

    public static Font DefaultFont => GameFonts.UiFont;

    /// <summary>
    /// CreateLabel sets its content through here rather than assigning Text.text directly, so label
    /// text follows the same path as other callers.
    /// </summary>
    public static void SetText(Text text, string value)
    {
        RtlText.Apply(text, value);
    }

    // ------------------------------------------------------------------
    // Scene plumbing
    // ------------------------------------------------------------------

    public static void EnsureEventSystem()
    {
        // An existing EventSystem is reused so the scene keeps a single one. Its input module gets
        // the same configuration a newly made one would.
        EventSystem existing = Object.FindFirstObjectByType<EventSystem>();
        if (existing != null)
        {
            PlatformMenuInput.Configure(existing.GetComponent<InputSystemUIInputModule>());
            return;
        }

        // A new EventSystem gets an InputSystemUIInputModule, the Input System package's UI
        // module, configured before it returns.
        GameObject go = new GameObject("EventSystem");
        go.AddComponent<EventSystem>();
        PlatformMenuInput.Configure(go.AddComponent<InputSystemUIInputModule>());
    }

    public static Canvas CreateCanvas(string name, int sortingOrder)
    {
        GameObject go = new GameObject(name);
        Canvas canvas = go.AddComponent<Canvas>();
        // Overlay canvases draw over the scene; among several, the higher sortingOrder draws on
        // top.
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;

        CanvasScaler scaler = go.AddComponent<CanvasScaler>();
        // Every size and position in this class is in 1920x1080 reference units. With the scaler's
        // default width match, a 3840-wide screen makes each unit two screen pixels.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);

        // Without a GraphicRaycaster, pointer clicks would not reach the canvas's controls.
        go.AddComponent<GraphicRaycaster>();
        return canvas;
    }

    public static RectTransform CreatePanel(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        // Anchors at 0..1 with zero offsets make the panel fill its parent exactly at any size.
        RectTransform rt = go.AddComponent<RectTransform>();
        // worldPositionStays false keeps the local values set afterwards as given, not adjusted to
        // keep a world position.
        rt.SetParent(parent, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        return rt;
    }

    // ------------------------------------------------------------------
    // Widgets
    // ------------------------------------------------------------------

    /// <summary>
    /// A dark panel that does not shout for attention. Every surface on the
    /// menus shares this look.
    /// </summary>
    public static Image CreateCard(Transform parent, Vector2 size, Vector2 anchoredPosition, Color color)
    {
        GameObject go = new GameObject("Card");
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchoredPosition = anchoredPosition;
        rt.sizeDelta = size;
        // The card is centred on anchoredPosition in its parent with the default centre anchors
        // and pivot.
        return StyleAsCard(go.AddComponent<Image>(), color);
    }

    /// <summary>Give an Image the shared card treatment, rounded corners included.</summary>
    public static Image StyleAsCard(Image image, Color color)
    {
        // Sliced keeps the rounded corners at their native size however large the card is.
        image.sprite = ChalkSprites.SoftPanel;
        image.type = Image.Type.Sliced;
        image.color = color;
        // Cards are backgrounds only, so they do not catch pointer events meant for controls.
        image.raycastTarget = false;
        return image;
    }

    public static Text CreateLabel(Transform parent, string content, int fontSize, Vector2 anchoredPosition, Vector2 size)
    {
        // The object name includes the content, which makes labels easy to find in the hierarchy.
        GameObject go = new GameObject("Label_" + content);
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchoredPosition = anchoredPosition;
        rt.sizeDelta = size;

        Text text = go.AddComponent<Text>();
        text.font = DefaultFont;
        text.fontSize = fontSize;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = Color.white;
        text.raycastTarget = false;
        // Best fit lets long text shrink instead of overflowing: size 24 may fall to 12, size 34
        // to 17, and size 20 only to 12, because of the floor.
        text.resizeTextForBestFit = true;
        text.resizeTextMaxSize = fontSize;
        text.resizeTextMinSize = Mathf.Max(12, fontSize / 2);
        // The text is set after font and sizing, so best fit works with the final settings.
        SetText(text, content);
        return text;
    }

    public static Slider CreateSlider(Transform parent, string label, Vector2 anchoredPosition,
                                      float min, float max, float value, UnityEngine.Events.UnityAction<float> onChanged)
    {
        GameObject root = new GameObject("Slider_" + label);
        RectTransform rootRt = root.AddComponent<RectTransform>();
        rootRt.SetParent(parent, false);
        rootRt.anchoredPosition = anchoredPosition;
        // Row layout shared by the settings rows: the label at x -190 with width 180 spans -280 to
        // -100, and the control area at 130 with width 280 spans -10 to 270.
        rootRt.sizeDelta = new Vector2(560, 40);

        // Backing and marker are created first so they are earlier siblings and draw beneath the
        // label and control.
        Image backing = CreateRowBacking(root.transform);
        Text marker = CreateRowMarker(root.transform);

        Text labelText = CreateLabel(root.transform, label, 24,
                                     new Vector2(-190, 0), new Vector2(180, 40));
        labelText.alignment = TextAnchor.MiddleRight;

        GameObject sliderGo = new GameObject("SliderArea");
        RectTransform sliderRt = sliderGo.AddComponent<RectTransform>();
        sliderRt.SetParent(root.transform, false);
        sliderRt.anchoredPosition = new Vector2(130, 0);
        sliderRt.sizeDelta = new Vector2(280, 28);

        // The Slider is added before its parts exist; fillRect and handleRect are wired once those
        // parts are built.
        Slider slider = sliderGo.AddComponent<Slider>();

        // Track — a near-black trench the white handle runs along.
        GameObject bg = new GameObject("Background");
        RectTransform bgRt = bg.AddComponent<RectTransform>();
        bgRt.SetParent(sliderGo.transform, false);
        bgRt.anchorMin = Vector2.zero;
        bgRt.anchorMax = Vector2.one;
        // An inset of 8 at top and bottom leaves a 12-unit track inside the 28-unit slider area.
        bgRt.offsetMin = new Vector2(0, 8);
        bgRt.offsetMax = new Vector2(0, -8);
        Image bgImage = bg.AddComponent<Image>();
        bgImage.color = TrackColor;

        GameObject fillArea = new GameObject("FillArea");
        RectTransform fillAreaRt = fillArea.AddComponent<RectTransform>();
        fillAreaRt.SetParent(sliderGo.transform, false);
        fillAreaRt.anchorMin = Vector2.zero;
        fillAreaRt.anchorMax = Vector2.one;
        // The fill area is inset 12 on each side, the same as the handle slide area, so the fill's
        // end lines up with the handle's centre.
        fillAreaRt.offsetMin = new Vector2(12, 10);
        fillAreaRt.offsetMax = new Vector2(-12, -10);

        GameObject fill = new GameObject("Fill");
        RectTransform fillRt = fill.AddComponent<RectTransform>();
        fillRt.SetParent(fillArea.transform, false);
        // The slider sets the fill's anchors from its value; sizeDelta adds 10 units of width on
        // top of that anchored span.
        fillRt.sizeDelta = new Vector2(10, 0);
        // No sprite, so this is a plain rectangle; it is also passed to the row highlight as an
        // accent.
        Image fillImage = fill.AddComponent<Image>();

        GameObject handleArea = new GameObject("HandleSlideArea");
        RectTransform handleAreaRt = handleArea.AddComponent<RectTransform>();
        handleAreaRt.SetParent(sliderGo.transform, false);
        handleAreaRt.anchorMin = Vector2.zero;
        handleAreaRt.anchorMax = Vector2.one;
        handleAreaRt.offsetMin = new Vector2(12, 0);
        handleAreaRt.offsetMax = new Vector2(-12, 0);

        GameObject handle = new GameObject("Handle");
        RectTransform handleRt = handle.AddComponent<RectTransform>();
        handleRt.SetParent(handleArea.transform, false);
        // The slider anchors the handle across the full height of the slide area, so the 4 is
        // added to the area's 28, giving 32. With width 32 and preserveAspect, the ring draws as a
        // 32x32 circle.
        handleRt.sizeDelta = new Vector2(32, 4);
        Image handleImage = handle.AddComponent<Image>();
        handleImage.sprite = RingSprite;
        handleImage.preserveAspect = true;
        handleImage.color = ControlGraphicColor;

        slider.fillRect = fillRt;
        slider.handleRect = handleRt;
        // The handle image, not the track, receives the ColorBlock tint on selection.
        slider.targetGraphic = handleImage;
        slider.minValue = min;
        slider.maxValue = max;
        // The value is set after min and max so it is clamped to the new range rather than the
        // default 0..1. It is set before the listener is added, so setting the starting value does
        // not call onChanged.
        slider.value = value;
        slider.onValueChanged.AddListener(onChanged);

        StyleSelectionTint(slider);
        // The fill is an accent here, so the highlight can also change how the filled part looks.
        AddRowHighlight(slider, labelText, root.transform, backing, marker, fillImage);
        return slider;
    }

    /// <summary>
    /// An outlined box holding a mark when on — the outlined-square-with-a-mark
    /// the references use.
    /// </summary>
    public static Toggle CreateToggle(Transform parent, string label, Vector2 anchoredPosition,
                                      bool value, UnityEngine.Events.UnityAction<bool> onChanged)
    {
        GameObject root = new GameObject("Toggle_" + label);
        RectTransform rootRt = root.AddComponent<RectTransform>();
        rootRt.SetParent(parent, false);
        rootRt.anchoredPosition = anchoredPosition;
        rootRt.sizeDelta = new Vector2(560, 40);

        Image backing = CreateRowBacking(root.transform);
        Text marker = CreateRowMarker(root.transform);

        Text labelText = CreateLabel(root.transform, label, 24,
                                     new Vector2(-190, 0), new Vector2(180, 40));
        labelText.alignment = TextAnchor.MiddleRight;

        GameObject box = new GameObject("Box");
        RectTransform boxRt = box.AddComponent<RectTransform>();
        boxRt.SetParent(root.transform, false);
        // At x 6 with width 32, the box spans -10 to 22, starting at the same left edge as the
        // slider area.
        boxRt.anchoredPosition = new Vector2(6, 0);
        boxRt.sizeDelta = new Vector2(32, 32);

        Image boxImage = box.AddComponent<Image>();
        boxImage.sprite = OutlineBoxSprite;
        // The box size equals the 32-pixel texture at 100 pixels per unit, so it draws at native
        // size; slicing keeps the 4-pixel ring from thickening if the box is resized.
        boxImage.type = Image.Type.Sliced;
        boxImage.color = ControlGraphicColor;

        GameObject mark = new GameObject("Checkmark");
        RectTransform markRt = mark.AddComponent<RectTransform>();
        markRt.SetParent(box.transform, false);
        markRt.sizeDelta = new Vector2(16, 16);
        // A plain white 16x16 square with no sprite, shown inside the box while the toggle is on.
        Image markImage = mark.AddComponent<Image>();

        // The Toggle sits on the row root. Pointer clicks reach it through the box and mark
        // images, since the label, backing and marker all have raycasting off.
        Toggle toggle = root.AddComponent<Toggle>();
        toggle.targetGraphic = boxImage;
        toggle.graphic = markImage;
        // Set before the listener is added, so the starting state does not call onChanged.
        toggle.isOn = value;
        toggle.onValueChanged.AddListener(onChanged);

        StyleSelectionTint(toggle);
        AddRowHighlight(toggle, labelText, root.transform, backing, marker, markImage);
        return toggle;
    }

    /// <summary>
    /// Value box with an arrow that steps through the options. fonts, when
    /// given, are handed to the dropdown along with the options.
    /// </summary>
    public static MenuDropdown CreateDropdown(Transform parent, string label, Vector2 anchoredPosition,
                                              List<string> options, int startIndex,
                                              System.Action<int> onChanged, List<Font> fonts = null)
    {
        GameObject root = new GameObject("Dropdown_" + label);
        RectTransform rootRt = root.AddComponent<RectTransform>();
        rootRt.SetParent(parent, false);
        rootRt.anchoredPosition = anchoredPosition;
        rootRt.sizeDelta = new Vector2(560, 40);

        Image backing = CreateRowBacking(root.transform);
        Text marker = CreateRowMarker(root.transform);

        Text labelText = CreateLabel(root.transform, label, 24,
                                     new Vector2(-190, 0), new Vector2(180, 40));
        labelText.alignment = TextAnchor.MiddleRight;

        GameObject valueArea = new GameObject("ValueArea");
        RectTransform valueRt = valueArea.AddComponent<RectTransform>();
        valueRt.SetParent(root.transform, false);
        valueRt.anchoredPosition = new Vector2(130, 0);
        valueRt.sizeDelta = new Vector2(300, 36);

        Image areaImage = valueArea.AddComponent<Image>();
        areaImage.sprite = OutlineBoxSprite;
        areaImage.type = Image.Type.Sliced;
        areaImage.color = ControlGraphicColor;

        // Left empty; the dropdown receives it as valueLabel and fills it from its options.
        Text valueText = CreateLabel(valueArea.transform, "", 24, new Vector2(-14, 0), new Vector2(250, 36));
        valueText.alignment = TextAnchor.MiddleCenter;

        Text arrow = CreateLabel(valueArea.transform, ">", 26, new Vector2(132, 2), new Vector2(30, 30));
        // Rotating the ">" glyph by -90 degrees about z makes it point downwards.
        arrow.rectTransform.localRotation = Quaternion.Euler(0, 0, -90);
        // Best fit is off so the arrow keeps size 26 instead of shrinking to fit its 30x30 box.
        arrow.resizeTextForBestFit = false;

        // The dropdown sits on the value area, so that object is both the selectable one and the
        // one passed to the row highlight.
        MenuDropdown dropdown = valueArea.AddComponent<MenuDropdown>();
        dropdown.targetGraphic = areaImage;
        dropdown.valueLabel = valueText;
        // valueLabel is assigned before SetOptions, so the dropdown has its label when the options
        // and start index arrive.
        dropdown.SetOptions(options, startIndex, onChanged, fonts);

        StyleSelectionTint(dropdown);
        AddRowHighlight(dropdown, labelText, root.transform, backing, marker, valueText, arrow);
        return dropdown;
    }

    /// <summary>A control row: label left, wide button showing the current key.
    /// Returns the button and sets its text ref via the out parameter.</summary>
    public static Button CreateKeyRow(Transform parent, string label, Vector2 anchoredPosition,
                                      UnityEngine.Events.UnityAction onClick, out Text keyText)
    {
        GameObject root = new GameObject("Key_" + label);
        RectTransform rootRt = root.AddComponent<RectTransform>();
        rootRt.SetParent(parent, false);
        rootRt.anchoredPosition = anchoredPosition;
        rootRt.sizeDelta = new Vector2(560, 40);

        Image backing = CreateRowBacking(root.transform);
        Text marker = CreateRowMarker(root.transform);

        // The key row's label is wider and further right than other rows: at x -150 with width 260
        // it spans -280 to -20.
        Text labelText = CreateLabel(root.transform, label, 24,
                                     new Vector2(-150, 0), new Vector2(260, 40));
        labelText.alignment = TextAnchor.MiddleRight;

        GameObject areaGo = new GameObject("KeyArea");
        RectTransform areaRt = areaGo.AddComponent<RectTransform>();
        areaRt.SetParent(root.transform, false);
        areaRt.anchoredPosition = new Vector2(130, 0);
        areaRt.sizeDelta = new Vector2(240, 36);

        Image areaImage = areaGo.AddComponent<Image>();
        areaImage.sprite = OutlineBoxSprite;
        areaImage.type = Image.Type.Sliced;
        areaImage.color = ControlGraphicColor;

        // Returned through the out parameter, so the caller can show the bound key and change it
        // later.
        keyText = CreateLabel(areaGo.transform, "", 24, Vector2.zero, new Vector2(220, 36));

        Button button = areaGo.AddComponent<Button>();
        button.targetGraphic = areaImage;
        button.onClick.AddListener(onClick);

        StyleSelectionTint(button);
        AddRowHighlight(button, labelText, root.transform, backing, marker, keyText);
        return button;
    }

    /// <summary>A quiet gold heading for a block of controls, left-aligned
    /// across the full width of the column.</summary>
    public static Text CreateSectionHeading(Transform parent, string title, Vector2 anchoredPosition)
    {
        // Built through CreateLabel, so a long heading can shrink from 30 to 15 by best fit.
        Text text = CreateLabel(parent, title, 30, anchoredPosition, new Vector2(560, 40));
        text.alignment = TextAnchor.MiddleLeft;
        text.color = new Color(1f, 0.94f, 0.72f, 0.9f);
        return text;
    }

    /// <summary>
    /// The app's one button, in plain code. A real rounded plaque stands in
    /// place when its sprites are present, tinting toward highlighted text
    /// when selected; also code so menus need no prefab authoring.
    /// </summary>
    public static Button CreateButton(Transform parent, string label, Vector2 anchoredPosition,
                                      Vector2 size, UnityEngine.Events.UnityAction onClick)
    {
        GameObject go = new GameObject("Button_" + label);
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchoredPosition = anchoredPosition;
        rt.sizeDelta = size;

        Image image = go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        // A null onClick is allowed, for a button whose click is wired elsewhere or not at all.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }

        // The size argument is overridden by the stretch anchors and zero offsets below, so the
        // text always fills the button.
        Text text = CreateLabel(go.transform, label, 28, Vector2.zero, size);
        text.name = "Text";
        RectTransform textRt = text.rectTransform;
        textRt.anchorMin = Vector2.zero;
        textRt.anchorMax = Vector2.one;
        textRt.offsetMin = Vector2.zero;
        textRt.offsetMax = Vector2.zero;

        // Whether the plaque sprite loaded decides the style for this button.
        if (PlaqueNormal != null)
        {
            StylePlaque(button, image, text, size);
        }
        else
        {
            StyleFlat(button, image);
        }

        return button;
    }

    /// <summary>Plaque artwork with palette tinting toward the highlighted text.</summary>
    static void StylePlaque(Button button, Image background, Text text, Vector2 size)
    {
        background.sprite = PlaqueNormal;
        background.type = Image.Type.Sliced;
        background.color = Color.white;
        KeepEndCapsInProportion(background, size);

        // Sprite swap replaces the default colour-tint transition, so highlighted, selected and
        // pressed states show different art instead of a tint.
        button.transition = Selectable.Transition.SpriteSwap;
        button.spriteState = new SpriteState
        {
            highlightedSprite = PlaqueHighlighted,
            selectedSprite = PlaqueHighlighted,
            pressedSprite = PlaqueHighlighted
        };

        text.color = PlaqueTextColor;
        // PlaqueButton gets the label and both colours, so the text colour can change with the
        // button's state.
        PlaqueButton plaque = button.gameObject.AddComponent<PlaqueButton>();
        plaque.label = text;
        plaque.normalTextColor = PlaqueTextColor;
        plaque.highlightedTextColor = PlaqueHighlightedTextColor;
    }

    /// <summary>
    /// Keep the plaque art's end caps from taking more than about a third of
    /// the button's width when the button is narrower than the art.
    /// </summary>
    static void KeepEndCapsInProportion(Image background, Vector2 size)
    {
        // border.x is the left border in texture pixels; dividing by pixelsPerUnit / 100 gives its
        // drawn width in canvas units. For example, a 120-pixel border at 100 ppu on a 300-wide
        // button gives a limit of 102, so the multiplier is 120 / 102 ≈ 1.18 and the cap draws 102
        // wide.
        float bandWidth = background.sprite.border.x / (background.sprite.pixelsPerUnit / 100f);
        float maximumBandWidth = size.x * 0.34f;
        // The lower bound on the limit prevents dividing by zero, or by a tiny width, for a
        // zero-width button.
        if (bandWidth > maximumBandWidth && maximumBandWidth > 0.01f)
        {
            background.pixelsPerUnitMultiplier = bandWidth / maximumBandWidth;
        }
    }

    /// <summary>The palette's dim and warm states for a control that has none of its own.</summary>
    static void StyleSelectionTint(Selectable control)
    {
        ColorBlock colors = control.colors;
        // These colours multiply with the control's white graphics: a dim warm grey at rest and a
        // pale gold when highlighted or selected.
        colors.normalColor = new Color(0.55f, 0.52f, 0.44f);
        colors.highlightedColor = new Color(1f, 0.94f, 0.72f);
        colors.selectedColor = new Color(1f, 0.94f, 0.72f);
        colors.pressedColor = new Color(0.85f, 0.78f, 0.5f);
        // A short fade, so the tint follows quick keyboard or gamepad movement between rows.
        colors.fadeDuration = 0.06f;
        control.colors = colors;
    }

    /// <summary>
    /// Give a control the whole of its row's emphasis: the label, a wash
    /// behind the row, a marker and the control's accents. One cue for every
    /// control, in place of each one inventing its own.
    /// </summary>
    static void AddRowHighlight(Selectable control, Text label, Transform row, Image backing, Text marker,
                                params Graphic[] accents)
    {
        // Added to the control's own object, so its focus events drive the highlight.
        MenuRowHighlight highlight = control.gameObject.AddComponent<MenuRowHighlight>();
        highlight.label = label;
        highlight.row = row;
        highlight.backing = backing;
        highlight.marker = marker;
        highlight.accents = accents;
        // Applies the unfocused look straight away, so the row does not show focus before any
        // selection.
        highlight.ApplyRestState();
    }

    /// <summary>The wash a focused row is lifted with: a dim panel behind the
    /// whole row. The Image is switched off until the row is selected.</summary>
    static Image CreateRowBacking(Transform row)
    {
        GameObject go = new GameObject("Backing");
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.SetParent(row, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        // Offsets of -60 left and +20 right on a 560 row give a wash from -340 to 300, wide enough
        // to cover the marker at -312; 4 units are added above and below.
        rt.offsetMin = new Vector2(-60f, -4);
        rt.offsetMax = new Vector2(20f, 4);

        Image image = go.AddComponent<Image>();
        // A rounded capsule, so the lift reads as a soft bubble behind the row
        // rather than a rectangle edge.
        image.sprite = ChalkSprites.SoftPanel;
        image.type = Image.Type.Sliced;
        // A multiplier of 5 draws the slice borders at a fifth of their size, so the rounding
        // stays small on a 48-unit-tall backing.
        image.pixelsPerUnitMultiplier = 5f;
        // Low alpha keeps the wash faint behind the label and control.
        image.color = new Color(1f, 0.94f, 0.72f, 0.14f);
        image.raycastTarget = false;
        image.enabled = false;
        return image;
    }

    /// <summary>The pointer at the selected row's control — a glyph rather than
    /// a panel, so it marks the row without adding another surface. Hidden
    /// until the row has focus.</summary>
    static Text CreateRowMarker(Transform row)
    {
        // At -312 the marker sits just left of the row's -280 edge and stays inside the backing.
        Text marker = CreateLabel(row, ">", 34, new Vector2(-312, 0), new Vector2(40, 40));
        marker.name = "Marker";
        marker.alignment = TextAnchor.MiddleCenter;
        marker.color = Color.white;
        marker.enabled = false;
        return marker;
    }

    static Sprite MakeRingSprite()
    {
        // Texture centre is 31.5; the ring runs from radius 21 to 30. At distance 25 both fades
        // are 1, so alpha is 1. At 30 the outer fade is 0.5, at 21 the inner fade is 0.5, and at
        // 10 the inner fade is 0, so the middle is clear.
        const int size = 64;
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;

        float center = (size - 1) * 0.5f;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float distance = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));

                // A one-pixel soft edge on both sides of the ring.
                float outerFade = Mathf.Clamp01(30 - distance + 0.5f);
                float innerFade = Mathf.Clamp01(distance - 21 + 0.5f);
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, outerFade * innerFade));
            }
        }
        tex.Apply();
        // 100 pixels per unit with a centre pivot, so the ring is 64 canvas units at native size.
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>
    /// An outlined square the checkmark sits inside — clear middle, white ring.
    /// Drawn rather than typed, because a font square of this size is a solid
    /// box of the same brightness as the check.
    /// </summary>
    static Sprite MakeOutlineBoxSprite()
    {
        const int size = 32;
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Pixels in the outer 4 on any side are opaque; everything inside is clear.
                bool onRing = x < 4 || x >= size - 4 || y < 4 || y >= size - 4;
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, onRing ? 1f : 0f));
            }
        }
        tex.Apply();
        // An 8-pixel border on each side keeps the 4-pixel ring in the unstretched slices when the
        // box is resized; FullRect gives the quad mesh that slicing uses.
        Vector4 border = new Vector4(8, 8, 8, 8);
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f),
                             100f, 0, SpriteMeshType.FullRect, border);
    }

    // ------------------------------------------------------------------
    // Grid navigation
    //
    // Rows wrap top to bottom; moving up or down lands on the same column,
    // or the nearest one a shorter row has.
    // ------------------------------------------------------------------

    public static void LinkGridNavigation(List<Selectable[]> rows)
    {
        // Up and down wrap: row 0's up is the last row, and the last row's down is row 0. With a
        // single row, up and down both point back to that row.
        for (int r = 0; r < rows.Count; r++)
        {
            Selectable[] row = rows[r];
            Selectable[] up = rows[(r - 1 + rows.Count) % rows.Count];
            Selectable[] down = rows[(r + 1) % rows.Count];

            // Left and right do not wrap: the first control has no left neighbour and the last has
            // no right neighbour.
            for (int c = 0; c < row.Length; c++)
            {
                // InRow clamps the column: moving from column 3 into a row of 2 lands on column 1.
                Navigation nav = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = InRow(up, c),
                    selectOnDown = InRow(down, c),
                    selectOnLeft = c > 0 ? row[c - 1] : null,
                    selectOnRight = c < row.Length - 1 ? row[c + 1] : null
                };
                // Explicit navigation replaces Unity's automatic navigation, so only these links
                // are followed.
                row[c].navigation = nav;
                // Sound is attached while linking, so every linked control gets it and a menu
                // needs no separate pass.
                MenuSounds.Attach(row[c]);
            }
        }
    }

    /// <summary>Stack controls vertically without the need to write navigation by hand.</summary>
    public static void LinkVerticalNavigation(List<Selectable> controls)
    {
        // Each control becomes a row of one, so up and down wrap through the list and left and
        // right lead nowhere.
        List<Selectable[]> rows = new List<Selectable[]>();
        foreach (Selectable control in controls)
        {
            rows.Add(new[] { control });
        }
        LinkGridNavigation(rows);
    }

    static Selectable InRow(Selectable[] row, int column)
    {
        // An empty row yields null, so moving into it selects nothing instead of skipping ahead to
        // the next row.
        if (row.Length == 0)
        {
            return null;
        }
        return row[Mathf.Min(column, row.Length - 1)];
    }

    static void StyleFlat(Button button, Image background)
    {
        // Flat fallback: a dark translucent rectangle, with the button's own ColorBlock tinted
        // gold when highlighted, selected or pressed.
        background.color = new Color(0.15f, 0.15f, 0.15f, 0.85f);

        ColorBlock colors = button.colors;
        colors.highlightedColor = new Color(0.9f, 0.85f, 0.6f);
        colors.selectedColor = new Color(0.9f, 0.85f, 0.6f);
        colors.pressedColor = new Color(0.7f, 0.65f, 0.4f);
        button.colors = colors;
    }
}
