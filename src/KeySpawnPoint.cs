/*
 * Holds a KeyAmber and lets the player charge it by holding the warp button while standing in the
 * trigger. The charge drives ring and cell material colours, the camera zoom and the post
 * exposure. Start clones the ring and cell materials and hooks up the enter and exit colliders.
 * Update then runs a four-state machine (inactive, amberReady, charging, amberExploded), using one
 * stateTimer that is reset on each transition. AddAmberToSpawnPoint starts the cycle. When the
 * amber reports IsExploding, the player is released, evtActivate fires and the registered towers
 * react. Unless DontReset was called, the visuals then fade back and the state returns to
 * inactive.
 */
using UnityEngine;
using System.Collections.Generic;

public class KeySpawnPoint : MonoBehaviour, iStompable
{
	enum MyState
	{
		inactive,
		amberReady,
		charging,
		amberExploded,
	};

	/// <summary>
	/// Scales stateTimer in the charge animation and is passed to the amber's StartCharge.
	/// </summary>
	public float chargeSpeedScale = 1;

	public List<Renderer> chargeRings;
	[Space]
	public Color ringChargedColor = Color.white;
	public Color ringColor = Color.black;
	public Renderer cellsRenderer;
	public Color amberCellInActive = Color.black;
	public Color amberCellReady = Color.yellow;
	public Color amberCellCharged = Color.white;
	/// <summary>
	/// Maps the amber's charge fraction to the value compared against each ring's threshold band
	/// and used to whiten the cells.
	/// </summary>
	public AnimationCurve chargeRingsChargeCurve;

	public SetKeyTargetTrigger customKeyTargetAfterBarrier;

	public CameraBlendBoxTranslateFromPivot cameraZonePivot;
	public CameraBlendBoxTranslateFromPivot addExternalModifierToExtraCameraZonePivot;

	public CollisionEvents trigger;
	public CollisionEvents triggerExit;

	private Material[] chargeRingMaterialInstances;

	private Universe universe;
	private List<KeyKiller> keyKillers = null;
	private List<OrbGrabberTower> orbGrabberTowers = null;
	private Material cellsMaterialInstance;

	public AudioSourceController audioCharge;

	public UniverseEvent evtPlayerIsOn;
	public UniverseEvent evtPlayerIsOff;
	public UniverseEvent evtPlayerWalkOff;
	public UniverseEvent evtActivate;
	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

	[Space]
	public RumbleSettings rumbleCharge;
	public RumbleSettings rumbleExplode;

	MyState myState = MyState.inactive;
	/// <summary>
	/// Negative means not captured yet, so the sun intensity is read only on the first charge.
	/// </summary>
	float sunLightStartValue = -1;

	Color baseColorStart;
	Color targetBaseColor;

	public float cameraZoomEffectsScaler = 1;

	bool playerInsideTrigger = false;
    bool dontReset = false;
	bool allkillersOpened = false;

	KeyAmber amberAtSpawnPoint = null;
	/// <summary>
	/// Runs 0..1 and blends the cell tint from inactive to ready. It rises at 2/s in amberReady
	/// (full in 0.5 s), falls at 2/s when inactive and at 10/s after the explosion.
	/// </summary>
	float amberAtPointFrac = 0;

	/// <summary>
	/// Makes the zero reset of camera zoom and exposure happen only once after the charge returns
	/// to 0.
	/// </summary>
	bool sunLightFullyReset = true;

