using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Boot logo card. Checks Steam, fades the logo in, holds for a beat, fades it
/// out, then activates the next scene that was loading in the background.
/// </summary>
public class SplashScreen : MonoBehaviour
{
    const string LogoResourcePath = "UI/CYTATORLogo";

    public string nextSceneName = "FrontEnd";
    public float fadeSpeed = 3f;
    public float holdSeconds = 1f;

    Graphic logo;

    IEnumerator Start()
    {
        InitializeSteam();
        BuildLogoCard();

        AsyncOperation op = SceneManager.LoadSceneAsync(nextSceneName);
        // The next scene loads during the logo card but is held back from activating until the
        // card is done.
        op.allowSceneActivation = false;

        float alpha = 0f;

        // With fadeSpeed 3, each fade takes about a third of a second of scaled time.
        while (alpha < 1f)
        {
            alpha = Mathf.MoveTowards(alpha, 1f, Time.deltaTime * fadeSpeed);
            SetLogoAlpha(alpha);
            yield return null;
        }

        yield return new WaitForSeconds(holdSeconds);

        while (alpha > 0f)
        {
            alpha = Mathf.MoveTowards(alpha, 0f, Time.deltaTime * fadeSpeed);
            SetLogoAlpha(alpha);
            yield return null;
        }

        // Hand off fully black so the next scene starts from a clean veil.
        ScreenFader.Instance.SetBlackInstant();
        // Activation happens only after the veil is black, so the switch itself is never seen.
        op.allowSceneActivation = true;
    }

    void InitializeSteam()
    {
        // Only reads SteamManager.Initialized. Boot carries on either way.
        if (SteamManager.Initialized)
            Debug.Log("Steamworks initialized.");
    }

    void BuildLogoCard()
    {
        // Sort order 10 keeps the card under the fader's veil.
        var canvas = RuntimeUI.CreateCanvas("SplashCanvas", 10);
        canvas.transform.SetParent(transform, false);

        var background = RuntimeUI.CreatePanel(canvas.transform, "Background");
        var bgImage = background.gameObject.AddComponent<Image>();
        bgImage.color = Color.black;

        Sprite logoSprite = Resources.Load<Sprite>(LogoResourcePath);

        if (logoSprite != null)
        {
            logo = CreateLogoImage(canvas.transform, logoSprite);
        }
        else
        {
            // Fall back on text so a missing asset never strands the player on
            // a black screen.
            Debug.LogWarning($"SplashScreen: no logo sprite at Resources/{LogoResourcePath}, falling back to text.");
            // SetLogoAlpha only needs a Graphic, so a label fits the same fades.
            logo = RuntimeUI.CreateLabel(canvas.transform, "Bramblewick Studio", 64,
                Vector2.zero, new Vector2(1200f, 200f));
        }

        // Hidden before the first frame so the fade-in starts from nothing.
        SetLogoAlpha(0f);
    }

    static Image CreateLogoImage(Transform parent, Sprite sprite)
    {
        var go = new GameObject("Logo");
        var rect = go.AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = Vector2.zero;

        // Native pixel size from the sprite.
        var img = go.AddComponent<Image>();
        img.sprite = sprite;
        img.preserveAspect = true;
        img.raycastTarget = false;
        img.SetNativeSize();

        return img;
    }

    void SetLogoAlpha(float alpha)
    {
        // A white colour leaves the sprite's own colours unchanged, so only the opacity varies.
        logo.color = new Color(1f, 1f, 1f, alpha);
    }
}
