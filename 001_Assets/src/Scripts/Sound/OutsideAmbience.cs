using UnityEngine;

// OutsideAmbience eases a low-pass filter fully open, or back to its authored curve and enabled state.
//
// Usage, from script:
//   OutsideAmbience.On(muffle.filter).Open(0.35f);    // open up
//   OutsideAmbience.On(muffle.filter).Close(1.8f);    // back to the authored level
public class OutsideAmbience : MonoBehaviour
{
    public const string DefaultObjectName = "Outside";

    private AudioLowPassFilter filter;
    private AnimationCurve authoredCurve;
    private bool authoredEnabled;
    private Coroutine active;

    // Attach to an existing filter, capturing its authored state the first time.
    public static OutsideAmbience On(AudioLowPassFilter filter)
    {
        if (filter == null) return null;
        OutsideAmbience existing = filter.GetComponent<OutsideAmbience>();
        // Authored state is captured only when the component is first added. Later calls reuse it,
        // so a mid-ease curve is never taken as authored.
        if (existing == null)
        {
            existing = filter.gameObject.AddComponent<OutsideAmbience>();
            existing.Capture(filter);
        }
        return existing;
    }

    // Or by object name.
    public static OutsideAmbience Find(string objectName = DefaultObjectName)
    {
        foreach (AudioLowPassFilter f in Object.FindObjectsByType<AudioLowPassFilter>(FindObjectsSortMode.None))
            if (f.gameObject.name == objectName) return On(f);
        return null;
    }

    private void Capture(AudioLowPassFilter target)
    {
        filter = target;
        authoredEnabled = filter.enabled;
        // Copied because the eases replace customCutoffCurve, and the authored keys must survive
        // that.
        authoredCurve = CopyCurve(filter.customCutoffCurve);
    }

    // 1 is bypassed, 0 is muffled. A curve is read at time zero.
    private float AuthoredLevel
    {
        get
        {
            // A disabled filter counts as fully open.
            if (!authoredEnabled) return 1f;
            if (authoredCurve != null && authoredCurve.length > 0) return authoredCurve.Evaluate(0f);
            // With no curve, the cutoff maps linearly from 10 Hz to 22000 Hz onto 0..1. For
            // example, 11005 Hz gives 0.5.
            return Mathf.InverseLerp(10f, 22000f, filter.cutoffFrequency);
        }
    }

    private float CurrentLevel
    {
        get
        {
            if (!filter.enabled) return 1f;
            if (filter.customCutoffCurve != null && filter.customCutoffCurve.length > 0) return filter.customCutoffCurve.Evaluate(0f);
            return Mathf.InverseLerp(10f, 22000f, filter.cutoffFrequency);
        }
    }

    // From the current level, so a hand-off mid-muffle never teleports.
    public void Open(float seconds)
    {
        StartRun(Ease(CurrentLevel, 1f, seconds, true));
    }

    public void Close(float seconds)
    {
        StartRun(Ease(CurrentLevel, AuthoredLevel, seconds, false));
    }

    // Snap open.
    public void OpenInstant()
    {
        StopRun();
        filter.enabled = false;
    }

    private void StartRun(System.Collections.IEnumerator run)
    {
        // Only one ease runs at a time, and a new one starts from wherever the last one left off.
        StopRun();
        active = StartCoroutine(run);
    }

    private void StopRun()
    {
        if (active != null) StopCoroutine(active);
        active = null;
    }

    private System.Collections.IEnumerator Ease(float from, float to, float seconds, bool finishOpen)
    {
        // Enabled even when opening, because the eased curve only has an effect while the filter
        // is on.
        filter.enabled = true;
        float elapsed = 0f;
        // With seconds at zero or below, the loop is skipped and the end state applies at once.
        while (elapsed < seconds)
        {
            elapsed += Time.deltaTime;
            // Clamp01 keeps the last frame from overshooting the target. SmoothStep eases both
            // ends.
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / seconds));
            // A constant curve holds one level at every point along the curve.
            filter.customCutoffCurve = AnimationCurve.Constant(0f, 1f, Mathf.Lerp(from, to, t));
            yield return null;
        }
        if (finishOpen)
        {
            // Fully open, so the filter leaves the chain.
            filter.enabled = false;
            active = null;
            yield break;
        }
        // A fresh copy, so the next ease cannot alter the stored authored keys.
        filter.customCutoffCurve = CopyCurve(authoredCurve);
        filter.enabled = authoredEnabled;
        active = null;
    }

    private static AnimationCurve CopyCurve(AnimationCurve source)
    {
        if (source == null) return null;
        return new AnimationCurve(source.keys);
    }
}
