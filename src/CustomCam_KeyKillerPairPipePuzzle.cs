using UnityEngine;

public class CustomCam_KeyKillerPairPipePuzzle : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public CameraBlendBoxTranslateFromPivot camPivotAtJump;
	public ChargeJumpButton jumpButton;
}
