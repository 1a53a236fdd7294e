using System.Collections;
using UnityEngine;

// Brings the shop in from black once GameFlow has set the scene up: slowly for a fresh
// arrival through the door, and after a short hold for a resumed game, so restored flowers
// and physics have settled before the first frame is seen.
public class ArrivalSequence : MonoBehaviour
{
    [Tooltip("Seconds the picture takes to come in on a fresh arrival.")]
    public float arrivalFadeSeconds = 1.6f;
    [Tooltip("Seconds a resumed game stays black while the restored scene settles.")]
    public float settleSeconds = 0.5f;
    [Tooltip("Seconds the picture takes to come in on a resumed game.")]
    public float resumeFadeSeconds = 0.75f;

    public IEnumerator Play()
    {
        // One frame for everything placed this frame to start, so the first frame shown is whole.
        yield return null;
        yield return ScreenFader.Instance.FadeToClear(arrivalFadeSeconds);
    }

    public IEnumerator HoldWhileSceneSettles()
    {
        // Realtime, so a paused clock cannot hold the screen black.
        yield return new WaitForSecondsRealtime(settleSeconds);
        yield return ScreenFader.Instance.FadeToClear(resumeFadeSeconds);
    }
}
