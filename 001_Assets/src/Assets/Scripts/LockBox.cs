using System.Collections;
using UnityEngine;

/// <summary>
/// The lock box: without the key nothing happens but the locked line; with it, the lid swings
/// open and the contents appear. The open box stays in the world and its contents stay with it.
/// </summary>
public class LockBox : Interactable
{
    [Tooltip("The lid. Leave empty for a box with no moving lid.")]
    public Transform lid;

    [Tooltip("The lid's local rotation (euler) when open. Pose the lid open in the scene and " +
             "use the Capture Open Rotation context menu; the closed pose is whatever it sits " +
             "at on load. An orientation rather than an angle, because imported meshes bring " +
             "their own axes.")]
    public Vector3 lidOpenLocalEuler = new Vector3(-105f, 0f, 0f);

    [Tooltip("Switched on when the box opens: the note and the gloves inside.")]
    public GameObject[] contents;

    public float lidOpenDuration = 0.8f;
    public string lockedVerb = "verb.locked";
    public string unlockVerb = "verb.unlock";

    [Tooltip("Played when the lid swings. The box stays in the world, so it plays on the box.")]
    public AudioEvent openAudioEvent;

    private Quaternion lidClosedRotation;

    public bool IsOpen { get; private set; }

    private Quaternion LidOpenRotation => Quaternion.Euler(lidOpenLocalEuler);

    void Awake()
    {
        // Whatever pose the lid sits at on load counts as closed, so it must be closed in the
        // scene.
        if (lid != null) lidClosedRotation = lid.localRotation;
    }

    /// Editor: pose the lid open by hand, then capture: scene specific data stays in the
    /// scene.
    [ContextMenu("Capture Open Rotation From Lid")]
    private void CaptureOpenRotationFromLid()
    {
        if (lid != null) lidOpenLocalEuler = lid.localEulerAngles;
    }

    /// Editor: put the lid where the game finds it, so the authored pose can be checked in
    /// place; Awake captures whatever is posed as "closed" when play starts.
    [ContextMenu("Preview: Snap Lid Open")]
    private void PreviewSnapLidOpen()
    {
        if (lid != null)
        {
            // In play mode the lid may already be open, so the Awake capture is kept. In edit mode
            // the current pose is taken as closed.
            lidClosedRotation = Application.isPlaying
                ? lidClosedRotation
                : lid.localRotation;
            lid.localRotation = LidOpenRotation;
        }
    }

    [ContextMenu("Preview: Snap Lid Closed")]
    private void PreviewSnapLidClosed()
    {
        // An all-zero quaternion means no closed pose has been captured yet, so nothing is
        // snapped.
        if (lid != null && !lidClosedRotation.Equals(default(Quaternion)))
            lid.localRotation = lidClosedRotation;
    }

    void Start() { RefreshFromProgress(); }

    public override void RefreshFromProgress()
    {
        // A box opened in a saved game snaps open with no swing. Otherwise the contents stay
        // hidden unless it was opened this session.
        if (GameProgress.LockBoxOpen) OpenInstantly();
        else if (!IsOpen) SetContentsActive(false);
    }

    /// No prompt while open: there is nothing left to do to it.
    public override bool CanInteract => isActiveAndEnabled && !IsOpen;
    public override string PromptVerb =>
        GameText.Get(GameProgress.HasKey ? unlockVerb : lockedVerb);

    public override void Interact(PlayerCarry player)
    {
        // IsOpen stops a second open while the lid is still swinging.
        if (!GameProgress.HasKey || IsOpen) return;
        IsOpen = true;
        GameProgress.LockBoxOpen = true;
        UnwiseAudioManager.PostEvent(openAudioEvent, gameObject);
        // The contents appear at once, not when the lid finishes.
        SetContentsActive(true);
        StartCoroutine(SwingLid());
    }

    private void OpenInstantly()
    {
        IsOpen = true;
        if (lid != null) lid.localRotation = LidOpenRotation;
        SetContentsActive(true);
    }

    private IEnumerator SwingLid()
    {
        if (lid == null) yield break;
        Quaternion open = LidOpenRotation;
        float elapsed = 0f;
        while (elapsed < lidOpenDuration)
        {
            elapsed += Time.deltaTime;
            // SmoothStep clamps, so an overrun frame cannot carry the lid past open.
            float t = Mathf.SmoothStep(0f, 1f, elapsed / lidOpenDuration);
            lid.localRotation = Quaternion.Slerp(lidClosedRotation, open, t);
            yield return null;
        }
        lid.localRotation = open;
    }

    private void SetContentsActive(bool active)
    {
        if (contents == null) return;
        foreach (var go in contents)
        {
            if (go == null) continue;
            go.SetActive(active);
            if (active)
            {
                Interactable interactable = go.GetComponent<Interactable>();
                // Lets contents already taken hide themselves straight after being switched on.
                if (interactable != null) interactable.RefreshFromProgress();
            }
        }
    }
}
