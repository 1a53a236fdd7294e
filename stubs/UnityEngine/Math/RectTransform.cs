// Stand-in for Unity: RectTransform, a Transform placed by anchors, pivot and size within its parent's rect.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        // A screen-space canvas at the top of a UI tree fills the screen.
        internal const float ScreenWidth = 1920f;
        internal const float ScreenHeight = 1080f;

        float localZ;

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        // The pivot's offset from the anchor reference point.
        public Vector2 anchoredPosition { get; set; }

        // Lower-left corner relative to the lower-left anchor.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(sizeDelta, pivot);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Mul(change, Vector2.one - pivot);
            }
        }

        // Upper-right corner relative to the upper-right anchor.
        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Mul(change, pivot);
            }
        }

        // This rect in its own local space (origin at the pivot).
        public Rect rect
        {
            get
            {
                Vector2 size;
                if (parent is RectTransform parentRect)
                {
                    Rect p = parentRect.rect;
                    size = new Vector2(p.width * (anchorMax.x - anchorMin.x), p.height * (anchorMax.y - anchorMin.y)) + sizeDelta;
                }
                else
                {
                    size = IsScreenCanvas() ? new Vector2(ScreenWidth, ScreenHeight) : sizeDelta;
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        // The local position follows the anchors, so it moves when the parent's rect changes.
        internal override Vector3 LocalPos
        {
            get
            {
                Vector2 p = AnchorReference() + anchoredPosition;
                return new Vector3(p.x, p.y, localZ);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y) - AnchorReference();
                localZ = value.z;
            }
        }

        // Where the anchors put the pivot in the parent's space (anchors apart: blended by the pivot).
        Vector2 AnchorReference()
        {
            if (!(parent is RectTransform parentRect))
            {
                return Vector2.zero;
            }
            Rect p = parentRect.rect;
            float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
            float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
            return new Vector2(p.xMin + p.width * ax, p.yMin + p.height * ay);
        }

        bool IsScreenCanvas()
        {
            Canvas canvas = GetComponent<Canvas>();
            return canvas != null && canvas.renderMode != RenderMode.WorldSpace;
        }

        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
    }
}
