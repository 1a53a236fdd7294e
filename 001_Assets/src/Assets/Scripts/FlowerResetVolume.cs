/*
 * Puts back loose carryable items that end up inside this volume. An item is handled either when
 * it enters the trigger or when an overlap sweep finds it; sweeps run once in Start and then every
 * sweepInterval seconds. Each caught item is placed at a random point within scatterRadius of the
 * target, raised by dropHeight, with a random tilt and heading. Items for which IsLoose is false
 * are left alone.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A volume that puts back any loose carryable flower that enters it or is
/// found inside it, scattered around a target point.
/// </summary>
public class FlowerResetVolume : MonoBehaviour
{
    [Tooltip("Where caught flowers reappear. Leave empty to use this object's own "
        + "position, which is only sensible for a volume in the open.")]
    public Transform target;
    [Tooltip("Caught flowers land within this radius of the target, so several never "
        + "stack on one point.")]
    public float scatterRadius = 0.25f;
    [Tooltip("Lift above the target so the flower drops onto the floor rather than "
        + "into it.")]
    public float dropHeight = 0.15f;
    [Tooltip("Seconds between sweeps of the volume for flowers whose trigger message "
        + "was missed.")]
    public float sweepInterval = 4f;

    /// <summary>
    /// A sweep reads at most 512 colliders, so any beyond that are not seen by that sweep.
    /// </summary>
    private readonly Collider[] overlapBuffer = new Collider[512];
    /// <summary>
    /// Reused for every sweep to avoid allocating a new set each time.
    /// </summary>
    private readonly HashSet<CarryableItem> seenThisSweep = new HashSet<CarryableItem>();
    private Collider volume;
    private float sweepTimer;

    private void Awake()
    {
        volume = GetComponent<Collider>();
        // Without a collider of its own, the volume gets a default BoxCollider. Whichever collider
        // it has is forced to be a trigger.
        if (volume == null) volume = gameObject.AddComponent<BoxCollider>();
        volume.isTrigger = true;
    }

    private void Start()
    {
        // Whatever is already in the volume when play starts. Triggers only report
        // crossings, and a flower found inside needs no crossing to become found.
        Sweep();
    }

    private void OnTriggerEnter(Collider other)
    {
        // The collider that entered may belong to a child of the item.
        CarryableItem flower = other.GetComponentInParent<CarryableItem>();
        if (flower != null) ResetFlower(flower);
    }

    private void Update()
    {
        sweepTimer += Time.deltaTime;
        if (sweepTimer < sweepInterval) return;
        sweepTimer = 0f;
        Sweep();
    }

    private void Sweep()
    {
        int count;
        BoxCollider box = volume as BoxCollider;
        if (box != null)
        {
            // Converts the local box into world space. Size (2,1,2) with scale (3,1,1) gives half
            // extents (3,0.5,1), centred at the transformed box centre and turned by the object's
            // rotation.
            Vector3 halfExtents = Vector3.Scale(box.size * 0.5f, transform.lossyScale);
            // Checks all layers while ignoring triggers, so this volume's own collider is not
            // returned.
            count = Physics.OverlapBoxNonAlloc(transform.TransformPoint(box.center), halfExtents,
                overlapBuffer, transform.rotation, ~0, QueryTriggerInteraction.Ignore);
        }
        else
        {
            // Other collider shapes are checked against their world-aligned bounds, which can
            // reach beyond the actual shape.
            count = Physics.OverlapBoxNonAlloc(volume.bounds.center, volume.bounds.extents,
                overlapBuffer, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore);
        }

        seenThisSweep.Clear();
        for (int i = 0; i < count; i++)
        {
            CarryableItem flower = overlapBuffer[i].GetComponentInParent<CarryableItem>();
            // A flower can have several colliders; only act once per item.
            if (flower == null || !seenThisSweep.Add(flower)) continue;
            ResetFlower(flower);
        }
    }

    private void ResetFlower(CarryableItem flower)
    {
        if (!flower.IsLoose) return;
        Vector3 at = TargetPosition();
        Vector2 offset = Random.insideUnitCircle * scatterRadius;
        at += new Vector3(offset.x, dropHeight, offset.y);
        // A pitch of 60 to 120 degrees and a yaw of 0 to 360 degrees.
        Quaternion rotation = Quaternion.Euler(Random.Range(60f, 120f), Random.Range(0f, 360f), 0f);
        flower.ResetTo(at, rotation);
    }

    /// <summary>
    /// Where a caught flower is put down.
    /// </summary>
    private Vector3 TargetPosition()
    {
        return target != null ? target.position : transform.position;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1f, 0.4f, 0.2f, 0.25f);
        // Drawn in the object's local space to match the BoxCollider's center and size. The matrix
        // is reset afterwards so the target line and sphere are drawn in world space.
        Gizmos.matrix = transform.localToWorldMatrix;
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null)
        {
            Gizmos.DrawCube(box.center, box.size);
            Gizmos.DrawWireCube(box.center, box.size);
        }
        else
        {
            Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
        }
        Gizmos.matrix = Matrix4x4.identity;

        if (target != null)
        {
            Gizmos.color = new Color(1f, 0.6f, 0.2f, 0.9f);
            Gizmos.DrawLine(transform.position, target.position);
            Gizmos.DrawWireSphere(target.position, scatterRadius);
        }
    }
}
