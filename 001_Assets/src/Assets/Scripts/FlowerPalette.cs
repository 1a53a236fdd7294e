using UnityEngine;

/// <summary>All flower colouring lives here. A swatch is known by its index,
/// so append new entries - never reorder.</summary>
public static class FlowerPalette
{
    public const int Natural = 0; // swatch 0 is always "leave it white"

    /// <summary>How many swatches there are.</summary>
    public static int Count { get { return Swatches.Length; } }

    /// <summary>Whether an index can be applied at all.</summary>
    public static bool IsValid(int index) { return index >= 0 && index < Swatches.Length; }

    /// <summary>The localised name of a swatch.</summary>
    public static string DisplayName(int index)
    {
        // The text key is built from the swatch's name, so renaming a swatch changes its key. An
        // invalid index looks up "swatch.?".
        return GameText.Get("swatch." + NameOf(index));
    }

    public static string NameOf(int index)
    {
        // Out-of-range indices give "?" rather than throwing.
        return IsValid(index) ? Swatches[index].name : "?";
    }

    /// <summary>Fixed list of settable colours, in index order.</summary>
    public static readonly Swatch[] Swatches =
    {
        new Swatch("Natural", 1f, 1f, 1f),     // "leave it white"
        new Swatch("White", 0.95f, 0.93f, 0.88f),
        new Swatch("Butter", 1f, 0.86f, 0.35f),
        new Swatch("Orange", 1f, 0.55f, 0.12f),
        new Swatch("Red", 0.85f, 0.06f, 0.1f),
        new Swatch("Pink", 1f, 0.5f, 0.68f),
        new Swatch("Fuchsia", 0.86f, 0.14f, 0.55f),
        new Swatch("Violet", 0.5f, 0.24f, 0.82f),
        new Swatch("Sky", 0.32f, 0.55f, 0.96f),
        new Swatch("Lilac", 0.76f, 0.62f, 0.92f)
    };

    public struct Swatch
    {
        public string name;
        public Color color;

        /// <summary>
        /// Alpha is always 1. Swatches only ever carry RGB.
        /// </summary>
        public Swatch(string name, float r, float g, float b)
        {
            this.name = name;
            color = new Color(r, g, b, 1f);
        }
    }
}
