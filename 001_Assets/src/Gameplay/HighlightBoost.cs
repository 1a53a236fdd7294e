/*
 * Holds a per-object strength value, default 2, and no behaviour.
 */
using UnityEngine;

public class HighlightBoost : MonoBehaviour
{
    [Tooltip("1 is the standard glow. A basket in full sun wants 2 or 3.")]
    public float strength = 2f;
}
