/*
 * Applies a temporary zoom and angle offset to one or two camera pivots through a shared modifier,
 * then blends it back to the permanent changes. ActivateUnlockCamLogic applies the full offset at
 * once. Unless cheat is set, the blend waits for a warp to start, and the timer pauses while a
 * warp-out is active.
 */
using UnityEngine;


public class PrepareUnlockCameraLogic : MonoBehaviour
{
	public CameraBlendBoxTranslateFromPivot camPivot;
	public CameraBlendBoxTranslateFromPivot camPivot_extra;

	public float permaZoomChange = 0f;
	public float permaAngleChange = 0f;

	private ExternalCameraBlendBoxModifier cameraModifier;

	public float blendTime = 4.5f;

	public float zoomOffSet = -2f;
	public float angleOffSet = -20f;

	private bool logicIsActive = false;

	private float timer;

	private bool waitingForWarp;
	
	// Use this for initialization
	void Start ()
	{
		cameraModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		
		
		camPivot.AddExternalModifier(cameraModifier);

		if (camPivot_extra)
		{
			camPivot_extra.AddExternalModifier(cameraModifier);
		}
	}
	
	public void ActivateUnlockCamLogic(bool cheat = false)
	{
		logicIsActive = true;

		
		if (!cheat)
			waitingForWarp = true;
		
		timer = 0f;

		
		cameraModifier.externalZoom = zoomOffSet * 1f + permaZoomChange;
		cameraModifier.externalAngle = angleOffSet * 1f + permaAngleChange;
	}

	// Update is called once per frame
	void Update ()
	{
		if (logicIsActive)
		{
			if (waitingForWarp && Globals.warpManager.IsWarpActive())
				waitingForWarp = false;

			if (waitingForWarp)
				return;
			
			if (!Globals.warpManager.IsWarpOUTActive())
				timer += Time.deltaTime;
			
			
			// Goes from 1 to 0 over blendTime; with blendTime 4.5 and timer 2.25, smoothstep gives
			// 0.5, so zoom is -1 plus permaZoomChange. At 0 only the permanent changes remain, and
			// the component disables itself.
			float lerp = 1f - Mathf.InverseLerp(0f, blendTime, timer);

			lerp = Mathf.SmoothStep(0f, 1f, lerp);
			
			cameraModifier.externalZoom = zoomOffSet * lerp + permaZoomChange;
			cameraModifier.externalAngle = angleOffSet * lerp + permaAngleChange;

			if (lerp <= 0f)
			{
				logicIsActive = false;
				enabled = false;
			}
		}
	}
}
