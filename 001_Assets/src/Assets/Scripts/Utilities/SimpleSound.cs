using UnityEngine;
using UnityEngine.Audio;

// One-shot sound, no Prefab needed. Play("Audio/SFX/stepNorm", "SFX") works anywhere; DestroyAfterTime
// tidies the throwaway source up afterwards. A missing clip only logs a warning.
public static class SimpleSound
{
    // Played through the named mixer group so it respects the volume sliders.
    public static AudioSource Play(string resourcePath, string mixerGroupName, float volume = 1f)
    {
        AudioClip clip = Resources.Load<AudioClip>(resourcePath);
        if (clip == null)
        {
            Debug.LogWarning("SimpleSound: no clip at Resources/" + resourcePath);
            return null;
        }
        return Play(clip, mixerGroupName, volume);
    }

    public static AudioSource Play(AudioClip clip, string mixerGroupName, float volume = 1f)
    {
        // clip must not be null here; only the string overload checks for a missing clip.
        GameObject go = new GameObject("Sound_" + clip.name);
        AudioSource a = go.AddComponent<AudioSource>();
        a.clip = clip;
        a.playOnAwake = false;
        // Fully 2D, so the sound is equally loud wherever the listener stands.
        a.spatialBlend = 0f;
        a.volume = volume;
        a.outputAudioMixerGroup = FindMixerGroup(mixerGroupName);
        a.Play();

        var destroyer = go.AddComponent<DestroyAfterTime>();
        // Half a second past the clip's end, so the source outlives the last samples; a 2 s clip
        // lives 2.5 s.
        destroyer.time = clip.length + 0.5f;
        return a;
    }

    public static float ClipLength(string resourcePath)
    {
        AudioClip clip = Resources.Load<AudioClip>(resourcePath);
        // Returns 0 rather than failing when no clip exists at that path.
        return clip != null ? clip.length : 0f;
    }

    // Looked up on UnwiseAudioManager's mixer. Returns null if there is no mixer or no such group;
    // the sound then plays through the default output.
    public static AudioMixerGroup FindMixerGroup(string groupName)
    {
        if (UnwiseAudioManager.instance == null || UnwiseAudioManager.instance.mainMixer == null)
            return null;
        AudioMixerGroup[] groups = UnwiseAudioManager.instance.mainMixer.FindMatchingGroups(groupName);
        // When several groups match, only the first is used.
        return groups.Length > 0 ? groups[0] : null;
    }
}
