/*
 * Drives a lift that rises and turns as the pull rotater's pull fraction goes from 0 to 1, and
 * ties the rest of the scene to that motion. Attaching an orb to the switch unlocks the rotater
 * and opens the zipper, and detaching it locks the rotater again. While the orb sits in the switch
 * and the player carries an orb, Update pans the camera target halfway towards the switch.
 * FixedUpdate moves the rigidbody, feeds its velocity to the moving ground, and closes the
 * emitter, door and reveal trigger while the lift is between its ends. After LoadFinished, both
 * update loops return at once and the lift stays in its top pose.
 */
using UnityEngine;

public class Cloak_PullRotatingPlatform : MonoBehaviour
{
	public PullRotater pullRotater;
	public OrbSwitch orbSwitch;
	public Transform upTarget;
	public Animator tranversiumEmitterAnimator;
	public MovingGround movingGround;
	public InvisibleBridge endPieceToToggle;
	public Transform customCameraTarget;
	public RevealObjectTrigger revealObjectTriggerToDisable;
	public FadeTransversiumLogic fadeTransversiumLogic;
	public GameObject tentaclesParent;

	private static readonly int _isOpen = Animator.StringToHash("_isOpen");
	private static readonly int Open = Animator.StringToHash("Open");
	private static readonly int Close = Animator.StringToHash("Close");

	private Vector3 startPos;
	private Rigidbody myRigidBody;
	private OrbContainer orbSwitchContainer;
	private bool emitterOpen = true;
	public Collider extraDoor;
	public Animator zipperAnimator;

	[Space]
	public AudioSourceController aurLiftComplete;
	public AudioSourceController aurLiftRotateStart;
	public AudioSourceController aurLiftRotateStop;
	public AudioSourceController audOpenZipper;
	public AudioSourceController audCloseZipper;
	public AudioSourceController audDrop;

	public UniverseEvent evtLiftInitialMovement;


	private float timeSincePullOrbCarried = 1000.0f;

	void Start ()
	{
		// Stays locked until an orb is attached to the switch, when OrbSwitch_orbAttached unlocks
		// it.
		pullRotater.Lock();


		if (zipperAnimator != null)
		{
			zipperAnimator.keepAnimatorStateOnDisable = true;

			// Jumps to the end of the Close state (normalized time 1), so the zipper starts shut
			// instead of playing its closing animation.
			zipperAnimator.Play(Close, 0, 1.0f);
		}


		orbSwitch.orbAttached += OrbSwitch_orbAttached;
		orbSwitch.orbDetached += OrbSwitch_orbDetached;

		startPos = transform.position;
		myRigidBody = GetComponent<Rigidbody>();
		// Seeds the previous position so the first FixedUpdate velocity is measured from the real
		// start point rather than from the origin.
		prevPos = myRigidBody.transform.position;

		orbSwitchContainer = orbSwitch.GetComponentNoAlloc<OrbContainer>();

		tranversiumEmitterAnimator.keepAnimatorStateOnDisable = true;
	}

	/// <summary>
	/// Puts the lift straight into the pose that pull fraction 1 gives: 180 degrees of yaw, at the
	/// up target. Setting loadedAsFinished makes Update and FixedUpdate return early, so nothing
	/// moves the lift back afterwards.
	/// </summary>
	public void LoadFinished()
	{
		myRigidBody.transform.rotation = Quaternion.Euler(0, 180, 0);
		myRigidBody.transform.position = upTarget.position;
		endPieceToToggle.gameObject.SetActive(true);
		tentaclesParent.SetActive(false);
		loadedAsFinished = true;
	}


	void OrbSwitch_orbDetached()
	{
		pullRotater.Lock();
		orbIsInSwitch = false;

		if (zipperAnimator != null)
		{
			zipperAnimator.CrossFadeInFixedTime(Close, 0.05f);
			Audio.Play(audCloseZipper, this);
		}
	}

	void OrbSwitch_orbAttached()
	{
		pullRotater.Unlock();
		orbIsInSwitch = true;


		Audio.Play(audDrop, this);

		if (zipperAnimator != null)
		{
			zipperAnimator.CrossFadeInFixedTime(Open, 0.05f);
			Audio.Play(audOpenZipper, this);
		}
	}


	private bool customCameraActive;
	/// <summary>
	/// Blend from 0 (camera target on the player) to 1 (halfway between player and switch). It
	/// moves 0.75 per second, so a full swing takes about 1.33 seconds.
	/// </summary>
	private float customCameraFrac = 0.0f;
	private bool firstUpdate = true;
	private bool orbIsInSwitch;
	private bool loadedAsFinished;


	void Update()
	{
		if (loadedAsFinished)
		{
			return;
		}


		// With no orb carried there can be no pulling, so the rotate-stop sound plays once if
		// pulling was on.
		if (Globals.player.GetCarriedOrb() == null)
		{
			SetIsPulling(false);
		}


		if (!customCameraActive && orbIsInSwitch && Globals.player.GetCarriedOrb() != null)
		{
			customCameraTarget.position = Globals.player.transform.position;

			Globals.cameraScript.SetCameraTarget(customCameraTarget);
			customCameraActive = true;
		}


		if (customCameraActive)
		{
			if (orbIsInSwitch)
			{
				customCameraFrac = Mathf.MoveTowards(customCameraFrac, 1, Time.deltaTime * 0.75f);
			}
			else
			{
				customCameraFrac = Mathf.MoveTowards(customCameraFrac, 0, Time.deltaTime * 0.75f);
			}

			// Example: with the player at x 0 and the switch at x 10, a blend of 1 puts the target
			// at x 5 and a blend of 0.5 puts it at x 2.5.
			Vector3 startToEnd = orbSwitch.transform.position - Globals.player.transform.position;

			customCameraTarget.position = Globals.player.transform.position + startToEnd * 0.5f * customCameraFrac;

			// The camera is handed back only after the blend has fully returned to the player, so
			// the release causes no jump.
			if (!orbIsInSwitch && customCameraFrac <= 0)
			{
				Globals.cameraScript.SetCameraTarget(null);
				customCameraActive = false;
			}
		}
	}

