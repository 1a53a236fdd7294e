using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bakes a text note's words onto its page: the words are typeset into a mesh and drawn over
/// the paper into a render texture that replaces the page material's base map, so the note
/// reads in place in the world. One texture per note, redrawn when the game's language
/// changes; releasing a note puts its original texture back.
/// </summary>
public static partial class NoteWorldTexture
{
    public const int Width = 1024;
    public const int Height = 1280;

    const float InkAlpha = 0.92156863f;
    const float LeanDegrees = 1.2f;         //the image's resting lean
    const string BaseMapProperty = "_BaseColorMap";

    static readonly Color PaperFallbackColour = new Color(0.96f, 0.93f, 0.85f);
    /// <summary>
    /// Keyed by note. A destroyed note stays a key until RedrawAll releases it.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<ReadableNote, Entry> entries =
        new System.Collections.Generic.Dictionary<ReadableNote, Entry>();

    static readonly TextGenerator generator = new TextGenerator();
    static Text scratch;
    static Material inkMaterial;
    static bool listening;
    /// <summary>
    /// Starts at -1 so the very first Apply sweeps.
    /// </summary>
    static int lastSweepFrame = -1;

    /// One note's page: its material, the texture it had before, and the bake with the
    /// language it was drawn in.
    class Entry
    {
        public Material material;
        public Texture originalTexture;
        public RenderTexture texture;
        public string language;
    }

    /// Draws the note's words in the current language onto its page texture. Safe to call
    /// every time the note becomes active; cheap once nothing has changed.
    public static void Apply(ReadableNote note)
    {
        if (!IsTextNote(note)) return;
        Listen();
        Draw(note);
        //Sweep for text notes not drawn yet, at most once a frame.
        if (Time.frameCount != lastSweepFrame)
        {
            lastSweepFrame = Time.frameCount;
            foreach (var other in
                     Object.FindObjectsByType<ReadableNote>(FindObjectsInactive.Include,
                        FindObjectsSortMode.None))
                if (other != note && IsTextNote(other) && !entries.ContainsKey(other))
                    Draw(other);
        }
    }

    /// Puts the page back to its original texture and frees the baked one.
    public static void Release(ReadableNote note)
    {
        Entry entry;
        // The object cast tests for a true null only, so a destroyed note can still have its entry
        // removed.
        if ((object)note == null || !entries.TryGetValue(note, out entry)) return;
        entries.Remove(note);
        if (entry.material != null) entry.material.SetTexture(BaseMapProperty, entry.originalTexture);
        DestroyTexture(entry);
    }

    static bool IsTextNote(ReadableNote note)
    {
        return note != null && string.IsNullOrEmpty(note.imageResource) && !string.IsNullOrEmpty(note.noteId);
    }

    /// Any later change of language is listened for once, for the life of the game.
    static void Listen()
    {
        if (listening) return;
        // Never reset and never unsubscribed: the static table outlives scenes.
        listening = true;
        GameLanguage.Changed += RedrawAll;
    }

    /// Redraws every drawn note's page in the new language.
    static void RedrawAll()
    {
        // Copied because Release removes entries while the loop runs.
        foreach (var note in new System.Collections.Generic.List<ReadableNote>(entries.Keys))
        {
            if (note == null) { Release(note); continue; }
            Draw(note);
        }
    }

    /// Draws the words onto the note's page unless it already carries them in the current
    /// language.
    static void Draw(ReadableNote note)
    {
        Entry entry;
        if (!entries.TryGetValue(note, out entry))
        {
            // renderer.material gives each note its own material instance, so swapping its base
            // map leaves other pages alone.
            var renderer = note.GetComponentInChildren<MeshRenderer>(true);
            if (renderer == null) return;
            entry = new Entry { material = renderer.material };
            // Captured only on the first draw, before the base map is replaced.
            entry.originalTexture = entry.material.GetTexture(BaseMapProperty);
            entries[note] = entry;
        }
        if (entry.texture != null && entry.language == GameLanguage.Current) return;

        Mesh words = BuildWordsMesh(note, out Texture atlas);
        // No mesh leaves the page untouched and the entry without a texture, so a later Apply
        // tries again.
        if (words == null) return;
        // One texture per note, reused across languages.
        if (entry.texture == null) entry.texture = CreateTexture(note.noteId);
        RenderWords(entry.texture, words, atlas);
        Object.Destroy(words);
        entry.language = GameLanguage.Current;
        entry.material.SetTexture(BaseMapProperty, entry.texture);
    }

