/*
 * A sun boss arena pickup run by a per-frame state machine. While idle it orbits and its shield
 * shies away from a nearby player. A dash through its trigger knocks it loose, after which it
 * lines up behind the player at a tail slot and follows. Setup adds it to the static powerSpheres
 * list and OnDisable removes it, and GetTailIndex reads that list to choose slots. A call to
 * SetCompleteTransitionState flies the sphere along an arc to a given target.
 */
using System.Collections.Generic;
using Gameplay.Bosses.Sun;
using UnityEngine;


public class SunBossPlayerPickup : SunBossObstacle {
	public enum State {
		Unknown,
		Idle,
		Align,
		Follow,
		CompleteTransition,
		Complete,
		Inactive,
	}

	/// <summary>
	/// Shared by every instance; spheres in Align or Follow here decide each new tail slot.
	/// </summary>
	public static List<SunBossPlayerPickup> powerSpheres = new List<SunBossPlayerPickup>();

	[Header("--- Setup ---")]
	public CollisionEvents trigger;
	public GameObject particles;
	public GameObject shield;
	public Transform powerSphere;

	[Header("--- Align ---")]
	public float impactImpulseFactor = 1;
	public float sphereFriction = 0.2f;
	[Space]
	public float distanceAlongTail = 2.5f;
	public float alignDuration = 3;
	public float offsetAmount = -0.3f;
	private Vector3 alignStart;
	private float alignTimer;
	private int tailIndex;

	[Header("--- Complete ---")]
	public float completeDuration = 3;
	public AnimationCurve completeHeightCurve;
	public Transform completeTarget;
	private float completeTimer;
	private Vector3 sphereVelocity;
	private bool playerInside;
	
	private float scaleTimer;
	private SunBossObstacle orbitObstacle;
	
	State state;

	protected override void Awake() {
		base.Awake();
		if (orbitTarget) {
			orbitObstacle = orbitTarget.GetComponent<SunBossObstacle>();
		}

		trigger.OnTriggerEnterEvent += TriggerEnter;
		trigger.OnTriggerExitEvent += TriggerExit;
	}

	/// <summary>
	/// True once the sphere has been picked up: Follow, CompleteTransition, Complete and Unknown.
	/// </summary>
	public override bool GoalComplete() {
		if (state == State.Align || state == State.Idle || state == State.Inactive) {
			return false;
		}

		return true;
	}

	public override void Setup(Vector3 center, float offset) {
		base.Setup(center, offset);
		powerSpheres.Add(this);
		shield.SetActive(true);
		shield.transform.localPosition = Vector3.zero;
		powerSphere.localPosition = Vector3.zero;
		particles.SetActive(false);
		powerSphere.localPosition = Vector3.zero;
		completeTimer = 0;
		tailIndex = 0;
		// Scale restarts at zero so that Update grows it back to full over one second.
		transform.localScale = Vector3.zero;
		scaleTimer = 0;
		SetIdleState();
	}

	void OnDisable() {
		playerInside = false;
		powerSpheres.Remove(this);
	}

	void SetIdleState() {
		state = State.Idle;
	}

	void IdleState() {
		UpdateOrbit();

		Vector3 orbPos = transform.position;
		Vector3 newPos = orbPos;
		
		if (playerInside) {
			SunBossPlayerMovement player = SunBossArenaHandler.Instance.player;
			// Dashing while inside the trigger is what picks the sphere up.
			if (player.dashState.IsDashingExtended()) {
				SetAlignState();
				return;
			}
			
			Vector3 dir = orbPos - player.GetPlayerPosition();
			dir.y = 0;
			// Factor is 0 at 2 units away and 1 at 0.6 or closer. At 1.3 units it is 0.5, so the
			// target sits 1 unit further from the player.
			float distanceFactor = Mathf.InverseLerp(2f, 0.6f, dir.magnitude);
			newPos = orbPos + dir.normalized * distanceFactor * 2f;
		}

		// Eases at rate 3 per second, so when the player leaves, the shield and sphere drift back
		// to the orb.
		Vector3 displayShieldPos = Vector3.Lerp(shield.transform.position, newPos, 3f * Time.deltaTime);
		shield.transform.position = displayShieldPos;
		powerSphere.position = displayShieldPos;
	}

	void SetAlignState() {
		shield.SetActive(false);
		particles.SetActive(true);
		// The player's horizontal velocity is added to any velocity the sphere still has.
		sphereVelocity += SunBossArenaHandler.Instance.player.GetVelocityHorizontal() * impactImpulseFactor;
		// Called while this sphere is still Idle, so it does not count itself; the +1 gives it the
		// next free slot.
		tailIndex = GetTailIndex();
		alignTimer = 0;
		state = State.Align;
	}

	void AlignState() {
		// Above speed 3 the sphere coasts and slows by friction. alignStart tracks it, so
		// alignment starts from where it stops, and alignTimer does not advance until then.
		if (sphereVelocity.magnitude >= 3f) {
			sphereVelocity += -sphereVelocity * sphereFriction * Time.deltaTime;
			Vector3 spherePos = powerSphere.position;
			spherePos += sphereVelocity * Time.deltaTime;
			powerSphere.position = spherePos;
			alignStart = spherePos;
			return;
		}

		SunBossPlayerMovement player = SunBossArenaHandler.Instance.player;

		alignTimer += Time.deltaTime;

		// At speed 13 with the default -0.3, the target moves 0.3 closer. With slot 2 and spacing
		// 2.5, the tail distance is 5 - 0.3 = 4.7.
		float velOffset = player.GetVelocity().magnitude / 13f * offsetAmount;
		
		Vector3 end = player.GetPositionAlongTail(tailIndex * distanceAlongTail + velOffset);
		
		float t = alignTimer / alignDuration;
		// The target moves from alignStart toward the moving tail point over alignDuration. The
		// sphere eases toward that target, and Follow takes over once t passes 1.
		Vector3 target = Vector3.Lerp(alignStart, end, t);
		
		powerSphere.position = Vector3.Lerp(powerSphere.position, target, 5f * Time.deltaTime);

		if (t > 1) {
			SetFollowState();
		}
	}

