using System;
using UnityEngine;
using UnityEngine.UI;

// Opens a note over the game: its words on a page in the author's hand and ink, or a picture
// (the map). It holds an overlay with the cursor free until back or a click closes it, then
// hands back to whoever opened it. The page's text area and type are shared with
// NoteWorldTexture, so a note reads the same on screen as on its paper in the world.
public static class NoteViewer
{
    const int SortingOrder = 30;        // over the HUD and the pause menu's panels (20, 21)
    const int PageWidth = 640;          // on screen, in the world texture's 1024:1280 shape
    const int PageHeight = 800;
    const float SideMargin = 0.11f;     // of the page width, each side
    const float TopMargin = 0.13f;      // of the page height
    const float BottomMargin = 0.11f;
    const int FullPageFontSize = 44;    // on a NoteWorldTexture-wide page; scaled to smaller pages
    const float LeanDegrees = 1.2f;     // the same resting lean as the world page

    static readonly Color PaperColour = new Color(0.96f, 0.93f, 0.85f);

    static Closer open;

    public static float WrapWidth(int pageWidth)
    {
        return pageWidth * (1f - 2f * SideMargin);
    }

    public static float FitHeight(int pageHeight)
    {
        return pageHeight * (1f - TopMargin - BottomMargin);
    }

    public static void Show(string noteId, NoteAuthor author, string imageResource, Action onClosed)
    {
        if (open != null)
        {
            open.Close();
        }

        Canvas canvas = RuntimeUI.CreateCanvas("NoteViewerCanvas", SortingOrder);
        RectTransform shade = RuntimeUI.CreatePanel(canvas.transform, "Shade");
        shade.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.75f);

        if (!string.IsNullOrEmpty(imageResource))
        {
            BuildImage(canvas.transform, imageResource);
        }
        else
        {
            BuildPage(canvas.transform, noteId, author);
        }
        MenuHintBar.Create(canvas.transform, (HudAction.MenuBack, GameText.Get("hint.back")));

        open = canvas.gameObject.AddComponent<Closer>();
        open.onClosed = onClosed;
        open.openedFrame = Time.frameCount;
        open.previousLock = Cursor.lockState;
        open.previousVisible = Cursor.visible;

        if (GameFlow.instance != null)
        {
            GameFlow.instance.BeginOverlay();
        }
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    // The note's words in the current language, else in English; null when it has none.
    public static string LoadText(string noteId)
    {
        TextAsset asset = Resources.Load<TextAsset>("Notes/" + noteId + "_" + GameLanguage.Current);
        if (asset == null)
        {
            asset = Resources.Load<TextAsset>("Notes/" + noteId + "_english");
        }
        return asset != null ? asset.text.Trim() : null;
    }

    // Sets a page's Text up in the author's hand and ink, sized for a page pageWidth wide.
    // The hand is swapped for the UI font when it cannot draw the language's letters.
    public static void StyleWords(Text text, NoteAuthor author, string words, int pageWidth)
    {
        Font hand = NoteAuthors.LoadFont(author);
        text.font = GameFonts.CanDraw(hand, words) ? hand : GameFonts.UiFont;
        int size = Mathf.RoundToInt(FullPageFontSize * pageWidth / (float)NoteWorldTexture.Width);
        text.fontSize = size;
        text.resizeTextForBestFit = true;     // a long note shrinks to stay on its page
        text.resizeTextMaxSize = size;
        text.resizeTextMinSize = Mathf.Max(8, size / 2);
        text.lineSpacing = 1.1f;
        text.color = NoteAuthors.InkColor(author);
        text.alignment = TextAnchor.UpperLeft;
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        text.verticalOverflow = VerticalWrapMode.Truncate;
        text.raycastTarget = false;
        RtlText.Apply(text, words);
    }

    static void BuildPage(Transform parent, string noteId, NoteAuthor author)
    {
        RectTransform page = CreateRect("Page", parent, new Vector2(PageWidth, PageHeight));
        page.localRotation = Quaternion.Euler(0f, 0f, LeanDegrees);
        Image paper = page.gameObject.AddComponent<Image>();
        paper.sprite = LoadSprite("Notes/NotePaper");
        if (paper.sprite == null)
        {
            paper.color = PaperColour;
        }

        RectTransform area = CreateRect("Words", page, new Vector2(WrapWidth(PageWidth), FitHeight(PageHeight)));
        area.anchorMin = area.anchorMax = area.pivot = new Vector2(0f, 1f);
        area.anchoredPosition = new Vector2(SideMargin * PageWidth, -TopMargin * PageHeight);
        StyleWords(area.gameObject.AddComponent<Text>(), author, LoadText(noteId) ?? "", PageWidth);
    }

    static void BuildImage(Transform parent, string imageResource)
    {
        RectTransform rect = CreateRect("Image", parent, new Vector2(1600f, 900f));
        rect.anchoredPosition = new Vector2(0f, 30f);
        Image image = rect.gameObject.AddComponent<Image>();
        image.sprite = LoadSprite(imageResource);
        image.preserveAspect = true;
        image.raycastTarget = false;
        if (image.sprite == null)
        {
            image.color = PaperColour;
        }
    }

    static RectTransform CreateRect(string name, Transform parent, Vector2 size)
    {
        GameObject go = new GameObject(name);
        RectTransform rect = go.AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.sizeDelta = size;
        return rect;
    }

    // A sprite, or one made from a plain texture of that name.
    static Sprite LoadSprite(string resource)
    {
        Sprite sprite = Resources.Load<Sprite>(resource);
        if (sprite != null)
        {
            return sprite;
        }
        Texture2D texture = Resources.Load<Texture2D>(resource);
        return texture != null
            ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f)
            : null;
    }

    // Lives on the viewer's canvas: watches for back or a click and closes the note.
    class Closer : MonoBehaviour
    {
        public Action onClosed;
        public int openedFrame;
        public CursorLockMode previousLock;
        public bool previousVisible;

        bool closing;
        bool closed;

        void Update()
        {
            // The press that opened the note must not also close it.
            if (Time.frameCount == openedFrame)
            {
                return;
            }
            // Back is on Escape and the pad's cancel, interact on the left click, E and the pad's south.
            GameInputs inputs = GameInputs.Instance;
            closing |= inputs != null && (inputs.MenuBackPressed || inputs.InteractPressed);
        }

        // Closed after every Update has run, so the same press neither pauses the game nor
        // reaches the menu the note returns to.
        void LateUpdate()
        {
            if (closing)
            {
                Close();
            }
        }

        public void Close()
        {
            if (closed)
            {
                return;
            }
            closed = true;
            if (open == this)
            {
                open = null;
            }
            Destroy(gameObject);
            Cursor.lockState = previousLock;
            Cursor.visible = previousVisible;
            if (GameFlow.instance != null)
            {
                GameFlow.instance.EndOverlay();
            }
            if (onClosed != null)
            {
                onClosed();
            }
        }
    }
}
