// Stand-in for Unity: uGUI graphics (Graphic, Text, Image, Shadow, Outline).
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            // Setting color here only stores it; Unity's Graphic also marks its vertices dirty so
            // the change is redrawn.
            set => m_Color = value;
        }

        public virtual bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;

        // Unwrapped width of the longest line.
        public virtual float preferredWidth => TextLayout.Width(m_Text, fontSize);

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            RectTransform rt = rectTransform;
            // Unlike Unity, scaleFactor is fixed at 1 rather than the graphic's pixelsPerUnit, and
            // richText is always true rather than read from the text's rich-text setting.
            return new TextGenerationSettings
            {
                font = font,
                color = color,
                fontSize = fontSize,
                lineSpacing = lineSpacing,
                richText = true,
                scaleFactor = 1f,
                fontStyle = fontStyle,
                textAnchor = alignment,
                resizeTextForBestFit = resizeTextForBestFit,
                resizeTextMinSize = resizeTextMinSize,
                resizeTextMaxSize = resizeTextMaxSize,
                updateBounds = false,
                verticalOverflow = verticalOverflow,
                horizontalOverflow = horizontalOverflow,
                generationExtents = extents,
                pivot = rt != null ? rt.pivot : new Vector2(0.5f, 0.5f),
                generateOutOfBounds = true
            };
        }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        // Size the rect to the sprite's pixels (100 reference pixels per unit).
        public void SetNativeSize()
        {
            RectTransform rt = rectTransform;
            if (sprite == null || rt == null) return;
            // Unity divides by the canvas's referencePixelsPerUnit, while this stub fixes it at
            // 100. Worked: a 200 by 100 pixel sprite at 200 pixels per unit gives scale 2 and
            // sizeDelta 100 by 50.
            float scale = sprite.pixelsPerUnit > 0f ? sprite.pixelsPerUnit / 100f : 1f;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(sprite.rect.width / scale, sprite.rect.height / scale);
        }
    }

    /// <summary>
    /// Unity's Shadow and Outline are mesh effects that add offset copies of the graphic; here they
    /// only hold effectColor and effectDistance and change nothing drawn.
    /// </summary>
    public class Shadow : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow
    {
    }

    // Rect sizes worked out from anchors and sizeDelta; a root canvas is the screen.
    internal static class UIRect
    {
        internal static Vector2 Size(Transform t)
        {
            if (t == null) return new Vector2(Screen.width, Screen.height);
            Canvas canvas = t.GetComponent<Canvas>();
            if (canvas != null && canvas.renderMode != RenderMode.WorldSpace && IsRootCanvas(canvas))
            {
                return ScreenSize(canvas);
            }
            RectTransform rt = t as RectTransform;
            Vector2 parent = Size(t.parent);
            if (rt == null) return parent;
            return new Vector2((rt.anchorMax.x - rt.anchorMin.x) * parent.x + rt.sizeDelta.x,
                               (rt.anchorMax.y - rt.anchorMin.y) * parent.y + rt.sizeDelta.y);
        }

        internal static Vector2 ScreenSize(Canvas canvas)
        {
            CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
            if (scaler != null && scaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
            {
                return scaler.referenceResolution;
            }
            return new Vector2(Screen.width, Screen.height);
        }

        internal static bool IsRootCanvas(Canvas canvas)
        {
            for (Transform p = canvas.transform.parent; p != null; p = p.parent)
            {
                if (p.GetComponent<Canvas>() != null) return false;
            }
            return true;
        }
    }
}