	void SetFollowState() {
		state = State.Follow;
	}

	void FollowState() {
		SunBossPlayerMovement player = SunBossArenaHandler.Instance.player;
		
		float velOffset = player.GetVelocity().magnitude / 13f * offsetAmount;

		Vector3 target = player.GetPositionAlongTail(tailIndex * distanceAlongTail + velOffset);
		powerSphere.position = Vector3.Lerp(powerSphere.position, target, 5f * Time.deltaTime);
	}

	public void SetCompleteTransitionState(Transform completeTargetSet) {
		completeTarget = completeTargetSet;
		alignStart = powerSphere.position;
		// Each tail slot waits a further 0.1 seconds, so the spheres leave in turn. While t is
		// negative, Lerp clamps to alignStart.
		completeTimer = tailIndex * -0.1f;
		state = State.CompleteTransition;
	}

	void CompleteTransitionState() {
		completeTimer += Time.deltaTime;
		float t = completeTimer / completeDuration;
		Vector3 end = completeTarget.position;
		Vector3 target = Vector3.Lerp(alignStart, end, t);
		target.y += completeHeightCurve.Evaluate(t);
		// Set directly rather than eased, so the sphere traces the arc exactly.
		powerSphere.position = target;
		if (t >= 1f) {
			SetCompleteState();
		}
	}

	void SetCompleteState() {
		state = State.Complete;
		
	}

	void CompleteState() {
		
	}

	void SetInactiveState() {
		state = State.Inactive;
	}

	void InactiveState() {
		
	}

	void Update() {
		// scaleTimer is reset in Setup, so each new setup grows the sphere from nothing.
		if (scaleTimer < 1f) {
			scaleTimer += Time.deltaTime;
			float t = scaleTimer / 1f;
			
			transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);
		}

		switch (state) {
			case State.Idle:
				IdleState();
				break;
			case State.Align:
				AlignState();
				break;
			case State.Follow:
				FollowState();
				break;
			case State.CompleteTransition:
				CompleteTransitionState();
				break;
			case State.Complete:
				CompleteState();
				break;
			case State.Inactive:
				InactiveState(); 
				break;
		}
	}

	/// <summary>
	/// distanceCurve turns the player's distance into a factor t. The orb's offset from its orbit
	/// target is turned about Y by orbit speed × t. If that target also orbits, its own position is
	/// first turned by half its speed × t.
	/// </summary>
	public Vector3 GetPredictedPosition(Vector3 playerPos, AnimationCurve distanceCurve) {
		Vector3 orbPos = transform.position;
		if (!orbitTarget) {
			return orbPos;
		}

		Vector3 targetPos = orbitTarget.transform.position;
		
		float distanceToOrb = Vector3.Distance(playerPos, orbPos);
		float t = distanceCurve.Evaluate(distanceToOrb);
		
		
		Vector3 orbitPositionOthers = targetPos;
		if (orbitObstacle) {
			Vector3 orbitOthersCenter = orbitObstacle.orbitTarget.transform.position;
			Vector3 obstacleOffset = orbitObstacle.transform.position - orbitOthersCenter;
			Vector3 rotatedObstacleOffset = Quaternion.AngleAxis(orbitObstacle.GetCurrentOrbitSpeed() * t * 0.5f, Vector3.up) * obstacleOffset;
			orbitPositionOthers = orbitOthersCenter + rotatedObstacleOffset;
		}
		
		float orbitSpeed = GetCurrentOrbitSpeed();
		Vector3 orbOffset = orbPos - targetPos;
		Vector3 rotatedOrbOffset = Quaternion.AngleAxis(orbitSpeed * t, Vector3.up) * orbOffset;
		Vector3 p = orbitPositionOthers + rotatedOrbOffset;
		
		return p;
	}

	/// <summary>
	/// Only carried spheres are dropped; idle or completing ones are left as they are.
	/// </summary>
	public void PlayerStartFalling() {
		if (state == State.Align || state == State.Follow) {
			SetInactiveState();
		}
	}

	public int GetTailIndex() {
		int index = 0;
		for (int i = 0, c = powerSpheres.Count; i < c; i++) {
			SunBossPlayerPickup sphere = powerSpheres[i];
			if (sphere.state == State.Align || sphere.state == State.Follow) {
				index++;
			}
		}

		// With two other spheres carried, this returns 3.
		return index + 1;
	}

	public State GetState() {
		return state;
	}

	void TriggerEnter(Collider coll) {
		// Only the player's collider changes playerInside, and OnDisable also clears it.
		if (coll != Globals.player.collider) {
			return;
		}
		
		playerInside = true;
	}

	void TriggerExit(Collider coll) {
		if (coll != Globals.player.collider) {
			return;
		}
		
		playerInside = false;
	}
}
