using UnityEngine;

/// <summary>
/// A shop sign on a hook that spins round to its open face in the ending. The turn is an arc
/// about the hook with a swing out from the door on the way, carried a little past the open
/// angle and then settled back with a fading wobble.
///
/// A finished game loads with the sign already on its open face.
/// </summary>
public class DoorSign : Interactable
{
    /// <summary>
    /// Left empty, Awake falls back to this object's own transform before the closed pose is
    /// captured.
    /// </summary>
    [Tooltip("The hook point everything hangs from. Leave empty to use this object.")]
    public Transform pivot;

    [Header("Rig")]
    [Tooltip("The pivot's own axis that points up through the hook. A sign board modelled lying " +
             "on its back has this on Z, not Y.")]
    public Vector3 turnAxis = Vector3.up;
    [Tooltip("The pivot's own axis the sign swings out about: the horizontal one along the door.")]
    public Vector3 swingAxis = Vector3.right;

    [Header("Spin")]
    [Tooltip("Degrees the sign turns about the hook. Negative goes the other way round.")]
    public float turnDegrees = 180f;
    [Tooltip("How far the sign swings out from the door as it passes side on.")]
    public float swingOutDegrees = -26f;
    public float spinDuration = 1.1f;
    [Tooltip("Degrees past the open angle the sign carries, and the size of the first ring-down " +
             "swing. At 0 and 180 the board is right against the glass, so anything more than a " +
             "couple of degrees puts its corners through the window (Sam, 2026-09-05: a tenth of " +
             "the first 24).")]
    public float overshootDegrees = 2.4f;
    public float settleDuration = 1.2f;
    public float wobbleCycles = 2f;
    public string openVerb = "verb.openShop";

    [Header("Reference poses")]
    [Tooltip("Optional: a transform posed where the sign sits half way round, swung out from the " +
             "door. Assigned, it authors the swing in the scene instead of typing it here.")]
    public Transform halfwayReference;
    [Tooltip("Optional: a transform posed where the sign ends up. Assigned, it authors the turn.")]
    public Transform openReference;

    /// <summary>
    /// The pose at load. Every turn and swing, and both reference readings, are measured from it.
    /// </summary>
    private Quaternion closedRotation;

    /// True once the sign has been turned, or has started turning.
    public bool Spun { get; private set; }

    /// 0 at the shut face, 1 at the open one.
    public float SpinProgress { get; private set; }

    public float TotalDuration => spinDuration + settleDuration;

    void Awake()
    {
        // Added in Awake so the new caption's own Awake finds this DoorSign through GetComponent.
        EnsureCaption();
        if (pivot == null) pivot = transform;
        // Must come before ReadSpinFromReferences, which measures the references against this
        // pose.
        closedRotation = pivot.localRotation;
        ReadSpinFromReferences();
        promptVerb = openVerb;
    }

    /// A sign without a caption gets one that reads its open face, then its closed face once
    /// it has been turned.
    void EnsureCaption()
    {
        if (GetComponent<SignCaption>() == null)
        {
            var caption = gameObject.AddComponent<SignCaption>();
            caption.textKey = "sign.open";
            caption.spunTextKey = "sign.closed";
        }
    }

    void Start()
    {
        // Runs after Awake has read the references, so a finished game snaps to the final
        // turnDegrees.
        RefreshFromProgress();
    }

    /// Reference poses, where assigned, replace the turn and swing typed into the inspector.
    void ReadSpinFromReferences()
    {
        // SignedAngle gives -180 to 180, so a reference at a half turn can read either way round.
        // The halfway check below settles the direction.
        if (openReference != null) turnDegrees = TurnOf(openReference);
        if (halfwayReference == null) return;

        // Read before the turn, because TurnOf takes this swing out first.
        swingOutDegrees = SwingOf(halfwayReference);
        //The halfway reference decides which way round the sign turns.
        float quarter = TurnOf(halfwayReference);
        // Zeros are skipped because Mathf.Sign(0) is 1 and would flip the turn for nothing.
        // Example: open reads 180 and halfway reads -90, so the turn becomes -180.
        if (quarter != 0f && turnDegrees != 0f &&
            Mathf.Sign(quarter) != Mathf.Sign(turnDegrees))
            turnDegrees = -turnDegrees;
    }

    /// Degrees a reference pose has swung the sign out from the closed pose.
    float SwingOf(Transform reference)
    {
        Quaternion local = Quaternion.Inverse(closedRotation) * reference.localRotation;
        // The turn leaves turnAxis where it is, so any tilt of it comes from the swing alone.
        return Vector3.SignedAngle(turnAxis, local * turnAxis, swingAxis);
    }

