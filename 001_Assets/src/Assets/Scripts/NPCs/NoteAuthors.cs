/*
 * Maps each NoteAuthor to a handwriting font resource path and an ink colour, and LoadFont turns
 * that path into a Font through Resources.Load. Several authors share a font: Dad and Uncle both
 * use PatrickHand, while Sister, Mum and any unlisted value use Caveat, so only the ink colour
 * tells those notes apart.
 */
using UnityEngine;

// Handwriting font (Resources/Fonts/) + ink colour per note author. A font that
// cannot be loaded falls back to the runtime default.
public static class NoteAuthors
{
    public static string FontResource(NoteAuthor author)
    {
        switch (author)
        {
            case NoteAuthor.Niece: return "Fonts/Schoolbell";
            case NoteAuthor.Dad: return "Fonts/PatrickHand";
            case NoteAuthor.Sister: return "Fonts/Caveat";
            case NoteAuthor.Neighbour: return "Fonts/Neucha";
            case NoteAuthor.Friend: return "Fonts/GochiHand";
            case NoteAuthor.Uncle: return "Fonts/PatrickHand";
            case NoteAuthor.Mum: return "Fonts/Caveat";
            default: return "Fonts/Caveat";
        }
    }

    public static Font LoadFont(NoteAuthor author)
    {
        Font f = Resources.Load<Font>(FontResource(author));
        return f != null ? f : RuntimeUI.DefaultFont;
    }

    public static Color InkColor(NoteAuthor author)
    {
        switch (author)
        {
            // Each ink colour is a dark, fully opaque tint, because the three-argument Color
            // constructor sets alpha to 1.
            case NoteAuthor.Niece: return new Color(0.16f, 0.2f, 0.42f);
            case NoteAuthor.Dad: return new Color(0.12f, 0.12f, 0.14f);
            case NoteAuthor.Sister: return new Color(0.36f, 0.14f, 0.3f);
            case NoteAuthor.Neighbour: return new Color(0.1f, 0.25f, 0.35f);
            case NoteAuthor.Friend: return new Color(0.3f, 0.18f, 0.08f);
            case NoteAuthor.Uncle: return new Color(0.14f, 0.16f, 0.32f);
            case NoteAuthor.Mum: return new Color(0.2f, 0.28f, 0.16f);
            // An author without its own case writes in plain black.
            default: return Color.black;
        }
    }
}
