/*
 * Runs a one-shot crane sequence from LateUpdate as a five-state machine. While idle, it allows
 * pickup only when the player has stood on ground inside the trigger for more than 0.2 s. After
 * pickup it slides the player onto the orb, then freezes them and raises springTargetStatic along
 * pullUpCurve while the orb tracks springTargetDynamic and the player stays pinned to it. Letting
 * go near the top closes the iris door, and the crane rotates once the pull ends. SetLoad_Finished
 * jumps straight to the final pose and disables the component.
 */
using UnityEngine;

public class PullCrane : MonoBehaviour
{
	public Transform		craneBody;
	public AnimationCurve 	craneRotCurve;
	
	public LineRenderer		lineRenderer;
	public Transform		lineAttachPos;
	
	public Orb				pullOrb;
	public Transform		playerAttachTransform;
	public Transform		upTransform;
	public Rigidbody		springTargetDynamic;
	public Rigidbody		springTargetStatic;
	
	public AnimationCurve	pullUpCurve;
	public MovingGround		movingGround;
	public IrisDoorBehavior	irisDoor;
	public OrbContainer		orbContainer;
	
	
	
	[Space] public UniverseEvent evtStartPull;
	public UniverseEvent evtReachTop;
	public UniverseEvent evtLetGo;
	
	[Space] public AudioSourceController audLiftTexture2D;
	public AudioSourceController audPlayerLand;
	public AudioSourceController audCraneRotate;
	public AudioSourceController audMetalOrbWind;
	
	[Space] public CollisionEvents	enableTrigger;
	[Space] public RumbleSettings rumblePlayerLand;
	public RumbleSettings rumbleGoingUp;
	
	public float			craneRotAngle = 50f;
	public float			craneRotTime = 2f;
	public float			pullUpTime = 3f;
	[Space] public float	movingGroundVelocityScale = 3f;

	/// <summary>
	/// Set once, on the first frame in letGo with a ground collider, so the landing sound, rumble
	/// and animation fire only once.
	/// </summary>
	bool hasLanded = false;
	float hasLandedTimer = 0f;
	
	enum MyState
	{
		idleDown,
		orbGrabbed,
		orbPull,
		letGo,
		complete,
	};

	MyState myState = MyState.idleDown;
	float orbGrabbedTimer = 0f;
	bool insideTrigger = false;
	float orbPullTimer = 0f;
	Vector3 staticOrbStartPos;
	Vector3 craneBodyStartEuler;
	bool irisDoorClosed = false;
	float rotateCraneTimer = 0f;
	
	Vector3 playerStartSlidePos;
	bool slideStarted = false;
	bool unfrozenAfterPlayerDropped = false;
	bool hasMoved = false;
	
	/// <summary>
	/// Blend from the player's slide start position (0) to fully attached to the orb (1); reaching
	/// 1 is what triggers StartOrbPull.
	/// </summary>
	float	lockToOrbFrac = 0.0f;
	/// <summary>
	/// Continuous seconds the player has had a ground collider; reset to 0 on any airborne frame,
	/// so brief contacts while jumping do not enable pickup.
	/// </summary>
	float timeOnGround;
	
	void Start()
	{
		myState = MyState.idleDown;
		
		enableTrigger.OnTriggerEnterEvent += OnEnableTrigger;
		enableTrigger.OnTriggerExitEvent += OnEnableTriggerExit;
		
		// Pickup stays blocked from the first frame; LateUpdate reopens it only under the trigger
		// and ground-time conditions.
		orbContainer.disablePickUp = true;
	}
	
	void GrabOrb()
	{
		myState = MyState.orbGrabbed;
		orbGrabbedTimer = 0f;
	}
	
	void OnEnableTrigger(Collider coll)
	{
		if(Globals.player.collider == coll)
			insideTrigger = true;
	}
	
	void OnEnableTriggerExit(Collider coll)
	{
		if(Globals.player.collider == coll)
			insideTrigger = false;
	}
	
