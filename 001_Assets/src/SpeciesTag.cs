using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Writes the basket's species on its tag, in the player's language, and again whenever the
/// language changes. The tag's own Text is used when it has one; a plain tag gets a small
/// world-space label on its face.
/// </summary>
public class SpeciesTag : MonoBehaviour
{
    [Tooltip("Size of a made label on the tag, in metres.")]
    public Vector2 labelSize = new Vector2(0.12f, 0.05f);
    public Color inkColor = new Color(0.15f, 0.1f, 0.08f);

    const float UnitsPerMetre = 1000f;

    FlowerContainer basket;
    Text label;

    void Awake()
    {
        foreach (FlowerContainer candidate in FindObjectsByType<FlowerContainer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (candidate.speciesTag == gameObject)
            {
                basket = candidate;
                break;
            }
        }
        label = GetComponentInChildren<Text>(true);
        if (label == null)
        {
            label = BuildLabel();
        }
        GameLanguage.Changed += Write;
        Write();
    }

    void OnDestroy()
    {
        GameLanguage.Changed -= Write;
    }

    void Write()
    {
        if (basket == null || label == null)
        {
            return;
        }
        string shown = FlowerProgress.DisplayName(basket.acceptedType);
        label.font = GameFonts.ForText(RuntimeUI.ChalkFontResource, shown);
        RuntimeUI.SetText(label, shown);
    }

    // Canvas units are millimetres, so the text stays crisp at the tag's size.
    Text BuildLabel()
    {
        GameObject canvasGo = new GameObject("SpeciesLabel", typeof(RectTransform), typeof(Canvas));
        canvasGo.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        RectTransform canvasRect = canvasGo.GetComponent<RectTransform>();
        canvasRect.SetParent(transform, false);
        canvasRect.sizeDelta = labelSize * UnitsPerMetre;
        canvasRect.localScale = Vector3.one / UnitsPerMetre;
        // Just off the face, so it draws over the tag.
        canvasRect.localPosition = new Vector3(0f, 0f, -0.002f);

        GameObject textGo = new GameObject("Text", typeof(RectTransform));
        RectTransform rect = textGo.GetComponent<RectTransform>();
        rect.SetParent(canvasRect, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        Text text = textGo.AddComponent<Text>();
        text.fontSize = 32;
        text.color = inkColor;
        text.alignment = TextAnchor.MiddleCenter;
        text.resizeTextForBestFit = true;
        text.resizeTextMaxSize = 32;
        text.resizeTextMinSize = 8;
        text.raycastTarget = false;
        return text;
    }
}
