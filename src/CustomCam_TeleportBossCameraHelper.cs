/*
 * Zooms the camera and pushes it north while the teleport boss sits forward (z) and above (y) in
 * northPivot's local space. The effect is stronger while the boss dashes, and it rises at once but
 * decays slowly.
 */
using Gameplay.Bosses.Teleport;
using UnityEngine;

public class CustomCam_TeleportBossCameraHelper : MonoBehaviour
{
	public CameraBlendBoxTranslateFromPivot camPivot;
	public Transform teleportBoss;
	public float zoomOffset = 1.0f;
	public float lookNorthOffset = 3.0f;
	public Transform northPivot;
	public BossTeleport bossTeleportLogic;
	
	private ExternalCameraBlendBoxModifier boxModifier;
	private float inDashState;
	private float frac;

	private void Start()
	{
		this.boxModifier = this.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		this.camPivot.AddExternalModifier(this.boxModifier);
	}

	private void Update()
	{
		// Both fractions are measured in northPivot's local space and saturate at 8 units.
		float northFrac = Mathf.InverseLerp(0.0f, 8.0f, this.northPivot.worldToLocalMatrix.MultiplyPoint(this.teleportBoss.position).z);
		float highFrac = Mathf.InverseLerp(0.0f, 8.0f, this.northPivot.worldToLocalMatrix.MultiplyPoint(this.teleportBoss.position).y);
	
		if (this.bossTeleportLogic.IsInDashState())
		{
			this.inDashState = Mathf.MoveTowards(this.inDashState, 1.0f, Time.deltaTime * 1.0f);
		}
		else
		{
			this.inDashState = Mathf.MoveTowards(this.inDashState, 0.0f, Time.deltaTime * 0.33f);
		}
		
		// Outside a dash the factor eases down to 0.7, so the largest product of the two fractions
		// is 0.49 instead of 1.
		northFrac *= Mathf.Lerp(0.7f, 1.0f, this.inDashState);
		highFrac *= Mathf.Lerp(0.7f, 1.0f, this.inDashState);
		
		float targetFrac = northFrac*highFrac;
		// frac jumps up to a higher target at once but falls at only 0.22 per second, so a full
		// drop takes about 4.5 seconds.
		if (targetFrac > this.frac)
		{
			this.frac = targetFrac;
		}
		else
		{
			this.frac = Mathf.MoveTowards(this.frac, targetFrac, Time.deltaTime * 0.22f);
		}
		
		this.boxModifier.externalZoom = this.zoomOffset * this.frac ;
		this.boxModifier.externalOffset = Vector3.forward * this.lookNorthOffset * this.frac + Vector3.forward*0.7f*northFrac;
	}
}
