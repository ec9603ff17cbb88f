/*
 * Runs a boss fight as a per-frame state machine. Update dispatches on myState to one UpdateX
 * method, and each of those advances a timer (mostly activeTimer, which is reset on every
 * transition) and picks the next state. Bomb blasts reported through BombExploded are the only way
 * the boss takes damage: damageCounter reaching 4 sends it into a final phase of rotating blob
 * rings, and reaching 5 kills it. Trigger callbacks wired up in Start set flags that the state
 * updates and UpdateTestGrabPlayer read. A grab is held in LateUpdate and finished on a later
 * frame by warping the player out and resetting the fight to a waiting state.
 */
using System;
using Welbelor.Save;
using UnityEngine;


public class BossTransversium : MonoBehaviour
{
	//edited in editor for bosses
	public BossTransversiumAnimator bossAnimator;
	/// <summary>
	/// Reactivated through SetBridgeActive(true, true) once a grabbed player has been warped out.
	/// </summary>
	public BossBridgePoweredByOrbs bossBridge;
	public GuidReference preBossWarpPointRef;
	/// <summary>
	/// Destination handed to StartWarpOut when a grab finishes.
	/// </summary>
	public WarpPoint warpPoint;
	public GameObject bossShell;
	/// <summary>
	/// Its orb is the only collider the destroy-bomb trigger reacts to; the dash and pattern
	/// counters decide when it is asked to appear in the sand.
	/// </summary>
	public BombBeetle bombBeetle;
	/// <summary>
	/// The boss is moved here, facing 180 degrees of yaw, three seconds after a warp-out starts.
	/// </summary>
	public Transform resetPos;
	public BossTranversiumCameraLogic bossCamLogic;
	public Transform arenaCenter;
	/// <summary>
	/// Shared easing curve, fed a 0..1 input, for the dash wind-up, fly-to-center and spin timing.
	/// </summary>
	public AnimationCurve spinCurve;
	public Transform transTrailBlobsParent;
	/// <summary>
	/// Start indexes elements 0 to 19 and UpdateSleeping indexes the 20-entry timing table by drone
	/// index, so this array needs exactly 20 elements.
	/// </summary>
	public BossTranversiumDrone[] drones;
	/// <summary>
	/// Enter and exit set playerInsideTrigger; Update resizes the matching capsule every frame.
	/// </summary>
	public CollisionEvents grabTrigger;
	public CapsuleCollider grabTriggerCapsule;
	public CollisionEvents destroyBombTrigger;
	public CollisionEvents areaEnteredTrigger;
	/// <summary>
	/// While the player is grabbed, LateUpdate copies this position and rotation onto the player
	/// each frame.
	/// </summary>
	public Transform holdPlayerTransform;
	public ParticleSystem[] helicopterVfx;
	public ParticleSystem[] poppingVfx;
	public ParticleSystem takeOff_landingVfx;
	public ParticleSystem vfxTransversiumOnPlayer;
	/// <summary>
	/// Start records its inspector radius as finalFormStartRadius and then zeroes it;
	/// ScaleUpFinalFormCollider grows it back.
	/// </summary>
	public CapsuleCollider finalFormCollider;
	public Animation vfxAnimation;

	[Space]
	public GameObject arenaFloor;
	/// <summary>
	/// Hidden in Start, then shown and activated at the end of dying, when arenaFloor is hidden.
	/// </summary>
	public AnimationScrub arenaAnimationScrub;
	public ParticleSystem vfxArenaExplodeParticles;
	public GameObject whiteOrb;
	public BossOrb bossOrb;
	public CameraShakeTest arenaCameraShake;
	public BossWarpPointReveal warpPointReveal;
	/// <summary>
	/// Priority -1 while the boss sleeps; raised to 1 on the first hit.
	/// </summary>
	public LookAt lookAt;
	public LookAt lookAtOrb;
	
	[Space]
	public RumbleSettings rumbleChargeDrones;
	public RumbleSettings rumbleDetachDrone;
	public RumbleSettings rumbleGrabPlayer;
	public RumbleSettings rumbleFinalForm;
	public RumbleSettings rumbleDeath;

	[ReadOnly]
	BossTransversiumTrailBlob[] trailblobs;
	public bool isWakingUp
	{
		get { return awakening; }
	}
	
	[Space]
	[Range(-4,0)]
	public float spinTimeAudioThreshold = -1f;
	/// <summary>
	/// Cleared when a spin hands over to a dash, so each spin can scream at most once.
	/// </summary>
	private bool spinAudioPlayed;
	
	public bool isDashActive
	{
		get { return dashActive; }
	}

	/// <summary>
	/// Update has no case for dead, nothing, deathOrbCharge or deathOrbSmash, so in those states no
	/// state logic runs. nothing is the holding state while the player is grabbed.
	/// </summary>
	public enum MyState
	{
		sleeping = 0,
		damaged = 1,
		spin = 2,
		dash = 3,
		rotateForQuickDash = 4,
		chargeDrones = 5,
		warpPlayerOut = 6,
		wakingUp = 7,
		flyToCenter = 8,
		waitAfterWarpOut = 9,
		shootOutPattern = 10,
		rotatePatterns = 11,
		playerCaughtPrepareForDash = 12,
		finalFormPlayerCaughtPrepareForDash = 13,
		dying = 14,
		dead = 15,
		deathOrbCharge = 16,
		deathOrbSmash = 17,
		nothing = 18,
	}

	private Vector3 trailBlobOldPos;
	/// <summary>
	/// Recomputed every rotatePatterns frame as the distance trail blob 15 moved since the previous
	/// frame, in units per frame rather than per second.
	/// </summary>
	public float rotationSpeed;
	/// <summary>
	/// Given through AssignAudioBoss; every use below checks it first.
	/// </summary>
	AudioBossTransversium audioBoss;
	bool hasIntoArenaAudPlayed;
	bool hasAudioDronesStarted;

	public bool isPooping
	{
		get { return poopingVfxEnabled; }
	}

