/*
 * In the transversium universe, shifts the camera left and zooms out as the player moves along
 * this object's local z. The left shift is also scaled by how far the lift has travelled along its
 * path. Any warp, or being in another universe, zeroes both.
 */
using UnityEngine;

public class CustomCam_Trans_LiftAtUB : MonoBehaviour
{
	public CameraBlendBoxTranslateFromPivot camPivot;
	public WarpLift lift;
	public GuidReference transversiumUniverse_ref;
		
	private ExternalCameraBlendBoxModifier boxModifier;
	private Universe transversiumUniverse;
	private float liftDistance;
	
	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}
	
	private void Start()
	{
		this.transversiumUniverse = transversiumUniverse_ref.gameObject.GetComponent<Universe>();
		this.boxModifier = this.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		this.camPivot.AddExternalModifier(this.boxModifier);
		
		// liftDistance is the straight-line distance between the path's two ends.
		this.liftDistance = (this.lift.smoothPath.GetPosition(0.0f) - this.lift.smoothPath.GetPosition(1.0f)).magnitude;
	}
	
	private void Update()
	{
		// Lift progress is the straight-line distance from the path start to the lift. Example: a
		// path 10 units long with the lift 5 units from the start gives 0.5.
		float liftFrac = Mathf.InverseLerp(0.0f, this.liftDistance, (this.lift.smoothPath.GetPosition(0.0f) - this.lift.transform.position).magnitude);
		
		// zFrac saturates at 20 units along this object's local z.
		float zFrac = Mathf.InverseLerp(0.0f, 20.0f, this.transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).z);
		
		if (Globals.warpManager.GetCurrentUniverse() != this.transversiumUniverse)
		{
			zFrac = 0.0f;
		}
		
		this.boxModifier.externalOffset = Vector3.left*1.3f * liftFrac * zFrac;
		this.boxModifier.externalZoom = 0.5f*zFrac;
		
		// This override runs after the assignments above, so a warp or another universe always
		// leaves both values at zero.
		if (Globals.warpManager.IsWarpActive() || Globals.warpManager.GetCurrentUniverse() != this.transversiumUniverse)
		{
			this.boxModifier.externalOffset = Vector3.zero;
			this.boxModifier.externalZoom = 0.0f;
		}
	}
}
