using System.Collections;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

/// <summary>
/// Third-person camera studio.
///
/// The camera is borrowed rather than cloned: PhotoMode reparents the first-person
/// camera to world space, points it by hand, and reparents it back on exit. Everything
/// the player sees (volume stack, shader globals, every renderer component that reads
/// the main camera) is already bound to that camera, so borrowing keeps all of it.
///
/// The camera moves through the house but does not pass through walls: each frame its
/// sphere is swept against the scene and moves are clipped to the first surface along
/// the way.
///
/// When a PhotoContainmentVolume is present the camera is kept inside that shell;
/// otherwise any PhotoContainmentBox volumes clamp a camera that has left them back
/// to their nearest point.
///
/// Shutter capture renders once into a temporary target, reads the pixels back
/// asynchronously, and writes the PNG off-thread.
///
/// On consoles there is no arbitrary filesystem write path for user media, so taking
/// a shot is exposed only through the system capture path; the shutter button hides
/// the controls instead.
/// </summary>
public class PhotoMode : MonoBehaviour
{
    static readonly float[] ApertureStops = { 1.4f, 2f, 2.8f, 4f, 5.6f, 8f, 11f, 16f, 22f };
    static readonly string[] RowKeys =
    {
        "photo.aperture",
        "photo.focus",
        "photo.autofocus",
        "photo.fieldOfView"
    };

    [Header("Flight")]
    public float moveSpeed = 2.2f;
    public float fastMultiplier = 3f;
    public float collisionRadius = 0.18f;
    public float pitchLimit = 89f;
    /// <summary>Played on the UI bus when the shutter fires. Left empty, Resources/Audio/CameraShutter plays.</summary>
    [Tooltip("Played on the UI bus when the shutter fires. Left empty, Resources/Audio/CameraShutter plays.")]
    public AudioEvent shutterAudioEvent;

    [Header("Lens")]
    public float defaultAperture = 2.8f;
    public float minFocus = 0.25f;
    public float maxFocus = 20f;
    public float minFieldOfView = 20f;
    public float maxFieldOfView = 110f;
    /// <summary>
    /// The gameplay camera clips at 0.3, which cuts into anything the free camera gets
    /// close to; photo mode uses this instead.
    /// </summary>
    [Tooltip("The gameplay camera clips at 0.3, which cuts into anything the free camera gets close to; photo mode uses this instead.")]
    public float nearClipPlane = 0.05f;

    [Header("Shutter")]
    /// <summary>Captures are supersampled to at least this wide.</summary>
    [Tooltip("Captures are supersampled to at least this wide.")]
    public int minimumCaptureWidth = 3840;
    public string shutterClipResource = "Audio/CameraShutter";
    /// <summary>How long the screen stays black after the shot, then how long it takes to open again.</summary>
    [Tooltip("How long the screen stays black after the shot, then how long it takes to open again.")]
    public float blinkHold = 0.06f;
    public float blinkOpen = 0.18f;

    bool autofocus = true;
    float focusDistance = 2f;
    float fieldOfView = 60f;

    Camera cam;
    Transform camTransform;
    Transform originalParent;
    Vector3 originalLocalPosition;
    Quaternion originalLocalRotation;
    float originalFieldOfView;
    bool originalPhysical;
    float originalAperture;
    float originalFocusDistance;
    float originalNearClipPlane;
    PlayerCarry player;
    float yaw;
    float pitch;
    Volume volume;
    DepthOfField depthOfField;
    int apertureIndex;
    int row;
    Canvas canvas;
    Text[] rowLabels;
    Text flash;
    float flashTimer;
    Image blink;
    PhotoContainmentBox[] boxes;
    PhotoContainmentVolume shell;
    int openedFrame;
    bool capturing;

    public static bool IsActive { get; private set; }