    /// Degrees a reference pose has turned the sign about the hook, once its swing-out is taken
    /// out.
    float TurnOf(Transform reference)
    {
        Quaternion local = Quaternion.Inverse(closedRotation) * reference.localRotation;
        // Undoes the swing in the same order SetPose applies it, leaving a pure turn.
        Quaternion unswung = Quaternion.AngleAxis(-SwingOf(reference), swingAxis) * local;
        // Reads true only while swingAxis is at right angles to turnAxis, as it is in the
        // defaults.
        return Vector3.SignedAngle(swingAxis, unswung * swingAxis, turnAxis);
    }

    public override void RefreshFromProgress()
    {
        if (GameProgress.Finished) SetOpenInstantly();
    }

    public override bool CanInteract => isActiveAndEnabled && !Spun &&
        EndingSequence.Instance != null && EndingSequence.Instance.SignReady;
    public override string PromptVerb => GameText.Get(openVerb);

    public override void Interact(PlayerCarry player)
    {
        // The spin is left to the ending sequence rather than started here.
        if (EndingSequence.Instance != null) EndingSequence.Instance.OpenTheShop(this);
    }

    /// Puts the sign straight onto its open face.
    public void SetOpenInstantly()
    {
        // Spun also drops the prompt, makes Spin a no-op and switches the caption to its other
        // face.
        Spun = true;
        SpinProgress = 1f;
        SetPose(turnDegrees, 0f);
    }

    public Coroutine Spin()
    {
        if (Spun) return null;
        // Set before the first frame so CanInteract drops at once and a second call cannot start a
        // second routine.
        Spun = true;
        return StartCoroutine(SpinRoutine());
    }

    /// Two beats:
    ///
    ///   0.0 -> 0.5   turn, easing out, swung out from the door on the way and carried past
    ///                the open angle by the overshoot.
    ///   0.5 -> 1.0   settle: a fading wobble about the open angle, ending on it.
    private System.Collections.IEnumerator SpinRoutine()
    {
        // Carries past in the direction of travel. For a -180 turn it is -2.4.
        float overshoot = overshootDegrees * Mathf.Sign(turnDegrees);

        //0.0 -> 0.5: the turn.
        float elapsed = 0f;
        while (elapsed < spinDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / spinDuration);
            // Ease-out power curve. At t 0.5 it has covered 1 - 0.5^2.2, about 78%, so about 142.7
            // of 182.4 degrees.
            float turned = (1f - Mathf.Pow(1f - t, 2.2f)) * (turnDegrees + overshoot);
            // Past the open angle SwingAt clamps to 1, and sin(pi) is 0, so the overshoot has no
            // swing.
            SetPose(turned, SwingAt(turned));
            SpinProgress = 0.5f * t;
            yield return null;
        }

        //0.5 -> 1.0: the settle.
        elapsed = 0f;
        while (elapsed < settleDuration)
        {
            elapsed += Time.deltaTime;
            float u = Mathf.Clamp01(elapsed / settleDuration);
            float damping = (1f - u) * (1f - u);
            // At u 0 this is the full overshoot, so the settle starts where the turn ended. At u
            // 0.25 with 2 cycles it is -2.4 * 0.5625, about -1.35.
            float overshot = overshoot * Mathf.Cos(u * wobbleCycles * Mathf.PI * 2f) * damping;
            SetPose(turnDegrees + overshot, 0f);
            SpinProgress = 0.5f + 0.5f * u;
            yield return null;
        }

        // Lands exactly on the open angle, even when a duration is 0 and its loop never ran.
        SetPose(turnDegrees, 0f);
        SpinProgress = 1f;
    }

    /// Swung out about swingAxis at its furthest half way round, and not at all at either end.
    private float SwingAt(float turned)
    {
        // Guards the divide below.
        if (turnDegrees == 0f) return 0f;
        float t = Mathf.Clamp01(turned / turnDegrees);
        return Mathf.Sin(t * Mathf.PI) * swingOutDegrees;
    }

    /// Turn over swingAxis about turnAxis; closedRotation already holds the mount, so the spin
    /// only ever adds to it.
    private void SetPose(float turned, float swung)
    {
        // Closed, then swing, then turn. SwingOf and TurnOf undo exactly this order, so the
        // reference readings depend on it.
        pivot.localRotation = closedRotation *
            Quaternion.AngleAxis(swung, swingAxis) *
            Quaternion.AngleAxis(turned, turnAxis);
    }
}
