/*
 * Resolves a Font by resource name, by language code, or by whether the font covers a given text.
 * Load puts names under Fonts/, caches each result by that path, and falls back to the built-in
 * runtime font with a warning when nothing is found.
 */
using System.Collections.Generic;
using UnityEngine;

// The UI font for the current language, loaded from Resources and cached by path.
public static class GameFonts
{
    const string Folder = "Fonts/";

    static readonly Dictionary<string, Font> cache = new Dictionary<string, Font>();

    public static Font UiFont
    {
        get { return Load(GameLanguage.CurrentInfo.font); }
    }

    public static Font ForLanguage(string code)
    {
        return Load(GameLanguage.InfoFor(code).font);
    }

    // The preferred font is used only if it can draw every character of the text;
    // otherwise the UI font is used.
    public static Font ForText(string preferredFontResource, string text)
    {
        Font chosen = Load(preferredFontResource);
        if (chosen != null && CanDraw(chosen, text))
        {
            return chosen;
        }
        return UiFont;
    }

    public static bool CanDraw(Font font, string text)
    {
        if (font == null)
        {
            return false;
        }
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }
        foreach (char c in text)
        {
            // Characters at or below a space, such as spaces, tabs and line breaks, are never
            // tested, so "a b" checks only 'a' and 'b'.
            if (c > ' ' && c != '\n' && c != '\r' && !font.HasCharacter(c))
            {
                return false;
            }
        }
        return true;
    }

    public static Font Load(string fontResource)
    {
        if (string.IsNullOrEmpty(fontResource))
        {
            return null;
        }
        // "Title" becomes "Fonts/Title", while "Fonts/Title" is used unchanged.
        string path = fontResource.StartsWith(Folder) ? fontResource : Folder + fontResource;
        Font font;
        // A cached font is reused only while it is still loaded. The fallback font is also cached
        // under the missing path, so the warning appears once per path.
        if (cache.TryGetValue(path, out font) && font != null)
        {
            return font;
        }
        font = Resources.Load<Font>(path);
        if (font == null)
        {
            Debug.LogWarning("GameFonts: no font at Resources/" + path + ", using the built-in one.");
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }
        cache[path] = font;
        return font;
    }
}
