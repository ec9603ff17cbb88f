/*
 * Zooms out by the pull fraction every frame through an added blend-box modifier. Once the player
 * carries the pull orb, it takes over the camera with a custom target placed at the current
 * target's offset, so the view does not jump. That offset then fades over 2 s while a lean toward
 * center fades in over 3.5 s with smoothstep.
 */
using UnityEngine;
using Gameplay;

public class CustomCam_ZoomInAt3OrbMegaPull : MonoBehaviour
{

	public CameraBlendBoxTranslateFromPivot camTransPivot;
	public PullRotater pullRotater;

	public WarpPoint warppoint;

	public Transform customCameraLogic_3OrbMegaPull;

	public Transform center;

	private ExternalCameraBlendBoxModifier boxModifier;
	
	public float minCamDist = 2f;
	public float maxCamDist = 10f;
	public float camAmount = 3f;

	private bool camLocked = false;
	private float camLockedTimer = 0f;

	private Vector3 camOffset;
	
	// Use this for initialization
	void Start ()
	{
		boxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		camTransPivot.AddExternalModifier(boxModifier);
	}
	
	// Update is called once per frame
	void Update ()
	{
		boxModifier.externalZoom = -1f * pullRotater.GetPullFracValue();
		
		warppoint.zoomAtWarppoint = warppoint.customCameraBlendBoxActiveAfterWarp.targetZoomOffset;


		if (!camLocked && Globals.player.GetCarriedOrb() == pullRotater.pullPhysics.pullOrb)
		{
			camLocked = true;
			camOffset = Globals.cameraScript.target.position - Globals.player.transform.position;
			
			customCameraLogic_3OrbMegaPull.transform.position = Globals.player.transform.position + camOffset;
			
			
			Globals.cameraScript.SetCameraTarget(customCameraLogic_3OrbMegaPull);
		}

		if (camLocked)
		{
			camLockedTimer += Time.deltaTime;

			float frac = Mathf.InverseLerp(0f, 3.5f, camLockedTimer);
			frac = Mathf.SmoothStep(0f, 1f, frac);

			Vector3 pullOrbToCentre = center.position - Globals.player.transform.position;

			// 0 at minCamDist and 1 at maxCamDist; with 2 and 10, a distance of 6 gives 0.5, which
			// is a 1.5-unit lean at camAmount 3.
			float zoomDistanceFactor = Mathf.InverseLerp(minCamDist, maxCamDist, pullOrbToCentre.magnitude);
			
			customCameraLogic_3OrbMegaPull.position = Globals.player.transform.position +  camOffset * Mathf.InverseLerp(2f, 0f, camLockedTimer) + pullOrbToCentre.normalized*camAmount * zoomDistanceFactor * frac;


			

			// If another script changes the camera target, this component disables itself.
			if (Globals.cameraScript.target != customCameraLogic_3OrbMegaPull)
				enabled = false;
		}
		
	}
}
