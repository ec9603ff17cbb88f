/*
 * Moves the key following the player to targetOffset when the player enters this trigger and, if
 * resetOnExit is set, back to a zero offset when the player leaves.
 */
using UnityEngine;

public class SetKeyOffsetTrigger : MonoBehaviour
{
	public Vector3 targetOffset;
	public bool resetOnExit = true;
	
	private void OnTriggerEnter(Collider other)
	{
		if(other == Globals.player.collider)
		{
			Key key = Globals.player.GetKeyFollowingPlayer();
			if(key)
			{
				key.SetTargetOffset(targetOffset);
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if(other == Globals.player.collider)
		{
			Key key = Globals.player.GetKeyFollowingPlayer();
			if(key && resetOnExit)
			{
				key.SetTargetOffset(Vector3.zero);
			}
		}
	}
}
