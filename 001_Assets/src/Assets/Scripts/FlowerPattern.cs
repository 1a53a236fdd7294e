using System.Collections.Generic;

/// <summary>How a basket's colours are laid out over its slots. Only pure
/// functions here - the flower objects are coloured elsewhere.</summary>
public static class FlowerPattern
{
    public enum Mode
    {
        Solid, Mix, Bands, Alternate
    }

    /// <summary>
    /// Lists the modes in enum order, for anything that steps through them.
    /// </summary>
    public static readonly Mode[] Modes = { Mode.Solid, Mode.Mix, Mode.Bands, Mode.Alternate };

    /// <summary>The localised name of a pattern.</summary>
    public static string DisplayName(Mode mode)
    {
        return GameText.Get("pattern." + NameOf(mode));
    }

    public static string NameOf(Mode mode)
    {
        // Any value not listed, including casts from unknown ints, reads as "Solid".
        switch (mode)
        {
            case Mode.Mix: return "Mix";
            case Mode.Bands: return "Bands";
            case Mode.Alternate: return "Alternate";
            default: return "Solid";
        }
    }

    /// <summary>
    /// Fills <paramref name="swatchPerSlot"/> with one swatch index per slot,
    /// parallel to <paramref name="slots"/>.
    /// </summary>
    /// <remarks>
    /// A slot's ring is read from its name; its place within the ring comes
    /// from its angle around the basket.
    /// </remarks>
    public static void Assign(Mode mode, List<int> swatches, string basketName,
        List<UnityEngine.Transform> slots, int seed, List<int> swatchPerSlot)
    {
        swatchPerSlot.Clear();
        // With no slots, the output stays empty.
        if (slots == null || slots.Count == 0) return;
        if (swatches == null || swatches.Count == 0)
        {
            // With no swatches, every slot falls back to Natural.
            Fill(swatchPerSlot, FlowerPalette.Natural, slots.Count);
            return;
        }
        // A single swatch can only give a solid result in any mode. This also keeps SpreadClumps
        // from searching a one-swatch list.
        if (mode == Mode.Solid || swatches.Count == 1)
        {
            Fill(swatchPerSlot, swatches[0], slots.Count);
            return;
        }

        int[] ringOf = new int[slots.Count];
        int[] placeOf = new int[slots.Count];
        List<List<int>> rings = GroupIntoRings(slots, ringOf, placeOf);

        for (int i = 0; i < slots.Count; i++)
            swatchPerSlot.Add(SwatchFor(mode, swatches, basketName, seed, ringOf[i], placeOf[i]));

        // This has to run after every slot is assigned, because it reads neighbours on both sides.
        if (mode == Mode.Mix) SpreadClumps(swatches, rings, swatchPerSlot);
    }

    private static int SwatchFor(Mode mode, List<int> swatches, string basketName,
        int seed, int ring, int placeInRing)
    {
        // Ring 0 takes the first swatch. With 3 swatches, ring 4 takes swatches[1].
        if (mode == Mode.Bands) return swatches[ring % swatches.Count];
        // Offset by the ring so the alternation still winds around beyond
        // the first circle instead of every ring opening with the same one.
        if (mode == Mode.Alternate) return swatches[(placeInRing + ring) % swatches.Count];
        // Scatter never returns a negative value, so the modulo is always a valid index.
        return swatches[Scatter(seed, basketName, ring, placeInRing) % swatches.Count];
    }

    private static void Fill(List<int> swatchPerSlot, int swatch, int count)
    {
        for (int i = 0; i < count; i++) swatchPerSlot.Add(swatch);
    }

