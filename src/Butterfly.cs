/*
 * Drives a butterfly through a small state machine: it flies between random points near its spawn
 * position, descends to a fixed point 2.825 below that position, and rests there. It takes off
 * again when the player moves nearby or a random roll passes. Update advances a shared timer and
 * derives a speed boost that decays over the first two seconds of flight. It then animates the
 * wings from the current state and runs that state's handler. Each handler switches myState itself
 * and resets the timers the next state reads. The displacement made in each frame is recorded and
 * exposed through GetPreviousMoveVector.
 */
using UnityEngine;

public class Butterfly : MonoBehaviour
{
	private enum MyState
	{
		fly,
		land,
		idle,
		onGround
	}

	public Transform wing1;

	public Transform wing2;

	public Mesh alt_wingMesh1;

	public Mesh alt_wingMesh2;

	public float flapSpeed = 10f;

	public float moveSpeed = 1.5f;

	public float rotateSpeed = 0.43f;

	public float targetPosRadius = 3f;

	public float firstScareDistance = 7f;

	public bool startLanded;

	public bool neverLand;

	/// <summary>
	/// False only for a butterfly that starts landed and has not yet taken off; while false, the
	/// first scare uses firstScareDistance.
	/// </summary>
	private bool hasFlied = true;

	/// <summary>
	/// Ranges from 1.75 right after takeoff down to 1 after two seconds of flight; see Update.
	/// </summary>
	private float speedBoost = 1f;

	private MyState myState;

	private Orb orbContainingMe;

	/// <summary>
	/// Running clock that drives the wing flap sine, offset randomly per instance in Start.
	/// </summary>
	private float timer;

	private Vector3 startPos;

	private Vector3 targetPos;

	private float timeInMoveAround;

	private Vector3 forwardDirWhenLandStart;

	/// <summary>
	/// Counts up from a negative start; landing begins once it passes zero, so each flight lasts
	/// roughly 3 to 5 seconds.
	/// </summary>
	private float maybeLandTimer;

	private float timeInLand;

	private Vector3 previousFrameMoveVector;

	private float timeOnGround;

	private float timeToConsiderFly;

	private void Start()
	{
		Universe universeInParent = Universe.GetUniverseInParent(this);
		if ((bool)universeInParent)
		{
			orbContainingMe = universeInParent.GetOrb();
		}
		startPos = base.transform.position;
		// Picks the first target within ±targetPosRadius horizontally and ±1 vertically of the
		// spawn position.
		targetPos = startPos + new Vector3(Random.Range(0f - targetPosRadius, targetPosRadius), Random.Range(-1f, 1f), Random.Range(0f - targetPosRadius, targetPosRadius));
		myState = MyState.fly;
		// Random phase of up to 5 seconds, so butterflies placed together don't flap in step.
		timer += Random.Range(0f, 5f);
		// One offset shifts both speeds; for example, +0.5 gives a flapSpeed of 10.5 and a
		// moveSpeed of 1.55.
		float speedOffset = Random.Range(-1f, 1f);
		flapSpeed += speedOffset;
		moveSpeed += speedOffset * 0.1f;
		// The integer overload excludes its upper bound, so half of the butterflies get the
		// alternate wing meshes.
		if (Random.Range(0, 2) == 1)
		{
			wing1.GetComponent<MeshFilter>().mesh = alt_wingMesh1;
			wing2.GetComponent<MeshFilter>().mesh = alt_wingMesh2;
		}
		hasFlied = true;
		maybeLandTimer = Random.Range(-5f, -3f);
		// Starts already at the landing point, with the descent blends at their end values.
		if (startLanded)
		{
			myState = MyState.onGround;
			base.transform.position = startPos - Vector3.up * 2.825f;
			forwardDirWhenLandStart = base.transform.forward;
			timeInLand = 3f;
			hasFlied = false;
		}
	}

