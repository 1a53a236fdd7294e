using System.Collections.Generic;
using UnityEngine;

// Saves and restores where every flower with a SaveId is: loose at its pose, in a basket's
// slot, or in the player's arms, with its paint. Sits in the game scene; SaveSlot.PrepForSaving
// and GameFlow find it through instance.
public class FlowerSaveSystem : MonoBehaviour
{
    public static FlowerSaveSystem instance;

    [Tooltip("A loose flower this close to its saved spot (metres) is left lying rather than woken and moved.")]
    public float samePoseTolerance = 0.01f;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void CaptureInto(SaveSlot slot)
    {
        slot.flowerRecords.Clear();
        foreach (KeyValuePair<string, CarryableItem> pair in FlowersById())
        {
            FlowerRecord record = RecordOf(pair.Key, pair.Value);
            if (record != null)
            {
                slot.flowerRecords.Add(record);
            }
        }

        PlayerCarry carry = FindFirstObjectByType<PlayerCarry>();
        slot.carriedFlowerIds = carry != null ? carry.GetCarriedSaveIds() : new List<string>();
    }

    FlowerRecord RecordOf(string id, CarryableItem flower)
    {
        FlowerRecord record = new FlowerRecord { id = id };
        FlowerTint tint = flower.GetComponent<FlowerTint>();
        record.swatchIndex = tint != null ? tint.swatchIndex : 0;

        FlowerContainer basket = flower.GetComponentInParent<FlowerContainer>();
        if (basket != null)
        {
            SaveId basketId = basket.GetComponent<SaveId>();
            if (basketId == null || string.IsNullOrEmpty(basketId.id) || flower.transform.parent.parent != basket.slotsParent)
            {
                // Nothing to find the place by on load, so the flower keeps its authored one.
                return null;
            }
            record.state = FlowerRecordState.InContainer;
            record.containerId = basketId.id;
            record.slotIndex = flower.transform.parent.GetSiblingIndex();
            return record;
        }

        // Carried flowers are kept loose where they are too, for a load with no one to carry them.
        record.state = FlowerRecordState.Loose;
        record.position = flower.transform.position;
        record.rotation = flower.transform.rotation;
        return record;
    }

    public void ApplyFrom(SaveSlot slot, PlayerCarry carry)
    {
        Dictionary<string, CarryableItem> flowers = FlowersById();
        Dictionary<string, FlowerContainer> baskets = new Dictionary<string, FlowerContainer>();
        foreach (FlowerContainer basket in FindObjectsByType<FlowerContainer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            SaveId basketId = basket.GetComponent<SaveId>();
            if (basketId != null && !string.IsNullOrEmpty(basketId.id))
            {
                baskets[basketId.id] = basket;
            }
        }

        HashSet<string> carried = new HashSet<string>(carry != null ? slot.carriedFlowerIds : new List<string>());
        // Loose ones first: they take their flowers out of slots that basket records may then fill.
        foreach (FlowerRecordState pass in new[] { FlowerRecordState.Loose, FlowerRecordState.InContainer })
        {
            foreach (FlowerRecord record in slot.flowerRecords)
            {
                if (record.state != pass || carried.Contains(record.id)
                    || !flowers.TryGetValue(record.id, out CarryableItem flower))
                {
                    continue;
                }
                Restore(record, flower, baskets);
            }
        }

        foreach (FlowerRecord record in slot.flowerRecords)
        {
            if (flowers.TryGetValue(record.id, out CarryableItem flower))
            {
                FlowerTint tint = flower.GetComponent<FlowerTint>();
                if (tint != null)
                {
                    tint.ApplySwatch(record.swatchIndex);
                }
            }
        }

        if (carry == null)
        {
            return;
        }
        // Oldest first, so the last one handed over is the newest in the arms, as it was.
        foreach (string id in slot.carriedFlowerIds)
        {
            if (flowers.TryGetValue(id, out CarryableItem flower) && !flower.IsHeld)
            {
                carry.RestorePickUp(flower);
            }
        }
    }

    void Restore(FlowerRecord record, CarryableItem flower, Dictionary<string, FlowerContainer> baskets)
    {
        if (record.state == FlowerRecordState.InContainer)
        {
            if (baskets.TryGetValue(record.containerId, out FlowerContainer basket) && basket.slotsParent != null
                && record.slotIndex >= 0 && record.slotIndex < basket.slotsParent.childCount)
            {
                flower.OnPlacedInSlot(basket.slotsParent.GetChild(record.slotIndex), true);
            }
            return;
        }

        if (flower.IsLoose && Vector3.Distance(flower.transform.position, record.position) <= samePoseTolerance)
        {
            return;
        }
        if (!flower.IsLoose)
        {
            // Out of the basket or hand first: ResetTo only moves loose flowers.
            flower.OnDropped(Vector3.zero);
        }
        flower.ResetTo(record.position, record.rotation);
    }

    // Every flower with a SaveId, the first of any repeated id winning.
    Dictionary<string, CarryableItem> FlowersById()
    {
        Dictionary<string, CarryableItem> flowers = new Dictionary<string, CarryableItem>();
        foreach (CarryableItem flower in FindObjectsByType<CarryableItem>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            SaveId saveId = flower.GetComponent<SaveId>();
            if (saveId != null && !string.IsNullOrEmpty(saveId.id) && !flowers.ContainsKey(saveId.id))
            {
                flowers[saveId.id] = flower;
            }
        }
        return flowers;
    }
}
