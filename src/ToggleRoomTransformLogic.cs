/*
 * Runs a room's transformation as a state machine that goes idle → appear → ready →
 * removeAtEndGame. In idle, the player entering the activation trigger starts appear. There, a
 * scaled timer shrinks the sliders, lowers a sphere, reveals the bullet switch and raises the warp
 * point. The room becomes ready once the timer finishes and the player's universe has this warp
 * point as its current one. In ready, each pressure plate press turns the warp point tower one
 * step. When the final key follows the player, removeAtEndGame sinks the warp point and lifts the
 * sphere away. Update dispatches by state. The SetLoad_ methods snap straight to saved end poses,
 * and UpdateCamera steers the camera through a modifier added in Start.
 */
using UnityEngine;

using Gameplay;


public class ToggleRoomTransformLogic : MonoBehaviour
{
    // private---

    private Universe universe;

    /// <summary>
    /// Rest position captured in Start before the warp point is lowered; every later placement is
    /// an offset from it.
    /// </summary>
    private Vector3 warpPointTowerStartPos;

    private Vector3 sphereToShader_sphere_startPos;

    /// <summary>
    /// During appear this advances at 0.66 per second, starting from -0.9. During removeAtEndGame
    /// it restarts from 0 at 1 per second.
    /// </summary>
    private float transformTimer = 1f;

    private Key finalKey;

    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
    private float deactivateTimer;

    enum MyState
    {
        idle,
        appear,
        ready,
        removeAtEndGame,
    }
    private MyState myState = MyState.idle;

    /// <summary>
    /// Step index for the tower yaw. UpdateRotation maps 0 to 0°, 1 to -90°, 2 to -180° and 3 to
    /// -90°. Presses wrap the index from 3 back to 0, and it starts at 2, the value
    /// IsWarpPointToTheWest checks.
    /// </summary>
    private int rotateTarget = 2;

    private bool rotateActive;
    private float rotateTimer;
    private Vector3 startRotaterEuler;
    private bool roomAppearTriggered;
    private bool transformationActive;
    private bool finished;
    private float keyTriggerActivetimer = 0f;
    /// <summary>
    /// Seconds the universe's current warp point has been this room's warppoint; it resets to 0 on
    /// any frame when it is not.
    /// </summary>
    private float timewarpPointActive;
    /// <summary>
    /// Rises from 0 to 1 over the 2 seconds after roomAppearTriggered and scales the camera offset.
    /// </summary>
    private float cameraFrac;

    private bool auraParticlesStarted;

    /// inspector---

    public CameraBlendBoxTranslateFromPivot translateFromPivot;

    public CollisionEvents temp_activationTrigger;

    public Transform warppointTower;
    public WarpPoint warppoint;

    public Gameplay.BulletSwitch bulletSwitch;

    public Transform leftSlider;
    public Transform rightSlider;

    public AnimationCurve moveSwitchDownCurve;
    public AnimationCurve moveKeySwitchUpCurve;

    public Transform warpPointTowerRotater;
    public AnimationCurve rotationCurve;

    public Transform sphereToShader_sphere;

    public GuidReference finalKey_ref;

    public Animator shellAnimator;

    public RumbleSettings rumbleActivateRoom;

    public PressurePlateInteractive pressurePlateInteractive;

    [Header("Audio")]
    public AudioSourceController audSubmergingShell;
    public AudioSourceController audWarpPointEmerge;
    public AudioSourceController audEnableButton;
    public AudioSourceController audRotateWarpPoint;
    public UniverseEvent evtSubmergingShell;
    

    void Awake()
    {
        // Keeps the shell's animation state when its object is deactivated.
        shellAnimator.keepAnimatorStateOnDisable = true;

        SceneActivator.SleepUntilScenesLoaded(this);
    }

    public bool IsRoomReady()
    {
        return myState == MyState.ready;
    }