    public void Enter()
    {
        if (IsActive) { return; }

        player = FindFirstObjectByType<PlayerCarry>();
        // Without a PlayerCarry, the main camera is borrowed instead.
        cam = player != null ? player.viewCamera : Camera.main;
        if (cam == null) { Debug.LogWarning("PhotoMode: no camera to borrow."); return; }

        camTransform = cam.transform;
        originalParent = camTransform.parent;
        originalLocalPosition = camTransform.localPosition;
        originalLocalRotation = camTransform.localRotation;
        originalFieldOfView = cam.fieldOfView;
        originalPhysical = cam.usePhysicalProperties;
        originalAperture = cam.aperture;
        originalFocusDistance = cam.focusDistance;
        originalNearClipPlane = cam.nearClipPlane;

        cam.nearClipPlane = nearClipPlane;
        var angles = camTransform.rotation.eulerAngles;
        yaw = angles.y;
        // eulerAngles.x comes back in 0..360, so it is folded to -180..180 before clamping against
        // pitchLimit; for example, 350 becomes -10 (looking slightly up) rather than being clamped
        // to 89.
        pitch = angles.x > 180f ? angles.x - 360f : angles.x;
        fieldOfView = cam.fieldOfView;
        apertureIndex = NearestStop(defaultAperture);
        autofocus = true;

        // The camera keeps its world pose when detached, so the free camera starts exactly where
        // the player was looking.
        camTransform.SetParent(null, true);
        HideHeldFlowers();

        boxes = FindObjectsByType<PhotoContainmentBox>(FindObjectsSortMode.None);
        shell = FindFirstObjectByType<PhotoContainmentVolume>(FindObjectsInactive.Include);
        // Inactive shells are found too and switched on only for the length of photo mode.
        if (shell != null) { shell.SetActiveForPhotoMode(true); }
        // With time frozen, every motion, easing and blink timer in this class reads
        // Time.unscaledDeltaTime instead of deltaTime.
        Time.timeScale = 0f;
        if (GameFlow.instance != null)
        {
            GameFlow.instance.BeginOverlay();
            GameFlow.instance.LockCursor();
        }

        BuildVolume();
        BuildPanel();
        ApplyLens();
        // Update skips the frame that Enter ran on, so the same Photo press that opened the mode
        // is not read again as a request to close it.
        openedFrame = Time.frameCount;
        IsActive = true;
    }

    public void Exit()
    {
        if (!IsActive) { return; }

        // IsActive is cleared first, so Update stops driving the camera as soon as restoration
        // starts.
        IsActive = false;
        // The camera is reattached with its world pose discarded; the saved local pose then puts
        // it back exactly where it sat under its parent.
        camTransform.SetParent(originalParent, false);
        camTransform.localPosition = originalLocalPosition;
        camTransform.localRotation = originalLocalRotation;
        cam.fieldOfView = originalFieldOfView;
        cam.usePhysicalProperties = originalPhysical;
        cam.aperture = originalAperture;
        cam.focusDistance = originalFocusDistance;
        cam.nearClipPlane = originalNearClipPlane;

        // The profile was made with CreateInstance and is not owned by the holder object, so it
        // has to be destroyed separately or it would outlive the volume.
        if (volume != null) { Destroy(volume.profile); Destroy(volume.gameObject); volume = null; }
        if (canvas != null) { Destroy(canvas.gameObject); canvas = null; }
        if (shell != null) { shell.SetActiveForPhotoMode(false); shell = null; }
        Time.timeScale = 1f;
        if (GameFlow.instance != null) { GameFlow.instance.EndOverlay(); }
    }

