using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CharacterController))]
public class FirstPersonController : MonoBehaviour
{
	public Transform cameraRoot;
	public float walkSpeed = 4.0f;
	public float gravity = -20.0f;
	public float pitchLimit = 85.0f;

	[Tooltip("Sideways velocity given to awake flowers the capsule walks into, so shoving through a pile reads as kicking flowers aside.")]
	public float flowerPushSpeed = 1.2f;

	[Header("Focus")]
	[Tooltip("How much the view closes in while the focus button (right mouse / LT) is held. 1.7 is a slight lean-in, enough to read a basket tag across the room.")]
	public float focusZoom = 1.7f;

	[Tooltip("How quickly the zoom eases in and out.")]
	public float focusSpeed = 9f;

	private CharacterController controller;
	private Camera viewCamera;
	private float pitch;
	private float verticalVelocity;
	/// <summary>
	/// This 60 is used only when no camera is found under cameraRoot.
	/// </summary>
	private float baseFieldOfView = 60f;
	private float zoomBlend;

	void Awake()
	{
		controller = GetComponent<CharacterController>();
		if (cameraRoot != null)
		{
			viewCamera = cameraRoot.GetComponentInChildren<Camera>();
		}

		if (viewCamera != null)
		{
			baseFieldOfView = viewCamera.fieldOfView;
		}
	}

	void Start()
	{
		// Without the game flow nothing else manages the cursor, so it is locked here. The fallback
		// in Update recaptures it on the next click or gamepad button.
		if (GameFlow.instance == null)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
	}

	void Update()
	{
		if (GameInputs.Instance == null)
		{
			return;
		}

		if (GameFlow.instance == null)
		{
			RelockCursorOnInputFallback();
		}

		bool menuOpen = GameFlow.instance != null && GameFlow.instance.ControlsLocked;

		if (Cursor.lockState == CursorLockMode.Locked && !menuOpen)
		{
			HandleLook();
		}

		HandleFocus(Cursor.lockState == CursorLockMode.Locked && !menuOpen);
		// Movement still runs with zero input while a menu is open, so gravity keeps applying.
		HandleMovement(menuOpen ? Vector2.zero : GameInputs.Instance.Move);
	}

	void HandleFocus(bool inputLive)
	{
		if (viewCamera == null)
		{
			return;
		}

		// While look input is not live (menu open or cursor free), the zoom blend and the view reset.
		if (!inputLive)
		{
			if (zoomBlend > 0f)
			{
				// The field of view is written only when it was zoomed, so an unzoomed view is not
				// rewritten every frame.
				viewCamera.fieldOfView = baseFieldOfView;
			}
			zoomBlend = 0f;
			return;
		}

		float target = GameInputs.Instance.FocusHeld ? 1f : 0f;
		zoomBlend = Mathf.MoveTowards(zoomBlend, target, focusSpeed * Time.deltaTime);
		// For example, base 60 with focusZoom 1.7 gives about 35.3 at full zoom. The Max(1, ...)
		// stops a zoom below 1 from widening the view.
		float wantedFieldOfView = Mathf.Lerp(baseFieldOfView, baseFieldOfView / Mathf.Max(1f, focusZoom), zoomBlend);
		if (Mathf.Abs(viewCamera.fieldOfView - wantedFieldOfView) > 0.001f)
		{
			viewCamera.fieldOfView = wantedFieldOfView;
		}
	}

	// Look speed scales with the current field of view, so a zoomed-in view turns more slowly.
	float LookScale => viewCamera != null ? viewCamera.fieldOfView / baseFieldOfView : 1f;

	void RelockCursorOnInputFallback()
	{
		if (Cursor.lockState == CursorLockMode.Locked)
		{
			return;
		}

		bool mouseClicked = Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame;
		if (mouseClicked || GameInputs.Instance.AnyGamepadButtonPressed)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
	}

	void HandleLook()
	{
		Vector2 look = GameInputs.Instance.LookDelta * LookScale;

		transform.Rotate(0f, look.x, 0f);
		// Mouse-up input (positive y) lowers pitch, which tilts the view up. The clamp holds it
		// within ±pitchLimit.
		pitch = Mathf.Clamp(pitch - look.y, -pitchLimit, pitchLimit);
		cameraRoot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
	}

	// CharacterController doesn't apply forces to rigidbodies on contact. Push awake loose flowers
	// manually with a horizontal velocity change scaled by flowerPushSpeed. Kinematic bodies and
	// anything that isn't a flower are left alone.
	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		Rigidbody body = hit.collider.attachedRigidbody;
		if (body == null || body.isKinematic)
		{
			return;
		}

		if (hit.collider.GetComponentInParent<CarryableItem>() == null)
		{
			return;
		}

		// Hits while moving mostly downward (y below -0.3) give no push, so landing on or standing
		// over a flower does not shove it.
		if (hit.moveDirection.y < -0.3f)
		{
			// Mostly moving downward onto the flower; no push.
			return;
		}

		Vector3 horizontal = new Vector3(hit.moveDirection.x, 0f, hit.moveDirection.z);
		Vector3 force = horizontal * flowerPushSpeed;

		// VelocityChange ignores mass, and it is added again on every frame of contact.
		body.AddForce(force, ForceMode.VelocityChange);
	}

	void HandleMovement(Vector2 moveInput)
	{
		Vector3 planar = transform.right * moveInput.x + transform.forward * moveInput.y;

		if (controller.isGrounded)
		{
			// A small downward speed keeps the next Move pressed into the ground, so isGrounded
			// stays true. Without it, gravity builds up from zero again after every step.
			verticalVelocity = -1.0f;
		}
		else
		{
			verticalVelocity += gravity * Time.deltaTime;
		}

		Vector3 velocity = planar * walkSpeed + Vector3.up * verticalVelocity;
		controller.Move(velocity * Time.deltaTime);
	}
}