    void Start()
    {
        universe = Universe.GetUniverseInParent(this);

        leftSlider.localScale = new Vector3(1f, 1f, 1f);
        rightSlider.localScale = new Vector3(1f, 1f, 1f);
        // Warping stays off until appear raises the warp point or SetLoad_RoomIsReady runs.
        warppoint.DisableCanWarp();

        temp_activationTrigger.OnTriggerEnterEvent += Temp_activationTrigger_OnTriggerEnterEvent;
		
		warpPointTowerStartPos = warppoint.transform.localPosition;
		// The warp point starts 0.75 below rest and the sphere 12 above, ready for appear to move
		// them.
		warppoint.transform.localPosition = warpPointTowerStartPos + Vector3.down * (0.75f);

        sphereToShader_sphere_startPos = sphereToShader_sphere.localPosition;
        sphereToShader_sphere.localPosition = sphereToShader_sphere_startPos + Vector3.up * 12f;

        pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;

        // The modifier is created at runtime and registered with translateFromPivot; UpdateCamera
        // writes its externalOffset.
        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        translateFromPivot.AddExternalModifier(externalCameraBlendBoxModifier);

        bulletSwitch.switchActivated += OnSwitchHit;

        // A fresh hit and a hit on an already active switch both make the warp point pulse its
        // hint.
        bulletSwitch.switchActivated_alreadyActive += OnSwitchHit;
    }

    void OnDestroy()
    {
        if (bulletSwitch)
        {
            bulletSwitch.switchActivated -= OnSwitchHit;
            bulletSwitch.switchActivated_alreadyActive -= OnSwitchHit;
        }
    }

    /// <summary>
    /// Puts the room directly into the end pose of appear: sliders at 0 x-scale, the switch
    /// revealed, the sphere at its start position and warping enabled. The shell is hidden and the
    /// state is set to ready.
    /// </summary>
    public void SetLoad_RoomIsReady()
    {
        roomAppearTriggered = true;
        
        finished = true;
        pressurePlateInteractive.SetIsSealedOff(false);

		transformTimer += Time.deltaTime * 0.66f;

        float f = 1.0f;
        leftSlider.localScale = new Vector3(1f - f, 1f, 1f);
        rightSlider.localScale = new Vector3(1f - f, 1f, 1f);



		bulletSwitch.Reveal(false);

		float zero_one1 = 1.0f;
        sphereToShader_sphere.localPosition = sphereToShader_sphere_startPos + Vector3.up * 12f * (1f - zero_one1);

        float f1 = 1.0f;
        // The -0.75 and +0.75 cancel, which leaves the warp point at its rest position.
        warppoint.transform.localPosition = warpPointTowerStartPos + Vector3.down * (0.75f) + Vector3.up * 0.75f * (f1);
		warppoint.EnableCanWarp();


        shellAnimator.gameObject.SetActive(false);

        myState = MyState.ready;
    }

    public void SetLoad_WarpPointIsNorth()
    {
        // -90° matches the angle UpdateRotation uses for target 1, so a later press turns on from
        // this pose.
        rotateTarget = 1;
        warpPointTowerRotater.localRotation = Quaternion.Euler(0f, -90f, 0f);
    }

    public void SetLoad_WarpPointIsEast()
    {
        rotateTarget = 0;
        warpPointTowerRotater.localRotation = Quaternion.Euler(0f, 0f, 0f);
    }

    private void Temp_activationTrigger_OnTriggerEnterEvent(Collider coll)
    {
        // Only idle reacts, so appear can never be restarted.
        if (myState == MyState.idle)
        {
            if (coll == Globals.player.collider)
            {
                myState = MyState.appear;
                roomAppearTriggered = true;
                transformationActive = true;
                // Starting below zero delays every stage. At 0.66 per second the timer needs about
                // 1.4 s to reach 0.
                transformTimer = -0.9f;
                shellAnimator.SetTrigger("_ActivateRoom");

                Audio.Play(audSubmergingShell, this);
                Audio.PlayAtTransform(audWarpPointEmerge, warppoint.transform, this);
                UniverseEvent.Trigger(evtSubmergingShell, this);
                RumbleManager.Rumble(rumbleActivateRoom, gameObject);
            }
        }
    }

