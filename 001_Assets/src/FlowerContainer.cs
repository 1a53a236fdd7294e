using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts how many of its slots hold a flower of the configured species.
///
/// When every slot holds a matching flower the container fires once.
/// Emptying it and filling it again back to that same state fires it again.
/// </summary>
public class FlowerContainer : MonoBehaviour
{
    /// <summary>
    /// Looked up once and shared by every basket, not resolved again on each colour read or write.
    /// </summary>
    static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

    public FlowerType acceptedType;
    public Transform slotsParent;

    [Header("Feedback")]
    [Tooltip("Multiplied over the authored base colour while the basket is not yet correctly filled. A completed basket shows its authored colour untouched, so tune the material for the finished look and this for the unfinished one.")]
    public Color unfinishedTint = new Color(0.6118f, 0.4196f, 0.3451f);

    public AudioEvent completedAudioEvent;

    [Tooltip("Seconds the centre-screen completion line stays up.")]
    public float completedMessageSeconds = 2.5f;

    [Header("Tag")]
    [Tooltip("The species tag authored in the prefab, left inactive. Switched on for every basket at once when the tag bundle is accepted, never otherwise.")]
    public GameObject speciesTag;

    public bool IsCorrectlyFilled { get; private set; }
    public bool HoldsAnyFlower { get; private set; }
    public int CorrectlyPlacedCount { get; private set; }
    public int WrongFlowerCount => wrongFlowers.Count;
    public bool HasWrongFlower => wrongFlowers.Count > 0;
    public IReadOnlyList<CarryableItem> WrongFlowers => wrongFlowers;

    // Rebuilt wholesale on every recount so the count, the completion check
    // and the roster all describe the same scan.
    readonly List<CarryableItem> wrongFlowers = new List<CarryableItem>();
    readonly List<CarryableItem> warnLitFlowers = new List<CarryableItem>();
    bool warnLit;
    int lastWrongCount;
    bool wrongCountPrimed;
    bool flashLit;
    Coroutine warnFlash;

    Renderer[] ownRenderers;
    Color[] originalColors;
    bool highlighted;

    bool firstEvaluation = true;

    // A recount also runs on the next update after one is requested, not only on the interval.
    bool recountRequested = true;

    const int RecountInterval = 8;
    int recountOffset;

    void Awake()
    {
        CacheOwnRenderers();
        // Spreads baskets across the eight-frame cycle so they do not all recount on the same
        // frame. For example, an id of -13 gives 5, so this basket recounts when frameCount + 5 is
        // a multiple of 8.
        recountOffset = Mathf.Abs(GetInstanceID()) % RecountInterval;
    }

    void Update()
    {
        if (recountRequested || (Time.frameCount + recountOffset) % RecountInterval == 0)
        {
            recountRequested = false;
            EvaluateCompletion();
            FlashIfNewWrongFlower();
        }

        RefreshWarningGlow();
        ShowTagIfPlaced();
    }

    void FlashIfNewWrongFlower()
    {
        int now = wrongFlowers.Count;
        // The first recount only records a baseline, so flowers already in the basket at start
        // never flash.
        if (!wrongCountPrimed)
        {
            wrongCountPrimed = true;
            lastWrongCount = now;
            return;
        }
        bool newOne = now > lastWrongCount;
        lastWrongCount = now;
        // While the full warning is on, RefreshWarningGlow keeps the basket lit steadily, so a
        // flash would only fight it.
        if (newOne && !WrongBasketAlerts.Full)
        {
            // Two quick pulses when a new wrong flower arrives while the full warning is off.
            if (warnFlash != null)
            {
                StopCoroutine(warnFlash);
                // A stopped coroutine can leave the highlight on. Clearing it first lets the new
                // first pulse actually show, since SetFlashLit ignores a repeated true.
                SetFlashLit(false);
            }
            warnFlash = StartCoroutine(DoubleFlashWarn());
        }
    }

    /// <summary>
    /// Two on/off cycles of 0.13 s each, about 0.52 s in all.
    /// </summary>
    System.Collections.IEnumerator DoubleFlashWarn()
    {
        for (int i = 0; i < 2; i++)
        {
            SetFlashLit(true);
            yield return new WaitForSeconds(0.13f);
            SetFlashLit(false);
            yield return new WaitForSeconds(0.13f);
        }
        warnFlash = null;
    }

    void SetFlashLit(bool lit)
    {
        // Keeps every Show paired with exactly one Hide.
        if (lit == flashLit) return;
        flashLit = lit;
        if (lit) InteractionHighlight.Show(gameObject, InteractionHighlight.Style.Warn);
        else InteractionHighlight.Hide(gameObject, InteractionHighlight.Style.Warn);
    }

