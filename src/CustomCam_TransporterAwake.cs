/*
 * Runs a three-step state machine, idle then awaken then activated, that follows the transporter's
 * state. It writes the pivot's externalZoom2, externalAngle2 and externalOffset2 directly, without
 * a separate modifier.
 */
using UnityEngine;

public class CustomCam_TransporterAwake : MonoBehaviour
{
	public CameraBlendBoxTranslateFromPivot camTransPivot;
	public Transporter transporter;
	private bool isAwakeCamActive;
	private float awaketimer;
	
	private MyState myState = MyState.idle;
  
	private float activeTimer;
	
	public void SetLoad_Finished()
	{
		this.myState = MyState.awaken;
		// A timer of 100 puts the awaken fraction at 1 immediately, so a loaded game starts in the
		// final awake framing.
		this.awaketimer = 100.0f;
	}
	
	void Update()
	{
		if (this.myState == MyState.idle && this.transporter.GetState() == Transporter.TransporterState.AWAKEN)
		{
			this.myState = MyState.awaken;
		}
		
		if (this.myState == MyState.awaken && this.transporter.GetState() == Transporter.TransporterState.FLYING)
		{
			this.myState = MyState.activated;
		}
		
		if (this.myState == MyState.awaken)
		{
			this.awaketimer += Time.deltaTime;
			// The awaken framing ramps over 7 seconds. Example: at 3.5 seconds the zoom is -0.25,
			// the angle -5 and the z offset 2.25.
			float frac = Mathf.InverseLerp(0.0f, 7.0f, this.awaketimer);
			this.camTransPivot.externalZoom2 = -frac*0.5f;
			this.camTransPivot.externalAngle2 = -10.0f*frac;
			this.camTransPivot.externalOffset2 = new Vector3(0.0f, 0.0f, 4.5f) * frac;
		}
		else if (this.myState == MyState.activated)
		{
			this.activeTimer += Time.deltaTime;
			float frac = Mathf.InverseLerp(0.0f, 3.33f, this.activeTimer);
			// Only the offset returns to zero, over 3.33 seconds. The zoom and angle keep their
			// last awaken values.
			this.camTransPivot.externalOffset2 = new Vector3(0.0f, 0.0f, 4.5f)*(1.0f - frac);
		}
	}
	
	private enum MyState
	{
		idle,
		awaken,
		activated
	}
}
