/*
 * Runs a one-shot intro sequence as a per-frame state machine: the player touching the trigger
 * while Idle freezes them and steps through Stuck, StealOrbs, Appear, Leave and Release to
 * Finished. Update dispatches on state, each Set...State method except SetFinishedState resets the
 * shared stateTimer, and each state calls the next setter when its time is up. In StealOrbs three
 * indicators from the bullet orb fly in turn to target transforms, carrying the cloak,
 * transversium and teleport orbs, while LateUpdate shakes those not yet moving; the orbs are then
 * attached to containers, the boss approaches and rises away, and the player is released.
 */
using UnityEngine;

public class SunBossAwakeLogic : MonoBehaviour
{
	public GameObject tentacleHolder;
	public CollisionEvents awakeTrigger;

	/// <summary>
	/// Seconds the player is held in Stuck before the orb steal begins.
	/// </summary>
	[Space]
	public float stuckDuration = 1f;
	[Space]
	public float awakeDuration = 5f;
	/// <summary>
	/// In Appear the boss holds its rest pose for bossAppearDelay seconds, then travels over
	/// awakeDuration; the eyes start opening once the state timer passes openEyesTime.
	/// </summary>
	[Space]
	public float bossAppearDelay = 2.5f;
	public float openEyesTime = 0.25f;

	/// <summary>
	/// Seconds the indicators shake at the start of StealOrbs before the first one, transversium,
	/// starts to fly.
	/// </summary>
	[Space]
	public float orbIndicatorShakeDuration = 2f;

	/// <summary>
	/// Leave waits leaveDelay seconds, then raises the boss over leaveDuration.
	/// </summary>
	[Space]
	public float leaveDelay = 2f;
	public float leaveDuration = 4f;

	[Space]
	public Transform cloakOrbTarget;
	public Transform transversiumOrbTarget;
	public Transform teleportOrbTarget;

	[Space]
	public GuidReference cloakOrb_ref;
	public GuidReference transversiumOrb_ref;
	public GuidReference teleportOrb_ref;
	public GuidReference bulletOrb_ref;
	public GuidReference jumpButton_ref;

	[Space]
	public OrbContainer orbContainerTransversium;
	public OrbContainer orbContainerCloak;
	public OrbContainer orbContainerTeleport;

	[Space]
	public Transform introBoss;
	public Transform introBossRestPos;
	public Transform introBossApproachPos;
	public Transform[] eyes;
	public AnimationCurve awakeCurve;
	public AnimationCurve leaveCurve;

	/// <summary>
	/// Orb components cached in Start from the GUID references.
	/// </summary>
	Orb cloakOrb;
	Orb transversiumOrb;
	Orb teleportOrb;
	Orb bulletOrb;

	/// <summary>
	/// Indicator transforms taken from the bullet orb's graphics controller in StartAwakeSequence;
	/// during the steal each orb is moved along with its matching indicator.
	/// </summary>
	Transform cloakIndicator;
	Transform transversiumIndicator;
	Transform teleportIndicator;

	/// <summary>
	/// Point-light intensities saved before the steal so StealOrbs can fade each orb light from
	/// zero back up to its own value.
	/// </summary>
	float cloakLightStart;
	float transversiumLightStart;
	float teleportLightStart;

	/// <summary>
	/// Indicator positions captured at the moment each flight starts; the flight arc is computed
	/// from these, not from the live position.
	/// </summary>
	Vector3 cloakIndicatorStartPos;
	Vector3 transversiumIndicatorStartPos;
	Vector3 teleportIndicatorStartPos;

	/// <summary>
	/// Latch when each flight window opens; they also stop the LateUpdate shake for that indicator.
	/// </summary>
	bool cloakStealStarted;
	bool transversiumStealStarted;
	bool teleportStealStarted;

	/// <summary>
	/// Seconds spent in the current state.
	/// </summary>
	float stateTimer;

