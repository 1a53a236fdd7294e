using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the player. Handles aiming at pickups, grabbing, dropping, placing into
/// containers, ejecting wrong flowers, cycling through carried items, and a subtle "held" sway.
/// </summary>
public class PlayerCarry : MonoBehaviour
{
    public Camera viewCamera;
    public Transform holdMarker;        // local-space anchor for the carried item

    public float pickupRange = 3.5f;
    public float dropTossSpeed = 2.5f;

    [Header("Carry Cap")]
    [Tooltip("How many flowers fit in the player's arms. Mom's gloves from the lock box raise it.")]
    public int carryCapacity = 15;
    public int carryCapacityWithGloves = 20;

    /// <summary>
    /// The gloves cap applies as soon as GameProgress.HasGloves is true. IsArmsFull uses &gt;= so a
    /// count already above the cap still reads as full.
    /// </summary>
    public int CarryCapacity => GameProgress.HasGloves ? carryCapacityWithGloves : carryCapacity;
    public bool IsArmsFull => carried.Count >= CarryCapacity;

    readonly List<CarryableItem> carried = new List<CarryableItem>();

    [Header("Inventory Carousel")]
    public float slideDistance = 0.7f;
    public float slideDuration = 0.2f;

    [Header("Audio (optional)")]
    public AudioEvent pickupAudioEvent;
    public AudioEvent dropAudioEvent;
    public AudioEvent placeAudioEvent;

    [Header("Feedback")]
    [Tooltip("Seconds the Arms full / wrong basket lines stay in the middle of the screen.")]
    public float feedbackToastSeconds = 1.4f;
    [Tooltip("Speed the wrong-species flowers leave a basket with when the arms cannot take them.")]
    public float ejectTossSpeed = 1.8f;

    [Header("Held Sway")]
    public float swayAmount = 0.015f;
    public float maxSway = 0.05f;
    public float swaySmoothing = 8f;
    public float bobAmount = 0.012f;
    public float bobSpeed = 9f;

    CharacterController characterController;
    Vector2 smoothedLook;
    float bobTime;
    int selectedIndex;                  // index into carried; 0 is the most recently picked up item

    FlowerPaintMenu paintMenu;

    // The aim, updated every frame: what the crosshair rests on, and the sign (if any) the
    // aim ray touched, with its distance, for the caption.
    CarryableItem aimedItem;
    FlowerContainer aimedContainer;
    Interactable aimedInteractable;
    SignCaption aimedSign;
    float aimedSignDistance;

    GameObject highlightedObject;   // the interactable the crosshair currently rests on, if any

    private void Awake()
    {
        characterController = GetComponent<CharacterController>();
        BuildAimMask();
        paintMenu = GetComponent<FlowerPaintMenu>();
        // Adds the menu when none is attached, so paintMenu is set after Awake.
        if (paintMenu == null) paintMenu = gameObject.AddComponent<FlowerPaintMenu>();
    }

    /// <summary>True while a flower is being recolored.</summary>
    public bool IsPainting => paintMenu != null && paintMenu.IsOpen;
    public FlowerPaintMenu PaintMenu => paintMenu;

    #region Inventory accessors (for HUD)

    public IReadOnlyList<CarryableItem> CarriedItems => carried;
    public int SelectedIndex => selectedIndex;
    /// <summary>
    /// Relies on ClampSelection keeping selectedIndex below carried.Count whenever the list is not
    /// empty.
    /// </summary>
    CarryableItem SelectedItem => carried.Count > 0 ? carried[selectedIndex] : null;
    public CarryableItem Selected => SelectedItem;

    public CarryableItem AimedItem => aimedItem;
    public FlowerContainer AimedContainer => aimedContainer;
    public Interactable AimedInteractable => (aimedInteractable != null && aimedInteractable.CanInteract) ? aimedInteractable : null;

    #endregion

    #region Contextual action queries (for HUD prompts)

    /// <summary>True if the container under the crosshair has room and the player is holding something
    /// they can place. This is the same precondition HandleInteractInput checks before placing.</summary>
    public bool CanPlaceInAimedContainer
        => aimedContainer != null && aimedItem == null && SelectedItem != null && !aimedContainer.IsFull;

    /// <summary>True if the container under the crosshair has wrong-flower rejects that can be ejected.</summary>
    public bool CanEjectFromAimedContainer
        => aimedContainer != null && aimedContainer.HasWrongFlower;

