/*
 * Once the player carries any orb inside this object's universe, smoothly zooms out by 1, moves
 * the camera back by 2 and tilts it by 5 over 3 seconds, then stops updating. LoadCompleted jumps
 * straight to those final values.
 */
using UnityEngine;

public class CustomCam_TransversiumAncestorRoomZoomOut : MonoBehaviour
{
	public CameraBlendBoxTranslateFromPivot camPIvot;
	
	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
	private Universe universe;
	
	private bool zoomActive;
	private float zoomTimer;
	private bool terminated;

	private void Start()
	{
		this.externalCameraBlendBoxModifier = this.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		this.camPIvot.AddExternalModifier(this.externalCameraBlendBoxModifier);
		
		// The universe is looked up from the object's parents once, at Start.
		this.universe = Universe.GetUniverseInParent(this.gameObject);
	}
	
	public void LoadCompleted()
	{
		this.externalCameraBlendBoxModifier.externalZoom = 1.0f;
		this.externalCameraBlendBoxModifier.externalOffset = Vector3.back*2.0f;
		this.externalCameraBlendBoxModifier.externalAngle = 5.0f;
		
		this.terminated = true; // goes directly to position
	}
	
	private void Update()
	{
		if (this.terminated)
		{
			return;
		}
		
		// This latches; putting the orb down later does not stop the zoom once it has started.
		if (this.zoomActive == false && Globals.player.GetCarriedOrb() != null && Globals.warpManager.GetCurrentUniverse() == this.universe)
		{
			this.zoomActive = true;
		}
		
		if (this.zoomActive)
		{
			this.zoomTimer += Time.deltaTime;
		
			// Example: at 1.5 seconds the linear fraction is 0.5, and smoothstep keeps it at 0.5.
			// That gives zoom 0.5, a backward offset of 1 and an angle of 2.5.
			float frac = Mathf.InverseLerp(0.0f, 3.0f, this.zoomTimer);
			frac = Mathf.SmoothStep(0.0f, 1.0f, frac);
			this.externalCameraBlendBoxModifier.externalZoom = 1.0f * frac;
			this.externalCameraBlendBoxModifier.externalOffset = Vector3.back*2.0f * frac;
			this.externalCameraBlendBoxModifier.externalAngle = 5.0f*frac;
			
			// After termination, Update returns early and the modifier keeps its final values.
			if (frac >= 1.0f)
			{
				this.terminated = true;
			}
		}
	}
}