	/// <summary>
	/// Finished has no case in Update, so the component does nothing once the sequence ends.
	/// </summary>
	private enum State
	{
		Idle,
		Appear,
		Stuck,
		StealOrbs,
		Leave,
		Release,
		Finished,
	}

	private State state;

	void Start()
	{
		// Subscribed once; AwakeTriggerEnter filters for the player and the Idle state.
		awakeTrigger.OnTriggerEnterEvent += AwakeTriggerEnter;
		transversiumOrb = transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
		cloakOrb = cloakOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
		teleportOrb = teleportOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
		bulletOrb = bulletOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
		
		// Eyes are collapsed to zero height and depth so AppearState can scale them open.
		for (int i = 0, iLen = eyes.Length; i < iLen; i++)
		{
			eyes[i].transform.localScale = new Vector3(1, 0, 0);
		}

		introBoss.SetPositionAndRotation(introBossRestPos.position, introBossRestPos.rotation);

		// Tentacles and jump button stay hidden until StartAwakeSequence and ReleaseState show
		// them.
		tentacleHolder.SetActive(false);
		if (jumpButton_ref.gameObject) jumpButton_ref.gameObject.SetActive(false);
		state = State.Idle;


	}

	void IdleState() { }

	private void SetStuckState()
	{
		stateTimer = 0f;
		state = State.Stuck;
	}

	private void StuckState()
	{
		stateTimer += Time.deltaTime;

		if (stateTimer > stuckDuration)
		{
			SetStealOrbsState();
		}
	}

	/// <summary>
	/// Prepares all three orbs for the steal: clears each follow target, shrinks the visuals to
	/// 0.25, zeroes the lights so the flights can fade them in, and turns off the orbs-within-orbs
	/// indicator updates until AttachOrbs turns them back on.
	/// </summary>
	private void SetStealOrbsState()
	{
		cloakOrb.SetTransformToFollow(null);
		cloakOrb.GetOrbVisuals().transform.localScale = Vector3.one * 0.25f;
		cloakOrb.GetOrbVisuals().SetVolumeLightFadeOutScale(1f);
		cloakOrb.GetOrbVisuals().cookieLightDown.intensity = 0f;
		cloakOrb.pointLight.intensity = 0f;
		cloakOrb.GetOrbGraphicsController().updateIndicatorsInOtherOrbs = false;

		transversiumOrb.SetTransformToFollow(null);
		transversiumOrb.GetOrbVisuals().transform.localScale = Vector3.one * 0.25f;
		transversiumOrb.GetOrbVisuals().SetVolumeLightFadeOutScale(1f);
		transversiumOrb.GetOrbVisuals().cookieLightDown.intensity = 0f;
		transversiumOrb.pointLight.intensity = 0f;
		transversiumOrb.GetOrbGraphicsController().updateIndicatorsInOtherOrbs = false;

		teleportOrb.SetTransformToFollow(null);
		teleportOrb.GetOrbVisuals().transform.localScale = Vector3.one * 0.25f;
		teleportOrb.GetOrbVisuals().SetVolumeLightFadeOutScale(1f);
		teleportOrb.GetOrbVisuals().cookieLightDown.intensity = 0f;
		teleportOrb.pointLight.intensity = 0f;
		teleportOrb.GetOrbGraphicsController().updateIndicatorsInOtherOrbs = false;

		OrbsWithinOrbsIndicatorSystem.instance.enabled = false;

		stateTimer = 0f;
		state = State.StealOrbs;
	}