	void Start()
    {
		// The modifier exists only when a pivot is set, so every later use checks it for null.
		if ( cameraZonePivot != null )
		{
			externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
			cameraZonePivot.AddExternalModifier( externalCameraBlendBoxModifier );
			if ( addExternalModifierToExtraCameraZonePivot != null )
				addExternalModifierToExtraCameraZonePivot.AddExternalModifier( externalCameraBlendBoxModifier );
		}

		myState = MyState.inactive;
		universe = Universe.GetUniverseInParent(this);
        
		// Index 0 is read here and in every Update, so chargeRings must have at least one entry.
		chargeRingMaterialInstances = new Material[chargeRings.Count];
		for( int i = 0; i < chargeRings.Count; ++i )
        {
            // Each renderer gets its own copy, so colour changes here do not alter the shared
            // material asset.
            chargeRingMaterialInstances[i] = new Material( chargeRings[ i ].sharedMaterial );
            chargeRings [ i ].sharedMaterial = chargeRingMaterialInstances[ i ];
        }
        baseColorStart = chargeRingMaterialInstances[0].GetColor( "_BaseColor" );
        targetBaseColor = Color.white * 0.85f;

        cellsMaterialInstance = new Material(cellsRenderer.sharedMaterial);
		cellsMaterialInstance.SetColor("_EmissionColor", amberCellInActive);
		cellsMaterialInstance.SetColor("_BaseColor", cellsMaterialInstance.GetColor("_EmissionColor"));

		cellsRenderer.sharedMaterial = cellsMaterialInstance;

		// Entry and exit are taken from two separate CollisionEvents, so the zone that arms the
		// point can differ from the one that disarms it.
		trigger.OnTriggerEnterEvent += OnTriggerEnter;
		triggerExit.OnTriggerExitEvent += OnTriggerExit;
	}

	void OnDestroy()
	{
		if( chargeRingMaterialInstances != null )
		{
            for( int i = chargeRingMaterialInstances.Length - 1; i >= 0; --i )
            {
                Material material = chargeRingMaterialInstances[ i ];
                if( material )
                    Destroy( material );
            }
		}

		if( cellsMaterialInstance )
			Destroy( cellsMaterialInstance );
	}

	public ExternalCameraBlendBoxModifier GetExternalCameraBlendBoxModifier()
	{
		return externalCameraBlendBoxModifier;
	}

	/// <summary>
	/// Registers this object with the player as an iStompable it is inside and flags the player as
	/// present for the warp check.
	/// </summary>
	void OnTriggerEnter(Collider coll)
	{
		if( coll == Globals.player.collider )
		{
			Globals.player.AddInsideStompable(this);

			playerInsideTrigger = true;
			UniverseEvent.Trigger( evtPlayerIsOn, this, "evtPlayerIsOn" );
		}
	}

	/// <summary>
	/// Stops the charge sound and clears the presence flag; myState itself is left unchanged here.
	/// </summary>
	void OnTriggerExit(Collider coll)
	{
		if( coll == Globals.player.collider )
		{
			Globals.player.RemoveStompable( this );

			playerInsideTrigger = false;
			UniverseEvent.Trigger( evtPlayerIsOff, this, "evtPlayerIsOff" );
			UniverseEvent.Trigger( evtPlayerWalkOff, this, "evtPlayerWalkOff" );

			Audio.Stop( audioCharge, this );
		}
	}

	public void DontReset()
	{
		dontReset = true;
	}


	/// <summary>
	/// The flag makes repeat calls do nothing. keyKillers is created only by AddKeyKiller, so at
	/// least one killer must be registered first.
	/// </summary>
	public void OpenAllKillers()
	{
		if( allkillersOpened == true ) return;

		allkillersOpened = true;

		for( int i =  0; i < keyKillers.Count; i++ )
		{
			keyKillers[ i ].OpenKiller();
		}
	}

	public void AddKeyKiller( KeyKiller keyKiller )
	{
		if( keyKillers == null )
		{
			keyKillers = new List<KeyKiller>();
		}

		keyKillers.Add( keyKiller );
	}

	public void AddOrbGrabberTower( OrbGrabberTower tower )
	{
		if( orbGrabberTowers == null )
		{
			orbGrabberTowers = new List<OrbGrabberTower>();
		}

		orbGrabberTowers.Add( tower );
	}

	/// <summary>
	/// The amber gets fastExplode unless DontReset was called. Any earlier state is replaced with
	/// amberReady.
	/// </summary>
	public void AddAmberToSpawnPoint( KeyAmber amber )
	{
		amberAtSpawnPoint = amber;
		amberAtSpawnPoint.fastExplode = ( !dontReset );

		myState = MyState.amberReady;
		stateTimer = 0.0f;
	}

