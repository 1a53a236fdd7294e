using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Unwise Random Container", menuName = "Unwise/Random Container")]
public class UnwiseRandomContainer : UnwisePlayableAsset
{
	public List<UnwisePlayableAsset> entries;

	/// <summary>
	/// Not serialized, so the value never reaches the asset file. It is shared by everything
	/// playing this asset.
	/// </summary>
	[System.NonSerialized] private int _lastPickedIndex = -1;

	// With three or more entries, never pick the same one twice in a row.
	// With one or two entries, or on the first pick, the draw is uniform.
	private int PickIndex()
	{
		if (entries.Count <= 2 || _lastPickedIndex < 0)
		{
			// With two entries, repeats are still allowed.
			_lastPickedIndex = Random.Range(0, entries.Count);
			return _lastPickedIndex;
		}

		// Pick from the (n-1) indices that aren't the last one, then shift up by one if
		// we landed at or past the last index. This produces a uniform draw over the
		// non-last entries with zero rejection-sampling spin.
		int pick = Random.Range(0, entries.Count - 1);
		// For example, with 4 entries and last 2, the draw is over 0..2 and 2 becomes 3, which
		// leaves {0, 1, 3}.
		if (pick >= _lastPickedIndex)
		{
			pick++;
		}
		_lastPickedIndex = pick;
		return pick;
	}

	public override void Play(GameObject targetObject, float delay, float fadeTime)
	{
		var source = targetObject.GetComponent<UnwiseAudioSource>();
		if (source == null)
		{
			source = targetObject.AddComponent<UnwiseAudioSource>();
		}

		int randInt = PickIndex();
		// A null entry plays nothing but still counts as the last pick.
		if (entries[randInt] != null)
		{
			var entryData = entries[randInt].ReturnPlayableDataToParent(source);
			if (settings3D != null)
			{
				entryData.settings3D = settings3D;
			}
			entryData.volumeMod += volumeMod;
			entryData.pitchMod += pitchMod;
			entryData.pitchModRange += pitchModRange;
			// The played sound reports the container's name, not the entry's.
			entryData.playableName = name;
			entryData.allowOverlap = allowOverlap || entryData.allowOverlap;
			source.Play(entryData, delay, fadeTime);
		}
	}

	public override UnwisePlayableData ReturnPlayableDataToParent(UnwiseAudioSource targetSource)
	{
		int randInt = PickIndex();
		if (entries[randInt] != null)
		{
			var entryData = entries[randInt].ReturnPlayableDataToParent(targetSource);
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
		else
		{
			// A null entry yields empty data with a null clip.
			return new UnwisePlayableData("", null, 0f, 0f, 0f, "", false, null);
		}
	}
}
