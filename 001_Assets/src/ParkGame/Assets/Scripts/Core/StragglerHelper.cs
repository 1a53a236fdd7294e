using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The last few flowers are the hardest to find in a full shop. Once only a handful are left to
// sort, each one left gets a scent plume rising from it, taken off again as soon as it is placed.
public class StragglerHelper : MonoBehaviour
{
    [Tooltip("Flowers left to sort at or below which the stragglers are marked.")]
    public int markAtOrBelow = 5;
    [Tooltip("Seconds between checks of what is left.")]
    public float recheckSeconds = 0.5f;

    readonly Dictionary<CarryableItem, ScentPlume> plumes = new Dictionary<CarryableItem, ScentPlume>();
    readonly List<CarryableItem> done = new List<CarryableItem>();

    void Update()
    {
        if (GameFlow.instance != null && !GameFlow.instance.StartupReady)
        {
            return;
        }
        FlowerProgress.Refresh(recheckSeconds);
        IReadOnlyList<CarryableItem> left = FlowerProgress.Unsorted;
        bool marking = FlowerProgress.Remaining > 0 && FlowerProgress.Remaining <= markAtOrBelow;

        // Off the placed ones, and the ones in the player's arms, where a plume would fill the view.
        done.Clear();
        foreach (KeyValuePair<CarryableItem, ScentPlume> pair in plumes)
        {
            if (!marking || pair.Key == null || pair.Key.IsHeld || !left.Contains(pair.Key))
            {
                done.Add(pair.Key);
            }
        }
        foreach (CarryableItem flower in done)
        {
            if (plumes[flower] != null)
            {
                plumes[flower].Remove();
            }
            plumes.Remove(flower);
        }

        if (!marking)
        {
            return;
        }
        foreach (CarryableItem flower in left)
        {
            // The scan can be a moment old: a flower destroyed since (the painter's undo) is passed over.
            if (flower != null && !flower.IsHeld && !plumes.ContainsKey(flower))
            {
                plumes[flower] = ScentPlume.Attach(flower);
            }
        }
    }
}