    /// <summary>
    /// Flowers are a gameplay prop; left visible they would float alongside the free
    /// camera wearing the view from the player's hand.
    /// </summary>
    void HideHeldFlowers()
    {
        if (player == null) { return; }
        foreach (var item in player.CarriedItems) { item.SetRenderersVisible(false); }
    }
    void Update()
    {
        // The flash keeps fading on the opening frame; all input is ignored during a capture.
        if (!IsActive || GameInputs.Instance == null || capturing) { return; }
        FadeFlash();

        if (Time.frameCount == openedFrame) { return; }

        var inputs = GameInputs.Instance;
        if (inputs.PhotoPressed || inputs.MenuBackPressed) { Exit(); return; }
        if (inputs.InteractPressed)
        {
            if (PlatformCapabilities.UsesSystemPhotoCapture)
            {
                // The system capture takes the shot; the button only hides or shows
                // the controls.
                canvas.enabled = !canvas.enabled;
                return;
            }
            StartCoroutine(Capture());
            return;
        }

        // Panel input is ignored while the controls are hidden, but the camera still flies and
        // looks.
        if (canvas == null || canvas.enabled) { HandlePanelInput(inputs); }

        Look(inputs);
        Fly(inputs);
        Autofocus();
        ApplyLens();
        RefreshPanel();
    }

    void Look(GameInputs inputs)
    {
        var look = inputs.LookDeltaUnscaled;
        yaw += look.x;
        pitch = Mathf.Clamp(pitch - look.y, -pitchLimit, pitchLimit);
        camTransform.rotation = Quaternion.Euler(pitch, yaw, 0f);
    }

    void Fly(GameInputs inputs)
    {
        var move = inputs.Move;
        var direction = camTransform.right * move.x + camTransform.forward * move.y;
        if (inputs.FlyUpHeld) { direction += Vector3.up; }
        if (inputs.FlyDownHeld) { direction += Vector3.down; }
        // A near-zero direction returns early, so normalizing below never gets a zero vector.
        if (direction.sqrMagnitude < 0.0001f) { return; }

        float speed = moveSpeed;
        if (!PlatformCapabilities.IsConsole && inputs.FlyFastHeld) { speed *= fastMultiplier; }

        Vector3 from = camTransform.position;
        Vector3 wished = from + direction.normalized * speed * Time.unscaledDeltaTime;
        camTransform.position = Contain(from, wished);
    }

    readonly RaycastHit[] castBuffer = new RaycastHit[32];

    /// <summary>
    /// Keeps the camera inside the house.
    ///
    /// Two mechanisms, in order. First containment: with a shell present the move is
    /// clipped against it; otherwise a target outside every box is clamped back to the
    /// nearest point of those boxes. Then the camera's sphere is swept from the start
    /// to the contained target and the move stops just short of the first solid hit.
    /// </summary>
    Vector3 Contain(Vector3 from, Vector3 to)
    {
        if (shell != null) { to = KeepInsideShell(from, to); }
        else if (boxes != null && boxes.Length > 0 && !InsideAnyBox(to)) { to = ClosestPointInBoxes(to); }

        var delta = to - from;
        float distance = delta.magnitude;
        // Moves this small skip the sweep entirely.
        if (distance < 0.0001f) { return to; }

        var direction = delta / distance;
        // At most 32 hits are reported; the nearest accepted one of those decides where the move
        // stops.
        int hits = Physics.SphereCastNonAlloc(
            from, collisionRadius, direction, castBuffer, distance, ~0,
            QueryTriggerInteraction.Ignore);

        float closest = float.MaxValue;
        for (int i = 0; i < hits; i++)
        {
            var hit = castBuffer[i];

            // Carried items and the player must not eat the move. The shell is
            // handled by KeepInsideShell, not by the sweep.
            if (hit.collider.GetComponentInParent<CarryableItem>() != null) { continue; }
            if (hit.collider.GetComponentInParent<PlayerCarry>() != null) { continue; }
            if (shell != null && hit.collider == shell.Collider) { continue; }

            if (hit.distance < closest) { closest = hit.distance; }
        }

        // The move stops 0.02 short of the nearest hit, and never goes backwards. For example, a
        // hit at 0.01 leaves the camera where it was.
        if (closest < float.MaxValue) { return from + direction * Mathf.Max(0f, closest - 0.02f); }
        return to;
    }

