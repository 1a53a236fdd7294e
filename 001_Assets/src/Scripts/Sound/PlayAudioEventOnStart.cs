using UnityEngine;

//This script posts an audio event on its own object whenever that object is enabled.
public class PlayAudioEventOnStart : MonoBehaviour
{
    public AudioEvent audioEvent;

    /// <summary>
    /// This runs on every enable, not just the first, so re-enabling the object posts the event
    /// again.
    /// </summary>
    private void OnEnable()
    {
        if (audioEvent != null)
        {
            UnwiseAudioManager.PostEvent(audioEvent, gameObject);
        }
    }
}
