/*
 * A device the player charges by holding warp inside its trigger. The charge runs from 0 to 1 and
 * each frame drives MoonAncestor's charge visuals and a camera modifier. States go idle → charge
 * while the button is held → unlock at full charge → finished; letting go returns to idle, where
 * the charge drains. At full charge it wakes the ancestor, plays audio, rumble and shake, records
 * the secret with the save system and unlocks an achievement. If the secret is already saved,
 * Start jumps to the finished look. Of the two camera modifiers added in Start, one follows charge
 * and unlock, the other the ancestor's awakening.
 */
using CameraShake;
using UnityEngine;
using Welbelor;
using Welbelor.Achievements;
using Welbelor.Save;

using static Welbelor.Save.SaveSystem;

public class MoonChargeDevice : MonoBehaviour, iStompable
{
	public CollisionEvents trigger;
	public Renderer outerRing, innerRing;
	public Renderer[] moons;
	public MoonAncestor moonAncestor;

    public GameObject deactivateWhenCollected;
    public CameraShakeSettingsImpulse cameraShake;
    public CameraBlendBoxTranslateFromPivot camPivot;
    /// <summary>
    /// The first carries the charge and unlock zoom, the second the awakening blend. Both stay null
    /// when camPivot is unset or the secret was already found, and every use checks for that.
    /// </summary>
    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier, _awakeCameraModifier;
    public float cameraZoomOnAwake = 1.5f;
    public Vector3 cameraOffsetOnAwake = Vector3.up;

	[Space]
	public LoadGameStateSystem.GameSecrets secret = LoadGameStateSystem.GameSecrets.None;
	
	[Space]
	[Header("Audio")]
	public AudioSourceController audCharge;
    public AudioSourceController audChargeTypeSpecific;
	public AudioSourceController audChargeCancel;
	public AudioSourceController audActivate;
	public AudioSourceController audMusicUnlock;
	public UniverseEvent evtActivate;
    public AudioSourceController audSecretAmb;
    private AudioParameter paramSecretType;
    private AudioParameter paramSecretChargeType;
	
	[Space]
	public RumbleSettings rumbleCharge;
	public RumbleSettings rumbleUnlock;
    public AchievementType achievementType;

	/// <summary>
	/// Private copies of the ring and moon materials, so color changes don't reach other renderers;
	/// OnDestroy frees them.
	/// </summary>
	Material moonsMatInstance, outerRingMatInstance, innerRingMatInstance;
	Color moonStartEmissionColor;

	/// <summary>
	/// Rises 0.4 per second while held and falls 1 per second while idle, so charging from empty
	/// takes 2.5 seconds.
	/// </summary>
	float chargeFrac = 0f;
	bool playerInside;
	/// <summary>
	/// Inner ring glow from 0 to 1, eased toward 1 while the player is inside and toward 0
	/// otherwise.
	/// </summary>
	float hoverFrac;

	public delegate void MoonChargeDeviceEvent();
	public event MoonChargeDeviceEvent moonActivated;
    public event MoonChargeDeviceEvent loadFinished;
	
    /// <summary>
    /// Seconds in the current state; reset on each state change.
    /// </summary>
    float stateTimer;

    /// <summary>
    /// Blend for the awake camera modifier, moved 0.25 per second toward 1 while the ancestor
    /// awakens and toward 0 otherwise.
    /// </summary>
    private float awakeFrac;
    
	enum MyState
	{
		idle, charge, unlock, finished
	}

	MyState myState = MyState.idle;
	