    public void RequestRecount()
    {
        recountRequested = true;
    }

    void RefreshWarningGlow()
    {
        bool want = WrongBasketAlerts.Full;
        bool holdsWrong = HasWrongFlower && want;
        if (holdsWrong != warnLit)
        {
            warnLit = holdsWrong;
            if (warnLit) InteractionHighlight.Show(gameObject, InteractionHighlight.Style.Warn);
            else InteractionHighlight.Hide(gameObject, InteractionHighlight.Style.Warn);
        }

        // Walks backwards so RemoveAt does not skip the entry after a removed one.
        for (int i = warnLitFlowers.Count - 1; i >= 0; i--)
        {
            CarryableItem f = warnLitFlowers[i];
            if (f == null || !want || !wrongFlowers.Contains(f))
            {
                InteractionHighlight.Hide(f != null ? f.gameObject : null, InteractionHighlight.Style.Warn);
                warnLitFlowers.RemoveAt(i);
            }
        }

        // With the full warning off, the loop above has already released every flower highlight.
        if (!want) return;
        foreach (CarryableItem f in wrongFlowers)
        {
            // Stops a second Show for a flower that is already lit.
            if (warnLitFlowers.Contains(f)) continue;
            InteractionHighlight.Show(f.gameObject, InteractionHighlight.Style.Warn);
            warnLitFlowers.Add(f);
        }
    }

    void ShowTagIfPlaced()
    {
        if (speciesTag == null) return;
        bool want = GameProgress.TagsPlaced;
        if (speciesTag.activeSelf == want) return;
        // SpeciesTag is added lazily the first time the tag is switched on, and kept after that.
        if (want && speciesTag.GetComponent<SpeciesTag>() == null)
            speciesTag.AddComponent<SpeciesTag>();
        speciesTag.SetActive(want);
    }

    /// <summary>
    /// Renderers that belong to the basket itself rather than to anything
    /// resting in it, so the tint never repaints a flower left in a slot.
    /// </summary>
    void CacheOwnRenderers()
    {
        List<Renderer> kept = new List<Renderer>();
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            // GetComponentInParent also checks the renderer's own object, so anything on or under
            // a carryable item is left out.
            if (r.GetComponentInParent<CarryableItem>() == null)
                kept.Add(r);
        }

