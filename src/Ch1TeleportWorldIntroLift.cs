/*
 * Runs a lift that first needs both orb containers filled. Filling them grows the drones, and once
 * both are fully grown the pressure plate is unsealed. A plate press carries the lift along
 * flyPath for flyTime, holds it for a second, detaches the drones, and eases it down to
 * dropDownTarget. It then bounces it while turning it up to 15 degrees. FixedUpdate advances the
 * state and passes the lift's per-step motion to movingGround so riders move with it.
 */
using UnityEngine;

public class Ch1TeleportWorldIntroLift : MonoBehaviour {
	public PressurePlateInteractive pressurePlateInteractive;
	public MovingGround movingGround;
	public OrbContainer orbContainerLeft;
	public OrbContainer orbContainerRight;
	public Ch1TeleportWorldIntroLiftDrone droneLeft;
	public Ch1TeleportWorldIntroLiftDrone droneRight;
	public SmoothPath flyPath;
	public AnimationCurve flyAnimCurve;
	public float flyTime;
    public float dropTime = 1.5f;
    public float bumpTime = 0.5f;
	public Transform dropDownTarget;
	public AnimationCurve dropCurve;
	public AnimationCurve bumpCurve;
	public Collider[] walls;

	Rigidbody myRigidBody;
	MyState myState;

	float stateTimer;
	bool dronesGrown;

	Vector3 dropStartPos;

	/// <summary>
	/// Lets drone growth start only once, when both orbs are first fully in place.
	/// </summary>
	bool isSealedOff = true;
	Vector3 prevPos;
	void Awake() {
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	void Start() {
		myRigidBody = GetComponent<Rigidbody>();

		pressurePlateInteractive.SetIsSealedOff(true);
		pressurePlateInteractive.plateDown += ButtonPressed;
	}

	void UpdateIdle() {
		if (!dronesGrown && isSealedOff && orbContainerLeft.OrbFullyInPlace() && orbContainerRight.OrbFullyInPlace()) {
			isSealedOff = false;

			droneLeft.GrowDrone();
			droneRight.GrowDrone();

			dronesGrown = true;
        }

		// Checked on every idle step, so the plate is unsealed again each step once both drones
		// are fully grown.
		if (droneLeft.FullyGrown() && droneRight.FullyGrown()) {
			pressurePlateInteractive.SetIsSealedOff(false);
		}
	}

	public void ButtonPressed() {
		orbContainerLeft.disablePickUp = true;
		orbContainerRight.disablePickUp = true;
		// Also blocks drone growth from starting after the press, even if the orbs were never
		// placed.
		dronesGrown = true;

		myState = MyState.flying;
		stateTimer = 0;

		for (int i = 0; i < walls.Length; i++)
			walls[i].enabled = true;
	}

	void UpdateFly() {
		float frac = Mathf.InverseLerp(0, flyTime, stateTimer);
		frac = flyAnimCurve.Evaluate(frac);

		Vector3 targetPos = flyPath.GetPosition(frac);
		myRigidBody.MovePosition(targetPos);

		// The fraction clamps at 1, so the lift rests at the path's end for one extra second
		// before dropping.
		if (stateTimer >= flyTime + 1) {
			myState = MyState.dropDown;
			stateTimer = 0;
			dropStartPos = transform.position;

			droneLeft.Detach();
			droneRight.Detach();
		}
	}

	void UpdateDropDown() {
		float frac = Mathf.InverseLerp(0, dropTime, stateTimer);
		frac = dropCurve.Evaluate(frac);

		if (frac < 1) {
			Vector3 targetPos = Vector3.Lerp(dropStartPos, dropDownTarget.position, frac);
			myRigidBody.MovePosition(targetPos);
		} else {
			// Example: with dropTime 1.5, bumpTime 0.5 and stateTimer 1.75, bumpFrac is 0.5, the
			// height offset comes from the bump curve, and the yaw is 7.5 degrees.
			float bumpFrac = Mathf.InverseLerp(dropTime, dropTime + bumpTime, stateTimer);
			float bump = bumpCurve.Evaluate(bumpFrac);

			Vector3 targetPos = dropDownTarget.position + Vector3.up * bump;
			myRigidBody.MovePosition(targetPos);

			Vector3 rot = new Vector3(0, 15 * bumpFrac, 0);
			myRigidBody.MoveRotation(Quaternion.Euler(rot));

			if (bumpFrac >= 1) {
				myState = MyState.finished;

				for (int i = 0; i < walls.Length; i++)
					walls[i].enabled = false;
			}
		}
	}

	void FixedUpdate() {
		// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so flyTime, dropTime and
		// bumpTime are counted in physics steps.
		stateTimer += Time.deltaTime;

		switch (myState) {
			case MyState.idle: {
				UpdateIdle();
			}
			break;
			case MyState.flying: {
				UpdateFly();
			}
			break;
			case MyState.dropDown: {
				UpdateDropDown();
			}
			break;
			case MyState.finished: {

			}
			break;
		}

		// The velocity is the position change over one step: moving 0.02 units in a 0.02 second
		// step gives 1 unit per second.
		movingGround.velocity = (myRigidBody.transform.position - prevPos) / Time.deltaTime;
		prevPos = myRigidBody.transform.position;
	}

	enum MyState {
		idle,
		flying,
		dropDown,
		finished,
	}
}
