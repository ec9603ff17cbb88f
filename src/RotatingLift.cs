/*
 * Moves a lift platform between two posed transforms. A travel fraction from 0 (targetDown) to 1
 * (targetUp) is passed through moveCurve and blended into position and rotation. Move orders come
 * from an orb switch, from pressure plates while the lift is idle, or from polling an orb
 * container. FixedUpdate advances the motion only in the two moving states. It closes the station
 * door when the lift leaves an end, and UpdateMoving opens it again on arrival. Update fades the
 * glow pods and raises the start and stop events when moving begins or ends.
 */
using UnityEngine;

public class RotatingLift : MonoBehaviour
{
	public enum MyState
	{
		idleUp,
		movingDown,
		idleDown,
		movingUp
	}

	[Space]
	public bool startUp = true;

	public float movementTime = 3f;

	public float accel = 2f;

	public AnimationCurve moveCurve;

	public OrbSwitch orbSwitch;

	public OrbContainer activateViaOrbContainer;

	public Transform targetUp;

	public Transform targetDown;

	public LiftStation liftStationUp;

	public LiftStation liftStationDown;

	public Collider doorUp;

	public Collider doorDown;

	public PressurePlateInteractive pressurePlateInteractive;

	public PressurePlateInteractive extraPressurePlateInteractive;

	public OrbSwitchForLiftAnimation orbContainerWithCover;

	public Collider optionalEnableThisEarlyWhenOrbIsOnSwitch;

	public UniverseEvent evtStart;

	public UniverseEvent evtStop;

	[Space]
	public RumbleSettings rumbleImpact;

	public MovingGround movingGround;

	public Renderer glowPodsRenderer;

	private Color glowPodsStartEmissionColor;

	private Rigidbody myRigidBody;

	private bool isMovingOld;

	[ReadOnly]
	public MyState myState;

	private float targetFrac;

	private bool futureMovesDisabled;

	private float posFrac;

	private float currentSpeed;

	private bool unlockPressurePlateDisabled;

	private float allowRumbleTimer;

	private Vector3 prevPos;

	private float currentGlowPodsFrac;

	private void Start()
	{
		if (glowPodsRenderer)
		{
			// Gives the renderer its own copy of the material, so emission changes don't reach
			// other renderers that share the original.
			glowPodsRenderer.sharedMaterial = new Material(glowPodsRenderer.sharedMaterial);
			glowPodsStartEmissionColor = glowPodsRenderer.sharedMaterial.GetColor("_EmissionColor");
			glowPodsRenderer.sharedMaterial.SetColor("_EmissionColor", Color.black);
		}
		if (startUp)
		{
			myState = MyState.idleUp;
			liftStationUp.SetState(true);
			liftStationDown.SetState(false);
			doorUp.enabled = false;
			targetFrac = 1f;
			posFrac = 1f;
		}
		else
		{
			myState = MyState.idleDown;
			liftStationUp.SetState(false);
			liftStationDown.SetState(true);
			doorDown.enabled = false;
			targetFrac = 0f;
			posFrac = 0f;
		}
		if ((bool)orbSwitch)
		{
			orbSwitch.orbAttached += OnOrbAttached;
			orbSwitch.orbDetached += OnOrbDetached;
		}
		if ((bool)pressurePlateInteractive)
		{
			pressurePlateInteractive.plateDown += OnPressurePlateDown;
		}
		if ((bool)extraPressurePlateInteractive)
		{
			extraPressurePlateInteractive.plateDown += OnPressurePlateDown;
		}
		myRigidBody = base.gameObject.GetComponentNoAlloc<Rigidbody>();
		movingGround.SetRigidBody(myRigidBody);
	}

	/// <summary>
	/// Snaps the lift to the bottom and the idle-down state whatever startUp says, with the bottom
	/// station open and the top door collider enabled.
	/// </summary>
	public void LoadCompleted()
	{
		liftStationDown.SetState(true);
		liftStationUp.SetState(false);
		doorDown.enabled = false;
		doorUp.enabled = true;
		targetFrac = 0f;
		posFrac = 0f;
		myRigidBody.MovePosition(targetDown.position);
		myRigidBody.MoveRotation(targetDown.rotation);
		myState = MyState.idleDown;
	}

	public bool IsMoving()
	{
		return myState == MyState.movingDown || myState == MyState.movingUp;
	}

