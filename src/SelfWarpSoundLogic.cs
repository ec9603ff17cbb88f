/*
 * Plays the paradox-warp sound once per warp-out when the universe of the orb being warped sits at
 * this warpPoint and the player carried the current universe's own orb within the last 0.2
 * seconds; soundPlaying clears when the warp-out ends.
 */
using UnityEngine;

public class SelfWarpSoundLogic : MonoBehaviour
{
	public WarpPoint warpPoint;
	float timeSinceOrbInItselfCarried = 1000;
	bool soundPlaying = false;
	
	public AudioSourceController audparadoxWarp;
	void Update()
	{
		if(Globals.warpManager.GetCurrentUniverse() == null) return;
		if(Globals.warpManager.GetCurrentUniverse().GetOrb() == null) return;
		if(Globals.player.GetCarriedOrb() == Globals.warpManager.GetCurrentUniverse().GetOrb())
		{
			timeSinceOrbInItselfCarried = 0;
		}
		else
		{
			timeSinceOrbInItselfCarried += Time.deltaTime;
		}
		
		if(!soundPlaying && Globals.warpManager.IsWarpOUTActive() && Globals.warpManager.GetOrbBeingWarped().GetUniverse().GetCurrentWarpPoint() == warpPoint && timeSinceOrbInItselfCarried < 0.2f)
		{
			Audio.Play(audparadoxWarp, this);
			soundPlaying = true;
		}
		
		if(soundPlaying && !Globals.warpManager.IsWarpOUTActive())
		{
			soundPlaying = false;
		}
	}
}
