/*
 * When an orb appears in orbContainer, this takes over the camera through customCamTarget. Over 1
 * second it moves the pivot's zoomOffset into a modifier, and it leads the camera toward the orb.
 * Once the player picks up that orb, a fade-out phase shrinks the lead over 2 seconds. In both
 * phases the lead is scaled by how far the player stands along two local-x fade transforms.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class CustomCam_TeleportLandingAreaPipe : MonoBehaviour
{
	public CameraBlendBoxTranslateFromPivot camTransPivot;
	public OrbContainer orbContainer;
	public Transform customCamTarget;
	
	public Transform fadeOutLocalXTransform1;
	public Transform fadeOutLocalXTransform2;
	
	public float fadeOutLocalXDistance1 = 20.0f;
	public float fadeOutLocalXDistance2 = 30.0f;
	
	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
	
	private bool customCamActive;
	private float timer;
	private Orb orb;
	private bool fadeOutCustomCam;
	private bool terminated;
	
	private float startZoomOffset;
	public float followOrbStrenth = 5.0f;
	
	private void Start()
	{
		this.externalCameraBlendBoxModifier = this.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		this.camTransPivot.AddExternalModifier(this.externalCameraBlendBoxModifier);
	}
	
	private void LateUpdate()
	{
		if (terminated)
		{
			return;
		}
		
		// The customCamActive check makes the capture run once per activation, and the orb found
		// here is the one tracked afterwards.
		if (this.customCamActive == false && this.orbContainer.GetOrb())
		{
			this.orb = this.orbContainer.GetOrb();
			this.customCamActive = true;
			// Snapping the target to the player before switching keeps the camera from jumping.
			this.customCamTarget.position = Globals.player.transform.position;
			Globals.cameraScript.SetCameraTarget(this.customCamTarget);
			
			// The captured zoom is split between the pivot and the modifier so that their sum
			// stays constant. Example: with a start zoom of 2 and a timer of 0.5, each holds 1.
			this.startZoomOffset = this.camTransPivot.zoomOffset;
		}
		
		if (this.customCamActive)
		{
			this.timer += Time.deltaTime;
			// The lead toward the orb fades in over 3 seconds.
			float fadeInFrac = Mathf.InverseLerp(0.0f, 3.0f, this.timer);
			
			float zoomAmountFrac = Mathf.InverseLerp(0.0f, 1.0f, this.timer);

			this.camTransPivot.zoomOffset = this.startZoomOffset*(1.0f-zoomAmountFrac);
			this.externalCameraBlendBoxModifier.externalZoom = this.startZoomOffset * (zoomAmountFrac)*1.0f; 
							
			Vector3 playerToOrb = this.orb.transform.position - Globals.player.transform.position;
			float playerOrbDistance = playerToOrb.magnitude;
			if (playerOrbDistance > 20.0f)
			{
				playerOrbDistance = 20.0f;
			}
			playerToOrb.Normalize();
			
			// fadeOut is 1 at local x 0 or below and 0 at the configured distance or beyond.
			// Example: distance 20 and x = 5 give 0.75. The smaller of the two transforms' values
			// wins.
			float fadeOut = Mathf.InverseLerp(this.fadeOutLocalXDistance1, 0.0f, this.fadeOutLocalXTransform1.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x);
			fadeOut = Mathf.Min(fadeOut, Mathf.InverseLerp(this.fadeOutLocalXDistance2, 0.0f, this.fadeOutLocalXTransform2.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x));
			
			// Example: the orb is 20 or more units away, the fades are full and followOrbStrenth
			// is 5. The target sits 5 units from the player toward the orb.
			this.customCamTarget.position = Globals.player.transform.position + playerToOrb * this.followOrbStrenth * fadeInFrac * Mathf.InverseLerp(0.0f, 20.0f, playerOrbDistance) * fadeOut;
			
			if (Globals.player.GetCarriedOrb() == this.orb)
			{
				this.customCamActive = false;
				this.fadeOutCustomCam = true;
				// The timer is reset so the fade-out phase starts its own 2-second ramp.
				this.timer = 0.0f;
			}
		}
		
		if (this.fadeOutCustomCam)
		{
			this.timer += Time.deltaTime;
			// This fraction goes from 1 down to 0 over 2 seconds, scaling a fixed lead of 3 units.
			float fadeInFrac = Mathf.InverseLerp(2.0f, 0.0f, this.timer);
			
			Vector3 playerToOrb = this.orb.transform.position - Globals.player.transform.position;
			float playerOrbDistance = playerToOrb.magnitude;
			if (playerOrbDistance > 20.0f)
			{
				playerOrbDistance = 20.0f;
			}
			playerToOrb.Normalize();
			
			float fadeOut = Mathf.InverseLerp(this.fadeOutLocalXDistance1, 0.0f, this.fadeOutLocalXTransform1.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x);
			fadeOut = Mathf.Min(fadeOut, Mathf.InverseLerp(this.fadeOutLocalXDistance2, 0.0f, this.fadeOutLocalXTransform2.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x));
			
			this.customCamTarget.position = Globals.player.transform.position + playerToOrb * 3.0f * fadeInFrac * Mathf.InverseLerp(0.0f, 20.0f, playerOrbDistance) * fadeOut;
			
			if (fadeInFrac >= 1.0f)
			{
				this.customCamActive = false;
				this.fadeOutCustomCam = false;
			}
		}
	}
}
