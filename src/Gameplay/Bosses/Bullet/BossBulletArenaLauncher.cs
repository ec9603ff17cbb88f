/*
 * Runs the scripted launcher sequence that fires the player across the boss arena, as a timed
 * state machine. ChangeState resets _stateTimer and does each state's entry work. Update advances
 * the per-state timers and picks the next state. LateUpdate pins the player during flight and
 * blends the main camera toward dummyCameraTransform with shake. The first run goes Dormant,
 * AttachAmbers, AwakenGun, then Charging once the orb container reports a pickup, then Launch,
 * then Finished, which disables the component. PlayerThrownOutByBossReset re-enables it in
 * ResetPreCharge, and the next pickup then runs a shortened charge that releases the camera on a
 * timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
	public class BossBulletArenaLauncher : MovingGround
	{
		/// <summary>
		/// States in the order the first run passes through them; ResetPreCharge is entered only
		/// from PlayerThrownOutByBossReset and waits there for the next orb pickup.
		/// </summary>
		public enum State
		{
			Dormant,
			AttachAmbers,
			AwakenGun,
			ResetPreCharge,
			Charging,
			Launch,
			Finished
		}

		public CollisionEvents awakenGunTrigger;
		public Vector3 jumpVelocity;
		private State _currentState;
		/// <summary>
		/// Seconds spent in the current state; ChangeState zeroes it, so every threshold in Update
		/// and LateUpdate counts from state entry.
		/// </summary>
		private float _stateTimer;
		private Vector3 _playerStartChargePosition;
		public OrbContainer orbContainer;
		public GameObject raisedCollider;
		public BossBulletDashOrb dashOrb;
		public Action onChargeStart;
		public Action onLaunch;
		public Action onPlayerLandedInArena;
		public GuidReference arenaShooterTempGunReference;
		private GameObject _arenaShooterTempGun;
		private Animator _arenaLauncherAnimator;
		public CameraShake.CameraShakeAnim cameraShakeAnim;
		public BossBulletCameraHandler bossBulletCameraHandler;
		private List<Bullet_AmberPod> _bullet_AmberPods;
		public ParticleSystem gunHousingParticles;
		public Transform dummyCameraTransform;
		public Animator sceneAnimator;
		public SmoothPath launchPath;
		/// <summary>
		/// Set true on Dormant entry and false on ResetPreCharge entry; it picks the full or
		/// shortened charge timing, the animations and the camera handling.
		/// </summary>
		private bool _firstLaunch;
		public Transform playerPosDummy;
		public float chargeRotateSpeed = 1f;
		private Quaternion _playerStartRot;
		public float launchRotationSpeed = 5f;
		private bool _playerHasEnteredGunArea;
		private bool _playerHasLanded;
		/// <summary>
		/// Launch-state times in seconds: landing effects begin at landingTime, and at finishTime
		/// the dash particles stop and Finished becomes possible once the player has ground.
		/// </summary>
		private const float landingTime = 3.33f;
		private const float finishTime = 6.33f;
		public ParticleSystem landParticles;
		private Vector3 _currentLookDirection = Vector3.forward;
		public float retryCamReleaseTimeStart = 3f;
		public float retryCamReleaseTimeEnd = 6f;
		/// <summary>
		/// Records whether Charging froze the player, so that Launch unfreezes exactly once.
		/// </summary>
		private bool _playerIsFrozen;
		private CompositorParams compositorParams;

		[Header("Audio")]
		public AudioSourceController audLauncherActivate;
		public AudioSourceController audLauncherChargeOrb;
		public AudioSourceController audKeyAmberCannonFire;
		public AudioSourceController audLauncherShoot;
		public AudioSourceController audPlayerLandImpact;
		public UniverseEvent evtLauncherActivate;
		public UniverseEvent evtLauncherShoot;
		public UniverseEvent evtLauncherLandImpact;

		[Header("Rumble")]
		public RumbleSettings rumbleAwakenGun;
		public RumbleSettings rumbleDoorOpen;
		public RumbleSettings rumbleChargeGun;
		public RumbleSettings rumbleShoot;
		public RumbleSettings rumbleLand;

		/// <summary>
		/// Last camera pose written while time was running; it is reused while Time.timeScale is
		/// zero so the camera holds still during a pause.
		/// </summary>
		private Vector3 _cachedCameraPos;
		private Quaternion _cachedCameraRot;

		private void Awake()
		{
			SceneActivator.SleepUntilScenesLoaded(this);
		}

		private void Start()
		{
			compositorParams = Globals.cameraScript.GetComponent<CompositorParams>();

			// Caches the field of view before any shake, so that LateUpdate can offset from it
			// each frame and Finished can restore it.
			cameraShakeAnim.startFov = compositorParams.fieldOfView;

			_arenaShooterTempGun = arenaShooterTempGunReference.gameObject;
			_arenaLauncherAnimator = _arenaShooterTempGun.GetComponent<Animator>();
			// keepAnimatorStateOnDisable keeps both animators' current states when they are
			// disabled, so the state-name checks in Update still see where they left off.
			_arenaLauncherAnimator.keepAnimatorStateOnDisable = true;

			sceneAnimator.keepAnimatorStateOnDisable = true;

			awakenGunTrigger.OnTriggerEnterEvent += EnterGunArea;
			orbContainer.orbPickUpEvent += OnOrbPickUp;

			ChangeState(State.Dormant);

			orbContainer.disablePutDown = true;
		}

		/// <summary>
		/// Creates the list on first use. Update indexes this list in Dormant, AttachAmbers and
		/// first-launch Charging, and Dormant advances only when exactly four registered pods have
		/// finished flying.
		/// </summary>
		public void AddKeyAmberPod(Bullet_AmberPod bullet_AmberPod)
		{
			if (_bullet_AmberPods == null)
			{
				_bullet_AmberPods = new List<Bullet_AmberPod>();
			}
			_bullet_AmberPods.Add(bullet_AmberPod);
		}

		public State GetState()
		{
			return _currentState;
		}

		/// <summary>
		/// Charging is entered only through the orb container's pickup event, from whatever state
		/// is current.
		/// </summary>
		private void OnOrbPickUp()
		{
			ChangeState(State.Charging);
		}

		private void EnterGunArea(Collider coll)
		{
			// Only the player's own collider counts; once set, the flag is never cleared here.
			if (coll != Globals.player.collider) return;
			_playerHasEnteredGunArea = true;
		}

		/// <summary>
		/// Re-enables the component because Finished sets enabled to false, then waits in
		/// ResetPreCharge for the next pickup.
		/// </summary>
		public void PlayerThrownOutByBossReset()
		{
			enabled = true;
			ChangeState(State.ResetPreCharge);
		}

		private void ChangeState(State newState)
		{
			// Enter states
			_stateTimer = 0f;
			// Entry actions run before _currentState is assigned, so anything they call still sees
			// the previous state.
			switch (newState)
			{
				case State.Dormant:
					//Launch jump trigger
					raisedCollider.SetActive(true);
					// Dormant shows the dash orb at a low 0.2 charge with launcher feedback off.
					dashOrb.SetLauncherControlFeedback(false);
					dashOrb.SetDashChargedAmount(0.2f);

					_firstLaunch = true;
					break;

				case State.AttachAmbers:
					awakenGunTrigger.gameObject.SetActive(false);
					gunHousingParticles.Play();
					UniverseEvent.Trigger(evtLauncherActivate, this, "evtLauncherActivate");
					break;

				case State.AwakenGun:
					sceneAnimator.Play("PreBulletBossSceneAnim_Awaken");

					Audio.Play(audLauncherActivate, this);
					RumbleManager.Rumble(rumbleAwakenGun, gameObject);
					break;

				case State.ResetPreCharge:
					// The gun animator is rewound to ResetPreCharge, and Charging checks for that
					// state name before playing Charge on retries.
					_arenaLauncherAnimator.Play("ResetPreCharge");

					_firstLaunch = false;
					raisedCollider.SetActive(false);

					sceneAnimator.Play("New State");

					// These values are written into the shared launchLauncherCameraSettings
					// object, so they persist for every later use of that object.
					bossBulletCameraHandler.launchLauncherCameraSettings.maxZoom = 5.5f;
					bossBulletCameraHandler.launchLauncherCameraSettings.minZoom = 5.5f;
					bossBulletCameraHandler.launchLauncherCameraSettings.playerWeight = 1f;
					bossBulletCameraHandler.launchLauncherCameraSettings.bossWeight = 0.7f;
					bossBulletCameraHandler.launchLauncherCameraSettings.arenaWeight = 0.3f;
					bossBulletCameraHandler.launchLauncherCameraSettings.playerOffset = new Vector3(0, 0, -7);

					// Turns the dash orb's collider back on for the retry.
					dashOrb.GetComponentNoAlloc<Orb>().TurnOnCollider();
					break;

				case State.Charging:
					Audio.Play(audLauncherChargeOrb, this);
					// The amber cannon sound plays only on the first launch, which is the only
					// time Update fires the pods from the gun.
					if (_firstLaunch)
						Audio.Play(audKeyAmberCannonFire, this);
					RumbleManager.Rumble(rumbleChargeGun, gameObject);

					// The launcher serves as the player's moving ground from the start of the
					// charge until Launch clears it with null.
					Globals.player.SetForcedCustomMovingGround(this);
					if (onChargeStart!=null)
					{
						onChargeStart();
					}

					raisedCollider.SetActive(true);
					dashOrb.SetLauncherControlFeedback(true);
					dashOrb.SetChargeParticles(true);
					dashOrb.SetDashChargedAmount(1f);

					// The player stays frozen through the charge and the flight; Launch unfreezes
					// them after 3.58 seconds.
					Globals.player.FreezePhysics();
					Globals.player.Freeze();
					_playerIsFrozen = true;

					Globals.player.playerAnimation.PlayBulletBossLaunch(!_firstLaunch);

					// The start position and graphics rotation are captured here as the fixed
					// endpoints that Update interpolates from.
					_playerStartChargePosition = Globals.player.transform.position;
					_playerStartRot = Globals.player.gfx.transform.localRotation;

					sceneAnimator.Play(_firstLaunch ? "PreBulletBossSceneAnim_Launch" : "PreBulletBossSceneAnim_LaunchShortened");

					// Cleared so that LandPlayer fires its effects once for this launch.
					_playerHasLanded = false;
					dashOrb.dash.ArenaCharge();
					break;

				case State.Launch:
					Audio.Play(audLauncherShoot, this);
					// Stops the charge rumble started on Charging entry before starting the shot
					// rumble.
					RumbleManager.StopRumble(rumbleChargeGun, gameObject);
					RumbleManager.Rumble(rumbleShoot, gameObject);
					UniverseEvent.Trigger(evtLauncherShoot, this, "evtLauncherShoot");

					Globals.player.SetForcedCustomMovingGround(null);
					if (onLaunch!=null)
					{
						onLaunch();
					}

					dashOrb.SetLauncherControlFeedback(false);
					dashOrb.SetChargeParticles(false);
					dashOrb.SetDashParticles(true);
					dashOrb.dash.ArenaLaunch();
					break;

				case State.Finished:
					// Restores the unshaken field of view, then disables the component, which
					// stops Update and LateUpdate until a reset re-enables it.
					compositorParams.fieldOfView = cameraShakeAnim.startFov;
					enabled = false;
					break;
			}

			// Change state
			_currentState = newState;
		}

		private void Update()
		{
			// prevTimer lets a one-shot event fire only on the frame where the timer crosses its
			// threshold.
			float prevTimer = _stateTimer;
			_stateTimer += Time.deltaTime;

			// Process update for state
			switch (_currentState)
			{
				case State.Dormant:
					int amberPodFinishedCount = 0;
					for (int i = 0 ; i < _bullet_AmberPods.Count ; i++)
					{
						if (_bullet_AmberPods[i].hasFinishedFlying)
						{
							amberPodFinishedCount++;
						}
					}
					// Needs both the trigger flag and exactly four finished pods; with any other
					// count the launcher stays dormant.
					if (_playerHasEnteredGunArea && amberPodFinishedCount == 4)
					{
						ChangeState(State.AttachAmbers);
					}
					break;

				case State.AttachAmbers:
					for (int i = 0 ; i < _bullet_AmberPods.Count ; i++)
					{
						if (!_bullet_AmberPods[i].StartedMoveIntoGun())
						{
							// Pods move into the gun staggered by index times 0.2 seconds: index 0
							// on the first frame, index 3 after 0.6 seconds.
							if (_stateTimer > (_bullet_AmberPods[i].index * 0.2f))
							{
								_bullet_AmberPods[i].MoveIntoGun();
							}
						}
					}

					// AwakenGun follows after 5 seconds whether or not every pod has started
					// moving.
					if (_stateTimer > (5f))
					{
						ChangeState(State.AwakenGun);
					}
					break;

				case State.AwakenGun:

					// From 2 seconds on, the gun's Awaken animation is started only while its
					// animator is still in Inactive, so it starts once.
					if (_stateTimer >= 2f)
					{
						if (_arenaLauncherAnimator.GetCurrentAnimatorStateInfo(0).IsName("Inactive"))
							_arenaLauncherAnimator.Play("Awaken");
					}

					// The door rumble fires only on the frame that crosses 20 seconds.
					if (_stateTimer >= 20f && prevTimer < 20f)
					{
						RumbleManager.Rumble(rumbleDoorOpen, gameObject);
					}

					// After 24 seconds the raised collider is dropped and the housing particles
					// are cleared; the activeSelf check makes this run once. AwakenGun has no
					// timed exit and waits for the orb pickup.
					if (_stateTimer > (24f) && raisedCollider.activeSelf)
					{
						raisedCollider.SetActive(false);
						gunHousingParticles.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
					}
					break;

				case State.Charging:
					
					// Vector3.Lerp clamps its factor, so the player slides to the start of the
					// launch path over 2 seconds and stays there; at 1 second they are halfway.
					Globals.player.transform.position = Vector3.Lerp(_playerStartChargePosition, launchPath.GetPosition(0f), _stateTimer / 2f);

					Vector3 lookDirection = Vector3.zero;
					// Only the z component is set, from the graphics' current z euler angle plus a
					// small step, and it is added to the player's position to form the desired
					// look target.
					lookDirection.z = Globals.player.gfx.transform.localRotation.eulerAngles.z + (Time.deltaTime * chargeRotateSpeed);
					
					// Quaternion.Slerp also clamps, so the graphics rotation settles to identity 1
					// second into the charge.
					Globals.player.gfx.transform.localRotation = Quaternion.Slerp(_playerStartRot, Quaternion.identity, _stateTimer);

					Globals.player.SetDesiredLookAt(Globals.player.transform.position + lookDirection);
					
					if (_firstLaunch)
					{
						if (_stateTimer >= 2f)
						{
							if (_arenaLauncherAnimator.GetCurrentAnimatorStateInfo(0).IsName("Awaken"))
								_arenaLauncherAnimator.Play("Charge");
						}

						for (int i = 0 ; i < _bullet_AmberPods.Count ; i++)
						{
							if (!_bullet_AmberPods[i].StartedLaunchSequence())
							{
								// On the first launch, pods fire from the gun at 1 + index*0.2
								// seconds; for example, index 2 fires at 1.4 seconds.
								if (_stateTimer > (1 + (_bullet_AmberPods[i].index * 0.2f)))
								{
									_bullet_AmberPods[i].LaunchFromGun();
								}
							}
						}
					}
					else
					{
						// On retries the gun animator goes from ResetPreCharge straight to Charge.
						if (_arenaLauncherAnimator.GetCurrentAnimatorStateInfo(0).IsName("ResetPreCharge"))
							_arenaLauncherAnimator.Play("Charge");
					}

					// Launch follows after 6.67 seconds on the first run, or after 4.67 seconds on
					// a retry.
					float chargeTime = (_firstLaunch ? 6.67f : 4.67f);
					if (_stateTimer > (chargeTime))
					{
						ChangeState(State.Launch);
					}
					break;

				case State.Launch:
					
					if (_stateTimer >= finishTime)
					{
						dashOrb.SetDashParticles(false);
					}
					
					// The checks run latest first, so each frame takes one branch. After 3.58
					// seconds the player is unfrozen once and the landing dash call is made.
					// Between 3.33 and 3.58 seconds LandPlayer runs. Between 1 and 3.33 seconds
					// the orb feedback is reset to its dormant look.
					if (_stateTimer >= (3.58f))
					{
						if (_playerIsFrozen)
						{
							Globals.player.UnFreeze();
							Globals.player.UnFreezePhysics();
							_playerIsFrozen = false;

						    dashOrb.dash.ArenaLaunchLanding();
						}
					}
					else if (_stateTimer >= landingTime)
					{
						LandPlayer();
					}
					else if (_stateTimer > 1f)
					{
						dashOrb.SetLauncherControlFeedback(false);
						dashOrb.SetDashChargedAmount(0.2f);
					}

					if (_stateTimer >= finishTime)
					{
						// Past finishTime, Finished waits until the player has a ground collider.
						// Calling LandPlayer again does no harm because it returns once
						// _playerHasLanded is set.
						if (Globals.player.GetCurrentGroundCollider() != null)
						{
							LandPlayer();
							ChangeState(State.Finished);
						}
					}
					break;

				case State.ResetPreCharge:
				case State.Finished:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void LandPlayer()
		{
			// This guard makes the landing effects and onPlayerLandedInArena fire once per launch;
			// Charging entry clears the flag.
			if (_playerHasLanded)
			{
				return;
			}

			dashOrb.SetDashParticles(false);

			_playerHasLanded = true;
			if (onPlayerLandedInArena!=null)
			{
				onPlayerLandedInArena();
			}
			// The land particles are moved to where the player is at the moment of landing.
			landParticles.transform.position = Globals.player.transform.position;
			landParticles.Play();
			Audio.Play(audPlayerLandImpact, this);
			RumbleManager.Rumble(rumbleLand, gameObject);
			UniverseEvent.Trigger(evtLauncherLandImpact, this, "evtLauncherLandImpact");
		}

		private void LateUpdate()
		{
			switch (_currentState)
			{
				// Launch states
				case State.Launch:
					// Hacky stuff to make the camera hold still when shooting
					if (_stateTimer < landingTime)
					{
						// Runs after Update on each flight frame before landingTime, overwriting
						// the player's position with playerPosDummy's.
						Vector3 prevPosition = Globals.player.transform.position;
						Globals.player.transform.position = playerPosDummy.position;
						Vector3 offsetDelta = prevPosition - Globals.player.transform.position;

						// offsetDelta is the old position minus the new one, so subtracting its
						// normal points the dash particles along the movement since the last
						// frame.
						dashOrb.dash.dashParticles.transform.LookAt(dashOrb.dash.dashParticles.transform.position - offsetDelta.normalized);
					}
					break;
			}

			// Camera stuff
			switch (_currentState)
			{
				// Dumb states
				case State.Dormant:
				case State.ResetPreCharge:
				case State.Finished:
					break;

				// Active states
				default:
					// Active states advance the shake clip by the frame time and sample its
					// rotation and field-of-view offset.
					Quaternion shakeUpper = Quaternion.identity;
					float shakeFovOffset = 0f;
					if (cameraShakeAnim != null)
					{
						cameraShakeAnim.time += Time.deltaTime;
						shakeUpper = Quaternion.Euler(cameraShakeAnim.GetRotationValues(cameraShakeAnim.time));
						shakeFovOffset = cameraShakeAnim.GetFovValues(cameraShakeAnim.time);
					}
					
					// The override blends come from animated scene parameters: 0 leaves the camera
					// where it is, and 1 puts it on the dummy.
					float camPosBlend = sceneAnimator.GetFloat("CameraOverridePosFrac");
					float camRotBlend = sceneAnimator.GetFloat("CameraOverrideRotFrac");

					if (!_firstLaunch)
					{
						if (_currentState == State.Launch)
						{
							// On a retry launch the blend is replaced by a timed release. It is 1
							// up to retryCamReleaseTimeStart, then eases by SmoothStep to 0 at
							// retryCamReleaseTimeEnd; with the defaults 3 and 6, it is 0.5 at 4.5
							// seconds.
							camPosBlend = Mathf.SmoothStep(0f, 1f, 1f - Mathf.InverseLerp(retryCamReleaseTimeStart, retryCamReleaseTimeEnd, _stateTimer));
							camRotBlend = Mathf.SmoothStep(0f, 1f, 1f - Mathf.InverseLerp(retryCamReleaseTimeStart, retryCamReleaseTimeEnd, _stateTimer));
						}
					}

					// While the game is paused, the camera is put back on the last cached pose
					// instead of blending.
					if (Time.timeScale == 0f)
					{
						Globals.cameraScript.transform.position = _cachedCameraPos;
						Globals.cameraScript.transform.rotation = _cachedCameraRot;
					}
					else
					{
						Vector3 playerRelativePos = dummyCameraTransform.position;
						// The target x is pulled 7.5 percent toward the current camera x; for
						// example, a dummy x of 10 and a camera x of 0 gives 9.25.
						playerRelativePos.x = Mathf.Lerp(playerRelativePos.x, Globals.cameraScript.transform.position.x, 0.075f);

						Globals.cameraScript.transform.position = Vector3.Lerp(Globals.cameraScript.transform.position, playerRelativePos, camPosBlend);
						Globals.cameraScript.transform.rotation = Quaternion.Slerp(Globals.cameraScript.transform.rotation, dummyCameraTransform.rotation, camRotBlend) * shakeUpper;

						_cachedCameraPos = Globals.cameraScript.transform.position;
						_cachedCameraRot = Globals.cameraScript.transform.rotation;
					}

					// The field of view is rebuilt from the cached start value each frame, so
					// shake offsets do not build up.
					compositorParams.fieldOfView = cameraShakeAnim.startFov + shakeFovOffset;
					break;
			}
		}
    }
}
