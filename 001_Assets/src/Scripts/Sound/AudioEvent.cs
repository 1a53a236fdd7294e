using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "New Audio Event", menuName = "Unwise/Audio Event")]
public class AudioEvent : ScriptableObject
{
    //These are the things that will be done, in order, by this event
    public List<AudioEventEntry> entries;

    /// <summary>
    /// Every entry is issued on this one call, in list order. Delays are passed on to each action
    /// rather than waited on here.
    /// </summary>
    public void Execute(GameObject targetObject)
    {
        if (targetObject == null)
        {
            Debug.LogError("Got a call to play an event on a null gameobject, bailing");
            return;
        }

        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].type == AudioEventEntry.PlayableType.Play)
            {
                entries[i].target.Play(targetObject, entries[i].delay, entries[i].fadeTime);
            }
            else if (entries[i].type == AudioEventEntry.PlayableType.Stop)
            {
                // Stop and StopAll only act on an UnwiseAudioSource already on the target; without
                // one they do nothing.
                UnwiseAudioSource source = targetObject.GetComponent<UnwiseAudioSource>();
                if (source != null)
                {
                    // The playing sound is named by the target asset's name, the same name Play
                    // hands to the source.
                    source.Stop(entries[i].target.name, entries[i].delay, entries[i].fadeTime);
                }
            }
            else if (entries[i].type == AudioEventEntry.PlayableType.StopAll)
            {
                UnwiseAudioSource source = targetObject.GetComponent<UnwiseAudioSource>();
                if (source != null)
                {
                    source.StopAll();
                }
            }
            else if (entries[i].type == AudioEventEntry.PlayableType.SetBusVolume)
            {
                // usableString names the bus and usableFloat is the level to set.
                UnwiseAudioManager.SetBusVolume(entries[i].usableString, entries[i].usableFloat, entries[i].delay, entries[i].fadeTime);
            }

            else if (entries[i].type == AudioEventEntry.PlayableType.ResetBusVolume)
            {
                UnwiseAudioManager.ResetBusVolume(entries[i].usableString, entries[i].delay, entries[i].fadeTime);
            }

            else if (entries[i].type == AudioEventEntry.PlayableType.FadeOutAllBuses)
            {
                // A usableFloat of zero counts as unset, so the buses fade to -80 instead; a
                // target of exactly 0 cannot be requested here.
                float maxAmount = -80f;
                if (entries[i].usableFloat != 0f) maxAmount = entries[i].usableFloat;
                UnwiseAudioManager.FadeOutAllBuses(entries[i].fadeTime, entries[i].delay, maxAmount);
            }

            else if (entries[i].type == AudioEventEntry.PlayableType.ResetAllBuses)
            {
                UnwiseAudioManager.ResetAllBuses(entries[i].fadeTime, entries[i].delay);
            }
        }
    }
}

/// <summary>
/// One step of an AudioEvent. Which fields are read depends on type.
/// </summary>
[System.Serializable]
public class AudioEventEntry
{
    // The types of things that an event can do
    public enum PlayableType
    {
        Play,
        Stop,
        StopAll, // This is used when wanting to stop all instances and overlaps of scripts
        SetBusVolume, //This is used when the target will be something like "Master"
        ResetBusVolume,
        FadeOutAllBuses,
        ResetAllBuses
    }

    public PlayableType type;
    public UnwisePlayableAsset target; //This is the target asset that will be played, for items of the type Play
    public float delay, fadeTime;
    /// <summary>
    /// Bus name for SetBusVolume and ResetBusVolume.
    /// </summary>
    public string usableString = "";
    /// <summary>
    /// Level for SetBusVolume, or the fade target for FadeOutAllBuses, where 0 means the -80
    /// default.
    /// </summary>
    public float usableFloat; 
}
