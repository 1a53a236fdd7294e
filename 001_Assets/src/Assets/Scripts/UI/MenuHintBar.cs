using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A line of key glyphs and what they do, along the bottom of a menu. It shows the keys of the device
// in use and follows a switch between pad and keyboard; rebinding a key redraws it too.
public class MenuHintBar : MonoBehaviour
{
    const int FontSize = 24;
    const float GlyphPadding = 18f;
    const float GlyphGap = 10f;
    const float HintGap = 40f;
    static readonly Color LabelColor = new Color(0.58f, 0.55f, 0.49f);

    (HudAction action, string label)[] hints;
    bool drawnForGamepad;
    int drawnBindingsVersion;
    RectTransform line;

    // The usual trio: navigate, select, back. Every caller passes settled: true, the bar that follows
    // the device in use.
    public static MenuHintBar Create(Transform parent, bool settled)
    {
        return Create(parent,
            (HudAction.MenuNavigate, GameText.Get("hint.navigate")),
            (HudAction.MenuSelect, GameText.Get("hint.select")),
            (HudAction.MenuBack, GameText.Get("hint.back")));
    }

    public static MenuHintBar Create(Transform parent, params (HudAction action, string label)[] hints)
    {
        var go = new GameObject("MenuHintBar");
        var rect = go.AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchorMin = new Vector2(0f, 0f);
        rect.anchorMax = new Vector2(1f, 0f);
        rect.pivot = new Vector2(0.5f, 0f);
        rect.anchoredPosition = new Vector2(0f, 24f);
        rect.sizeDelta = new Vector2(0f, 44f);

        var bar = go.AddComponent<MenuHintBar>();
        bar.hints = hints;
        bar.Draw();
        return bar;
    }

    void Update()
    {
        if (GameInputs.IsUsingGamepad != drawnForGamepad || GameInputs.KeyBindingsVersion != drawnBindingsVersion)
        {
            Draw();
        }
    }

    void Draw()
    {
        drawnForGamepad = GameInputs.IsUsingGamepad;
        drawnBindingsVersion = GameInputs.KeyBindingsVersion;
        if (line != null) Destroy(line.gameObject);
        line = RuntimeUI.CreatePanel(transform, "Hints");

        // Lay the pieces out left to right at their measured widths, then centre the whole line.
        float x = 0f;
        var pieces = new List<RectTransform>();
        foreach (var hint in hints)
        {
            Text key = RuntimeUI.CreateLabel(line, InputGlyphs.For(hint.action), FontSize, Vector2.zero, new Vector2(400f, 36f));
            key.resizeTextForBestFit = false;
            key.color = RuntimeUI.PlaqueTextColor;
            float keyWidth = key.preferredWidth + GlyphPadding;
            RectTransform boxRect = new GameObject("Box").AddComponent<RectTransform>();
            boxRect.SetParent(key.rectTransform, false);
            boxRect.anchorMin = Vector2.zero;
            boxRect.anchorMax = Vector2.one;
            boxRect.offsetMin = Vector2.zero;
            boxRect.offsetMax = Vector2.zero;
            Image box = boxRect.gameObject.AddComponent<Image>();
            box.sprite = RuntimeUI.OutlineBoxSprite;
            box.type = Image.Type.Sliced;
            box.color = new Color(1f, 1f, 1f, 0.5f);
            box.raycastTarget = false;
            x = Place(key.rectTransform, x, keyWidth, pieces) + GlyphGap;

            Text label = RuntimeUI.CreateLabel(line, hint.label, FontSize, Vector2.zero, new Vector2(400f, 36f));
            label.resizeTextForBestFit = false;
            label.color = LabelColor;
            x = Place(label.rectTransform, x, label.preferredWidth, pieces) + HintGap;
        }

        float shift = -(x - HintGap) * 0.5f;
        foreach (RectTransform piece in pieces)
        {
            piece.anchoredPosition += new Vector2(shift, 0f);
        }
    }

    static float Place(RectTransform piece, float x, float width, List<RectTransform> pieces)
    {
        piece.sizeDelta = new Vector2(width, 36f);
        piece.anchoredPosition = new Vector2(x + width * 0.5f, 0f);
        pieces.Add(piece);
        return x + width;
    }
}
