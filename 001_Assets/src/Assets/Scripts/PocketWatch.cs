using UnityEngine;

/// <summary>
/// A pocket watch: interacting switches the game's run timer on or off, and saves the choice.
/// </summary>
public class PocketWatch : Interactable
{
    public string showVerb = "verb.showTime";

    public string hideVerb = "verb.hideTime";

    /// <summary>
    /// Names what interacting will do, not the current state.
    /// </summary>
    public override string PromptVerb =>
        GameText.Get(GameOptions.ShowRunTime ? hideVerb : showVerb);

    public override void Interact(PlayerCarry player)
    {
        GameOptions.ShowRunTime = !GameOptions.ShowRunTime;
        // Writes the prefs now rather than waiting for quit.
        PlayerPrefs.Save();
    }
}