	private void OnPressurePlateDown()
	{
		// Plates only take effect when the lift is idle. Each press sends the lift to the other
		// end and closes the orb cover if an orb is present.
		if (myState == MyState.idleDown)
		{
			MoveUp();
			if (orbContainerWithCover.orbContainer.GetOrb() != null)
			{
				orbContainerWithCover.Close();
			}
		}
		else if (myState == MyState.idleUp)
		{
			MoveDown();
			if (orbContainerWithCover.orbContainer.GetOrb() != null)
			{
				orbContainerWithCover.Close();
			}
		}
	}

	private void OnOrbAttached()
	{
		// An attached orb sends the lift away from its starting end, and a detached orb brings it
		// back.
		if (startUp)
		{
			MoveDown();
		}
		else
		{
			MoveUp();
		}
	}

	public void MoveUp()
	{
		if (!futureMovesDisabled)
		{
			// Resetting the rumble timer means only time spent at near-full speed during this trip
			// can trigger the arrival rumble. Orders given after DisableFutureMoveOrders are
			// ignored.
			allowRumbleTimer = 0f;
			targetFrac = 1f;
			myState = MyState.movingUp;
		}
	}

	public void MoveDown()
	{
		if (!futureMovesDisabled)
		{
			allowRumbleTimer = 0f;
			targetFrac = 0f;
			myState = MyState.movingDown;
		}
	}

	public void DisableFutureMoveOrders()
	{
		futureMovesDisabled = true;
	}

	private void OnOrbDetached()
	{
		if (startUp)
		{
			MoveUp();
		}
		else
		{
			MoveDown();
		}
	}

	public void DisableUnlockPressurePlate()
	{
		unlockPressurePlateDisabled = true;
	}

	private void UpdateMoving()
	{
		float targetSpeed = 0f;
		// The target speed is -1 or 1 only while the lift hasn't reached the target end. At the
		// end it is 0, which lets currentSpeed ease down.
		if (targetFrac == 0f)
		{
			if (posFrac > 0f)
			{
				targetSpeed = -1f;
			}
		}
		else if (targetFrac == 1f && posFrac < 1f)
		{
			targetSpeed = 1f;
		}
		float currentAccel = accel;
		// Acceleration is boosted near either end, up to five times accel. For example, a posFrac
		// of 0.15 gives InverseLerp(0.3, 0, 0.15) = 0.5, so the acceleration is accel × 3. Between
		// 0.3 and 0.7 it stays at accel.
		if (posFrac < 0.5f)
		{
			currentAccel = accel * (1f + 4f * Mathf.InverseLerp(0.3f, 0f, posFrac));
		}
		if (posFrac > 0.5f)
		{
			currentAccel = accel * (1f + 4f * Mathf.InverseLerp(0.7f, 1f, posFrac));
		}
		currentSpeed = Mathf.MoveTowards(currentSpeed, targetSpeed, Time.deltaTime * currentAccel);
		// Dividing by movementTime means a full trip at speed 1 takes movementTime seconds, not
		// counting acceleration.
		posFrac += currentSpeed * Time.deltaTime / movementTime;
		// Counts time spent above 0.9 speed. Arrival rumbles only after more than 0.25 seconds of
		// this, so short hops stay quiet.
		if (Mathf.Abs(currentSpeed) > 0.9f)
		{
			allowRumbleTimer += Time.deltaTime;
		}
		// Clamping and zeroing the speed at each end keeps posFrac within 0..1 for the curve and
		// the lerps.
		if (posFrac >= 1f)
		{
			posFrac = 1f;
			currentSpeed = 0f;
		}
		else if (posFrac <= 0f)
		{
			posFrac = 0f;
			currentSpeed = 0f;
		}
		float frac = moveCurve.Evaluate(posFrac);
		myRigidBody.MovePosition(Vector3.Lerp(targetDown.position, targetUp.position, frac));
		myRigidBody.MoveRotation(Quaternion.Lerp(targetDown.rotation, targetUp.rotation, frac));
		// Arrival fires once: targetSpeed is nonzero only when travel was still wanted, and the station
		// door check blocks repeats.
		if (posFrac <= 0f && !liftStationDown.IsDoorOpen() && targetSpeed < 0f)
		{
			liftStationDown.OpenDoor();
			doorDown.enabled = false;
			if (allowRumbleTimer > 0.25f)
			{
				RumbleManager.Rumble(rumbleImpact, base.gameObject);
			}
			myState = MyState.idleDown;
			if ((bool)orbContainerWithCover && orbContainerWithCover.orbContainer.GetOrb() != null)
			{
				orbContainerWithCover.Open();
				if (!unlockPressurePlateDisabled)
				{
					pressurePlateInteractive.Unlock();
				}
			}
		}
		if (posFrac >= 1f && !liftStationUp.IsDoorOpen() && targetSpeed > 0f)
		{
			liftStationUp.OpenDoor();
			doorUp.enabled = false;
			if (allowRumbleTimer > 0.25f)
			{
				RumbleManager.Rumble(rumbleImpact, base.gameObject);
			}
			myState = MyState.idleUp;
			if ((bool)orbContainerWithCover && orbContainerWithCover.orbContainer.GetOrb() != null)
			{
				orbContainerWithCover.Open();
				if (!unlockPressurePlateDisabled)
				{
					pressurePlateInteractive.Unlock();
				}
			}
		}
	}

