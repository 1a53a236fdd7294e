/*
 * Asks the audio manager to play one ambient set, either once at Start or when an object tagged
 * Player enters the trigger. The triggered flag blocks repeat plays until that object leaves
 * again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// Plays an ambient audio set on start, or when the player enters the trigger.
public class AudioAmbientTrigger : MonoBehaviour
{
    public AmbientAudioSet ambientAudioSet;
    public bool playOnStart;

    private bool triggered;

    void Start()
    {
        if (playOnStart) UnwiseAudioManager.PlayAmbientAudioSet(ambientAudioSet);
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (!collider.gameObject.CompareTag("Player")) return;
        // Only the first enter since the last Player exit plays the set.
        if (triggered) return;

        triggered = true;
        if (ambientAudioSet != null) UnwiseAudioManager.PlayAmbientAudioSet(ambientAudioSet);
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.CompareTag("Player")) triggered = false;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "Trigger_Audio_Icon.tga");
        Gizmos.color = new Color(1, 0.9f, 0.2f, 0.6f); // yellow transparent
        Gizmos.DrawWireSphere(transform.position, 0.4f);
    }
}
