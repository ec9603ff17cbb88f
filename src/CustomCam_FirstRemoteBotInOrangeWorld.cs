/*
 * Shifts a camera blend box's offset and zoom away from the values saved at Start, toward the
 * remote bot, while the bot is within 50 units of the camera center horizontally.
 */
using UnityEngine;

public class CustomCam_FirstRemoteBotInOrangeWorld : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		startCamOffset = camBlendBox.targetOffset;
		startZoom = camBlendBox.targetZoomOffset;
	}

	Vector3 startCamOffset;
	float startZoom;
	// Update is called once per frame
	void Update ()
	{
		Vector3 delta=remoteBot.position-camCenterTransform.position;
		delta.y=0;
		if(delta.sqrMagnitude<50*50){
			// Example: at 6.5 units, x is scaled by InverseLerp(3,20), about 0.21, and z by
			// InverseLerp(3,10), 0.5. The zoom adds 0.4 times the larger of the two, 0.2.
			float zolmIn=Mathf.InverseLerp(3,20,delta.magnitude);
			float zoolmIn_NS=Mathf.InverseLerp(3,10,delta.magnitude);
			delta.Normalize();
			Vector3 camOffset=new Vector3(delta.x*zolmIn*4.5f,0,delta.z*zoolmIn_NS*2);

			camBlendBox.targetOffset.x=startCamOffset.x+camOffset.x;
			camBlendBox.targetOffset.z=startCamOffset.z+camOffset.z;
			camBlendBox.targetZoomOffset=startZoom+.4f*Mathf.Max(zolmIn,zoolmIn_NS);
		}
	}

	public CameraBlendBox camBlendBox;
	public Transform camCenterTransform;
	public Transform remoteBot;
}
