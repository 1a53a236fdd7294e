using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Keeps a count of how many flowers are sorted.
// Refreshes itself on a timer so nothing needs to tell it a flower changed.
public class SortedCounterUI : MonoBehaviour
{
    [Tooltip("Text key (Resources/Text) around the numbers. {0} is the sorted count, {1} the total.")]
    public string format = "hud.sorted";
    [Tooltip("Seconds between recounts. The number rarely changes, so this needn't be every frame.")]
    public float refreshInterval = 0.25f;

    [Header("Screenshots")]
    [Tooltip("Show this instead of the live sorted count. -1 shows the real figure. TidyUp > Screenshot sets it.")]
    public int displaySortedOverride = -1;

    [Header("Pop")]
    [Tooltip("How much the label swells the moment the count goes up.")]
    public float popScale = 1.12f;
    public float popDuration = 0.3f;

    public UnityEngine.UI.Text label;

    FlowerContainer[] containers;
    int totalFlowers;
    /// <summary>
    /// -1 is never a real count, so the first refresh after Recount always writes the label.
    /// </summary>
    int sortedFlowers = -1;
    float refreshTimer;
    float popTimer;

    public int TotalFlowers => totalFlowers;

    // Shows a fixed value instead of the live count, for screenshots.
    public void Freeze(int value)
    {
        displaySortedOverride = value;
        RefreshNow();   // shown straight away
    }

    void OnEnable()
    {
        Recount();
    }

    /// <summary>
    /// Call again when containers or flowers are added or removed; the timer recounts only sorted
    /// flowers, never the totals.
    /// </summary>
    public void Recount()
    {
        containers = FindObjectsByType<FlowerContainer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        // Every CarryableItem counts towards the total, inactive ones included, not just those in
        // containers.
        totalFlowers = FindObjectsByType<CarryableItem>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length;
        sortedFlowers = -1;   // so the first refresh lands the label, rather than comparing against a stale count
        refreshTimer = 0f;
        RefreshNow();
    }

    void Update()
    {
        // Unscaled, so it keeps counting while the game is paused.
        refreshTimer -= Time.unscaledDeltaTime;
        if (refreshTimer <= 0f)
        {
            // Reset to the full interval rather than added to, so a long frame doesn't trigger
            // catch-up refreshes.
            refreshTimer = refreshInterval;
            RefreshNow();
        }

        AnimatePop();
    }

    void RefreshNow()
    {
        // Nothing is written before Recount has run or without a label.
        if (label == null || containers == null)
            return;

        // An override of 0 or more wins over the live count; a negative one means live.
        int sorted = displaySortedOverride >= 0 ? displaySortedOverride : CountSorted();
        // An unchanged count skips both the text rebuild and the pop. After Recount the old value
        // is -1, so the next value is written without popping.
        if (sorted == sortedFlowers)
            return;

        // Rising means a flower went in the right place, so let the label celebrate it.
        if (sorted > sortedFlowers && sortedFlowers >= 0)
            popTimer = popDuration;

        sortedFlowers = sorted;
        RuntimeUI.SetText(label, GameText.Get(format, sortedFlowers, totalFlowers));
    }

    int CountSorted()
    {
        int total = 0;
        foreach (FlowerContainer container in containers)
        {
            // Destroyed containers compare equal to null in Unity and are skipped.
            if (container == null)
                continue;
            total += container.CorrectlyPlacedCount;
        }
        return total;
    }

    void AnimatePop()
    {
        if (label == null)
            return;

        popTimer = Mathf.Max(0f, popTimer - Time.unscaledDeltaTime);
        // t runs from 1 down to 0 as popTimer drains; 0.15 of 0.3 s left gives scale 1.06. A zero
        // duration means no pop.
        float t = popDuration <= 0f ? 0f : popTimer / popDuration;
        label.rectTransform.localScale = Vector3.one * Mathf.Lerp(1f, popScale, t);
    }
}
