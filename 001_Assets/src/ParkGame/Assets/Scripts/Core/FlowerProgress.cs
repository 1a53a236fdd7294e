using System.Collections.Generic;
using UnityEngine;

// How far the sorting has got: per species, the flowers in the scene and those sitting in a
// basket of their own species. Read by the HUD's progress panel, the ending and the straggler
// helper; each asks for a fresh count through Refresh, so one scan serves them all.
public static class FlowerProgress
{
    public class Tally
    {
        public FlowerType type;
        public int total;   // flowers of this species in the scene
        public int placed;  // of those, in a basket of their species
        public int slots;   // room the species' baskets have

        // Flowers still to place before the species' baskets are full, or none are left.
        public int Remaining => Mathf.Min(total, slots) - placed;
    }

    static readonly List<Tally> tallies = new List<Tally>();
    static readonly List<CarryableItem> unsorted = new List<CarryableItem>();
    static float lastScanTime = -1f;

    // Only species that have a basket: a flower with nowhere to go is not part of the job.
    public static IReadOnlyList<Tally> Species => tallies;
    // Loose, carried or wrongly placed flowers of a species whose baskets still have room.
    public static IReadOnlyList<CarryableItem> Unsorted => unsorted;
    public static int Remaining { get; private set; }
    // Every basket in the scene holds its own species in every slot.
    public static bool AllBasketsFilled { get; private set; }

    // Rescans only when the last scan is older than maxAge (unscaled seconds).
    public static void Refresh(float maxAge)
    {
        float now = Time.realtimeSinceStartup;
        if (lastScanTime >= 0f && now >= lastScanTime && now - lastScanTime < maxAge)
        {
            return;
        }
        Rescan();
    }

    public static void Rescan()
    {
        lastScanTime = Time.realtimeSinceStartup;
        tallies.Clear();
        unsorted.Clear();
        Remaining = 0;

        FlowerContainer[] baskets = Object.FindObjectsByType<FlowerContainer>(FindObjectsSortMode.None);
        AllBasketsFilled = baskets.Length > 0;
        foreach (FlowerContainer basket in baskets)
        {
            TallyFor(basket.acceptedType, true).slots += basket.SlotCount;
            AllBasketsFilled &= IsFilled(basket);
        }

        CarryableItem[] flowers = Object.FindObjectsByType<CarryableItem>(FindObjectsSortMode.None);
        foreach (CarryableItem flower in flowers)
        {
            Tally tally = TallyFor(flower.flowerType, false);
            if (tally == null)
            {
                continue;
            }
            tally.total++;
            FlowerContainer holder = flower.GetComponentInParent<FlowerContainer>();
            if (holder != null && holder.acceptedType == flower.flowerType)
            {
                tally.placed++;
            }
        }

        foreach (Tally tally in tallies)
        {
            Remaining += tally.Remaining;
        }

        // A second pass, now that each species knows whether its baskets still have room.
        foreach (CarryableItem flower in flowers)
        {
            Tally tally = TallyFor(flower.flowerType, false);
            if (tally == null || tally.Remaining <= 0)
            {
                continue;
            }
            FlowerContainer holder = flower.GetComponentInParent<FlowerContainer>();
            if (holder == null || holder.acceptedType != flower.flowerType)
            {
                unsorted.Add(flower);
            }
        }
    }

    // The species as the player reads it: its name in the current language, else the enum's.
    public static string DisplayName(FlowerType type)
    {
        string name = GameText.SpeciesName(type);
        return string.IsNullOrEmpty(name) || name == "species." + type ? type.ToString() : name;
    }

    static Tally TallyFor(FlowerType type, bool create)
    {
        foreach (Tally tally in tallies)
        {
            if (tally.type == type)
            {
                return tally;
            }
        }
        if (!create)
        {
            return null;
        }
        Tally added = new Tally { type = type };
        tallies.Add(added);
        return added;
    }

    // The same test the basket makes of itself, read now rather than on its next recount.
    static bool IsFilled(FlowerContainer basket)
    {
        if (basket.SlotCount == 0)
        {
            return false;
        }
        foreach (Transform slot in basket.slotsParent)
        {
            CarryableItem flower = slot.childCount > 0 ? slot.GetChild(0).GetComponent<CarryableItem>() : null;
            if (flower == null || flower.flowerType != basket.acceptedType)
            {
                return false;
            }
        }
        return true;
    }
}
