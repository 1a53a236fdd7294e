/*
 * A debug tool that F8 switches on and off. While it is on, holding the left button sprays timed
 * bursts of flower prefabs onto the aimed surface, with the number keys choosing which types take
 * part, a page at a time. The right button instead picks up one preview flower, which the player
 * poses in front of the camera and stamps into place with a left click. Every spray and every
 * stamp is recorded in both painted and bursts, so Backspace can undo the most recent one. On
 * quit, the recorded flowers that still exist and have no parent are written to a JSON file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>Debug rig for painting meadows: aim, choose a flower type, spray.</summary>
public class FlowerPainter : MonoBehaviour
{
    /// <summary>
    /// SprayBurst and PickUpPreview call CarryableItem methods on each instance without a null
    /// check, so every prefab listed here needs that component.
    /// </summary>
    public List<GameObject> flowerPrefabs = new List<GameObject>();
    /// <summary>
    /// Also used as the upper clamp for holdDistance in HandleHeldFlower.
    /// </summary>
    public float sprayRange = 8f;
    public int burstCount = 5;
    public float burstSpread = 0.5f;
    public float dropHeight = 0.6f;
    public float sprayRepeatInterval = 0.18f;

    [Header("Hold To Place")]
    [Tooltip("Where a picked-up flower starts, in metres in front of the camera.")]
    public float defaultHoldDistance = 1.2f;
    public float minHoldDistance = 0.3f;
    [Tooltip("Metres per wheel notch. Shift multiplies it.")]
    public float holdDistanceStep = 0.1f;
    [Tooltip("Degrees per second while an arrow or Q/E is held. Shift multiplies it.")]
    public float poseDegreesPerSecond = 90f;
    [Tooltip("Height up the stem, in metres, that sits on the aim point. Flower prefabs "
        + "pivot at the base of the stem; this holds them by the middle instead.")]
    public float holdPivotHeight = 0.3f;
    public float shiftMultiplier = 4f;

    /// <summary>
    /// Stores the prefab's name rather than the prefab itself, because the name is what
    /// WritePaintedFile saves.
    /// </summary>
    private class PaintedFlower
    {
        public string prefabName;
        public GameObject instance;
    }

    /// <summary>
    /// Holds every record in the order it was made. bursts groups the same record objects so they
    /// can be undone together, and UndoLastBurst removes them from both lists.
    /// </summary>
    private readonly List<PaintedFlower> painted = new List<PaintedFlower>();
    private readonly List<List<PaintedFlower>> bursts = new List<List<PaintedFlower>>();
    /// <summary>
    /// Ten slots match the keys 1 to 9 and then 0 in PressedTypeSlot.
    /// </summary>
    private const int TypesPerPage = 10;
    private int typePage;
    private bool paintModeActive;
    private float sprayTimer;
    /// <summary>
    /// Parallel to flowerPrefabs by index and filled once in Start.
    /// </summary>
    private List<bool> typeEnabled;
    private Transform holdAnchor;
    private CarryableItem heldPreview;
    /// <summary>
    /// Kept between pickups, so the next right-click picks up the type held last.
    /// </summary>
    private int heldTypeIndex;
    private float holdDistance;
    /// <summary>
    /// These three angles are in degrees and are combined in UpdateHoldPose.
    /// </summary>
    private float heldTurn;
    private float heldTilt;
    private float heldSpin;

    /// <summary>True while a flower is picked up and waiting to be placed.</summary>
    public static bool HoldsPreview { get; private set; }

    private void Start()
    {
        typeEnabled = new List<bool>();
        // Every type starts enabled for spraying.
        for (int index = 0; index < flowerPrefabs.Count; index++) typeEnabled.Add(true);
        holdDistance = defaultHoldDistance;
        HoldsPreview = false;
    }

    private void Update()
    {
        // F8 and the page/backspace keys are bound to nothing in GameInputs.
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null) return;
        if (keyboard[Key.F8].wasPressedThisFrame)
        {
            paintModeActive = !paintModeActive;
            if (!paintModeActive) PutAwayPreview(); // a held preview would keep PlayerCarry suspended
        }
        if (!paintModeActive) return;
        HandleHoldToggle();
        // While a preview is held, the digit keys change the held type and spraying is suppressed.
        if (heldPreview != null) HandleHeldFlower();
        else { HandleTypeToggles(); HandleSpray(); }
        if (keyboard[Key.Backspace].wasPressedThisFrame) UndoLastBurst();
        // Pages wrap around. With 23 prefabs PageCount is 3, so PageUp on page 0 gives (0 + 3 - 1)
        // % 3 = 2.
        if (keyboard[Key.PageUp].wasPressedThisFrame) typePage = (typePage + PageCount - 1) % PageCount;
        if (keyboard[Key.PageDown].wasPressedThisFrame) typePage = (typePage + 1) % PageCount;
    }

    private void LateUpdate()
    {
        // The anchor is placed after this frame's Update has applied the pose input.
        if (heldPreview != null) UpdateHoldPose();
    }

    private void OnDestroy()
    {
        PutAwayPreview();
        if (holdAnchor != null) Destroy(holdAnchor.gameObject);
    }

    private int PageCount
    {
        // Ceiling division, with a minimum of 1 so the modulo in Update never divides by zero. 10
        // prefabs give 1 page and 11 give 2.
        get { return Mathf.Max(1, (flowerPrefabs.Count + TypesPerPage - 1) / TypesPerPage); }
    }

    private void HandleTypeToggles()
    {
        int slot = PressedTypeSlot();
        if (slot < 0) return;
        // For example, page 1 with slot 9 (key 0) gives index 19. Slots past the end of the list
        // on the last page do nothing.
        int index = typePage * TypesPerPage + slot;
        if (index < flowerPrefabs.Count) typeEnabled[index] = !typeEnabled[index];
    }

    private int PressedTypeSlot()
    {
        for (int slot = 0; slot < TypesPerPage; slot++)
        {
            // Relies on Digit1 to Digit9 being consecutive values in the Key enum.
            Key key = slot == 9 ? Key.Digit0 : (Key)((int)Key.Digit1 + slot);
            if (Keyboard.current[key].wasPressedThisFrame) return slot;
        }
        return -1;
    }

    private void HandleSpray()
    {
        // The timer keeps counting while the button is up, so a new press sprays at once if an
        // interval has already passed. It is reset only when a burst fires.
        sprayTimer += Time.deltaTime;
        bool wantsSpray = Mouse.current != null && Mouse.current.leftButton.isPressed
            && sprayTimer >= sprayRepeatInterval;
        if (!wantsSpray) return;
        sprayTimer = 0f;
        SprayBurst();
    }

    private void SprayBurst()
    {
        Camera cam = Camera.main;
        if (cam == null) return;
        // If the ray hits nothing within sprayRange, no burst is made and nothing is recorded.
        if (!Physics.Raycast(cam.transform.position, cam.transform.forward,
            out RaycastHit hit, sprayRange)) return;

        List<int> enabledTypes = new List<int>();
        for (int index = 0; index < flowerPrefabs.Count; index++)
            if (typeEnabled[index] && flowerPrefabs[index] != null) enabledTypes.Add(index);
        if (enabledTypes.Count == 0) return;

        List<PaintedFlower> burst = new List<PaintedFlower>();
        for (int b = 0; b < burstCount; b++)
        {
            // The type is drawn uniformly for each flower, so one burst can mix the enabled types.
            GameObject prefab = flowerPrefabs[enabledTypes[Random.Range(0, enabledTypes.Count)]];
            Vector2 spread = Random.insideUnitCircle * burstSpread;
            // Scattered on the horizontal plane within burstSpread of the hit point, and raised
            // dropHeight plus a random 0 to 0.3 m above it.
            Vector3 position = hit.point + new Vector3(spread.x,
                dropHeight + Random.Range(0f, 0.3f), spread.y);
            GameObject flower = Instantiate(prefab, position, Random.rotation);
            flower.GetComponent<CarryableItem>().startDormant = false; // loose in the scene
            burst.Add(RecordPainted(prefab, flower));
        }
        // The whole burst becomes a single undo step.
        bursts.Add(burst);
    }

    private PaintedFlower RecordPainted(GameObject prefab, GameObject flower)
    {
        PaintedFlower record = new PaintedFlower { prefabName = prefab.name, instance = flower };
        painted.Add(record);
        return record;
    }

    private void HandleHoldToggle()
    {
        if (Mouse.current == null || !Mouse.current.rightButton.wasPressedThisFrame) return;
        if (heldPreview != null) PutAwayPreview();
        else PickUpPreview();
    }

    private void HandleHeldFlower()
    {
        if (Cursor.lockState != CursorLockMode.Locked) return; // an open menu owns the input
        Keyboard keyboard = Keyboard.current;
        float multiplier = keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed
            ? shiftMultiplier : 1f;
        // Converted to degrees for this frame. At 90 degrees per second with Shift (x4) at 60 fps,
        // that is 6 degrees per frame.
        float step = poseDegreesPerSecond * multiplier * Time.deltaTime;
        if (keyboard.leftArrowKey.isPressed) heldTurn -= step;
        if (keyboard.rightArrowKey.isPressed) heldTurn += step;
        if (keyboard.upArrowKey.isPressed) heldTilt += step;
        if (keyboard.downArrowKey.isPressed) heldTilt -= step;
        if (keyboard.qKey.isPressed) heldSpin -= step;
        if (keyboard.eKey.isPressed) heldSpin += step;

        float wheel = Mouse.current != null ? Mouse.current.scroll.ReadValue().y : 0f;
        if (Mathf.Abs(wheel) > 0.01f)
        {
            // Only the sign of the wheel is used, so each reading moves by one step, scaled by the
            // Shift multiplier.
            holdDistance += Mathf.Sign(wheel) * holdDistanceStep * multiplier;
            holdDistance = Mathf.Clamp(holdDistance, minHoldDistance, sprayRange);
        }

        if (keyboard.rKey.wasPressedThisFrame)
        {
            heldTurn = heldTilt = heldSpin = 0f;
            holdDistance = defaultHoldDistance;
        }
        if (keyboard.tKey.wasPressedThisFrame)
        {
            heldTurn = Random.Range(0f, 360f);
            heldTilt = Random.Range(-100f, 100f);
            heldSpin = Random.Range(0f, 360f);
        }
        if (keyboard.xKey.wasPressedThisFrame)
            ChangeHeldType((heldTypeIndex + 1) % flowerPrefabs.Count);
        int slot = PressedTypeSlot();
        if (slot >= 0)
        {
            int index = typePage * TypesPerPage + slot;
            if (index < flowerPrefabs.Count) ChangeHeldType(index);
        }

        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
            StampHeldFlower();
    }

    private void PickUpPreview()
    {
        // A null prefab at heldTypeIndex leaves nothing held and HoldsPreview unchanged.
        GameObject prefab = flowerPrefabs[heldTypeIndex];
        if (prefab == null) return;
        // Created once and reused for every preview. OnDestroy removes it.
        if (holdAnchor == null)
            holdAnchor = new GameObject("FlowerPainterHold").transform;
        CarryableItem flower = Instantiate(prefab).GetComponent<CarryableItem>();
        flower.startDormant = false;
        // UpdateHoldPose moves only holdAnchor, and this anchor is what the preview is handed to.
        flower.OnPickedUp(holdAnchor);
        flower.ApplyBendVariant(0);
        heldPreview = flower;
        HoldsPreview = true;
        // Posed at once, so the preview is placed correctly in the frame it appears.
        UpdateHoldPose();
    }

    private void PutAwayPreview()
    {
        if (heldPreview != null)
        {
            // A preview that is put away is destroyed and never recorded.
            Destroy(heldPreview.gameObject);
            heldPreview = null;
        }
        HoldsPreview = false;
    }

    private void ChangeHeldType(int index)
    {
        // Choosing the type already held, or a null entry, keeps the current preview.
        if (index == heldTypeIndex || flowerPrefabs[index] == null) return;
        PutAwayPreview();
        heldTypeIndex = index;
        PickUpPreview();
    }

    private void StampHeldFlower()
    {
        CarryableItem stamped = heldPreview;
        // The reference is cleared first, so the stamped flower stays in the scene. It is recorded
        // as its own one-flower burst, and a fresh preview of the same type replaces it.
        heldPreview = null;
        stamped.OnDropped(Vector3.zero);
        List<PaintedFlower> burst = new List<PaintedFlower>();
        burst.Add(RecordPainted(flowerPrefabs[heldTypeIndex], stamped.gameObject));
        bursts.Add(burst);
        PickUpPreview();
    }

    private void UpdateHoldPose()
    {
        Camera cam = Camera.main;
        if (cam == null) return;
        // Applied as camera yaw, then turn about up, then tilt about right, then spin about the
        // flower's own tilted up axis.
        Quaternion rotation = Quaternion.Euler(0f, cam.transform.eulerAngles.y, 0f)
            * Quaternion.AngleAxis(heldTurn, Vector3.up)
            * Quaternion.AngleAxis(heldTilt, Vector3.right)
            * Quaternion.AngleAxis(heldSpin, Vector3.up);
        Vector3 aimPoint = cam.transform.position + cam.transform.forward * holdDistance;
        // The anchor is moved back down the rotated stem by holdPivotHeight. With no turn, tilt or
        // spin this puts it 0.3 m below the aim point, so the stem's middle sits on that point.
        holdAnchor.SetPositionAndRotation(
            aimPoint - rotation * (Vector3.up * holdPivotHeight), rotation);
    }

    private void UndoLastBurst()
    {
        // Undo works in reverse order, one burst at a time.
        if (bursts.Count == 0) return;
        List<PaintedFlower> last = bursts[bursts.Count - 1];
        bursts.RemoveAt(bursts.Count - 1);
        foreach (PaintedFlower flower in last)
        {
            painted.Remove(flower);
            // An instance that has already been destroyed elsewhere is skipped.
            if (flower.instance != null) Destroy(flower.instance);
        }
    }

    // Persistence
    private void OnApplicationQuit()
    {
        PutAwayPreview();
        WritePaintedFile();
    }

    /// <summary>One level above the application's data folder; in the editor
    /// that is the project folder.</summary>
    public static string PaintedFilePath
    {
        // Combines to the data folder, then "..", then PaintedFlowers.json.
        get { return Path.Combine(Application.dataPath, "..", "PaintedFlowers.json"); }
    }

    private void WritePaintedFile()
    {
        PaintedFlowerFile file = new PaintedFlowerFile();
        file.sceneName = gameObject.scene.name;
        foreach (PaintedFlower flower in painted)
        {
            if (flower.instance == null || flower.instance.transform.parent != null) continue; // held ones don't count
            file.entries.Add(new PaintedFlowerEntry
            {
                prefabName = flower.prefabName,
                position = flower.instance.transform.position,
                rotation = flower.instance.transform.rotation
            });
        }
        if (file.entries.Count == 0) return; // a bare quit shouldn't wipe a file painted last time

        // Replaces the whole file with this session's flowers.
        File.WriteAllText(PaintedFilePath, JsonUtility.ToJson(file, true));
        Debug.Log("Wrote " + file.entries.Count + " painted flowers to " + PaintedFilePath);
    }

    private void OnGUI()
    {
    }
}

/// <summary>What a painted flower is and where, as written to the painted-flowers file.</summary>
[System.Serializable]
public class PaintedFlowerEntry
{
    /// <summary>
    /// Written from the name of the prefab that was instantiated.
    /// </summary>
    public string prefabName;
    public Vector3 position;
    public Quaternion rotation;
}
