/*
 * Sets a target collider's enabled state while the player is inside this trigger and the opposite
 * on exit, with toggleOnWhenTrigger choosing which.
 */
using UnityEngine;

public class DisableColliderTrigger : MonoBehaviour
{
	public bool toggleOnWhenTrigger = true;
	public Collider targetCollider;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	void OnTriggerEnter (Collider other)
	{
		if (other == Globals.player.collider)
		{
			targetCollider.enabled = toggleOnWhenTrigger;
		}
	}
	void OnTriggerExit (Collider other)
	{
		if (other == Globals.player.collider)
		{
			targetCollider.enabled = !toggleOnWhenTrigger;
		}
	}
}