	private void StealOrbs()
	{
		stateTimer += Time.deltaTime;

		// Each orb has its own window on the state timer, eased by SmoothStep; with the default
		// shake of 2 s, transversium flies from 2 to 4 s, cloak from 3.75 to 6.75 s and teleport
		// from 5.25 to 8.1 s, so the flights overlap.
		float t1 = Mathf.InverseLerp(orbIndicatorShakeDuration, orbIndicatorShakeDuration + 2f, stateTimer);
		t1 = Mathf.SmoothStep(0f, 1f, t1);
		// t1 turns positive only after the window opens, so the start position is taken right when
		// this indicator's shake ends.
		if (t1 > 0f && !transversiumStealStarted)
		{
			transversiumStealStarted = true;
			transversiumIndicatorStartPos = transversiumIndicator.position;
		}

		if (transversiumStealStarted)
		{
			// Lerping from a start that drifts left by 20*t toward the target gives a sideways
			// bulge: the offset weight (1-t)*20t is 0 at both ends and peaks at 5 units when t is
			// 0.5, and at t 1 the point sits exactly on the target.
			Vector3 pos = Vector3.Lerp(transversiumIndicatorStartPos + Vector3.left * 20 * t1, transversiumOrbTarget.position, t1);
			transversiumIndicator.position = pos;
			transversiumOrb.transform.transform.position = pos;
			// The orb grows from 0.25 to full size over t 0.025 to 0.55 while the indicator
			// shrinks from 0.4 to 0 over t 0.4 to 0.9, so the orb takes the indicator's place.
			transversiumOrb.GetOrbVisuals().transform.localScale = Vector3.one * Mathf.Lerp(0.25f, 1f, Mathf.InverseLerp(0.025f, 0.55f, t1));
			transversiumIndicator.localScale = Vector3.one * Mathf.Lerp(0.4f, 0f, Mathf.InverseLerp(0.4f, 0.9f, t1));

			// Over the first half of the flight the volume light fades out, the downward cookie
			// light rises to 1 and the point light returns to the intensity saved in
			// StartAwakeSequence.
			float fade = Mathf.InverseLerp(0f, 0.5f, t1);
			transversiumOrb.GetOrbVisuals().SetVolumeLightFadeOutScale(1f - fade);
			transversiumOrb.GetOrbVisuals().cookieLightDown.intensity = fade;
			transversiumOrb.pointLight.intensity = Mathf.Lerp(0f, transversiumLightStart, fade);
		}
		

		float t2 = Mathf.InverseLerp(orbIndicatorShakeDuration + 1.75f, orbIndicatorShakeDuration + 4.75f, stateTimer);
		t2 = Mathf.SmoothStep(0f, 1f, t2);
		if (t2 > 0f && !cloakStealStarted)
		{
			cloakStealStarted = true;
			cloakIndicatorStartPos = cloakIndicator.position;
		}

		if (cloakStealStarted)
		{
			// Same arc as transversium but bulging upward by 16 units; the cloak orb starts at 0.3
			// scale here, so it steps from the 0.25 set in SetStealOrbsState as its flight begins.
			Vector3 pos = Vector3.Lerp(cloakIndicatorStartPos + Vector3.up * 16 * t2, cloakOrbTarget.position, t2);
			cloakIndicator.transform.position = pos;
			cloakOrb.transform.position = pos;
			cloakOrb.GetOrbVisuals().transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, Mathf.InverseLerp(0.025f, 0.5f, t2));
			cloakIndicator.localScale = Vector3.one * Mathf.Lerp(0.4f, 0f, Mathf.InverseLerp(0.4f, 0.9f, t2));

			float fade = Mathf.InverseLerp(0f, 0.5f, t2);
			cloakOrb.GetOrbVisuals().SetVolumeLightFadeOutScale(1f - fade);
			cloakOrb.GetOrbVisuals().cookieLightDown.intensity = fade;
			cloakOrb.pointLight.intensity = Mathf.Lerp(0f, cloakLightStart, fade);
		}

		

		float t3 = Mathf.InverseLerp(orbIndicatorShakeDuration + 3.25f, orbIndicatorShakeDuration + 6.1f, stateTimer);
		t3 = Mathf.SmoothStep(0f, 1f, t3);
		if (t3 > 0f && !teleportStealStarted)
		{
			teleportStealStarted = true;
			teleportIndicatorStartPos = teleportIndicator.position;
		}
		

