/*
 * Once, when the player enters with a key following, sends the lift to its other target, makes its
 * pathTime 1.5 times longer and hides keyKiller if assigned.
 */
using UnityEngine;

public class Cloak_MainAreaLiftMoveBack : MonoBehaviour
{
	private void OnTriggerEnter(Collider collider)
	{
		if (this.liftMovedBack)
		{
			return;
		}
		if (collider == Globals.player.collider && Globals.player.GetKeyFollowingPlayer() != null)
		{
			this.lift.GoToOtherTarget();
			this.lift.pathTime *= 1.5f;
			if (this.keyKiller)
			{
				this.keyKiller.SetActive(false);
			}
			this.liftMovedBack = true;
		}
	}

	public Lift lift;

	public GameObject keyKiller;

	private bool liftMovedBack;
}
