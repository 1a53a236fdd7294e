/*
 * Destroys its own GameObject once time seconds of unscaled real time have passed.
 */
using System.Collections;
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
    public float time = 5f;

    IEnumerator Start()
    {
        yield return new WaitForSecondsRealtime(time);
        Destroy(gameObject);
    }
}
