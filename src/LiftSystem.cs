/*
 * Forces every listed pressure plate down once any lift starts moving. Update then waits until no
 * lift reports moving and, if unlockWhenReached is set, unlocks the plates again. The isMoving
 * flag is shared by the lift event handler and Update, so each trip forces the plates down only
 * once.
 */
using UnityEngine;
using System.Collections.Generic;

public class LiftSystem : MonoBehaviour
{
	public List<Lift> lifts;
	public List<PressurePlate> pressurePlates;
	public List<PressurePlateInteractive> pressurePlatesInteractive;

	public bool unlockWhenReached = true;

	void Start()
	{
		for (int i = 0; i < lifts.Count; i++)
		{
			lifts[i].startedMoving += OnStartMoving;
		}
	}

	bool isMoving = false;
	
	void OnStartMoving(Lift lift)
	{
		// Another lift that starts during the same trip changes nothing.
		if (isMoving) return;

		for (int i = 0; i < pressurePlates.Count; i++)
			if (pressurePlates[i])
				pressurePlates[i].ForceDown();
		for (int i = 0; i < pressurePlatesInteractive.Count; i++)
			if (pressurePlatesInteractive[i])
				pressurePlatesInteractive[i].ForceDown();
		isMoving = true;
	}

	void Update()
	{
		if (isMoving)
		{
			bool allFinished = true;
			for (int i = 0; i < lifts.Count; i++)
			{
				if (lifts[i].IsMoving())
					allFinished = false;
			}

			if (allFinished)
			{
				isMoving = false;
				for (int i = 0; i < pressurePlates.Count; i++)
					if (unlockWhenReached && pressurePlates[i] != null)
						pressurePlates[i].Unlock(true);
				for (int i = 0; i < pressurePlatesInteractive.Count; i++)
					if (unlockWhenReached && pressurePlatesInteractive[i] != null)
						pressurePlatesInteractive[i].Unlock(true);
			}
		}
	}
}
