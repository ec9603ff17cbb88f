using UnityEngine;

public class CustomCam_FirstKeyHive : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}

	public float offsetAmountPerUnit=.2f;
	// Update is called once per frame
	void Update ()
	{
		// The offset grows with distance from camCenter, e.g. 10 units away gives 2 units at the
		// default 0.2.
		Vector3 playerDelta = camCenter.position - Globals.player.transform.position;

		camblendBoxPivot.translateOffset = playerDelta * offsetAmountPerUnit;
	}

	public Transform camCenter;
	public CameraBlendBoxTranslateFromPivot camblendBoxPivot;
}
