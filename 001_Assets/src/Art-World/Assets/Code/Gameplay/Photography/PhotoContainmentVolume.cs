using UnityEngine;

// A photo-mode containment volume, given as a mesh collider on the same
// object. Photo mode sweeps the camera's movement against its surface to
// find where the camera would leave the volume.
[RequireComponent(typeof(MeshCollider))]
public class PhotoContainmentVolume : MonoBehaviour
{
    private MeshCollider meshCollider;

    public MeshCollider Collider
    {
        get
        {
            if (meshCollider == null)
            {
                meshCollider = GetComponent<MeshCollider>();
            }
            return meshCollider;
        }
    }

    // Only photo mode queries the volume, so it is active only while
    // photo mode is. Syncing transforms on activation lets the freshly
    // enabled collider answer queries at once.
    public void SetActiveForPhotoMode(bool active)
    {
        gameObject.SetActive(active);
        if (active)
        {
            Physics.SyncTransforms();
        }
    }

    // Casts along the segment from 'from' to 'to' against the volume's
    // surface, back faces included, so a segment leaving the volume from
    // inside hits it. On a hit, reports the exit point and a normal turned
    // to face along the motion; otherwise the exit point is 'to'.
    public bool SweepExits(
        Vector3 from,
        Vector3 to,
        out Vector3 exitPoint,
        out Vector3 exitNormal)
    {
        exitPoint = to;
        exitNormal = Vector3.zero;

        Vector3 step = to - from;
        float range = step.magnitude;
        // A near-zero step has no usable direction, so there is no cast and 'to' stands.
        if (range < 0.0001f)
        {
            return false;
        }

        // A global setting, restored straight after the cast so other physics queries keep their
        // own behaviour.
        bool previousBackfaces = Physics.queriesHitBackfaces;
        Physics.queriesHitBackfaces = true;
        bool hit = Collider.Raycast(
            new Ray(from, step / range),
            out RaycastHit raycast,
            range);
        Physics.queriesHitBackfaces = previousBackfaces;

        if (!hit)
        {
            return false;
        }

        exitPoint = raycast.point;
        exitNormal = raycast.normal;
        // Flipped so the normal faces along the step whichever side of the surface was hit.
        if (Vector3.Dot(exitNormal, step) < 0f)
        {
            exitNormal = -exitNormal;
        }
        return true;
    }

}
