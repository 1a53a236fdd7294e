/*
 * Editor-creatable asset holding a music track's two clips and its playback volume.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Unwise Music Asset", menuName = "Unwise/Music Asset")]
public class UnwiseMusicAsset : ScriptableObject {
	public AudioClip header;
	public AudioClip mainLoop;
	public float volume = 1;
}