    /// <summary>Incremented every time the selected carried item changes (pick-up or cycling).</summary>
    public int SelectionChangeCount { get; private set; }

    /// <summary>+1 after a pick-up or a cycle towards a higher index,
    /// -1 after a cycle towards a lower index.</summary>
    public int LastCycleDirection { get; private set; } = 1;

    #endregion

    #region Input

    void Update()
    {
        if (GameInputs.Instance == null) return;

        // While painting, the paint menu owns input. Skip aiming and other actions.
        if (IsPainting)
        {
            // The highlight is cleared so no outline lingers, but carried items keep animating.
            SetAimHighlight(null);
            AnimateCarriedItems();
            return;
        }

        // While holding a flower for shop preview, aiming and other actions are suspended.
        if (FlowerPainter.HoldsPreview)
        {
            SetAimHighlight(null);
            AnimateCarriedItems();
            return;
        }

        // A floating menu holds the cursor free; motion no longer drives the aim ray.
        if (Cursor.lockState != CursorLockMode.Locked)
        {
            SetAimHighlight(null);
            return;
        }

        // While the game flow has locked the controls, the aim must not follow the camera.
        if (GameFlow.instance != null && GameFlow.instance.ControlsLocked)
        {
            SetAimHighlight(null);
            return;
        }

        UpdateAimTarget();
        UpdateAimHighlight();
        UpdateSignCaption();

        // A menu that opened or closed this very frame still holds the button's press; it is
        // read fresh next frame.
        bool inputResumed = GameFlow.instance != null && GameFlow.instance.InputResumedFrame == Time.frameCount;
        if (!inputResumed)
        {
            HandlePaintInput();       // an aimed container or the carried flower
            HandleInteractInput();
            HandleEjectInput();
            HandleDropInput();
            HandleInventoryInput();
        }
        AnimateCarriedItems();
    }

    void HandlePaintInput()
    {
        if (!GameInputs.Instance.PaintPressed) return;

        // What do we paint? The flowers on display in the aimed container, or the flower the
        // player is carrying. Nothing here means nothing to colour.
        FlowerContainer target = aimedContainer;
        List<FlowerTint> flowers = new List<FlowerTint>();
        FlowerType speciesHint;

        // An aimed container takes priority over the carried flower, so painting a held flower
        // needs the crosshair off any container.
        if (target != null)
        {
            foreach (Transform slot in target.slotsParent)
            {
                // Only the first child of each slot counts as its displayed flower; empty slots
                // are skipped.
                if (slot.childCount > 0)
                {
                    var tint = slot.GetChild(0).GetComponent<FlowerTint>();
                    if (tint != null) flowers.Add(tint);
                }
            }
            speciesHint = target.acceptedType;
        }
        else if (aimedItem == null && SelectedItem != null)
        {
            flowers.Add(SelectedItem.GetComponent<FlowerTint>());
            speciesHint = SelectedItem.flowerType;
        }
        else
        {
            return;
        }

        // target is null when the carried flower is painted.
        paintMenu.Open(flowers, speciesHint, target);
        PromptTutor.Used(HudAction.Paint);
    }

    void UpdateAimTarget()
    {
        // Cleared first so a miss leaves no stale target from the last frame.
        aimedItem = null;
        aimedContainer = null;
        aimedInteractable = null;

        var ray = new Ray(viewCamera.transform.position, viewCamera.transform.forward);
        RaycastHit nearest, touched;
        bool anyHit = AimRaycast(ray, out nearest, out touched);
        // Runs before the miss check so a miss also clears aimedSign.
        UpdateAimedSign(touched);
        if (!anyHit) return;

        aimedItem = nearest.collider.GetComponentInParent<CarryableItem>();
        aimedContainer = nearest.collider.GetComponentInParent<FlowerContainer>();
        aimedInteractable = nearest.collider.GetComponentInParent<Interactable>();
    }

    // The sign the aim ray first touched, if any, and how far away it is.
    void UpdateAimedSign(RaycastHit touched)
    {
        aimedSign = null;
        if (touched.collider == null) return;

        SignCaption sign = touched.collider.GetComponentInParent<SignCaption>();
        if (sign == null) return;

        // An interactable on another object above the collider owns it; the caption is not its account.
        Interactable owner = touched.collider.GetComponentInParent<Interactable>();
        // A sign on the same object as its interactable still shows its caption.
        if (owner != null && owner.gameObject != sign.gameObject) return;

        aimedSign = sign;
        aimedSignDistance = touched.distance;
    }