	private void Awake()
	{
		// Awake runs before Start, so the registration is in place before any of Start's setup.
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	// Use this for initialization
	private void Start()
	{
		// The boss starts asleep and only wakes when a bomb explodes within range.
		myState = MyState.sleeping;

		// OnDestroy removes this subscription.
		Globals.warpManager.warpedOut += OnWarpedOut;
		trailblobs = transTrailBlobsParent.GetComponentsInChildren<BossTransversiumTrailBlob>();
		grabTrigger.OnTriggerEnterEvent += OnGrabTriggerEnter;
		grabTrigger.OnTriggerExitEvent += OnGrabTriggerExit;
		destroyBombTrigger.OnTriggerEnterEvent += OnDestroyBombTriggerEnter;
		areaEnteredTrigger.OnTriggerEnterEvent += OnAreaEnteredTriggerEnter;
		// Each wing group (left lower, left upper, right lower, right upper) gets five drones with
		// refs 0 to 4, but the bones used are 0, 1, 2, 1, 2. The fourth and fifth drone of each
		// group therefore share the second and third bone.
		drones[0].Init(bossAnimator.wingLeft_lower[0], bossAnimator.wingLeft_lower_droneRefs[0]);
		drones[1].Init(bossAnimator.wingLeft_lower[1], bossAnimator.wingLeft_lower_droneRefs[1]);
		drones[2].Init(bossAnimator.wingLeft_lower[2], bossAnimator.wingLeft_lower_droneRefs[2]);
		
		drones[3].Init(bossAnimator.wingLeft_lower[1], bossAnimator.wingLeft_lower_droneRefs[3]);
		drones[4].Init(bossAnimator.wingLeft_lower[2], bossAnimator.wingLeft_lower_droneRefs[4]);
		drones[5].Init(bossAnimator.wingLeft_upper[0], bossAnimator.wingLeft_upper_droneRefs[0]);
		drones[6].Init(bossAnimator.wingLeft_upper[1], bossAnimator.wingLeft_upper_droneRefs[1]);
		drones[7].Init(bossAnimator.wingLeft_upper[2], bossAnimator.wingLeft_upper_droneRefs[2]);
		
		drones[8].Init(bossAnimator.wingLeft_upper[1], bossAnimator.wingLeft_upper_droneRefs[3]);
		drones[9].Init(bossAnimator.wingLeft_upper[2], bossAnimator.wingLeft_upper_droneRefs[4]);
		drones[10].Init(bossAnimator.wingRight_lower[0], bossAnimator.wingRight_lower_droneRefs[0]);
		drones[11].Init(bossAnimator.wingRight_lower[1], bossAnimator.wingRight_lower_droneRefs[1]);
		drones[12].Init(bossAnimator.wingRight_lower[2], bossAnimator.wingRight_lower_droneRefs[2]);
		
		drones[13].Init(bossAnimator.wingRight_lower[1], bossAnimator.wingRight_lower_droneRefs[3]);
		drones[14].Init(bossAnimator.wingRight_lower[2], bossAnimator.wingRight_lower_droneRefs[4]);
		drones[15].Init(bossAnimator.wingRight_upper[0], bossAnimator.wingRight_Upper_droneRefs[0]);
		drones[16].Init(bossAnimator.wingRight_upper[1], bossAnimator.wingRight_Upper_droneRefs[1]);
		drones[17].Init(bossAnimator.wingRight_upper[2], bossAnimator.wingRight_Upper_droneRefs[2]);
		
		drones[18].Init(bossAnimator.wingRight_upper[1], bossAnimator.wingRight_Upper_droneRefs[3]);
		drones[19].Init(bossAnimator.wingRight_upper[2], bossAnimator.wingRight_Upper_droneRefs[4]);
		
		// Runs after all drones are bound to their wing bones.
		bossAnimator.Init(this);

		arenaFloor.SetActive(true);
		arenaAnimationScrub.gameObject.SetActive(false);
		// The radius has to be stored before it is zeroed, because UpdateFinalFormCollider scales
		// back up to this value.
		finalFormStartRadius = finalFormCollider.radius;
		finalFormCollider.enabled = false;
		finalFormCollider.radius = 0;
		lookAt.priority = -1;
		lookAtOrb.isActive = false;

		bossOrb.Init();
		bossOrb.flareIsBillboard = true;
	}

	private void OnDestroy()
	{
		// A destroyed Unity object converts to false, so this skips unsubscribing if the warp
		// manager is already gone during teardown.
		if (Globals.warpManager)
		{
			Globals.warpManager.warpedOut -= OnWarpedOut;
		}
	}

	private void OnWarpedOut()
	{
		// Resets every trail blob and hides their parent. waitAfterWarpOut shows the parent again
		// when the boss resumes.
		for (int i = 0; i < trailblobs.Length; i++)
		{
			trailblobs[i].BossHasReset();
		}

		transTrailBlobsParent.gameObject.SetActive(false);
	}
	
	public MyState GetBossState()
	{
		return myState;
	}

	/// <summary>
	/// Runs only after the area trigger has started the intro and the animator reports its intro
	/// trigger is inactive. Each drone whose timing has been reached gets PlayAttachedAnimation on
	/// that frame and on every frame after it.
	/// </summary>
	private void UpdateSleeping()
	{
		if (startedDroneIntroAttach && !bossAnimator.IsIntroDronesAttachTriggerActive())
		{
			if (audioBoss && !hasIntoArenaAudPlayed)
			{
				audioBoss.PlayBossSound(audioBoss.audIntoArena);
				hasIntoArenaAudPlayed = true;
			}
			
			for (int i = 0; i < drones.Length; i++)
			{
				float tranversiumAnimationSpeed = 80f / 100f;
				// The timings count frames at 60 per second, stretched by the 0.8 playback speed.
				// Entry 93 gives 93 / 0.8 = 116.25 frames, so it fires once the timer reaches
				// 1.9375 s. Entries of 0 fire on the first frame, because the timer is added after
				// the check.
				if (droneIntroAttachTimer * 60f >= droneIntroAttachTimings[i] / tranversiumAnimationSpeed)
				{
					drones[i].PlayAttachedAnimation();
				}
			}

			droneIntroAttachTimer += Time.deltaTime;
		}
	}

	private bool _isPlayerGrabbed;
	private float _playerGrabRotationZ;
	private bool startedDroneIntroAttach;
	private float droneIntroAttachTimer;
	/// <summary>
	/// One entry per drone index, 20 in all, which matches the drone bindings in Start.
	/// </summary>
	private static int[] droneIntroAttachTimings = new int[]
	{93,
		68,
		113,
		0,
		0,
		38,
		43,
		107,
		0,
		0,
		40,
		115,
		79,
		0,
		0,
		118,
		93,
		67,
		0,
		0,};

	public void BombDestroyed()
	{
		// Dash-end handling makes the beetle appear when this count reaches 4, so starting at 1
		// means three more edge arrivals are needed.
		totalDashesSinceExlosion = 1;
	}
	
	MyState myState;

	private float finalFormStartRadius;

	private Vector3 damagedPos;

	public float explodeDistance = 10;

	bool awakening;

	private int damageCounter = 0;
	private bool helicopterVfxEnabled;
	private bool poopingVfxEnabled;

	public int GetDamageCounter()
	{
		return damageCounter;
	}

	public void EnableHelicopterVfx(bool b)
	{
		helicopterVfxEnabled = b;
	}

	public void EnablePoopingVfx(bool b)
	{
		poopingVfxEnabled = b;
	}
	
	/// <summary>
	/// Handles every bomb blast. A blast within range counts as a hit and drives waking, damage,
	/// the final phase and death. A blast out of range is passed to the drones instead.
	/// </summary>
	public void BombExploded(Vector3 explodePos)
	{
		Vector3 compareCenter = transform.position;
		if (myState == MyState.sleeping)
		{
			compareCenter = arenaCenter.transform.position;
			compareCenter.y = transform.position.y;
		}
		// The distance is measured in 3D from the boss's own position to the blast. While
		// sleeping, the range is 0.8 times explodeDistance, which is 8 with the default of 10.
		Vector3 diff = transform.position - explodePos;
		float distance = diff.magnitude;
		
		// Every blast, hit or miss, restarts the dash and pattern counts that decide when the
		// beetle resurfaces.
		totalDashesSinceExlosion = 0;
		patternsAssignedSinceExplosion = 0;
		
		for (int i = 0; i < trailblobs.Length; i++)
		{
			trailblobs[i].BombExploded(explodePos);
		}

		float range = explodeDistance;
		if (myState == MyState.sleeping)
		{
			range = explodeDistance * 0.8f;
		}
		if (distance <= range)
		{
			if (audioBoss)
			{
				audioBoss.StartAttenuationEnvelope();
			}
			// The counter skips 2: the second hit turns 2 into 3. Hits then go 1, 3, 4, 5. The
			// third hit (4) leads to the final form and the fourth (5) to dying.
			damageCounter++;
			EnablePoopingVfx(false);
			damagedPos = explodePos;
			if (damageCounter == 2)
			{
				damageCounter ++;
				if (audioBoss)
				{
					audioBoss.PlayBossSound(audioBoss.audBossDamaged01);
				}
			}

			if (damageCounter == 3)
			{
				// Starting dashCounter at 1 makes the next dash that reaches the edge take the
				// dashCounter == 2 quick-dash branch in UpdateDash.
				dashCounter = 1;
			}

			if (damageCounter == 4)
			{
				if (audioBoss)
				{
					audioBoss.PlayBossSound(audioBoss.audBossDamaged02);
				}
			}

			// On the first hit the boss wakes up: the camera and player enter boss mode, the trail
			// blobs are shown, the shell shrinks to 60% and every drone returns to its wing.
			if (myState == MyState.sleeping)
			{
				bossAnimator.PlayAwaken();
				Globals.player.playerAnimation.BossModeStart();
				lookAt.priority = 1;
				transTrailBlobsParent.gameObject.SetActive(true);
				bossCamLogic.FightStarted();
				awakening = true;
				bossShell.transform.localScale *= 0.6f;
				for (int i = 0; i < drones.Length; i++)
				{
					drones[i].SetInWing();
				}
			}

			if (myState != MyState.sleeping)
			{
				DestroyDrones();
			}

			// Every hit cancels the current dash, clears the partial drone launch and lets go of a
			// held player.
			myState = MyState.damaged;
			damagedTimer = 0;
			firstDroneSpawnedButNotAll = false;
			dashActive = false;

			if (_isPlayerGrabbed)
			{
				_isPlayerGrabbed = false;
				Globals.player.UnFreeze();
				Globals.player.UnFreezePhysics();
			}

			// Set after damaged, so a fifth hit replaces the damaged state with dying on the same
			// call. All drones are removed and each blob's field explodes.
			if (damageCounter == 5)
			{
				myState = MyState.dying;
				Globals.playerRunSpeedModifier.ClearFixedZoom();
				finalFormCollider.enabled = false;
				bossAnimator.PlayDeath();
				bossCamLogic.BossKilled();
				RumbleManager.Rumble(rumbleDeath, gameObject);
				for (int i = 0; i < drones.Length; i++)
				{
					drones[i].RemoveDrone();
				}
				stateStartPos = transform.position;
				startSpinRotY = transform.localRotation.eulerAngles.y;
				activeTimer = 0;
				damagedTimer = 0;
				if (audioBoss)
				{
					audioBoss.PlayBossSound(audioBoss.audBossDefeated);
				}
				for (int i = 0; i < trailblobs.Length; i++)
				{
					trailblobs[i].ShrinkBlob(0,1);
					trailblobs[i].transversiumBlobField.Explode();
				}
			}
			else
			{
				// While awakening, the awaken animation already started above is left playing
				// instead of the damage animation.
				if (!awakening)
				{
					bossAnimator.PlayDamage();
					bossAnimator.ResetTriggers();
				}
			}

			if (audioBoss)
			{
				audioBoss.StopBossSound(audioBoss.audDroneSeek);
			}
		}
		else
		{
			// On a miss, each drone tests the blast itself; if any drone reports a hit, all drones
			// are destroyed together.
			bool anyExploded = false;
			for (int i = 0; i < drones.Length; i++)
			{
				if (drones[i].BombExploded(explodePos))
				{
					anyExploded = true;
				}
			}

			if (anyExploded)
			{
				DestroyDrones();
				if (audioBoss)
				{
					audioBoss.StopBossSound(audioBoss.audDroneSeek);
				}
				
			}
			if (audioBoss)
			{
				audioBoss.PlayAtPos(audioBoss.audExplodeNoHit, explodePos);
			}
		}
	}

	public void DestroyDrones()
	{
		for (int i = 0; i < drones.Length; i++)
		{
			drones[i].DestroyDrone();
		}
	}

	private float damagedTimer = 0;
	/// <summary>
	/// Pushes the boss horizontally away from the blast. Speed is InverseLerp(-d, d, distance)
	/// times a factor that falls from 1 to 0 over 1.25 s, times 10.5, and times 0.3 while
	/// awakening. With d = 10 and distance 5: 0.75 * 1 * 10.5 = 7.875 units per second at the
	/// moment of the hit.
	/// </summary>
	void UpdateDamaged()
	{
		damagedTimer += Time.deltaTime;
		Vector3 returnPos = transform.position - damagedPos;
		returnPos.y = 0;
		float returnPosLerp = Mathf.InverseLerp(-explodeDistance, explodeDistance, returnPos.magnitude);
		float easeReturn = Mathf.InverseLerp(1.25f, 0f, damagedTimer);
		float distAddMult = 1;
		if (awakening)
		{
			distAddMult = 0.3f;
		}
		// When the boss wakes up, its shell is hidden 3.5 s into the damaged state.
		if (awakening && bossShell.activeSelf && damagedTimer > 3.5f)
		{
			bossShell.SetActive(false);
		}
		transform.position += returnPos.normalized * returnPosLerp * easeReturn * Time.deltaTime * 10.5f * distAddMult;

		// With the counter at 4 the boss leaves for the final form after 1.65 s. Otherwise it
		// returns to spinning after 1.75 s, or after 5.5 s while awakening.
		if (damageCounter == 4 && damagedTimer > 1.65f)
		{
			activeTimer = 0;
			stateStartPos = transform.position;
			startSpinRotY = transform.localRotation.eulerAngles.y;
			myState = MyState.flyToCenter;
			finalDronesIndex = 0;
			dronePositionsPlayed = false;
			
			bossAnimator.PlayPreFinalForm();
		}
		else
		{
			if (damagedTimer > 1.75f)
			{
				if (!awakening || damagedTimer > 5.5f)
				{
					activeTimer = 0;
					stateStartPos = transform.position;
					startSpinRotY = transform.localRotation.eulerAngles.y;
					myState = MyState.spin;
					timeInSpin = 0;
				}
			}
		}
	}

	bool deathVfxPlayed;

	/// <summary>
	/// Death sequence timed by activeTimer. The VFX animation plays at 4.5 s. At 10.167 s the save
	/// point fires, the arena floor is swapped for its exploding version, and the boss deactivates
	/// itself, which stops further Updates.
	/// </summary>
	void UpdateDying()
	{
		activeTimer += Time.deltaTime;

		if (!deathVfxPlayed && activeTimer >= 4.5f)
		{
			deathVfxPlayed = true;
			vfxAnimation.Play();
		}
		
		if (activeTimer >= 10.167f)
		{
			SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.transversiumAbilityUnlock);
			myState = MyState.dead;
			activeTimer = 0;
			if (audioBoss)
			{
				audioBoss.PlayBossSound(audioBoss.audOrbImpact);
			}
			arenaFloor.SetActive(false);
			arenaAnimationScrub.gameObject.SetActive(true);
			arenaAnimationScrub.Activate();
			vfxArenaExplodeParticles.Play();
			arenaCameraShake.StartShake();
			bossCamLogic.ArenaExploded();
			warpPointReveal.SetActiveState();
			Globals.player.playerAnimation.BossModeEnd();
			lookAt.isActive = false;
			lookAtOrb.isActive = false;
			drones[0].transform.parent.gameObject.SetActive(false);

			// The orb is reparented before the boss is deactivated, because deactivating a
			// GameObject also deactivates its children.
			bossOrb.transform.parent = transform.parent;
			bossOrb.groundExplodeParticleSystem.Play();
			bossOrb.HideOrb(true);
			
			gameObject.SetActive(false);
			transTrailBlobsParent.gameObject.SetActive(false);
		}
	}
	private float startSpinRotY;
	private float timeInSpin;

