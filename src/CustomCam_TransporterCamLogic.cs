/*
 * Drives the transporter camera. It zooms in while the transporter is docked, using a fast and a
 * slow component, and zooms out in other states. During flight it pulls the pivot's offsets and
 * zooms to zero and steers a modifier toward a fixed flight framing.
 */
using UnityEngine;

public class CustomCam_TransporterCamLogic : MonoBehaviour 
{
	public GuidReference transporter_ref;
 	public Transporter transporter;
	
	private CameraBlendBoxTranslateFromPivot camTransPivot;
	private CameraBlendBox blendBox;
	private float dockedFrac;
	private float dockedFracSlowZoom;
	
	public float zoomInTime = 0.5f;
	public float zoomInSlowTime = 2.5f;
	public float zoomOutTime = 2.0f;
	public float zoomOutAtReadyForFlightTime = 3.0f;
	
	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
	
	private Vector3 startOffset;
	private float startZoom;
	private float startAngle;
	
	private float flightCameraTimer;
	
	private bool assignedStartValues = false;
	
	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start () 
	{
		// Both components are fetched from this same GameObject, so it must carry a
		// CameraBlendBoxTranslateFromPivot and a CameraBlendBox.
		this.camTransPivot = this.GetComponent<CameraBlendBoxTranslateFromPivot>();
		this.externalCameraBlendBoxModifier = this.gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		this.camTransPivot.AddExternalModifier(this.externalCameraBlendBoxModifier);
		
		this.blendBox = this.GetComponent<CameraBlendBox>();
		// These start values are captured once and used only by the flight framing below.
		this.startOffset = this.blendBox.targetOffset;
		this.startZoom = this.blendBox.targetZoomOffset;
		this.startAngle = this.blendBox.targetAngleOffset;
		
		// If the reference has no object, the transporter assigned in the inspector is kept.
		if (this.transporter_ref.gameObject != null)
		{
			this.transporter = this.transporter_ref.gameObject.GetComponent<Transporter>();
		}
	}
	
	private void Update()
	{
		if (this.transporter.GetState()== Transporter.TransporterState.DOCKED)
		{
			// The fast fraction reaches 1 in zoomInTime (0.5 s by default) and the slow one in
			// zoomInSlowTime (2.5 s by default). Fully docked, the zoom below is -2.
			this.dockedFrac = Mathf.MoveTowards(this.dockedFrac, 1.0f, Time.deltaTime/zoomInTime);
			this.dockedFracSlowZoom = Mathf.MoveTowards(this.dockedFracSlowZoom, 1.0f, Time.deltaTime/zoomInSlowTime);
		}
		else if (this.transporter.GetState() == Transporter.TransporterState.WAITING_FOR_TAKEOFF || this.transporter.GetState() == Transporter.TransporterState.FLYING)
		{
			// While waiting for takeoff or flying, only the fast part eases out, over 3 seconds by
			// default. The slow zoom stays where it was.
			this.dockedFrac = Mathf.MoveTowards(this.dockedFrac, 0.0f, Time.deltaTime/zoomOutAtReadyForFlightTime);
		}
		else
		{
			this.dockedFrac = Mathf.MoveTowards(this.dockedFrac, 0.0f, Time.deltaTime/zoomOutTime);
			this.dockedFracSlowZoom = Mathf.MoveTowards(this.dockedFracSlowZoom, 0.0f, Time.deltaTime/zoomOutTime);
		}
		
		this.externalCameraBlendBoxModifier.externalZoom = -1.0f*this.dockedFrac - 1.0f*this.dockedFracSlowZoom;
		
		if (this.transporter.GetState() == Transporter.TransporterState.FLYING)
		{
			if (this.assignedStartValues == false)
			{
				this.assignedStartValues = true;
			}
			
			this.flightCameraTimer += Time.deltaTime;
			
			// The pivot's offsets drift to zero at 1 unit per second and its zooms at 0.5 per
			// second.
			this.camTransPivot.translateOffset = Vector3.MoveTowards(this.camTransPivot.translateOffset, Vector3.zero, Time.deltaTime);
			this.camTransPivot.zoomOffset = Mathf.MoveTowards(this.camTransPivot.zoomOffset, 0.0f, Time.deltaTime*0.5f);
			this.camTransPivot.translateOffset2 = Vector3.MoveTowards(this.camTransPivot.translateOffset2, Vector3.zero, Time.deltaTime);
			this.camTransPivot.zoomOffset2 = Mathf.MoveTowards(this.camTransPivot.zoomOffset2, 0.0f, Time.deltaTime*0.5f);
			this.camTransPivot.translateOffset3 = Vector3.MoveTowards(this.camTransPivot.translateOffset3, Vector3.zero, Time.deltaTime);
			this.camTransPivot.zoomOffset3 = Mathf.MoveTowards(this.camTransPivot.zoomOffset3, 0.0f, Time.deltaTime*0.5f);
			
			// Moving toward -startOffset cancels the blend box's target offset.
			this.externalCameraBlendBoxModifier.externalOffset = Vector3.MoveTowards(this.externalCameraBlendBoxModifier.externalOffset, -this.startOffset, Time.deltaTime);
			
			// The modifier zoom moves toward the difference between 4.7 and the captured start
			// zoom. Lerp clamps its t, so the full amount is reached after 1 second of flight.
			// Example: a start zoom of 2 gives 2.7.
			float zoomAmount = 4.7f - this.startZoom;
			this.externalCameraBlendBoxModifier.externalZoom = Mathf.Lerp(0.0f, zoomAmount, this.flightCameraTimer);
			
			// The angle does the same toward -13. Example: a start angle of -3 gives -10 after 1
			// second.
			float angleAmount = -13.0f - this.startAngle;
			this.externalCameraBlendBoxModifier.externalAngle = Mathf.Lerp(0.0f, angleAmount, this.flightCameraTimer);
		}
	}
}