		if (teleportStealStarted)
		{

			// Teleport bulges right by 25 units, peaking at 6.25 units at t 0.5.
			Vector3 pos = Vector3.Lerp(teleportIndicatorStartPos + Vector3.right * 25f * t3, teleportOrbTarget.position, t3);
			teleportIndicator.position = pos;
			teleportOrb.transform.position = pos;
			teleportOrb.GetOrbVisuals().transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, Mathf.InverseLerp(0.025f, 0.5f, t3));
			teleportIndicator.localScale = Vector3.one * Mathf.Lerp(0.4f, 0f, Mathf.InverseLerp(0.4f, 0.9f, t3));

			float fade = Mathf.InverseLerp(0f, 0.5f, t3);
			teleportOrb.GetOrbVisuals().SetVolumeLightFadeOutScale(1f - fade);
			teleportOrb.GetOrbVisuals().cookieLightDown.intensity = fade;
			teleportOrb.pointLight.intensity = Mathf.Lerp(0f, teleportLightStart, fade);
		}

		// Teleport's window ends last, so t3 reaching 1 means all three flights are done; the orbs
		// are attached and Appear begins with a fresh timer.
		if (t3 >= 1f)
		{
			AttachOrbs();
			SetAppearState();
		}
	}

	private void SetAppearState()
	{
		stateTimer = 0f;
		state = State.Appear;
	}

	private void AppearState()
	{
		stateTimer += Time.deltaTime;

		// With the defaults of 2.5 s delay and 5 s duration, t is negative for the first 2.5 s,
		// reaches 0.5 at 5 s and 1 at 7.5 s, which ends the state; the curve maps t to the blend
		// between the rest and approach poses.
		float t = (stateTimer - bossAppearDelay) / awakeDuration;
		float animT = awakeCurve.Evaluate(t);

		introBoss.position = Vector3.Lerp(introBossRestPos.position, introBossApproachPos.position, animT);
		introBoss.rotation = Quaternion.Slerp(introBossRestPos.rotation, introBossApproachPos.rotation, animT);

		if (stateTimer > openEyesTime)
		{
			for (int i = 0, iLen = eyes.Length; i < iLen; i++)
			{
				Transform eye = eyes[i].transform;
				// Moves each eye a fraction 0.5*deltaTime of the way to full scale every frame, an
				// ease that slows near 1 and depends on frame rate; at 60 fps each frame closes
				// about 0.8 percent of the gap.
				eye.transform.localScale = Vector3.Lerp(eye.transform.localScale, Vector3.one, 0.5f * Time.deltaTime);
			}
		}

		if (t >= 1f)
		{
			SetLeaveState();
		}
	}

	private void SetLeaveState()
	{
		stateTimer = 0f;
		state = State.Leave;
	}

	private void LeaveState()
	{
		stateTimer += Time.deltaTime;

		float t = (stateTimer - leaveDelay) / leaveDuration;
		float animT = leaveCurve.Evaluate(t);

		// LerpUnclamped lets leaveCurve values outside 0 to 1 place the boss below the approach
		// point or beyond 50 units above it.
		introBoss.position = Vector3.LerpUnclamped(introBossApproachPos.position, introBossApproachPos.position + Vector3.up * 50f, animT);

		if (t >= 1f)
		{
			SetReleaseState();
		}
	}

	private void SetReleaseState()
	{
		stateTimer = 0f;
		state = State.Release;
	}

	private void ReleaseState()
	{
		stateTimer += Time.deltaTime;

		// After one second the freeze, physics freeze and kinematic body set in StartAwakeSequence
		// are undone.
		if (stateTimer > 1f)
		{
			Globals.player.UnFreeze();
			Globals.player.UnFreezePhysics();
			Globals.player.gameObject.GetComponentNoAlloc<Rigidbody>().isKinematic = false;
			tentacleHolder.SetActive(false);
			if (jumpButton_ref.gameObject) jumpButton_ref.gameObject.SetActive(true);

			SetFinishedState();
		}
	}

	private void SetFinishedState()
	{
		state = State.Finished;
	}

	private void Update()
	{
		switch (state)
		{
			case State.Idle: IdleState(); break;
			case State.Appear: AppearState(); break;
			case State.Stuck: StuckState(); break;
			case State.StealOrbs: StealOrbs(); break;
			case State.Leave: LeaveState(); break;
			case State.Release: ReleaseState(); break;
		}
	}

	private void LateUpdate()
	{
		 // Runs after Update, so an indicator whose flag latched this frame is no longer shaken;
		 // the others move along x at a sine velocity of amplitude 1.2 units per second, each at
		 // its own frequency.
		 if (state == State.StealOrbs)
		{
			if (!transversiumStealStarted) transversiumIndicator.position += new Vector3(Mathf.Sin(Time.time * 49f), 0, 0) * 1.2f * Time.deltaTime;
			if (!cloakStealStarted) cloakIndicator.position += new Vector3(Mathf.Sin(-Time.time * 69f), 0, 0) * 1.2f * Time.deltaTime;
			if (!teleportStealStarted) teleportIndicator.position += new Vector3(Mathf.Sin(Time.time * 59f), 0, 0) * 1.2f * Time.deltaTime;
		}
	}

	private void AwakeTriggerEnter(Collider coll)
	{
		// Only fires from Idle, and nothing sets Idle again after Start, so the sequence plays
		// once.
		if (coll == Globals.player.collider && state == State.Idle)
		{
			StartAwakeSequence();
		}
	}

	private void StartAwakeSequence()
	{
		// Indicator slots 1, 0 and 3 of the bullet orb serve cloak, transversium and teleport;
		// they are read here because StealOrbs and LateUpdate use these fields from the next state
		// on.
		cloakIndicator = bulletOrb.GetOrbGraphicsController().indicators[1].transform;
		transversiumIndicator = bulletOrb.GetOrbGraphicsController().indicators[0].transform;
		teleportIndicator = bulletOrb.GetOrbGraphicsController().indicators[3].transform;

		// Saved before SetStealOrbsState zeroes the lights.
		cloakLightStart = cloakOrb.pointLight.intensity;
		transversiumLightStart = transversiumOrb.pointLight.intensity;
		teleportLightStart = teleportOrb.pointLight.intensity;


		Globals.player.Freeze();
		Globals.player.FreezePhysics();
		Globals.player.gameObject.GetComponentNoAlloc<Rigidbody>().isKinematic = true;
		// Tentacles are moved to the player before being shown.
		tentacleHolder.transform.position = Globals.player.transform.position;
		tentacleHolder.SetActive(true);
		SetStuckState();			
	}

	/// <summary>
	/// Hands each orb to its container and makes it follow its target, re-enables the indicator
	/// updates switched off in SetStealOrbsState, and restores the indicators to 0.4 scale after
	/// the flights shrank them to 0.
	/// </summary>
	private void AttachOrbs()
	{
		orbContainerCloak.AttachOrb(cloakOrb);
		cloakOrb.SetTransformToFollow(cloakOrbTarget);
		

		orbContainerTransversium.AttachOrb(transversiumOrb);
		transversiumOrb.SetTransformToFollow(transversiumOrbTarget);

		orbContainerTeleport.AttachOrb(teleportOrb);
		teleportOrb.SetTransformToFollow(teleportOrbTarget);

		OrbsWithinOrbsIndicatorSystem.instance.enabled = true;
		cloakOrb.GetOrbGraphicsController().updateIndicatorsInOtherOrbs = true;
		transversiumOrb.GetOrbGraphicsController().updateIndicatorsInOtherOrbs = true;
		teleportOrb.GetOrbGraphicsController().updateIndicatorsInOtherOrbs = true;

		cloakIndicator.localScale = Vector3.one * 0.4f;
		transversiumIndicator.localScale = Vector3.one * 0.4f;
		teleportIndicator.localScale = Vector3.one * 0.4f;
	}
}