	bool firstSpinUpdate;
	Vector3 spinStartPos;

	/// <summary>
	/// False during the wind-up and true while charging forward; exposed through isDashActive.
	/// </summary>
	bool dashActive;
	float distToDropBlob;
	int blobIndex;
	/// <summary>
	/// Counts edge arrivals in a cycle that chooses between spin, quick dash and launching drones.
	/// </summary>
	int dashCounter;
	bool _hasAudioDashStarted;
	Vector3 stateStartPos;
	float activeTimer;
	int droneIndex;
	public float _dashSpeed = 8f;
	public float distBetweenBlobs = 1.5f;

	/// <summary>
	/// Turns to face the player, then starts a dash when lerp reaches 1, which happens once
	/// activeTimer reaches 0.5. A negative starting activeTimer adds a wait before that. The turn
	/// rate is 8 times a ramp that takes 1 s while awakening and 0.1 s otherwise.
	/// </summary>
	void UpdateSpin()
	{
		// Update sets firstSpinUpdate whenever the state is not spin, so this captures the
		// position on the first spin frame. The boss is put back there when the dash starts.
		if (firstSpinUpdate)
		{
			spinStartPos = transform.position;
			firstSpinUpdate = false;
		}

		activeTimer += Time.deltaTime;
		timeInSpin += Time.deltaTime;
		float lerp = Mathf.InverseLerp(0, 0.5f, activeTimer);

		if (audioBoss && !spinAudioPlayed)
		{
			if (activeTimer <= spinTimeAudioThreshold)
			{
				audioBoss.PlayBossSound(audioBoss.audPreDashScream);
				spinAudioPlayed = true;
			}
		}
		
		spinCurve.Evaluate(lerp);
		float rotChangeSpeed = 1;
		if (awakening)
		{
			rotChangeSpeed = Mathf.InverseLerp(0, 1, timeInSpin);
		}
		else
		{
			rotChangeSpeed = Mathf.InverseLerp(0, 0.1f, timeInSpin);
		}
		RotateTowardsPlayer(360 * lerp, 8 * rotChangeSpeed);

		float minTimeToSpin = 0;
		if (firstSpinAfterShellBroke)
		{
			// The first spin after the shell breaks also needs activeTimer to reach 2, which holds
			// it on top of the 0.5 s lerp.
			minTimeToSpin = 2;
		}
		if (lerp >= 1 && activeTimer >= minTimeToSpin)
		{
			transform.position = spinStartPos;
			bossAnimator.PlayDash();
			myState = MyState.dash;
			activeTimer = 0;
			dashActive = false;
			// Leaving spin ends the awakening phase, so later hits play the normal damage
			// animation.
			awakening = false;
			firstSpinAfterShellBroke = false;
			spinAudioPlayed = false;
		}
	}

	/// <summary>
	/// Turns quickly toward the player and dashes once it faces them and at least 1 s has passed.
	/// dirToPlayer is not normalized, so the dot product grows with distance: at 5 units the test
	/// passes once the angle's cosine is above 0.19.
	/// </summary>
	void UpdatePlayerCaughtPrepareForDash()
	{
		activeTimer += Time.deltaTime;
		float lerp = Mathf.InverseLerp(0, 0.5f, activeTimer);
		
		spinCurve.Evaluate(lerp);
		RotateTowardsPlayer(360 * lerp, 16);

		
		Vector3 dirToPlayer = Globals.player.transform.position - transform.position;
		dirToPlayer.y = 0;
		
		if (Vector3.Dot(dirToPlayer, transform.forward) > 0.95f && activeTimer > 1)
		{
			bossAnimator.PlayDash();
			myState = MyState.dash;
			activeTimer = 0;
			dashActive = false;
			firstSpinAfterShellBroke = false;
		}
	}

	/// <summary>
	/// Converts the horizontal direction to a Unity yaw with Atan2(-z, x) + 90: +z gives 0 and +x
	/// gives 90. startSpinRotY then eases toward that yaw by deltaTime * slerpSpeed. startSpinRotY
	/// is shared with the other turn helpers, which is why states copy the current yaw into it
	/// before they switch.
	/// </summary>
	void RotateTowardsPlayer(float extraRot, float slerpSpeed)
	{
		extraRot = 0;
		//rotate towards player
		Vector3 playerDir = Globals.player.transform.position - transform.position;
		playerDir.y = 0;
		playerDir.Normalize();
		float angle = Mathf.Atan2(-playerDir.z, playerDir.x) * Mathf.Rad2Deg + 90f;
		startSpinRotY = Mathf.LerpAngle(startSpinRotY, angle, Time.deltaTime * slerpSpeed);
		Vector3 slerpRot = new Vector3(0, startSpinRotY + extraRot, 0);
		transform.localRotation = Quaternion.Euler(slerpRot);
	}

