using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// Picks a basket's colours inside the game's own world: a layout of patterns
/// across the palette, one pattern at a time. The menu is built in code on an
/// overlay canvas.
///
/// Moving further than [cancelRange] from the basket cancels the pass.
///
/// It drives the same [FlowerTint] as the flow. A colour is applied live while
/// the player picks, so what the cursor rests on is what shows on the flower,
/// and Cancel puts back what was there to begin with. Apply keeps it and
/// remembers the pick against the basket.
public class FlowerPaintMenu : MonoBehaviour
{
    [Header("Card")]
    public float cardWidth = 560f;
    public float swatchSize = 82f;
    public float swatchGap = 12f;
    public int swatchColumns = 5;

    [Header("Behaviour")]
    [Tooltip("Cancel if the player ends up further than this from the basket " +
             "being painted.")]
    public float cancelRange = 4.5f;

    public bool IsOpen { get; private set; }

    /// Every flower painted in the pass, in the order they were given.
    private readonly List<FlowerTint> targets = new List<FlowerTint>();

    /// Their swatches when the pass opened, put back on Cancel.
    private readonly List<int> previousSwatches = new List<int>();

    /// The basket's slots in order, held so a colour lands on the same flower
    /// every time.
    private readonly List<Transform> basketSlots = new List<Transform>();

    /// Which basket slot each target sits in, so its colour can be read back off
    /// the pattern that has been laid out.
    private readonly List<int> slotOfTarget = new List<int>();

    /// The swatch every basket slot takes under the current picks.
    private readonly List<int> swatchPerSlot = new List<int>();

    /// The chosen colours, kept sorted so the order a player added them in
    /// never decides which arrangement a mix lays out.
    private readonly List<int> chosen = new List<int>();

    /// The basket's last choice, read back at Open.
    private readonly List<int> rememberedColours = new List<int>();

    private FlowerContainer targetContainer;
    private FlowerPattern.Mode mode;
    private int cursor;
    private int seed;
    private Sprite iconSprite;

    private Canvas canvas;
    private RectTransform card;
    private Text statusLabel;
    private Button rerollButton;
    private Button applyButton;
    private Button cancelButton;

    private readonly List<Button> patternButtons = new List<Button>();
    private readonly List<Image> patternUnderlines = new List<Image>();

    private readonly List<Button> swatchButtons = new List<Button>();
    private readonly List<Image> swatchIcons = new List<Image>();
    private readonly List<Image> swatchTicks = new List<Image>();
    private readonly List<Image> swatchFrames = new List<Image>();

    private MenuNavigation navigation;
    private bool rerollShown;

    private bool painted;

    /// True only when there is a colour pattern to work with: a basket with
    /// more than one flower. A lone flower paints a single colour with none of
    /// the pattern machinery shown.
    public bool PatternsAvailable => targetContainer != null && targets.Count > 1;

    /// The reroll only means something over a pattern that has an arrangement
    /// to redraw: Mix, fed more than one colour.
    public bool CanReroll => PatternsAvailable &&
                             mode == FlowerPattern.Mode.Mix && chosen.Count > 1;

