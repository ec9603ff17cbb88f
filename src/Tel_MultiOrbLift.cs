/*
 * Moves a lift along a smooth path using a state machine driven from FixedUpdate. When the bullet
 * switch fires, the lift travels from path position 0 to 1 and turns 180 degrees about Y. It then
 * waits until every orb container holds its orb. Once they do, it closes the containers, locks the
 * player onto its moving ground and travels back more slowly. On arrival it reopens the
 * containers, releases the player and stops. With no bullet switch assigned, the lift starts
 * parked at the path end.
 */
using UnityEngine;

public class Tel_MultiOrbLift : MonoBehaviour
{
	public Gameplay.BulletSwitch bulletSwitch;

	public OrbSwitchForLiftAnimation[] orbContainersWithCover;

	public AnimationCurve moveCurve;
	public float moveTime = 3f;
	public float moveTimeWithPlayer = 6.5f;

	public SmoothPath smoothPath;

	public Collider[] dockColliders;
	public Collider[] liftCollidersToDisableAtDock;

	MovingGround movingGround;
	Rigidbody myRigidbody;

	public float startEulerY = 180f;

	/// <summary>
	/// The finished state has no case in FixedUpdate, so the lift gets no further MovePosition or
	/// MoveRotation calls once it reaches it.
	/// </summary>
	enum MyState
	{
		idleLeft, moveRight, idleRight, moveLeft, finished
	}
   MyState myState;
	float stateTimer;

	/// <summary>
	/// Disables every lift and dock collider. Without a bullet switch it also snaps the lift to
	/// path position 0, facing startEulerY, because Start would otherwise leave it at position 1.
	/// </summary>
	public void SetLoad_Finished()
	{
		myState = MyState.finished;
		for(int i = 0; i < liftCollidersToDisableAtDock.Length; i++)
		{
			liftCollidersToDisableAtDock[i].enabled = false;
		}
		for(int i = 0; i < dockColliders.Length; i++)
		{
			dockColliders[i].enabled = false;
		}
		if(bulletSwitch == null)
		{
			transform.position = smoothPath.GetPosition(0f);
			transform.rotation = Quaternion.Euler(0f, startEulerY, 0f);
		}
	}

	void Start()
	{
		if(bulletSwitch != null)
		{
			bulletSwitch.switchActivated += BulletSwitch_switchActivated;
			for(int i = 0; i < dockColliders.Length; i++)
			{
				dockColliders[i].enabled = true;
			}
		}
		else
		{
			// Without a switch the first trip is skipped, and the lift waits at the right end for
			// orbs.
			myState = MyState.idleRight;
			transform.position = smoothPath.GetPosition(1f);
			for(int i = 0; i < liftCollidersToDisableAtDock.Length; i++)
			{
				liftCollidersToDisableAtDock[i].enabled = false;
			}
			for(int i = 0; i < dockColliders.Length; i++)
			{
				dockColliders[i].enabled = false;
			}
		}

		movingGround = GetComponent<MovingGround>();
		myRigidbody = GetComponent<Rigidbody>();
		// Both components must be on this object, because FixedUpdate uses them without null
		// checks.
		movingGround.SetRigidBody(myRigidbody);
	}

	void BulletSwitch_switchActivated()
	{
		myState = MyState.moveRight;
		stateTimer = 0f;
	}

	Vector3 prevPos;
	void FixedUpdate()
	{
		// Inside FixedUpdate, Time.deltaTime gives the fixed timestep.
		stateTimer += Time.deltaTime;

		switch(myState)
		{
			case MyState.moveRight:
				{
					// InverseLerp clamps the value to 0..1. For example, with moveTime 3 and
					// stateTimer 1.5, the value is 0.5 before the curve is applied.
					float moveAlpha = Mathf.InverseLerp(0f, moveTime, stateTimer);
					moveAlpha = moveCurve.Evaluate(moveAlpha);

					myRigidbody.MovePosition(smoothPath.GetPosition(moveAlpha));

					// Yaw holds at startEulerY until alpha reaches 0.1 and gets the full 180
					// degree turn by 0.9. With the default of 180, an alpha of 0.5 gives 270
					// degrees.
					Vector3 eulers = new Vector3(0f, startEulerY + 180f * Mathf.InverseLerp(0.1f, 0.9f, moveAlpha), 0f);
					myRigidbody.MoveRotation(Quaternion.Euler(eulers));

					// The move only ends if moveCurve evaluates to at least 1 at time 1.
					if(moveAlpha >= 1f)
					{
						for(int i = 0; i < dockColliders.Length; i++)
						{
							dockColliders[i].enabled = false;
						}
						for(int i = 0; i < liftCollidersToDisableAtDock.Length; i++)
						{
							liftCollidersToDisableAtDock[i].enabled = false;
						}
						myState = MyState.idleRight;
						stateTimer = 0f;
					}
				}
				break;
			case MyState.idleRight:
				{
					bool allPlaced = true;
					// No break, so every container is queried on each step.
					for(int i = 0; i < orbContainersWithCover.Length; i++)
					{
						if(!orbContainersWithCover[i].orbContainer.OrbFullyInPlace())
						{
							allPlaced = false;
						}
					}
					if(allPlaced)
					{
						myState = MyState.moveLeft;
						// The negative start clamps to 0 in InverseLerp, so the lift holds at the
						// end for 0.2 s before leaving.
						stateTimer = -0.2f;
						Globals.player.SetForcedCustomMovingGround(movingGround);
						for(int i = 0; i < liftCollidersToDisableAtDock.Length; i++)
						{
							liftCollidersToDisableAtDock[i].enabled = true;
						}
						for(int i = 0; i < orbContainersWithCover.Length; i++)
						{
							orbContainersWithCover[i].Close();
						}
					}
				}
				break;
			case MyState.moveLeft:
				{
					float moveAlpha = Mathf.InverseLerp(0f, moveTimeWithPlayer, stateTimer);
					// Reversing alpha runs the path and the turn backwards with the same curve.
					// Arrival needs the curve to evaluate to 0 or less at time 0.
					moveAlpha = 1f - moveAlpha;
					moveAlpha = moveCurve.Evaluate(moveAlpha);

					myRigidbody.MovePosition(smoothPath.GetPosition(moveAlpha));

					Vector3 eulers = new Vector3(0f, startEulerY + 180f * Mathf.InverseLerp(0.1f, 0.9f, moveAlpha), 0f);
					myRigidbody.MoveRotation(Quaternion.Euler(eulers));

					if(moveAlpha <= 0f)
					{
						for(int i = 0; i < orbContainersWithCover.Length; i++)
						{
							orbContainersWithCover[i].Open();
						}
						myState = MyState.finished;
						stateTimer = 0f;
						Globals.player.SetForcedCustomMovingGround(null);
						for(int i = 0; i < liftCollidersToDisableAtDock.Length; i++)
						{
							liftCollidersToDisableAtDock[i].enabled = false;
						}
					}
				}
				break;
			}

			// The velocity is the displacement since the previous fixed step divided by the step
			// time. It is computed in every state, idle and finished included.
			movingGround.velocity = (myRigidbody.transform.position - prevPos) / Time.deltaTime;
			prevPos = transform.position;
	}
}