    // The aim ray ignores the player's own layer so looking down does not hit the player's capsule.
    void BuildAimMask()
    {
        int playerLayer = LayerMask.NameToLayer("Player");
        if (playerLayer < 0)
        {
            Debug.LogWarning("PlayerCarry: no 'Player' layer; the aim ray can hit the player's own capsule when looking down.");
            return;
        }
        // With "Player" on layer 8 this is ~(1 << 8): every layer except bit 8.
        aimMask = ~(1 << playerLayer);
    }

    // What the crosshair hits. Triggers are ignored. If the nearest hit belongs to an interactable
    // that cannot be used right now, the nearest usable hit behind it is taken instead.
    int aimMask = -1;        // everything, until BuildAimMask excludes the player layer
    /// <summary>
    /// RaycastNonAlloc fills at most 256 hits; any beyond that are not returned.
    /// </summary>
    readonly RaycastHit[] aimHits = new RaycastHit[256];

    bool AimRaycast(Ray ray, out RaycastHit nearest, out RaycastHit touched)
    {
        // Fast path: one cast, and the pass over all hits only runs when the nearest hit is an
        // interactable that cannot be used.
        if (!Physics.Raycast(ray, out nearest, pickupRange, aimMask, QueryTriggerInteraction.Ignore))
        {
            touched = default;
            return false;
        }

        // The sign caption always reads the first thing the ray touched.
        touched = nearest;

        Interactable interactable = nearest.collider.GetComponentInParent<Interactable>();
        if (interactable == null || interactable.CanInteract) return true;

        // Walk every hit along the ray; nearest first is not guaranteed by the API, so keep the
        // nearest one that passes, reusing the shared buffer so casting every frame does not allocate.
        nearest = default;
        int count = Physics.RaycastNonAlloc(ray, aimHits, pickupRange, aimMask, QueryTriggerInteraction.Ignore);

        bool found = false;
        for (int i = 0; i < count; i++)
        {
            RaycastHit hit = aimHits[i];
            Interactable candidateInteractable = hit.collider.GetComponentInParent<Interactable>();
            if (candidateInteractable != null && !candidateInteractable.CanInteract) continue;
            if (!found || hit.distance < nearest.distance)
            {
                nearest = hit;
                found = true;
            }
        }

        return found;
    }

    void UpdateAimHighlight()
    {
        GameObject target = null;

        // Same priority as HandleInteractInput (place, interactable, item), so the highlight marks
        // what Interact would act on.
        if (CanPlaceInAimedContainer)
            target = aimedContainer.gameObject;
        else if (AimedInteractable != null)
            target = AimedInteractable.gameObject;
        else if (aimedItem != null)
            target = aimedItem.gameObject;

        SetAimHighlight(target);
    }

    void UpdateSignCaption()
    {
        if (aimedSign == null || SignCaptionUI.Instance == null) return;
        SignCaptionUI.Instance.Show(aimedSign.CaptionText(aimedSignDistance));
    }

    void SetAimHighlight(GameObject target)
    {
        // ReferenceEquals skips Unity's overloaded ==, so an object Unity reports as destroyed
        // still counts as the current one.
        if (ReferenceEquals(target, highlightedObject)) return;

        // A highlighted object that has since been destroyed still reaches Hide.
        if (!ReferenceEquals(highlightedObject, null))
            InteractionHighlight.Hide(highlightedObject);

        highlightedObject = target;

        // Unity's == here, so a destroyed target is not shown.
        if (highlightedObject != null)
            InteractionHighlight.Show(highlightedObject);
    }

    void HandleInteractInput()
    {
        if (!GameInputs.Instance.InteractPressed) return;

        // Aiming at a container with room to spare (and holding an item): place into that specific
        // container, rather than whatever else happens to be nearby.
        if (CanPlaceInAimedContainer)
        {
            PlaceSelectedIn(aimedContainer);
            return;
        }

        if (AimedInteractable != null)
        {
            AimedInteractable.Interact(this);
            return;
        }

        if (aimedItem != null)
        {
            // A full load only blocks picking up; placing and interacting still work.
            if (IsArmsFull)
            {
                ShowFeedback(GameText.Get("carry.armsFull"));
                return;
            }
            PickUp(aimedItem);
        }
    }