    /// <summary>
    /// Clips flight against the containment shell and slides along whatever it stops
    /// the camera on: the outward-facing part of the move is removed and the remainder
    /// is re-swept. The stop point is pulled back along the normal by the collision
    /// radius so the camera's edge does not sit on the surface.
    /// </summary>
    Vector3 KeepInsideShell(Vector3 from, Vector3 to)
    {
        if (!shell.SweepExits(from, to, out Vector3 exitPoint, out Vector3 exitNormal)) { return to; }

        // The camera's centre is held one collision radius inside the exit point, so its sphere
        // touches the shell rather than crossing it.
        var stop = exitPoint - exitNormal * collisionRadius;
        // Only the part of the move that stays in the surface's plane is kept, so pushing into a
        // wall slides along it.
        var slide = Vector3.ProjectOnPlane(to - stop, exitNormal);
        var slid = stop + slide;
        // The slide is swept once more. If it would also leave the shell, the camera stops at that
        // second surface without sliding further.
        if (shell.SweepExits(stop, slid, out exitPoint, out exitNormal))
        {
            return exitPoint - exitNormal * collisionRadius;
        }
        return slid;
    }

    bool InsideAnyBox(Vector3 point)
    {
        foreach (var box in boxes)
        {
            // Boxes destroyed since Enter are skipped.
            if (box != null && box.Contains(point)) { return true; }
        }
        return false;
    }

    Vector3 ClosestPointInBoxes(Vector3 point)
    {
        // If every box has been destroyed, the point is returned unchanged.
        var best = point;
        float bestSqr = float.MaxValue;
        foreach (var box in boxes)
        {
            if (box == null) { continue; }
            var candidate = box.ClosestPoint(point);
            float sqr = (candidate - point).sqrMagnitude;
            if (sqr < bestSqr) { bestSqr = sqr; best = candidate; }
        }
        return best;
    }

    void BuildVolume()
    {
        var holder = new GameObject("PhotoModeVolume");
        volume = holder.AddComponent<Volume>();
        volume.isGlobal = true;
        // Priority 100 lets this global volume override lower-priority global volumes.
        volume.priority = 100f;
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        volume.profile = profile;
        depthOfField = profile.Add<DepthOfField>(true);
        depthOfField.focusMode.Override(DepthOfFieldMode.UsePhysicalCamera);
        // Focus distance is taken from this volume, and ApplyLens rewrites it every frame.
        depthOfField.focusDistanceMode.Override(FocusDistanceMode.Volume);
        depthOfField.focusDistance.Override(focusDistance);

        // Aperture and focal length drive real blur only on a camera that uses them.
        cam.usePhysicalProperties = true;
    }

    int focusMask;
    int FocusMask
    {
        get
        {
            // Zero marks the mask as not yet computed; both computed values are non-zero, so the
            // layer lookup runs only once.
            if (focusMask == 0)
            {
                int player = LayerMask.NameToLayer("Player");
                // Everything except the player's own layer, when that layer exists.
                focusMask = player < 0 ? ~0 : ~(1 << player);
            }
            return focusMask;
        }
    }

    /// <summary>
    /// Focuses on what is in the middle of the frame. Distance-only, like a phone:
    /// a subject behind a flower still focuses on the flower, by design.
    /// </summary>
    void Autofocus()
    {
        if (!autofocus) { return; }

        // Nearest hit along the view ray wins; nothing in front of it is skipped
        // except the player.
        var ray = new Ray(camTransform.position, camTransform.forward);
        // When the ray hits nothing, focus settles at maxFocus.
        float distance = maxFocus;
        if (Physics.Raycast(ray, out RaycastHit hit, maxFocus, FocusMask, QueryTriggerInteraction.Ignore))
        {
            distance = hit.distance;
        }

        distance = Mathf.Clamp(distance, minFocus, maxFocus);

        // Eased rather than snapped: the focus point glides between surfaces.
        focusDistance = Mathf.Lerp(focusDistance, distance,
            1f - Mathf.Exp(-8f * Time.unscaledDeltaTime));
    }