	/// <summary>
	/// Two phases. In the wind-up the boss backs off 2 units along the curve over 0.85 s, and when
	/// the curve reaches 1 the charge starts and the drones respawn. In the charge the boss moves
	/// forward at _dashSpeed until it reaches the arena edge.
	/// </summary>
	void UpdateDash()
	{
		activeTimer += Time.deltaTime;

		if (!dashActive)
		{
			float lerp = Mathf.InverseLerp(0, 0.85f, activeTimer);
			lerp = spinCurve.Evaluate(lerp);
			transform.position = stateStartPos - transform.forward * (lerp * 2);
			// A grab during the wind-up parks the boss in the nothing state.
			if (_isPlayerGrabbed)
			{
				myState = MyState.nothing;
			}

			if (lerp >= 1)
			{
				_hasAudioDashStarted = true;
				dashActive = true;
				activeTimer = 0;
				distToDropBlob = 0;

				for (int i = 0; i < drones.Length; i++)
				{
					drones[i].Respawn();
				}
			}
		}
		else
		{
			Vector3 updatedPos = transform.position;

			Vector3 dirToPlayer = Globals.player.transform.position - updatedPos;
			dirToPlayer.y = 0;
			dirToPlayer.Normalize();
			float angle = Mathf.Atan2(-dirToPlayer.z, dirToPlayer.x) * Mathf.Rad2Deg + 90f;
			float slerpRotY = transform.localRotation.eulerAngles.y;
			// The rotation is rebuilt from its own yaw with only the Y component kept, so the
			// charge runs in a straight line.
			Vector3 slerpRot = new Vector3(0, slerpRotY, 0);
			transform.localRotation = Quaternion.Euler(slerpRot);
			float speedSlowDownDuringGrab = 1;
			if (_isPlayerGrabbed)
			{
				// Over the first second of a grab the speed falls linearly to zero, so the dash
				// comes to a stop with the player held.
				speedSlowDownDuringGrab = 1 - Mathf.InverseLerp(0, 1, playerGrabbedTimer);
			}
			updatedPos += transform.forward * Time.deltaTime * this._dashSpeed * speedSlowDownDuringGrab;
			transform.position = updatedPos;

			// Every distBetweenBlobs units (1.5 by default) of travel inside an 11 unit radius, a
			// blob is dropped if pooping is enabled. blobIndex wraps, so the oldest blob in the
			// pool is reused.
			if (activeTimer > 0.1f)
			{
				distToDropBlob -= Time.deltaTime * this._dashSpeed;
			}

			Vector3 distToCenter = updatedPos - arenaCenter.transform.position;
			distToCenter.y = 0;
			if (distToDropBlob < 0 && distToCenter.sqrMagnitude < 11 * 11 && !_isPlayerGrabbed)
			{
				distToDropBlob = distBetweenBlobs;
				if (poopingVfxEnabled)
				{
					trailblobs[blobIndex].SpawnBlob(updatedPos, 2, false, null);
					blobIndex++;
					if (blobIndex == trailblobs.Length)
					{
						blobIndex = 0;
					}
				}
			}
			
			float boundaryRange = 11 * 11;
			if (dashCounter == 1)
			{
				boundaryRange = 11 * 11;
			}

			if (dashCounter > 4)
			{
				dashCounter = 1;
			}

			// Looks 3 units ahead so the animator can react before the boss actually crosses the
			// edge.
			Vector3 forwardPos = transform.position + transform.forward * 3;
			Vector3 forwardDistToCenter = forwardPos - arenaCenter.transform.position;
			forwardDistToCenter.y = 0;
			if (forwardDistToCenter.sqrMagnitude > boundaryRange)
			{
				bossAnimator.SetIsMovingTowardsEdge(true);
			}
			else
			{
				bossAnimator.SetIsMovingTowardsEdge(false);
			}

			// An edge arrival counts only after at least 1 s of charging and while no player is
			// held.
			if (distToCenter.sqrMagnitude > boundaryRange && activeTimer > 1 && !_isPlayerGrabbed)
			{
				EnablePoopingVfx(false);
				totalDashesSinceExlosion++;
				// On the fourth arrival the beetle is asked to appear. If drones are on the
				// player, or AppearInSand returns false, the count is pulled back to 3 so the next
				// arrival tries again.
				if (totalDashesSinceExlosion == 4)
				{
					if (dronesAttachedToPlayer)
					{
						totalDashesSinceExlosion -= 1;
					}
					else if (!bombBeetle.AppearInSand(1f))
					{
						totalDashesSinceExlosion -= 1;
					}
				}

				dashCounter++;
				dashActive = false;

				// Before the next spin the wait depends on the beetle: 0.3 s when it is hidden,
				// 2.3 s otherwise, and 3.3 s once two hits have landed and it has crawled in the
				// sand for more than 0.5 s. Drones on the player add 0.5 s, plus a one-off 2 s if
				// the last grab happened with drones attached.
				if (dashCounter == 1)
				{
					myState = MyState.spin;
					timeInSpin = 0;
					if (bombBeetle.GetState() == BombBeetle.MyState.hidden)
					{
						activeTimer = -0.3f;
					}
					else
					{
						activeTimer = -2.3f;
					}

					if (damageCounter >= 2 && bombBeetle.GetState() == BombBeetle.MyState.inSand && bombBeetle.GetTimeCrawlingInSand() > 0.5F)
					{
						activeTimer = -3.3f;
					}

					if (dronesAttachedToPlayer)
					{
						activeTimer -= 0.5f;
						if (lastTimePlayedWasGrabbedWithDronesAttached)
						{
							activeTimer -= 2;
							lastTimePlayedWasGrabbedWithDronesAttached = false;
						}
					}

					stateStartPos = transform.position;

					bossAnimator.PlayIdle();
				}
				
				// With fewer than 2 hits the cycle is 1 spin, 2 quick dash, 3 drones or spin. From
				// 2 hits on it is 1 spin, 2 quick dash, 3 quick dash (starting at -0.1), 4 drones
				// or spin.
				if (dashCounter == 2 || (damageCounter >= 2 && dashCounter == 3) )
				{
					startSpinRotY = transform.localRotation.eulerAngles.y;
					if (dashCounter == 3)
					{
						activeTimer = -0.1f;
					}
					else
					{
						activeTimer = 0f;
					}
					
					myState = MyState.rotateForQuickDash;
					stateStartPos = transform.position;
				}

				if ((damageCounter >= 2 && dashCounter == 4) || (damageCounter < 2 && dashCounter == 3))
				{
					dashCounter = 0;

					if (!dronesAttachedToPlayer)
					{
						// With fewer than 2 hits, drones launch only once per attempt;
						// FinishedPlayerGrab clears sendOutDronesOnce.
						if (damageCounter >= 2 || !sendOutDronesOnce)
						{
							sendOutDronesOnce = true;
							bossAnimator.PlayLaunchPods();
							RumbleManager.Rumble(rumbleChargeDrones, gameObject);
							myState = MyState.chargeDrones;
							activeTimer = 0;
							stateStartPos = transform.position;
							droneIndex = 0;
							// Returning here skips the fallback to spin below.
							return;
						}
					}
					
					bossAnimator.PlayIdle();
					myState = MyState.spin;
					timeInSpin = 0;
					if (bombBeetle.GetState() == BombBeetle.MyState.inSand)
					{
						activeTimer = -3.3f;
					}
					else
					{
						activeTimer = -0.3f;
					}
					stateStartPos = transform.position;
				}
			}
		}
	}

	/// <summary>
	/// Turns at rate 16 for 0.25 s (0.35 s when activeTimer starts at -0.1), then charges at once
	/// without the wind-up and with pooping on.
	/// </summary>
	void UpdateRotateForQuickDash()
	{
		activeTimer += Time.deltaTime;

		RotateTowardsPlayer(0, 16);

		if (activeTimer > 0.25f)
		{
			myState = MyState.dash;
			stateStartPos = transform.position;
			activeTimer = 0;
			dashActive = true;
			EnablePoopingVfx(true);
			for (int i = 0; i < drones.Length; i++)
			{
				drones[i].Respawn();
			}
		}
	}

	private bool firstSpinAfterShellBroke = true;
	private bool firstDrones = true;
	
	
	/// <summary>
	/// True from the first drone launch until the sixth; a hit or warp-out clears it.
	/// </summary>
	private bool firstDroneSpawnedButNotAll;

	public bool IsFirstDroneSpawnedButNotAll()
	{
		return firstDroneSpawnedButNotAll;
	}

	/// <summary>
	/// Launches six drones (5, 11, 1, 7, 12, 16) at 1.0 to 1.5 s scaled by 1 / 1.2, which is 0.833
	/// s to 1.25 s. The else-if chain allows at most one launch per frame. After 3 s the boss spins
	/// again, with a 1 s extra wait the first time.
	/// </summary>
	void UpdateChargeSendDrones()
	{
		if (audioBoss && !hasAudioDronesStarted)
		{
			hasAudioDronesStarted = true;
		}
		activeTimer += Time.deltaTime;

		if (activeTimer < 1)
		{
			RotateTowardsPlayer(0, 8);
		}

		const float timeScale = 1 / 1.2f;
		const float timeBetweenDrones = 0.1f * timeScale;

		float chargeTime = activeTimer;
		
		if (droneIndex == 0 && chargeTime >= 1 * timeScale)
		{
			SendDrone(5, 0, false,true);
			droneIndex++;
			firstDroneSpawnedButNotAll = true;
		}
		else if (droneIndex == 1 && chargeTime >= 1.1f * timeScale)
		{
			SendDrone(11, timeBetweenDrones * droneIndex);
			droneIndex++;
		}
		else if (droneIndex == 2 && chargeTime >= 1.2f * timeScale)
		{
			SendDrone(1, timeBetweenDrones * droneIndex);
			droneIndex++;
		}
		else if (droneIndex == 3 && chargeTime >= 1.3f  * timeScale)
		{
			SendDrone(7, timeBetweenDrones * droneIndex);
			droneIndex++;
		}
		else if (droneIndex == 4 && chargeTime >= 1.4f  * timeScale)
		{
			SendDrone(12, timeBetweenDrones * droneIndex);
			droneIndex++;
		}
		else if (droneIndex == 5 && chargeTime >= 1.5f  * timeScale)
		{
			SendDrone(16, timeBetweenDrones * droneIndex);
			droneIndex++;
			firstDroneSpawnedButNotAll = false;
		}


		float totalTimeRequiredExterior = 3;
		if (chargeTime > totalTimeRequiredExterior)
		{
			myState = MyState.spin;
			timeInSpin = 0;
			if (firstDrones)
			{
				activeTimer = -1;
			}
			else
			{
				activeTimer = 0;
			}
			dashActive = false;
			firstDrones = false;
			droneIndex = 0;
		}

		if (playerCaughtInBlob)
		{
			// droneIndex is 0 before the first launch and again right after the 3 s reset above,
			// so a catch on either frame cancels the launch and turns the boss to the player.
			if (droneIndex == 0)
			{
				bossAnimator.CancelLaunch();
				myState = MyState.playerCaughtPrepareForDash;
				stateStartPos = transform.position;
				activeTimer = 0;
			}
		}
	}

	int boneIdToUse = 0;

