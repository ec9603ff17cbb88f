/*
 * A trigger that restores normal player speed and animation when the player enters it. On exit it
 * reapplies the slowdown of the last DeepWaterZone still listed as affecting the player.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.Save;
using System.Linq;

public class DeepWaterDeactivateZone : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		if(other == Globals.player.collider)
		{
			//Unslow player:
			Globals.player.playerAnimation.SetDeepWater(deepWater : false, 1f);
			Globals.player.SetCustomSpeedScale(1f, 2f);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		// The count check is needed because Last() throws on an empty list.
		if(other == Globals.player.collider && DeepWaterZone.AffectingSlowDownZones.Count > 0)
		{
			//Slow down player and use last active DeepWater's slowDownValue;
			var slowDownValue = DeepWaterZone.AffectingSlowDownZones.Last().slowDownScale;
			
			Globals.player.playerAnimation.SetDeepWater(deepWater : true, slowDownValue);
			Globals.player.SetCustomSpeedScale(slowDownValue, 0.3f);
		}
	}
}
