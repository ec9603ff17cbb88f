/*
 * Drives a rigidbody across a floor, up a vertical wall and around the top and bottom corners
 * between them, steering it with the negated ground velocity of a linked pull orb. FixedUpdate
 * eases control in or out depending on whether the player fully carries that orb, makes the body
 * kinematic after half a second without control, then runs the update for the current myState.
 * Those updates switch state themselves, using the trigger reference set by the public enter and
 * exit methods. onGroundFrac sets the tilt through the corners. LateUpdate writes zoom and a
 * follow offset into one camera modifier shared by both blend-box pivots.
 */
using System;
using UnityEngine;

public class RemoteControlledOrbEgg : MonoBehaviour
{
	public PullPhysicsOrb pullPhysicsOrb;

	public LayerMask groundLayer;

	public float moveSpeed = 5f;

	/// <summary>
	/// 1 means lying flat on the floor and 0 means upright on the wall; the corner states move it
	/// between the two, and the tilt is -90 * (1 - onGroundFrac) degrees about x.
	/// </summary>
	private float onGroundFrac = 1f;

	public float bottomCornerDistanceAdjust = 1f;

	/// <summary>
	/// Starts high, so the first FixedUpdate makes the body kinematic unless the orb is already
	/// fully carried by then.
	/// </summary>
	private float timeNotControlled = 100f;

	public Transform customCamTarget;

	public CameraBlendBoxTranslateFromPivot camTransPivot;

	public CameraBlendBoxTranslateFromPivot extra_camTransPivot;

	public bool autoEnableCamera;

	public float cameraTrackScale = 1f;

	public float cameraTrackExtraZScale = 2f;

	public float zoomOutAmount = 0.5f;

	private Rigidbody myRigidBody;

	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	private MyState myState;

	private bool isOnGround;
	private Vector3 groundNormal;
	private Vector3 groundPos;

	/// <summary>
	/// The corner states hold the body at these entry coordinates and offset it from them while the
	/// tilt changes.
	/// </summary>
	private float yposWhenCornerEntered;
	private float zposWhenCornerEntered;
	private bool bottomCornerStartedOnWall;

	private bool customCamActive;
	private float customCamFrac;
	private float timeCamActive;
	private RemoteControlledEggWallClimbTrigger insideWallClimbTrigger;

	private enum MyState
	{
		onGround,
		onCornerTop,
		onWall,
		onCornerBottom
	}

	/// <summary>
	/// Runs from 0 to 1 at 2 per second, so control fades in or out over half a second; it scales
	/// every target velocity.
	/// </summary>
	private float controlEaseInFrac;

	private void Start()
	{
		myRigidBody = GetComponent<Rigidbody>();

		myState = MyState.onGround;

		if (autoEnableCamera)
		{
			customCamActive = true;
			customCamFrac = 1f;
		}

		// The modifier is created only when camTransPivot is set, and the extra pivot gets that
		// same instance, so both pivots receive identical zoom and offset.
		if(camTransPivot)
		{
			externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
			camTransPivot.AddExternalModifier(externalCameraBlendBoxModifier);
		}
		if(extra_camTransPivot)
		{
			extra_camTransPivot.AddExternalModifier(externalCameraBlendBoxModifier);
		}
	}

	private void UpdateGroundStatus()
	{
		// The ray starts 1 unit above the pivot and reaches 5 units down, so ground up to 4 units
		// below the body is found; triggers are ignored.
		var groundSensorStart = transform.position + Vector3.up * 1f;
		if(Physics.Raycast(groundSensorStart, Vector3.down, out var hit, 5f, groundLayer.value, QueryTriggerInteraction.Ignore))
		{
			isOnGround = true;
			groundNormal = hit.normal;
			groundPos = hit.point;
		}
		else
		{
			isOnGround = false;
		}
	}