	/// <summary>
	/// boneIdToUse is shared across calls and wraps at the player's attach point count, so
	/// consecutive drones target different attach points.
	/// </summary>
	void SendDrone(int droneIndex, float timeOffset, bool isFinalForm = false, bool masterDrone = false)
	{
		drones[droneIndex].LaunchDrone(boneIdToUse, timeOffset, isFinalForm, masterDrone);
		boneIdToUse++;
		if (boneIdToUse >= Globals.player.playerAnimation.attachPoints.Length)
		{
			boneIdToUse = 0;
		}
	}
	
	bool dronesAttachedToPlayer;
	const float dronesAttachedSpeedScale = 0.33f;
	bool playerInsideTrigger;
	bool lastTimePlayedWasGrabbedWithDronesAttached = false;
	/// <summary>
	/// Called when drones reach the player. It drops the player's speed scale to 0.33 and restarts
	/// the ramp that UpdateDronesOnPlayer drives.
	/// </summary>
	public void DroneAttachedToPlayer()
	{
		dronesAttachedToPlayer = true;
		EnableTransversiumOnPlayerVfx();

		Globals.player.SetCustomSpeedScale(dronesAttachedSpeedScale, 0);
		dronesAttachedTimer = 0f;
		Globals.player.playerAnimation.SetDronesAttached();

		if (audioBoss)
		{
			audioBoss.PlayAtPos(audioBoss.audDroneAttatch, Globals.player.transform.position);
			audioBoss.PlayBossSound(audioBoss.audCaughtTaunt);
			audioBoss.StopBossSound(audioBoss.audDroneSeek);
			audioBoss.SetIsDronesSeeking(false);
		}
	}

	/// <summary>
	/// Undoes DroneAttachedToPlayer: speed back to 1, forced stick released, charge rumble stopped.
	/// </summary>
	public void DroneRemovedFromPlayer()
	{
		dronesAttachedToPlayer = false;
		DisableTransversiumOnPlayerVfx();
		Globals.player.SetCustomSpeedScale(1, 0);
		Globals.player.playerAnimation.SetDronesDetached();
		Globals.player.StopForcedStick();
		RumbleManager.StopRumble(rumbleChargeDrones, this.gameObject);

		if (audioBoss)
		{
			audioBoss.PlayAtPos(audioBoss.audDroneShatter, Globals.player.transform.position);
		}
	}

	public void EnableTransversiumOnPlayerVfx()
	{
		vfxTransversiumOnPlayer.Play();
	}

	public void DisableTransversiumOnPlayerVfx()
	{
		vfxTransversiumOnPlayer.Stop();
	}
	
	void UpdateWakingUp()
	{

	}

	/// <summary>
	/// Only the beetle's orb counts; other colliders entering this trigger are ignored.
	/// </summary>
	void OnDestroyBombTriggerEnter(Collider coll)
	{
		if (coll.gameObject == bombBeetle.orb.gameObject)
		{
			bombBeetle.HitByBoss(false);
		}
	}

	void OnAreaEnteredTriggerEnter(Collider coll)
	{
		// Only the first entry starts the intro; startedDroneIntroAttach also gates
		// UpdateSleeping.
		if (!startedDroneIntroAttach)
		{
			bossAnimator.PlayPreIntroAttach();
			startedDroneIntroAttach = true;
		}
	}
	
	void OnGrabTriggerEnter(Collider coll)
	{
		// Entries while the player is invincible are ignored, but exits always clear the flag.
		if (Globals.instance.isPlayerInvincible)
		{
			return;
		}
		if (coll == Globals.player.collider)
		{
			playerInsideTrigger = true;
		}
	}

