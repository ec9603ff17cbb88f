/*
 * When the player enters, forces the assigned blend box's player-inside state to
 * setPlayerToInside.
 */
using UnityEngine;

public class CameraPlayerInsideTrigger : MonoBehaviour
{
	public CameraBlendBox cameraBlendBox;

	public bool setPlayerToInside = true;

	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider)
		{
			cameraBlendBox.ForcePlayerInside(setPlayerToInside);
		}
	}
}
