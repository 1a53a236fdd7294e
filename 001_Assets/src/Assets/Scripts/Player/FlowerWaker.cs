/*
 * Keeps the player from colliding with a flower layer and wakes nearby flowers while the player
 * walks: Update watches the chosen mode, turns collisions between the two layers on or off to
 * match it, then on a timer scans a sphere around the player and calls Disturb on every
 * CarryableItem it finds. In PassThrough mode, loose flowers near the player's axis are also
 * pushed aside while the player moves. ClimbFlowers leaves collisions on and skips the scan. Awake
 * must look up the layers before Start applies the first mode.
 */
using UnityEngine;

public enum FlowerWalkMode
{
    PassThrough,
    ShoveFlowers,
    ClimbFlowers
}

public class FlowerWaker : MonoBehaviour
{
    public FlowerWalkMode mode = FlowerWalkMode.PassThrough;
    public float wakeRadius = 1.1f;
    // Slow normal cadence. PassThrough uses kickInterval instead, kept fine enough to catch a
    // flower underfoot before it passes.
    public float checkInterval = 0.15f;

    [Header("Kick (PassThrough)")]
    [Tooltip("Flowers this close to the capsule's axis, horizontally, get kicked while the player is moving.")]
    public float kickRadius = 0.55f;
    [Tooltip("Horizontal speed given to a kicked flower, out from the player and a little forward.")]
    public float kickSpeed = 2.5f;
    [Tooltip("Upward speed added to a kick so flowers hop rather than skid.")]
    public float kickLift = 0.8f;
    [Tooltip("Checks run this often in PassThrough; the wake interval is too slow to catch flowers at walking speed.")]
    public float kickInterval = 0.05f;
    public float minWalkSpeedToKick = 0.5f;

    private float timer;
    /// <summary>
    /// Last mode pushed to the physics settings, so a mode changed at runtime is reapplied in
    /// Update.
    /// </summary>
    private FlowerWalkMode appliedMode;
    private CharacterController controller;
    private int playerLayer = -1;
    private int flowersLayer = -1;
    /// <summary>
    /// A returned count equal to the length means more colliders may have been in range than were
    /// stored.
    /// </summary>
    private readonly Collider[] buffer = new Collider[1024];
    private bool warnedBufferFull;

    void Awake()
    {
        controller = GetComponent<CharacterController>();
        playerLayer = LayerMask.NameToLayer("Player");
        flowersLayer = LayerMask.NameToLayer("Flowers");
        // NameToLayer returns -1 for an unknown layer, and SetPlayerIgnoresFlowers then does
        // nothing, so the layers keep colliding.
        if (playerLayer < 0 || flowersLayer < 0)
        {
            Debug.LogWarning(
                "FlowerWaker: Player / Flowers layers missing from Tags and Layers; PassThrough will collide like ShoveFlowers.");
        }
    }

    void Start()
    {
        ApplyMode();
    }

    void OnDestroy()
    {
        // Layer collision settings belong to the physics world and outlive this component, so this
        // leaves the two layers ignoring each other.
        SetPlayerIgnoresFlowers(true);
    }

    void ApplyMode()
    {
        appliedMode = mode;
        SetPlayerIgnoresFlowers(mode == FlowerWalkMode.PassThrough);
    }

    void SetPlayerIgnoresFlowers(bool ignore)
    {
        if (playerLayer < 0 || flowersLayer < 0)
        {
            return;
        }

        // This applies to every object on these layers, not only this player.
        Physics.IgnoreLayerCollision(playerLayer, flowersLayer, ignore);
    }

    void Update()
    {
        if (mode != appliedMode)
        {
            ApplyMode();
        }

        if (mode == FlowerWalkMode.ClimbFlowers)
        {
            return;
        }

        // Two jobs from one scan:
        //  - WAKE (PassThrough and ShoveFlowers): every flower within wakeRadius is disturbed.
        //  - KICK (PassThrough): a loose flower the player actually walks through gets nudged out of
        //    the path instead of being passed through.
        float interval = mode == FlowerWalkMode.PassThrough ? kickInterval : checkInterval;
        timer += Time.deltaTime;
        if (timer < interval)
        {
            return;
        }
        // Leftover time is dropped, so at about 60 fps a 0.05 interval fires roughly every third
        // or fourth frame.
        timer = 0f;

        Vector3 walkDirection = Vector3.zero;
        // IsWalking runs only in PassThrough, because the && skips it otherwise, so walkDirection
        // stays zero in other modes.
        bool walking = mode == FlowerWalkMode.PassThrough && IsWalking(out walkDirection);

        int count = Physics.OverlapSphereNonAlloc(transform.position + Vector3.up * 0.3f, wakeRadius,
            buffer);
        if (count == buffer.Length && !warnedBufferFull)
        {
            warnedBufferFull = true;
            Debug.LogWarning(
                "FlowerWaker: overlap buffer full at " + buffer.Length +
                " colliders; flowers in this patch will not wake. Grow the buffer.");
        }
        for (int i = 0; i < count; i++)
        {
            // GetComponentInParent maps child colliders to their item, so a flower with several
            // colliders is disturbed once per collider.
            CarryableItem item = buffer[i].GetComponentInParent<CarryableItem>();
            if (item == null)
            {
                continue;
            }

            item.Disturb();
            if (walking)
            {
                TryKick(item, walkDirection);
            }
        }
    }

    bool IsWalking(out Vector3 direction)
    {
        direction = Vector3.zero;
        if (controller == null)
        {
            return false;
        }

        Vector3 velocity = controller.velocity;
        velocity.y = 0f;
        // Only horizontal speed counts. For example, a velocity of (0.3, -5, 0.4) flattens to 0.5,
        // which meets the default threshold.
        if (velocity.magnitude < minWalkSpeedToKick)
        {
            return false;
        }

        direction = velocity.normalized;
        return true;
    }

    // Only loose flowers the capsule is actually over, and only ones not already moving away fast,
    // so a flower that was just kicked isn't kicked again.
    void TryKick(CarryableItem flower, Vector3 walkDirection)
    {
        Rigidbody body = flower.GetComponent<Rigidbody>();
        if (body == null || body.isKinematic || !flower.IsLoose)
        {
            return;
        }

        Vector3 toFlower = flower.transform.position - transform.position;
        toFlower.y = 0f;
        // This distance is horizontal and measured from the player's pivot, not from the sphere
        // centre.
        if (toFlower.magnitude > kickRadius)
        {
            return;
        }

        Vector3 flatVelocity = body.linearVelocity;
        flatVelocity.y = 0f;
        // With kickSpeed 2.5, a flower already sliding faster than 1.25 is left alone.
        if (flatVelocity.magnitude > kickSpeed * 0.5f)
        {
            return;
        }

        // Out from under the capsule and a little forward, so a nudge clears the player.
        Vector3 outward = toFlower.sqrMagnitude > 0.0001f ? toFlower.normalized : walkDirection;
        Vector3 direction = (outward + walkDirection * 0.5f).normalized;
        // Worked example: with toFlower (0.3,0,0) and walking along (0,0,1), the sum (1,0,0.5)
        // normalises to about (0.894,0,0.447). The new velocity is then about (2.24,0.8,1.12).
        body.linearVelocity = direction * kickSpeed + Vector3.up * kickLift;
    }
}