	void OnGrabTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInsideTrigger = false;
		}
	}

	public bool IsPlayerGrabbed()
	{
		return _isPlayerGrabbed;
	}

	BossTransversiumTrailBlob blobThatCaughtPlayer = null;

	public BossTransversiumTrailBlob GetBlobThatGrabbedPlayer()
	{
		return blobThatCaughtPlayer;
	}
	
	/// <summary>
	/// Freezes the player on the boss, starts the caught camera, beetle and sound responses, and
	/// releases any blob trap so the blob can let go. All blobs are shrunk. Whether drones were
	/// attached is stored so the next spin can wait longer.
	/// </summary>
	void GrabPlayer()
	{
		if (dronesAttachedToPlayer)
		{
			lastTimePlayedWasGrabbedWithDronesAttached = true;
		}
		else
		{
			lastTimePlayedWasGrabbedWithDronesAttached = false;
		}
		CameraShake.CameraShakeManager.StopAllShakes(1.4f);
		DisableTransversiumOnPlayerVfx();
		EnablePoopingVfx(false);
		_isPlayerGrabbed = true;
		if (playerCaughtInBlob)
		{
			Globals.player.playerAnimation.CancelCutScene();
		}
		bossAnimator.PlayDashGrab();
		Globals.player.Freeze();
		Globals.player.FreezePhysics();

		Globals.player.playerAnimation.PlayGrabbedByBoss();
		_playerGrabRotationZ = Globals.player.playerAnimation.transform.localRotation.eulerAngles.z;

		bossCamLogic.PlayerCaught();
		
		bombBeetle.PlayerCaught(transform);

		if (audioBoss)
		{
			audioBoss.PlayBossSound(audioBoss.audPlayerCaught);
		}
		RumbleManager.Rumble(rumbleGrabPlayer, gameObject);

		if (playerCaughtInBlob)
		{
			blobThatCaughtPlayer.BossGrabbedPlayer();
			playerCaughtInBlob = false;
			blobThatCaughtPlayer = null;
			trapCrystalsAnimator.SetTrigger(ResetTrap);
			trapShatterFx.Play(true);
			trapSparkFx.Stop();
			trapShatterFx.transform.forward = transform.forward;
		}

		for (int i = 0; i < trailblobs.Length; i++)
		{
			trailblobs[i].ShrinkBlob(0, 1);
		}
		
		if (myState != MyState.dash)//All hits the dash is ok, it will stop
		{
			myState = MyState.nothing;
		}
	}

	/// <summary>
	/// Runs from LateUpdate, after every Update, so this position overrides any other movement of
	/// the player in that frame. After 1.4 s it marks the grab as finished; Update handles that at
	/// the start of the next frame.
	/// </summary>
	void UpdatePlayerGrabbed()
	{
		playerGrabbedTimer += Time.deltaTime;

		Globals.player.transform.position = holdPlayerTransform.position;
		Globals.player.gfx.rotation = holdPlayerTransform.rotation;
		

		if (playerGrabbedTimer > 1.4f && myState != MyState.warpPlayerOut)
		{
			finishGrabNextFrame = true;
		}
	}

	private float playerGrabbedTimer;
	private bool finishGrabNextFrame = false;
	private bool sendOutDronesOnce;
	private int totalDashesSinceExlosion;
	/// <summary>
	/// Ends the grab: starts the warp-out, clears the grab flags and allows drone launches again
	/// for the next attempt.
	/// </summary>
	void FinishedPlayerGrab()
	{
		sendOutDronesOnce = false;
		bossAnimator.ResetTriggers();
		myState = MyState.warpPlayerOut;
		activeTimer = 0;
		stateStartPos = transform.position;
		PlayerInput.inputFrozen = false;
		Globals.warpManager.StartWarpOut(warpPoint, false, true);
		Globals.player.SetDesiredLookAt(Globals.player.transform.position + Globals.player.playerAnimation.transform.up);
		_isPlayerGrabbed = false;
		playerGrabbedTimer = 0;
		stateStartPos = transform.position;
		bossCamLogic.PlayerWarpOutStarted();
	}

	/// <summary>
	/// After 3 s the boss goes back to resetPos and most fight state is reset. damageCounter
	/// becomes 1, so the next hit runs 1, 2, then the bump to 3.
	/// </summary>
	void UpdateWarpPlayerOut()
	{
		activeTimer += Time.deltaTime;

		if (activeTimer > 3)
		{
			transform.position = resetPos.position;
			transform.rotation = Quaternion.Euler(0, 180, 0);
			myState = MyState.waitAfterWarpOut;
			retryPlayerInsideArena = false;
			retryTimer = 0;
			bombBeetle.PlayerWarpedOut();
			bossBridge.SetBridgeActive(true, true);
			dashActive = false;
			firstDrones = true;
			firstDroneSpawnedButNotAll = false;
			_isPlayerGrabbed = false;
			totalDashesSinceExlosion = 0;
			dronesFinalFormEyesIndex = 0;
			damageCounter = 1;
			dashCounter = 0;
			blobPatternsGlobalRotater.localRotation = Quaternion.identity;
			blobPatternsParent1.localRotation = Quaternion.identity;
			blobPatternsParent2.localRotation = Quaternion.identity;
			scaleUpFinalFormCollider = false;
			finalFormCollider.enabled = false;
			finalFormCollider.radius = 0;

			for (int i = 0; i < drones.Length; i++)
			{
				drones[i].Respawn();
			}
			
			Globals.player.playerAnimation.BossModeEnd();
		}
	}

	bool retryPlayerInsideArena;
	public Transform retryPlayerEntetedTransform;
	/// <summary>
	/// Starts at 1 but is zeroed on each warp-out before it is used.
	/// </summary>
	float retryTimer = 1f;

	/// <summary>
	/// The player counts as back in the arena once past the marker's z and within 60 units of the
	/// boss in x. The fight resumes when the player comes within 12 units horizontally, or 1.75 s
	/// after that entry.
	/// </summary>
	void UpdateWaitAfterWarpOut()
	{
		Vector3 playerPos = Globals.player.transform.position;
		if (!retryPlayerInsideArena && playerPos.z > retryPlayerEntetedTransform.position.z && Mathf.Abs(playerPos.x - transform.position.x) < 60)
		{
			retryPlayerInsideArena = true;
		}

		if (retryPlayerInsideArena)
		{
			retryTimer += Time.deltaTime;
		}

		Vector3 dirToPlayer = transform.position - playerPos;
		dirToPlayer.y = 0;
		if (dirToPlayer.sqrMagnitude < 12 * 12 || retryTimer > 1.75f)
		{
			myState = MyState.spin;
			timeInSpin = 0;
			transTrailBlobsParent.gameObject.SetActive(true);
			startSpinRotY = transform.localRotation.eulerAngles.y;
			// The negative start gives the spin a 1 s wait before it counts toward the dash.
			activeTimer = -1;
			stateStartPos = transform.position;
			Globals.player.playerAnimation.BossModeStart();
			
			bossCamLogic.BossResumed();
		}
	}

	/// <summary>
	/// Same yaw conversion and easing as RotateTowardsPlayer, aimed at the arena center.
	/// </summary>
	void UpdateRotateTowardsCenter(float slerpSpeed)
	{
		Vector3 dirToArena = arenaCenter.position - transform.position;
		dirToArena.y = 0;
		dirToArena.Normalize();
		float angle = Mathf.Atan2(-dirToArena.z, dirToArena.x) * Mathf.Rad2Deg + 90f;
		startSpinRotY = Mathf.LerpAngle(startSpinRotY, angle, Time.deltaTime * slerpSpeed);
		Vector3 slerpRot = new Vector3(0, startSpinRotY, 0);
		transform.localRotation = Quaternion.Euler(slerpRot);
	}

	private bool dronePositionsPlayed;

	/// <summary>
	/// Moves from stateStartPos to a point 0.4 units toward +z and 0.25 below the arena center,
	/// between 1.1 s and 4.1 s along the curve. The drones are regrouped at 2.25 s and the 20 final
	/// drones launched after that. The pattern phase starts at 10.25 s once every drone is out.
	/// </summary>
	void UpdateFlyToCenter()
	{
		activeTimer += Time.deltaTime;
		float flyUpLerp = Mathf.InverseLerp(1.1f, 4.1f, activeTimer);
		
		flyUpLerp = spinCurve.Evaluate(flyUpLerp) ;

		Vector3 targetPos = arenaCenter.position + Vector3.forward * 0.4f  - Vector3.up * 0.25f;
		transform.position = Vector3.Lerp(stateStartPos, targetPos, flyUpLerp);
		if (flyUpLerp > 0)
		{
			UpdateRotateTowardsSouth(-360 * flyUpLerp, 3.5f * flyUpLerp);
		}

		if (!dronePositionsPlayed && activeTimer > 2.25f)
		{
			dronePositionsPlayed = true;
			bossAnimator.PlayToFinalFormDronePositions();
			RumbleManager.Rumble(rumbleFinalForm, gameObject);
			for (int i = 0; i < drones.Length; i++)
			{
				drones[i].Respawn();
			}
			for (int i = 0; i < drones.Length; i++)
			{
				drones[i].FollowFinalForm();
			}
		}
		
		if (finalDronesIndex < drones.Length)
		{
			// Drone i launches when activeTimer exceeds 2.25 + 5.1 + i / 30. That is 7.35 s for
			// the first and about 7.98 s for the twentieth, one at most per frame. The order below
			// names every index from 0 to 19 once.
			if (activeTimer - 2.25f > 5.1f + 0.033333f * finalDronesIndex)
			{
				if (finalDronesIndex == 0)
				{
					SendDrone(6, 0, true);
				}
				else if (finalDronesIndex == 1)
				{
					SendDrone(1, 0, true);
				}
				else if (finalDronesIndex == 2)
				{
					SendDrone(15, 0, true);
				}
				else if (finalDronesIndex == 3)
				{
					SendDrone(17, 0, true);
				}
				else if (finalDronesIndex == 4)
				{
					SendDrone(2, 0, true);
				}
				else if (finalDronesIndex == 5)
				{
					SendDrone(10, 0, true);
				}
				else if (finalDronesIndex == 6)
				{
					SendDrone(16, 0, true);
				}
				else if (finalDronesIndex == 7)
				{
					SendDrone(7, 0, true);
				}
				else if (finalDronesIndex == 8)
				{
					SendDrone(0, 0, true);
				}
				else if (finalDronesIndex == 9)
				{
					SendDrone(12, 0, true);
				}
				else if (finalDronesIndex == 10)
				{
					SendDrone(11, 0, true);
				}
				else if (finalDronesIndex == 11)
				{
					SendDrone(5, 0, true);
				}
				else if (finalDronesIndex == 12)
				{
					SendDrone(13, 0, true);
				}
				else if (finalDronesIndex == 13)
				{
					SendDrone(14, 0, true);
				}
				else if (finalDronesIndex == 14)
				{
					SendDrone(18, 0, true);
				}
				else if (finalDronesIndex == 15)
				{
					SendDrone(3, 0, true);
				}
				else if (finalDronesIndex == 16)
				{
					SendDrone(8, 0f, true);
				}
				else if (finalDronesIndex == 17)
				{
					SendDrone(4, 0, true);
				}
				else if (finalDronesIndex == 18)
				{
					SendDrone(9, 0, true);
				}
				else if (finalDronesIndex == 19)
				{
					SendDrone(19, 0, true);
				}

				finalDronesIndex++;
			}
		}
		
		if (activeTimer >= 10.25f && finalDronesIndex == drones.Length)
		{
			myState = MyState.shootOutPattern;
			Globals.playerRunSpeedModifier.SetFixedZoom(0);
			activeTimer = 0;
			patternTimer = 0;
			patternSpawnIndex = 0;
			blobIndex = 0;

			patternsAssignedCounter = 0;
			patternsAssignedSinceExplosion = 0;
		}
	}

	int finalDronesIndex = 0;
	/// <summary>
	/// The target is one unit toward -z, a yaw of 180 (Atan2(1, 0) + 90). extraRot is added on top,
	/// and -360 * flyUpLerp turns the boss one full extra turn while it flies.
	/// </summary>
	void UpdateRotateTowardsSouth(float extraRot, float slerpSpeed)
	{
		Vector3 pos = transform.position;
		Vector3 south = pos - Vector3.forward;
		Vector3 playerDir = south - transform.position;
		playerDir.y = 0;
		playerDir.Normalize();
		float angle = Mathf.Atan2(-playerDir.z, playerDir.x) * Mathf.Rad2Deg + 90f;
		startSpinRotY = Mathf.LerpAngle(startSpinRotY, angle, Time.deltaTime * slerpSpeed);
		Vector3 slerpRot = new Vector3(0, startSpinRotY + extraRot, 0);
		transform.localRotation = Quaternion.Euler(slerpRot);
	}

	int patternSpawnIndex;
	private float patternTimer;
	public Transform blobPatternsGlobalRotater;
	public Transform blobPatternsParent1;
	public Transform blobPatternsParent2;
	private float patternParrent1StartRotY;
	private float patternParrent2StartRotY;
	private float easeInPatternsTimer;
	public AnimationCurve shiftCurve;

	/// <summary>
	/// Every 0.1 s of patternTimer a ring index advances. Rings 1 to 5 each place four blobs (left,
	/// forward, right, back) at 2.2 + 1.7 * ring from center, 3.9 units for ring 1 and 10.7 for
	/// ring 5. Subtracting 0.1 keeps the leftover time.
	/// </summary>
	void UpdateShootOutPattern()
	{
		activeTimer += Time.deltaTime;

		patternTimer += Time.deltaTime;

		if (patternTimer > 0.1f)
		{
			patternTimer -= 0.1f;
			patternSpawnIndex++;

			if (patternSpawnIndex >= 6)
			{
				myState = MyState.rotatePatterns;
				activeTimer = 0;
				patternTimer = 0;
				easeInPatternsTimer = -0.5f;
				finalDronesRemoved = false;
			}
			else
			{
				for (int i = 0; i < 4; i++)
				{
					Vector3 dir = Vector3.left;
					if (i == 1)
					{
						dir = Vector3.forward;
					}
					else if (i == 2)
					{
						dir = Vector3.right;
					}
					else if (i == 3)
					{
						dir = Vector3.back;
					}

					// blobIndex was reset to 0 on entry, so ring r fills blobs 4(r-1) to 4(r-1)+3.
					// That is the row y = r-1 layout AssignNewPattern uses, and 16 to 19 are the
					// outermost ring.
					Vector3 spawnBlobPos = arenaCenter.position + dir * 2.2f + dir * (1.7f * patternSpawnIndex);
					if (patternSpawnIndex == 1 || patternSpawnIndex == 2 || patternSpawnIndex == 3)
					{
						trailblobs[blobIndex].SpawnBlob(spawnBlobPos, 2, true, blobPatternsParent1);
					}
					else
					{
						trailblobs[blobIndex].SpawnBlob(spawnBlobPos, 2, true, blobPatternsParent2);
					}
					
					if (audioBoss && blobIndex >= 16)
					{
						audioBoss.SetOuterTrailBlob(trailblobs[blobIndex]);
					}
					blobIndex++;
					if (blobIndex == trailblobs.Length)
					{
						blobIndex = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Eases toward the player for 0.95 s, then charges without the wind-up.
	/// </summary>
	void UpdateFinalFormPlayerCaughtPrepareForDash()
	{
		activeTimer += Time.deltaTime;

		Vector3 dirToPlayer = Globals.player.transform.position - transform.position;
		dirToPlayer.y = 0;
		dirToPlayer.Normalize();
		
		float angle = Mathf.Atan2(-dirToPlayer.z, dirToPlayer.x) * Mathf.Rad2Deg + 90f;
		if (Mathf.DeltaAngle(startSpinRotY,angle) > 0)
		{
			angle -= Mathf.PI * 2;
		}
		
		startSpinRotY = Mathf.Lerp(startSpinRotY, angle, Time.deltaTime * 4);
		
		Vector3 slerpRot = new Vector3(0, startSpinRotY, 0);
		transform.localRotation = Quaternion.Euler(slerpRot);

		if (activeTimer >= 0.95f)
		{
			myState = MyState.dash;
			stateStartPos = transform.position;
			activeTimer = 0;
			dashActive = true;
		}
	}

	float shiftRotSign = 1;
	
	void UpdateRotatePatterns()
	{
		easeInPatternsTimer += Time.deltaTime;
		
		//this logic here is so that the waves "speed up" over time
		//this also linerly interpolates the patterns from getting the blobs stuck together
		float easeInPatterns = Mathf.InverseLerp(6, 20, easeInPatternsTimer);//6 is the time where we should be going in the final dorm
		// activeTimer advances at 0.1 times a ramp that goes from 0 to 1 as easeInPatternsTimer
		// runs from 6 to 20 s, so at full ramp the global rotater turns 3 degrees per real second.
		activeTimer += Time.deltaTime * easeInPatterns * 0.1f;

		//we want the blobs to spawn at the correct rotations so if the pattern is at 8 seconds and the blobs were spawned from time 0, we want to rotate 8 seconds worth of the animation
		//this takes care of that global location
		Vector3 rotateGlobal = blobPatternsGlobalRotater.localRotation.eulerAngles;
		rotateGlobal.y = 30 * activeTimer;
		blobPatternsGlobalRotater.localRotation = Quaternion.Euler(rotateGlobal);

		
		//here is the actual patterns rotating
		//The shifting was not done by time because the wave rotation needs to stay controllable over time
		//so instead the shifting is done to "catch up" with the wave timing logic

		
		float time =  patternTimer;
		//we have to subtract this ease in period because we don't want the blobs to "hiccup" stop and then shift really fast
		//so what we are doing here is making the transition smooth
		float easeInshiftSpeed = 0.9f + 0.125f * Mathf.InverseLerp(10, 30, easeInPatternsTimer);//10 is the time where we should be going in the final dorm

		patternTimer += Time.deltaTime * easeInshiftSpeed;
		// patternTimer runs at 0.9 to 1.025 times real time. The shift maps patternTimer 1.75 to
		// 6.4 onto 0..1 through shiftCurve, and the two ring groups turn 90 degrees in opposite
		// directions from their stored bases.
		float localshift = Mathf.InverseLerp(1.75f, 6.4f, patternTimer);
		
		
		localshift = shiftCurve.Evaluate(localshift);

		Vector3 shiftRot = Vector3.zero;
		shiftRot.y = (-(90 * localshift) * shiftRotSign) + patternParrent1StartRotY;
		blobPatternsParent1.localRotation = Quaternion.Euler(shiftRot);
		
		Vector3 shiftRot2 = Vector3.zero;
		shiftRot2.y = (90 * localshift) * shiftRotSign + patternParrent2StartRotY;
		blobPatternsParent2.localRotation = Quaternion.Euler(shiftRot2);

		if (time < 3.4f && patternTimer >= 3.4f)
		{
			onPatternRollStart?.Invoke();
		}
		
		
		// At the end of a shift the new angles become the bases and a new pattern is assigned. The
		// beetle is called up on the third pattern, and later on any pattern after the fourth once
		// more than two have passed since the last blast; Update pops it out 0.25 s after that.
		if (localshift >= 1)
		{
			patternTimer = 0;
			patternParrent1StartRotY = blobPatternsParent1.localRotation.eulerAngles.y;
			patternParrent2StartRotY = blobPatternsParent2.localRotation.eulerAngles.y;
			AssignNewPattern();
			
			if (patternsAssignedCounter == 3 || (patternsAssignedCounter > 4 && patternsAssignedSinceExplosion > 2))
			{
				bombBeetle.AppearInSand(-1f);
				autoPopOutBeetleActive = true;
				autoPopBeetleTimer = 0;
			}

			onPatternRollStop?.Invoke();
		}

		if (playerCaughtInBlob)
		{
			myState = MyState.finalFormPlayerCaughtPrepareForDash;
			stateStartPos = transform.position;
			activeTimer = 0;
			bossAnimator.PlayFinalFormToDash();
		}

		// finalDronesRemoved is cleared only when this state is entered, so the drones are removed
		// once. The eyes respawn once from 0.75 s, drone i at 0.75 + 0.01 * i; their index is
		// reset only on warp-out.
		if (patternTimer > 0.45f || playerCaughtInBlob)
		{
			if (!finalDronesRemoved)
			{
				finalDronesRemoved = true;
				for (int i = 0; i < drones.Length; i++)
				{
					drones[i].RemoveDrone();
				}	
			}
		}
		
		if (patternTimer > 0.55f)
		{
			if (dronesFinalFormEyesIndex < drones.Length)
			{
				if (patternTimer > 0.75f + dronesFinalFormEyesIndex * 0.01f)
				{
					drones[dronesFinalFormEyesIndex].RespawnFinalEye();
					dronesFinalFormEyesIndex++;
				}
			}
		}

		var newPos = trailblobs[15].transform.position;
		rotationSpeed = Vector3.Distance(newPos, trailBlobOldPos);
		trailBlobOldPos = newPos;
	}

	int dronesFinalFormEyesIndex;

	int patternsAssignedCounter;
	int patternsAssignedSinceExplosion;

	bool finalDronesRemoved;
	bool autoPopOutBeetleActive;
	float autoPopBeetleTimer;
	
	public event Action onPatternRollStart;
	public event Action onPatternRollStop;
	
	/// <summary>
	/// Picks one of five splits of the 20 blobs, read as 5 rows of 4 where row y is spawn ring y+1.
	/// Type 0 puts rings 1 to 3 on parent 1, type 1 rings 1, 4 and 5, type 2 rings 1 and 2, type 3
	/// every ring on one randomly chosen parent, and type 4 rings 1 and 5; the rest go on parent 2.
	/// </summary>
	void AssignNewPattern()
	{
		patternsAssignedCounter++;
		patternsAssignedSinceExplosion++;
		int type = UnityEngine.Random.Range(0, 5);

		// Mathf.Sign returns 1 for zero, so the sign is always +1 or -1.
		shiftRotSign = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
		
		if (type == 0)
		{
			for (int y = 0; y < 5; y++)
			{
				for (int x = 0; x < 4; x++)
				{
					int index = (y * 4) + x;
					if (y == 0 || y == 1 || y == 2)
					{
						trailblobs[index].SetPatternParent(blobPatternsParent1);
					}
					else
					{
						trailblobs[index].SetPatternParent(blobPatternsParent2);
					}
				}
			}
		}
		else if (type == 1)
		{
			for (int y = 0; y < 5; y++)
			{
				for (int x = 0; x < 4; x++)
				{
					int index = (y * 4) + x;
					if (y == 0 || y == 3 || y == 4)
					{
						trailblobs[index].SetPatternParent(blobPatternsParent1);
					}
					else
					{
						trailblobs[index].SetPatternParent(blobPatternsParent2);
					}
				}
			}
		}
		else if (type == 2)
		{
			for (int y = 0; y < 5; y++)
			{
				for (int x = 0; x < 4; x++)
				{
					int index = (y * 4) + x;
					if (y == 0 || y == 1)
					{
						trailblobs[index].SetPatternParent(blobPatternsParent1);
					}
					else
					{
						trailblobs[index].SetPatternParent(blobPatternsParent2);
					}
				}
			}
		}
		else if (type == 3)
		{
			float rand = UnityEngine.Random.Range(0f, 1f);
			for (int y = 0; y < 5; y++)
			{
				for (int x = 0; x < 4; x++)
				{
					int index = (y * 4) + x;
					if (rand > 0.5f)
					{
						trailblobs[index].SetPatternParent(blobPatternsParent1);
					}
					else
					{
						trailblobs[index].SetPatternParent(blobPatternsParent2);
					}
				}
			}
		}
		else if (type == 4)
		{
			for (int y = 0; y < 5; y++)
			{
				for (int x = 0; x < 4; x++)
				{
					int index = (y * 4) + x;
					if (y == 0 || y == 4)
					{
						trailblobs[index].SetPatternParent(blobPatternsParent1);
					}
					else
					{
						trailblobs[index].SetPatternParent(blobPatternsParent2);
					}
				}
			}
		}
	}

	/// <summary>
	/// Traps the player at their position, shrinks every other blob to nothing and keeps the
	/// catching blob. The flag it sets steers the state updates toward a grab dash.
	/// </summary>
	public void PlayerCaughtInBlob(BossTransversiumTrailBlob blobThatCaughtPlayer)
	{
		if (this.damageCounter < 4 && audioBoss)
		{
			Audio.Play(audioBoss.audPlayerCaugtInTrail, this);
		}
		trapCrystal.position = Globals.player.transform.position;
		trapCrystalsAnimator.SetTrigger(Trap);
		trapFX.Play(true);
		Globals.player.playerAnimation.SetCutSceneCaughtInTransversium();
		playerCaughtInBlob = true;
		this.blobThatCaughtPlayer = blobThatCaughtPlayer;
		for (int i = 0; i < trailblobs.Length; i++)
		{
			if (trailblobs[i] != blobThatCaughtPlayer)
			{
				trailblobs[i].ShrinkBlob(0, 1);
			}
		}

		blobThatCaughtPlayer.ShrinkBlob(0.2f, 0.4f);

		if (myState == MyState.rotatePatterns) //if we caught the player in the final form we need to remove all blobs
		{
			for (int i = 0; i < trailblobs.Length; i++)
			{
				trailblobs[i].transversiumBlobField.Explode();
			}
		}
		trapSparkFx.Play();
	}

	bool playerCaughtInBlob;

	public Transform trapCrystal;
	public Animator trapCrystalsAnimator;
	/// <summary>
	/// The animator hashes are computed once per instance rather than on every SetTrigger call.
	/// </summary>
	private int Trap = Animator.StringToHash("_Trap");
	private int ResetTrap = Animator.StringToHash("_ResetTrap");
	public ParticleSystem trapFX;
	public ParticleSystem trapShatterFx;
	public ParticleSystem trapSparkFx;

	/// <summary>
	/// The player is grabbed while inside the trigger, not already held, more than 1 s after a
	/// warp-out, and outside the wake-up, damage, death and final-form setup states. A player fully
	/// carrying the beetle's orb with less than 0.1 left before GetTimeToStompEvent's stomp is not
	/// grabbed.
	/// </summary>
	void UpdateTestGrabPlayer()
	{
		if (Globals.instance.isPlayerInvincible)
		{
			return;
		}
		if (playerInsideTrigger && !_isPlayerGrabbed && myState != MyState.flyToCenter &&
			Globals.warpManager.GetTimeSinceWarpedOut() > 1 && myState != MyState.damaged &&
			myState != MyState.dying && myState != MyState.dead && myState != MyState.sleeping &&
			myState != MyState.flyToCenter && myState != MyState.shootOutPattern &&
			myState != MyState.rotatePatterns)
		{
			if (Globals.player.GetCarriedOrb() == this.bombBeetle.orb && Globals.player.IsOrbFullyCarried() &&
			    Globals.player.GetTimeToStompEvent() < 0.1f)
			{
				return;
			}

			GrabPlayer();
		}
	}

	public bool IsPlayerCaughtInBlob()
	{
		return playerCaughtInBlob;
	}

	bool scaleUpFinalFormCollider;
	float finalFormColliderTimer;

	/// <summary>
	/// The radius grows linearly from 0 to finalFormStartRadius over 0.25 s. The flag stays set, so
	/// the full radius is reapplied every frame until a warp-out clears it.
	/// </summary>
	public void ScaleUpFinalFormCollider()
	{
		scaleUpFinalFormCollider = true;
		finalFormColliderTimer = 0;
		finalFormCollider.enabled = true;
		finalFormCollider.radius = 0;
	}

	void UpdateFinalFormCollider()
	{
		finalFormColliderTimer += Time.deltaTime;

		float lerpMod = Mathf.InverseLerp(0, 0.25f, finalFormColliderTimer);
		finalFormCollider.radius = lerpMod * finalFormStartRadius;
	}
	
	bool firstUpdate = true;
	private float dronesAttachedTimer;
	/// <summary>
	/// The speed scale falls from 0.33 to 0.165 between 0.2 and 3.2 s after attaching; at 1.7 s it
	/// is 0.33 * 0.75 = 0.2475. At the full ramp the stick is also forced to zero.
	/// </summary>
	void UpdateDronesOnPlayer()
	{
		dronesAttachedTimer += Time.deltaTime;

		float lerpMod = Mathf.InverseLerp(0.2f, 3.2f, dronesAttachedTimer);

		Globals.player.SetCustomSpeedScale(dronesAttachedSpeedScale * (1-0.5f*lerpMod), 0);

		if (lerpMod >= 1)
		{
			Globals.player.SetForcedStickDir(Vector2.zero);
		}
	}

	// Update is called once per frame
	private void Update()
	{
		// On the first frame the trail blobs are hidden; waking or resuming the fight shows them
		// again.
		if (firstUpdate)
		{
			firstUpdate = false;
			transTrailBlobsParent.gameObject.SetActive(false);
		}

		if (dronesAttachedToPlayer)
		{
			UpdateDronesOnPlayer();
		}
		
		// The grab flagged during the previous LateUpdate is completed here, before the state
		// logic runs.
		if (finishGrabNextFrame)
		{
			finishGrabNextFrame = false;
			FinishedPlayerGrab();
		}

		if (scaleUpFinalFormCollider)
		{
			UpdateFinalFormCollider();
		}

		if (autoPopOutBeetleActive)
		{
			autoPopBeetleTimer += Time.deltaTime;
			if (autoPopBeetleTimer > 0.25f)
			{
				bombBeetle.PopOutOfSand();
				autoPopOutBeetleActive = false;
			}
		}

		switch (myState)
		{
			case MyState.sleeping:
			{
				UpdateSleeping();
				break;
			}
			case MyState.damaged:
			{
				UpdateDamaged();
				break;
			}
			case MyState.spin:
			{
				UpdateSpin();
				break;
			}
			case MyState.dash:
			{
				UpdateDash();
				break;
			}
			case MyState.rotateForQuickDash:
			{
				UpdateRotateForQuickDash();
				break;
			}
			case MyState.chargeDrones:
			{
				UpdateChargeSendDrones();
				break;
			}
			case MyState.wakingUp:
			{
				UpdateWakingUp();
				break;
			}
			case MyState.flyToCenter:
			{
				UpdateFlyToCenter();
				break;
			}
			case MyState.warpPlayerOut:
			{
				UpdateWarpPlayerOut();
				break;
			}
			case MyState.waitAfterWarpOut:
			{
				UpdateWaitAfterWarpOut();
				break;
			}
			case MyState.shootOutPattern:
			{
				UpdateShootOutPattern();
				break;
			}
			case MyState.rotatePatterns:
			{
				UpdateRotatePatterns();
				break;
			}
			case MyState.playerCaughtPrepareForDash:
			{
				UpdatePlayerCaughtPrepareForDash();
				break;
			}
			case MyState.finalFormPlayerCaughtPrepareForDash:
			{
				UpdateFinalFormPlayerCaughtPrepareForDash();
				break;
			}
			case MyState.dying:
			{
				UpdateDying();
				break;
			}
		}
		
		// The grab test runs after the state update, so a state change made this frame is already
		// visible to it.
		UpdateTestGrabPlayer();

		if (myState == MyState.dash)
		{
			// The grab capsule eases toward radius 0.39 while dashing and 0.5 otherwise, at 2
			// units per second.
			grabTriggerCapsule.radius = Mathf.MoveTowards(grabTriggerCapsule.radius, 0.39f, Time.deltaTime * 2);
		}
		else
		{
			grabTriggerCapsule.radius = Mathf.MoveTowards(grabTriggerCapsule.radius, 0.5f, Time.deltaTime * 2);
		}
		
		if (myState != MyState.sleeping && myState != MyState.dead && myState != MyState.waitAfterWarpOut)
		{
			UpdateVfx();
		}

		if (myState != MyState.spin)
		{
			firstSpinUpdate = true;
		}

		// The attack-stop sound plays once, on the first frame after leaving a charging dash.
		if (_hasAudioDashStarted && myState != MyState.dash)
		{
			if (audioBoss)
			{
				audioBoss.PlayBossSound(audioBoss.audBossAttackStop);
			}

			_hasAudioDashStarted = false;
		}
		
		bossOrb.OnUpdate();
	}

	/// <summary>
	/// Plays or stops the helicopter and pooping particles whenever the wanted state changes. The
	/// radius test measures the boss's distance from the arena center, not the player's. The
	/// playing flags keep particles from restarting every frame.
	/// </summary>
	void UpdateVfx()
	{
		vfxTransversiumOnPlayer.transform.position = Globals.player.transform.position + Vector3.up;
		
		Vector3 distanceToPlayerCenter = transform.position - arenaCenter.position;
		distanceToPlayerCenter.y = 0;

		bool insideArena = distanceToPlayerCenter.sqrMagnitude < 11.418079f * 11.418079f;
		if (heliPlaying)
		{
			if (!insideArena || !helicopterVfxEnabled)
			{
				heliPlaying = false;
				for (int i = 0; i < helicopterVfx.Length; i++)
				{
					helicopterVfx[i].Stop();
				}
			}
		}
		else
		{
			if (!heliPlaying && insideArena && helicopterVfxEnabled)
			{
				heliPlaying = true;
				for (int i = 0; i < helicopterVfx.Length; i++)
				{
					helicopterVfx[i].Play();
				}
			}
		}

		if (poopingPlayering)
		{
			if (!insideArena || !poopingVfxEnabled)
			{
				poopingPlayering = false;
				for (int i = 0; i < poppingVfx.Length; i++)
				{
					poppingVfx[i].Stop();
				}
			}
		}
		else
		{
			if (!poopingPlayering && insideArena && poopingVfxEnabled)
			{
				poopingPlayering = true;
				for (int i = 0; i < poppingVfx.Length; i++)
				{
					poppingVfx[i].Play();
				}
			}
		}
	}

	private void LateUpdate()
	{
		if (_isPlayerGrabbed)
		{
			UpdatePlayerGrabbed();
		}
	}
	
	bool heliPlaying;
	bool poopingPlayering;


	/// <summary>
	/// Sets 3 and detonates at the boss's own position. The counter then goes to 4, so the boss
	/// enters damaged and then the final form.
	/// </summary>
	void CheatStage2()
	{
		damageCounter = 3;
		BombExploded(transform.position);
	}

	/// <summary>
	/// Sets 4 and detonates on the boss, so the counter reaches 5 and the death sequence starts.
	/// </summary>
	void CheatKill()
	{
		damageCounter = 4;
		BombExploded(transform.position);
	}

	public void AssignAudioBoss(AudioBossTransversium audBoss)
	{
		this.audioBoss = audBoss;
	}

	/// <summary>
	/// Forwards a drone's seek progress to the audio component when one has been assigned.
	/// </summary>
	public void SetAudioDroneSeekFrac(float currentFrac, BossTranversiumDrone drone)
	{
		if (audioBoss)
		{
			audioBoss.SetDroneSeekFrac(currentFrac, drone);
		}
	}
}