	void FixedUpdate()
	{
		if (loadedAsFinished)
		{
			return;
		}


		// The end piece is hidden on the first physics step. Because of the early return above,
		// this step never runs after LoadFinished has shown the piece.
		if (firstUpdate)
		{
			firstUpdate = false;
			endPieceToToggle.gameObject.SetActive(false);
		}


		// A fraction strictly between 0 and 1 means the lift has left an end, so the emitter
		// closes, the fade runs out, the reveal trigger turns off and the extra door is enabled.
		// Setting emitterOpen to false keeps this from repeating each step.
		if (emitterOpen && pullRotater.GetPullFracValue() < 1 && pullRotater.GetPullFracValue() > 0)
		{
			// _didMove makes the initial-movement event fire only on the first departure.
			if (!_didMove)
			{
				UniverseEvent.Trigger(evtLiftInitialMovement, this);
			}
			_didMove = true;
			emitterOpen = false;
			tranversiumEmitterAnimator.SetBool(_isOpen, false);
			fadeTransversiumLogic.StartFadeOut();
			revealObjectTriggerToDisable.SetTriggerEnabled(false);
			extraDoor.enabled = true;
			endPieceToToggle.gameObject.SetActive(true);
		}
		else if (!emitterOpen)
		{
			// Reaching either end reopens everything. The end piece is hidden again only at the
			// bottom (fraction 0), so it stays visible at the top.
			if (pullRotater.GetPullFracValue() >= 1 || pullRotater.GetPullFracValue() <= 0)
			{
				emitterOpen = true;

				Audio.Play(aurLiftComplete, this);

				tranversiumEmitterAnimator.SetBool(_isOpen, true);
				fadeTransversiumLogic.StartFadeIn();
				revealObjectTriggerToDisable.SetTriggerEnabled(true);
				extraDoor.enabled = false;

				if (pullRotater.GetPullFracValue() <= 0)
				{
					endPieceToToggle.gameObject.SetActive(false);
				}
			}
		}


		// Holding the pull orb resets the timer to 0, which stands for "carried now". Otherwise
		// the timer grows by the frame time.
		if (Globals.player.GetCarriedOrb() == pullRotater.pullPhysics.pullOrb)
		{
			timeSincePullOrbCarried = 0;

			bool state = pullRotater.GetNormalizedPullSpeed() > 0 && pullRotater.IsMoving();

			SetIsPulling(state);
		}
		else
		{
			timeSincePullOrbCarried += Time.deltaTime;
		}

		// The forced moving ground is set while the pull orb is carried. It is cleared only after
		// the orb has been out of hand for more than 2 seconds, so the player keeps riding the
		// lift for a while after letting go.
		if (Globals.player.GetCurrentMovingGround() == movingGround && timeSincePullOrbCarried > 2)
		{
			Globals.player.SetForcedCustomMovingGround(null);
		}
		else if (Globals.player.GetCurrentMovingGround() != movingGround && timeSincePullOrbCarried <= 0)
		{
			Globals.player.SetForcedCustomMovingGround(movingGround);
		}


		// Position and yaw both follow the pull fraction. For example, at 0.5 the lift is halfway
		// from startPos to upTarget and turned 90 degrees.
		Vector3 relativePos = Vector3.Lerp(startPos, upTarget.position, pullRotater.GetPullFracValue());

		myRigidBody.MovePosition(relativePos);

		Vector3 facingDown = new Vector3(0, 180 * pullRotater.GetPullFracValue(), 0);
		myRigidBody.MoveRotation(Quaternion.Euler(facingDown));

		// Ground velocity is the lift's own displacement this step, divided by the step time, plus
		// the pull physics' ground velocity.
		movingGround.velocity = (myRigidBody.transform.position - prevPos) / Time.deltaTime;
		movingGround.velocity += pullRotater.pullPhysics.GetGroundVelocity();
		prevPos = myRigidBody.transform.position;


		// Switch pick-up is blocked while the pull orb is carried and allowed again only after
		// 0.25 seconds without it. Between 0 and 0.25 seconds the flag keeps its last value.
		if (timeSincePullOrbCarried <= 0)
		{
			orbSwitchContainer.disablePickUp = true;
		}
		else if (timeSincePullOrbCarried > 0.25f)
		{
			orbSwitchContainer.disablePickUp = false;
		}
	}


	private bool _isPulling = false;
	private bool _didMove = false;

	private Vector3 prevPos;

	/// <summary>
	/// Plays the start or stop sound only when the state changes, so calling this every frame with
	/// the same value stays silent.
	/// </summary>
	private void SetIsPulling(bool state)
	{
		if (_isPulling == state)
		{
			return;
		}

		_isPulling = state;

		if (state)
		{
			Audio.Play(aurLiftRotateStart, this);
		}
		else
		{
			Audio.Play(aurLiftRotateStop, this);
		}
	}
}
