/*
 * Plays a dust effect where the player lands after a slow warp out of this object's orb container:
 * the warp-out event arms a flag, and Update fires the effect once warp-out has ended and the
 * player is on the ground.
 */
using UnityEngine;



public class SuperWarpLandDust : MonoBehaviour



{



	public OrbContainer orbContainer;

	public ParticleSystem vfx;



	bool readyToDust;



	void Start()



	{



		Globals.warpManager.warpOutStarted += WarpManager_warpOutStarted;



	}



	void OnDestroy()



	{



		if (Globals.warpManager)



		{



			Globals.warpManager.warpOutStarted -= WarpManager_warpOutStarted;



		}



	}



	void WarpManager_warpOutStarted()



	{



		if (Globals.warpManager.GetOrbBeingWarped().GetCurrentOrbContainer() == orbContainer &&



			Globals.warpManager.IsSlowWarpActive())



		{



			readyToDust = true;



		}



	}



	void Update()



	{



		if (readyToDust && !Globals.warpManager.IsWarpOUTActive() && Globals.player.IsOnGround)



		{



			vfx.transform.position = Globals.player.transform.position;



			vfx.Play();



			// Clearing the flag makes the effect play only once for each qualifying warp.
			readyToDust = false;



		}



	}



}
