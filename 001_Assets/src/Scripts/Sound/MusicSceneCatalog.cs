using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// Place this on a GameObject in the scene/level.
// It contains a list of music tracks that are specific to that level.
// It registers them to the manager instance on enable, and removes them on disable.
public class MusicSceneCatalog : MonoBehaviour
{
    public List<UnwiseMusicAsset> localAssets = new List<UnwiseMusicAsset>();

    private Coroutine registerRoutine;

    private void OnEnable()
    {
        // Started from OnEnable, so re-enabling the object registers the tracks again.
        registerRoutine = StartCoroutine(RegisterWhenManagerExists());
    }

    private void OnDisable()
    {
        // Stopping the wait keeps a catalog that is disabled before the manager exists from
        // registering later.
        if (registerRoutine != null) StopCoroutine(registerRoutine);

        if (UnwiseMusicManager.instance != null) UnwiseMusicManager.instance.UnregisterMusic(localAssets);
    }

    /// <summary>
    /// The manager may not exist yet when this enables, so registration waits one frame at a time
    /// until it does.
    /// </summary>
    private IEnumerator RegisterWhenManagerExists()
    {
        while (UnwiseMusicManager.instance == null) yield return null;
        UnwiseMusicManager.instance.RegisterMusic(localAssets);
    }
}
