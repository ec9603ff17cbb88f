/*
 * While the player is inside this trigger, scales the pivot's two translate offsets by 1 -
 * 0.7*frac. frac is the player's local z clamped to 0..1, so a z of 0.5 gives 0.65 of the start
 * offsets. On exit, one last update sets the values from the exit position.
 */
using UnityEngine;

public class Sun_AfterFinalUniverseBridgeCamHelper : MonoBehaviour {

	public CameraBlendBoxTranslateFromPivot cameraBlendBoxTranslateFromPivot;

	public Transform blendPivotZ;

	private Vector3 startOffset1;
	private Vector3 startOffset2;

	private bool playerInside;

	// Use this for initialization
	void Start () {
		startOffset1 = cameraBlendBoxTranslateFromPivot.translateOffset;
		startOffset2 = cameraBlendBoxTranslateFromPivot.translateOffset2;
	}
	
	void OnTriggerEnter(Collider other) {
		if (other == Globals.player.collider)
		{
			playerInside = true;
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other == Globals.player.collider)
		{
			playerInside = false;
			
			UpdateOffsets();
		}
	}

	void UpdateOffsets()
	{
		float frac = Mathf.InverseLerp(0f, 1f, transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).z);

		cameraBlendBoxTranslateFromPivot.translateOffset = startOffset1 * (1f - 0.7f * frac);
		cameraBlendBoxTranslateFromPivot.translateOffset2 = startOffset2 * (1f - 0.7f * frac);
	}

	void Update()
	{
		if (playerInside)
		{
			UpdateOffsets();
		}
	}
}