	private void UpdateOnGround()
	{
		UpdateGroundStatus();

		// The input is the opposite of the orb's flattened ground velocity, rescaled so speeds of
		// 0 to 5 give lengths of 0 to 1; for example, a velocity of (0,0,-2.5) becomes (0,0,0.5).
		var inputDir = -pullPhysicsOrb.GetGroundVelocity();
		inputDir.y = 0f;
		inputDir = inputDir.normalized * Mathf.InverseLerp(0f, 5f, inputDir.magnitude);

		var inputVector = new Vector3(inputDir.x, 0f, inputDir.z);

		var vector = inputVector;

		if(isOnGround)
		{
			// Projecting onto the slope shortens the horizontal part, and the original direction
			// is then scaled by that shorter length, so slopes slow the body without turning it.
			vector = Vector3.ProjectOnPlane(inputVector, groundNormal);

			var m1 = new Vector2(vector.x, vector.z).magnitude;

			var v2 = new Vector2(inputVector.x, inputVector.z);
			v2 *= m1;
			vector.x = v2.x;
			vector.z = v2.y;
		}

		inputVector = vector;

		var targetVelocity = inputVector * moveSpeed * controlEaseInFrac;

		// Vertical velocity is cleared before and after the force, so physics never moves the body
		// up or down; its height comes only from the snap to the ground hit below.
		var dampedVelocity = myRigidBody.velocity;
		dampedVelocity.y = 0f;
		myRigidBody.velocity = dampedVelocity;

		// A VelocityChange of target minus current sets the velocity to the target in one step,
		// whatever the mass.
		myRigidBody.AddForce(targetVelocity - myRigidBody.velocity, ForceMode.VelocityChange);

		dampedVelocity = myRigidBody.velocity;
		dampedVelocity.y = 0f;
		myRigidBody.velocity = dampedVelocity;

		if(isOnGround)
		{
			var pos = transform.position;
			pos.y = groundPos.y;
			transform.position = pos;
		}

		// With the floor lost, inside a climb trigger and pulling toward -z, the body enters the
		// top corner at floor tilt (frac 1).
		if (!isOnGround && insideWallClimbTrigger != null && inputDir.z < 0f)
		{
			myState = MyState.onCornerTop;
			yposWhenCornerEntered = transform.position.y;
			onGroundFrac = 1f;
		}
		// Below the trigger's bottom transform and pulling toward +z, the body enters the bottom
		// corner from the floor side.
		if (insideWallClimbTrigger && insideWallClimbTrigger.iAmBottomTriggerAndThisIsBottomTransform != null && transform.position.y < insideWallClimbTrigger.iAmBottomTriggerAndThisIsBottomTransform.position.y && inputDir.z > 0f)
		{
			myState = MyState.onCornerBottom;
			yposWhenCornerEntered = transform.position.y;
			zposWhenCornerEntered = transform.position.z;
			onGroundFrac = 1f;
			bottomCornerStartedOnWall = false;
		}
	}

	private void UpdateOnCornerTop()
	{
		var inputDir = -pullPhysicsOrb.GetGroundVelocity();
		inputDir.y = 0f;
		inputDir = inputDir.normalized * Mathf.InverseLerp(0f, 5f, inputDir.magnitude);

		// In a corner, only sideways x movement remains, at a tenth of its strength; z input turns
		// the body instead.
		var inputVector = new Vector3(inputDir.x, 0f, 0f);
		inputVector.x *= 0.1f;

		var targetVelocity = inputVector * moveSpeed * controlEaseInFrac;

		var dampedVelocity = myRigidBody.velocity;
		dampedVelocity.y = 0f;
		myRigidBody.velocity = dampedVelocity;

		myRigidBody.AddForce(targetVelocity - myRigidBody.velocity, ForceMode.VelocityChange);

		var pos = transform.position;
		pos.y = yposWhenCornerEntered;
		transform.position = pos;

		// Full z input changes the fraction by 3 per second, so a whole corner takes about a third
		// of a second; +z leads back to the floor and -z onto the wall.
		onGroundFrac += inputDir.z * Time.deltaTime * 3f;
		onGroundFrac = Mathf.Clamp(onGroundFrac, 0f, 1f);

		if (onGroundFrac >= 1f)
		{
			myState = MyState.onGround;
		}
		else if (onGroundFrac <= 0f)
		{
			myState = MyState.onWall;
		}

		// For example, a fraction of 0.5 gives a tilt of -45 degrees.
		transform.rotation = Quaternion.Euler(-90f * (1f - onGroundFrac), 0f, 0f);
	}

