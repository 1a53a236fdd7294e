/*
 * Saves and restores the paint applied to a basket (pattern mode, seed and colour indices) as one
 * text entry in the current save slot's custom keys. The key comes from the basket's SaveId, so a
 * basket with no SaveId or an empty id is never stored or restored. Remember writes "<mode
 * name>|<seed>|<colours>", and TryGet splits that text back apart and matches the mode name
 * against FlowerPattern.Modes.
 */
using System.Collections.Generic;

// Remembers how each basket was painted (mode + seed + colour picks). Keyed by the basket's
// SaveId, stored in the save slot's customKeys.
public static class BasketPaint
{
	const string KeyPrefix = "basketPaint.";

	public static void Remember(FlowerContainer container, FlowerPattern.Mode mode, List<int> colours, int seed)
	{
		string key = KeyFor(container);
		// An empty colour list is not stored, matching TryGet, which treats zero valid colours as
		// a failed read.
		if (key == null || SaveManager.currentSlot == null || colours == null || colours.Count == 0)
		{
			return;
		}

		// Example: seed 42 with colours [3, 7] is stored as "<mode name>|42|3,7".
		SaveManager.currentSlot.customKeys[key] = FlowerPattern.NameOf(mode) + "|" + seed + "|" + string.Join(",", colours);
	}

	public static bool TryGet(FlowerContainer container, out FlowerPattern.Mode mode, List<int> colours, out int seed)
	{
		// The outputs get defaults before any early return, and the caller's list is emptied even
		// when nothing is found.
		mode = FlowerPattern.Mode.Solid;
		seed = 0;
		colours.Clear();

		string key = KeyFor(container);
		if (key == null || SaveManager.currentSlot == null ||
			!SaveManager.currentSlot.customKeys.TryGetValue(key, out string stored) || string.IsNullOrEmpty(stored))
		{
			return false;
		}

		string[] parts = stored.Split('|');
		// If the mode parses but the seed does not, the method returns false while mode still
		// holds the parsed value.
		if (parts.Length != 3 || !TryParseMode(parts[0], out mode) || !int.TryParse(parts[1], out seed))
		{
			return false;
		}

		foreach (string piece in parts[2].Split(','))
		{
			// Pieces that don't parse or aren't valid palette entries are dropped one by one, so
			// "3,x,7" still yields [3, 7].
			if (int.TryParse(piece, out int colour) && FlowerPalette.IsValid(colour))
			{
				colours.Add(colour);
			}
		}

		return colours.Count > 0;
	}

	static bool TryParseMode(string text, out FlowerPattern.Mode mode)
	{
		// Compares names by exact, case-sensitive equality, using the same NameOf that Remember
		// wrote with.
		foreach (FlowerPattern.Mode candidate in FlowerPattern.Modes)
		{
			if (FlowerPattern.NameOf(candidate) == text)
			{
				mode = candidate;
				return true;
			}
		}

		mode = FlowerPattern.Mode.Solid;
		return false;
	}

	static string KeyFor(FlowerContainer container)
	{
		if (container == null)
		{
			return null;
		}

		SaveId saveId = container.GetComponent<SaveId>();
		// The key is the prefix plus the SaveId's id, so two baskets that share an id share one
		// stored paint.
		return saveId == null || string.IsNullOrEmpty(saveId.id) ? null : KeyPrefix + saveId.id;
	}
}
