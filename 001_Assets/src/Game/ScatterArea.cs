using UnityEngine;

// Turns the object into a population bounding volume. Keep the volume hidden
// in gameplay and show it only in the editor or while tuning placement.
public class ScatterArea : MonoBehaviour
{
    public bool includeInScatter = true;

    void OnDrawGizmos()
    {
        var filter = GetComponent<MeshFilter>();
        // Without a mesh there is nothing to outline.
        if (filter == null || filter.sharedMesh == null) return;
        // Excluded areas draw grey and fainter, so they stand apart from areas that still scatter.
        Gizmos.color = includeInScatter
            ? new Color(0.4f, 0.9f, 0.4f, 0.35f)
            : new Color(0.6f, 0.6f, 0.6f, 0.2f);
        Gizmos.DrawWireMesh(filter.sharedMesh, transform.position, transform.rotation, transform.lossyScale);
    }
}
