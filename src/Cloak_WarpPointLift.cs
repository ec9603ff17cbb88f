/*
 * Flies a lift back and forth along a smooth path between a north dock and a south dock, started
 * by a pressure plate. Each press closes the dock being left, opens the one ahead and enables the
 * door collider on the leaving side. Update then moves and spins the lift over flyTime seconds. On
 * arrival it unlocks the plate, disables the arrival-side door collider, stops the hover sound and
 * tells the arrival dock to catch the lift.
 */
using UnityEngine;

public class Cloak_WarpPointLift : MonoBehaviour
{
	enum MyState
	{
		idleNorth = 0,
		moveSouth,
		idleSouth,
		moveNorth
	}

	public PressurePlateInteractive pressurePlateInteractive;
	public Collider doorNorth;
	public Collider doorSouth;
	public SmoothPath smoothPath;
	public float flyTime;
	public AnimationCurve flyCurve;

	public Cloak_WarpPointLiftDock dockNorth;
	public Cloak_WarpPointLiftDock dockSouth;

	[Header("Audio")]
	public AudioSourceController audClampRelease;
	public AudioSourceController audClampGrab;
	public AudioSourceController audClampOpen;
	public AudioSourceController audHover;

	private MyState myState;
	private float stateTimer;


	void Start ()
	{
		doorNorth.enabled = false;

		myState = MyState.idleNorth;

		pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;
	}


	void PressurePlateInteractive_plateDown()
	{
		// Any press while the lift is not idle at the north end is treated as a trip north.
		if (myState == MyState.idleNorth)
		{
			myState = MyState.moveSouth;
			doorNorth.enabled = true;
			dockNorth.Close();
			dockSouth.Open();
			Audio.PlayAtTransform(audClampRelease, dockNorth.transform, this);
			Audio.PlayAtTransform(audClampOpen, dockSouth.transform, this);
		}
		else
		{
			myState = MyState.moveNorth;
			doorSouth.enabled = true;
			dockNorth.Open();
			dockSouth.Close();
			Audio.PlayAtTransform(audClampRelease, dockSouth.transform, this);
			Audio.PlayAtTransform(audClampOpen, dockNorth.transform, this);
		}

		Audio.Play(audHover, this);


		// Resetting the timer makes the new flight start at fraction 0.
		stateTimer = 0;
	}

	void Update()
	{
		stateTimer += Time.deltaTime;

		if (myState == MyState.moveSouth)
		{
			// The fraction runs from 0 to 1 over flyTime. The curve shapes progress along the
			// path, and the lift turns one full circle during the trip.
			float frac = Mathf.InverseLerp(0, flyTime, stateTimer);

			transform.position = smoothPath.GetPosition(flyCurve.Evaluate(frac));
			transform.localRotation = Quaternion.Euler(0, 360 * frac, 0);

			if (frac >= 1)
			{
				pressurePlateInteractive.Unlock(true);
				myState = MyState.idleSouth;

				// The door collider on the arrival side is disabled here, while the one on the
				// leaving side was enabled at the press.
				doorSouth.enabled = false;

				Audio.Stop(audHover, this);
				Audio.PlayAtTransform(audClampGrab, dockSouth.transform, this);

				dockSouth.LiftHasDocked();
			}
		}


		if (myState == MyState.moveNorth)
		{
			float frac = Mathf.InverseLerp(0, flyTime, stateTimer);

			// The north trip reads the curve at 1 minus the fraction, so it runs the path in
			// reverse, from the south end back to the north.
			transform.position = smoothPath.GetPosition(flyCurve.Evaluate(1 - frac));
			transform.localRotation = Quaternion.Euler(0, 360 * frac, 0);

			if (frac >= 1)
			{
				pressurePlateInteractive.Unlock(true);
				myState = MyState.idleNorth;

				doorNorth.enabled = false;

				Audio.Stop(audHover, this);
				Audio.PlayAtTransform(audClampGrab, dockNorth.transform, this);

				dockNorth.LiftHasDocked();
			}
		}
	}
}