    /// Paper first, then the words, leaned slightly about the page centre.
    static void RenderWords(RenderTexture target, Mesh words, Texture ink)
    {
        var paper = Resources.Load<Texture2D>("Notes/NotePaper");
        // Restored at the end so the caller's render target is unchanged.
        var saved = RenderTexture.active;

        if (paper != null)
        {
            Graphics.Blit(paper, target);
            RenderTexture.active = target;
        }
        else
        {
            RenderTexture.active = target;
            GL.Clear(false, true, PaperFallbackColour);
        }

        Vector3 centre = new Vector3(Width * 0.5f, Height * 0.5f, 0f);
        // Moves the centre to the origin, rotates, then moves it back, so the lean pivots about
        // the page centre.
        Matrix4x4 rotation =
                  Matrix4x4.Translate(centre)
                * Matrix4x4.Rotate(Quaternion.Euler(0, 0, LeanDegrees))
                * Matrix4x4.Translate(-centre);
        Matrix4x4 origin = Matrix4x4.Translate(new Vector3(112.64f, 1113.6f, 0f));

        GL.PushMatrix();
        // Pixel units, origin at the bottom left with y up.
        GL.LoadPixelMatrix(0, Width, 0, Height);
        InkMaterial(ink).SetPass(0);
        Graphics.DrawMeshNow(words, rotation * origin);
        GL.PopMatrix();

        RenderTexture.active = saved;
        // Needed because autoGenerateMips is off, so mips are built once per bake.
        target.GenerateMips();
    }

    static RenderTexture CreateTexture(string noteId)
    {
        // No depth buffer: only flat paper and words are drawn.
        var texture = new RenderTexture(Width, Height, 0,
            RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        texture.name = "NoteWords_" + noteId;
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 4;
        texture.useMipMap = true;
        texture.autoGenerateMips = false;
        texture.Create();
        return texture;
    }

    static void DestroyTexture(Entry entry)
    {
        if (entry.texture == null) return;
        entry.texture.Release();
        Object.Destroy(entry.texture);
        entry.texture = null;
    }

    static Material InkMaterial(Texture ink)
    {
        if (inkMaterial == null)
        {
            inkMaterial = new Material(Canvas.GetDefaultCanvasMaterial());
            inkMaterial.name = "NoteWorldTexture Ink";
            // Not saved with the scene and not unloaded with it.
            inkMaterial.hideFlags = HideFlags.HideAndDontSave;
        }
        inkMaterial.mainTexture = ink;
        bool alphaOnly = false;
        var atlas = ink as Texture2D;
        // The UI shader adds this to each sample. An Alpha8 font atlas has no colour, so white is
        // added to RGB and the glyphs take the vertex colour.
        if (atlas != null && atlas.format == TextureFormat.Alpha8) alphaOnly = true;
        inkMaterial.SetVector("_TextureSampleAdd",
            alphaOnly ? new Vector4(1f, 1f, 1f, 0f) : Vector4.zero);
        return inkMaterial;
    }

    static Text Scratch()
    {
        if (scratch != null) return scratch;
        var go = new GameObject("NoteWorldTexture Scratch");
        go.hideFlags = HideFlags.HideAndDontSave;
        Object.DontDestroyOnLoad(go);
        // Kept inactive so the scratch Text never renders.
        go.SetActive(false);
        var rect = go.AddComponent<RectTransform>();
        rect.pivot = new Vector2(0f, 1f);
        rect.sizeDelta = new Vector2(NoteViewer.WrapWidth(Width), NoteViewer.FitHeight(Height));
        scratch = go.AddComponent<Text>();
        return scratch;
    }
}