        ownRenderers = kept.ToArray();
        originalColors = new Color[ownRenderers.Length];
        for (int i = 0; i < ownRenderers.Length; i++)
        {
            // Renderers without _BaseColor keep a default entry here and are skipped by ApplyTint
            // too, so the two arrays stay index-aligned.
            if (ownRenderers[i].material.HasProperty(BaseColorId))
                originalColors[i] = ownRenderers[i].material.GetColor(BaseColorId);
        }
    }
    public int SlotCount => slotsParent != null ? slotsParent.childCount : 0;

    public int OccupiedCount
    {
        get
        {
            int count = 0;
            // Counts any slot with a child, whether or not that child is a flower.
            foreach (Transform slot in slotsParent)
                if (slot.childCount > 0) count++;
            return count;
        }
    }

    public bool IsFull => FindFirstEmptySlot() == null;

    /// <summary>
    /// Snaps the carried flower into the first empty slot and tells the basket
    /// to recount on the next frame. Returns false when every slot is taken.
    /// </summary>
    public bool TryPlaceFlower(CarryableItem item)
    {
        Transform slot = FindFirstEmptySlot();
        if (slot == null) return false;
        // The flower must be in the slot before painting, because painting reads the slot's
        // sibling index.
        item.OnPlacedInSlot(slot, false);
        PaintToMatchBasket(item, slot);
        RequestRecount();
        return true;
    }

    void PaintToMatchBasket(CarryableItem item, Transform slot)
    {
        // Only flowers of the accepted species are repainted.
        if (item.flowerType != acceptedType) return;
        if (!BasketPaint.TryGet(this, out FlowerPattern.Mode mode, paintColours, out int seed)) return;
        FlowerTint tint = item.GetComponent<FlowerTint>();
        if (tint == null || !tint.HasSwatchMaterials) return;
        paintSlots.Clear();
        // The pattern is rebuilt over every slot, and only this slot's entry is used.
        foreach (Transform s in slotsParent) paintSlots.Add(s);
        FlowerPattern.Assign(mode, paintColours, name, paintSlots, seed, paintPerSlot);
        int idx = slot.GetSiblingIndex();
        // Guards against a pattern with fewer entries than there are slots.
        if (idx < paintPerSlot.Count) tint.ApplySwatch(paintPerSlot[idx]);
    }

    /// <summary>
    /// Reused between placements rather than allocated for each one.
    /// </summary>
    readonly List<Transform> paintSlots = new List<Transform>();
    readonly List<int> paintColours = new List<int>();
    readonly List<int> paintPerSlot = new List<int>();

    public Transform FindFirstEmptySlot()
    {
        // With no slots parent the result is null, which IsFull reads as full.
        if (slotsParent == null) return null;

        foreach (Transform slot in slotsParent)
        {
            if (slot.childCount == 0) return slot;
        }
        return null;
    }

    public void SetHighlighted(bool value)
    {
        if (value == highlighted) return;
        highlighted = value;
        if (highlighted) InteractionHighlight.Show(gameObject);
        else InteractionHighlight.Hide(gameObject);
    }

    void OnDestroy()
    {
        if (highlighted) InteractionHighlight.Hide(gameObject);
        if (warnLit) InteractionHighlight.Hide(gameObject, InteractionHighlight.Style.Warn);
        if (flashLit) InteractionHighlight.Hide(gameObject, InteractionHighlight.Style.Warn);
        foreach (CarryableItem f in warnLitFlowers)
            if (f != null) InteractionHighlight.Hide(f.gameObject, InteractionHighlight.Style.Warn);
        warnLitFlowers.Clear();
    }

    /// <summary>
    /// A silent record was put back into this basket wholesale rather than
    /// through a placement, so the evaluation that would normally catch the
    /// change on the next frame is asked not to announce what is already true.
    /// </summary>
    public void RefreshAfterRestore()
    {
        // Evaluates with announcing suppressed, so a restored complete basket retints without the
        // sound, achievement or toast.
        firstEvaluation = true;
        EvaluateCompletion();
        // Sets the baseline to the restored wrong flowers so they do not trigger a flash.
        lastWrongCount = wrongFlowers.Count;
        wrongCountPrimed = true;
        // The recount just done covers any pending request.
        recountRequested = false;
    }

    void EvaluateCompletion()
    {
        bool nowComplete = RecountCorrectlyPlaced();

        // The first evaluation always runs through, so the initial tint is applied even when
        // nothing changed.
        if (nowComplete == IsCorrectlyFilled && !firstEvaluation) return;

        bool wasAnnounced = !firstEvaluation;
        firstEvaluation = false;
        IsCorrectlyFilled = nowComplete;

        RefreshTint();

        // Announces only on a transition to complete after the first evaluation. Becoming
        // incomplete only retints.
        if (IsCorrectlyFilled && wasAnnounced)
            AnnounceCompletion();
    }

    void AnnounceCompletion()
    {
        Debug.Log($"{acceptedType} basket correctly filled.");

        UnwiseAudioManager.PostEvent(completedAudioEvent, gameObject);

        Achievements.Unlock("ACH_FIRST_BASKET");

        if (HudController.Instance != null)
        {
            string message = string.Format(GameText.Get("basket.complete"), GameText.SpeciesName(acceptedType));
            HudController.Instance.ShowToast(message, completedMessageSeconds);
        }
    }

    /// <returns>True when every slot exists and every flower in it matches.</returns>
    bool RecountCorrectlyPlaced()
    {
        CorrectlyPlacedCount = 0;
        HoldsAnyFlower = false;
        wrongFlowers.Clear();

        // A basket with no slots can never be complete.
        if (slotsParent == null || slotsParent.childCount == 0) return false;

        foreach (Transform slot in slotsParent)
        {
            if (slot.childCount == 0) continue;
            HoldsAnyFlower = true;

            // Only a slot's first child is examined. A child without CarryableItem still counts as
            // holding something, but is neither correct nor wrong.
            CarryableItem flower = slot.GetChild(0).GetComponent<CarryableItem>();
            if (flower == null) continue;

            if (flower.flowerType == acceptedType)
                CorrectlyPlacedCount++;
            else
                wrongFlowers.Add(flower);
        }

        // For example, 5 slots with 5 matches gives true. 4 matches and one empty slot gives
        // false.
        return CorrectlyPlacedCount == slotsParent.childCount;
    }

    void RefreshTint()
    {
        // Complete it reverts to the authored colour exactly. Multiplying by white is the identity.
        Color tint = IsCorrectlyFilled ? Color.white : unfinishedTint;
        ApplyTint(tint);
    }

    void ApplyTint(Color tint)
    {
        for (int i = 0; i < ownRenderers.Length; i++)
        {
            if (ownRenderers[i].material.HasProperty(BaseColorId))
                ownRenderers[i].material.SetColor(BaseColorId, originalColors[i] * tint);
        }
    }
}
