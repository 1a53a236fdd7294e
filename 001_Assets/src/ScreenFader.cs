/*
 * A scene-persistent black image is built on first access to Instance, and its alpha is either set
 * at once or moved toward fully black or fully clear over a duration. At most one fade coroutine
 * runs at a time, because every instant set and every new fade stops the previous one first.
 * Callers can therefore issue calls in any order.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen black veil used to soften scene transitions. The canvas lives
/// on a high sort order so the veil covers the rest of the UI.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    static ScreenFader instance;

    Image blackImage;
    Coroutine activeFade;

    public static ScreenFader Instance
    {
        get
        {
            if (instance == null) CreateInstance();
            return instance;
        }
    }

    static void CreateInstance()
    {
        var ownerGameObject = new GameObject("ScreenFader");
        DontDestroyOnLoad(ownerGameObject);
        instance = ownerGameObject.AddComponent<ScreenFader>();

        var canvas = RuntimeUI.CreateCanvas("FaderCanvas", 999);
        canvas.transform.SetParent(ownerGameObject.transform, false);

        var panel = RuntimeUI.CreatePanel(canvas.transform, "Black");
        instance.blackImage = panel.gameObject.AddComponent<Image>();
        instance.blackImage.color = new Color(0f, 0f, 0f, 0f);
        instance.blackImage.raycastTarget = false;
    }

    public float Alpha
    {
        get => blackImage.color.a;
        set
        {
            blackImage.color = new Color(0f, 0f, 0f, value);
            // The veil only takes UI raycasts while it is visible at all, so a cleared veil leaves
            // the UI beneath it usable.
            blackImage.raycastTarget = value > 0.001f;
        }
    }

    public void SetBlackInstant() { StopActiveFade(); Alpha = 1f; }
    public void SetClearInstant() { StopActiveFade(); Alpha = 0f; }

    public Coroutine FadeToBlack(float duration) => StartFade(1f, duration);
    public Coroutine FadeToClear(float duration) => StartFade(0f, duration);

    Coroutine StartFade(float target, float duration)
    {
        StopActiveFade();
        activeFade = StartCoroutine(FadeRoutine(target, duration));
        return activeFade;
    }

    void StopActiveFade()
    {
        if (activeFade != null)
        {
            StopCoroutine(activeFade);
            activeFade = null;
        }
    }

    IEnumerator FadeRoutine(float target, float duration)
    {
        // The speed is chosen so the remaining distance takes exactly duration seconds. For
        // example, going from 0.25 to 1 over 0.5 seconds gives 1.5 per second. A duration of zero
        // or less gives MaxValue, so MoveTowards lands on the target in the first step.
        float speed = duration > 0f ? Mathf.Abs(target - Alpha) / duration : float.MaxValue;

        // Unscaled time so a fade still completes while the game is paused.
        while (!Mathf.Approximately(Alpha, target))
        {
            Alpha = Mathf.MoveTowards(Alpha, target, speed * Time.unscaledDeltaTime);
            yield return null;
        }

        activeFade = null;
    }
}
