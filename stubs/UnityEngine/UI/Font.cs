// Stand-in for Unity: Font and the text enums, TextGenerator, TextGenerationSettings, UIVertex.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        LowerLeft, LowerCenter, LowerRight
    }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public enum VerticalWrapMode { Truncate, Overflow }

    // A blank font: it draws every character, its atlas is an empty texture.
    public class Font : Object
    {
        Material m_Material;

        public Font(string name)
        {
            this.name = name;
        }

        public Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(Shader.Find("UI/Default"));
                    m_Material.name = "Font Material";
                    m_Material.mainTexture = new Texture2D(16, 16, TextureFormat.Alpha8, false);
                }
                return m_Material;
            }
            set => m_Material = value;
        }

        /// <summary>
        /// Every character counts as present in this stub; Unity answers from the font's character
        /// set.
        /// </summary>
        public bool HasCharacter(char c) => true;
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color color;
        public Vector4 uv0;
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    // Lays text out as one quad (4 vertices) per visible character in a fixed-width grid.
    public sealed class TextGenerator
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();

        public TextGenerator() { }

        public IList<UIVertex> verts => m_Verts;
        public int vertexCount => m_Verts.Count;

        /// <summary>
        /// Unity lays glyphs out from the font's own metrics, but this stub uses a fixed grid. It
        /// ignores richText, resizeTextForBestFit, fontStyle, updateBounds and generateOutOfBounds,
        /// so rich-text tags come out as visible characters, and it returns true every time.
        /// </summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_Verts.Clear();
            int size = settings.fontSize > 0 ? settings.fontSize : 14;
            float scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
            float width = settings.generationExtents.x;
            float height = settings.generationExtents.y;
            float lineHeight = TextLayout.LineHeight(size, settings.lineSpacing);
            float charWidth = size * TextLayout.CharWidth;

            List<string> lines = TextLayout.Lines(str, size, width, settings.horizontalOverflow == HorizontalWrapMode.Wrap);
            if (settings.verticalOverflow == VerticalWrapMode.Truncate && height > 0f)
            {
                int fit = (int)(height / lineHeight + 0.001f);
                if (lines.Count > fit) lines.RemoveRange(fit, lines.Count - fit);
            }

            int column = (int)settings.textAnchor % 3;
            int row = (int)settings.textAnchor / 3;
            float left = -settings.pivot.x * width;
            float block = lines.Count * lineHeight;
            float y = (1f - settings.pivot.y) * height - (row == 0 ? 0f : row == 1 ? (height - block) * 0.5f : height - block);

            foreach (string line in lines)
            {
                float lineWidth = line.Length * charWidth;
                float x = left + (column == 0 ? 0f : column == 1 ? (width - lineWidth) * 0.5f : width - lineWidth);
                foreach (char c in line)
                {
                    if (!char.IsWhiteSpace(c))
                    {
                        // Top-left, top-right, bottom-right, bottom-left, as Unity emits them.
                        AddVertex(x, y, 0f, 1f, scale, settings.color);
                        AddVertex(x + charWidth, y, 1f, 1f, scale, settings.color);
                        AddVertex(x + charWidth, y - lineHeight, 1f, 0f, scale, settings.color);
                        AddVertex(x, y - lineHeight, 0f, 0f, scale, settings.color);
                    }
                    x += charWidth;
                }
                y -= lineHeight;
            }
            return true;
        }

        void AddVertex(float x, float y, float u, float v, float scale, Color color)
        {
            m_Verts.Add(new UIVertex
            {
                position = new Vector3(x * scale, y * scale, 0f),
                color = color,
                uv0 = new Vector4(u, v, 0f, 0f)
            });
        }
    }

    // The stand-in's text metrics: every character is half the font size wide.
    internal static class TextLayout
    {
        internal const float CharWidth = 0.5f;

        /// <summary>
        /// A fixed 1.15 times the size, scaled by spacing; Unity takes the line height from the
        /// font itself.
        /// </summary>
        internal static float LineHeight(int size, float spacing) => size * 1.15f * (spacing > 0f ? spacing : 1f);

        internal static float Width(string text, int size)
        {
            int longest = 0;
            foreach (string line in (text ?? "").Replace("\r", "").Split('\n'))
            {
                longest = Math.Max(longest, line.Length);
            }
            return longest * size * CharWidth;
        }

        // Splits at line breaks and, when wrapping, greedily at spaces (long words are cut).
        internal static List<string> Lines(string text, int size, float width, bool wrap)
        {
            var lines = new List<string>();
            float charWidth = size * CharWidth;
            int max = wrap && width > 0f && charWidth > 0f ? Math.Max(1, (int)(width / charWidth + 0.001f)) : int.MaxValue;
            foreach (string paragraph in (text ?? "").Replace("\r", "").Split('\n'))
            {
                if (paragraph.Length <= max)
                {
                    lines.Add(paragraph);
                    continue;
                }
                string line = "";
                foreach (string part in paragraph.Split(' '))
                {
                    string word = part;
                    while (word.Length > max)
                    {
                        if (line.Length > 0) { lines.Add(line); line = ""; }
                        lines.Add(word.Substring(0, max));
                        word = word.Substring(max);
                    }
                    if (line.Length == 0) line = word;
                    else if (line.Length + 1 + word.Length <= max) line += " " + word;
                    else { lines.Add(line); line = word; }
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
