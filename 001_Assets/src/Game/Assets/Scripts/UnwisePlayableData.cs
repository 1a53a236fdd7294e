/*
 * UnwisePlayableAsset is the shared base for sound assets, holding mix modifiers that containers
 * add onto the data of the entry they choose. Play starts a sound on a target object, while
 * ReturnPlayableDataToParent returns a flattened UnwisePlayableData for an enclosing container to
 * adjust and play itself. UnwisePlayableData is that flattened clip description.
 */
using UnityEngine;

public abstract class UnwisePlayableAsset : ScriptableObject
{
	/// <summary>
	/// Additive rather than multiplicative: containers add this to the chosen entry's value.
	/// </summary>
	[Range(-1.0f, 2.0f)] public float volumeMod;
	public float pitchMod;
	public float pitchModRange;
	public bool overrideMixerScriptSetting;
	public string mixer;
	public Unwise3DSettings settings3D;

	[Tooltip("If true, multiple instances of this sound can overlap (uses PlayOneShot) instead of interrupting each other. Useful for fast-cadence one-shots like footsteps where the previous step's tail shouldn't be cut.")]
	public bool allowOverlap;

	public abstract void Play(GameObject targetObject, float delay, float fadeTime);
	public abstract UnwisePlayableData ReturnPlayableDataToParent(UnwiseAudioSource targetSource);
}

public struct UnwisePlayableData
{
	public string playableName;
	public AudioClip clip;
	public float volumeMod;
	public float pitchMod;
	public float pitchModRange;
	public string mixer;
	public bool loop;
	public Unwise3DSettings settings3D;
	public bool allowOverlap;

	public UnwisePlayableData(string n, AudioClip c, float v, float p, float pr, string m, bool l, Unwise3DSettings settings3D)
	{
		playableName = n;
		clip = c;
		volumeMod = v;
		pitchMod = p;
		pitchModRange = pr;
		mixer = m;
		loop = l;
		this.settings3D = settings3D;
		// The constructor always clears overlap; containers then OR in their own flag.
		allowOverlap = false;
	}
}