    void ApplyLens()
    {
        cam.fieldOfView = fieldOfView;
        cam.aperture = ApertureStops[apertureIndex];
        cam.focusDistance = focusDistance;
        if (depthOfField != null) { depthOfField.focusDistance.Override(focusDistance); }
    }

    static int NearestStop(float aperture)
    {
        int best = 0;
        for (int i = 1; i < ApertureStops.Length; i++)
        {
            // The strict comparison keeps the lower stop on a tie; the default 2.8 maps to index
            // 2.
            if (Mathf.Abs(ApertureStops[i] - aperture) < Mathf.Abs(ApertureStops[best] - aperture)) { best = i; }
        }
        return best;
    }

    void HandlePanelInput(GameInputs inputs)
    {
        // The selection wraps around: up from row 0 goes to row 3.
        if (inputs.ArrowUpPressed) { row = (row - 1 + RowKeys.Length) % RowKeys.Length; }
        else if (inputs.ArrowDownPressed) { row = (row + 1) % RowKeys.Length; }

        int direction = 0;
        // Scrolling down lowers the value and scrolling up raises it, the same as left and right.
        if (inputs.SwatchLeftPressed || inputs.ScrolledDownThisFrame) { direction = -1; }
        else if (inputs.SwatchRightPressed || inputs.ScrolledUpThisFrame) { direction = 1; }
        if (direction != 0) { Adjust(direction); }
    }

    void Adjust(int step)
    {
        switch (row)
        {
            case 0:
                apertureIndex = Mathf.Clamp(apertureIndex + step, 0, ApertureStops.Length - 1);
                break;
            case 1:
                autofocus = false;
                // Adjusting focus by hand switches autofocus off, so the new distance is not eased
                // away on the next frame.
                focusDistance = Mathf.Clamp(focusDistance + step * FocusStep(), minFocus, maxFocus);
                break;
            case 2:
                autofocus = !autofocus;
                break;
            case 3:
                // Field of view moves in 5 degree steps.
                fieldOfView = Mathf.Clamp(fieldOfView + step * 5f, minFieldOfView, maxFieldOfView);
                break;
        }
    }

    /// <summary>
    /// Step examples: 0.05 m at 0.9 m, 0.2 m at 3 m, and 0.5 m from 4 m up.
    /// </summary>
    float FocusStep()
    {
        // Fine steps up close, where depth of field is actually legible.
        if (focusDistance < 1f) { return 0.05f; }
        if (focusDistance < 4f) { return 0.2f; }
        return 0.5f;
    }