	void UpdateInActive()
	{
		amberAtPointFrac -= Time.deltaTime * 2.0f;
		if( amberAtPointFrac < 0.0f )
		{
			amberAtPointFrac = 0.0f;
		}
	}

	void UpdateAmberReady()
	{
		amberAtPointFrac += Time.deltaTime * 2.0f;
		if( amberAtPointFrac > 1.0f )
		{
			amberAtPointFrac = 1.0f;
		}

		// Pressing warp inside the trigger freezes the player, starts the amber charging and
		// starts the rumble and sound.
		if( playerInsideTrigger && PlayerInput.GetWarpButton() )
		{
			myState = MyState.charging;
			Globals.player.playerAnimation.SetStartWarpCharge();
			Globals.player.Freeze();
			stateTimer = 0.0f;
			if( sunLightStartValue < 0.0f )
			{
                sunLightStartValue = universe.sunLight.intensity;
            }

			amberAtSpawnPoint.StartCharge( chargeSpeedScale );

			RumbleManager.Rumble( rumbleCharge, gameObject, false );

			Audio.Play( audioCharge, this );
		}
	}

	void UpdateCharging()
	{
		// Example: scale 1 and stateTimer 0.9 gives InverseLerp(0.3, 1.5, 0.9) = 0.5. That value
		// goes through chargeAnimCurve and is remapped from 0.3..1, so curve values below 0.3 give
		// the animation 0.
		float fra = Mathf.InverseLerp( 0.3f, 1.5f, stateTimer * chargeSpeedScale );
		fra = chargeAnimCurve.Evaluate( fra );
		Globals.player.playerAnimation.SetChargeFrac( Mathf.InverseLerp( 0.3f, 1.0f, fra ) );

		// The short stun is renewed every frame, so it lasts only as long as the charging state.
		Globals.player.Stun( 0.1f );

		// From 0.85 charge onward, releasing the button no longer cancels, and charging continues
		// to the explosion.
		if( !PlayerInput.GetWarpButton() && amberAtSpawnPoint.GetChargeFrac() < 0.85f )
		{
			// A release in the first 0.2 s with charge at or below 0.25 is ignored, which gives a
			// minimum charge time before cancelling.
			if( stateTimer > 0.2 || amberAtSpawnPoint.GetChargeFrac() > 0.25f )
			{
				myState = MyState.amberReady;
				Globals.player.playerAnimation.SetStopWarpCharge();
				Globals.player.UnFreeze();
				stateTimer = 0.0f;
				amberAtSpawnPoint.CancelCharge();
				RumbleManager.StopRumble( rumbleCharge, gameObject );
			}
		}
	}

	/// <summary>
	/// Without DontReset, colours fade between seconds 1 and 3 and zoom between 0.5 and 4. Example:
	/// stateTimer 2 gives fateFrac 0.5, so the cells are halfway from charged to inactive. The
	/// state returns to inactive at stateTimer 4. With DontReset the state stays here and the lit
	/// colours remain.
	/// </summary>
	void UpdatedAmberExploded()
	{
		amberAtPointFrac -= Time.deltaTime * 10.0f;
		if( amberAtPointFrac < 0.0f )
		{
			amberAtPointFrac = 0.0f;
		}

		if( dontReset == false )
		{
			float fateFrac = Mathf.InverseLerp( 1.0f, 3.0f, stateTimer );

			Color cellColor = Color.Lerp( amberCellCharged, amberCellInActive, fateFrac );
			cellsMaterialInstance.SetColor("_BaseColor", cellColor );
			cellsMaterialInstance.SetColor( "_EmissionColor", cellColor );

			for( int i = 0; i < chargeRingMaterialInstances.Length; ++i )
			{
				chargeRingMaterialInstances[ i ].SetColor( "_EmissionColor", Color.Lerp( ringColor, ringChargedColor, 1.0f - fateFrac ) );
                chargeRingMaterialInstances[ i ].SetColor( "_BaseColor", Color.Lerp( baseColorStart, targetBaseColor, 1.0f - fateFrac ) );
            }

			// Update leaves hoverColorFrac untouched in this state, so this value is the one that
			// lasts.
			hoverColorFrac = 1.0f - fateFrac;

			float zoomFrac = Mathf.InverseLerp( 0.5f, 4.0f, stateTimer );

			if( externalCameraBlendBoxModifier )
			{
				externalCameraBlendBoxModifier.externalZoom = 0.33f * cameraZoomEffectsScaler * ( 1.0f - zoomFrac );
			}

			if( fateFrac >= 1.0f && zoomFrac >= 1.0f )
			{
				myState = MyState.inactive;
				stateTimer = 0.0f;
			}
		}
	}

