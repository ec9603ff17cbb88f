/*
 * Waits for the referenced bullet switch to raise its switchActivated event. Then, over 2 seconds
 * with smoothstep, it shifts the camera pivot 1.5 units left and adds 0.5 zoom. After that it
 * disables itself and leaves the final offsets in place.
 */
using UnityEngine;
using Gameplay;

public class CustomCam_splitterLiftCall : MonoBehaviour
{
	public GuidReference bulletSwitch_ref;
	private BulletSwitch bulletSwitch;
	
	public CameraBlendBoxTranslateFromPivot camPivot;

	private bool camActive;

	private float timer;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	// Use this for initialization
	void Start ()
	{
		bulletSwitch = bulletSwitch_ref.gameObject.GetComponentNoAlloc<BulletSwitch>();
		
		
		bulletSwitch.switchActivated += BulletSwitch_switchActivated;
	}

	private void BulletSwitch_switchActivated()
	{
		camActive = true;
	}

	// Update is called once per frame
	void Update ()
	{
		if (camActive)
		{
			timer += Time.deltaTime;
			float lerp = Mathf.InverseLerp(0f, 2f, timer);
			lerp = Mathf.SmoothStep(0f, 1f, lerp);

			// These assignments overwrite the pivot offsets rather than adding to them.
			camPivot.translateOffset = Vector3.left * lerp * 1.5f;
			camPivot.zoomOffset = 0.5f * lerp;

			if (lerp >= 1f)
			{
				enabled = false;
			}
		}
	}
}
