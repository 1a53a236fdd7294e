using UnityEngine;
using UnityEngine.UI;

// Keeps a scene-authored Text in the player's language: it shows its key's line now and again
// whenever the language changes.
public class LocalizedText : MonoBehaviour
{
    public Text text;
    public string key;

    // Attaching twice to the same Text reuses the first component.
    public static LocalizedText Attach(Text text, string key)
    {
        if (text == null)
        {
            return null;
        }
        LocalizedText localized = text.GetComponent<LocalizedText>();
        if (localized == null)
        {
            localized = text.gameObject.AddComponent<LocalizedText>();
        }
        localized.text = text;
        localized.key = key;
        localized.Refresh();
        return localized;
    }

    void OnEnable()
    {
        GameLanguage.Changed += Refresh;
        // The language may have changed while this was hidden.
        Refresh();
    }

    void OnDisable()
    {
        GameLanguage.Changed -= Refresh;
    }

    void Refresh()
    {
        if (text == null || string.IsNullOrEmpty(key))
        {
            return;
        }
        string value = GameText.Get(key);
        // The authored font stays unless it lacks this language's characters.
        if (!GameFonts.CanDraw(text.font, value))
        {
            text.font = GameFonts.UiFont;
        }
        RuntimeUI.SetText(text, value);
    }
}