	private void UpdateWallStatus()
	{
		// The ray is cast from 1 unit behind the body toward +z to find the wall, and it fills the
		// same fields as the floor sensor.
		var groundSensorStart = transform.position + Vector3.back * 1f;
		if(Physics.Raycast(groundSensorStart, Vector3.forward, out var hit, 5f, groundLayer.value, QueryTriggerInteraction.Ignore))
		{
			isOnGround = true;
			groundNormal = hit.normal;
			groundPos = hit.point;
		}
		else
		{
			isOnGround = false;
		}
	}

	private void UpdateOnWall()
	{
		UpdateWallStatus();

		var inputDir = -pullPhysicsOrb.GetGroundVelocity();
		inputDir.y = 0f;
		inputDir = inputDir.normalized * Mathf.InverseLerp(0f, 5f, inputDir.magnitude);

		// On the wall, the z input becomes vertical y movement.
		var inputVector = new Vector3(inputDir.x, inputDir.z, 0);

		var vector = inputVector;

		if(isOnGround)
		{
			vector = Vector3.ProjectOnPlane(inputVector, groundNormal);

			var m1 = new Vector2(vector.x, vector.y).magnitude;

			var v2 = new Vector2(inputVector.x, inputVector.y);
			v2 *= m1;
			vector.x = v2.x;
			vector.y = v2.y;
		}

		inputVector = vector;

		var targetVelocity = inputVector * moveSpeed * controlEaseInFrac;

		var dampedVelocity = myRigidBody.velocity;
		dampedVelocity.y = 0f;
		myRigidBody.velocity = dampedVelocity;

		myRigidBody.AddForce(targetVelocity - myRigidBody.velocity, ForceMode.VelocityChange);

		// y is cleared before the force only so that the force sets it exactly to the target; z is
		// cleared afterwards so the body never moves off the wall plane.
		dampedVelocity = myRigidBody.velocity;
		dampedVelocity.z = 0f;
		myRigidBody.velocity = dampedVelocity;

		if(isOnGround)
		{
			var pos = transform.position;
			pos.y = groundPos.y;
			transform.position = pos;
		}

		// With the wall surface lost, inside a trigger and pulling toward +z, the body enters the
		// top corner at wall tilt (frac 0).
		if (!isOnGround && insideWallClimbTrigger != null && inputDir.z > 0f)
		{
			myState = MyState.onCornerTop;
			yposWhenCornerEntered = transform.position.y;
			onGroundFrac = 0f;
		}
		// Below the bottom transform and pulling toward -z, the body enters the bottom corner from
		// the wall side.
		if (insideWallClimbTrigger && insideWallClimbTrigger.iAmBottomTriggerAndThisIsBottomTransform != null && transform.position.y < insideWallClimbTrigger.iAmBottomTriggerAndThisIsBottomTransform.position.y && inputDir.z < 0f)
		{
			myState = MyState.onCornerBottom;
			yposWhenCornerEntered = transform.position.y;
			zposWhenCornerEntered = transform.position.z;
			onGroundFrac = 0f;
			bottomCornerStartedOnWall = true;
		}
	}

	private void UpdateOnCornerBottom()
	{
		var inputDir = -pullPhysicsOrb.GetGroundVelocity();
		inputDir.y = 0f;
		inputDir = inputDir.normalized * Mathf.InverseLerp(0f, 5f, inputDir.magnitude);

		var inputVector = new Vector3(inputDir.x, 0f, 0f);
		inputVector.x *= 0.1f;

		var targetVelocity = inputVector * moveSpeed * controlEaseInFrac;

		var dampedVelocity = myRigidBody.velocity;
		dampedVelocity.y = 0f;
		myRigidBody.velocity = dampedVelocity;

		myRigidBody.AddForce(targetVelocity - myRigidBody.velocity, ForceMode.VelocityChange);

		var pos = transform.position;
		// From the wall side, the body starts at the entry point and drops by
		// bottomCornerDistanceAdjust in both y and z as the fraction rises to 1; from the floor
		// side, it ends at the entry point. With an adjust of 1 and a fraction of 0.5, the
		// wall-side case sits 0.5 below and behind the entry point.
		if(bottomCornerStartedOnWall)
		{
			pos.y = yposWhenCornerEntered - bottomCornerDistanceAdjust * onGroundFrac;
			pos.z = zposWhenCornerEntered - bottomCornerDistanceAdjust * onGroundFrac;
		}
		else
		{
			pos.y = yposWhenCornerEntered + bottomCornerDistanceAdjust * (1f - onGroundFrac);
			pos.z = zposWhenCornerEntered + bottomCornerDistanceAdjust * (1f - onGroundFrac);
		}
		transform.position = pos;

		// The sign is the reverse of the top corner: here +z moves toward the wall (0) and -z
		// toward the floor (1).
		onGroundFrac -= inputDir.z * Time.deltaTime * 3f;
		onGroundFrac = Mathf.Clamp(onGroundFrac, 0f, 1f);

		if (onGroundFrac >= 1f)
		{
			myState = MyState.onGround;
		}
		else if (onGroundFrac <= 0f)
		{
			myState = MyState.onWall;
		}

		transform.rotation = Quaternion.Euler(-90f * (1f - onGroundFrac), 0f, 0f);
	}

