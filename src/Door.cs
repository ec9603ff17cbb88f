/*
 * Slides two door halves sideways to open and back to their start positions to close, driven by
 * orb, key, pressure-plate, bullet-switch and trigger events hooked in Start. OpenDoor, CloseDoor
 * and ToggleDoor only set the direction, reset the ease timer and start sound and rumble; Update
 * does the moving. Each frame it moves the halves, drives an optional animator from the remaining
 * distance and runs first-use particles, and on arrival unlocks the plate and switch and plays the
 * stop sound. With startOpen the halves begin at the open offset and the orb and key handlers are
 * swapped.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
	public bool startOpen;
	public OrbSwitch orbSwitch;
	public KeySwitch keySwitch;
	public PressurePlateInteractive pressurePlateInteractive;
	public PressurePlate pressurePlate;
	public Gameplay.BulletSwitch bulletSwitch;
	public CollisionEvents trigger;
	public bool triggerRequiresOrb;

	public float moveSpeed = 3;
	public float moveDistance = 1.5f;
	public float customCloseSpeed = -1f;
	public Transform doorL;
	public Transform doorR;
	public bool playSounds = true;
	public AudioSourceController soundStartMoving;
	public AudioSourceController soundStopMoving;

	public float easeInTime = 0.75f;
	public bool useEaseInTimer;

	public Animator slowDoorAnimator;
	public Transform slowDoorMuscles;
	public ParticleSystem firstUseParticles;

	Vector3 musclesPos;
	Vector3 doorLLocalStartPos;
	Vector3 doorRLocalStartPos;
	bool openDoor;
	bool isMoving;

	float easeTimer;

	int _normalizedTime = Animator.StringToHash("_NormalizedTime");

	public RumbleSettings rumbleMoving;
	public RumbleSettings rumbleImpact;

	void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	void Start()
	{
		if (slowDoorMuscles)
		{
			// Captured once and written back at the end of every Update, holding slowDoorMuscles
			// at this world position.
			musclesPos = slowDoorMuscles.transform.position;
		}

		if (slowDoorAnimator)
		{
			slowDoorAnimator.keepAnimatorStateOnDisable = true;
		}

		if (doorL)
		{
			doorLLocalStartPos = doorL.transform.localPosition;
			doorL.GetComponentNoAlloc<Collider>().enabled = true;
		}

		if (doorR)
		{
			doorRLocalStartPos = doorR.transform.localPosition;
			doorR.GetComponentNoAlloc<Collider>().enabled = true;
		}

		if (pressurePlateInteractive)
		{
			pressurePlateInteractive.plateDown += ToggleDoor;
		}

		if (pressurePlate)
		{
			// Both plate edges toggle, so stepping off reverses the last move.
			pressurePlate.plateDown += ToggleDoor;
			pressurePlate.plateUp += ToggleDoor;
		}

		if (bulletSwitch)
		{
			bulletSwitch.switchActivated += ToggleDoor;
		}

		if (!startOpen)
		{
			if (orbSwitch)
			{
				orbSwitch.orbAttached += OpenDoor;
				orbSwitch.orbDetached += CloseDoor;
			}

			if (keySwitch)
			{
				keySwitch.switchOn += OpenDoor;
			}
		}
		else
		{
			if (doorL)
			{
				// The left half opens along local negative x and the right along positive x, each
				// by moveDistance.
				doorL.localPosition = doorLLocalStartPos + Vector3.left * moveDistance;
			}

			if (doorR)
			{
				doorR.localPosition = doorRLocalStartPos + Vector3.right * moveDistance;
			}

			openDoor = true;
			if (orbSwitch)
			{
				orbSwitch.orbAttached += CloseDoor;
				orbSwitch.orbDetached += OpenDoor;
			}

			if (keySwitch)
			{
				keySwitch.switchOn += CloseDoor;
			}
		}

		if (trigger)
		{
			trigger.OnTriggerEnterEvent += OnTriggerEnter;
			trigger.OnTriggerExitEvent += OnTriggerExit;
		}
	}

	void OnTriggerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			// Only the player's collider opens the door, and with triggerRequiresOrb only while
			// carrying an orb; leaving the trigger does nothing.
			if (!triggerRequiresOrb || Globals.player.GetCarriedOrb() != null)
			{
				OpenDoor();
			}
		}
	}

	void OnTriggerExit(Collider coll)
	{
	}

	public void OpenDoor()
	{
		openDoor = true;
		easeTimer = 0;
		isMoving = true;

		if (playSounds)
		{
			Audio.Play(soundStartMoving, this);
		}

		if (rumbleMoving)
		{
			RumbleManager.StopRumble(rumbleMoving, gameObject);
			RumbleManager.Rumble(rumbleMoving, gameObject, false);
		}
	}

	public void CloseDoor()
	{
		openDoor = false;
		easeTimer = 0;
		isMoving = true;

		if (playSounds)
		{
			Audio.Play(soundStartMoving, this);
		}

		if (rumbleMoving)
		{
			RumbleManager.StopRumble(rumbleMoving, gameObject);
			RumbleManager.Rumble(rumbleMoving, gameObject, false);
		}
	}

	void ToggleDoor()
	{
		openDoor = !openDoor;
		easeTimer = 0;
		isMoving = true;

		if (playSounds)
		{
			Audio.Play(soundStartMoving, this);
		}

		if (rumbleMoving)
		{
			RumbleManager.StopRumble(rumbleMoving, gameObject);
			RumbleManager.Rumble(rumbleMoving, gameObject, false);
		}
	}

	float particlesTimer;
	int particleIndex;

	void Update()
	{
		// Holds the largest remaining distance of either half to its target; it stays at
		// float.MinValue when not moving or with no halves.
		float maxDistToTargetSq = float.MinValue;
		float moveDeltaTime = Time.deltaTime;

		if (useEaseInTimer && isMoving)
		{
			easeTimer += Time.deltaTime;
			// The speed multiplier ramps from 0 to 1 over easeInTime; with 0.75 s, 0.375 s into a
			// move the doors travel at half speed.
			float speedMultiplier = Mathf.InverseLerp(0, easeInTime, easeTimer);
			moveDeltaTime *= speedMultiplier;
		}

		if(firstUseParticles && isMoving)
		{
			if(!openDoor)
			{
				firstUseParticles.Stop();
			}
			particlesTimer += Time.deltaTime;
			
			float particleTimeMax = 1.25f;

			// While moving, particles stop on closing or after 1.25 s, or 0.9 s once the index has
			// been bumped.
			if(particleIndex >= 1)
			{
				particleTimeMax = 0.9f;
			}

			if(firstUseParticles.isPlaying && particlesTimer > particleTimeMax)
			{
				firstUseParticles.Stop();
			}
		} else if(firstUseParticles && !isMoving && firstUseParticles.isPlaying == false )
		{
			// Each resting frame without particles bumps the index, and Play runs only while it is
			// at most 2, so this branch starts particles at most twice.
			particleIndex++;
			if(particleIndex <= 2f)
			{
				firstUseParticles.Play();
			}
			particlesTimer = 0;
		}

		if (isMoving)
		{
			if (openDoor)
			{
				if (doorL)
				{
					doorL.localPosition =
						Vector3.MoveTowards(doorL.localPosition, doorLLocalStartPos + Vector3.left * moveDistance, moveDeltaTime * moveSpeed);

					maxDistToTargetSq = Mathf.Max(maxDistToTargetSq, (doorL.localPosition - (doorLLocalStartPos + Vector3.left * moveDistance)).magnitude);
				}

				if (doorR)
				{
					doorR.localPosition = Vector3.MoveTowards(doorR.localPosition, doorRLocalStartPos + Vector3.right * moveDistance,
						moveDeltaTime * moveSpeed);
					
					maxDistToTargetSq = Mathf.Max(maxDistToTargetSq, (doorR.localPosition - (doorRLocalStartPos + Vector3.right * moveDistance)).magnitude);
				}
			}
			else
			{
				float closeSpeed = moveSpeed;
				// A positive customCloseSpeed replaces moveSpeed for closing only; the default -1
				// keeps moveSpeed.
				if (customCloseSpeed > 0f)
				{
					closeSpeed = customCloseSpeed;
				}
				
				if (doorL)
				{
					doorL.localPosition = Vector3.MoveTowards(doorL.localPosition, doorLLocalStartPos, moveDeltaTime * closeSpeed);
					maxDistToTargetSq = Mathf.Max(maxDistToTargetSq, (doorL.localPosition - doorLLocalStartPos).magnitude);
				}

				if (doorR)
				{
					doorR.localPosition = Vector3.MoveTowards(doorR.localPosition, doorRLocalStartPos, moveDeltaTime * closeSpeed);
					maxDistToTargetSq = Mathf.Max(maxDistToTargetSq, (doorR.localPosition - doorRLocalStartPos).magnitude);
				}
			}
		}

		if (slowDoorAnimator)
		{
			if (openDoor)
			{
				// Both branches give 0 for shut and 1 for open; opening with moveDistance 1.5 and
				// 0.5 left gives 1 − 0.5/1.5 ≈ 0.67.
				slowDoorAnimator.SetFloat(_normalizedTime, 1 - maxDistToTargetSq / moveDistance);
			}
			else
			{
				slowDoorAnimator.SetFloat(_normalizedTime, maxDistToTargetSq / moveDistance);
			}
		}

		// Arrival is a remaining distance below 0.000001; the move then ends, the plate and bullet
		// switch unlock, the moving sound and rumble stop and the stop sound and impact rumble
		// play.
		if (isMoving && maxDistToTargetSq < 0.000001f)
		{
			isMoving = false;
			easeTimer = 0;

			if (pressurePlateInteractive)
			{
				pressurePlateInteractive.Unlock(false);
			}

			if (bulletSwitch != null)
			{
				bulletSwitch.UnlockSwitch();
			}

			if (playSounds)
			{
				Audio.Stop(soundStartMoving, this);
				Audio.Play(soundStopMoving, this);
			}

			if (rumbleMoving)
			{
				RumbleManager.StopRumble(rumbleMoving, gameObject);
			}

			if (rumbleImpact)
			{
				RumbleManager.Rumble(rumbleImpact, gameObject, false);
			}
		}

		if (slowDoorMuscles)
		{
			slowDoorMuscles.transform.position = musclesPos;
		}
	}
}
