using UnityEngine;

// A unit box in this object's local space, scaled by its transform, that
// photo mode can test points against and clamp them into.
public class PhotoContainmentBox : MonoBehaviour
{
    public bool Contains(Vector3 worldPoint)
    {
        Vector3 local = transform.InverseTransformPoint(worldPoint);
        // Bounds are inclusive and half of the unit cube, so a scale of 4 on an axis gives ±2 in
        // world space.
        return Mathf.Abs(local.x) <= 0.5f && Mathf.Abs(local.y) <= 0.5f && Mathf.Abs(local.z) <= 0.5f;
    }

    public Vector3 ClosestPoint(Vector3 worldPoint)
    {
        Vector3 local = transform.InverseTransformPoint(worldPoint);
        // Clamped per axis in local space; a point already inside comes back unchanged.
        local.x = Mathf.Clamp(local.x, -0.5f, 0.5f);
        local.y = Mathf.Clamp(local.y, -0.5f, 0.5f);
        local.z = Mathf.Clamp(local.z, -0.5f, 0.5f);
        return transform.TransformPoint(local);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0.3f, 0.7f, 1f, 0.15f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(Vector3.zero, Vector3.one);
        Gizmos.color = new Color(0.3f, 0.7f, 1f, 0.8f);
        Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
        Gizmos.matrix = Matrix4x4.identity;
    }
}
