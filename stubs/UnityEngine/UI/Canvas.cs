// Stand-in for Unity: Canvas, CanvasGroup, RenderMode, Sprite, SpriteMeshType and GUI.Box.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        static Material defaultMaterial;

        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }

        public static Material GetDefaultCanvasMaterial()
        {
            if (defaultMaterial == null)
            {
                defaultMaterial = new Material(Shader.Find("UI/Default"));
                defaultMaterial.name = "Default UI Material";
            }
            return defaultMaterial;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        /// <summary>
        /// The pivot, extrude and meshType arguments are ignored, so this Sprite keeps no pivot,
        /// whereas Unity's sprite exposes it as Sprite.pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit,
                                    uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            var sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pixelsPerUnit = pixelsPerUnit;
            sprite.border = border;
            sprite.name = texture != null ? texture.name : "Sprite";
            return sprite;
        }
    }

    public class GUI
    {
        // Texts boxed during the last OnGUI, stamped with its frame.
        internal static readonly List<string> boxes = new List<string>();
        internal static int boxFrame = -1;

        /// <summary>
        /// Position is ignored and nothing is drawn; the stub only records the text, while Unity
        /// draws the box.
        /// </summary>
        public static void Box(Rect position, string text)
        {
            if (boxFrame != Time.frameCount)
            {
                boxes.Clear();
                boxFrame = Time.frameCount;
            }
            boxes.Add(text ?? "");
        }
    }
}
