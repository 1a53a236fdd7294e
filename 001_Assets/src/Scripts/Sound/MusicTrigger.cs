/*
 * Plays a music asset, or fades all music out, through the music manager when an object tagged
 * Player enters, optionally after a delay. It can then destroy its own GameObject. The inTrigger
 * flag, cleared on a Player exit, stops repeat firing while the player stays inside.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// A script to play music on entering a collider.
public class MusicTrigger : MonoBehaviour
{
    public UnwiseMusicAsset musicAsset;
    public bool fadeAllMusicOut;
    public bool isOneOff;
    public float delayForTrigger;

    private bool inTrigger;

    private void OnTriggerEnter(Collider other)
    {
        if (inTrigger) return;
        if (!other.gameObject.CompareTag("Player")) return;

        if (delayForTrigger > 0f)
        {
            // Set before waiting, so enters during the delay start no second coroutine, unless a
            // Player exit clears the flag first.
            inTrigger = true;
            StartCoroutine(DelayAndDoIt());
            return;
        }

        DoIt();
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Player")) inTrigger = false;
    }

    private void DoIt()
    {
        inTrigger = true;
        // When fadeAllMusicOut is set, musicAsset is ignored.
        if (fadeAllMusicOut)
        {
            UnwiseMusicManager.instance.FadeOutMusic();
        }
        else if (musicAsset != null)
        {
            UnwiseMusicManager.instance.PlayMusic(musicAsset);
        }

        if (isOneOff) Destroy(gameObject);
    }

    private IEnumerator DelayAndDoIt()
    {
        yield return new WaitForSeconds(delayForTrigger);
        DoIt();
    }

    //Editor only: small icon with wire bounds for placement
    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "Trigger_Audio_Icon.tga");
        Gizmos.color = new Color(0.4f, 0.7f, 1f, 0.6f); // blue transparent
        Gizmos.DrawWireSphere(transform.position, 0.4f);
    }
}
