using UnityEngine;

// Stable identity for objects that persist to a save. Attach to anything in a
// save-eligible scene whose state should be restored — dropped items for now,
// any object with state tomorrow. Hand-authored ids (e.g. "egg_101") survive
// scene rebuilds, where the prefab UUID does not.
public class SaveId : MonoBehaviour
{
    /// <summary>
    /// Serialized by Unity, so each instance's value is set in the inspector.
    /// </summary>
    public string id;
}
