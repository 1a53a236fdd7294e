using UnityEngine;

/// <summary>
/// A note you pick up and read, as text or as an image. Collectible notes vanish from the
/// world once read; the others stay.
/// </summary>
public class ReadableNote : Interactable
{
    [Tooltip("Played on pickup. Left empty, Resources/Audio/PaperRustle plays on the SFX bus.")]
    public AudioEvent rustleAudioEvent;

    [Tooltip("Matches the text file: Resources/Notes/<noteId>_<language>.txt.")]
    public string noteId = "dad";

    public NoteAuthor author = NoteAuthor.Dad;

    [Tooltip("Show this image instead of text (the map): a Resources path such as Notes/Map.")]
    public string imageResource = "";

    [Tooltip("A blessing: counts toward the seven and vanishes from the world once read.")]
    public bool collectible = true;

    public string rustleClipResource = "Audio/PaperRustle";

    void OnEnable()
    {
        RefreshFromProgress();
        //Text notes carry their words on the page texture itself.
        if (gameObject.activeInHierarchy) NoteWorldTexture.Apply(this);
    }

    /// <summary>
    /// Gives the page its original texture back and frees the bake.
    /// </summary>
    void OnDisable() { NoteWorldTexture.Release(this); }

    public override void RefreshFromProgress()
    {
        if (collectible && GameProgress.NoteRead(noteId)) gameObject.SetActive(false);
    }

    public override void Interact(PlayerCarry player)
    {
        // Matched by path, so renaming the map resource stops MapViewed being set.
        if (imageResource == "Notes/Map") GameProgress.MapViewed = true;
        Rustle(player);
        NoteViewer.Show(noteId, author, imageResource, null);
        if (collectible)
        {
            // Marked before deactivating, so RefreshFromProgress keeps the note hidden from then
            // on.
            GameProgress.MarkNoteRead(noteId);
            gameObject.SetActive(false);
        }
    }

    private void Rustle(PlayerCarry player)
    {
        if (rustleAudioEvent != null) PlayOnPlayer(rustleAudioEvent, player);
        else SimpleSound.Play(rustleClipResource, "SFX", 1f);
    }
}
