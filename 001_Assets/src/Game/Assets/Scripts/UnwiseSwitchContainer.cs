/*
 * Chooses the child sound from the state the target's UnwiseAudioSource currently holds for
 * stateType, then adds this container's volume, pitch and pitch-range modifiers and ORs in its
 * overlap flag. Play adds the source component if it is missing, renames the data after this asset
 * and starts it. ReturnPlayableDataToParent does the same selection and adjustment for an
 * enclosing container but does not rename the data, because the outermost Play sets the name.
 * Nested containers resolve against the same source, so their modifiers add up along the chain.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Unwise Switch Container", menuName = "Unwise/Switch Container")]
public class UnwiseSwitchContainer : UnwisePlayableAsset
{
	public string stateType;
	public List<UnwiseSwitchEntry> entries;

	public override void Play(GameObject targetObject, float delay, float fadeTime)
	{
		var source = targetObject.GetComponent<UnwiseAudioSource>();
		if (source == null)
		{
			source = targetObject.AddComponent<UnwiseAudioSource>();
		}

		string targetState = source.GetState(stateType);
		// The first entry is the fallback when no entry matches the current state.
		int entryIndex = 0;

		for (int i = 0; i < entries.Count; i++)
		{
			// The first entry with a matching stateName wins, so later duplicates are never
			// reached.
			if (entries[i].stateName == targetState)
			{
				entryIndex = i;
				break;
			}
		}

		var entryData = entries[entryIndex].asset.ReturnPlayableDataToParent(source);
		if (settings3D != null)
		{
			// A container's 3D settings replace the child's; without them, the child's settings
			// pass through.
			entryData.settings3D = settings3D;
		}
		entryData.volumeMod += volumeMod;
		entryData.pitchMod += pitchMod;
		entryData.pitchModRange += pitchModRange;
		entryData.allowOverlap = allowOverlap || entryData.allowOverlap;
		entryData.playableName = name;
		source.Play(entryData, delay, fadeTime);
	}

	public override UnwisePlayableData ReturnPlayableDataToParent(UnwiseAudioSource source)
	{
		string targetState = source.GetState(stateType);
		int entryIndex = 0;

		for (int i = 0; i < entries.Count; i++)
		{
			if (entries[i].stateName == targetState)
			{
				entryIndex = i;
				break;
			}
		}

		var entryData = entries[entryIndex].asset.ReturnPlayableDataToParent(source);
		if (settings3D != null)
		{
			entryData.settings3D = settings3D;
		}
		entryData.volumeMod += volumeMod;
		entryData.pitchMod += pitchMod;
		entryData.pitchModRange += pitchModRange;
		entryData.allowOverlap = allowOverlap || entryData.allowOverlap;
		return entryData;
	}
}
