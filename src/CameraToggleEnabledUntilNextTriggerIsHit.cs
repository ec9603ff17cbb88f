/*
 * While the player is inside this trigger, sets the blend box's enabledUntilNextTriggerIsHit flag,
 * and clears it on exit.
 */
using UnityEngine;

public class CameraToggleEnabledUntilNextTriggerIsHit : MonoBehaviour
{
	public CameraBlendBox cameraBlendBox;

	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider)
		{
			cameraBlendBox.enabledUntilNextTriggerIsHit = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other == Globals.player.collider)
		{
			cameraBlendBox.enabledUntilNextTriggerIsHit = false;
		}
	}
}
