/*
 * Lowers a row of pillars into the ground and raises them again, each pillar on its own small
 * random delay, all driven by one moveTimer that Update counts up while opening and down while
 * closing. Orb switches, pressure plates, a bullet switch, a key barrier, a carried-orb trigger
 * and the public MoveDown all go through SetPillarDoorState. That method sets _open, resets the
 * timer, plays sound, particles and rumble, and switches the nav mesh obstacle and colliders.
 * Start must run first, because it records each pillar's start position and collider and builds
 * the delay table that Update reads. An optional move-back-up timer closes the door a while after
 * it fully opens, and it waits while the player stands in the blockade trigger.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class ScrollingPillarsDoor : MonoBehaviour
{
	public OrbSwitchForLiftAnimation orbSwitchWithCover;
	public OrbSwitch orbSwitch;
	public PressurePlateInteractive pressurePlateInteractive;
	public PressurePlate pressurePlate;
	public Gameplay.BulletSwitch bulletSwitch;
	/// <summary>
	/// Acts once, the first time the player enters while carrying an orb;
	/// triggerIfPlayerCarriesOrb_moveDown picks whether that opens or closes the door.
	/// </summary>
	public CollisionEvents triggerIfPlayerCarriesOrb;
	public bool triggerIfPlayerCarriesOrb_moveDown = true;
	public System.Collections.Generic.List<Transform> pillars;
	public ParticleSystem[] waterRipples;
	/// <summary>
	/// Enabled in place of the pillar colliders while the pillars rise, and disabled again once the
	/// rise ends with the bullet switch on.
	/// </summary>
	public System.Collections.Generic.List<Collider> pillarsMoveBackUpStaticColliders;

	public AnimationCurve moveCurve;
	public float moveDownDistance = 6.5f;
	public float maxOffset = 1;
	public float openDuration = 2;
	public float moveBackUpTime = 2;
	
	/// <summary>
	/// Point on moveTimer's opening timeline at which the pillar colliders switch off; zero or less
	/// switches them off as soon as opening starts.
	/// </summary>
	public float openCollisionDelay = -1;
	public float twistSpeed;
	
	public  bool startDown;
	private Vector3[] _pillarStartPositions;
	private Collider[] _pillarColliders;	
	public NavMeshObstacle navMeshObstacle;

	public bool useMoveBackUpTimer;
	public CollisionEvents playerInsideBlockadeTrigger;

	public KeyBarrierCluster keyBarrierCluster;

	public float fixedDelay;
	public float openDelay;

	[Space]
	public RumbleSettings rumbleMove;

	private float[] _moveDelays;
	private bool _open;
	/// <summary>
	/// Runs from -openDelay up to openDuration + maxOffset while opening, and from openDuration
	/// down to -maxOffset while closing.
	/// </summary>
	private float moveTimer;
	private bool _moveBackUpTimerActive;
	private float _moveBackUpTimer;
	private bool orbSwitchWithCoverActive;
	private bool triggeredByPlyerCarryingOrb_finished;
	private bool playerInsideBlockade;

	[Header("Particles")]
	public ParticleSystem slideDownParticles;
	public ParticleSystem slideUpParticles;

	[Header("Audio")]
	public AudioSourceController audDown;
	public AudioSourceController audUp;

	void Start()
	{
		if (orbSwitch)
		{
			orbSwitch.orbAttached += OnOrbSwitchAttached;
			orbSwitch.orbDetached += OnOrbSwitchDetached;
			
			
		}
		if (pressurePlateInteractive)
		{
			pressurePlateInteractive.plateDown += OnPressurePlateDown;
		}

		if(bulletSwitch)
		{
			if(useMoveBackUpTimer)
			{
				// With the move-back-up timer the bullet switch only opens, since the timer closes
				// the door later; otherwise each hit toggles, reading _open at the moment it
				// fires.
				bulletSwitch.switchActivated += () => SetPillarDoorState(true);
			}
			else
			{
				bulletSwitch.switchActivated += () => SetPillarDoorState(!_open);
			}
		}

		if(keyBarrierCluster)
		{
			keyBarrierCluster.moveDownStartedEvent += KeyBarrierMoveDownStarted;
		}

		if (pressurePlate)
		{
			pressurePlate.plateDown += () =>
				SetPillarDoorState(true);
			pressurePlate.plateUp += () =>
				SetPillarDoorState(false);
		}
		if (triggerIfPlayerCarriesOrb)
		{
			triggerIfPlayerCarriesOrb.OnTriggerEnterEvent += TriggerIfPlayerCarriesOrb_OnTriggerEnterEvent;
		}

		_pillarStartPositions = new Vector3[pillars.Count];
		_pillarColliders = new Collider[pillars.Count];
		_moveDelays = new float[pillars.Count];
		for (int i = 0; i < pillars.Count; i++)
		{
			_pillarStartPositions[i] = pillars[i].position;
			// Falls back to a child collider when the pillar has none; the loops below use every
			// entry.
			_pillarColliders[i] = pillars[i].GetComponent<Collider>();

			if (_pillarColliders[i] == null && pillars[i].childCount > 0)
			{
				_pillarColliders[i] = pillars[i].GetComponentInChildren<Collider>();
			}

			_moveDelays[i] = Random.Range(0, maxOffset);
		}
		// Zeroing one random entry makes at least one pillar move without delay.
		_moveDelays[Random.Range(0, _moveDelays.Length)] = 0;

		// Divides maxOffset by the largest delay, so the spread is rescaled until the latest
		// pillar starts exactly maxOffset late. Example: delays 0, 0.3, 0.6 with maxOffset 1
		// become 0, 0.5, 1. If every delay came out 0, they all stay 0.
		var largestDelay = _moveDelays.Aggregate(0.0f, (current, t) => Mathf.Max(t, current));
		var max = largestDelay > 0 ? maxOffset / largestDelay : 0;
		for (int i = 0; i < _moveDelays.Length; i++)
		{
			_moveDelays[i] *= max;
		}
		
		for (int i = 0; i < _pillarColliders.Length; i++)
		{
			_pillarColliders[i].enabled = true;
		}

		// Snaps to the start pose without animation; with startDown this lowers every pillar and
		// disables its colliders.
		SetPillarDoorStateImmediately(startDown);
		
		if(playerInsideBlockadeTrigger)
		{
			playerInsideBlockadeTrigger.OnTriggerEnterEvent += PlayerInsideBlockadeTrigger_OnTriggerEnterEvent;
			playerInsideBlockadeTrigger.OnTriggerExitEvent += PlayerInsideBlockadeTrigger_OnTriggerExitEvent;
		}

		if(!startDown)
		{
			// The closing branch in Update runs while moveTimer is above -maxOffset, so with
			// fixedDelay 0 it runs for maxOffset seconds, and a fixedDelay of at least maxOffset
			// skips it.
			moveTimer = -fixedDelay;
		}

		foreach (var particleSystem in waterRipples)
		{
			// Update plays and stops each ripple together with the pillar of the same index.
			particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			var main = particleSystem.main;
			main.playOnAwake = false;
			main.loop = true;
		}
	}

	/// <summary>
	/// Lowers every pillar for a loaded state, hides the carried-orb trigger and disables this
	/// component so Update stops; it reads _pillarStartPositions, so Start must have run. _open and
	/// the colliders are left unchanged.
	/// </summary>
	public void SetLoad_LoadDownAndDone()
	{
		for (int i = 0; i < pillars.Count; i++)
		{
			pillars[i].position = _pillarStartPositions[i] + Vector3.down * moveDownDistance;
		}

		if(triggerIfPlayerCarriesOrb)
		{
			triggerIfPlayerCarriesOrb.gameObject.SetActive(false);
		}
		
		enabled = false;
	}

	private void TriggerIfPlayerCarriesOrb_OnTriggerEnterEvent(Collider coll)
	{
		// The finished flag is set on the first entry with an orb, even if the door was already in
		// the requested state.
		if (triggeredByPlyerCarryingOrb_finished) return;
		
		if(coll == Globals.player.collider && Globals.player.GetCarriedOrb() != null)
		{
			if(triggerIfPlayerCarriesOrb_moveDown)
			{
				if(!_open)
				{
					SetPillarDoorState(true);
				}
			}
			else
			{
				if(_open)
				{
					SetPillarDoorState(false);
				}
			}

			triggeredByPlyerCarryingOrb_finished = true;
		}
	}

	/// <summary>
	/// Keeps the door open by turning off the move-back-up timer, and doubles openDuration, which
	/// slows later moves and lengthens timerMax; each call doubles it again.
	/// </summary>
	private void KeyBarrierMoveDownStarted()
	{
		SetPillarDoorState(true);
		useMoveBackUpTimer = false;
		openDuration *= 2;
	}

	void PlayerInsideBlockadeTrigger_OnTriggerEnterEvent(Collider coll)
	{
		if(coll == Globals.player.collider)
		{
			playerInsideBlockade = true;
		}
	}

	void PlayerInsideBlockadeTrigger_OnTriggerExitEvent(Collider coll)
	{
		if(coll == Globals.player.collider)
		{
			playerInsideBlockade = false;
		}
	}

	public void MoveDown()
	{
		SetPillarDoorState(true);
	}

	private void OnPressurePlateDown()
	{
		SetPillarDoorState(!_open);
	}

	private void OnOrbSwitchAttached()
	{
		// Attaching moves the pillars away from their start pose and detaching returns them,
		// whichever way startDown set that pose.
		SetPillarDoorState(!startDown);
	}

	private void OnOrbSwitchDetached()
	{
		SetPillarDoorState(startDown);
	}
	
	/// <summary>
	/// The timer is reset rather than continued: opening restarts at -openDelay, so pillars wait
	/// openDelay plus their own delay, and closing restarts at openDuration, where every pillar's
	/// closing input is at or below 0.
	/// </summary>
	private void SetPillarDoorState(bool state)
	{
		_open = state;
		
		if (_open)
		{
			moveTimer = -openDelay;
			Audio.Play(audDown, this);
			if (slideDownParticles != null)
			{
				slideDownParticles.Play(true);
			}
		}
		else
		{
			moveTimer = openDuration;
			Audio.Play(audUp, this);
			if (slideUpParticles != null)
			{
				slideUpParticles.Play(true);
			}
		}
		if(navMeshObstacle)
		{
            navMeshObstacle.enabled = !_open;
		}

		if(rumbleMove != null)
		{
			RumbleManager.Rumble(rumbleMove, gameObject);
		}

		// Closing re-enables the colliders at once; opening disables them at once only without an
		// openCollisionDelay, otherwise Update does it later.
		if(!_open || openCollisionDelay <= 0) 
		{
			foreach (Collider col in _pillarColliders)
			{
				col.enabled = !_open;
			}
		}	

		for (int i = 0; i < pillars.Count; i++)
		{
			// Each move draws fresh delays between 0 and 0.5 seconds with one random pillar at 0;
			// these are not rescaled to maxOffset as in Start.
			_moveDelays[i] = Random.Range(0, 0.5f);
		}
		_moveDelays[Random.Range(0, _moveDelays.Length)] = 0;

		// While the pillars rise, their own colliders are swapped for the static ones.
		if(!_open && pillarsMoveBackUpStaticColliders.Count > 0)
		{
			for (int i = 0; i < pillarsMoveBackUpStaticColliders.Count; i++)
			{
				pillarsMoveBackUpStaticColliders[i].enabled = true;
			}

			for (int i = 0; i < _pillarColliders.Length; i++)
			{
				_pillarColliders[i].enabled = false;
			}
		}
	}

	void SetPillarDoorStateImmediately(bool state)
	{
		_open = state;

		if(navMeshObstacle)
		{
            navMeshObstacle.enabled = !_open;
		}

		foreach (Collider col in _pillarColliders)
		{
			col.enabled = !_open;
		}

		if (_open)
		{
			moveTimer = openDuration;
			
			for (int i = 0; i < pillars.Count; i++)
			{
				pillars[i].transform.position = _pillarStartPositions[i] + Vector3.down * moveDownDistance;
			}
		}else{
			moveTimer = 0;
		}
	}

	private void Update()
	{
		// orbSwitchWithCoverActive latches, so only the first orb fully in place closes the cover
		// and moves the pillars down; the cover reopens when the opening finishes.
		if (!ObjectUtils.IsNull(orbSwitchWithCover) && !orbSwitchWithCoverActive && orbSwitchWithCover.orbContainer.OrbFullyInPlace())
		{
			orbSwitchWithCoverActive = true;
			orbSwitchWithCover.Close();
			MoveDown();
		}

		if(_moveBackUpTimerActive)
		{
			_moveBackUpTimer += Time.deltaTime;
			if(_moveBackUpTimer >= moveBackUpTime && !playerInsideBlockade)
			{
				_moveBackUpTimerActive = false;
				SetPillarDoorState(false);
			}
		}
		// Gives the most delayed pillar time to finish. Example: openDuration 2 and maxOffset 1
		// give timerMax 3, and a pillar delayed by 1 reaches input (3 - 1) / 2 = 1 at that point.
		var timerMax = openDuration + maxOffset;
		if (_open && moveTimer < timerMax)
		{
			var prevTimer = moveTimer;
			moveTimer += Time.deltaTime;

			for (int i = 0; i < pillars.Count; i++)
			{
				var pillar = pillars[i];
				// A curve value below 0 lifts the pillar above its start through LerpUnclamped,
				// while Min(1, frac) stops it at moveDownDistance even if the curve overshoots.
				float frac = moveCurve.Evaluate((moveTimer - _moveDelays[i]) / openDuration);
				pillar.transform.position = Vector3.LerpUnclamped(_pillarStartPositions[i],
					_pillarStartPositions[i] + Vector3.down * moveDownDistance,
					Mathf.Min(1, frac));

				if (frac < 0)
				{
					// While lifted, the pillar spins about its local Y axis at 90 * twistSpeed *
					// |frac| degrees per second.
					pillar.transform.localRotation *=
						Quaternion.Euler(0, 90 * twistSpeed * -frac * Time.deltaTime, 0);
				}

				// A ripple plays whenever it is not playing, and stops emitting once its pillar
				// reaches 95 percent of the drop.
				if (i < waterRipples.Length)
				{
					if (waterRipples[i].isPlaying)
					{
						if (frac >= 0.95f)
						{
							waterRipples[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
						}
					}
					else
					{
						waterRipples[i].Play(true);
					}
				}

			}

			// Fires only on the frame moveTimer crosses openCollisionDelay, comparing against its
			// value before this frame's step.
			if (_open && openCollisionDelay > 0 && moveTimer >= openCollisionDelay && prevTimer < openCollisionDelay)
			{
				foreach (Collider col in _pillarColliders)
				{
					col.enabled = false;
				}
			}

			// Runs once per opening, because on the next frame moveTimer < timerMax is false.
			if (moveTimer >= timerMax)
			{
				foreach (var particleSystem in waterRipples)
				{
					particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
				}
				if(!ObjectUtils.IsNull(orbSwitchWithCover) && orbSwitchWithCover.IsFullyClosed())
				{
					orbSwitchWithCover.Open();
				}
				if(useMoveBackUpTimer)
				{
					_moveBackUpTimerActive = true;
					_moveBackUpTimer = 0;
					moveTimer = timerMax;
				}
			}
		}
		else if (!_open && moveTimer > -maxOffset)
		{
			moveTimer -= Time.deltaTime;

			float maxBump = 0;

			for (int i = 0; i < pillars.Count; i++)
			{
				var pillar = pillars[i];

				// Example with openDuration 2 and delay 0.5: at moveTimer 2 the input is 1 - 2.5 /
				// 2 = -0.25, at 0 it is 0.75, and it reaches 1 at -0.5, which is why the timer
				// runs down to -maxOffset.
				float frac = moveCurve.Evaluate(1 - ((moveTimer + _moveDelays[i]) / openDuration));
				if (frac > maxBump)
				{
					maxBump = frac;
				}

				// Max(0, frac) keeps the pillar from going below its lowered position, while
				// values above 1 overshoot past the start.
				pillar.transform.position = Vector3.LerpUnclamped(
					_pillarStartPositions[i] + Vector3.down * moveDownDistance, _pillarStartPositions[i],
					Mathf.Max(0, frac));
				if (frac < 0)
				{
					// frac is negative here, so this twist turns the opposite way to the opening
					// twist.
					pillar.transform.localRotation *=
						Quaternion.Euler(0, 90 * twistSpeed * frac * Time.deltaTime, 0);
				}

				if (i < waterRipples.Length)
				{
					if (waterRipples[i].isPlaying)
					{
						if (frac > 0.95f)
						{
							waterRipples[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
						}
					}
					else if (frac > 0.05f && frac < 0.95f)
					{
						waterRipples[i].Play(true);
					}
				}
			}

			// The branch runs only while moveTimer is above -maxOffset, so this holds at most once
			// per closing, on the frame the timer drops below it; the collider swap is undone only
			// if the bullet switch is on at that moment.
			if (moveTimer < -maxOffset && bulletSwitch && bulletSwitch.IsSwitchOn())
			{
				bulletSwitch.UnlockSwitch();
				if(pillarsMoveBackUpStaticColliders.Count > 0)
				{
					for (int i = 0; i < pillarsMoveBackUpStaticColliders.Count; i++)
					{
						pillarsMoveBackUpStaticColliders[i].enabled = false;
					}

					for (int i = 0; i < _pillarColliders.Length; i++)
					{
						_pillarColliders[i].enabled = true;
					}
				} 
			}
		}
	}
}
