/*
 * When the player enters this trigger, it marks the second island as reached in the save data.
 * Once only, it sends the lift back to target1 if the player carries an orb and the lift block is
 * within 20 units of target2 (20² = 400).
 */
using Welbelor.Save;
using UnityEngine;

public class Cloak_FirstLiftMoveBack : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		if (this.liftMovedBack)
		{
			return;
		}
		if (other == Globals.player.collider)
		{
			SaveSystem.Instance.GameProgressSave.savedData.SetSwitch(LoadGameStateSystem.GameStateSwitches.SecondIslandReached, true);
			if (Globals.player.GetCarriedOrb() != null && (this.multiLift2.liftBlock.position - this.multiLift2.target2.transform.position).sqrMagnitude < 400f)
			{
				this.multiLift2.GoToTarget1();
				this.liftMovedBack = true;
			}
		}
	}

	public MultiLift2 multiLift2;

	private bool liftMovedBack;
}
