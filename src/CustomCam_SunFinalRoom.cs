/*
 * Leans the camera north by moving the pivot forward and turning it by northAngle, blended in or
 * out over one second. The look starts on. Entering either disable trigger switches it off, and
 * entering the enable trigger switches it back on; each trigger reacts only to the player.
 */
using UnityEngine;

public class CustomCam_SunFinalRoom : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		boxModifier = gameObject.AddComponent <ExternalCameraBlendBoxModifier> ();
		camPivot.AddExternalModifier (boxModifier);
		triggerEnableLookNorth.OnTriggerEnterEvent += TriggerEnableLookNorth_OnTriggerEnterEvent;
		triggerDisableLookNorth.OnTriggerEnterEvent += TriggerDisableLookNorth_OnTriggerEnterEvent;
		triggerDisableLookNorth2.OnTriggerEnterEvent += TriggerDisableLookNorth_OnTriggerEnterEvent; 
	}

	void TriggerEnableLookNorth_OnTriggerEnterEvent (Collider coll)
	{
		if (coll == Globals.player.collider)
			lookNorthActive = true;
	}

	void TriggerDisableLookNorth_OnTriggerEnterEvent (Collider coll)
	{
		if (coll == Globals.player.collider)
			lookNorthActive = false;
	}

	public float lookNorthAmount = 6;
	public float northAngle = -5;
	bool lookNorthActive = true;
	float lookNorthFrac;

	// Update is called once per frame
	void Update ()
	{
		if (lookNorthActive)
			lookNorthFrac = Mathf.MoveTowards (lookNorthFrac, 1, Time.deltaTime);
		else
			lookNorthFrac = Mathf.MoveTowards (lookNorthFrac, 0, Time.deltaTime);
		// Example: halfway through a blend with the default values, the offset is 3 units forward
		// and the angle is -2.5.
		boxModifier.externalOffset = Vector3.forward * lookNorthAmount * lookNorthFrac;
		boxModifier.externalAngle = northAngle * lookNorthFrac;
	}

	public CameraBlendBoxTranslateFromPivot camPivot;
	public CollisionEvents triggerEnableLookNorth;
	public CollisionEvents triggerDisableLookNorth;
	public CollisionEvents triggerDisableLookNorth2;
	ExternalCameraBlendBoxModifier boxModifier;
}
