using UnityEngine;

/// <summary>
/// The key to the lock box. Picking it up plays the player's line about it.
/// </summary>
public class KeyItem : Interactable
{
    public AudioEvent pickupAudioEvent;

    [Tooltip("The player's line on finding it: Mom locked the gloves away and forgot to hand the " +
             "key over. Plays on the UI bus like the intro letter.")]
    public string foundLineResource = "Audio/KeyFound";

    void OnEnable() { RefreshFromProgress(); }

    public override void RefreshFromProgress()
    {
        // A key already taken stays hidden on reload.
        if (GameProgress.HasKey) gameObject.SetActive(false);
    }

    public override void Interact(PlayerCarry player)
    {
        // Recorded before the object deactivates, so the lock box prompt reads unlock from here
        // on.
        GameProgress.HasKey = true;
        PlayOnPlayer(pickupAudioEvent, player);
        SayFoundLine();
        gameObject.SetActive(false);
    }

    /// Plays the line on the UI bus, with its subtitle.
    private void SayFoundLine()
    {
        // An empty resource plays no line and no subtitle.
        if (!string.IsNullOrEmpty(foundLineResource))
            Subtitles.PlayLine(foundLineResource, "UI", "subtitle.keyFound");
    }
}
