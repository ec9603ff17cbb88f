/*
 * Plays a one-time scripted sequence as a per-frame state machine once the player's collider
 * enters the trigger. It first dims the bullet orb's light and the camera exposure. It then moves
 * the player and sun orb into place and pulls three of the bullet orb's indicators out to target
 * points, with the matching orbs carried along. Next it shrinks the ancestor and those orbs away,
 * returns the player, forces a warp charge and waits for the Sun universe. Update advances the
 * shared stateTimer and dispatches to one Update* method, and LateUpdate then overrides orb and
 * indicator positions during the steal and warp states.
 */
using UnityEngine;

public class AncestorRoomLogicSun : MonoBehaviour {
	/// <summary>
	/// States only ever advance forward in declaration order; warpComplete has no case in Update,
	/// so the sequence stops there for good.
	/// </summary>
	private enum MyState {
		idle,
		movePlayerToCorner,
		stealOrbs,
		moveAncestorToOrbAndWarp,
		movePlayerBackToOrb,
		warpBackIn,
		warpComplete
	}

	private Material tranversiumOrbIndicatorMaterialInstance;
	private Material cloakOrbIndicatorMaterialInstance;
	private Material teleportOrbIndicatorMaterialInstance;
	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	private Universe spaceUniverse;
	public CollisionEvents trigger;
	
	public Transform playerInSpaceTransform;
	public AnimationCurve movePlayerCurve;

	private MyState myState;
	/// <summary>
	/// Seconds spent in the current state, read by each state's InverseLerp windows; a transition
	/// can set it negative (-2, -1) so the next state's windows begin that many seconds later.
	/// </summary>
	private float stateTimer;

	public GuidReference transversiumOrb_ref;
	public GuidReference cloakOrb_ref;
	public GuidReference teleportOrb_ref;
	public GuidReference sunOrb_ref;
	public GuidReference bulletOrb_ref;

	public WarpPedestal warpPedestal;

	public Transform sunOrbTargetPos;
	public Transform customCamTarget;

	private Orb transversiumOrb;
	private Orb cloakOrb;
	private Orb teleportOrb;
	private Orb sunOrb;

	public GameObject sunAncestorGameobject;
	public Transform sunAncestorMove0;
	public Transform sunAncestorMove1;
	public Transform sunAncestorMove2;
	public Transform sunAncestorMove3;

	public CameraBlendBoxTranslateFromPivot camPivot;

	public Transform transversiumOrbTarget;
	public Transform cloakOrbTarget;
	public Transform teleportOrbTarget;
	public AnimationCurve warpInScaleCurve;

	private Quaternion sunAncestorStartRot;
	private Vector3 sunAncestorStartPos;
	private Vector3 sunAncestorStartScale;

	private Vector3 sunOrbStartPos;
	private Vector3 playerPosAtStart;
	private Vector3 playerEulerStart;

	/// <summary>
	/// Set only by the trigger callback and never cleared, so once the player has entered, the idle
	/// fade keeps running until the sequence starts.
	/// </summary>
	private bool triggerHit;
	private Orb bulletOrb;

	private Renderer[] allSunAncestorRenderers;
	private Material ancestorMaterialInstance;

	private Vector3 transversiumIndicatorStartPos;
	private Vector3 cloakIndicatorStartPos;
	private Vector3 teleportIndicatorStartPos;

	/// <summary>
	/// Each flag latches on the first frame its indicator starts moving, fixing that indicator's
	/// start position; LateUpdate jitters an indicator only until its flag is set.
	/// </summary>
	private bool transversiumStealStarted;
	private bool cloakStealStarted;
	private bool teleportStealStarted;

	private bool fadeOutBulletOrbLight;
	private float fadeOutFrac;

	private Material originalSharedTransversiumIndicatorMaterial;
	private Material originalSharedCloakIndicatorMaterial;
	private Material originalSharedTeleportIndicatorMaterial;

