using UnityEngine;
using UnityEngine.UI;

// The HUD's corner column of carried flowers: the selected one big in the middle with the
// newer one above and the older one below (the order the up/down keys step through), its
// species name, and how many are carried against what the arms hold.
public class HudCarousel : MonoBehaviour
{
    public FlowerIconSet iconSet;

    PlayerCarry carry;
    Color chalkColor;

    const float SelectedSize = 72f;
    const float NeighbourSize = 46f;
    const float NeighbourAlpha = 0.45f;

    readonly Image[] icons = new Image[3];   // newer, selected, older
    Text nameLabel;
    Text countLabel;
    string shownName;
    string shownCount;
    Sprite fallbackIcon;

    public static HudCarousel Create(Transform parent, Color chalkColor)
    {
        GameObject go = new GameObject("Carousel");
        RectTransform rect = go.AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(1f, 0f);
        rect.anchoredPosition = new Vector2(-48f, 40f);
        rect.sizeDelta = new Vector2(300f, 290f);

        HudCarousel carousel = go.AddComponent<HudCarousel>();
        carousel.chalkColor = chalkColor;
        carousel.Build(rect);
        return carousel;
    }

    void Build(RectTransform rect)
    {
        for (int i = 0; i < icons.Length; i++)
        {
            GameObject go = new GameObject("Icon" + i);
            RectTransform iconRect = go.AddComponent<RectTransform>();
            iconRect.SetParent(rect, false);
            float size = i == 1 ? SelectedSize : NeighbourSize;
            iconRect.sizeDelta = new Vector2(size, size);
            iconRect.anchoredPosition = new Vector2(0f, 55f + (1 - i) * 62f);
            icons[i] = go.AddComponent<Image>();
            icons[i].preserveAspect = true;
            icons[i].raycastTarget = false;
        }
        nameLabel = RuntimeUI.CreateLabel(rect, "", 30, new Vector2(0f, -65f), new Vector2(300f, 40f));
        countLabel = RuntimeUI.CreateLabel(rect, "", 26, new Vector2(0f, -105f), new Vector2(300f, 34f));
        nameLabel.color = chalkColor;
        foreach (Text label in new[] { nameLabel, countLabel })
        {
            Shadow shadow = label.gameObject.AddComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.8f);
            shadow.effectDistance = new Vector2(2f, -2f);
        }
    }

    void Update()
    {
        if (carry == null)
        {
            carry = FindFirstObjectByType<PlayerCarry>();
        }
        int count = carry != null ? carry.CarriedItems.Count : 0;
        for (int i = 0; i < icons.Length; i++)
        {
            // Neighbours are shown without wrapping, so the column also says where in the
            // armful the selection is.
            int index = carry != null ? carry.SelectedIndex + i - 1 : -1;
            bool shown = index >= 0 && index < count;
            icons[i].enabled = shown;
            if (!shown) continue;
            icons[i].sprite = IconFor(carry.CarriedItems[index].flowerType);
            Color tint = chalkColor;
            tint.a = i == 1 ? 1f : NeighbourAlpha;
            icons[i].color = tint;
        }

        nameLabel.enabled = countLabel.enabled = count > 0;
        if (count == 0) return;
        SetIfChanged(nameLabel, ref shownName, GameText.SpeciesName(carry.Selected.flowerType));
        SetIfChanged(countLabel, ref shownCount, count + " / " + carry.CarryCapacity);
        // Full arms are the reason a pick-up does nothing, so the count says so.
        countLabel.color = carry.IsArmsFull ? new Color(1f, 0.62f, 0.5f) : chalkColor;
    }

    Sprite IconFor(FlowerType type)
    {
        Sprite sprite = iconSet != null ? iconSet.For(type) : null;
        if (sprite != null) return sprite;
        if (fallbackIcon == null) fallbackIcon = Resources.GetBuiltinResource<Sprite>("UI/Skin/Knob.psd");
        return fallbackIcon;
    }

    static void SetIfChanged(Text label, ref string shown, string value)
    {
        if (value == shown) return;
        shown = value;
        RuntimeUI.SetText(label, value);
    }
}
