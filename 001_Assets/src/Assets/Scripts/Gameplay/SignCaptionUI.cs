using UnityEngine;
using UnityEngine.UI;

// What a sign says in the player's language, shown under the crosshair while the aim rests on it.
// PlayerCarry calls Show every frame it reads a sign; a frame without a call (or a null caption)
// leaves it hidden, so nothing has to remember to take it down.
public class SignCaptionUI : MonoBehaviour
{
    public static SignCaptionUI Instance { get; private set; }

    Image backing;
    Text label;
    string shownCaption;
    int shownFrame = -1;

    // Built under the HUD canvas by HudController.
    public static SignCaptionUI Create(Transform parent, Vector2 anchoredPosition, Vector2 size)
    {
        GameObject go = new GameObject("SignCaption");
        RectTransform rect = go.AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchoredPosition = anchoredPosition;
        rect.sizeDelta = size;

        SignCaptionUI caption = go.AddComponent<SignCaptionUI>();
        caption.backing = go.AddComponent<Image>();
        caption.backing.sprite = ChalkSprites.SoftWash;
        caption.backing.color = new Color(0f, 0f, 0f, 0.55f);
        caption.backing.raycastTarget = false;

        // Inset from the wash's soft ends, so the words sit on the dark part.
        caption.label = RuntimeUI.CreateLabel(rect, "", 30, Vector2.zero, new Vector2(size.x - 120f, size.y));
        caption.label.name = "Caption";
        Shadow shadow = caption.label.gameObject.AddComponent<Shadow>();
        shadow.effectColor = new Color(0f, 0f, 0f, 0.8f);
        shadow.effectDistance = new Vector2(2f, -2f);
        caption.SetVisible(false);
        return caption;
    }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // Shows the caption for this frame only; null shows nothing.
    public void Show(string caption)
    {
        if (string.IsNullOrEmpty(caption))
        {
            return;
        }
        shownFrame = Time.frameCount;
        if (caption != shownCaption)
        {
            shownCaption = caption;
            RuntimeUI.SetText(label, caption);
        }
    }

    // After every Update, so this frame's Show has had its chance.
    void LateUpdate()
    {
        SetVisible(shownFrame == Time.frameCount);
    }

    void SetVisible(bool visible)
    {
        if (backing != null) backing.enabled = visible;
        if (label != null) label.enabled = visible;
    }
}
