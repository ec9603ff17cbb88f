/*
 * Pushes the camera pivot forward by up to 2 units as the player nears the cloak block, from no
 * push at 16 units to full push at 10. The push fades out as the player rises above the block and
 * is gone at 8 units above.
 */
using UnityEngine;

public class CustomCam_Sun06FocusOnCloakBlock : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		boxModifier = gameObject.AddComponent <ExternalCameraBlendBoxModifier> ();
		fromPivot.AddExternalModifier (boxModifier);
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector3 deltaCloak = lookTowardsCloakBlockTransform.position - Globals.player.transform.position;
		float zolmInFrac = Mathf.InverseLerp (16, 10, deltaCloak.magnitude);
		float hide = Mathf.InverseLerp (0, 8, -deltaCloak.y);
		zolmInFrac *= 1 - hide;
		boxModifier.externalOffset = Vector3.forward * 2 * zolmInFrac;
	}

	public Transform lookTowardsCloakBlockTransform;
	public CameraBlendBoxTranslateFromPivot fromPivot;
	ExternalCameraBlendBoxModifier boxModifier;
}
