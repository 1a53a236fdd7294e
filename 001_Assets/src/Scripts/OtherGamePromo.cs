using UnityEngine;
using UnityEngine.UI;

// The studio's other game, as a picture with a plaque under it in a bottom corner of the title screen.
// Choosing it opens the studio's page on the store.
public static class OtherGamePromo
{
    const string StoreUrl = "https://store.steampowered.com/developer/cytator";
    const string PictureResource = "UI/OtherGamePromo";
    const float Margin = 48f;
    static readonly Vector2 PictureSize = new Vector2(320f, 180f);
    static readonly Vector2 PlaqueSize = new Vector2(320f, 56f);

    public static Button Create(Transform parent, bool onLeft)
    {
        // Corner (0, 0) is bottom left and (1, 0) is bottom right. Using it for both anchors and
        // pivot pins the plaque's own corner to the parent's corner.
        float side = onLeft ? 0f : 1f;
        var corner = new Vector2(side, 0f);

        Button button = RuntimeUI.CreateButton(parent, GameText.Get("menu.otherGame"), Vector2.zero, PlaqueSize, OpenStorePage);
        button.name = "OtherGamePromo";
        RectTransform plaque = (RectTransform)button.transform;
        plaque.anchorMin = corner;
        plaque.anchorMax = corner;
        plaque.pivot = corner;
        // The margin's sign follows the side, so the offset always points inward. On the right, x
        // is -48, which puts the plaque 48 units in from the right edge.
        plaque.anchoredPosition = new Vector2(onLeft ? Margin : -Margin, Margin);

        // The picture sits on the plaque; no art ships yet, so a dark card holds its place.
        RectTransform pictureRect = new GameObject("Picture").AddComponent<RectTransform>();
        pictureRect.SetParent(plaque, false);
        pictureRect.anchorMin = new Vector2(0.5f, 1f);
        pictureRect.anchorMax = new Vector2(0.5f, 1f);
        // With the anchor at the plaque's top centre and the pivot at the picture's bottom, the
        // picture stands on the plaque, 8 units above it.
        pictureRect.pivot = new Vector2(0.5f, 0f);
        pictureRect.anchoredPosition = new Vector2(0f, 8f);
        pictureRect.sizeDelta = PictureSize;
        Image picture = pictureRect.gameObject.AddComponent<Image>();
        picture.sprite = Resources.Load<Sprite>(PictureResource);
        picture.preserveAspect = true;
        if (picture.sprite == null)
        {
            RuntimeUI.StyleAsCard(picture, new Color(0.06f, 0.05f, 0.04f, 0.75f));
        }
        // Only the plaque takes clicks. The picture does not catch them.
        picture.raycastTarget = false;
        return button;
    }

    static void OpenStorePage()
    {
        Application.OpenURL(StoreUrl);
    }
}