    public bool IsWarpPointToTheEast()
    {
        return rotateTarget == 0;
    }

    public bool IsWarpPointToTheWest()
    {
        return rotateTarget == 2;
    }

    private void PressurePlateInteractive_plateDown()
    {
        rotateActive = true;
        rotateTimer = 0f;

        // Each press advances one step; after target 3 the index wraps to 0.
        rotateTarget += 1;
        if (rotateTarget == 4)
            rotateTarget = 0;

        // The turn starts from the current yaw. eulerAngles reports it in 0–360, for example -90
        // as 270.
        startRotaterEuler = warpPointTowerRotater.localRotation.eulerAngles;

        Audio.Play(audRotateWarpPoint, this);
    }

    private void UpdateRoomAppear()
    {
        if (roomAppearTriggered)
            UpdateCamera();

        if (universe.GetCurrentWarpPoint() == warppoint)
            timewarpPointActive += Time.deltaTime;
        else
            timewarpPointActive = 0f;

        // After the timeline ends, the first frame the player is at this warp point plays the
        // button sound, unseals the plate and moves to ready. The state change stops this from
        // repeating.
        if (finished)
        {
            if (timewarpPointActive > 0f)
            {
                Audio.PlayAtTransform(audEnableButton, pressurePlateInteractive.transform, this);

                pressurePlateInteractive.SetIsSealedOff(false);
                myState = MyState.ready;
            }
        }
        else
        {
            if (transformationActive)
            {
                transformTimer += Time.deltaTime * 0.66f;

                // Sliders shrink while the timer goes from 1.25 to 2. At 1.625, f is 0.5 and the
                // x-scale is 0.5.
                float f = Mathf.InverseLerp(1.25f, 2f, transformTimer);
                leftSlider.localScale = new Vector3(1f - f, 1f, 1f);
                rightSlider.localScale = new Vector3(1f - f, 1f, 1f);


                float zero_one1 = Mathf.InverseLerp(0f, 1.5f, transformTimer);
				zero_one1 = moveKeySwitchUpCurve.Evaluate(zero_one1);
				
				// The switch is revealed once, on the first frame the curved value reaches 1.
				if(!auraParticlesStarted)
				{
					if(zero_one1 >= 1.0f)
					{
						bulletSwitch.Reveal(false);
						auraParticlesStarted = true;
					}
				}
                
				// The sphere descends 12 units while the timer goes from 1.1 to 2.1.
				float zero_one2 = Mathf.InverseLerp(1.1f, 2.1f, transformTimer);
                sphereToShader_sphere.localPosition = sphereToShader_sphere_startPos + Vector3.up * 12f * (1f - zero_one2);

                float zero_one = Mathf.InverseLerp(2f, 2.75f, transformTimer);
				zero_one = moveKeySwitchUpCurve.Evaluate(zero_one);
                // From the first appear frame the warp point sits 1.5 below rest. It then rises to
                // rest while the timer goes from 2 to 2.75.
                warppoint.transform.localPosition = warpPointTowerStartPos + Vector3.down * (1.5f) + Vector3.up * 1.5f * (zero_one);
				// Warping is switched on once, when the curved rise reaches half; the
				// IsWarpingEnabled check stops it from re-activating every frame.
				if(zero_one >= 0.5f)
				{
					if(!warppoint.IsWarpingEnabled())
					{
						warppoint.EnableCanWarp();
						warppoint.ActivateWarpPoint(true);
					}
				}

                // Reaching 3 takes about (3 + 0.9) / 0.66 ≈ 5.9 s after activation.
                if (transformTimer >= 3f)
                    finished = true;
            }
        }
    }

