/*
 * Moves this object's position and rotation from pointA to pointB over duration seconds, with
 * progress reshaped by the ease curve. Each frame, Update checks Space first, which snaps the
 * object back to A and restarts the pan in either start mode. Otherwise it adds frame time, waits
 * for the start condition, then calls MoveTo until progress reaches 1.
 */
using UnityEngine;

/// <summary>
/// Time-driven camera pan between two poses for a recorded clip.
/// </summary>
public class PanShot : MonoBehaviour
{
    public enum StartMode { AfterDelay, OnSpace }

    [Header("Path")]
    public Transform pointA;
    public Transform pointB;

    [Tooltip("Seconds after play before the pan starts, so the frame rate has settled and OBS is rolling.")]
    public float startDelay = 5f;
    [Header("Timing"), Tooltip("AfterDelay: the pan starts startDelay seconds into play. OnSpace: it waits on A until Space is pressed (the Game view needs focus).")]
    public StartMode startMode = StartMode.AfterDelay;
    public float duration = 8f;

    [Tooltip("Progress remap over the move: 0..1 in, 0..1 out. The default eases both ends.")]
    public AnimationCurve ease = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("Preview (edit mode)"), Range(0f, 1f), Tooltip("Scrub the camera along the path in the editor to check the framing.")]
    public float preview;

    float elapsed;
    bool started;
    bool finished;

    void Start()
    {
        MoveTo(0f);
        elapsed = 0f;
        started = false;
        finished = false;
    }

    void Update()
    {
        if (SpacePressed())
        {
            Restart();
            return;
        }

        elapsed += Time.deltaTime;

        if (!started)
        {
            // In OnSpace mode nothing here starts the pan; only the Space restart above does.
            if (startMode == StartMode.AfterDelay && elapsed >= startDelay) Begin();
            return;
        }

        if (finished) return;

        // A duration of zero or less jumps straight to B; otherwise elapsed 4 with duration 8
        // gives 0.5.
        float progress = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
        MoveTo(progress);

        if (progress >= 1f)
        {
            finished = true;
            Debug.Log("PanShot: reached B.");
        }
    }

    void Begin()
    {
        started = true;
        finished = false;
        // Resetting elapsed keeps the start delay out of the pan's progress.
        elapsed = 0f;
        Debug.Log("PanShot: pan started.");
    }

    void Restart()
    {
        MoveTo(0f);
        Begin();
    }

    static bool SpacePressed()
        => UnityEngine.InputSystem.Keyboard.current != null
           && UnityEngine.InputSystem.Keyboard.current.spaceKey.wasPressedThisFrame;

    public void MoveTo(float t)
    {
        if (pointA == null || pointB == null) return;

        // A curve with no keys falls back to linear progress, and unclamped interpolation lets
        // curve values outside 0..1 overshoot the endpoints.
        float e = ease != null && ease.length > 0 ? ease.Evaluate(t) : t;
        transform.position = Vector3.LerpUnclamped(pointA.position, pointB.position, e);
        transform.rotation = Quaternion.SlerpUnclamped(pointA.rotation, pointB.rotation, e);
    }
}
