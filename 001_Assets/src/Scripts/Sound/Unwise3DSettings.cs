/*
 * An asset holding 3D audio settings, covering blend, distances, priority and rolloff, so several
 * sounds can share one authored set.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "New Unwise 3D Settings", menuName = "Unwise/3D Settings")]
public class Unwise3DSettings : ScriptableObject
{
    public float
    spatialBlend, //slider 0 - 1
    reverbZoneMix = 1f, //slider 0 - 1.1
    dopplerLevel = 1f,
    spread,
    minDistance = 1f,
    maxDistance = 500f;
    public bool spatialize;
    [Range(0, 256)] public int priority = 128;
    public AudioRolloffMode rolloffMode;
    public AnimationCurve customVolumeRolloff;
}