    private void UpdateRotation()
    {
        if (rotateActive)
        {
            rotateTimer += Time.deltaTime;

            float ang = 0f;
            if (rotateTarget == 0)
                ang = 0f;
            else if (rotateTarget == 1)
                ang = -90f;
            else if (rotateTarget == 2)
                ang = -180f;
            else if (rotateTarget == 3)
                ang = -90f;

            // A turn lasts 1.4 s of rotateTimer.
            float f = Mathf.InverseLerp(0f, 1.4f, rotateTimer);
            f = rotationCurve.Evaluate(f);
            // LerpAngle interpolates along the shorter arc, so the 0–360 start yaw and the
            // negative targets do not cause a long spin.
            warpPointTowerRotater.localRotation = Quaternion.Euler(0f, Mathf.LerpAngle(startRotaterEuler.y, ang, f), 0f);

            // Ends the turn and unlocks the plate once the curved value reaches 1.
            if (f >= 1)
            {
                rotateActive = false;
                pressurePlateInteractive.Unlock();
            }
        }
    }

    private void UpdateCamera()
    {
        // Only the z difference is kept. A distance of 3 to 20 maps to 0 to 1, and the offset is
        // at most 4.5. For example, 11.5 units away with cameraFrac 1 gives an offset of 2.25
        // toward the warp point.
        Vector3 awd = warppoint.transform.position - Globals.player.transform.position;
        awd.y = 0f;
        awd.x = 0f;

        float f = Mathf.InverseLerp(3f, 20f, awd.magnitude);

        Vector3 camPosOffset = awd.normalized * f * 4.5f * cameraFrac;

        externalCameraBlendBoxModifier.externalOffset = camPosOffset;
    }

    private void UpdateReady()
    {
        UpdateRotation();
        UpdateCamera();

        // The shell object is hidden 1.5 s after the room is first updated in ready.
        if (shellAnimator.gameObject.activeSelf)
        {
            deactivateTimer += Time.deltaTime;

            if (deactivateTimer > 1.5f)
                shellAnimator.gameObject.SetActive(false);
        }

        // The final key is looked up every frame until its reference yields an object.
        if (!finalKey)
        {
            if (finalKey_ref.gameObject)
                finalKey = finalKey_ref.gameObject.GetComponent<Key>();
        }
        else
        {
            // Once the final key follows the player, the warp point is disabled, its trigger is
            // hidden and the plate is sealed.
            if (Globals.player.GetKeyFollowingPlayer() == finalKey)
            {
                transformTimer = 0f;
                myState = MyState.removeAtEndGame;
                warppoint.DisableCanWarp();
                warppoint.trigger.gameObject.SetActive(false);;
                pressurePlateInteractive.SetIsSealedOff(true);
            }
        }
    }
    
    
    private void UpdateRemoveAtEndGame()
    {
        transformTimer += Time.deltaTime;


		// The input falls from 1 to 0 over 0.35 s. The warp point moves from 2.05 − 0.75·curve(1)
		// below rest to 2.05 − 0.75·curve(0) below rest, offset 1 along local forward.
		float zero_one = 1f - Mathf.InverseLerp(0f, 0.35f, transformTimer);
		zero_one = moveKeySwitchUpCurve.Evaluate(zero_one);
        warppoint.transform.localPosition = warpPointTowerStartPos + Vector3.down * (2.05f) + Vector3.up * 0.75f * (zero_one) + Vector3.forward * 1f;


        float zero_one1 = 1f - Mathf.InverseLerp(0f, 0.35f, transformTimer);
        // Over the same 0.35 s the sphere goes back up to 12 above its start.
        sphereToShader_sphere.localPosition = sphereToShader_sphere_startPos + Vector3.up * 12f * (1f - zero_one1);
    }

    private void Update()
    {
        if (roomAppearTriggered)
        {
            // Keeps running in every state once the room has appeared, so cameraFrac stays at 1
            // after 2 seconds.
            keyTriggerActivetimer += Time.deltaTime;

            cameraFrac = Mathf.InverseLerp(0f, 2f, keyTriggerActivetimer);
        }

		switch(myState)
		{
			case MyState.appear:
                UpdateRoomAppear();
				break;
                
			case MyState.ready:
                UpdateReady();
				break;

            case MyState.removeAtEndGame:
                UpdateRemoveAtEndGame();
				break;

            // Idle has no per-frame work.
            default:
                return;
		}
    }

    private void OnSwitchHit()
    {
        warppoint.StartHintPulse();
    }
}