    void HandleEjectInput()
    {
        if (!GameInputs.Instance.EjectPressed) return;
        if (!CanEjectFromAimedContainer) return;

        // Snapshot first; picking up and dropping move flowers out of aimedContainer as this loop runs.
        List<CarryableItem> rejects = new List<CarryableItem>(aimedContainer.WrongFlowers);
        // Horizontal direction from the basket to the player. Within about 0.03 of the basket
        // centre it falls back to the view direction reversed.
        Vector3 exitDirection = transform.position - aimedContainer.transform.position;
        exitDirection.y = 0f;
        exitDirection = exitDirection.sqrMagnitude > 0.001f ? exitDirection.normalized : -viewCamera.transform.forward;

        foreach (CarryableItem reject in rejects)
        {
            NoteIfLeavingWrongBasket(reject);
            if (!IsArmsFull)
            {
                // Rejects fill the arms first; only those left over once the arms are full get
                // tossed.
                AddToCarried(reject, teachRemoval: true);
                continue;
            }

            // Equal horizontal and vertical parts: at 1.8 each, a 45-degree toss of about 2.5
            // speed.
            reject.OnDropped(exitDirection * ejectTossSpeed + Vector3.up * ejectTossSpeed);
        }

        // One drop sound for the whole batch.
        UnwiseAudioManager.PostEvent(dropAudioEvent, aimedContainer.gameObject);
        PromptTutor.Used(HudAction.Eject);
    }

    void ShowFeedback(string line)
    {
        // Shown in the middle of the screen, where the player is already looking.
        if (HudController.Instance != null)
            HudController.Instance.ShowToast(line, feedbackToastSeconds);
    }

    void PickUp(CarryableItem item)
    {
        // Captured before AddToCarried moves the item to the hold marker.
        Vector3 vacated = item.transform.position;
        AddToCarried(item);
        // Taking a flower out of a pile leaves the flowers leaning on it with nothing under
        // them. Wake the loose ones standing close.
        DisturbNeighbours(vacated);
        UnwiseAudioManager.PostEvent(pickupAudioEvent, gameObject);
        PromptTutor.Used(HudAction.Interact);
    }

    // Shared buffer for the neighbours found around the vacated spot.
    readonly Collider[] disturbBuffer = new Collider[256];

    [Tooltip("How far around a flower just taken out of a pile its neighbours are woken. Roughly a "
           + "flower's own width -- what was leaning on it.")]
    public float pickupDisturbRadius = 0.5f;

    void DisturbNeighbours(Vector3 vacated)
    {
        // ~0 checks every layer; at most 256 colliders are examined.
        int n = Physics.OverlapSphereNonAlloc(vacated, pickupDisturbRadius, disturbBuffer,
                                              ~0, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < n; i++)
        {
            CarryableItem neighbour = disturbBuffer[i].GetComponentInParent<CarryableItem>();
            if (neighbour != null && neighbour.IsLoose) neighbour.Disturb();
        }
    }

    /// <summary>Save-load reconstruction path: puts a world flower into
    /// the player's hands without noting a wrong-basket removal.</summary>
    public void RestorePickUp(CarryableItem item)
    {
        // Order matters: given ids oldest first, each call inserts at index 0, rebuilding the
        // saved order.
        AddToCarried(item, teachRemoval: false);
    }

    void NoteIfLeavingWrongBasket(CarryableItem item)
    {
        FlowerContainer source = item.GetComponentInParent<FlowerContainer>();
        if (source != null && source.acceptedType != item.flowerType)
            WrongBasketAlerts.MarkWrongFlowerRemoved();
    }

    void AddToCarried(CarryableItem item, bool teachRemoval = true)
    {
        if (teachRemoval) NoteIfLeavingWrongBasket(item);

        item.OnPickedUp(holdMarker);
        // A new item starts slid away and AnimateCarriedItems slides it into view.
        item.HeldSlideOffset = -slideDistance;
        // Newest goes to index 0 and becomes selected; older items shift up by one.
        carried.Insert(0, item);
        selectedIndex = 0;
        LastCycleDirection = 1;
        SelectionChangeCount++;
    }

    /// <summary>Ordered save ids for held items, oldest first.</summary>
    public List<string> GetCarriedSaveIds()
    {
        var ids = new List<string>();
        // Walks from the end so the list comes out oldest first. Items without a SaveId are left
        // out.
        for (int i = carried.Count - 1; i >= 0; i--)
        {
            var saveId = carried[i].GetComponent<SaveId>();
            if (saveId != null) ids.Add(saveId.id);
        }
        return ids;
    }