    void BuildPanel()
    {
        canvas = RuntimeUI.CreateCanvas("PhotoModeCanvas", 40);
        canvas.transform.SetParent(transform, false);
        var root = RuntimeUI.CreatePanel(canvas.transform, "Photo");

        // A fogged glass panel, not a full-screen black wash: the studio keeps
        // its view visible behind the card.
        var card = new GameObject("Card").AddComponent<RectTransform>();
        card.SetParent(root, false);
        // The card is anchored to the middle of the right edge and inset 40 px.
        card.anchorMin = new Vector2(1f, 0.5f);
        card.anchorMax = new Vector2(1f, 0.5f);
        card.pivot = new Vector2(1f, 0.5f);
        card.anchoredPosition = new Vector2(-40f, 0f);
        card.sizeDelta = new Vector2(400f, 300f);
        var cardImage = card.gameObject.AddComponent<Image>();
        cardImage.color = new Color(0.06f, 0.05f, 0.04f, 0.72f);
        cardImage.raycastTarget = false;

        RuntimeUI.CreateLabel(card, GameText.Get("photo.title"), 36, new Vector2(0f, 110f), new Vector2(360f, 50f)).color = RuntimeUI.PlaqueTextColor;
        rowLabels = new Text[RowKeys.Length];
        for (int i = 0; i < RowKeys.Length; i++)
        {
            // The rows are 48 px apart: y = 50, 2, -46 and -94.
            var label = RuntimeUI.CreateLabel(card, "", 27, new Vector2(0f, 50f - i * 48f), new Vector2(360f, 44f));
            label.alignment = TextAnchor.MiddleLeft;
            rowLabels[i] = label;
        }

        flash = RuntimeUI.CreateLabel(root, "", 34, new Vector2(0f, -400f), new Vector2(800f, 60f));
        // The label starts fully transparent. FadeFlash uses flashTimer as its alpha, so a 2.5 s
        // timer stays opaque until 1 s is left and then fades out.
        flash.color = new Color(1f, 0.94f, 0.84f, 0f);

        MenuHintBar.Create(canvas.transform,
            (HudAction.Move, GameText.Get("photo.hint.fly")),
            (HudAction.FlyUp, GameText.Get("photo.hint.up")),
            (HudAction.FlyDown, GameText.Get("photo.hint.down")),
            (HudAction.CycleVertical, GameText.Get("photo.hint.row")),
            (HudAction.CycleSideways, GameText.Get("photo.hint.adjust")),
            (HudAction.Interact, GameText.Get(PlatformCapabilities.UsesSystemPhotoCapture
                ? "photo.hint.hideControls"
                : "photo.hint.shutter")),
            (HudAction.MenuBack, GameText.Get("photo.hint.done")));

        var blinkRect = new GameObject("Blink").AddComponent<RectTransform>();
        blinkRect.SetParent(canvas.transform, false);
        blinkRect.anchorMin = Vector2.zero;
        blinkRect.anchorMax = Vector2.one;
        blinkRect.offsetMin = Vector2.zero;
        blinkRect.offsetMax = Vector2.zero;
        blink = blinkRect.gameObject.AddComponent<Image>();
        // Blink is the canvas's last child, so it draws over the card and the hint bar; it starts
        // transparent.
        blink.color = new Color(0f, 0f, 0f, 0f);
        blink.raycastTarget = false;
    }

    void RefreshPanel()
    {
        if (rowLabels == null) { return; }
        for (int i = 0; i < RowKeys.Length; i++)
        {
            bool selected = i == row;
            var title = GameText.Get(RowKeys[i]);
            var value = RowValue(i);
            RuntimeUI.SetText(rowLabels[i], (selected ? "> " : "   ") + title + "   " + value);
            rowLabels[i].color = selected ? Color.white : new Color(0.58f, 0.55f, 0.49f);
        }
    }

    string RowValue(int index)
    {
        switch (index)
        {
            case 0: return "f/" + ApertureStops[apertureIndex].ToString("0.#");
            case 1: return GameText.Get("photo.metres", focusDistance.ToString("0.00"));
            case 2: return GameText.Get(autofocus ? "photo.on" : "photo.off");
            default: return GameText.Get("photo.degrees", Mathf.RoundToInt(fieldOfView));
        }
    }

    void FadeFlash()
    {
        if (flash == null) { return; }
        flashTimer = Mathf.Max(0f, flashTimer - Time.unscaledDeltaTime);
        var colour = flash.color;
        colour.a = Mathf.Clamp01(flashTimer);
        flash.color = colour;
    }

    IEnumerator Capture()
    {
        if (PlatformCapabilities.UsesSystemPhotoCapture) { yield break; }

        capturing = true;
        PlayShutterSound();
        SetBlink(1f);

        // Captures go no smaller than minimumCaptureWidth regardless of the window.
        int scale = Mathf.Max(1, Mathf.CeilToInt(minimumCaptureWidth / (float)Screen.width));
        int width = Screen.width * scale;
        int height = Screen.height * scale;

        var target = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32,
            RenderTextureReadWrite.sRGB);
        target.Create();
        // The camera renders into the target once and is then pointed back at the screen, so the
        // next frame the player sees is unaffected.
        cam.targetTexture = target;
        cam.Render();
        cam.targetTexture = null;

