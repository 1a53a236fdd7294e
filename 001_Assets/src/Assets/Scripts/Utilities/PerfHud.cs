/*
 * Draws a small on-screen box showing a smoothed frame rate and the number of carryable items,
 * with how many are dormant; the items are rescanned every half second of unscaled time rather
 * than every frame.
 */
using UnityEngine;
using UnityEngine.Profiling;

public class PerfHud : MonoBehaviour
{
    float smoothedDeltaTime;
    float refreshTimer;
    int totalFlowers;
    int dormantFlowers;

    void Update()
    {
        // Moves 10% toward each new delta, so one slow frame barely shifts the reading.
        smoothedDeltaTime = Mathf.Lerp(smoothedDeltaTime, Time.unscaledDeltaTime, 0.1f);
        refreshTimer += Time.unscaledDeltaTime;
        if (refreshTimer >= 0.5f)
        {
            refreshTimer = 0f;
            RefreshCounts();
        }
    }

    void RefreshCounts()
    {
        CarryableItem[] all = FindObjectsByType<CarryableItem>(FindObjectsSortMode.None);
        totalFlowers = all.Length;
        dormantFlowers = 0;
        foreach (var item in all)
            if (item.IsDormant)
                dormantFlowers++;
    }

    void OnGUI()
    {
        float ms = smoothedDeltaTime * 1000f;
        // The smoothed delta starts at zero, so the clamp stops a divide by zero and caps the
        // reading at 10000 fps.
        float fps = 1f / Mathf.Max(0.0001f, smoothedDeltaTime);
        string text = fps.ToString("F0") + " fps  (" + ms.ToString("F1") + " ms)\n"
            + "flowers: " + totalFlowers + "  dormant: " + dormantFlowers;

        GUI.Box(new Rect(10f, 10f, 220f, 50f), text);
    }
}
