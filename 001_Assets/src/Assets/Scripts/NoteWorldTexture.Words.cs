using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// The words half of NoteWorldTexture: the note's text typeset as the note viewer sets it (the
/// same text area, the author's hand and ink) into a mesh of glyph quads for RenderWords.
public static partial class NoteWorldTexture
{
    /// Null when the note has no words to draw; the atlas is the font's glyph texture.
    static Mesh BuildWordsMesh(ReadableNote note, out Texture atlas)
    {
        atlas = null;
        string words = NoteViewer.LoadText(note.noteId);
        if (string.IsNullOrEmpty(words)) return null;

        Text text = Scratch();
        NoteViewer.StyleWords(text, note.author, words, Width);
        //RtlText has put the words in the order they are drawn; lay out that.
        generator.Populate(text.text, text.GetGenerationSettings(text.rectTransform.sizeDelta));

        IList<UIVertex> glyphs = generator.verts;
        int quads = glyphs.Count / 4;
        if (quads == 0) return null;

        Color ink = NoteAuthors.InkColor(note.author);
        ink.a = InkAlpha;
        var positions = new List<Vector3>(quads * 4);
        var uvs = new List<Vector2>(quads * 4);
        var colours = new List<Color>(quads * 4);
        var triangles = new List<int>(quads * 6);
        for (int q = 0; q < quads; q++)
        {
            int first = q * 4;
            for (int i = first; i < first + 4; i++)
            {
                UIVertex vertex = glyphs[i];
                positions.Add(vertex.position);
                uvs.Add(new Vector2(vertex.uv0.x, vertex.uv0.y));
                colours.Add(ink);
            }
            triangles.Add(first);
            triangles.Add(first + 1);
            triangles.Add(first + 2);
            triangles.Add(first + 2);
            triangles.Add(first + 3);
            triangles.Add(first);
        }

        var mesh = new Mesh();
        mesh.name = "NoteWords_" + note.noteId;
        mesh.SetVertices(positions);
        mesh.SetUVs(0, uvs);
        mesh.SetColors(colours);
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateBounds();

        if (text.font != null && text.font.material != null) atlas = text.font.material.mainTexture;
        return mesh;
    }
}