        // The readback is requested now, against the finished frame, while the camera is
        // still borrowed: requesting it later would read whatever the player saw instead.
        var readback = AsyncGPUReadback.Request(target, 0, TextureFormat.RGBA32);

        string folder = ScreenshotFolder();
        string path = System.IO.Path.Combine(folder,
            "Photo_" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");

        float held = 0f;
        while (held < blinkHold)
        {
            held += Time.unscaledDeltaTime;
            yield return null;
        }

        float opened = 0f;
        while (opened < blinkOpen)
        {
            opened += Time.unscaledDeltaTime;
            SetBlink(1f - Mathf.Clamp01(opened / blinkOpen));
            yield return null;
        }
        SetBlink(0f);
        // Input resumes once the blink has finished, not when the readback finishes, so the player
        // can move while the PNG is still being read back and written.
        capturing = false;

        // The render texture is kept alive until the readback completes.
        while (!readback.done) { yield return null; }
        if (readback.hasError)
        {
            Debug.LogWarning("PhotoMode: GPU readback failed, no photo saved.");
            target.Release();
            Destroy(target);
            yield break;
        }

        // The readback data is copied into a managed array before the target is released, so the
        // background write does not depend on the GPU buffer or the request staying alive.
        var pixels = readback.GetData<byte>().ToArray();
        target.Release();
        Destroy(target);

        // Encoding is the expensive half of a capture, so it runs off the main thread.
        Task.Run(() => WritePng(path, pixels, width, height));

        if (flash != null)
        {
            RuntimeUI.SetText(flash, GameText.Get("photo.saved", System.IO.Path.GetFileName(path)));
            flashTimer = 2.5f;
        }
    }

    static void WritePng(string path, byte[] pixels, int width, int height)
    {
        try
        {
            // This format matches the RGBA32 readback of an sRGB target, so the bytes are encoded
            // without conversion.
            var png = ImageConversion.EncodeArrayToPNG(pixels, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB, (uint)width, (uint)height);
            // Creates the folder on first use; it does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, png);
        }
        catch (System.Exception exception)
        {
            Debug.LogWarning("PhotoMode: could not write " + path + ": " + exception.Message);
        }
    }

    void SetBlink(float alpha)
    {
        if (blink == null) { return; }
        var colour = blink.color;
        colour.a = alpha;
        blink.color = colour;
    }

    /// <summary>
    /// Posts the shutter audio event when one is set, otherwise plays the shutter clip
    /// on the UI bus. The UI bus matters because the shutter has to keep playing
    /// while gameplay is paused.
    /// </summary>
    void PlayShutterSound()
    {
        if (shutterAudioEvent != null)
        {
            UnwiseAudioManager.PostEvent(shutterAudioEvent, gameObject);
            return;
        }
        SimpleSound.Play(shutterClipResource, "UI");
    }

    /// <summary>
    /// In the editor photos go next to the project; in builds they go under the
    /// persistent data path.
    /// </summary>
    public static string ScreenshotFolder()
    {
        if (Application.isEditor) { return Path.GetFullPath(Path.Combine(Application.dataPath, "..", "Screenshots")); }
        return Path.Combine(Application.persistentDataPath, "Screenshots");
    }
}

/// <summary>Central platform policy checks referenced by UI, screenshot capture and shell scripts.</summary>
public static class PlatformCapabilities
{
    /// <summary>
    /// A constant false here, so UsesSystemPhotoCapture is false and the fast-flight modifier is
    /// always honoured.
    /// </summary>
    public static bool IsConsole => false;
    public static bool HasDesktopDisplayOptions => !IsConsole;
    public static bool HasQuitButton => !IsConsole;
    public static bool UsesSystemPhotoCapture => IsConsole;
}