	void Awake()
	{
        myState = MyState.idle;
        
        trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
		trigger.OnTriggerExitEvent += Trigger_OnTriggerExitEvent;
        
        //visual setup
		outerRingMatInstance = new Material(outerRing.sharedMaterial);
        outerRing.sharedMaterial = outerRingMatInstance;

        innerRingMatInstance = new(innerRing.sharedMaterial);
        innerRing.sharedMaterial = innerRingMatInstance;

        // One copy, made from the first moon, is shared by all moons, so moons needs at least one
        // entry and all moons light together.
        moonsMatInstance = new(moons[0].sharedMaterial);
        for (int i = 0; i < moons.Length; i++)
            moons[i].sharedMaterial = moonsMatInstance;

		// The start emission is kept so charging can scale it back up from the black the moons
		// begin at.
		moonStartEmissionColor = moonsMatInstance.GetColor("_EmissionColor");
		moonsMatInstance.SetColor("_BaseColor", Color.black);
		moonsMatInstance.SetColor("_EmissionColor", Color.black);

		outerRingMatInstance.SetColor("_EmissiveColor", Color.white);

		innerRingMatInstance.SetColor("_EmissiveColor", Color.white);
	}

    void Start()
    {
        // Both parameters use the name "SecretType" on different sources and are set to the same
        // value on player entry.
        paramSecretType = new AudioParameter(audActivate, "SecretType", this);
        paramSecretChargeType = new AudioParameter(audChargeTypeSpecific, "SecretType", this);
        
        //already unlocked this secret? load final state
        if (SaveSystem.Instance.GameProgressSave.savedData.WasSecretFound(secret))
        {
            //events
            loadFinished?.Invoke();

            //set state
            if (deactivateWhenCollected)
                deactivateWhenCollected.SetActive(false);
            moonsMatInstance.SetColor("_BaseColor", Color.white);
            moonsMatInstance.SetColor("_EmissionColor", moonStartEmissionColor);
            outerRingMatInstance.SetFloat("_Emission", 1);
            innerRingMatInstance.SetFloat("_Emission", 1);
            moonAncestor.LoadFinished();
            // 10 is past the finished state's 8 s limit, so Update does nothing in its switch and
            // skips the ring visuals.
            stateTimer = 10f;
            myState = MyState.finished;
            return;
        }

        //setup external camera modifer
        if (camPivot)
        {
            //add behaviour
            externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            _awakeCameraModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
            
            //register with pivot
            camPivot.AddExternalModifier(externalCameraBlendBoxModifier);
            camPivot.AddExternalModifier(_awakeCameraModifier);
        }
        
        //start ambience
        Audio.Play(audSecretAmb, this);
    }

    void OnDestroy()
    {
        if (moonsMatInstance) Destroy(moonsMatInstance);
        if (outerRingMatInstance) Destroy(outerRingMatInstance);
        if (innerRingMatInstance) Destroy(innerRingMatInstance);
    }

	void Trigger_OnTriggerEnterEvent (Collider coll)
	{
		// Only the player's collider counts.
		if (coll == Globals.player.collider)
		{
			playerInside = true;
            Globals.player.AddInsideStompable(this);
            
			var universe = Universe.GetUniverseInParent(this);
			// Universe ability maps to the parameter value: Bullet 0, Transversium 1, Cloak 2,
			// Hologram 3. Any other type keeps the earlier value.
			switch (universe.type)
			{
				case OrbAbility.OrbAbilityTypes.Bullet:
                    paramSecretType.Set(0f);
                    paramSecretChargeType.Set(0f);
                    break;
                
				case OrbAbility.OrbAbilityTypes.Transversium:
                    paramSecretType.Set(1f);
                    paramSecretChargeType.Set(1f);
                    break;
                
				case OrbAbility.OrbAbilityTypes.Cloak:
                    paramSecretType.Set(2f);
                    paramSecretChargeType.Set(2f);
                    break;
                
				case OrbAbility.OrbAbilityTypes.Hologram:
                    paramSecretType.Set(3f);
                    paramSecretChargeType.Set(3f);
                    break;
			}
            
            Debug.Log(universe.type);
        }
    }
    
