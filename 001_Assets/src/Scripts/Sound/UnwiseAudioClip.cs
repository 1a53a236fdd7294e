using UnityEngine;

// A simple playable asset that can be used to play 'one-off' audio with a single clip.
// This isn't very dynamic, but is included as it's simple to use if you just want to throw a file at something.
[CreateAssetMenu(fileName = "New Unwise Audio Clip", menuName = "Unwise/Audio Clip")]
public class UnwiseAudioClip : UnwisePlayableAsset
{
    public AudioClip clip;
    public bool loop, modulatePitch;

    public override void Play(GameObject targetObject, float delay, float fadeTime)
    {
        // An UnwiseAudioSource is added on first play, so any GameObject can be a target.
        UnwiseAudioSource source = targetObject.GetComponent<UnwiseAudioSource>();
        if (source == null)
        {
            source = targetObject.AddComponent<UnwiseAudioSource>();
        }

        // name is this asset's name, which AudioEvent's Stop entries match on.
        UnwisePlayableData newData = new UnwisePlayableData(name, clip, volumeMod, pitchMod, pitchModRange, mixer, loop, settings3D);
        newData.allowOverlap = allowOverlap;
        source.Play(newData, delay, fadeTime);
    }

    /// <summary>
    /// Builds the same data Play does, including allowOverlap, without playing it.
    /// </summary>
    public override UnwisePlayableData ReturnPlayableDataToParent(UnwiseAudioSource source)
    {
        return new UnwisePlayableData(name, clip, volumeMod, pitchMod, pitchModRange, mixer, loop, settings3D) {
            allowOverlap = allowOverlap
        };
    }
}