	private Quaternion playerRotWhenMoveBackStart;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}


	private void Start () {

		spaceUniverse = Universe.GetUniverseInParent(gameObject);

		// Position is world space while rotation and scale are local;
		// UpdateMoveAncestorToOrbAndWarp interpolates away from these three values.
		sunAncestorStartPos = sunAncestorGameobject.transform.position;
		sunAncestorStartRot = sunAncestorGameobject.transform.localRotation;
		sunAncestorStartScale = sunAncestorGameobject.transform.localScale;

		transversiumOrb = transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
		cloakOrb = cloakOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
		teleportOrb = teleportOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
		sunOrb = sunOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
		bulletOrb = bulletOrb_ref.gameObject.GetComponentNoAlloc<Orb>();

		trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;

		// One material copy made from the first child renderer is shared by every child, so a
		// single SetFloat on _Diffuseness changes the whole ancestor; this needs at least one
		// renderer under the ancestor.
		allSunAncestorRenderers = sunAncestorGameobject.GetComponentsInChildren<Renderer>();

		ancestorMaterialInstance = new Material(allSunAncestorRenderers[0].sharedMaterial);

		for (int i=0; i<allSunAncestorRenderers.Length; ++i)
		{
			allSunAncestorRenderers[i].sharedMaterial = ancestorMaterialInstance;
		}
		ancestorMaterialInstance.SetFloat("_Diffuseness", 20);

		// The added modifier is registered with camPivot, and later states steer the camera only
		// by writing its externalZoom, externalOffset and postExposure.
		externalCameraBlendBoxModifier = gameObject.AddComponent< ExternalCameraBlendBoxModifier >();
		camPivot.AddExternalModifier(externalCameraBlendBoxModifier);
	}

	private void Trigger_OnTriggerEnterEvent(Collider coll)
	{
		// Only the player's own collider counts; any other collider entering is ignored.
		if (coll == Globals.player.collider)
			triggerHit = true;
	}
	
	private void UpdateIdle()
	{
		// Runs every frame after the trigger, even while a warp blocks the start below.
		// fadeOutFrac reaches 1 after one second, so the light scale goes 1 → 0.01 (0.505 at frac
		// 0.5), and postExposure moves toward -2 at 4 per second, taking 0.5 s from 0.
		if (triggerHit)
		{
			fadeOutBulletOrbLight = true;
			fadeOutFrac = Mathf.MoveTowards(fadeOutFrac, 1f, Time.deltaTime);

			bulletOrb.GetOrbVisuals().SetVolumeLightColorScaleInOrbSwitch(1f - 0.99f*fadeOutFrac);

			// Only indicators 0, 1 and 3 get material copies with their own _Density; index 2 is
			// left alone here and everywhere else in the sequence.
			originalSharedTransversiumIndicatorMaterial = bulletOrb.GetOrbGraphicsController().indicators[0].sharedMaterial;
			tranversiumOrbIndicatorMaterialInstance = new Material(originalSharedTransversiumIndicatorMaterial);
			
			bulletOrb.GetOrbGraphicsController().indicators[0].sharedMaterial = tranversiumOrbIndicatorMaterialInstance;
			tranversiumOrbIndicatorMaterialInstance.SetFloat("_Density", 1f);
			
			originalSharedCloakIndicatorMaterial = bulletOrb.GetOrbGraphicsController().indicators[1].sharedMaterial;
			cloakOrbIndicatorMaterialInstance = new Material(originalSharedCloakIndicatorMaterial);
			
			bulletOrb.GetOrbGraphicsController().indicators[1].sharedMaterial = cloakOrbIndicatorMaterialInstance;
			cloakOrbIndicatorMaterialInstance.SetFloat("_Density", 4f);
			
			originalSharedTeleportIndicatorMaterial = bulletOrb.GetOrbGraphicsController().indicators[3].sharedMaterial;
			teleportOrbIndicatorMaterialInstance = new Material(originalSharedTeleportIndicatorMaterial);

			bulletOrb.GetOrbGraphicsController().indicators[3].sharedMaterial = teleportOrbIndicatorMaterialInstance;
			teleportOrbIndicatorMaterialInstance.SetFloat("_Density", 1f);

			externalCameraBlendBoxModifier.postExposure = Mathf.MoveTowards(externalCameraBlendBoxModifier.postExposure, -2f, Time.deltaTime*4f);
		}

		// The sequence starts only when no warp is active; on that frame the fade block above has
		// already run once.
		if (triggerHit && !Globals.warpManager.IsWarpActive())
		{
			myState = MyState.movePlayerToCorner;
			stateTimer = 0;

			// These two values are the start points for the move into space and for the later
			// return in UpdateMovePlayerBackToOrb.
			playerPosAtStart = Globals.player.transform.position;
			playerEulerStart = Globals.player.playerAnimation.transform.localRotation.eulerAngles;

			// The player component is disabled and its rigidbody made kinematic so the transform
			// writes in the next states drive it directly; both are undone when
			// UpdateMovePlayerBackToOrb finishes.
			Globals.player.enabled = false;
			Globals.player.FreezePhysics();
			Globals.player.gameObject.GetComponentNoAlloc<Rigidbody>().isKinematic = true;

			customCamTarget.position = sunOrb.transform.position;
			Globals.cameraScript.SetCameraTarget(customCamTarget);

			warpPedestal.SetCustomCameraLogicEnabled(false);

			sunOrbStartPos = sunOrb.transform.position;
			// Each orb is given no transform to follow before this script starts positioning them
			// itself.
			sunOrb.SetTransformToFollow(null);
			transversiumOrb.SetTransformToFollow(null);
			cloakOrb.SetTransformToFollow(null);
			teleportOrb.SetTransformToFollow(null);
			
			// The three orb visuals start at quarter scale and grow back during stealOrbs.
			transversiumOrb.GetOrbVisuals().transform.localScale = Vector3.one * 0.25f;
			cloakOrb.GetOrbVisuals().transform.localScale = Vector3.one * 0.25f;
			teleportOrb.GetOrbVisuals().transform.localScale = Vector3.one * 0.25f;
		}
	}

	private void UpdateMovePlayerToCorner()
	{
		// Overlapping windows on the same timer: player moves over 0–3 s, sun orb over 0.5–9 s,
		// ancestor diffuseness and exposure over 3–7 s, camera over 3–9 s. At 6 s the camera frac
		// is SmoothStep(0.5) = 0.5, giving zoom 0.35 and offset 0.33 right.
		float frac = Mathf.InverseLerp(3f, 9f, stateTimer);
		frac = Mathf.SmoothStep(0, 1, frac);
		externalCameraBlendBoxModifier.externalZoom = frac * 0.7f;
		externalCameraBlendBoxModifier.externalOffset = frac * Vector3.right*0.66f;


		float fracMovePlayer = Mathf.InverseLerp(0f, 3, stateTimer);
		fracMovePlayer = movePlayerCurve.Evaluate(fracMovePlayer);
		Vector3 playerPos = Vector3.Lerp(playerPosAtStart, playerInSpaceTransform.position, fracMovePlayer);
		Globals.player.transform.position = playerPos;

		Vector3 playerEuler = playerEulerStart;
		// Blends from the start roll to -410 degrees, one full turn plus 50; at fracMovePlayer 1
		// the start z drops out completely.
		playerEuler.z = playerEulerStart.z*(1f - fracMovePlayer) - (360*fracMovePlayer) - (50*fracMovePlayer);
		Globals.player.playerAnimation.transform.localRotation = Quaternion.Euler(playerEuler);

		float moveOrbFrac = Mathf.InverseLerp(0.5f, 9f, stateTimer);
		moveOrbFrac = Mathf.SmoothStep(0, 1, moveOrbFrac);

		sunOrb.transform.position = Vector3.Lerp(sunOrbStartPos, sunOrbTargetPos.position, moveOrbFrac);

		float fracScaleAncestor = Mathf.InverseLerp(3, 7f, stateTimer);
		fracScaleAncestor = Mathf.SmoothStep(0, 1, fracScaleAncestor);
		
		// Diffuseness falls 20 → 1 while exposure rises -2 → 0 over the same window.
		ancestorMaterialInstance.SetFloat("_Diffuseness", Mathf.Lerp(20, 1f, fracScaleAncestor));

		externalCameraBlendBoxModifier.postExposure = Mathf.Lerp(-2f, 0f, fracScaleAncestor);

		// After 9 s the indicator system is switched off, and the timer is set to -2 so the first
		// steal window (0–2 s) opens two seconds after the switch.
		if (stateTimer > 9)
		{
			OrbsWithinOrbsIndicatorSystem.instance.enabled = false;
			myState = MyState.stealOrbs;
			stateTimer = -2;
		}
	}

	private void UpdateStealOrbs()
	{
		// Staggered, overlapping windows: indicator 0 over 0–2 s, indicator 1 over 1.75–4.75 s,
		// indicator 3 over 3.25–6.1 s.
		float orb0Frac = Mathf.InverseLerp(0f, 2f, stateTimer);
		orb0Frac = Mathf.SmoothStep(0, 1, orb0Frac);
		
		if (orb0Frac > 0f && !transversiumStealStarted)
		{
			transversiumStealStarted = true;
			transversiumIndicatorStartPos = bulletOrb.GetOrbGraphicsController().indicators[0].transform.position;
		}

		if (transversiumStealStarted)
		{
			// The lerp's start point itself drifts 20 units left as frac grows, so the indicator
			// swings out before landing. At frac 0.5 it is halfway between a point 10 left of its
			// start and the target; at frac 1 it is exactly on the target.
			bulletOrb.GetOrbGraphicsController().indicators[0].transform.position = Vector3.Lerp(transversiumIndicatorStartPos + Vector3.left*20f*orb0Frac, transversiumOrbTarget.position, orb0Frac);

			transversiumOrb.GetOrbVisuals().transform.localScale = Vector3.one * Mathf.Lerp(0.25f, 1f, Mathf.InverseLerp(0.025f, 0.55f, orb0Frac));
		}

		float orb1Frac = Mathf.InverseLerp(1.75f, 4.75f, stateTimer);
		orb1Frac = Mathf.SmoothStep(0, 1, orb1Frac);

		if (orb1Frac > 0f && !cloakStealStarted)
		{
			cloakStealStarted = true;
			cloakIndicatorStartPos = bulletOrb.GetOrbGraphicsController().indicators[1].transform.position;
		}

		if (cloakStealStarted)
		{
			bulletOrb.GetOrbGraphicsController().indicators[1].transform.position = Vector3.Lerp(cloakIndicatorStartPos + Vector3.up*16f*orb1Frac, cloakOrbTarget.position, orb1Frac);
			cloakOrb.GetOrbVisuals().transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, Mathf.InverseLerp(0.025f, 0.5f, orb1Frac));
		}
		
		float orb2Frac = Mathf.InverseLerp(3.25f, 6.1f, stateTimer);
		orb2Frac = Mathf.SmoothStep(0, 1, orb2Frac);
		
		if (orb2Frac > 0f && !teleportStealStarted)
		{
			teleportStealStarted = true;
			teleportIndicatorStartPos = bulletOrb.GetOrbGraphicsController().indicators[3].transform.position;
		}
		
		if (teleportStealStarted)
		{
			bulletOrb.GetOrbGraphicsController().indicators[3].transform.position = Vector3.Lerp(teleportIndicatorStartPos + Vector3.right*25f*orb2Frac, teleportOrbTarget.position, orb2Frac);
			teleportOrb.GetOrbVisuals().transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, Mathf.InverseLerp(0.025f, 0.5f, orb2Frac));
		}
		
		// The state ends when the last window completes at 6.1 s; the -1 reset delays the next
		// state's windows by one second.
		if (orb2Frac >= 1f)
		{
			myState = MyState.moveAncestorToOrbAndWarp;
			stateTimer = -1;
		}
	}

	/// <summary>
	/// LateUpdate runs after every Update, so the positions set here win for the frame. Indicators
	/// not yet stolen get a ±0.02 sideways jitter at their own frequencies (49, 69, 59). Each orb
	/// is then snapped onto its indicator, and the return keeps the block below from running.
	/// </summary>
	private void LateUpdate()
	{
		if (myState == MyState.stealOrbs)
		{
			if (!transversiumStealStarted)
			{
				bulletOrb.GetOrbGraphicsController().indicators[0].transform.position = bulletOrb.GetOrbGraphicsController().indicators[0].transform.position + new Vector3(Mathf.Sin(Time.time*49), 0f, 0f)*0.02f;
			}
			transversiumOrb.transform.position = bulletOrb.GetOrbGraphicsController().indicators[0].transform.position;
			
			if (!cloakStealStarted)
			{
				bulletOrb.GetOrbGraphicsController().indicators[1].transform.position = bulletOrb.GetOrbGraphicsController().indicators[1].transform.position + new Vector3(Mathf.Sin(-Time.time*69), 0f, 0f)*0.02f;
			}
			cloakOrb.transform.position = bulletOrb.GetOrbGraphicsController().indicators[1].transform.position;
			
			if (!teleportStealStarted)
			{
				bulletOrb.GetOrbGraphicsController().indicators[3].transform.position = bulletOrb.GetOrbGraphicsController().indicators[3].transform.position + new Vector3(Mathf.Sin(Time.time*59), 0f, 0f)*0.02f;
			}
			teleportOrb.transform.position = bulletOrb.GetOrbGraphicsController().indicators[3].transform.position;

			return;
		}
		// Holds the orbs at their targets and parks all three indicators at one spot 100 units
		// right of the transversium target.
		if (myState == MyState.moveAncestorToOrbAndWarp)
		{
			transversiumOrb.transform.position = transversiumOrbTarget.position;
			cloakOrb.transform.position = cloakOrbTarget.position;
			teleportOrb.transform.position = teleportOrbTarget.position;

			bulletOrb.GetOrbGraphicsController().indicators[0].transform.position = transversiumOrbTarget.position + Vector3.right*100;
			bulletOrb.GetOrbGraphicsController().indicators[1].transform.position = transversiumOrbTarget.position + Vector3.right*100;
			bulletOrb.GetOrbGraphicsController().indicators[3].transform.position = transversiumOrbTarget.position + Vector3.right*100;
		}
	}
	
	private void UpdateMoveAncestorToOrbAndWarp()
	{
		// Over 0–1.5 s the ancestor moves to a point one unit forward and 1.5 up from the sun orb
		// and turns to identity plus a yaw of 180·frac. The camera's offset returns to zero over
		// the same span.
		float tempFrac = Mathf.InverseLerp(0f, 1.5f, stateTimer);
		tempFrac = Mathf.SmoothStep(0, 1, tempFrac);
		externalCameraBlendBoxModifier.externalOffset = (1f - tempFrac) * Vector3.right*0.66f;

		sunAncestorGameobject.transform.position = Vector3.Lerp(sunAncestorStartPos, sunOrb.transform.position + Vector3.forward + Vector3.up*1.5f, tempFrac);

		Quaternion sunRotNow = Quaternion.Slerp(sunAncestorStartRot, Quaternion.identity, tempFrac);

		Vector3 sunEuler = sunRotNow.eulerAngles;
		sunEuler.y += 180f*tempFrac;

		sunRotNow = Quaternion.Euler(sunEuler);

		sunAncestorGameobject.transform.localRotation = sunRotNow;

		// Linear over 2.5–2.8 s, which is 3.5–3.8 s after entry because the timer started at -1;
		// at 2.65 s the ancestor and orb visuals are at half scale.
		float warpInFrac = Mathf.InverseLerp(2.5f, 2.8f, stateTimer);
		float curve = warpInScaleCurve.Evaluate(warpInFrac);
		sunAncestorGameobject.transform.localScale = sunAncestorStartScale * (1f - warpInFrac);

		transversiumOrb.GetOrbVisuals().transform.localScale = Vector3.one * (1f - warpInFrac);
		cloakOrb.GetOrbVisuals().transform.localScale = Vector3.one * (1f - warpInFrac);
		teleportOrb.GetOrbVisuals().transform.localScale = Vector3.one * (1f - warpInFrac);

		// Once everything has shrunk to zero, the ancestor and orbs are shifted 100 units left in
		// world space and the orb visuals are set back to full scale.
		if (warpInFrac >= 1f)
		{
			myState = MyState.movePlayerBackToOrb;
			stateTimer = 0f;

			playerRotWhenMoveBackStart = Globals.player.playerAnimation.transform.localRotation;

			sunAncestorGameobject.transform.Translate(Vector3.left*100f, Space.World);
			transversiumOrb.transform.Translate(Vector3.left*100f, Space.World);
			cloakOrb.transform.Translate(Vector3.left*100f, Space.World);
			teleportOrb.transform.Translate(Vector3.left*100f, Space.World);

			transversiumOrb.GetOrbVisuals().transform.localScale = Vector3.one;
			cloakOrb.GetOrbVisuals().transform.localScale = Vector3.one;
			teleportOrb.GetOrbVisuals().transform.localScale = Vector3.one;
		}
	}

	private void UpdateMovePlayerBackToOrb()
	{
		// Both fractions share a 0–3.75 s window, but the sun orb eases with SmoothStep while the
		// player follows movePlayerCurve.
		float tempFrac = Mathf.InverseLerp(0f, 3.75f, stateTimer);
		tempFrac = Mathf.SmoothStep(0, 1, tempFrac);

		sunOrb.transform.position = Vector3.Lerp(sunOrbTargetPos.position, sunOrbStartPos, tempFrac);

		float moveFrac = Mathf.InverseLerp(0f, 3.75f, stateTimer);
		moveFrac = movePlayerCurve.Evaluate(moveFrac);
		
		// The player lands 2 units left and 1.5 back from where the sequence started, not on the
		// exact start point.
		Vector3 playerResetPos = playerPosAtStart + Vector3.left*2 + Vector3.back*1.5f;
		Vector3 playerPos = Vector3.Lerp(playerInSpaceTransform.position, playerResetPos, moveFrac);
		
		Globals.player.transform.position = playerPos;

		Globals.player.playerAnimation.transform.localRotation = Quaternion.Slerp(playerRotWhenMoveBackStart, Quaternion.identity, moveFrac);

		customCamTarget.position = Vector3.Lerp(sunOrbStartPos, playerResetPos, moveFrac);
		externalCameraBlendBoxModifier.externalOffset = Vector3.forward*5*moveFrac;

		// Exit depends on movePlayerCurve reaching 1 at its end. Control and physics return to the
		// player, the pedestal's warp is force-charged and the camera target is cleared.
		if (moveFrac >= 1)
		{
			Globals.player.enabled = true;
			Globals.player.gameObject.GetComponentNoAlloc<Rigidbody>().isKinematic = false;
			warpPedestal.ForceChargeWarp();
			Globals.cameraScript.SetCameraTarget(null);
			myState = MyState.warpBackIn;
		}
	}

	private void UpdateWarpBackIn()
	{
		// Waits out the warp-in, then polls each frame until the current universe exists, is not a
		// hub and is Sun-typed. Only then is the indicator system, disabled after
		// movePlayerToCorner, switched back on.
		if (Globals.warpManager.IsWarpINActive())
			return;

		Universe curUniverse = Globals.warpManager.GetCurrentUniverse();
		if (curUniverse &&
		    !curUniverse.isHUBUniverse &&
		    curUniverse.type == OrbAbility.OrbAbilityTypes.Sun)
		{
			OrbsWithinOrbsIndicatorSystem.instance.enabled = true;
			myState = MyState.warpComplete;
		}
	}

	private void Update () {

		// The timer advances before dispatch, so a state's first frame already sees one deltaTime
		// past its reset value.
		stateTimer += Time.deltaTime;

		switch(myState)
		{
		case MyState.idle:
			UpdateIdle();
			break;
		case MyState.movePlayerToCorner:
			UpdateMovePlayerToCorner();
			break;
		case MyState.stealOrbs:
			UpdateStealOrbs();
			break;
		case MyState.moveAncestorToOrbAndWarp:
			UpdateMoveAncestorToOrbAndWarp();
			break;
		case MyState.movePlayerBackToOrb:
			UpdateMovePlayerBackToOrb();
			break;
		case MyState.warpBackIn:
			UpdateWarpBackIn();
			break;
		}
	}
}