    void PlaceSelectedIn(FlowerContainer container)
    {
        var item = SelectedItem;
        // If the container refuses, the item stays carried and nothing else happens.
        if (!container.TryPlaceFlower(item)) return;
        carried.Remove(item);
        ClampSelection();
        UnwiseAudioManager.PostEvent(placeAudioEvent, container.gameObject);
        // The wrong-basket line only shows once WrongBasketAlerts.Full is true.
        if (item.flowerType != container.acceptedType && WrongBasketAlerts.Full)
            ShowFeedback(string.Format(GameText.Get("basket.wrong"),
                                       GameText.SpeciesName(container.acceptedType)));
    }

    void HandleDropInput()
    {
        if (!GameInputs.Instance.DropPressed) return;
        if (SelectedItem == null) return;

        var item = SelectedItem;
        carried.Remove(item);
        ClampSelection();
        // A plain toss along the view direction, 2.5 by default.
        item.OnDropped(viewCamera.transform.forward * dropTossSpeed);
        UnwiseAudioManager.PostEvent(dropAudioEvent, gameObject);
        PromptTutor.Used(HudAction.Drop);
    }

    void ClampSelection()
    {
        // Removing the selected item lets the next older one take its index. Removing the last
        // index wraps to 0, and on an empty list 0 still leaves SelectedItem null.
        if (selectedIndex >= carried.Count) selectedIndex = 0;
    }

    void HandleInventoryInput()
    {
        // Fewer than two items leaves nothing to cycle, and also guards the modulo below against a
        // zero count.
        if (carried.Count < 2) return;

        if (GameInputs.Instance.InventoryUpPressed)         // towards newer items
        {
            CycleSelection(-1);
            return;
        }
        if (GameInputs.Instance.InventoryDownPressed)       // towards older items
        {
            CycleSelection(1);
        }
    }

    void CycleSelection(int direction)
    {
        // Adding Count keeps the left side non-negative, since C# % keeps the sign: index 0,
        // direction -1, 3 items gives (0 - 1 + 3) % 3 = 2.
        selectedIndex = (selectedIndex + direction + carried.Count) % carried.Count;
        LastCycleDirection = direction;
        SelectionChangeCount++;
        PromptTutor.Used(HudAction.CycleDown);
    }

    #endregion

    #region Held Items Animation

    void AnimateCarriedItems()
    {
        // 0.7 / 0.2 = 3.5 units per second, so a full slide takes slideDuration.
        float speed = slideDistance / slideDuration;
        Vector3 sway = ComputeHeldSway();

        foreach (var item in carried)
        {
            float targetOffset = -slideDistance;
            if (item == SelectedItem) targetOffset = 0f;

            item.HeldSlideOffset = Mathf.MoveTowards(item.HeldSlideOffset, targetOffset, speed * Time.deltaTime);
            item.transform.localPosition = Vector3.up * item.HeldSlideOffset + sway;
            // Rotation is reset every frame, so the held item never inherits a tilt.
            item.transform.localRotation = Quaternion.identity;

            // Unselected items that have fully slid away are hidden.
            bool fullyHidden = item != SelectedItem && Mathf.Approximately(item.HeldSlideOffset, -slideDistance);
            item.SetRenderersVisible(!fullyHidden);
        }
    }

    Vector3 ComputeHeldSway()
    {
        Vector2 look = GameInputs.Instance.LookDelta;
        // At 60 fps with smoothing 8 the factor is about 0.13 per frame; Lerp clamps it to 1 on
        // long frames.
        smoothedLook = Vector2.Lerp(smoothedLook, look, Time.deltaTime * swaySmoothing);

        float walkAmount = 0f;
        if (characterController != null)
        {
            Vector3 horizVel = characterController.velocity;
            horizVel.y = 0f;
            // Full bob at 4 horizontal speed; 2 gives half.
            walkAmount = Mathf.Clamp01(horizVel.magnitude / 4f);
        }
        // bobTime only advances while walking, so the bob resumes its phase instead of jumping.
        if (walkAmount > 0.05f) bobTime += Time.deltaTime * bobSpeed;

        // X is negated so the item lags against horizontal look motion.
        Vector3 sway = new Vector3(-smoothedLook.x, smoothedLook.y, 0f) * swayAmount;
        // Only the look sway is clamped; the bob is added after, so y can exceed maxSway by up to
        // bobAmount.
        sway = Vector3.ClampMagnitude(sway, maxSway);
        sway.y += Mathf.Sin(bobTime) * bobAmount * walkAmount;
        return sway;
    }

    #endregion

}