	void StartOrbPull()
	{
		myState = MyState.orbPull;
		orbPullTimer = 0f;
		
		Globals.player.Freeze();
		Globals.player.FreezePhysics();
		Globals.player.playerAnimation.SetCutScenePullCrane_Begin();
		
		// Both spring bodies are moved onto the orb before the pull so the spring starts at rest
		// and the orb does not jump when it begins following springTargetDynamic.
		springTargetStatic.transform.position = pullOrb.transform.position;
		springTargetDynamic.transform.position = pullOrb.transform.position;
		
		pullOrb.SetTransformToFollow(null);
		
		staticOrbStartPos = pullOrb.transform.position;
		craneBodyStartEuler = craneBody.localRotation.eulerAngles;
		
		RumbleManager.Rumble(rumbleGoingUp, gameObject, false);

		UniverseEvent.Trigger(evtStartPull, this, "evtStartPull");
	}
	
	void LateUpdate()
	{
		if(myState == MyState.idleDown)
		{
			if(Globals.player.GetCurrentGroundCollider())
				timeOnGround += Time.deltaTime;
			else
				timeOnGround = 0.0f;
				
			if(insideTrigger && timeOnGround > 0.2f)
			{
				orbContainer.disablePickUp = false;
			}
			else
			{
				orbContainer.disablePickUp = true;
			}
				
			if(Globals.player.GetCarriedOrb() == pullOrb)
			{
				GrabOrb();
				Globals.player.Freeze();
				
				
				Audio.Play(audLiftTexture2D, this);
			}
		}
		else if(myState == MyState.orbGrabbed)
		{
			orbGrabbedTimer += Time.deltaTime;
			
			// Horizontal offset from the player's carry point to the orb, turned into ground
			// velocity that drags the player toward the orb; e.g. at orbGrabbedTimer 0.5 the
			// multiplier is 3 * 2 * 0.8 = 4.8 times the offset.
			Vector3 vel = springTargetStatic.transform.position - Globals.player.orbCarryTransform.position;
			vel.y = 0f;
			movingGround.velocity = vel * movingGroundVelocityScale * (1f + orbGrabbedTimer*2f) * 0.8f;
			
			// Cleared every frame so the orb is not attached to the player's carry transform and
			// stays where the springs put it.
			pullOrb.SetTransformToFollow(null);
			
			if(orbGrabbedTimer > 0.2f)
			{
				if(!slideStarted)
				{
					slideStarted = true;
					Globals.player.Freeze();
					
					playerStartSlidePos = Globals.player.transform.position;
				}
				
				// The attach blend only advances once the carry animation reports the orb fully
				// held, taking at least 0.2 s at rate 5.
				if(Globals.player.IsOrbFullyCarried())
					lockToOrbFrac = Mathf.MoveTowards(lockToOrbFrac, 1f, Time.deltaTime * 5f);

				Vector3 animOrbPos = Globals.player.playerAnimation.playerAnimateAttachToOrbPos.position;
				Vector3 playerOrbOffset = Globals.player.transform.position - animOrbPos;
				
				// The target is the orb position plus the player-to-hand offset, so the animated
				// hand ends on the orb rather than the player's pivot.
				Globals.player.transform.position = Vector3.Lerp(playerStartSlidePos, pullOrb.transform.position + playerOrbOffset, lockToOrbFrac);

				Debug.DrawLine(pullOrb.transform.position, pullOrb.transform.position + playerOrbOffset);
			}
			
			if(lockToOrbFrac >= 1f)
			{
				StartOrbPull();
			}
		}
		else if(myState == MyState.orbPull)
		{
			orbPullTimer += Time.deltaTime;
			pullOrb.SetTransformToFollow(null);
			pullOrb.transform.position = springTargetDynamic.transform.position;
			
			// Normalised pull time before shaping; e.g. pullUpTime 3 and orbPullTimer 1.5 give
			// 0.5, then pullUpCurve remaps it.
			float pullFrac = Mathf.InverseLerp(0f, pullUpTime, orbPullTimer);
			pullFrac = pullUpCurve.Evaluate(pullFrac);
			
			Vector3 staticPos = Vector3.Lerp(staticOrbStartPos, upTransform.position, pullFrac);
			springTargetStatic.transform.position = staticPos;
			
			Vector3 animOrbPos = Globals.player.playerAnimation.playerAnimateAttachToOrbPos.position;
			Vector3 playerOrbOffset = Globals.player.transform.position - animOrbPos;
			Globals.player.transform.position = pullOrb.transform.position + playerOrbOffset;
			
			// Only vertical distance counts. At 3 units the door closes and evtReachTop fires
			// once; at 1.5 units put-down is allowed.
			float distToTop = Mathf.Abs(upTransform.position.y - pullOrb.transform.position.y);
			if(distToTop < 3f && !irisDoorClosed)
			{
				irisDoorClosed = true;
				irisDoor.Close();
				
				UniverseEvent.Trigger(evtReachTop, this, "evtReachTop");
			}
			
			if(distToTop < 1.5f && orbContainer.disablePutDown)
			{
				orbContainer.disablePutDown = false;
				orbContainer.disablePickUp = true;
			}
			
			// Release is only accepted after the door has closed; before that, the player dropping
			// the orb leaves the state unchanged.
			if(irisDoorClosed && Globals.player.GetCarriedOrb() == null)
			{
				myState = MyState.letGo;
				Globals.player.playerAnimation.SetCutScenePullCrane_Release();
				Globals.player.UnFreezePhysics();
			
				Audio.Play(audCraneRotate, this);
				Audio.Play(audMetalOrbWind, this);
				
				UniverseEvent.Trigger(evtLetGo, this, "evtLetGo");
				
				Globals.player.SetPlayerIsJumping(true);
			}
		}
		else if(myState == MyState.letGo)
		{
			// The timer keeps running in letGo so the static target continues along the same curve
			// to upTransform after release.
			orbPullTimer += Time.deltaTime;
			pullOrb.SetTransformToFollow(null);
			pullOrb.transform.position = springTargetDynamic.transform.position;
			
			if(!hasLanded && Globals.player.GetCurrentGroundCollider() != null)
			{
				Audio.Play(audPlayerLand, this);
				RumbleManager.Rumble(rumblePlayerLand, gameObject, false);
				
				hasLanded = true;
				
				Globals.player.playerAnimation.SetCutScenePullCrane_Land();
				
				Globals.player.SetPlayerIsJumping(false);
			}
			
			if(hasLanded)
				hasLandedTimer += Time.deltaTime;
			
			// Unfreezes once, 0.35 s after landing, and only if the player is still frozen.
			if(hasLanded && !unfrozenAfterPlayerDropped && Globals.player.IsFrozen() && hasLandedTimer > 0.35f)
			{
				unfrozenAfterPlayerDropped = true;
				Globals.player.UnFreeze();
			}
			
			float pullFrac = Mathf.InverseLerp(0f, pullUpTime, orbPullTimer);
			pullFrac = pullUpCurve.Evaluate(pullFrac);
			
			Vector3 staticPos = Vector3.Lerp(staticOrbStartPos, upTransform.position, pullFrac);
			springTargetStatic.transform.position = staticPos;
			
			// Rotation time accumulates only after the curve reaches 1, and the extra -1 below
			// delays the swing another second; e.g. craneRotTime 2 and rotateCraneTimer 2 give
			// rotFrac input 0.5.
			if(pullFrac >= 1f)
				rotateCraneTimer += Time.deltaTime;
			
			float rotFrac = Mathf.InverseLerp(0f, craneRotTime, rotateCraneTimer-1f);
			rotFrac = craneRotCurve.Evaluate(rotFrac);
			
			Vector3 craneEuler = craneBodyStartEuler;
			craneEuler.y += rotFrac * craneRotAngle;
			
			craneBody.localRotation = Quaternion.Euler(craneEuler);
		}
		
		lineRenderer.SetPosition(0, lineAttachPos.position);
		// The cable end is offset upward by 0.725 from the orb's pivot.
		lineRenderer.SetPosition(1, pullOrb.transform.position + Vector3.up * 1.45f * 0.5f);
	}
	
	public void SetLoad_Finished()
	{
		// rotate to the opened (in) position
		float rotFrac = 1f;
		rotFrac = craneRotCurve.Evaluate(rotFrac);
		
		// In these states StartOrbPull has not stored the start rotation, so the current rotation
		// is used as the base instead.
		if(myState == MyState.idleDown || myState == MyState.orbGrabbed)
			craneBodyStartEuler = craneBody.localRotation.eulerAngles;
		
		Vector3 craneEuler = craneBodyStartEuler;
		craneEuler.y += rotFrac * craneRotAngle;
		
		craneBody.localRotation = Quaternion.Euler(craneEuler);
		
		
		// remove everything
		pullOrb.gameObject.SetActive(false);
		
		springTargetDynamic.gameObject.SetActive(false);
		springTargetStatic.gameObject.SetActive(false);
		
		lineRenderer.enabled = false;
		
		// Disabling the component stops LateUpdate, so the crane stays in this final pose.
		enabled = false;
		
		
		myState = MyState.complete;
	}
}