	/// <summary>
	/// Shared by every state and zeroed on each transition, so each state measures time from its
	/// own start.
	/// </summary>
	float stateTimer = 0.0f;

	float hoverColorFrac = 0.0f;
	void Update()
    {
		stateTimer += Time.deltaTime;

		// && binds tighter than ||, so this reads as player inside OR (amber present AND charged),
		// combined with the ready or charging state. At 6/s the hover blend takes about 0.17 s.
		if( ( playerInsideTrigger || amberAtSpawnPoint != null && amberAtSpawnPoint.GetChargeFrac() > 0.0f )
			&& ( myState == MyState.amberReady || myState == MyState.charging ) )
		{
			hoverColorFrac = Mathf.MoveTowards( hoverColorFrac, 1.0f, Time.deltaTime * 6.0f );
		}
		else
		{
			if( myState != MyState.amberExploded )
			{
				hoverColorFrac = Mathf.MoveTowards( hoverColorFrac, 0.0f, Time.deltaTime * 6.0f );
			}
		}


		switch( myState )
		{
			case MyState.inactive:
				{
					UpdateInActive();
					break;
				}

			case MyState.amberReady:
				{
					UpdateAmberReady();
					break;
				}

			case MyState.charging:
				{
					UpdateCharging();
					break;
				}

			case MyState.amberExploded:
				{
					UpdatedAmberExploded();
					break;
				}
		}

		// fade charge rings
		{
			// Ring 0 follows only the hover blend; the later loop skips it and lights rings 1 to 3
			// from the charge.
			chargeRingMaterialInstances[ 0 ].SetColor( "_EmissionColor", Color.Lerp( ringColor, ringChargedColor, hoverColorFrac ) );
            chargeRingMaterialInstances[ 0 ].SetColor( "_BaseColor", Color.Lerp( baseColorStart, targetBaseColor, hoverColorFrac ) );


            if( myState == MyState.amberReady || myState == MyState.charging )
			{
				// First tints by how settled the amber is, then pushes toward white by the curved
				// charge.
				Color cellColor = Color.Lerp( amberCellInActive, amberCellReady, amberAtPointFrac );
				cellsMaterialInstance.SetColor( "_EmissionColor", Color.Lerp( cellColor, Color.white, chargeRingsChargeCurve.Evaluate( amberAtSpawnPoint.GetChargeFrac() ) ) );
				cellsMaterialInstance.SetColor( "_BaseColor", cellsMaterialInstance.GetColor( "_EmissionColor" ) );
			}
		}

		// Checked every frame in any state. Nulling amberAtSpawnPoint below makes this block run
		// once per amber.
		if( amberAtSpawnPoint && amberAtSpawnPoint.IsExploding() )
		{
			myState = MyState.amberExploded;


			if( Globals.player.GetCarriedOrb() == null )
			{
				Globals.player.playerAnimation.SetCutsceneAmberExplode();
			}
			else
			{
				Globals.player.playerAnimation.SetCutsceneAmberExplodeWithOrb();
			}

			stateTimer = 0.0f;

			amberAtSpawnPoint.CancelCharge();

			RumbleManager.StopRumble( rumbleCharge, gameObject );
			RumbleManager.Rumble( rumbleExplode, gameObject, false );

			amberAtSpawnPoint = null;

			Globals.player.playerAnimation.SetStopWarpCharge();
			Globals.player.UnFreeze();

			if( externalCameraBlendBoxModifier )
			{
				// Zoom jumps to 0.33 × scaler here and then decays in UpdatedAmberExploded.
				externalCameraBlendBoxModifier.externalZoom = 0.33f * cameraZoomEffectsScaler;
			}

			if( customKeyTargetAfterBarrier )
			{
				customKeyTargetAfterBarrier.SetCustomTarget();
			}

			Audio.Stop( audioCharge, this );
			UniverseEvent.Trigger( evtActivate, this, "evtActivate" );

			if( orbGrabberTowers != null )
			{
                for( int i = 0; i < orbGrabberTowers.Count; i++ )
                {
                    orbGrabberTowers[i].KeyReleaseReact();
                }
			}
		}

		if( myState == MyState.amberReady || myState == MyState.charging )
		{
			for(int i=0; i<chargeRingMaterialInstances.Length; ++i )
			{
				float lerpColorFrac = 0.0f;
				if( i == 0 )
				{
					continue;
				}
				else if( i==1 )
				{
					// Each ring lights over its own band of the curved charge. Example: a curve
					// value of 0.6 gives ring 1 full, ring 2 at 0.4 and ring 3 at 0. Rings past
					// index 3 stay at 0.
					lerpColorFrac = Mathf.InverseLerp( 0.25f, 0.5f, chargeRingsChargeCurve.Evaluate( amberAtSpawnPoint.GetChargeFrac() ) );
				}
				else if( i ==2 )
				{
                    lerpColorFrac = Mathf.InverseLerp( 0.5f, 0.75f, chargeRingsChargeCurve.Evaluate( amberAtSpawnPoint.GetChargeFrac() ) );
                }
				else if( i == 3 )
                {
                    lerpColorFrac = Mathf.InverseLerp( 0.75f, 1.0f, chargeRingsChargeCurve.Evaluate( amberAtSpawnPoint.GetChargeFrac() ) );
                }

				chargeRingMaterialInstances[ i ].SetColor( "_EmissionColor", Color.Lerp( ringColor, ringChargedColor, lerpColorFrac ) );
                chargeRingMaterialInstances[ i ].SetColor( "_BaseColor", Color.Lerp( baseColorStart, targetBaseColor, lerpColorFrac ) );
            }

			if( amberAtSpawnPoint.GetChargeFrac() > 0.0f )
			{
				sunLightFullyReset = false;

				if( externalCameraBlendBoxModifier )
				{
					// Example: charge 0.5 and scaler 1 give zoom −0.075 and postExposure −0.4.
					externalCameraBlendBoxModifier.externalZoom = -0.15f * amberAtSpawnPoint.GetChargeFrac() * cameraZoomEffectsScaler;
					externalCameraBlendBoxModifier.postExposure = -0.8f * amberAtSpawnPoint.GetChargeFrac();
				}
			}
			else
			{
				if( sunLightFullyReset == false )
				{
					if( externalCameraBlendBoxModifier )
					{
						externalCameraBlendBoxModifier.externalZoom = 0.0f;
                        externalCameraBlendBoxModifier.postExposure = 0f;
                    }

					sunLightFullyReset = true;
				}
			}
		}
    }


	/// <summary>
	/// The hover prompt shows only while an amber waits to be charged.
	/// </summary>
	public bool ShowHover()
	{
		return myState == MyState.amberReady;
	}

	/// <summary>
	/// The iStompable members below switch stomping off for this object.
	/// </summary>
	public bool IsStompEnabled()
	{
		return false;
	}

	public AnimationCurve chargeAnimCurve;

	public bool AlwaysAllowForwardJumpingStomp()
	{
		return false;
	}

	public PlayerAnimation.StompType GetStompType()
	{
		return PlayerAnimation.StompType.standard;
	}

	public void IStartedAStomp()
	{

	}
}
