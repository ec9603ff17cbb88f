/*
 * Seals an OrbContainer under a hatch once an orb has been placed and the player walks out of a
 * trigger. A state machine goes Empty to HoldingOrb when the orb is fully in place, then to
 * Closing on trigger exit, then to Finished. During Closing the container drops by
 * orbLowerDistance and the hatch blend shape goes from 100 toward 0, each within its own slice of
 * closeDuration. LoadFinished jumps straight to the closed end state.
 */
using UnityEngine;

public class OrbContainerHatch : MonoBehaviour
{
	private enum State
	{
		Unknown,
		Empty,
		HoldingOrb,
		Closing,
		Finished
	}

	public CollisionEvents trigger;

	public OrbContainer orbContainer;

	public AudioSourceController closeAud;

	[Header("---- Orb Container ----")]
	public float closeDuration = 1.25f;

	public float orbLowerDistance = 2f;

	public float orbDownFraction = 0.5f;

	public AnimationCurve containerCurve;

	[Header("---- Hatch ----")]
	public float hatchBeginFraction = 0.4f;

	public float hatchEndFraction = 0.9f;

	public AnimationCurve hatchCurve;

	private SkinnedMeshRenderer hatch;

	private State state;

	private Vector3 containerInitialPos;

	private float closeTimer;

	private void Awake()
	{
		hatch = GetComponent<SkinnedMeshRenderer>();
		// Weight 100 is the starting pose; LoadFinished sets 0.
		hatch.SetBlendShapeWeight(0, 100f);
		trigger.OnTriggerExitEvent += TriggerExit;
		containerInitialPos = orbContainer.transform.localPosition;
		state = State.Empty;
	}

	public void LoadFinished()
	{
		orbContainer.transform.localPosition = containerInitialPos + Vector3.down * orbLowerDistance;
		// Only put-down is disabled; pick-up from the container stays possible.
		orbContainer.disablePutDown = true;
		hatch.SetBlendShapeWeight(0, 0f);
		state = State.Finished;
	}

	private void OnDestroy()
	{
		trigger.OnTriggerExitEvent -= TriggerExit;
	}

	private void EmptyState()
	{
		if (orbContainer.OrbFullyInPlace())
		{
			state = State.HoldingOrb;
		}
	}

	private void SetClosingState()
	{
		Audio.Play(closeAud, this);
		orbContainer.disablePutDown = true;
		state = State.Closing;
	}

	private void ClosingState()
	{
		hatch.SetBlendShapeWeight(0, 0f);
		closeTimer += Time.deltaTime;
		float closeFrac = closeTimer / closeDuration;
		Vector3 loweredPos = containerInitialPos + Vector3.down * orbLowerDistance;
		// With the defaults (1.25 s, 0.5), lowering uses the first 0.625 s; the hatch uses
		// fractions 0.4 to 0.9, which is 0.5 s to 1.125 s.
		float lowerFrac = Mathf.InverseLerp(0f, orbDownFraction, closeFrac);
		float lowerCurveValue = containerCurve.Evaluate(lowerFrac);
		orbContainer.transform.localPosition = Vector3.Lerp(containerInitialPos, loweredPos, lowerCurveValue);
		float hatchFrac = Mathf.InverseLerp(hatchBeginFraction, hatchEndFraction, closeFrac);
		float hatchCurveValue = hatchCurve.Evaluate(hatchFrac);
		float blendShapeWeight = 100f - hatchCurveValue * 100f;
		hatch.SetBlendShapeWeight(0, blendShapeWeight);
		if (closeTimer >= closeDuration)
		{
			// Update handles only Empty and Closing, so Finished ends all per-frame work.
			state = State.Finished;
		}
	}

	private void Update()
	{
		// HoldingOrb has no per-frame step; it waits for TriggerExit.
		switch (state)
		{
		case State.Empty:
			EmptyState();
			break;
		case State.Closing:
			ClosingState();
			break;
		}
	}

	private void TriggerExit(Collider coll)
	{
		// Closing begins only once the player leaves the trigger with the orb still in the container.
		if (coll == Globals.player.collider && state == State.HoldingOrb && orbContainer.GetOrb() != null)
		{
			SetClosingState();
		}
	}
}
