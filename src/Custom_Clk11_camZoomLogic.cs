/*
 * When the player first enters the trigger, zooms the camera in by 0.5 through an added blend-box
 * modifier. It zeroes that zoom once the teleport orb has been carried and the current universe is
 * not the one containing this object.
 */
using UnityEngine;
using Gameplay;

public class Custom_Clk11_camZoomLogic : MonoBehaviour
{
	private enum MyState
	{
		idle,
		zoomedIn,
		zoomedBackOut,
	}

	public CameraBlendBoxTranslateFromPivot camTransPivot;
	public CollisionEvents trigger;
	public GuidReference teleportOrb_Ref;

	private Orb teleportOrb;
	private Universe cloakWorld;
	
	private ExternalCameraBlendBoxModifier boxModifier;

	private MyState myState;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	// Use this for initialization
	void Start ()
	{
		boxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
		camTransPivot.AddExternalModifier(boxModifier);
		
		trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
		
		myState = MyState.idle;

		teleportOrb = teleportOrb_Ref.gameObject.GetComponent<Orb>();
		cloakWorld = Universe.GetUniverseInParent(this.gameObject);
	}

	private void Trigger_OnTriggerEnterEvent(Collider coll)
	{
		if (myState == MyState.idle && coll == Globals.player.collider)
		{
			myState = MyState.zoomedIn;
			boxModifier.externalZoom = -0.5f;
		}
		
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The state stays zoomedIn after this, so the zero is written again on each frame the
		// condition holds.
		if (
			myState == MyState.zoomedIn && 
		    OrbsWithinOrbsIndicatorSystem.instance.HasBeenCarried(teleportOrb) &&
		    Globals.warpManager.GetCurrentUniverse() != cloakWorld )
		{
		    boxModifier.externalZoom = 0;
		}
		
	}
}
