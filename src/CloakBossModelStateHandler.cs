/*
 * Shows one of five boss models: ChangeActiveModel hides all five, then activates the one that
 * matches the state. All five fields must be assigned. A value outside the enum throws after every
 * model has already been hidden.
 */
using UnityEngine;
using System;
using Gameplay;

public class CloakBossModelStateHandler : MonoBehaviour {

	public GameObject modelSleeping;
	public GameObject modelDashing;
	public GameObject modelStanding;
	public GameObject modelVulnerable;
	public GameObject modelFlying;
	
	public enum ModelStates
	{
		Sleeping,
		Dashing,
		Standing,
		Vulnerable,
		Flying
	}
	
	public void ChangeActiveModel (ModelStates newState)
	{
		// Clearing first means that a repeated call with the same state still leaves only that
		// model active.
		DeactivateAll ();
		
		switch (newState)
		{
			case ModelStates.Sleeping:
				modelSleeping.SetActive (true);
				break;
			
			case ModelStates.Dashing:
				modelDashing.SetActive (true);
				break;
				
			case ModelStates.Standing:
				modelStanding.SetActive (true);
				break;
			
			case ModelStates.Vulnerable:
				modelVulnerable.SetActive (true);
				break;
				
			case ModelStates.Flying:
				modelFlying.SetActive (true);
				break;

			default:
				throw new ArgumentOutOfRangeException (nameof (newState), newState, null);
		}
	}
	
	private void DeactivateAll ()
	{
		modelSleeping.SetActive (false);
		modelDashing.SetActive (false);
		modelStanding.SetActive (false);
		modelVulnerable.SetActive (false);
		modelFlying.SetActive (false);
	}
}
