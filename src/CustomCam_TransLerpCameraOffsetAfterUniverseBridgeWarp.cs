/*
 * While a warp-out is active, cancels the blend box's z target offset through a modifier and
 * zeroes the pivot's translateOffset and translateOffset3. Afterwards, it eases all three back
 * toward the values captured in Start at 1 unit per second.
 */
using UnityEngine;

public class CustomCam_TransLerpCameraOffsetAfterUniverseBridgeWarp : MonoBehaviour
{
	public CameraBlendBox camBlendBox;
	public CameraBlendBoxTranslateFromPivot camBlendPivot;
	
	private Vector3 camStartOffset;
	private Vector3 camStartPivotOffset1;
	private Vector3 camStartPivotOffset3;
	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
	
	private void Start()
	{
		// The start values are captured once, so later edits to the blend box are not picked up.
		this.camStartOffset = this.camBlendBox.targetOffset;
		this.camStartPivotOffset1 = this.camBlendPivot.translateOffset;
		this.camStartPivotOffset3 = this.camBlendPivot.translateOffset3;
		
		this.externalCameraBlendBoxModifier = this.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		this.camBlendPivot.AddExternalModifier(this.externalCameraBlendBoxModifier);
	}
	
	private void Update()
	{
		if (Globals.warpManager.IsWarpOUTActive())
		{
			// Negating the start z cancels the blend box's own z offset. Example: a start z of -6
			// gives a modifier z of 6, which takes 6 seconds to ease back to 0.
			this.externalCameraBlendBoxModifier.externalOffset.z = -this.camStartOffset.z;
			this.camBlendPivot.translateOffset = Vector3.zero;
			this.camBlendPivot.translateOffset3 = Vector3.zero;
		}
		else
		{
			this.externalCameraBlendBoxModifier.externalOffset.z = Mathf.MoveTowards(this.externalCameraBlendBoxModifier.externalOffset.z, 0.0f, Time.deltaTime);
			// For vectors, the step of deltaTime limits the distance moved per second, not each
			// axis separately.
			this.camBlendPivot.translateOffset = Vector3.MoveTowards(this.camBlendPivot.translateOffset, this.camStartPivotOffset1, Time.deltaTime);
			this.camBlendPivot.translateOffset3 = Vector3.MoveTowards(this.camBlendPivot.translateOffset3, this.camStartPivotOffset3, Time.deltaTime);
		}
	}
}