    /// Opens the picker over one flower or a small bunch and reports whether it
    /// could, so an empty list simply does nothing.
    ///
    /// Given a [container] the patterns are laid out across its slots and the
    /// pick is remembered against it. Given none, every flower takes the same
    /// single colour with nothing remembered.
    public bool Open(List<FlowerTint> flowers, FlowerType iconType,
                     FlowerContainer container)
    {
        // These three lists stay index-aligned: entry i of each describes the same flower. Cancel
        // and PreviewPattern both depend on that pairing.
        targets.Clear();
        slotOfTarget.Clear();
        previousSwatches.Clear();

        // Slots must be gathered before the loop below, which looks each flower's parent up in
        // them.
        CollectSlots(container);
        foreach (FlowerTint flower in flowers)
        {
            // Null flowers and flowers without swatch materials are skipped, so targets can be
            // shorter than the list passed in.
            if (flower == null || !flower.HasSwatchMaterials) continue;
            // A flower whose parent is not one of the basket's slots also gets -1 from IndexOf.
            // PreviewPattern then gives it the first chosen colour.
            targets.Add(flower);

            // Without a container there is no slot to key the colour against.
            slotOfTarget.Add(container != null
                ? basketSlots.IndexOf(flower.transform.parent)
                : -1);
            previousSwatches.Add(flower.swatchIndex);
        }

        // Returning here leaves the menu closed, with no highlight or cursor change to undo.
        if (targets.Count == 0)
        {
            return false;
        }

        targetContainer = container;
        // Lit up for the length of the pass, where there is a basket to point at.
        if (targetContainer != null) targetContainer.SetHighlighted(true);

        mode = FlowerPattern.Mode.Solid;
        // Clamped because the cursor indexes the swatch buttons when the card is built.
        cursor = Mathf.Clamp(targets[0].swatchIndex, 0, FlowerPalette.Count - 1);
        chosen.Clear();
        chosen.Add(cursor);
        seed = 1;

        // Stays false until a colour is previewed, so an Apply with no pick leaves the remembered
        // paint untouched.
        painted = false;
        // Runs after the defaults above, so they stand when nothing was remembered. It only sets
        // the picks; the flowers keep their current colours until the player picks one.
        OpenOnRememberedPaint();

        // Must come before BuildCard, which puts this sprite on every swatch.
        iconSprite = FindIcon(iconType);

        IsOpen = true;

        // Free the cursor so the player can pick with the mouse while the menu is up.
        if (GameFlow.instance != null)
        {
            GameFlow.instance.BeginOverlay();
            GameFlow.instance.UnlockCursor();
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        // Refresh does nothing until the canvas exists, so the card is built first.
        BuildCard(iconType);
        Refresh();
        return true;
    }

    /// Gathers the basket's slots in order. Every paint in a pass reads this
    /// list, so one colour lands on the same flower every time a pattern is
    /// redrawn.
    private void CollectSlots(FlowerContainer container)
    {
        basketSlots.Clear();
        if (container == null || container.slotsParent == null) return;

        foreach (Transform child in container.slotsParent)
        {
            basketSlots.Add(child);
        }
    }

    /// Lays out what the basket was last painted with, where there is such a
    /// pick to go back to.
    private void OpenOnRememberedPaint()
    {
        if (!PatternsAvailable) return;
        if (!BasketPaint.TryGet(targetContainer, out FlowerPattern.Mode rememberedMode,
                                rememberedColours, out int rememberedSeed)) return;

        mode = rememberedMode;
        seed = rememberedSeed;

        chosen.Clear();
        chosen.AddRange(rememberedColours);
        // Sorted to keep the chosen list's ordering rule. For Solid, only the lowest colour is
        // kept.
        chosen.Sort();
        if (mode == FlowerPattern.Mode.Solid) chosen.RemoveRange(1, chosen.Count - 1);

        cursor = chosen[0];
    }

    public void Apply()
    {
        // The flowers already show the previewed colours, so Apply only records them and reapplies
        // nothing.
        if (painted && targetContainer != null)
        {
            // A lone flower is always stored as Solid.
            FlowerPattern.Mode applied =
                PatternsAvailable ? mode : FlowerPattern.Mode.Solid;
            BasketPaint.Remember(targetContainer, applied, chosen, seed);
        }
        Close();
    }

    public void Cancel()
    {
        // Runs before Close, which clears the lists that pair each flower with its old swatch.
        for (int index = 0; index < targets.Count; index++)
        {
            targets[index].ApplySwatch(previousSwatches[index]);
        }
        Close();
    }

    private void Close()
    {
        // Guards against closing twice. Targets are already empty by then, so a stray Cancel
        // restores nothing.
        if (!IsOpen) return;
        IsOpen = false;

        if (targetContainer != null)
        {
            targetContainer.SetHighlighted(false);
            targetContainer = null;
        }

        targets.Clear();
        basketSlots.Clear();
        slotOfTarget.Clear();
        previousSwatches.Clear();

        if (canvas != null)
        {
            // Destroying the canvas takes every button and image with it. The lists still hold
            // those destroyed references until the next BuildCard clears them.
            Destroy(canvas.gameObject);
            canvas = null;
        }

        navigation = null;

        // Re-lock the cursor so play can resume without stray mouse look.
        if (GameFlow.instance != null) { GameFlow.instance.EndOverlay(); GameFlow.instance.LockCursor(); }
        else { Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false; }
    }

    private void Update()
    {
        if (!IsOpen) return;
        // The distance is measured from this menu's own transform. Without a basket there is
        // nothing to measure against, so the range never cancels.
        if (targetContainer != null &&
            Vector3.Distance(transform.position, targetContainer.transform.position) > cancelRange)
        {
            Cancel();
        }
    }

    /// The cursor moving over a swatch, whether by a mouse or by d-pad: the
    /// card follows the swatch the cursor rests on.
    private void OnSwatchCursor(int index)
    {
        // Mouse and d-pad can both report the same swatch; the repeat is ignored.
        if (index == cursor) return;
        cursor = index;
        Refresh();
    }

    /// The cursor left a swatch. With a single colour in play it returns to
    /// the chosen one.
    private void OnSwatchCursorLeft(int index)
    {
        // Only the swatch the cursor is on can move it back. In a mix, the cursor stays on the
        // last swatch visited, so the status line keeps describing that one.
        if (!IsOpen || index != cursor) return;
        if (mode == FlowerPattern.Mode.Solid || !PatternsAvailable)
        {
            cursor = chosen[0];
            Refresh();
        }
    }

    private void OnSwatchPressed(int index)
    {
        cursor = index;

        if (mode == FlowerPattern.Mode.Solid || !PatternsAvailable)
        {
            chosen.Clear();
            chosen.Add(cursor);
        }
        else if (chosen.Contains(cursor))
        {
            // The last colour can't be removed, so chosen is never empty; chosen[0] is read
            // without a check elsewhere.
            if (chosen.Count > 1) chosen.Remove(cursor);
        }
        else
        {
            // Example: chosen {2, 5}, press 3, gives {2, 3, 5}.
            chosen.Add(cursor);
            chosen.Sort();
        }

        PreviewAndRefresh();
    }

    private void OnPatternPressed(FlowerPattern.Mode newMode)
    {
        if (!PatternsAvailable) return;

        bool changed = newMode != mode;
        mode = newMode;

        // Stepping down to Solid shows one colour, so the chosen set is
        // narrowed to match. Under the cursor if it's part of the set, else
        // the first one.
        if (changed && mode == FlowerPattern.Mode.Solid) KeepOneColourOfTheMix();

        // A fresh mix starts at a fresh arrangement.
        if (mode == FlowerPattern.Mode.Mix) seed++;

        // Pressing Mix while already in Mix draws a new arrangement, much like a reroll. Pressing
        // Solid while already in Solid does nothing.
        if (changed || mode == FlowerPattern.Mode.Mix) PreviewAndRefresh();
    }

    /// Trims the chosen set down to the colour the cursor is on, or the first
    /// one when the cursor is not on a chosen colour.
    private void KeepOneColourOfTheMix()
    {
        // Example: chosen {1, 4, 7} with the cursor on 4 keeps {4}; with the cursor on 9 it keeps
        // {1}.
        int keep = chosen.Contains(cursor) ? cursor : chosen[0];
        chosen.Clear();
        chosen.Add(keep);
        cursor = keep;
    }

    private void Reroll()
    {
        // Guarded by the same test that decides whether the button is shown.
        if (!CanReroll) return;
        seed++;
        PreviewAndRefresh();
    }

    private void PreviewAndRefresh()
    {
        PreviewPattern();
        Refresh();
    }

    private void PreviewPattern()
    {
        // Marks the pass as changed, which Apply needs before it remembers anything.
        painted = true;

        // The basket's name goes to the pattern, or this menu's own where
        // there is no basket.
        string basketName = targetContainer != null ? targetContainer.name : name;
        // swatchPerSlot is the output here, one swatch per basket slot, read back in the loop
        // below.
        FlowerPattern.Assign(mode, chosen, basketName,
                             basketSlots, seed, swatchPerSlot);

        for (int index = 0; index < targets.Count; index++)
        {
            int slot = slotOfTarget[index];
            // A flower with no slot (-1, or no basket) or a slot past the laid-out list takes the
            // first chosen colour.
            bool usable = slot >= 0 && slot < swatchPerSlot.Count;
            targets[index].ApplySwatch(usable ? swatchPerSlot[slot] : chosen[0]);
        }
    }

    private void BuildCard(FlowerType iconType)
    {
        patternButtons.Clear();
        patternUnderlines.Clear();
        swatchButtons.Clear();
        swatchIcons.Clear();
        swatchTicks.Clear();
        swatchFrames.Clear();

        canvas = RuntimeUI.CreateCanvas("PaintCardCanvas", 25);
        canvas.transform.SetParent(transform, false);
        RectTransform backdrop = RuntimeUI.CreatePanel(canvas.transform, "PaintCard");

        // Laid out from the top of the card down: the icon and title, then
        // the grid rows, the status line, and the buttons. The height follows,
        // so the reroll row never overlaps the buttons.
        int swatchRows = Mathf.CeilToInt((float)FlowerPalette.Count / swatchColumns);
        float gridHeight = swatchRows * (swatchSize + swatchGap);

        // Example: 12 palette colours in 5 columns make 3 rows, so gridHeight is 3 × 94 = 282.
        // With patterns, the card is 250 + 80 + 282 + 70 + 80 + 110 = 872 tall.
        float cardHeight = 250f + (PatternsAvailable ? 80f : 0f) +
                           gridHeight + 70f + 80f + 110f;

        card = new GameObject("Card").AddComponent<RectTransform>();
        card.SetParent(backdrop, false);
        // Pinned to the right edge, vertically centred, 40 units in from the edge.
        card.anchorMin = new Vector2(1f, 0.5f);
        card.anchorMax = new Vector2(1f, 0.5f);
        card.pivot = new Vector2(1f, 0.5f);
        card.anchoredPosition = new Vector2(-40f, 0f);
        card.sizeDelta = new Vector2(cardWidth, cardHeight);
        RuntimeUI.StyleAsCard(card.gameObject.AddComponent<Image>(),
                              new Color(0.06f, 0.05f, 0.04f, 0.78f));

        // Children are centre-anchored, so y counts from the card's middle. This starts 20 below
        // the top edge, and each block below lowers it by the height it takes.
        float top = cardHeight * 0.5f - 20f;

        Image icon = CreateChild(card, "Icon", new Vector2(0f, top - 50f),
                                 new Vector2(96f, 96f)).gameObject.AddComponent<Image>();
        icon.sprite = iconSprite;
        icon.preserveAspect = true;
        icon.raycastTarget = false;
        icon.color = ChalkColor;
        top -= 110f;

        Text title = RuntimeUI.CreateLabel(card, TitleFor(iconType), 36,
                                           new Vector2(0f, top - 20f),
                                           new Vector2(cardWidth - 40f, 50f));
        title.color = ChalkColor;
        top -= 70f;

        var rows = new List<Selectable[]>();

        if (PatternsAvailable)
        {
            rows.Add(BuildPatternRow(top - 26f));
            top -= 80f;
        }

        for (int row = 0; row < swatchRows; row++)
        {
            rows.Add(BuildSwatchRow(row, top - swatchSize * 0.5f));
            top -= swatchSize + swatchGap;
        }

        statusLabel = RuntimeUI.CreateLabel(card, "", 28,
                                            new Vector2(0f, top - 26f),
                                            new Vector2(cardWidth - 40f, 44f));
        statusLabel.color = ChalkColor;
        top -= 70f;

        rerollButton = RuntimeUI.CreateButton(card, GameText.Get("paint.reroll"),
                                              new Vector2(0f, top - 28f),
                                              new Vector2(260f, 54f), Reroll);
        rows.Add(new Selectable[] { rerollButton });
        top -= 80f;

        applyButton = RuntimeUI.CreateButton(card, GameText.Get("paint.apply"),
                                             new Vector2(-125f, top - 32f),
                                             new Vector2(230f, 58f), Apply);
        cancelButton = RuntimeUI.CreateButton(card, GameText.Get("paint.cancel"),
                                              new Vector2(125f, top - 32f),
                                              new Vector2(230f, 58f), Cancel);
        rows.Add(new Selectable[] { applyButton, cancelButton });

        // Tells the player what the stick or d-pad does here, in its settled
        // form.
        MenuHintBar.Create(canvas.transform, settled: true);

        // The first selection is the swatch under the cursor; the clamp in Open keeps that index
        // in range.
        navigation = MenuNavigation.Attach(canvas.gameObject, card,
                                           swatchButtons[cursor], Cancel);

        // rerollShown still holds the last pass's value here. The Refresh right after BuildCard
        // relinks if it no longer matches.
        LinkNavigation();
    }

    private Selectable[] BuildPatternRow(float y)
    {
        int modeCount = FlowerPattern.Modes.Length;
        float gap = 8f;
        // Example: at width 560 with three modes, each is (520 − 16) / 3 = 168 wide, and the first
        // is centred at −176.
        float width = (cardWidth - 40f - gap * (modeCount - 1)) / modeCount;
        float left = -(cardWidth - 40f) * 0.5f + width * 0.5f;

        var buttons = new Selectable[modeCount];
        for (int index = 0; index < modeCount; index++)
        {
            FlowerPattern.Mode patternMode = FlowerPattern.Modes[index];
            float x = left + index * (width + gap);

            // patternMode is declared inside the loop, so each button's lambda keeps its own mode.
            Button button = RuntimeUI.CreateButton(card, FlowerPattern.DisplayName(patternMode),
                                                   new Vector2(x, y), new Vector2(width, 50f),
                                                   () => OnPatternPressed(patternMode));
            patternButtons.Add(button);
            buttons[index] = button;

            // The underline marks the chosen mode in chalk.
            Image underline = CreateChild(card, "Underline", new Vector2(x, y - 33f),
                                          new Vector2(width * 0.5f, 5f)).gameObject.AddComponent<Image>();
            underline.color = ChalkColor;
            underline.raycastTarget = false;
            // Underlines are added in Modes order; RefreshPatternRow matches them by index.
            patternUnderlines.Add(underline);
        }
        return buttons;
    }

    private Selectable[] BuildSwatchRow(int rowIndex, float y)
    {
        int first = rowIndex * swatchColumns;
        int count = Mathf.Min(swatchColumns, FlowerPalette.Count - first);
        float step = swatchSize + swatchGap;
        // A short last row is centred on its own. Example: 5 swatches at a step of 94 span x =
        // −188 to 188.
        float left = -(count - 1) * step * 0.5f;

        var buttons = new Selectable[count];
        for (int column = 0; column < count; column++)
        {
            // A fresh local for each swatch, captured by the click lambda below. Capturing column
            // instead would share one variable across the whole loop, and every button would
            // report its final value.
            int index = first + column;
            float x = left + column * step;

            RectTransform slot = CreateChild(card, "Swatch_" + FlowerPalette.NameOf(index),
                                             new Vector2(x, y), new Vector2(swatchSize, swatchSize));

            // The hollow box frames the focused swatch. It sits behind the
            // icon: each swatch shows the flower's icon carrying the colour
            // that swatch stands for.
            Image frame = slot.gameObject.AddComponent<Image>();
            frame.sprite = RuntimeUI.OutlineBoxSprite;
            frame.type = Image.Type.Sliced;
            // Clear until the cursor arrives; SwatchCursor lights it.
            frame.color = new Color(1f, 1f, 1f, 0f);
            swatchFrames.Add(frame);

            Image icon = CreateChild(slot, "Icon", Vector2.zero,
                                     new Vector2(swatchSize - 14f, swatchSize - 14f))
                         .gameObject.AddComponent<Image>();
            icon.sprite = iconSprite;
            icon.preserveAspect = true;
            icon.raycastTarget = false;
            // Added in palette order, so the icon at list index i shows palette colour i, which
            // RefreshSwatches relies on.
            swatchIcons.Add(icon);

            // Picked colours carry a chalk tick in the corner: a mix shows
            // several colours at once, so the icon tint alone can't tell picked
            // from not.
            Image tick = CreateChild(slot, "Tick", new Vector2(swatchSize * 0.3f, -swatchSize * 0.3f),
                                     new Vector2(30f, 30f)).gameObject.AddComponent<Image>();
            tick.sprite = ChalkSprites.Tick;
            tick.color = ChalkColor;
            tick.raycastTarget = false;
            swatchTicks.Add(tick);

            Button button = slot.gameObject.AddComponent<Button>();
            button.targetGraphic = frame;
            // No built-in transition: SwatchCursor alone drives the frame colour.
            button.transition = Selectable.Transition.None;
            button.onClick.AddListener(() => OnSwatchPressed(index));
            swatchButtons.Add(button);

            // Marks the swatch the d-pad or the mouse is on.
            SwatchCursor cursorWatch = slot.gameObject.AddComponent<SwatchCursor>();
            cursorWatch.index = index;
            cursorWatch.onCursor = OnSwatchCursor;
            cursorWatch.onCursorLeft = OnSwatchCursorLeft;
            cursorWatch.frame = frame;

            buttons[column] = button;
        }
        return buttons;
    }

    private void LinkNavigation()
    {
        var rows = new List<Selectable[]>();

        if (PatternsAvailable)
        {
            rows.Add(patternButtons.ToArray());
        }

        for (int first = 0; first < swatchButtons.Count; first += swatchColumns)
        {
            int count = Mathf.Min(swatchColumns, swatchButtons.Count - first);
            var row = new Selectable[count];
            for (int column = 0; column < count; column++)
            {
                row[column] = swatchButtons[first + column];
            }
            rows.Add(row);
        }

        // The reroll row is linked only while it is shown, so the d-pad never lands on a hidden
        // button.
        if (rerollShown) rows.Add(new Selectable[] { rerollButton });
        rows.Add(new Selectable[] { applyButton, cancelButton });

        RuntimeUI.LinkGridNavigation(rows);
    }

    private static RectTransform CreateChild(Transform parent, string name,
                                             Vector2 anchoredPosition, Vector2 size)
    {
        GameObject go = new GameObject(name);
        RectTransform rect = go.AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = anchoredPosition;
        rect.sizeDelta = size;
        return rect;
    }

    /// The flower's name, or an in-hand title when there is no basket.
    private string TitleFor(FlowerType type)
    {
        string shown = FlowerProgress.DisplayName(type);
        return targetContainer != null
            ? shown
            : GameText.Get("paint.inHand", shown);
    }

    private Color ChalkColor =>
        HudController.Instance != null ? HudController.Instance.chalkColor : Color.white;

    private Sprite FindIcon(FlowerType type)
    {
        HudController hud = HudController.Instance;
        if (hud != null && hud.carousel != null && hud.carousel.iconSet != null)
        {
            Sprite sprite = hud.carousel.iconSet.For(type);
            if (sprite != null) return sprite;
        }

        // No icon to draw from, so still show a shape: every swatch would
        // otherwise go blank and the grid read as empty boxes.
        return Resources.GetBuiltinResource<Sprite>("UI/Skin/Knob.psd");
    }

    private void Refresh()
    {
        if (canvas == null) return;

        RefreshPatternRow();
        RefreshSwatches();
        RefreshStatus();
        RefreshReroll();
    }

    private void RefreshPatternRow()
    {
        for (int index = 0; index < patternUnderlines.Count; index++)
        {
            patternUnderlines[index].enabled = FlowerPattern.Modes[index] == mode;
        }
    }

    private void RefreshSwatches()
    {
        for (int index = 0; index < swatchIcons.Count; index++)
        {
            bool picked = chosen.Contains(index);
            // Picked colours and the one under the cursor show at full strength; the rest are
            // dimmed to 0.55.
            float alpha = picked || index == cursor ? 1f : 0.55f;

            swatchIcons[index].color = SwatchDisplayColor(index, alpha);
            swatchTicks[index].enabled = picked;
        }
    }

    private void RefreshStatus()
    {
        string name = FlowerPalette.DisplayName(cursor);

        if (!PatternsAvailable || mode == FlowerPattern.Mode.Solid)
        {
            RuntimeUI.SetText(statusLabel, name);
        }
        else if (chosen.Contains(cursor))
        {
            RuntimeUI.SetText(statusLabel, GameText.Get("paint.inMix", name, chosen.Count));
        }
        else
        {
            RuntimeUI.SetText(statusLabel, GameText.Get("paint.notInMix", name));
        }
    }

    private void RefreshReroll()
    {
        bool show = CanReroll;
        rerollButton.gameObject.SetActive(show);

        // Links are rebuilt only when visibility flips, not on every Refresh.
        if (show != rerollShown)
        {
            rerollShown = show;
            LinkNavigation();
        }
    }

    /// What a swatch displays: the colour it stands for, with the first
    /// swatch showing the flower's own natural colour.
    private Color SwatchDisplayColor(int index, float alpha)
    {
        Color color = FlowerPalette.Swatches[index].color;
        if (index == 0 && targets.Count > 0)
        {
            color = targets[0].NaturalColor;
        }

        // Mostly the swatch's own colour, with chalk showing through, so
        // every icon reads as a chalk drawing rather than flat paint at
        // HUD size.
        color = Color.Lerp(color, Color.white, 0.15f);
        color.a = alpha;
        return color;
    }

    /// Stands behind a swatch's flower icon, with a hollow outline box showing
    /// it's the one under the cursor, and reports the cursor to the menu.
    private class SwatchCursor
        : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public int index;
        public System.Action<int> onCursor;
        public System.Action<int> onCursorLeft;
        public Image frame;

        /// <summary>
        /// Hover and selection are tracked separately, so the frame stays lit while either holds,
        /// such as when the mouse leaves a swatch the d-pad still selects. The menu is told the
        /// cursor left either way.
        /// </summary>
        private bool hovered;
        private bool selected;

        public void OnSelect(BaseEventData eventData)
        {
            selected = true;
            Refresh();
            onCursor?.Invoke(index);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            selected = false;
            Refresh();
            onCursorLeft?.Invoke(index);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
            Refresh();
            onCursor?.Invoke(index);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
            Refresh();
            onCursorLeft?.Invoke(index);
        }

        private void Refresh()
        {
            if (frame != null) frame.color = new Color(1f, 0.94f, 0.72f, hovered || selected ? 1f : 0f);
        }
    }
}