	private void FixedUpdate()
	{
		// The orb counts as controlled only when the player carries this orb's pullOrb and holds
		// it fully.
		if(Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb && Globals.player.IsOrbFullyCarried())
		{
			controlEaseInFrac = Mathf.MoveTowards(controlEaseInFrac, 1f, Time.deltaTime * 2f);
		}
		else
		{
			controlEaseInFrac = Mathf.MoveTowards(controlEaseInFrac, 0f, Time.deltaTime * 2f);
		}

		if(Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb && Globals.player.IsOrbFullyCarried())
		{
			timeNotControlled = 0f;
		}
		else
		{
			timeNotControlled += Time.deltaTime;
		}

		// The body turns kinematic after more than 0.5 s without control and becomes dynamic again
		// as soon as control resets the timer to 0.
		if(!myRigidBody.isKinematic && timeNotControlled > 0.5f)
		{
			myRigidBody.isKinematic = true;
		}
		else if(myRigidBody.isKinematic && timeNotControlled <= 0f)
		{
			myRigidBody.isKinematic = false;
		}

		switch(myState)
		{
			case MyState.onGround:
				UpdateOnGround();
				break;
			case MyState.onCornerTop:
				UpdateOnCornerTop();
				break;
			case MyState.onWall:
				UpdateOnWall();
				break;
			case MyState.onCornerBottom:
				UpdateOnCornerBottom();
				break;
		}
	}

	public void EnteredWallClimbTrigger(RemoteControlledEggWallClimbTrigger wallClimbTrigger)
	{
		insideWallClimbTrigger = wallClimbTrigger;
	}

	/// <summary>
	/// The reference is cleared whichever trigger is passed in, so leaving one of two overlapping
	/// triggers clears it.
	/// </summary>
	public void ExitedWallClimbTrigger(RemoteControlledEggWallClimbTrigger wallClimbTrigger)
	{
		insideWallClimbTrigger = null;
	}

	private void LateUpdate()
	{
		// The camera switches on the first time the orb is carried, even partly, and then stays
		// on. customCamFrac rises only while the orb is carried, at 0.3 per second, which takes
		// about 3.3 s from 0 to 1, and it never falls.
		if(!customCamActive && Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb)
		{
			customCamActive = true;
		}

		if(customCamActive)
		{
			timeCamActive += Time.deltaTime;

			if(Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb)
			{
				customCamFrac = Mathf.MoveTowards(customCamFrac, 1f, Time.deltaTime * 0.3f);
			}

			var camFrac = customCamFrac;

			externalCameraBlendBoxModifier.externalZoom = zoomOutAmount * camFrac;

			// The offset points from the player toward the egg, with z stretched by
			// cameraTrackExtraZScale. Normalizing and then multiplying by the old length gives
			// back the same vector, so an egg 10 units along x with full frac and scale 1 yields
			// an offset of (2,0,0).
			var camTarget = transform.position - Globals.player.transform.position;
			camTarget.z *= cameraTrackExtraZScale;

			var camTargetMag = camTarget.magnitude;
			camTarget.Normalize();

			externalCameraBlendBoxModifier.externalOffset = camTarget * camTargetMag * 0.2f * customCamFrac * cameraTrackScale;
		}
	}
}
