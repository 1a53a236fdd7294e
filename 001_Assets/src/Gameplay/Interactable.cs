/*
 * Base for objects the player can use: subclasses implement Interact and may override the prompt
 * text, the availability check (by default active and enabled) or the progress hook, and can post
 * audio events on the player's GameObject.
 */
using UnityEngine;

public abstract class Interactable : MonoBehaviour
{
    [Tooltip("What the prompt bar says while the crosshair is on this: a key in " +
             "Resources/Text (verb.read), or plain words as a fallback.")]
    public string promptVerb = "verb.look";

    public virtual string PromptVerb => GameText.Get(promptVerb);
    public virtual bool CanInteract => isActiveAndEnabled;
    public abstract void Interact(PlayerCarry player);

    protected static void PlayOnPlayer(AudioEvent audioEvent, PlayerCarry player)
    {
        if (player == null)
        {
            return;
        }
        UnwiseAudioManager.PostEvent(audioEvent, player.gameObject);
    }

    public virtual void RefreshFromProgress() { }
}
