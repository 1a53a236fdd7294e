using System;
using UnityEngine;

/// <summary>
/// The flower icon set: one sprite per flower type, with a fallback for
/// types that have no icon assigned.
/// </summary>
public class FlowerIconSet : MonoBehaviour
{
    [Serializable]
    public class Entry
    {
        public FlowerType type;
        public Sprite icon;
    }

    public Entry[] entries;

    [Tooltip("Drawn when a flower type has no icon assigned yet.")]
    public Sprite fallbackIcon;

    public Sprite For(FlowerType type)
    {
        // The first entry of the type that has an icon wins. A null array or no match gives
        // fallbackIcon, which may be null.
        if (entries != null)
            foreach (var entry in entries)
                if (entry.type == type && entry.icon != null) return entry.icon;
        return fallbackIcon;
    }
}
