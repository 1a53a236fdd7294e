/*
 * Drives one flower through four physics states: dormant loose (kinematic and cheap), awake loose,
 * held in the player's hand, and seated in a container slot. Awake caches the flower's colliders,
 * renderers and stem colliders, including inactive children, and each On* transition toggles them,
 * parents the flower and sets kinematic. Each On* transition stops any running settle or resettle
 * coroutine first, so only one of them runs at a time. Awake loose flowers run ResettleWhenRested,
 * which makes them dormant again once they have rested long enough. Bend variants are sibling
 * child nodes numbered _1, _2 and so on, of which only one stays active.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class CarryableItem : MonoBehaviour
{
	public string displayName = "Flower";
	public FlowerType flowerType;

	[Tooltip("Optional override. Left empty, the FIRST capsule collider on each bend's Colliders node (topmost in the inspector) counts as the stem -- there is one stem per bend, and Delphinium and Lavender carry more capsules below it over their bloom spikes. The stems are what get switched off while the flower sits in a basket.")]
	public CapsuleCollider stemCollider;

	[Tooltip("Loose flowers start kinematic and only get real physics once disturbed (picked up, dropped on, or walked into via FlowerWaker). Keeps thousands of resting flowers nearly free.")]
	public bool startDormant = true;

	[Tooltip("Seconds a disturbed loose flower must rest before going dormant again. Makes piles solid/climbable and keeps physics cheap.")]
	public float resettleDelay = 1.5f;

	[Tooltip("Fastest a flower may be pushed out of something it overlaps, in m/s. Unity's default (10) is the classic pile-explodes-on-wake: a hand-placed flower clipping the floor or a neighbour launches the moment it stops being dormant. At walking pace it just eases apart.")]
	public float maxDepenetrationSpeed = 1.5f;

	[Tooltip("Which bend variant shows in the player's hand, for flowers whose art has '<node>_1, _2, ...' bend nodes. 0 is the first (_1). Flowers without bend nodes ignore this.")]
	public int heldBendVariant;

	[HideInInspector] public float HeldSlideOffset;

	private Rigidbody body;
	private Collider[] colliders;
	private Collider[] stemColliders;
	private Renderer[] renderers;
	/// <summary>
	/// Each coroutine handle is non-null only while its coroutine runs; the coroutine or the
	/// matching Stop method clears it.
	/// </summary>
	private Coroutine settleRoutine;
	private Coroutine resettleRoutine;

	/// <summary>
	/// SetDormant sets this together with kinematic, while the On* transitions clear it directly
	/// because they set kinematic themselves.
	/// </summary>
	public bool IsDormant { get; private set; }

	/// <summary>
	/// Walks the parent chain on every call, so a flower under a container or under a PlayerCarry
	/// is never loose.
	/// </summary>
	public bool IsLoose => GetComponentInParent<FlowerContainer>() == null && GetComponentInParent<PlayerCarry>() == null;
	public bool IsHeld => GetComponentInParent<PlayerCarry>() != null;

	void Awake()
	{
		body = GetComponent<Rigidbody>();
		// Read once here, so later inspector changes to maxDepenetrationSpeed do not reach the
		// rigidbody.
		body.maxDepenetrationVelocity = maxDepenetrationSpeed;
		// Includes inactive children, so colliders on bend variants that are hidden now still get
		// toggled later.
		colliders = GetComponentsInChildren<Collider>(true);
		renderers = GetComponentsInChildren<Renderer>(true);
		stemColliders = FindStemColliders();
	}

	Collider[] FindStemColliders()
	{
		if (stemCollider != null)
		{
			return new Collider[] { stemCollider };
		}

		// Without an override, the first capsule collider on each child object counts as a stem.
		System.Collections.Generic.List<Collider> stems = new System.Collections.Generic.List<Collider>();
		System.Collections.Generic.HashSet<GameObject> seen = new System.Collections.Generic.HashSet<GameObject>();

		// The HashSet keeps one stem per GameObject, and GetComponent returns that object's first
		// capsule, so an object with two capsules gives one stem.
		foreach (CapsuleCollider capsule in GetComponentsInChildren<CapsuleCollider>(true))
		{
			if (seen.Add(capsule.gameObject))
			{
				stems.Add(capsule.gameObject.GetComponent<CapsuleCollider>());
			}
		}

		return stems.ToArray();
	}

	// Bend variants: pieces named '<node>_1, _2, ...' under a common node, one active at a time.
	// Returns an empty array for flowers without variants.
	public static GameObject[] FindBendVariants(Transform root)
	{
		// Visits nodes in hierarchy order and returns the set from the first node that has at
		// least two consecutively numbered direct children. Example: children Stem_1, Stem_2 and
		// Stem_4 yield two variants, because the search stops at the missing _3.
		foreach (Transform node in root.GetComponentsInChildren<Transform>(true))
		{
			var variants = new System.Collections.Generic.List<GameObject>();
			while (true)
			{
				Transform v = node.Find(node.name + "_" + (variants.Count + 1));
				if (v == null)
				{
					break;
				}
				variants.Add(v.gameObject);
			}
			if (variants.Count >= 2)
			{
				return variants.ToArray();
			}
		}

		return System.Array.Empty<GameObject>();
	}

	/// <summary>
	/// The empty array for a flower without variants is cached too, so the hierarchy is searched at
	/// most once.
	/// </summary>
	GameObject[] BendVariants => bendVariants ?? (bendVariants = FindBendVariants(transform));
	GameObject[] bendVariants;

	// Out-of-range indices clamp to the nearest variant.
	public void ApplyBendVariant(int index)
	{
		GameObject[] variants = BendVariants;
		if (variants.Length == 0)
		{
			return;
		}

		// Example: with three variants, index 6 selects the third and index -1 the first.
		index = Mathf.Clamp(index, 0, variants.Length - 1);
		for (int i = 0; i < variants.Length; i++)
		{
			variants[i].SetActive(i == index);
		}
	}

	// Ring recovered from the slot name ('..._R6_S13' -> 6).
	public static bool TryParseSlotRing(string slotName, out int ring)
	{
		ring = 0;
		// Only the first "_R" is checked: "Slot_R6_S13" gives 6, while "Rim_R2" fails because the
		// "_R" in "Rim_" has no digits after it.
		int marker = slotName.IndexOf("_R", System.StringComparison.Ordinal);
		if (marker < 0)
		{
			return false;
		}
		int start = marker + 2;
		int end = start;
		while (end < slotName.Length && char.IsDigit(slotName[end])) end++;
		if (end == start)
		{
			return false;
		}
		ring = int.Parse(slotName.Substring(start, end - start));
		return true;
	}

	// Unparseable slot names leave the variant alone.
	public void ApplyBendVariantForSlot(Transform slot)
	{
		// The ring number is used directly as the variant index, so ring 0 shows _1 and rings past
		// the last variant show the last one.
		if (TryParseSlotRing(slot.name, out int ring))
		{
			ApplyBendVariant(ring);
		}
	}

	void Start()
	{
		bool inContainer = GetComponentInParent<FlowerContainer>() != null;
		bool inHand = GetComponentInParent<PlayerCarry>() != null;

		// A flower that starts inside a container keeps its other colliders on; only its stems are
		// disabled, the same as after SettleIntoSlot.
		if (inContainer)
		{
			body.isKinematic = true;
			SetStemColliderEnabled(false);
		}
		else if (startDormant && !inHand)
		{
			SetDormant(true);
		}
	}

	// Called when something walks into or lands on a dormant loose flower.
	public void Disturb()
	{
		// An already awake flower is not touched, but a resettle timer is still started if none is
		// running.
		if (IsDormant)
		{
			SetDormant(false);
			body.WakeUp();
		}

		if (resettleRoutine == null)
		{
			resettleRoutine = StartCoroutine(ResettleWhenRested());
		}
	}

	void SetDormant(bool dormant)
	{
		IsDormant = dormant;
		body.isKinematic = dormant;
	}

	// Puts a loose flower back at the given pose.
	public void ResetTo(Vector3 position, Quaternion rotation)
	{
		if (!IsLoose)
		{
			return;
		}

		StopSettleRoutine();
		StopResettleRoutine();
		transform.SetParent(null);

		// Clears dormant first, so the velocity writes below and WakeUp act on a non-kinematic
		// body.
		SetDormant(false);
		body.linearVelocity = Vector3.zero;
		body.angularVelocity = Vector3.zero;
		transform.SetPositionAndRotation(position, rotation);
		// Both the transform and the rigidbody are moved, so the body's pose matches the new
		// transform and the flower does not snap back on the next physics step.
		body.position = position;
		body.rotation = rotation;

		SetCollidersEnabled(true);
		SetStemColliderEnabled(true);
		SetRenderersVisible(true);
		ApplyBendVariant(0);
		body.WakeUp();

		resettleRoutine = StartCoroutine(ResettleWhenRested());
	}

	IEnumerator ResettleWhenRested()
	{
		// The timer builds up only over consecutive resting frames: linear speed under 0.1 m/s and
		// angular speed under about 0.22 rad/s. Any movement resets it to zero, so with a
		// resettleDelay of 1.5 the flower must stay still for a full 1.5 s.
		float restTimer = 0f;
		while (restTimer < resettleDelay)
		{
			// The body turning kinematic (picked up, placed or made dormant) ends the routine
			// without making the flower dormant.
			if (body.isKinematic)
			{
				resettleRoutine = null;
				yield break;
			}

			bool resting = body.linearVelocity.sqrMagnitude < 0.01f && body.angularVelocity.sqrMagnitude < 0.05f;
			restTimer = resting ? restTimer + Time.deltaTime : 0f;
			yield return null;
		}

		SetDormant(true);
		resettleRoutine = null;
	}

	void StopResettleRoutine()
	{
		if (resettleRoutine != null)
		{
			StopCoroutine(resettleRoutine);
			resettleRoutine = null;
		}
	}

	public void OnPickedUp(Transform holdParent)
	{
		// Stops both coroutines first, so a running settle cannot keep moving the flower and a
		// resettle cannot make it dormant while it is held.
		StopSettleRoutine();
		StopResettleRoutine();
		IsDormant = false;

		body.isKinematic = true;
		// All colliders go off, stems included, so the held flower cannot push the player or the
		// scene.
		SetCollidersEnabled(false);

		transform.SetParent(holdParent);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		ApplyBendVariant(heldBendVariant);
		SetCastsShadows(false);
	}

	// Held flowers cast no shadow; dropped or placed ones do.
	void SetCastsShadows(bool casts)
	{
		foreach (Renderer renderer in renderers)
		{
			renderer.shadowCastingMode = casts
				? UnityEngine.Rendering.ShadowCastingMode.On
				: UnityEngine.Rendering.ShadowCastingMode.Off;
		}
	}

	public void OnDropped(Vector3 tossVelocity)
	{
		StopSettleRoutine();
		StopResettleRoutine();
		IsDormant = false;

		transform.SetParent(null);
		SetCollidersEnabled(true);
		// Stems need their own call because slot placement disabled them and the stem collider may
		// be an override that is not among the cached colliders.
		SetStemColliderEnabled(true);
		SetRenderersVisible(true);
		SetCastsShadows(true);

		// The body must be non-kinematic before the toss velocity is set.
		body.isKinematic = false;
		body.linearVelocity = tossVelocity;
		ApplyBendVariant(0);
		resettleRoutine = StartCoroutine(ResettleWhenRested());
	}

	public void OnPlacedInSlot(Transform slot, bool instant = false)
	{
		StopSettleRoutine();
		StopResettleRoutine();
		IsDormant = false;

		transform.SetParent(slot);
		SetRenderersVisible(true);
		SetCastsShadows(true);

		// Colliders keep their held-state setting (off) until SettleIntoSlot finishes, so the
		// flower does not collide while it glides in.
		body.isKinematic = true;

		ApplyBendVariantForSlot(slot);

		// The instant path reaches the same end state as SettleIntoSlot without the 0.15 s glide.
		if (instant)
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			SetCollidersEnabled(true);
			SetStemColliderEnabled(false);
			return;
		}

		settleRoutine = StartCoroutine(SettleIntoSlot());
	}

	IEnumerator SettleIntoSlot()
	{
		Vector3 startPosition = transform.localPosition;
		Quaternion startRotation = transform.localRotation;

		float elapsed = 0f;
		while (elapsed < 0.15f)
		{
			elapsed += Time.deltaTime;
			// SmoothStep clamps to 1 once elapsed passes 0.15 s, and the pose is then set exactly
			// to the slot's origin below.
			float blend = Mathf.SmoothStep(0f, 1f, elapsed / 0.15f);
			transform.localPosition = Vector3.Lerp(startPosition, Vector3.zero, blend);
			transform.localRotation = Quaternion.Slerp(startRotation, Quaternion.identity, blend);
			yield return null;
		}

		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		SetCollidersEnabled(true);
		// Runs after the blanket enable so that the stems end up off while every other collider is
		// on; every caller here uses the same order.
		SetStemColliderEnabled(false);
		settleRoutine = null;
	}

	void StopSettleRoutine()
	{
		if (settleRoutine != null)
		{
			StopCoroutine(settleRoutine);
			settleRoutine = null;
		}
	}

	public void SetRenderersVisible(bool visible)
	{
		foreach (Renderer renderer in renderers)
		{
			renderer.enabled = visible;
		}
	}

	void SetCollidersEnabled(bool enabled)
	{
		foreach (Collider collider in colliders)
		{
			collider.enabled = enabled;
		}
	}

	void SetStemColliderEnabled(bool enabled)
	{
		foreach (Collider collider in stemColliders)
		{
			collider.enabled = enabled;
		}
	}
}
