using System.Collections.Generic;
using System.Collections;
using UnityEngine;

// Place this on a GameObject in the scene/level.
// It contains a list of ambient layer sets that are any layers specific to this level.
// It registers them to the manager instance on enable, and removes them on disable.
public class AmbientSceneCatalog : MonoBehaviour
{
    public List<AmbientAudioSet> localSets = new List<AmbientAudioSet>();

    private Coroutine registerRoutine;

    /// <summary>
    /// Started from OnEnable, so re-enabling the object registers the list again.
    /// </summary>
    private void OnEnable()
    {
        registerRoutine = StartCoroutine(RegisterWhenManagerExists());
    }

    private void OnDisable()
    {
        // Stopping the wait keeps a catalog that is disabled before the manager exists from
        // registering later.
        if (registerRoutine != null) StopCoroutine(registerRoutine);

        if (UnwiseAudioManager.instance != null) UnwiseAudioManager.instance.UnregisterSceneAmbientCatalog(localSets);
    }

    /// <summary>
    /// The manager may not exist yet when this enables, so registration waits one frame at a time
    /// until it does.
    /// </summary>
    private IEnumerator RegisterWhenManagerExists()
    {
        while (UnwiseAudioManager.instance == null) yield return null;
        UnwiseAudioManager.instance.RegisterSceneAmbientCatalog(localSets);
    }
}
