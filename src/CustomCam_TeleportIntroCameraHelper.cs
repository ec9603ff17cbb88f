/*
 * While the player is inside this trigger, moves borderPivot to the left or right border and
 * shifts both blend pivots' translateOffset3 sideways. The side depends on which side of this
 * object's x position the player is on.
 */
using UnityEngine;

public class CustomCam_TeleportIntroCameraHelper : MonoBehaviour
{
	public CameraBlendBoxTranslateFromPivot cameraBlendPivot;
	public CameraBlendBoxTranslateFromPivot cameraBlendPivot2;
	
	public Transform borderPivot;
	public Transform leftBorderPivot;
	public Transform rightBorderPivot;
	
	public float borderXAmount = 4.0f;
	
	private bool playerInside;
	
	private void Start()
	{
	}
	
	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider)
		{
			this.playerInside = true;
		}
	}
	
	private void OnTriggerExit(Collider other)
	{
		if (other == Globals.player.collider)
		{
			this.playerInside = false;
		}
	}

	private void Update()
	{
		// When the player leaves, the last border and offsets stay as they were.
		if (this.playerInside)
		{
			// A player left of centre puts the border on the left and the offset at
			// +borderXAmount. A player exactly at centre or to the right gets the right border and
			// -borderXAmount.
			if (Globals.player.transform.position.x < this.transform.position.x)
			{
				this.borderPivot.position = this.leftBorderPivot.position;
				this.borderPivot.rotation = this.leftBorderPivot.rotation;
				this.cameraBlendPivot.translateOffset3 = new Vector3(this.borderXAmount, 0.0f, 0.0f);
				this.cameraBlendPivot2.translateOffset3 = new Vector3(this.borderXAmount, 0.0f, 0.0f);
			}
			else 
			{
				this.borderPivot.position = this.rightBorderPivot.position;
				this.borderPivot.rotation = this.rightBorderPivot.rotation;
				
				this.cameraBlendPivot.translateOffset3 = new Vector3(-this.borderXAmount, 0.0f, 0.0f);
				this.cameraBlendPivot2.translateOffset3 = new Vector3(-this.borderXAmount, 0.0f, 0.0f);
			}
		}
	}
}
