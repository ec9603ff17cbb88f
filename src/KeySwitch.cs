/*
 * Receives a key flying into it. It raises keyInPlace when ActivateSwitch is called and switchOn
 * once the graphics animation ends. It registers with its parent universe unless it is a cheat
 * switch. KeyFlyToSwitchStarted can hand the camera to a target that drifts from the player toward
 * the switch and then toward cameraGoToAfterSwitch. Entering one of the turn-off triggers fades
 * that drift and releases the camera. allDone stops all Update work. LateUpdate keeps the used key
 * pinned in the key hole.
 */
using UnityEngine;

public class KeySwitch : MonoBehaviour 
{
	public delegate void KeySwitchEvent();
	public event KeySwitchEvent switchOn;
	public event KeySwitchEvent keyInPlace;

	public KeyReceiverBehaviorGFX keySwitchGfx;
	public Transform keyHole;
	public Transform keyHoleEntrance;

    public bool useCameraTarget = false;
    public Transform cameraTarget;
    public Transform cameraGoToAfterSwitch;
    public AnimationCurve camFracCurve;
    public CollisionEvents[] turnOffCameraTargetTriggers;

	public LookAt lookAt;

	private Universe universe;
	public bool isCheatKeySwitch = false;

	/// <summary>
	/// Set by entering a turn-off trigger after the flight starts; it begins the fade of the camera
	/// offset.
	/// </summary>
	private bool cameraOff = false;
	private bool activated = false;
    private bool finished = false;
	private Key keyUsed;

	bool keyFlyToSwitchStarted = false;

	float flyToSwitchTimer = 0;
	float finishedTimer = 0;
	float cameraOffTimer = 0;
    private bool allDone;

	void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded( this );
    }

    void Start () 
	{
		if( !isCheatKeySwitch )
		{
			universe = Universe.GetUniverseInParent( this );
			universe.AddKeySwitch( this );
		}
		else
		{
			universe = Globals.warpManager.GetCurrentUniverse();
		}

		if( useCameraTarget )
		{
			for( int i = 0; i < turnOffCameraTargetTriggers.Length; i++ )
				turnOffCameraTargetTriggers[i].OnTriggerEnterEvent += OnCamTriggerEnter;
		}

		if( lookAt )
		{ 
			lookAt.isActive = false;
		}
	}

	void OnDestroy()
	{
		if( universe != null )
		{
			universe.RemoveKeySwitch( this );
		}
	}

	/// <summary>
	/// Marks the switch done without raising events and tells the graphics to show the finished
	/// state.
	/// </summary>
	public void SetLoad_Finished()
	{
		allDone = true;
		keySwitchGfx.LoadFinished();
	}

	void OnCamTriggerEnter(Collider coll)
	{
		if( keyFlyToSwitchStarted && coll == Globals.player.collider )
		{
			cameraOff = true;
		}
	}

	public Universe GetUniverse()
	{
		return universe;
	}

	public void KeyFlyToSwitchStarted( Key keyFlyingToSwitch )
	{
		if( lookAt )
		{
			lookAt.SetTransformToLookAt( keyFlyingToSwitch.transform );
			lookAt.isActive = true;
		}

		keyFlyToSwitchStarted = true;

		if( useCameraTarget )
        {
            // Starting the target at the player avoids a jump when the camera switches to it.
            cameraTarget.transform.position = Globals.player.transform.position;
            Globals.cameraScript.SetCameraTarget( cameraTarget );
		}
	}

	public void ActivateSwitch( Key key )
	{
		// After finished, further activations are ignored, so keyInPlace fires at most once after
		// that point.
		if( finished )
        {
            return;
        }

		keyUsed = key;

		activated = true;

		if( lookAt )
		{
			lookAt.isActive = false;
		}

		if( keyInPlace != null )
		{
            keyInPlace();
		}
	}

	void UpdateActivated()
	{
		// finished flips once, so switchOn fires only once.
		if( keySwitchGfx.AnimationFinished() && !finished )
		{
			finished = true;

			if( switchOn != null )
			{
                switchOn();
            }
		}
	}	
	
	void Update()
	{
        if( allDone )
        {
			return;
        }

	    if( keyFlyToSwitchStarted && useCameraTarget )
	    {
	        flyToSwitchTimer += Time.deltaTime;

            float camBlend = Mathf.InverseLerp( 0f, 6.5f, flyToSwitchTimer );

	        if( finished )
	        {
	            // Advances 1× at rest, rising to 1.25× at speed 6.67 or more, where Lerp clamps at
	            // 0.15 × speed = 1.
	            finishedTimer += Time.deltaTime * Mathf.Lerp( 1f, 1.25f, Globals.player.GetVelocity().magnitude * 0.15f );
	        }
		
            float finishFrac = Mathf.InverseLerp( 0, 6, finishedTimer );

	        // The point moves from the switch toward cameraGoToAfterSwitch as finishFrac grows.
	        // The offset is taken from the player and flattened.
	        Vector3 camTarOffset = Vector3.Lerp( transform.position, cameraGoToAfterSwitch.position, camFracCurve.Evaluate( finishFrac ) ) - Globals.player.transform.position;
	        camTarOffset.y = 0;

	        // Each axis is compressed to at most 1.5 units. Example: 6 units away gives 0.75; 12
	        // or more gives 1.5. Sign restores the direction.
	        float xOffset = Mathf.Lerp( 0f, 1.5f, Mathf.InverseLerp( 0f, 12f, Mathf.Abs( camTarOffset.x ) ) );
	        float zOffset = Mathf.Lerp( 0f, 1.5f, Mathf.InverseLerp( 0f, 12f, Mathf.Abs( camTarOffset.z ) ) );
            camTarOffset.x = Mathf.Sign( camTarOffset.x ) * xOffset;
            camTarOffset.z = Mathf.Sign( camTarOffset.z ) * zOffset;
		
	        if( cameraOff )
	        {
	            cameraOffTimer += Time.deltaTime * Mathf.Lerp( 1f, 1.25f, Globals.player.GetVelocity().magnitude * 0.15f );
            }

            float camOffBlend = 1 - Mathf.InverseLerp( 0f, 6.5f, cameraOffTimer );


	        cameraTarget.transform.position = Globals.player.transform.position + camTarOffset * camFracCurve.Evaluate( camBlend ) * camOffBlend;
	    
	        // Releases the camera only if it still follows this target.
	        if( cameraOff && camOffBlend <= 0f && Globals.cameraScript.target == cameraTarget )
	        {
	            Globals.cameraScript.SetCameraTarget( null );
	        }

	        // Completion needs the switch finished, the camera no longer on this target and the
	        // after-switch blend complete.
	        if( finished && Globals.cameraScript.target != cameraTarget && finishFrac >= 1f )
	        {
	            allDone = true;
	        }
	    }

		if( activated )
		{
			UpdateActivated();
		}
	}

	void LateUpdate()
	{
		// Runs after Update so the key's position and rotation copy the hole every frame.
		if( keyUsed )
		{
			keyUsed.transform.position = keyHole.position;
			keyUsed.transform.rotation = keyHole.rotation;
		}
	}

}