    void Trigger_OnTriggerExitEvent (Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInside = false;
			Globals.player.RemoveStompable(this);
		}
	}

	public float GetChargeFrac()
	{
		return chargeFrac;
	}

    void UpdateChargeRingsVisuals ()
	{
        //update outer ring
        float frac = Mathf.InverseLerp(0, 0.8f, chargeFrac);
        outerRingMatInstance.SetFloat("_Emission", frac);

        //update inner ring
        frac = Mathf.InverseLerp(0.4f, 1f, chargeFrac);
		moonsMatInstance.SetColor("_BaseColor", Color.white * frac);
		moonsMatInstance.SetColor("_EmissionColor", moonStartEmissionColor * frac);
	}
	
	void UpdateHoverNobs()
	{
		if (!playerInside)
		{
			// At 10 per second the glow fades fully in or out in 0.1 s.
			hoverFrac = Mathf.MoveTowards(hoverFrac, 0, Time.deltaTime * 10);
		}
		else if (playerInside)
		{
			hoverFrac = Mathf.MoveTowards(hoverFrac, 1, Time.deltaTime * 10);
		}

		// Once unlocked, the inner ring stays fully lit wherever the player is.
		if (myState == MyState.unlock || myState == MyState.finished)
			hoverFrac = 1;

        innerRingMatInstance.SetFloat("_Emission", hoverFrac);
	}

	void Update()
	{
		stateTimer += Time.deltaTime;

		switch (myState)
		{
			case MyState.idle:
				//if player is inside, press warp to begin charge up
				if (playerInside && PlayerInput.GetWarpButton())
                {
                    myState = MyState.charge;
                    RumbleManager.Rumble(rumbleCharge, gameObject);
                    moonAncestor.PlayChargeAnim(chargeFrac);
                    stateTimer = 0f;
                    Globals.player.playerAnimation.SetStartWarpCharge();
                    Globals.player.Freeze();
                    Audio.Play(audCharge, this);
                    // The type-specific sound plays only when charging starts from zero, not when
                    // a partly drained charge resumes.
                    if (chargeFrac <= 0)
                        Audio.Play(audChargeTypeSpecific, this);
                }
                else
                {
                    // While idle the charge drains at 1 per second, and the ancestor and camera
                    // follow it down.
                    chargeFrac = Mathf.MoveTowards(chargeFrac, 0f, Time.deltaTime);
                    moonAncestor.UpdateCharge(chargeFrac);

                    //camera zoom
                    if (externalCameraBlendBoxModifier)
                    {
                        // At charge 1 this gives zoom −0.35 and an offset of 0.75 forward.
                        externalCameraBlendBoxModifier.externalZoom = -0.35f * chargeFrac;
                        externalCameraBlendBoxModifier.externalOffset = Vector3.forward * 0.75f * chargeFrac;
                    }
                }
				break;
			
			case MyState.charge:
				//if player let go of warp, cancel charge
				if (!PlayerInput.GetWarpButton())
                {
                    myState = MyState.idle;
                    stateTimer = 0f;
                    Globals.player.playerAnimation.SetStopWarpCharge();
                    Globals.player.UnFreeze();
                    Audio.Play(audChargeCancel, this);
                    Audio.Stop(audChargeTypeSpecific, this);
                    moonAncestor.CancelChargeAnim(chargeFrac);
                    RumbleManager.StopRumble(rumbleCharge, gameObject);
                }
                else
                {
                    chargeFrac = Mathf.MoveTowards(chargeFrac, 1f, Time.deltaTime * 0.4f);
                    moonAncestor.UpdateCharge(chargeFrac);

                    //camera zoom
                    if (externalCameraBlendBoxModifier)
                    {
                        externalCameraBlendBoxModifier.externalZoom = -0.35f * chargeFrac;
                        externalCameraBlendBoxModifier.externalOffset = Vector3.forward * 0.75f * chargeFrac;
                    }

					if (chargeFrac >= 1)
					{
                        // Listeners run before the ancestor activates and before the state
                        // changes.
                        moonActivated?.Invoke();
                        
						if (deactivateWhenCollected)
							deactivateWhenCollected.SetActive(false);

                        moonAncestor.ActivateAncestor();

						myState = MyState.unlock;
						stateTimer = 0f;
						
						//some other thigns
						if (Globals.player.GetCarriedOrb() == null)
							Globals.player.playerAnimation.SetCutsceneAmberExplode();
						else
							Globals.player.playerAnimation.SetCutsceneAmberExplodeWithOrb();
						Globals.player.playerAnimation.SetStopWarpCharge();
						Globals.player.UnFreeze();
                        CameraShake.CameraShakeManager.Shake(cameraShake);
						
						if (audMusicUnlock)
							Audio.Play(audMusicUnlock, this);
						Audio.Play(audActivate, this);
						UniverseEvent.Trigger(evtActivate, this, "evtActivate");
						AudioGlobals.instance.StartMusicDuckingMoonAncestor();
						Audio.Stop(audChargeTypeSpecific, this);
						Audio.Stop(audSecretAmb, this);
						
						RumbleManager.Rumble(rumbleUnlock, gameObject);
                        RumbleManager.StopRumble(rumbleCharge, gameObject);
						
                        //save
                        SaveSystem.Instance.TriggerSavePoint(secret);

                        //achev
                        Globals.instance.achievementsManager.UnlockAchievement(achievementType);
					}
				}
				break;
			
			case MyState.unlock:
				// The moons are held at full color on every unlock frame.
				moonsMatInstance.SetColor("_BaseColor", Color.white);
				moonsMatInstance.SetColor("_EmissionColor", moonStartEmissionColor);

				// The camera rises 2 units over the first 0.25 s, then the whole offset shrinks to
				// zero between 1 s and 6.55 s. E.g. at 3.775 s it is half, and at 6.55 s the state
				// turns finished.
				float normTimer = Mathf.InverseLerp(0, 0.25f, stateTimer);
				float normTimer2 = Mathf.InverseLerp(1f, 6.55f, stateTimer);
				if (externalCameraBlendBoxModifier)
				{
					externalCameraBlendBoxModifier.externalZoom = 0.4f;
					externalCameraBlendBoxModifier.externalOffset = (Vector3.forward * 0.75f + Vector3.up * (2f * normTimer)) * (1f - normTimer2);
				}
				if (normTimer2 >= 1f)
				{
					myState = MyState.finished;
					stateTimer = 0f;
				}
				break;
				
			case MyState.finished:
				// Past 8 s the finished state leaves the camera alone.
				if (stateTimer > 8f)
					break;
				
				// Second increment this frame, so finished runs at twice real time: the 6 s ease
				// ends after 3 real seconds and the 8 s cutoff after 4.
				stateTimer += Time.deltaTime;
				// Zoom eases from 0.4 down to 0 along a smooth step.
				float normTimer3 = Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0, 6, stateTimer));
				if (externalCameraBlendBoxModifier)
				{
					externalCameraBlendBoxModifier.externalZoom = 0.4f * (1f - normTimer3);
				}

				break;
		}
        
        //"loaded" state for visual camera offset
        float newAwakeFrac = Mathf.Clamp01(awakeFrac + Time.deltaTime * (moonAncestor.isAwakening ? 0.25f : -0.25f));
        // Camera values are written only while awakeFrac changes, so at rest at 0 or 1 nothing is
        // reassigned.
        if (Mathf.Abs(newAwakeFrac - awakeFrac) > 1e-06f)
        {
            awakeFrac = newAwakeFrac;
            float smoothFrac = Mathf.SmoothStep(0f, 1f, awakeFrac);
            if (_awakeCameraModifier)
            {
                _awakeCameraModifier.externalZoom = Mathf.Lerp(0f, cameraZoomOnAwake, smoothFrac);
                _awakeCameraModifier.externalOffset = Vector3.Lerp(Vector3.zero, cameraOffsetOnAwake, smoothFrac);
            }
        }
        
        //visuals
		if (myState != MyState.finished || stateTimer <= 8)
		{
			UpdateHoverNobs();
            UpdateChargeRingsVisuals();
		}
	}
	
	public bool ShowHover()
	{
		// Shows only while the player is inside and the device is idle or charging.
		return (playerInside && (myState == MyState.idle || myState == MyState.charge));
	}
	
	public bool IsStompEnabled()
	{
		// Stomping on this device is turned off.
		return false;
	}
	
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
        //unused
	}
}