	private void UpdateFlapAnimation()
	{
		// 0 in flight and ramping to 1 over four seconds of landing; it blends the wings from the
		// flap pose to the folded rest pose.
		float restBlend = 0f;
		if (myState == MyState.land)
		{
			restBlend = Mathf.Min(timeInLand * 0.25f, 1f);
		}
		float flapRate = 1f;
		if (myState == MyState.onGround)
		{
			restBlend = 1f;
			flapRate = 0.25f;
		}
		flapRate *= Mathf.Lerp(1f, 1.2f, speedBoost);
		// Maps the sine to a 0..1 flap phase.
		float flapPhase = Mathf.InverseLerp(-1f, 1f, Mathf.Sin(timer * flapSpeed * flapRate));
		// In flight the wing swings between 20 and 180 degrees, and at rest between 60 and 75; at
		// phase 0.5 this gives 100 in flight and 67.5 at rest.
		wing1.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(160f * flapPhase + 20f, 60f + 15f * flapPhase, restBlend));
		wing2.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(-(160f * flapPhase + 20f), -60f - 15f * flapPhase, restBlend));
		float bobDamping = 0f;
		if (myState == MyState.land)
		{
			// The vertical wing bob of ±0.17 fades out over 2.5 seconds of landing.
			bobDamping = Mathf.Min(timeInLand * 0.4f, 1f);
		}
		if (myState == MyState.onGround)
		{
			bobDamping = 1f;
		}
		wing1.transform.localPosition = 0.17f * Vector3.up * Mathf.Lerp(-1f, 1f, flapPhase) * (1f - bobDamping);
		wing2.transform.localPosition = 0.17f * Vector3.up * Mathf.Lerp(-1f, 1f, flapPhase) * (1f - bobDamping);
	}

	private void UpdateMoveAround()
	{
		Vector3 heading = base.transform.forward;
		Vector3 toTarget = targetPos - base.transform.position;
		// Turns at most π·rotateSpeed radians per second, about 1.35 with the default of 0.43, so
		// paths curve rather than snap.
		heading = Vector3.RotateTowards(heading, toTarget.normalized, (float)System.Math.PI * Time.deltaTime * rotateSpeed, 1E-06f);
		base.transform.LookAt(base.transform.position + heading);
		base.transform.Translate(base.transform.forward * Time.deltaTime * moveSpeed * speedBoost, Space.World);
		// Within 1 unit of the target, it picks a new point with a narrower vertical spread of
		// ±0.5.
		if ((base.transform.position - targetPos).sqrMagnitude < 1f)
		{
			targetPos = startPos + new Vector3(Random.Range(0f - targetPosRadius, targetPosRadius), Random.Range(-0.5f, 0.5f), Random.Range(0f - targetPosRadius, targetPosRadius));
		}
		timeInMoveAround += Time.deltaTime;
		maybeLandTimer += Time.deltaTime;
		// Switching to land aims at the spot below the spawn position and stores the heading (via
		// Flattened) to hold during the descent.
		if (!neverLand && maybeLandTimer > 0f)
		{
			myState = MyState.land;
			targetPos = startPos - Vector3.up * 2.825f;
			forwardDirWhenLandStart = base.transform.forward.Flattened();
			timeInLand = 0f;
			timeOnGround = 0f;
			timeToConsiderFly = 0f;
		}
	}

	private void UpdateLand()
	{
		timeToConsiderFly += Time.deltaTime;
		timeInLand += Time.deltaTime;
		Vector3.RotateTowards(base.transform.forward, (targetPos - base.transform.position).normalized, (float)System.Math.PI * Time.deltaTime * rotateSpeed, 1E-06f);
		base.transform.LookAt(base.transform.position + forwardDirWhenLandStart, Vector3.up);
		// Forward drift fades to zero over the first second of landing, while MoveTowards keeps
		// pulling it to the landing point at 0.85·moveSpeed.
		float landProgress = Mathf.InverseLerp(0f, 1f, timeInLand);
		base.transform.Translate(base.transform.forward * Time.deltaTime * moveSpeed * (1f - landProgress), Space.World);
		base.transform.position = Vector3.MoveTowards(base.transform.position, targetPos, Time.deltaTime * moveSpeed * 0.85f);
		// Counts as landed once it is within 0.005 vertically of the landing point.
		if (Mathf.Abs(base.transform.position.y - targetPos.y) < 0.005f)
		{
			myState = MyState.onGround;
			timeToConsiderFly = 0f;
		}
		// Running the ground check during the descent lets a scare send the butterfly back into
		// flight before it touches down, once timeOnGround reaches 0.5 s.
		UpdateOnGround();
	}

	private void UpdateOnGround()
	{
		timeOnGround += Time.deltaTime;
		timeToConsiderFly += Time.deltaTime;
		// For the first half second no takeoff is considered.
		if (!(timeOnGround < 0.5f))
		{
			float scareDistance = 7f;
			if (!hasFlied)
			{
				scareDistance = firstScareDistance;
			}
			// Takes off when the grounded player moves with horizontal speed above 1 within
			// scareDistance. After its first flight, it can also leave on its own once
			// timeToConsiderFly passes 3 s, on a 50% roll each frame.
			if ((Globals.player.IsOnGround && (Globals.player.GetVelocity().Flattened().sqrMagnitude > 1f && (base.transform.position - Globals.player.transform.position).sqrMagnitude < scareDistance * scareDistance)) || (hasFlied && timeToConsiderFly > 3f && Random.Range(0f, 1f) > 0.5f))
			{
				myState = MyState.fly;
				timeInMoveAround = 0f;
				hasFlied = true;
				targetPos = startPos + new Vector3(Random.Range(0f - targetPosRadius, targetPosRadius), Random.Range(-1f, 1f), Random.Range(0f - targetPosRadius, targetPosRadius));
				maybeLandTimer = Random.Range(-5f, -3f);
			}
			else if (timeToConsiderFly > 5f)
			{
				// Restarts the wait at a random value near zero.
				timeToConsiderFly = Random.Range(-1f, 1f);
			}
		}
	}

	public Vector3 GetPreviousMoveVector()
	{
		return previousFrameMoveVector;
	}

	private void Update()
	{
		Vector3 frameStartPosition = base.transform.position;
		timer += Time.deltaTime;
		// For example, at timeInMoveAround 0 the boost is 1.75, at 1 s it is 1.375, and from 2 s
		// on it is 1.
		speedBoost = 1f + 0.75f * Mathf.InverseLerp(1f, 0f, timeInMoveAround * 0.5f);
		UpdateFlapAnimation();
		if (myState == MyState.fly)
		{
			UpdateMoveAround();
		}
		else if (myState == MyState.land)
		{
			UpdateLand();
		}
		else if (myState == MyState.onGround)
		{
			UpdateOnGround();
		}
		// Records only this frame's displacement.
		previousFrameMoveVector = base.transform.position - frameStartPosition;
	}
}