    /// <summary>Slot indices grouped by ring, rings in order, each ring's
    /// members walking the circle.</summary>
    private static List<List<int>> GroupIntoRings(List<UnityEngine.Transform> slots,
        int[] ringOf, int[] placeInRing)
    {
        int maxRing = 0;
        for (int i = 0; i < slots.Count; i++)
        {
            ringOf[i] = 0;
            int ring;
            // Null slots and names with no readable ring are put in ring 0.
            if (slots[i] != null && CarryableItem.TryParseSlotRing(slots[i].name, out ring))
                ringOf[i] = ring;
            maxRing = UnityEngine.Mathf.Max(maxRing, ringOf[i]);
        }

        List<List<int>> rings = new List<List<int>>();
        for (int ring = 0; ring <= maxRing; ring++)
        {
            List<int> members = new List<int>();
            for (int i = 0; i < slots.Count; i++)
                if (ringOf[i] == ring) members.Add(i);
            // Unused ring numbers are skipped, so a position in rings is not necessarily the ring
            // number.
            if (members.Count == 0) continue;

            SortByAngle(slots, members);
            for (int place = 0; place < members.Count; place++)
                placeInRing[members[place]] = place;
            rings.Add(members);
        }
        return rings;
    }

    private static void SortByAngle(List<UnityEngine.Transform> slots, List<int> members)
    {
        // Insertion sort is stable, so slots at the same angle keep their list order.
        for (int i = 1; i < members.Count; i++)
        {
            int held = members[i];
            float angle = AngleOf(slots[held]);
            int j = i - 1;
            while (j >= 0 && AngleOf(slots[members[j]]) > angle)
            {
                members[j + 1] = members[j];
                j--;
            }
            members[j + 1] = held;
        }
    }

    private static float AngleOf(UnityEngine.Transform slot)
    {
        if (slot == null) return 0f;
        UnityEngine.Vector3 local = slot.localPosition;
        // The result is the angle around the parent's local Y axis, measured from +Z toward +X, in
        // radians from -π to π.
        return UnityEngine.Mathf.Atan2(local.x, local.z);
    }

    /// <summary>
    /// Moves any slot that repeats the swatch of the slot before it (or, at a
    /// ring's end, the first slot) on to the next different swatch.
    /// </summary>
    /// <remarks>
    /// Each ring wraps, but only against itself.
    /// </remarks>
    private static void SpreadClumps(List<int> swatches, List<List<int>> rings,
        List<int> swatchPerSlot)
    {
        foreach (List<int> members in rings)
            for (int place = 1; place < members.Count; place++)
            {
                int index = members[place];
                int previous = members[place - 1];
                // A ring needs three slots before the last can open against
                // the first: with two, "the first" is the one beside it.
                int wrap = place == members.Count - 1 && members.Count > 2
                    ? swatchPerSlot[members[0]] : -1;
                if (swatchPerSlot[index] == swatchPerSlot[previous]
                    || swatchPerSlot[index] == wrap)
                    swatchPerSlot[index] = NextDifferent(swatches,
                        swatchPerSlot[index], swatchPerSlot[previous], wrap);
            }
    }

    private static int NextDifferent(List<int> swatches, int current, int avoid,
        int alsoAvoid)
    {
        int at = swatches.IndexOf(current);
        // The last step lands back on current itself, so every other swatch is tried first.
        for (int step = 1; step <= swatches.Count; step++)
        {
            int candidate = swatches[(at + step) % swatches.Count];
            if (candidate != avoid && candidate != alsoAvoid) return candidate;
        }
        return current; // every swatch is one of the two neighbours - nothing to do
    }

    /// <summary>Integer mix-down rather than <c>Random</c>, so the same seed,
    /// basket and slot always give the same swatch.</summary>
    private static int Scatter(int seed, string basketName, int ring, int placeInRing)
    {
        // The arithmetic is unchecked, so products wrap on overflow instead of throwing. The final
        // mask clears the sign bit.
        int state = seed * 374761393 + StableHash(basketName) * 668265263
            + ring * -2048144777 + placeInRing * -1028477379;
        int mixed = (state ^ (int)((uint)state >> 15)) * -2048144777;
        mixed = (mixed ^ (int)((uint)mixed >> 13)) * -1028477379;
        return (mixed ^ (int)((uint)mixed >> 16)) & 0x7FFFFFFF;
    }

    /// <summary>Deterministic across runs and machines, unlike
    /// <c>string.GetHashCode</c>.</summary>
    public static int StableHash(string text)
    {
        int hash = 17;
        // For example, "ab" gives 17 * 31 + 97 = 624, then 624 * 31 + 98 = 19442. A null string
        // throws here.
        foreach (char ch in text) hash = hash * 31 + ch;
        return hash & 0x7FFFFFFF;
    }
}