	private void UpdateActivateViaOrbContainer()
	{
		if (startUp)
		{
			// Only lifts that start at the top are driven by the container: an orb fully in place
			// sends the lift down, and otherwise it goes back up. The state checks stop the order
			// from being re-issued every step, which would keep resetting the rumble timer.
			if (activateViaOrbContainer.OrbFullyInPlace() && myState != MyState.movingDown && myState != MyState.idleDown)
			{
				MoveDown();
			}
			else if (!activateViaOrbContainer.OrbFullyInPlace() && myState != MyState.movingUp && myState != MyState.idleUp)
			{
				MoveUp();
			}
		}
	}

	private void FixedUpdate()
	{
		if (activateViaOrbContainer != null && optionalEnableThisEarlyWhenOrbIsOnSwitch != null)
		{
			// The optional collider is enabled as soon as the container holds any orb, before the
			// orb is fully in place.
			optionalEnableThisEarlyWhenOrbIsOnSwitch.enabled = activateViaOrbContainer.GetOrb() != null;
		}
		if ((bool)activateViaOrbContainer)
		{
			UpdateActivateViaOrbContainer();
		}
		switch (myState)
		{
		case MyState.movingDown:
		case MyState.movingUp:
			UpdateMoving();
			break;
		case MyState.idleDown:
		case MyState.idleUp:
			break;
		}
		if ((bool)pressurePlateInteractive)
		{
			// The plate is sealed off until the covered container's orb is fully in place.
			pressurePlateInteractive.SetIsSealedOff(!orbContainerWithCover.orbContainer.OrbFullyInPlace());
		}
		// Once the lift leaves an end, that station's door closes and the blocking collider comes
		// back on.
		if (posFrac > 0f && liftStationDown.IsDoorOpen())
		{
			doorDown.enabled = true;
			liftStationDown.CloseDoor();
		}
		if (posFrac < 1f && liftStationUp.IsDoorOpen())
		{
			doorUp.enabled = true;
			liftStationUp.CloseDoor();
		}
		// Gives MovingGround the platform's velocity from this step's displacement, for example
		// 0.1 units over 0.02 seconds gives 5 units per second.
		movingGround.velocity = (myRigidBody.transform.position - prevPos) / Time.deltaTime;
		prevPos = myRigidBody.transform.position;
	}

	private void Update()
	{
		if (!glowPodsRenderer)
		{
			return;
		}
		float to = 0f;
		if (orbSwitch != null && orbSwitch.GetOrbInSwitch() != null)
		{
			to = 1f;
		}
		else if (pressurePlateInteractive != null && pressurePlateInteractive.GetIsLocked())
		{
			to = 1f;
		}
		currentGlowPodsFrac = Mathf.MoveTowards(currentGlowPodsFrac, to, Time.deltaTime * 4f);
		// Emission runs from 25% of the original colour up to 100% as currentGlowPodsFrac rises. A
		// rate of 4 per second makes the fade take 0.25 seconds.
		glowPodsRenderer.sharedMaterial.SetColor("_EmissionColor", 0.25f * glowPodsStartEmissionColor + 0.75f * glowPodsStartEmissionColor * currentGlowPodsFrac);
		bool isMoving = IsMoving();
		// Events fire only when the moving state changes, not every frame.
		if (isMovingOld != isMoving)
		{
			if (isMoving)
			{
				UniverseEvent.Trigger(evtStart, this, "evtStart");
			}
			else
			{
				UniverseEvent.Trigger(evtStop, this, "evtStop");
			}
			isMovingOld = isMoving;
		}
	}
}
