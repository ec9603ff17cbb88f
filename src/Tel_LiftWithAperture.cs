/*
 * Runs a lift with an aperture floor through four states. A pressure plate press starts the climb.
 * FixedUpdate moves the rigidbody between the start and target positions along moveAnimCurve over
 * moveTime, waits 1.5 s at the top, then returns. Update opens the aperture while moving up and
 * closes it while idle down, and leaves it as it is in the other states. Every physics step passes
 * the lift's velocity to the moving ground.
 */
using UnityEngine;

public class Tel_LiftWithAperture : MonoBehaviour
{
	private enum MyState
	{
		idleDown,
		movingUp,
		idleUp,
		movingDown
	}

	public PressurePlateInteractive pressurePlateInteractive;

	public AnimationCurve openAnimCurve;

	public AnimationCurve moveAnimCurve;

	public Collider liftCylinderColl;

	public Collider apertureFloorColl;

	public Transform apertureScaleBone;

	public MovingGround movingGround;

	public Transform targetTransform;

	public float moveTime = 2f;

	private Rigidbody myRigidBody;

	private MyState myState;

	private Vector3 startPos;

	private float openFrac;

	private Vector3 prevPos;

	private float stateTimer;

	private void Start()
	{
		pressurePlateInteractive.plateDown += OnPlateDown;
		myState = MyState.idleDown;
		myRigidBody = GetComponent<Rigidbody>();
		// The down position, used by both moves as the lower end.
		startPos = base.transform.position;
	}

	private void OnPlateDown()
	{
		myState = MyState.movingUp;
		stateTimer = 0f;
		// The cylinder collider is on and the aperture floor is off for the ride.
		liftCylinderColl.enabled = true;
		apertureFloorColl.enabled = false;
	}

	private void Update()
	{
		if (myState == MyState.movingUp)
		{
			// Opening takes about 1.33 s (1 / 0.75); closing below takes about 0.36 s (1 / 2.75).
			openFrac = Mathf.MoveTowards(openFrac, 1f, Time.deltaTime * 0.75f);
		}
		else if (myState == MyState.idleDown)
		{
			openFrac = Mathf.MoveTowards(openFrac, 0f, Time.deltaTime * 2.75f);
			// At openFrac 0.2 or less, the colliders swap and the plate unlocks. The enabled check
			// makes this happen once per close.
			if (openFrac <= 0.2 && !apertureFloorColl.enabled)
			{
				apertureFloorColl.enabled = true;
				liftCylinderColl.enabled = false;
				pressurePlateInteractive.Unlock(true);
			}
		}
		float openAmount = openAnimCurve.Evaluate(openFrac);
		// The aperture's X scale runs from 0.1 when closed to 13 when open.
		apertureScaleBone.transform.localScale = new Vector3(Mathf.Lerp(0.1f, 13f, openAmount), 1f, 11.25f);
	}

	private void FixedUpdate()
	{
		// Inside FixedUpdate, Time.deltaTime is the fixed step, so state timers count physics
		// time.
		stateTimer += Time.deltaTime;
		switch (myState)
		{
		case MyState.idleUp:
		{
			Vector3 playerToLift = base.transform.position - Globals.player.transform.position;
			playerToLift.y = 0f;
			if (stateTimer > 1.5f)
			{
				myState = MyState.movingDown;
				stateTimer = 0f;
				liftCylinderColl.enabled = true;
			}
			break;
		}
		case MyState.movingDown:
		{
			float moveFrac = Mathf.InverseLerp(0f, moveTime, stateTimer);
			moveFrac = moveAnimCurve.Evaluate(moveFrac);
			myRigidBody.MovePosition(Vector3.Lerp(targetTransform.position, startPos, moveFrac));
			// InverseLerp holds at 1 after moveTime, so the move ends only once the curve's last
			// key reaches 1.
			if (moveFrac >= 1f)
			{
				myState = MyState.idleDown;
				stateTimer = 0f;
			}
			break;
		}
		case MyState.movingUp:
		{
			float moveFrac = Mathf.InverseLerp(0f, moveTime, stateTimer);
			moveFrac = moveAnimCurve.Evaluate(moveFrac);
			myRigidBody.MovePosition(Vector3.Lerp(startPos, targetTransform.position, moveFrac));
			if (moveFrac >= 1f)
			{
				myState = MyState.idleUp;
				stateTimer = 0f;
				// The cylinder collider is turned off while the lift waits at the top.
				liftCylinderColl.enabled = false;
			}
			break;
		}
		case MyState.idleDown:
			break;
		}
		// Velocity is the position change over one fixed step.
		movingGround.velocity = (myRigidBody.transform.position - prevPos) / Time.deltaTime;
		prevPos = myRigidBody.transform.position;
	}
}
