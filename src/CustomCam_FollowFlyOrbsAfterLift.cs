/*
 * Runs a one-time camera sequence. On trigger entry the zoom jumps, and after 0.2 seconds the
 * camera follows a target that leads from the player toward a point between two orbs. That point
 * shifts to the transversium orb over 4 seconds once the orb passes a plane, and carrying that orb
 * fades everything out over 3 seconds. At the end, or on LoadCompleted, the modifier gets a fixed
 * zoom and offset, the target is released and the script stops.
 */
using UnityEngine;

public class CustomCam_FollowFlyOrbsAfterLift : MonoBehaviour
{
	// Use this for initialization

	void Awake(){
		SceneActivator.SleepUntilScenesLoaded (this, null);
	}
	void Start ()
	{
		cloakOrb = cloakOrbRef.gameObject.GetComponentNoAlloc<Orb> ();
		transversiumOrb = transversiumOrbRef.gameObject.GetComponentNoAlloc<Orb> ();
		externalCameraBlendBoxModifier=gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		camTransPivot.AddExternalModifier(externalCameraBlendBoxModifier);
	}
	public float maxAMount=5;
	public float maxExternalZoomAmount=1;
	ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
	Orb cloakOrb, transversiumOrb;
	bool delayactive, active;
	bool triggered;
	float timer;
	bool fadeoutActive;
	float fadeOutTimer;
	bool terminated;
	/// <summary>
	/// Skips straight to the sequence's end state. The camera target is released only if this
	/// script still owns it.
	/// </summary>
	public void LoadCompleted(){
		if(Globals.cameraScript.target==customCamTargeT)
			Globals.cameraScript.SetCameraTarget(null);
		externalCameraBlendBoxModifier.externalZoom=.15f;
		externalCameraBlendBoxModifier.externalOffset=new Vector3(0,0,-1);
		terminated=true;
		triggered=true;
	}
	void OnTriggerEnter(Collider other){
		if(triggered)
			return;
		if(other==Globals.player.collider){
			delayactive=true;
			triggered=true;
			externalCameraBlendBoxModifier.externalZoom=.8f;
		}
	}
	bool fadeToTransOrbFocus;
	float fadeToTransOrbTimer;
	public Transform customCamTargeT;
	public GuidReference cloakOrbRef;
	public GuidReference transversiumOrbRef;
	public CameraBlendBoxTranslateFromPivot camTransPivot;
	public Transform deactivatePositiveX;
	public Transform walkLeftTransformPositiveX;
	void Update ()
	{
		if(terminated)
			return;
		if(delayactive){
			timer+=Time.deltaTime;
			if(timer>.2f){
				customCamTargeT.position=Globals.player.transform.position;
				Globals.cameraScript.SetCameraTarget(customCamTargeT);
				active=true;
				// The timer is reset here so it can be reused as the ease-in time for the lead
				// offset below.
				timer=0;
				delayactive=false;
			}

		}




		if(active){
			if(deactivatePositiveX.worldToLocalMatrix.MultiplyPoint(transversiumOrb.transform.position).x>0){
				fadeToTransOrbFocus=true;
			}
			if(Globals.player.GetCarriedOrb()==transversiumOrb){
				fadeoutActive=true;
			}
			if(fadeoutActive){
				fadeOutTimer+=Time.deltaTime;
			}
			timer+=Time.deltaTime;
			var timerLerp=Mathf.InverseLerp(0,2,timer);
			if(fadeToTransOrbFocus){
				fadeToTransOrbTimer+=Time.deltaTime;
			}
			var fadeToTransOrbfrac=Mathf.InverseLerp(0,4,fadeToTransOrbTimer);
			// The point starts at the midpoint of the two orbs and moves fully onto the
			// transversium orb as the fade fraction reaches 1.
			var yourPosition=cloakOrb.transform.position*.5f*(1-fadeToTransOrbfrac)+transversiumOrb.transform.position*(.5f+.5f*fadeToTransOrbfrac);
			var delta=yourPosition-Globals.player.transform.position;
			delta.y=0;
			// Distances toward positive z count half and x distances a quarter, so those
			// directions push the camera less.
			if(delta.z>0)
				delta.z*=.5f;
			else
				delta.z*=1f;
			delta.x*=.25f;
			float maxAdetlaMagnitude=delta.magnitude;
			var fadeOutFrac=Mathf.InverseLerp(0,3,fadeOutTimer);
			// Example: a weighted distance of 17.5 gives 0.5, so with maxAMount 5 the target leads
			// by 2.5 units and the zoom is half of maxExternalZoomAmount.
			var zoomOutFrac=Mathf.InverseLerp(0,35,maxAdetlaMagnitude)*(1-fadeOutFrac);
			var amount=maxAMount*zoomOutFrac;
			customCamTargeT.position=Globals.player.transform.position+delta.normalized*amount*timerLerp;
			externalCameraBlendBoxModifier.externalZoom=maxExternalZoomAmount*(zoomOutFrac);
			var posX=walkLeftTransformPositiveX.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x;
			externalCameraBlendBoxModifier.externalOffset=new Vector3(-posX*.1f,0,0)*fadeToTransOrbfrac*(1-fadeOutFrac);
			if(fadeOutFrac>=1){
				terminated=true;
				externalCameraBlendBoxModifier.externalZoom=.15f;
				externalCameraBlendBoxModifier.externalOffset=new Vector3(0,0,-1);
				Globals.cameraScript.SetCameraTarget(null);//it's irreversible
			}
		}
	}
}
